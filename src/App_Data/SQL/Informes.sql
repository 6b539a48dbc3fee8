-- Base de datos de informes de la herramienta de soporte
CREATE TABLE informes (
	id INT IDENTITY(1,1) PRIMARY KEY,
	nombre NVARCHAR(255) NOT NULL,
	fecha DATETIME NOT NULL,
	informe VARBINARY(MAX) NOT NULL
)
GO
CREATE TABLE capturas (
	id INT IDENTITY(1,1) PRIMARY KEY,
	idinforme INT NOT NULL REFERENCES informes(id),
	fecha DATETIME NOT NULL,
	nombre NVARCHAR(255) NOT NULL,
	captura VARBINARY(MAX) NOT NULL,
	tipo INT NOT NULL,
	compresion INT NOT NULL
)
GO
