-- Datos de las empresas: la 1 con fallos en los datos, la 2 sin configuración y con cambios de estructura
USE advAboUsu1
GO
INSERT INTO clientes VALUES (1, 'Cliente Uno', '1980-05-01', 4)
INSERT INTO clientes VALUES (2, 'Cliente Futuro', '2999-01-01', 4)
INSERT INTO expedien VALUES (1, 2024, 'EXP-1', 1, 'NIG1', 'A-1')
INSERT INTO expedien VALUES (2, 2024, 'EXP-2', 99, NULL, NULL)
INSERT INTO expedien VALUES (3, 2024, 'EXP-3', 1, 'NIG3', NULL)
INSERT INTO segexp VALUES (1, 1, 2024, NULL, 1)
INSERT INTO segexp VALUES (2, 1, 2024, 5, 1)
INSERT INTO config VALUES ('cli', 'hist', 'docs', 1, 1, 0, 0, 0, 0, 0, 0, 0)
INSERT INTO lexnetconfig VALUES (1, 'FechaUltimaDescarga', '2999-01-01T10:00:00.000+01:00')
INSERT INTO lexnetconfig VALUES (2, 'FechaAlta', '2020-01-01T10:00:00.000+01:00')
INSERT INTO lexnetconfig VALUES (3, 'Usuario', 'x')
INSERT INTO etiquetasPerfil VALUES (1, 'Campo de fecha')
INSERT INTO cliValoresPerfil VALUES (1, 1, '01/02/1990')
INSERT INTO cliValoresPerfil VALUES (2, 1, '1/2/90')
INSERT INTO exclipro VALUES (1, 1, 2024, 1)
INSERT INTO exclipro VALUES (2, 1, 2024, 50)
INSERT INTO expjuzga VALUES (1, 1, 2024, 5, 1, 1, 'NIG1', 'A-2')
INSERT INTO juzgado VALUES (5)
INSERT INTO abogados VALUES (1, 'Abogada Uno', 'uno@ejemplo.es')
INSERT INTO abogados VALUES (2, 'Abogado Dos', 'dos@ejemplo.es')
INSERT INTO diremail VALUES (1, 1, 'uno@ejemplo.es', 1, 1)
INSERT INTO tipoficherocli (icod, tipofichero, tipobd) VALUES (1, 'Paciente', 4)
INSERT INTO prevcobros VALUES (1, 1, 'cli')
INSERT INTO prevcobros VALUES (2, 77, 'cli')
INSERT INTO facturas VALUES (1, 1, 'cli')
INSERT INTO facturas VALUES (2, 88, 'cli')
INSERT INTO segtrab VALUES (1, 1, 1, 2024, 1, '2024-03-01', 3, 1)
INSERT INTO segtrab VALUES (2, 1, 1, 2024, 1, '2024-03-01', 3, 1)
INSERT INTO segtrab VALUES (3, 1, 2, 2024, 1, '2024-03-02', 3, 1)
INSERT INTO PersoValores VALUES (1, 1, 1, '12/12/2020')
INSERT INTO PersoValores VALUES (2, 1, 2, '2020-12-12')
INSERT INTO cliadjun VALUES (1, '/cliente1.pdf')
INSERT INTO cliadjun VALUES (2, 'falta.pdf')
INSERT INTO clidcto VALUES (1, 'carta.doc')
GO
USE advAboUsu2
GO
DROP TABLE segcli
GO
CREATE TABLE segcli (id INT)
ALTER TABLE clientes ADD observaciones NVARCHAR(100)
INSERT INTO tipoficherocli (icod, tipofichero, tipobd) VALUES (1, 'Paciente', 4)
INSERT INTO tipoficherocli (icod, tipofichero, tipobd) VALUES (2, 'Paciente bis', 4)
GO
