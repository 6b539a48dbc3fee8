using System.Configuration;
using System.Data.SqlClient;
using Dbconfig = global::Modelo.Configuracion.Dbconfig;

namespace Herramienta_Soporte.Modelo.Configuracion
{
	/// <summary>
	/// Connection strings to the checked program's databases, from dbconfig.ini.
	/// </summary>
	public static class ObtenerConfiguracion
	{
		/// <summary>
		/// Prefix of the database names (App.config "Instancia").
		/// </summary>
		public static string instancia { get { return ConfigurationManager.AppSettings["Instancia"] ?? ""; } }

		/// <summary>
		/// The common database.
		/// </summary>
		public static string ConnectionString()
		{
			return ConnectionString(0);
		}

		/// <summary>
		/// Company 0 is the common database; any other number is that company's database.
		/// </summary>
		public static string ConnectionString(int numEmpresa)
		{
			return ConnectionString(instancia + (numEmpresa == 0 ? "advAboCom" : "advAboUsu" + numEmpresa));
		}

		public static string ConnectionString(string database)
		{
			var builder = new SqlConnectionStringBuilder();
			builder.DataSource = Dbconfig.instanciaBD + "," + Dbconfig.puertoBD;
			builder.InitialCatalog = database;
			if (Dbconfig.autenticacionWindows)
				builder.IntegratedSecurity = true;
			else
			{
				builder.UserID = Dbconfig.usuarioBD;
				builder.Password = Dbconfig.contrasenaBD;
			}
			return builder.ConnectionString;
		}
	}
}
