/*
 * Opens the main form with the server running and invokes its private handler for Iniciar
 * Comprobaciones through reflection. It then reads the private Resultados list to check which
 * categories were produced and that every row has a description.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Herramienta_Soporte.Requisitos;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class PrincipalTests
	{
		/// <summary>
		/// "Iniciar Comprobaciones" on the Generales tab, with the progress window, as the user
		/// runs it.
		/// </summary>
		[Fact]
		public void IniciarComprobaciones_CreaCadaComprobacionDeLaPestaña()
		{
			using (var servidor = new ServidorSql())
			using (var principal = new frmPrincipal())
			{
				Mensajes.Vigilar();
				principal.Show();
				// The handler is private, so reflection calls it, passing null for both sender and
				// event arguments.
				typeof(frmPrincipal).GetMethod("btnEjecutar_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(principal, new object[] { null, null });

				var resultados = (BindingList<RequisitoDetalles>)typeof(frmPrincipal).GetField("Resultados", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(principal);
				// Distinct keeps the order of first appearance, so this also checks that the
				// categories come out in this order.
				Assert.Equal(new[] { "1.- Hardware", "2.- Software", "3.- Instalación", "4.- Conexión a BD", "5.- Logs", "6.- Estructura BD", "7.- Configuración", "8.- Datos", "9.- WelleTo Web" },
					resultados.Select(r => r.Categoría).Distinct());
				Assert.DoesNotContain(resultados, r => r.Descripción == null);
			}
		}
	}
}
