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
				string log = null;
				filas[0].Corregir(ref log);
				Assert.Equal("cli", ServidorSql.Valor(2, "SELECT Adjuntos FROM config"));

				Assert.NotNull(filas[1].Corregir);
				filas[1].Corregir(ref log);
				Assert.Contains("idcampo:1, valor:[2999-01-01T10:00:00.000+01:00]", log);
				Assert.Equal("2020-01-01T10:00:00.000+01:00", ServidorSql.Valor(1, "SELECT valor FROM lexnetconfig WHERE id = 2"));
				Assert.StartsWith(System.DateTime.Now.Year + "-", (string)ServidorSql.Valor(1, "SELECT valor FROM lexnetconfig WHERE id = 1"));

				Assert.Equal("Operador: Ana   Linea: 1   Entrada: pop.ejemplo.es/995/SSL=1   Salida: smtp.ejemplo.es/465/SSL=1   Otros: CONTRASEÑAS DISTINTAS   " + System.Environment.NewLine, filas[2].Detalle);

				Assert.All(ServidorSql.Comprobar("Requisitos.Incidencias.Configuracion"), f => Assert.True(f.Resultado == Resultado.OK && f.Corregir == null));
			}
		}
	}
}
