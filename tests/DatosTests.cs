/*
 * Runs the Datos checks against the seeded test server and pins the message, detail or log text of
 * each row it recognises. ConexionBD runs first because it fills the shared InfoMN state those
 * checks read. The test then applies five of the rows' Corregir delegates and verifies each repair
 * with a direct query. Finally it runs the checks again and expects three of the repaired rows to
 * come back OK. Rows are looked up by description, so descriptions within the category must be
 * unique.
 */
using System.Linq;
using Herramienta_Soporte.Requisitos;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class DatosTests
	{
		[Fact]
		public void Datos_EncuentraLosFallosYSusCorreccionesLosReparan()
		{
			using (var servidor = new ServidorSql())
			{
				// Only its side effects on InfoMN are needed, so the rows it returns are
				// discarded.
				ServidorSql.Comprobar("Requisitos.Generales.ConexionBD");
				// ToDictionary throws on a duplicate description. f.Descripción throws on a null
				// row, so this line also requires every row to be non-null with a distinct
				// description.
				var filas = ServidorSql.Comprobar("Requisitos.Incidencias.Datos").ToDictionary(f => f.Descripción);

				Assert.Equal(Resultado.OK, filas["Operador Supervisor"].Resultado);
				Assert.Equal("Puede haber valores incorrectos de fecha en la tabla cliValoresPerfil de la empresa 1", filas["Fechas del perfil"].Mensaje);
				Assert.Contains("Nombre: Cliente Futuro Fecha nacimiento: 01/01/2999", filas["Fechas nacimiento"].InfoLog);
				// This is an exact match, so each listed entry must end with a newline.
				Assert.Equal("CodCliente: 99 INumExp: 2 IYear: 2024" + System.Environment.NewLine, filas["Cliente Principal"].InfoLog);
				Assert.Contains("La tabla exclipro de la empresa 1 relaciona el expediente EXP-1/2024 (inumexp 1) con el clientes con icodcli = 50", filas["Inexistentes relacionados con expediente"].Detalle);
				// Here the lines are joined by NewLine with no trailing newline, unlike the log
				// above.
				Assert.Equal("Base común tabla pestanasActuPredef" + System.Environment.NewLine + "Actuación con id = 4", filas["Actuaciones Predefinidas"].Detalle);
				Assert.Equal(Resultado.ERROR, filas["Tipos de Fichero"].Resultado);
				Assert.StartsWith("Empresa 1: el tipo de fichero 'Alumno' no existe", filas["Tipos de Fichero"].Mensaje);
				Assert.Contains("La empresa 2 tiene tiposBD duplicados: 4", filas["Tipos de Fichero"].Mensaje);
				Assert.Equal("Hay 1 previsiones de cobro con clientes asociados que no existen", filas["Previsiones Clientes No existen"].Mensaje);
				Assert.Equal("Hay 1 facturas con clientes asociados que no existen", filas["Facturas Clientes No existen"].Mensaje);
				Assert.Contains("El expediente EXP-1/2024 (inumexp 1) de la empresa 1 tiene NIG NIG1 y núm. de autos A-1 mientras que su juzgado principal tiene NIG NIG1 y núm. de autos A-2", filas["Juzgado Principal Expedientes"].Detalle);
				Assert.Contains("El expediente EXP-3/2024 (inumexp 3) de la empresa 1 tiene NIG NIG3 y núm. de autos vacío pero no tiene juzgado principal", filas["Juzgado Principal Expedientes"].Detalle);
				Assert.Contains("El abogados Abogado Dos (codigo 2) de la empresa 1 no tiene añadido su correo principal", filas["Diremail principales"].Detalle);
				Assert.Equal("Hay 2 actuaciones de expediente que no están bien enlazadas a su juzgado", filas["Juzgados actuaciones expedientes"].Mensaje);
				Assert.Contains("está asociada 2 veces al trabajador 3", filas["Recordatorios de trabajadores"].Detalle);
				Assert.Equal("Puede haber valores de fecha incorrectos en la tabla PersoValores de la empresa 1" + System.Environment.NewLine + "   idCampo:1, codigo:2, valor:[2020-12-12]" + System.Environment.NewLine, filas["Fechas de persovalores"].InfoLog);

				// The corrections below may show message boxes. Vigilar answers them so the test
				// does not hang.
				Mensajes.Vigilar();
				// The same log variable is passed by reference to every correction.
				string log = null;
				filas["Fechas del perfil"].Corregir(ref log);
				Assert.Equal("01/02/1990", ServidorSql.Valor(1, "SELECT valor FROM cliValoresPerfil WHERE icodcli = 2"));
				filas["Tipos de Fichero"].Corregir(ref log);
				Assert.Equal("Alumno", ServidorSql.Valor(1, "SELECT tipofichero FROM tipoficherocli WHERE tipobd = 5"));
				filas["Juzgado Principal Expedientes"].Corregir(ref log);
				Assert.Equal("A-1", ServidorSql.Valor(1, "SELECT snumasunto FROM expedien WHERE inumexp = 1"));
				Assert.Equal("NIG5", ServidorSql.Valor(2, "SELECT NIG FROM expjuzga WHERE numexp = 5"));
				filas["Juzgados actuaciones expedientes"].Corregir(ref log);
				// Valor returns the column's typed value, so the expectation is an int, not text.
				Assert.Equal(5, ServidorSql.Valor(1, "SELECT codjuzga FROM segexp WHERE id = 1"));
				filas["Recordatorios de trabajadores"].Corregir(ref log);
				// Removing the duplicated reminder leaves two rows in the table.
				Assert.Equal(2, ServidorSql.Valor(1, "SELECT COUNT(*) FROM segtrab"));

				// Reruns the checks on the repaired data. Only the three listed rows are expected
				// to be OK again.
				filas = ServidorSql.Comprobar("Requisitos.Incidencias.Datos").ToDictionary(f => f.Descripción);
				foreach (string corregida in new[] { "Fechas del perfil", "Juzgados actuaciones expedientes", "Recordatorios de trabajadores" })
					Assert.Equal(Resultado.OK, filas[corregida].Resultado);
			}
		}
	}
}
