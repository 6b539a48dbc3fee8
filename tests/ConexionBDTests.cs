/*
 * Runs ConexionBD against the disposable ServidorSql test server and pins down its six rows by
 * order, result and text. The first test also invokes the language row's Corregir delegate and
 * confirms the server language changed. The second test creates databases with a name prefix and
 * sets the "Instancia" setting so the checks use them. It then runs the Configuracion repair and
 * restores the setting in finally so that later tests see unprefixed names.
 */
using System.Linq;
using Herramienta_Soporte.Modelo.Configuracion;
using Herramienta_Soporte.Modelo.Factorias;
using Herramienta_Soporte.Requisitos;
using Herramienta_Soporte.Requisitos.Generales;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class ConexionBDTests
	{
		[Fact]
		public void ConexionBD_CompruebaElServidorYCorrigeElIdioma()
		{
			using (var servidor = new ServidorSql())
			{
				// Null entries are dropped because RequisitoDetalles.ejecutar passes a check's
				// null result through unchanged.
				var filas = new ConexionBD().Comprobar().Where(f => f != null).ToList();
				// Pins both the number and the order of rows. The index-based asserts below depend
				// on it.
				Assert.Equal(new[] { "dbconfig.ini", "Conexión a base de datos", "Idioma del usuario de base de datos", "BD Online", "Bases de datos WelleTo", "SQL Versión y Espacio libre" }, filas.Select(f => f.Descripción));
				Assert.Equal(Resultado.OK, filas[1].Resultado);
				Assert.Equal(Resultado.ERROR, filas[2].Resultado);
				Assert.Equal("El idioma del usuario soporte está en us_english", filas[2].Mensaje);
				Assert.Equal(Resultado.ERROR, filas[3].Resultado);
				Assert.StartsWith("Historico (OFFLINE-MULTI_USER)", filas[3].Detalle);
				Assert.Equal(Resultado.OK, filas[4].Resultado);
				Assert.Contains("Empresa 2: 3 filas", filas[4].Detalle);
				// This is the shared InfoMN state that the checks run after ConexionBD rely on.
				Assert.True(InfoMN.BDWelleToCorrectas);
				Assert.Equal(Resultado.OK, filas[5].Resultado);
				Assert.StartsWith("15.0.2000.5 (RTM) Express", filas[5].Detalle);

				// Corregir takes its log by reference, so a variable is needed. It starts as null.
				string log = null;
				filas[2].Corregir(ref log);
				Assert.Equal("Español", ConexionSql.lectura(ObtenerConfiguracion.ConnectionString("master"), "SELECT @@LANGUAGE").Rows[0][0]);
			}
		}

		/// <summary>
		/// With an instance prefix, the prefixed databases are the ones measured and repaired.
		/// </summary>
		[Fact]
		public void ConPrefijoDeInstancia_SeMidenYCorrigenSusBases()
		{
			using (var servidor = new ServidorSql())
			{
				// The prefixed databases are created through master before the prefix is switched
				// on.
				foreach (string bd in new[] { "PreadvAboCom", "PreadvAboUsu1", "PreadvAboUsu2" })
					ConexionSql.escritura(ObtenerConfiguracion.ConnectionString("master"), "CREATE DATABASE " + bd);
				// Ajuste changes a setting for the whole process, which is why the finally block
				// resets it.
				Entorno.Ajuste("Instancia", "Pre");
				try
				{
					// Index 0 and the company indices 1 and 2 now resolve to the prefixed
					// databases.
					ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(0), "CREATE TABLE director (icodprocu INT, snombreprocu NVARCHAR(50)); INSERT INTO director VALUES (1, 'Uno'); INSERT INTO director VALUES (2, 'Dos')");
					foreach (int empresa in new[] { 1, 2 })
						ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(empresa), "CREATE TABLE config (Adjuntos NVARCHAR(255))");
					// Only company 1 gets a config value, leaving company 2's table empty for the
					// repair to fill.
					ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(1), "INSERT INTO config VALUES ('cli')");

					var espacio = new ConexionBD().Comprobar().Single(f => f != null && f.Descripción == "SQL Versión y Espacio libre");
					// The space report lists the prefixed database name, showing that the prefixed
					// bases were measured.
					Assert.Contains("PreadvAboUsu2 (", espacio.InfoLog);

					// Sets the shared flag directly before running the Configuracion check, so
					// that it runs with the databases counted as reachable.
					InfoMN.BDWelleToCorrectas = true;
					string log = null;
					ServidorSql.Comprobar("Requisitos.Incidencias.Configuracion")[0].Corregir(ref log);
					// After the repair, company 2's config holds the value copied from company 1.
					Assert.Equal("cli", ServidorSql.Valor(2, "SELECT Adjuntos FROM config"));
				}
				finally
				{
					// Resets the setting to an empty value.
					Entorno.Ajuste("Instancia", "");
				}
			}
		}
	}
}
