namespace Herramienta_Soporte.Requisitos
{
	public enum Tipo
	{
		NORMAL,
		INSTALACIONNUEVA
	}

	/// <summary>
	/// What the checks of one run learn about the checked program's installation.
	/// </summary>
	public static class InfoMN
	{
		public static string RutaPrograma { get; set; }

		/// <summary>
		/// The program runs from its installation folder, where dbconfig.ini lives.
		/// </summary>
		public static string RutaProgramaWorkingDirectory { get { return RutaPrograma; } }

		public static string VersionPrograma { get; set; }

		public static Tipo TipoInstalacion { get; set; }

		/// <summary>
		/// Set by ConexionBD when at least one company database answers.
		/// </summary>
		public static bool BDWelleToCorrectas { get; set; }

		/// <summary>
		/// The same flag under its older name.
		/// </summary>
		public static bool BDMNprogramCorrectas { get { return BDWelleToCorrectas; } }

		/// <summary>
		/// Clears what a run found; the installation type comes from the command line and stays.
		/// </summary>
		public static void Reiniciar()
		{
			RutaPrograma = null;
			VersionPrograma = null;
			BDWelleToCorrectas = false;
		}
	}
}
