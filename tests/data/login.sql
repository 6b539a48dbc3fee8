-- Login de la herramienta, con un idioma que la comprobación de idioma da por erróneo
CREATE LOGIN soporte WITH PASSWORD = 'Clave.123', DEFAULT_LANGUAGE = us_english
GO
-- Base de datos que no está en línea
CREATE DATABASE Historico
GO
ALTER DATABASE Historico SET OFFLINE
GO
