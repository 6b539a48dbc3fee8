/*
 * Creates files in the test server's temporary folder and compares them with the file references
 * seeded in its databases. One test counts, for the common base and each company, the referenced
 * files that are missing from the folder. The other compares each mail-attachment folder with the
 * database, in both directions.
 */
using System.Linq;
using Herramienta_Soporte.Requisitos;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class DocumentacionTests
	{
		[Fact]
		public void Ficheros_CuentaLosQueFaltanPorEmpresa()
		{
			using (var servidor = new ServidorSql())
			{
				servidor.Entorno.Fichero("adjuntos_mail/7/2024/factura.pdf");
				servidor.Entorno.Fichero("cli/cliente1.pdf");
				servidor.Entorno.Fichero("docs/carta.doc");
				// The category is named by its type path relative to the root namespace.
				var filas = ServidorSql.Comprobar("Requisitos.Documentacion.Ficheros");

				Assert.Equal(new[] { "Ficheros advAboCom", "Ficheros empresa 1", "Ficheros empresa 2" }, filas.Select(f => f.Descripción));
				Assert.Equal(Resultado.ERROR, filas[0].Resultado);
				// 1 missing out of 2 gives 50%. In the next row, 1 out of 3 shows as 33%.
				Assert.Equal("1 de 2 (un 50%) de los ficheros NO existen en la carpeta", filas[0].Mensaje);
				Assert.Equal("1 de 3 (un 33%) de los ficheros NO existen en la carpeta", filas[1].Mensaje);
				Assert.Contains("falta.pdf", filas[1].InfoLog);
				Assert.Equal(Resultado.OK, filas[2].Resultado);
				// A company with no referenced files stays OK and reports zero validated.
				Assert.Equal("0 ficheros validados", filas[2].Mensaje);
			}
		}

		[Fact]
		public void LimpiezaAdjuntosMail_ListaLosQueFaltanYLosQueSobran()
		{
			using (var servidor = new ServidorSql())
			{
				servidor.Entorno.Fichero("adjuntos_mail/7/2024/factura.pdf");
				servidor.Entorno.Fichero("adjuntos_mail/7/2024/sobra.pdf");
				servidor.Entorno.Fichero("adjuntos_mail/Emailer/boletin.pdf");
				var filas = ServidorSql.Comprobar("Requisitos.Documentacion.LimpiezaAdjuntosMail");

				// One row per user folder, named from the database, plus one row for the Emailer
				// folder.
				Assert.Equal(new[] { "Limpiar Mail de Supervisor (1)", "Limpiar Mail de Ana (7)", "Limpiar Mail de Emailer" }, filas.Select(f => f.Descripción));
				Assert.Equal(Resultado.OK, filas[0].Resultado);
				Assert.Equal(Resultado.ADVERTENCIA, filas[1].Resultado);
				// Equal totals (2 and 2) can still hide one missing file and one extra file,
				// because the comparison is by name.
				Assert.StartsWith("Total BD: 2. Total Carpeta: 2", filas[1].Detalle);
				Assert.Contains("Ficheros que FALTAN: 1.", filas[1].Mensaje);
				Assert.Contains("Ficheros que SOBRAN: 1.", filas[1].Mensaje);
				// The Emailer folder's file causes no warning.
				Assert.Equal(Resultado.OK, filas[2].Resultado);
			}
		}
	}
}
