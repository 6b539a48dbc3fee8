/*
 * Report-loading dialog whose validation also does the loading. The trimmed text is parsed and
 * looked up, and the report found stays in informe for the caller after OK.
 */
using System.Windows.Forms;
using Herramienta_Soporte.Modelo.DAOs;
using Herramienta_Soporte.Modelo.Entidades;

namespace Herramienta_Soporte.Forms
{
	/// <summary>
	/// Asks for a report number and loads that report.
	/// </summary>
	public class frmSeleccionarNumero : frmEntrada
	{
		public informes informe { get; private set; }

		public frmSeleccionarNumero()
		{
			this.Text = "Cargar informe";
			lblEntrada.Text = "Número del informe:";
		}

		protected override bool Validar(string texto)
		{
			int numero;
			// Text that is not a number, such as "abc", leaves informe null without querying the
			// database.
			informe = int.TryParse(texto.Trim(), out numero) ? InformesDAO.obtenerInformes(numero) : null;
			if (informe != null) return true;

			MessageBox.Show(string.Format("No existe el informe número '{0}'.", texto.Trim()), "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
	}
}
