/*
 * Covers the Generales checks that need no database. The tests write HKLM values through Entorno
 * and delete them in finally, so a failing assert leaves no keys behind. The Instalación and
 * RecogerLogs tests use an Entorno for a temporary installation folder and a reset InfoMN. The
 * Instalación test also shows that a failed run does not clear RutaPrograma by itself. The
 * Hardware test relies on its checks never setting a result other than the default.
 */
using System.IO;
using System.Linq;
using Herramienta_Soporte.Auxiliar;
using Herramienta_Soporte.Requisitos;
using Herramienta_Soporte.Requisitos.Generales;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	/// <summary>
	/// The checks of the Generales tab that need no database.
	/// </summary>
	public class GeneralesTests
	{
		[Fact]
		public void Software_LeeElRegistroYAñadeElSpoolConPDFCreator171()
		{
			// Written as a numeric value of 1.
			Entorno.Registro(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "SP", 1);
			Entorno.Registro(@"SOFTWARE\PDFCreator\Program", "ApplicationVersion", "1.7.1");
			// The process's TEMP variable is set to the temporary path before the checks run.
			System.Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
			try
			{
				var filas = new Software().Comprobar();
				// Five rows in this order. The spool row follows the PDF Creator row for the 1.7.1
				// version written above.
				Assert.Equal(new[] { "Versión de Windows", ".NET Framework 3.5 SP1", "Microsoft Office", "PDF Creator", "PDF Creator Spool" }, filas.Select(f => f.Descripción));
				Assert.Equal(Resultado.OK, filas[1].Resultado);
				Assert.Equal(Resultado.ADVERTENCIA, filas[2].Resultado);
				Assert.Equal(Resultado.AVISO, filas[4].Resultado);
			}
			finally
			{
				// Only the v3.5 subkey is deleted, leaving the rest of NDP in place.
				Entorno.BorrarRegistro(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5");
				Entorno.BorrarRegistro(@"SOFTWARE\PDFCreator");
			}
		}

		[Fact]
		public void Hardware_InformaDeProcesadorMemoriaYDisco()
		{
			// Every row is OK because Hardware sets no other result; only an exception would give
			// ERROR.
			var filas = new Hardware().Comprobar();
			Assert.All(filas, f => Assert.Equal(Resultado.OK, f.Resultado));
			// Matches the "(N núcleos)" part of the processor detail.
			Assert.Contains(System.Environment.ProcessorCount + " núcleos", filas[0].Detalle);
			Assert.StartsWith("Total: ", filas[1].Detalle);
			Assert.Contains("MB libres", filas[2].Detalle);
		}

		[Fact]
		public void Instalación_ConClaveRellenaInfoMNYSinClaveDaError()
		{
			using (var entorno = new Entorno())
			{
				// The key is written directly, rather than through Instalar, so the test can check
				// what Comprobar itself puts into InfoMN.
				Entorno.Registro(Instalación.CLAVE_REGISTRO, "Ruta", entorno.Carpeta);
				Entorno.Registro(Instalación.CLAVE_REGISTRO, "Version", "22.9.3.0");
				var filas = new Instalación().Comprobar();
				Assert.All(filas, f => Assert.Equal(Resultado.OK, f.Resultado));
				Assert.Equal(entorno.Carpeta, InfoMN.RutaPrograma);
				Assert.Equal("22.9.3.0", InfoMN.VersionPrograma);

				// Reiniciar is required here. A failed ComprobarRuta does not clear RutaPrograma,
				// so the first run's path would otherwise remain.
				InfoMN.Reiniciar();
				Entorno.BorrarRegistro(Instalación.CLAVE_REGISTRO);
				filas = new Instalación().Comprobar();
				// Single: the version row is skipped once the path row fails.
				Assert.Equal(Resultado.ERROR, filas.Single().Resultado);
				Assert.True(string.IsNullOrEmpty(InfoMN.RutaPrograma));
			}
		}

		[Fact]
		public void WelleToWeb_AvisaSinIISYAceptaFramework45()
		{
			// 528040 is at least 378389, so the framework row must be OK.
			Entorno.Registro(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 528040);
			try
			{
				var filas = new Requisitos.WelleToWeb.General().Comprobar();
				// With no InetStp MajorVersion value on the machine, the IIS row warns.
				Assert.Equal(Resultado.ADVERTENCIA, filas[0].Resultado);
				Assert.Equal(Resultado.OK, filas[1].Resultado);
			}
			finally
			{
				// Deletes the whole v4 subtree written for this test.
				Entorno.BorrarRegistro(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4");
			}
		}

		[Fact]
		public void RecogerLogs_SinLogsDaOKYConLogsUnArchivoQueSeDescomprime()
		{
			using (var entorno = new Entorno())
			{
				entorno.Instalar();
				// With no Logs folder, Recoger returns its row with the default OK.
				Assert.Equal(Resultado.OK, new RecogerLogs().Comprobar().Single().Resultado);

				// The nested file checks that subfolders go into the archive with their relative
				// paths.
				entorno.Fichero("Logs/error.log", "fallo 1");
				entorno.Fichero("Logs/2024/antiguo.log", "fallo 2");
				var fila = new RecogerLogs().Comprobar().Single();
				Assert.Equal(Resultado.ERROR, fila.Resultado);
				Assert.EndsWith(".gz", fila.Detalle);

				// As frmPrincipal.DescomprimirGZ unpacks it.
				string destino = Path.Combine(entorno.Carpeta, "destino");
				// Decodes the Base64 text in InfoLog and unpacks it into a fresh folder, the way
				// the main form does.
				Compresion.DecompressToDirectory(new MemoryStream(System.Convert.FromBase64String(fila.InfoLog)), destino, null);
				Assert.Equal("fallo 1", File.ReadAllText(Path.Combine(destino, "error.log")));
				Assert.Equal("fallo 2", File.ReadAllText(Path.Combine(destino, "2024", "antiguo.log")));
			}
		}
	}
}
