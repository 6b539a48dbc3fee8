/*
 * Compares each database's schema with the XML for the installed version. The first row reports
 * missing and extra fields, and the second lists tables without a primary key. ConexionBD runs
 * first to fill InfoMN. A version with no XML gives an AVISO instead.
 */
using System.Linq;
using Herramienta_Soporte.Requisitos;
using Herramienta_Soporte.Requisitos.Generales;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class EstructuraBDTests
	{
		/// <summary>
		/// advAboUsu2 lacks segcli.icodcli (a field of the 22.9.3.0 base), has an extra
		/// clientes.observaciones and its segcli has no primary key.
		/// </summary>
		[Fact]
		public void EstructuraBD_ComparaConElXmlYBuscaTablasSinClave()
		{
			using (var servidor = new ServidorSql())
			{
				new ConexionBD().Comprobar();
				var filas = new EstructuraBD().Comprobar();

				Assert.Equal(Resultado.ADVERTENCIA, filas[0].Resultado);
				// Replace turns the expected "\r\n" into the platform newline so the text compares
				// on any OS. Only advAboUsu2 has entries under its heading.
				Assert.Equal("advAboCom:\r\n------------------------\r\nadvAboUsu1:\r\n------------------------\r\nadvAboUsu2:\r\n------------------------\r\n<= 16.11.3.0: Faltan 1 campos\r\n------------------------\r\nFALTA segcli.icodcli (<= 16.11.3.0)\r\n".Replace("\r\n", System.Environment.NewLine), filas[0].Detalle);
				Assert.Contains("SOBRA clientes.observaciones (Versión N/D)", filas[0].InfoLog);

				Assert.Equal(Resultado.ADVERTENCIA, filas[1].Resultado);
				Assert.StartsWith("Hay 1 tablas sin clave primaria", filas[1].Mensaje);
				Assert.EndsWith("advAboUsu2:" + System.Environment.NewLine + "segcli" + System.Environment.NewLine, filas[1].Detalle);
			}
		}

		[Fact]
		public void EstructuraBD_SinXmlDeLaVersionAvisa()
		{
			using (var servidor = new ServidorSql())
			{
				new ConexionBD().Comprobar();
				// Overrides the version that the environment registered.
				InfoMN.VersionPrograma = "1.0.0.0";
				var fila = new EstructuraBD().Comprobar()[0];
				Assert.Equal(Resultado.AVISO, fila.Resultado);
				Assert.Equal("No existe XML para la BD de la versión 1.0.0.0", fila.Mensaje);
			}
		}
	}
}
