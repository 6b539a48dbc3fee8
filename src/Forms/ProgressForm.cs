/*
 * Runs caller-supplied work on a BackgroundWorker behind a modal dialog with a bar and a message.
 * Loading the form starts the worker with Argument. The work reports through SetProgress, and the
 * worker hands those reports to the UI thread. When the work ends, any exception's message is
 * shown and the form closes. Subscribe to DoWork and set Argument before the form is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Herramienta_Soporte.Forms
{
	/// <summary>
	/// Modal window that runs DoWork on a background thread, shows its progress and closes itself
	/// when the work ends.
	/// </summary>
	public class ProgressForm : Form
	{
		public delegate void DoWorkEventHandler(ProgressForm sender, DoWorkEventArgs e);

		public event DoWorkEventHandler DoWork;

		/// <summary>
		/// Handed to DoWork as e.Argument.
		/// </summary>
		public object Argument { get; set; }

		ProgressBar progressBar;
		Label lblMensaje;
		BackgroundWorker worker;

		public ProgressForm(string título)
		{
			InitializeComponent();
			this.Text = título;
		}

		/// <summary>
		/// Can be called from the work's thread.
		/// </summary>
		public void SetProgress(int porcentaje, string mensaje)
		{
			// This works because WorkerReportsProgress is set true. The worker was started from
			// the UI thread in Load, so ProgressChanged runs there and may touch the controls.
			worker.ReportProgress(porcentaje, mensaje);
		}

		private void ProgressForm_Load(object sender, EventArgs e)
		{
			worker.RunWorkerAsync(Argument);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (DoWork != null) DoWork(this, e);
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Clamped to the bar's range, so a report of 120 shows as 100 and -5 as 0 instead of
			// throwing.
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, e.ProgressPercentage));
			lblMensaje.Text = e.UserState as string;
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
				MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			this.Close();
		}

		private void InitializeComponent()
		{
			this.progressBar = new ProgressBar();
			this.lblMensaje = new Label();
			this.worker = new BackgroundWorker();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new Point(12, 40);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(360, 23);
			this.progressBar.TabIndex = 0;
			// 
			// lblMensaje
			// 
			this.lblMensaje.Location = new Point(12, 12);
			this.lblMensaje.Name = "lblMensaje";
			this.lblMensaje.Size = new Size(360, 20);
			this.lblMensaje.TabIndex = 1;
			// 
			// worker
			// 
			this.worker.WorkerReportsProgress = true;
			this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
			this.worker.ProgressChanged += new ProgressChangedEventHandler(this.worker_ProgressChanged);
			this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
			// 
			// ProgressForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(384, 81);
			this.ControlBox = false;
			this.Controls.Add(this.lblMensaje);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Load += new EventHandler(this.ProgressForm_Load);
			this.ResumeLayout(false);
		}
	}
}
