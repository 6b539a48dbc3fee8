/*
 * Base for one-field dialogs. Subclasses set the label and override Validar. Aceptar closes with
 * OK only when Validar returns true, and Cancelar closes through its own DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Herramienta_Soporte.Forms
{
	/// <summary>
	/// Dialog that asks for one value. Aceptar closes it with OK only when Validar accepts the
	/// text; the small dialogs of the tool derive from it.
	/// </summary>
	public class frmEntrada : Form
	{
		protected Label lblEntrada;
		protected TextBox txtEntrada;
		Button btnAceptar;
		Button btnCancelar;

		public frmEntrada()
		{
			InitializeComponent();
		}

		/// <summary>
		/// True when the text can be accepted; otherwise it tells the user why.
		/// </summary>
		protected virtual bool Validar(string texto)
		{
			return true;
		}

		private void btnAceptar_Click(object sender, EventArgs e)
		{
			// A false result leaves the dialog open with no DialogResult set.
			if (!Validar(txtEntrada.Text)) return;

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void InitializeComponent()
		{
			this.lblEntrada = new Label();
			this.txtEntrada = new TextBox();
			this.btnAceptar = new Button();
			this.btnCancelar = new Button();
			this.SuspendLayout();
			// 
			// lblEntrada
			// 
			this.lblEntrada.Location = new Point(12, 12);
			this.lblEntrada.Name = "lblEntrada";
			this.lblEntrada.Size = new Size(300, 17);
			this.lblEntrada.TabIndex = 0;
			// 
			// txtEntrada
			// 
			this.txtEntrada.Location = new Point(12, 34);
			this.txtEntrada.Name = "txtEntrada";
			this.txtEntrada.Size = new Size(300, 20);
			this.txtEntrada.TabIndex = 1;
			// 
			// btnAceptar
			// 
			this.btnAceptar.Location = new Point(156, 66);
			this.btnAceptar.Name = "btnAceptar";
			this.btnAceptar.Size = new Size(75, 28);
			this.btnAceptar.TabIndex = 2;
			this.btnAceptar.Text = "Aceptar";
			this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
			// 
			// btnCancelar
			// 
			this.btnCancelar.DialogResult = DialogResult.Cancel;
			this.btnCancelar.Location = new Point(237, 66);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new Size(75, 28);
			this.btnCancelar.TabIndex = 3;
			this.btnCancelar.Text = "Cancelar";
			// 
			// frmEntrada
			// 
			this.AcceptButton = this.btnAceptar;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new Size(324, 106);
			this.Controls.Add(this.lblEntrada);
			this.Controls.Add(this.txtEntrada);
			this.Controls.Add(this.btnAceptar);
			this.Controls.Add(this.btnCancelar);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmEntrada";
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
