/*
 * Read-only detail window for one RequisitoDetalles. The constructor copies each field into a text
 * box and enables Corregir only when the row carries a fix delegate. Clicking it calls that
 * delegate with a log passed by reference. A non-empty log replaces the Log box, and a failure is
 * reported in a message box, leaving the fields as they were.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Herramienta_Soporte.Requisitos;

namespace Herramienta_Soporte.Forms
{
	/// <summary>
	/// Shows every field of a result row. When the row has a fix, "Corregir" runs it and shows
	/// its log.
	/// </summary>
	public class frmVerRequisito : Form
	{
		readonly RequisitoDetalles requisito;

		TextBox txtCategoria;
		TextBox txtDescripcion;
		TextBox txtResultado;
		TextBox txtMensaje;
		TextBox txtDetalle;
		TextBox txtInfoLog;
		Button btnCorregir;
		Button btnCerrar;

		public frmVerRequisito(RequisitoDetalles requisito)
		{
			InitializeComponent();

			this.requisito = requisito;
			txtCategoria.Text = requisito.Categoría;
			txtDescripcion.Text = requisito.Descripción;
			txtResultado.Text = requisito.Resultado.ToString();
			txtMensaje.Text = requisito.Mensaje;
			txtDetalle.Text = requisito.Detalle;
			txtInfoLog.Text = requisito.InfoLog;
			btnCorregir.Enabled = requisito.Corregir != null;
		}

		private void btnCorregir_Click(object sender, EventArgs e)
		{
			string logCorreccion = null;
			try
			{
				requisito.Corregir(ref logCorreccion);
			}
			catch (Exception ex)
			{
				MessageBox.Show("No se ha podido realizar la corrección: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The other fields are not recomputed here, so the message asks the user to run the
			// checks again.
			if (!string.IsNullOrEmpty(logCorreccion)) txtInfoLog.Text = logCorreccion;
			MessageBox.Show("Corrección realizada. Vuelva a realizar las comprobaciones.", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void btnCerrar_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Boxes taller than 20 pixels become multiline with both scroll bars. All of them are
		/// read-only and stretch with the window's width.
		/// </summary>
		static TextBox crearTexto(string nombre, int y, int alto)
		{
			return new TextBox() {
				Name = nombre,
				Location = new Point(100, y),
				Size = new Size(480, alto),
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				Multiline = alto > 20,
				ScrollBars = alto > 20 ? ScrollBars.Both : ScrollBars.None,
				ReadOnly = true
			};
		}

		private void InitializeComponent()
		{
			this.txtCategoria = crearTexto("txtCategoria", 12, 20);
			this.txtDescripcion = crearTexto("txtDescripcion", 38, 20);
			this.txtResultado = crearTexto("txtResultado", 64, 20);
			this.txtMensaje = crearTexto("txtMensaje", 90, 50);
			this.txtDetalle = crearTexto("txtDetalle", 146, 100);
			this.txtInfoLog = crearTexto("txtInfoLog", 252, 150);
			this.btnCorregir = new Button();
			this.btnCerrar = new Button();
			this.SuspendLayout();
			string[] etiquetas = { "Categoría", "Descripción", "Resultado", "Mensaje", "Detalle", "Log" };
			int[] posiciones = { 12, 38, 64, 90, 146, 252 };
			for (int i = 0; i < etiquetas.Length; i++)
				this.Controls.Add(new Label() { Text = etiquetas[i], Location = new Point(12, posiciones[i] + 3), Size = new Size(85, 17) });
			// 
			// btnCorregir
			// 
			this.btnCorregir.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCorregir.Location = new Point(382, 412);
			this.btnCorregir.Name = "btnCorregir";
			this.btnCorregir.Size = new Size(95, 30);
			this.btnCorregir.TabIndex = 6;
			this.btnCorregir.Text = "Corregir";
			this.btnCorregir.Click += new EventHandler(this.btnCorregir_Click);
			// 
			// btnCerrar
			// 
			this.btnCerrar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCerrar.Location = new Point(485, 412);
			this.btnCerrar.Name = "btnCerrar";
			this.btnCerrar.Size = new Size(95, 30);
			this.btnCerrar.TabIndex = 7;
			this.btnCerrar.Text = "Cerrar";
			this.btnCerrar.Click += new EventHandler(this.btnCerrar_Click);
			// 
			// frmVerRequisito
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(592, 454);
			this.Controls.Add(this.txtCategoria);
			this.Controls.Add(this.txtDescripcion);
			this.Controls.Add(this.txtResultado);
			this.Controls.Add(this.txtMensaje);
			this.Controls.Add(this.txtDetalle);
			this.Controls.Add(this.txtInfoLog);
			this.Controls.Add(this.btnCorregir);
			this.Controls.Add(this.btnCerrar);
			this.Name = "frmVerRequisito";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Detalle del requisito";
			this.ResumeLayout(false);
		}
	}
}
