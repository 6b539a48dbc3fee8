using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Herramienta_Soporte.Requisitos;

namespace Herramienta_Soporte
{
	static class Program
	{
		/// <summary>
		/// True when this process runs as 32 bits.
		/// </summary>
		public static bool es32Bits { get { return IntPtr.Size == 4; } }

		[DllImport("user32.dll")]
		static extern bool SetProcessDPIAware();

		/// <summary>
		/// Makes screen captures use real pixels. Only Windows has the call.
		/// </summary>
		public static void SetDpiAwareness()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT) SetProcessDPIAware();
		}

		/// <summary>
		/// "/nueva" as first argument marks a new installation, which also checks the SQL
		/// instances.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length > 0 && args[0].Equals("/nueva", StringComparison.OrdinalIgnoreCase))
				InfoMN.TipoInstalacion = Tipo.INSTALACIONNUEVA;

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new frmPrincipal());
		}
	}
}
