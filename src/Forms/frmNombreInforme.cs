using System;
using System.Windows.Forms;

namespace Herramienta_Soporte.Forms
{
	/// <summary>
	/// Asks for the name of a report before it is saved.
	/// </summary>
	public class frmNombreInforme : frmEntrada
	{
		/// <summary>
		/// The machine's name and the current time.
		/// </summary>
		public static string NombreDefecto
		{
			get { return string.Format("{0} {1}", Environment.MachineName, DateTime.Now.ToString("dd-MM-yyyy HH.mm")); }
		}

		public string Nombre { get { return txtEntrada.Text.Trim(); } }

		public frmNombreInforme()
		{
			this.Text = "Guardar informe";
			lblEntrada.Text = "Nombre del informe:";
			txtEntrada.Text = NombreDefecto;
		}

		protected override bool Validar(string texto)
		{
			if (texto.Trim() != "") return true;

			MessageBox.Show("El nombre del informe no puede estar vacío.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
	}
}
