/*
 * Password dialog built on frmEntrada. The box masks what is typed. Validar accepts only text
 * equal to the App.config setting; otherwise it warns and selects the text for retyping.
 */
using System.Configuration;
using System.Windows.Forms;

namespace Herramienta_Soporte.Forms
{
	/// <summary>
	/// Asks for the administrator password (App.config "ClaveAdministrador").
	/// </summary>
	public class frmClaveAdministrador : frmEntrada
	{
		public frmClaveAdministrador()
		{
			this.Text = "Administrador";
			lblEntrada.Text = "Clave de administrador:";
			txtEntrada.UseSystemPasswordChar = true;
		}

		protected override bool Validar(string texto)
		{
			if (texto == ConfigurationManager.AppSettings["ClaveAdministrador"]) return true;

			MessageBox.Show("La clave no es correcta.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			txtEntrada.SelectAll();
			return false;
		}
	}
}
