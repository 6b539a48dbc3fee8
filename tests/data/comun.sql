-- Base de datos común: empresas, operadores, correo, actuaciones predefinidas
CREATE DATABASE advAboCom
GO
USE advAboCom
GO
CREATE TABLE director (icodprocu INT PRIMARY KEY, snombreprocu NVARCHAR(100))
CREATE TABLE Operador (CodOpe INT PRIMARY KEY, Operador NVARCHAR(50))
CREATE TABLE mail (id INT PRIMARY KEY, Operador INT)
CREATE TABLE adjuntos (idadjunto INT IDENTITY(1,1) PRIMARY KEY, id INT, archivo NVARCHAR(255))
CREATE TABLE adjuntosemailer (id INT IDENTITY(1,1) PRIMARY KEY, archivo NVARCHAR(255))
CREATE TABLE config (id INT PRIMARY KEY, AdjuntosCorreo NVARCHAR(255))
CREATE TABLE cuencorreo (id INT PRIMARY KEY, icodope INT, iLinea INT, Pop3Mail NVARCHAR(100), PuertoPopMail INT, IMAPSSL BIT, SmtpMail NVARCHAR(100), PuertoSmtpMail INT, SmtpSSl BIT, ClaveMail NVARCHAR(50), ClaveSmtp NVARCHAR(50))
CREATE TABLE pestanasActuPredef (id INT PRIMARY KEY, padre INT)
CREATE TABLE PersoCampos (id INT PRIMARY KEY, tipoCampo INT)
GO
INSERT INTO director VALUES (1, 'Despacho Uno')
INSERT INTO director VALUES (2, 'Despacho Dos')
INSERT INTO Operador VALUES (1, 'Supervisor')
INSERT INTO Operador VALUES (7, 'Ana')
INSERT INTO mail VALUES (10, 7)
INSERT INTO mail VALUES (11, 7)
INSERT INTO adjuntos (id, archivo) VALUES (10, '7/2024/factura.pdf')
INSERT INTO adjuntos (id, archivo) VALUES (11, '7/2024/perdido.pdf')
INSERT INTO adjuntosemailer (archivo) VALUES ('Emailer/boletin.pdf')
INSERT INTO config VALUES (1, 'adjuntos_mail')
INSERT INTO cuencorreo VALUES (1, 7, 1, 'pop.ejemplo.es', 995, 1, 'smtp.ejemplo.es', 465, 1, 'a', 'b')
INSERT INTO pestanasActuPredef VALUES (1, 0)
INSERT INTO pestanasActuPredef VALUES (2, 1)
INSERT INTO pestanasActuPredef VALUES (3, 2)
INSERT INTO pestanasActuPredef VALUES (4, 0)
INSERT INTO PersoCampos VALUES (1, 2)
GO
