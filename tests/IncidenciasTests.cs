/*
 * Runs the Incidencias Configuracion check against the company databases that ServidorSql serves,
 * and applies the corrections of its rows in order. The same log string is shared by those
 * corrections. The test then reads the databases to see what changed, and reruns the check
 * expecting every row to be OK with no correction left.
 */
using System.Linq;
using Herramienta_Soporte.Requisitos;
using Herramienta_Soporte.Requisitos.Generales;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class IncidenciasTests
	{
		[Fact]
		public void Configuracion_EmpresaSinConfigSeCopiaYFechasLexnetFuturasSeCorrigen()
		{
			using (var servidor = new ServidorSql())
			{
				new ConexionBD().Comprobar();
				var filas = ServidorSql.Comprobar("Requisitos.Incidencias.Configuracion");

				Assert.Equal(Resultado.ERROR, filas[0].Resultado);
				Assert.Equal("No existe la configuración de la empresa 2", filas[0].Mensaje);
				// The same variable goes by ref to both corrections, so the assertions on it see
				// what each one wrote.
				string log = null;
				filas[0].Corregir(ref log);
				Assert.Equal("cli", ServidorSql.Valor(2, "SELECT Adjuntos FROM config"));

				Assert.Equal(Resultado.ADVERTENCIA, filas[1].Resultado);
				Assert.Equal("Hay fechas futuras en la tabla lexnetconfig", filas[1].Mensaje);
				Mensajes.Vigilar();
				filas[1].Corregir(ref log);
				Assert.Contains("idcampo:1, valor:[2999-01-01T10:00:00.000+01:00]", log);
				// Row id 2 holds a past date and keeps it, while row id 1 held the 2999 date
				// recorded in the log and now starts with the current year.
				Assert.Equal("2020-01-01T10:00:00.000+01:00", ServidorSql.Valor(1, "SELECT valor FROM lexnetconfig WHERE id = 2"));
				Assert.StartsWith(System.DateTime.Now.Year + "-", (string)ServidorSql.Valor(1, "SELECT valor FROM lexnetconfig WHERE id = 1"));
				// Company 2's future date is corrected too, and its unreadable date does not
				// make company 1's valid one an error.
				Assert.StartsWith(System.DateTime.Now.Year + "-", (string)ServidorSql.Valor(2, "SELECT valor FROM lexnetconfig WHERE id = 10"));
				// The row left unchanged is not mentioned in the log.
				Assert.DoesNotContain("id:2,", log);

				// The detail holds one line per operator: the fields are separated by three spaces
				// and the line ends with a newline.
				Assert.Equal("Operador: Ana   Linea: 1   Entrada: pop.ejemplo.es/995/SSL=1   Salida: smtp.ejemplo.es/465/SSL=1   Otros: CONTRASEÑAS DISTINTAS   " + System.Environment.NewLine, filas[2].Detalle);

				// After both corrections, a fresh run finds nothing to report or correct.
				Assert.All(ServidorSql.Comprobar("Requisitos.Incidencias.Configuracion"), f => Assert.True(f.Resultado == Resultado.OK && f.Corregir == null));
			}
		}
	}
}
