/*
 * Writes dbconfig.ini into the registered temporary installation folder and checks how ConexionBD
 * reads it. With every field present, the encrypted password is decoded and the first row is OK.
 * Port 1 has no server, so the connection row fails and no further rows follow. Without a User
 * line, the first row reports missing data and is the only row.
 */
using System.IO;
using Herramienta_Soporte.Auxiliar;
using Herramienta_Soporte.Requisitos;
using Herramienta_Soporte.Requisitos.Generales;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	/// <summary>
	/// dbconfig.ini through the first row of ConexionBD.
	/// </summary>
	public class DbconfigTests
	{
		[Fact]
		public void Dbconfig_LeeLaClaveCodificadaYSinUsuarioFaltanDatos()
		{
			using (var entorno = new Entorno())
			{
				entorno.Instalar();
				// The password is stored in the form Claves.encriptar produces, so reading it back
				// tests the decoding.
				entorno.Fichero("dbconfig.ini", "IP=127.0.0.1\r\nPuerto=1\r\nUser=sa\r\nPassword=" + Claves.encriptar("Clave.123") + "\r\n");
				var filasConServidorCaido = new ConexionBD().Comprobar();
				var fila = filasConServidorCaido[0];
				Assert.Equal(Resultado.OK, fila.Resultado);
				Assert.Equal(Resultado.ERROR, filasConServidorCaido[1].Resultado);
				Assert.StartsWith("No se ha podido conectar a la base de datos: ", filasConServidorCaido[1].Mensaje);
				// Exactly two rows: after a failed connection no database check runs.
				Assert.Equal(2, filasConServidorCaido.Count);
				// The decoded values are kept in static fields of Dbconfig after the file is read.
				Assert.Equal("Clave.123", global::Modelo.Configuracion.Dbconfig.contrasenaBD);
				Assert.Equal("sa", global::Modelo.Configuracion.Dbconfig.usuarioBD);

				// The same file without the User line.
				entorno.Fichero("dbconfig.ini", "IP=127.0.0.1\r\nPuerto=1\r\nPassword=" + Claves.encriptar("Clave.123") + "\r\n");
				var filas = new ConexionBD().Comprobar();
				Assert.Equal(Resultado.ERROR, filas[0].Resultado);
				Assert.Equal("Faltan datos en el fichero dbconfig.ini", filas[0].Mensaje);
				// Missing data stops the checks before any connection is attempted.
				Assert.Single(filas);
			}
		}
	}
}
