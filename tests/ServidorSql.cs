using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Herramienta_Soporte.Auxiliar;

namespace Herramienta_Soporte.Tests
{
	/// <summary>
	/// The SQL Server stand-in (stubs/sqlserver.py) on a free port, with the databases of
	/// tests/data, a dbconfig.ini for it in the program's folder (also the current folder) and
	/// the reports connection string pointing at it. Dispose stops it.
	/// </summary>
	public class ServidorSql : IDisposable
	{
		public static readonly string Raiz = BuscarRaiz();
		public readonly Entorno Entorno = new Entorno();
		readonly Process proceso;
		readonly string carpetaActual = Environment.CurrentDirectory;

		static string BuscarRaiz()
		{
			string carpeta = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(carpeta, "stubs", "sqlserver.py")))
				carpeta = Path.GetDirectoryName(carpeta.TrimEnd('/'));
			return carpeta;
		}

		public static int PuertoLibre()
		{
			var escucha = new TcpListener(IPAddress.Loopback, 0);
			escucha.Start();
			int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
			escucha.Stop();
			return puerto;
		}

		public ServidorSql()
		{
			int puerto = PuertoLibre();
			string datos = Path.Combine(Raiz, "tests", "data");
			string argumentos = string.Format("stubs/sqlserver.py --port {0} --data \"{1}\" {2}/login.sql {2}/comun.sql advAboUsu1:{2}/empresa.sql advAboUsu2:{2}/empresa.sql {2}/empresas.sql HerramientaSoporte:src/App_Data/SQL/Informes.sql",
				puerto, Path.Combine(Entorno.Carpeta, "sql"), datos);
			proceso = Process.Start(new ProcessStartInfo("python3", argumentos) {
				WorkingDirectory = Raiz, UseShellExecute = false, RedirectStandardOutput = true
			});
			if (proceso.StandardOutput.ReadLine() == null) throw new Exception("El sustituto de SQL Server no ha arrancado");

			Entorno.Instalar();
			// The folders in the config tables of the test databases are relative.
			Environment.CurrentDirectory = Entorno.Carpeta;
			Entorno.Fichero("dbconfig.ini", string.Format("IP=127.0.0.1\r\nPuerto={0}\r\nUser=soporte\r\nPassword={1}\r\n", puerto, Claves.encriptar("Clave.123")));
			global::Modelo.Configuracion.Dbconfig.leerDbconfig();

			Entorno.ConexionInformes(string.Format("Data Source=127.0.0.1,{0};Initial Catalog=HerramientaSoporte;User ID=soporte;Password=Clave.123", puerto));
		}

		/// <summary>
		/// Runs a check created as frmPrincipal creates it, by its name in Categorias.
		/// </summary>
		public static System.Collections.Generic.List<Requisitos.RequisitoDetalles> Comprobar(string clase)
		{
			var requisito = (Requisitos.IRequisito)typeof(frmPrincipal).Assembly.CreateInstance("Herramienta_Soporte." + clase);
			return requisito.Comprobar();
		}

		/// <summary>
		/// One value read from a company's database (0: the common one).
		/// </summary>
		public static object Valor(int empresa, string sql)
		{
			return Modelo.Factorias.ConexionSql.valorUnico(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(empresa), sql);
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = carpetaActual;
			Modelo.Factorias.ConexionSql.clearPools();
			proceso.Kill();
			proceso.WaitForExit();
			Entorno.Dispose();
		}
	}
}
