/*
 * Checks the database setup behind the program and returns one RequisitoDetalles per check, each
 * built through RequisitoDetalles.ejecutar. Comprobar runs them as a chain. It does nothing when
 * InfoMN.RutaPrograma is empty, then reads dbconfig.ini, then runs a timed query against master.
 * Only if that connection is fully correct does it go on to the language, online-state,
 * company-database, version/space and auto-start instance checks. The company-database check sets
 * the shared InfoMN.BDWelleToCorrectas flag that the Configuracion checks read.
 * ObtenerListaEmpresas and ObtenerListaEmpresasInt are public, so those checks reuse the same list
 * of companies from the director table.
 */
using Herramienta_Soporte.Modelo.Configuracion;
using Herramienta_Soporte.Modelo.Factorias;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;

namespace Herramienta_Soporte.Requisitos.Generales
{
	public class ConexionBD : IRequisito
	{
		public string Descripción { get { return "Conexión a BD"; } }

		/// <summary>
		/// Used only by the connection test query; the other queries here pass no timeout.
		/// </summary>
		private const int DEFAULT_TIMEOUT = 10;


		
		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> respuesta = new List<RequisitoDetalles>();

			if (string.IsNullOrEmpty(InfoMN.RutaPrograma)) return respuesta;

			RequisitoDetalles rDbconfig = RequisitoDetalles.ejecutar(ComprobarDbconfig);
			respuesta.Add(rDbconfig);

			// Only an ERROR stops here; a dbconfig warning still lets the connection be tried.
			if (rDbconfig.Resultado == Resultado.ERROR) return respuesta;

			RequisitoDetalles rInstancia = RequisitoDetalles.ejecutar(ComprobarConexionInstancia);
			respuesta.Add(rInstancia);

			// Unlike the step above, a warning also stops the chain: if only one database matches
			// the prefix pattern, ComprobarConexionInstancia returns ADVERTENCIA and none of the
			// five later checks run.
			if (rInstancia.Resultado != Resultado.CORRECTO) return respuesta;

			respuesta.Add(RequisitoDetalles.ejecutar(ComprobarIdiomaUsuario));
			respuesta.Add(RequisitoDetalles.ejecutar(ComprobarBDOnline));
			respuesta.Add(RequisitoDetalles.ejecutar(ComprobarBasesDatos));
			respuesta.Add(RequisitoDetalles.ejecutar(ComprobarVersionYEspacio));
			// ComprobarInstanciasSQL returns null when the install type is not a new installation,
			// and that null is added to the list as it is.
			respuesta.Add(RequisitoDetalles.ejecutar(ComprobarInstanciasSQL));

			return respuesta;

		}
		#region dbconfig
		/// <summary>
		/// The path in Detalle is only shown; leerDbconfig reads the file itself, and any exception
		/// it throws becomes an ERROR carrying its message. InfoLog is filled after the try, so the
		/// file content is logged even when reading failed.
		/// </summary>
		private RequisitoDetalles ComprobarDbconfig()
		{
			RequisitoDetalles req = new RequisitoDetalles("dbconfig.ini");

			req.Detalle = Path.Combine(InfoMN.RutaProgramaWorkingDirectory, "dbconfig.ini");
			try
			{
				global::Modelo.Configuracion.Dbconfig.leerDbconfig();
			}
			catch (Exception ex)
			{
				req.Resultado = Resultado.ERROR;
				req.Mensaje = ex.Message;
			}

			req.InfoLog = global::Modelo.Configuracion.Dbconfig.ContenidoFichero;


			return req;
		}

		#endregion
		#region Conexion con instancia
		private RequisitoDetalles ComprobarConexionInstancia()
		{
			RequisitoDetalles req = new RequisitoDetalles("Conexión a base de datos");

			try
			{
				Stopwatch sw = new Stopwatch();
				sw.Start();
				// Realizamos una consulta arbitraria a master que va a devolver las bases de datos que empiezan por lo que tenga el instance.
				DataTable dt = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString("master"), "select * from sys.databases WHERE name like @patron",
					new List<Parametro>() { new Parametro(DbType.String, "patron", ObtenerConfiguracion.instancia + "advAbo%") },
					timeOut: DEFAULT_TIMEOUT);
				sw.Stop();
				req.Detalle = string.Format("Tiempo conexión: {0} ms", sw.ElapsedMilliseconds);
				// The pattern is the configured instance prefix followed by advAbo and any suffix.
				// Fewer than two matching databases is a warning, not an error, because the
				// connection itself worked. The time in Detalle covers the whole query.
				if (dt.Rows.Count < 2)
				{
					req.Resultado = Resultado.ADVERTENCIA;
					req.Mensaje = "No existen las bases de datos de WelleTo";
				}
			}
			catch (Exception ex) // No ha podido hacer esa consulta por algún motivo, normalmente caída y resistencia al arranque.
			{
				req.Resultado = Resultado.ERROR;
				req.Mensaje = "No se ha podido conectar a la base de datos: " + ex.Message;
			}


			return req;
		}
		#endregion
		#region Usuario
		/// <summary>
		/// Reads the session language and the login name over the master connection. Any language
		/// text other than exactly Español is an ERROR, and the delegate set in Corregir changes
		/// that login's default language.
		/// </summary>
		private RequisitoDetalles ComprobarIdiomaUsuario()
		{
			RequisitoDetalles req = new RequisitoDetalles("Idioma del usuario de base de datos");

			try
			{
				string connectionString = ObtenerConfiguracion.ConnectionString("master");
				string consulta = "SELECT @@LANGUAGE AS 'Language Name'";
				string idioma = ConexionSql.lectura(connectionString, consulta).Rows[0][0].ToString();
				consulta = "SELECT SYSTEM_USER";
				string usuario = ConexionSql.lectura(connectionString, consulta).Rows[0][0].ToString();
				req.Detalle = "Usuario: " + usuario;
				if (idioma != "Español")
				{
					req.Resultado = Resultado.ERROR;
					req.Mensaje = string.Format("El idioma del usuario {0} está en {1}", usuario, idioma);
					req.Corregir = delegate (ref string logCorreccion)
						{
							// Closing brackets in the login name are doubled, so the name stays
							// inside the [ ] quoting of the ALTER LOGIN statement.
							consulta = "ALTER LOGIN [" + usuario.Replace("]", "]]") + "] WITH DEFAULT_LANGUAGE = Español";
							ConexionSql.escritura(connectionString, consulta);
							ConexionSql.clearPools();
						};
				}
			}
			catch (Exception ex)
			{
				req.Resultado = Resultado.ERROR;
				req.Mensaje = "No se ha podido comprobar el idioma del usuario de la base de datos: " + ex.Message;
			}


			return req;
		}
		#endregion
		#region Bases de datos

		/// <summary>
		/// Uses the connection string with no argument, which the outer catch in
		/// ComprobarBasesDatos reports as the common database. Returns one row per company, with
		/// its code and name from director.
		/// </summary>
		public static DataTable ObtenerListaEmpresas()
		{
			return ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(), "select icodprocu,snombreprocu from director");
		}

		/// <summary>
		/// Each icodprocu goes through Convert.ToInt32, so a null code throws instead of being
		/// skipped; an empty director table gives an empty list.
		/// </summary>
		public static List<int> ObtenerListaEmpresasInt()
		{
			List<int> respuesta = new List<int>();

			foreach (DataRow row in ObtenerListaEmpresas().Rows)
				respuesta.Add(Convert.ToInt32(row["icodprocu"]));

			return respuesta;
		}

		/// <summary>
		/// An empty director table is an ERROR and returns at once. Otherwise each company database
		/// is probed with a row count over four tables. One failing company marks the whole result
		/// ERROR, but the loop goes on with the rest, and each company adds one line to Detalle.
		/// </summary>
		private RequisitoDetalles ComprobarBasesDatos()
		{
			// Comprobar que están las bases de datos de welleto
			RequisitoDetalles req = new RequisitoDetalles("Bases de datos WelleTo");

			try
			{
				DataTable dtEmpresas = ObtenerListaEmpresas();
				if (dtEmpresas.Rows.Count == 0) 
				{
					req.Resultado = Resultado.ERROR;
					req.Mensaje = "No existe ninguna empresa en la tabla director";
					return req;
				}

				foreach (DataRow dr in dtEmpresas.Rows)
				{
					int numempresa = (int)dr["icodprocu"];

					try
					{
						int resultado = (int)ConexionSql.valorUnico(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa),
							@"SELECT
						(SELECT COUNT(*) FROM clientes)
						+
						(SELECT COUNT(*) FROM expedien)
						+
						(SELECT COUNT(*) FROM segcli)
						+
						(SELECT COUNT(*) FROM segexp)");
						// Set to true as soon as any company answers the count query and never set
						// back to false here; Configuracion.Comprobar runs its checks only while
						// it is true.
						InfoMN.BDWelleToCorrectas = true;
						req.Detalle += string.Format("Empresa {0}: {1} filas (cli + exp + segcli + segexp)", numempresa, resultado) + Environment.NewLine;
					}
					catch (Exception ex)
					{
						req.Resultado = Resultado.ERROR;
						req.Mensaje = "Error al acceder a alguna empresa.";
						req.Detalle += string.Format("Empresa {0}: {1}", numempresa, ex.Message) + Environment.NewLine;
					}
				}



			}
			catch (Exception ex)
			{
				req.Resultado = Resultado.ERROR;
				req.Mensaje = "No se ha podido conectar a la base de datos Común: " + ex.Message;
			}


			return req;
		}

		#endregion
		#region Versión y espacio
		/// <summary>
		/// Reports version, release level and edition from SERVERPROPERTY. It then warns for any
		/// database matching the instance prefix pattern whose used space exceeds 80% of a size
		/// limit chosen from the edition.
		/// </summary>
		private RequisitoDetalles ComprobarVersionYEspacio()
		{
			RequisitoDetalles req = new RequisitoDetalles("SQL Versión y Espacio libre");

			try
			{
				// Comprobar la versión y espacio disponible
				// para la versión express es un espacio máximo de 4GB

				DataTable dt = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString("master"),
					"SELECT SERVERPROPERTY('productversion'), SERVERPROPERTY ('productlevel'), SERVERPROPERTY ('edition')");
				DataRow dr = dt.Rows[0];
				string version = dr[0].ToString();
				string nivelRelease = dr[1].ToString();
				string edicion = dr[2].ToString();

				req.Detalle = string.Format("{0} ({1}) {2}", version, nivelRelease, edicion);


				// solo se comprueba espacio, por defecto = 10 gbs. (hasta sql2008r3)
				int maxMbs = 10;
				// Limit in GB: Express on major 9 or lower, or on 10.0, gets 4; other Express
				// versions keep 10; any other edition gets 9999. For example, 10.50.1600.1 has
				// major 10 and minor 50, so it stays at 10, that is 10240 MB, and the warning
				// starts above 8192 MB.
				if (edicion.StartsWith("Express", StringComparison.CurrentCultureIgnoreCase))
				{
					Version versionSQL = new Version(version);

					// a partir de Azure (v11) ya son 10GBs.
					if (versionSQL.Major <= 9 || (versionSQL.Major == 10 && versionSQL.Minor == 0))
						maxMbs = 4;
				}
				else
					maxMbs = 9999;

				// Turns GB into MB; 4 becomes 4096, whose 80% threshold is 3276.8 MB.
				maxMbs *= 1024;

				DataTable bbdd = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString("master"), "select name from sys.databases where name like @patron",
					new List<Parametro>() { new Parametro(DbType.String, "patron", ObtenerConfiguracion.instancia + "advAbo%") });
				foreach (DataRow drBD in bbdd.Rows)
				{
					string bd = drBD[0].ToString();

					// http://msdn.microsoft.com/en-us/library/ms190787.aspx
					// Use sys.database_files in the current database to return a row for each file in the database...
					// SELECT CAST(FILEPROPERTY(name, 'SpaceUsed') AS int)/128.0 AS USEDSPACEMB"
					string spaceUsedSql = @"SELECT CAST(FILEPROPERTY(name, 'SpaceUsed') AS INT) / 128.0 AS SpaceUsedMB
						FROM sys.database_files
						WHERE name = @name";

					// SpaceUsed is counted in 8 KB pages, so dividing by 128 gives MB. The query
					// runs inside each database and reads only the file whose logical name equals
					// the database name. A null result counts as 0 through GetValueOrDefault.
					decimal buffer = ConexionSql.getNullableDecimal(ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(bd), spaceUsedSql,
						new List<Parametro>() { new Parametro(DbType.String, "name", bd) })).GetValueOrDefault();
					if (buffer > 0.8M * maxMbs)
					{
						req.Resultado = Resultado.ADVERTENCIA;
						req.Mensaje = "Una o más bases de datos tienen poco espacio libre";
						req.Detalle += Environment.NewLine + string.Format("{0} (Ocupados {1}MB de {2}MB)",
							bd, Convert.ToInt32(buffer), maxMbs);
					}

					// Every database is logged with its used MB, whether or not it crossed the
					// threshold.
					req.InfoLog += Environment.NewLine + string.Format("{0} ({1}MB)", bd, Convert.ToInt32(buffer));
				}

			}
			catch (Exception ex)
			{
				req.Resultado = Resultado.ERROR;
				req.Mensaje = "Error accediendo a la base de datos: " + ex.Message;
			}

			return req;
		}
		#endregion
		#region Bases online
		/// <summary>
		/// Lists every database that is not ONLINE or not MULTI_USER, so a single-user or
		/// restricted database counts as inaccessible just like an offline one. Each one adds a
		/// line of the form name (state-access).
		/// </summary>
		private RequisitoDetalles ComprobarBDOnline()
		{
			RequisitoDetalles req = new RequisitoDetalles("BD Online");

			DataTable dtBases = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString("master"),
				@"SELECT name,state_desc,user_access_desc
							FROM sys.databases
							WHERE state_desc <> 'ONLINE' OR user_access_desc <> 'MULTI_USER'");

			if (dtBases.Rows.Count > 0)
			{
				req.Resultado = Resultado.ERROR;
				req.Mensaje = "Algunas bases de datos no están accesibles";

				foreach (DataRow drBase in dtBases.Rows)
					req.Detalle += string.Format("{0} ({1}-{2})", drBase["name"], drBase["state_desc"], drBase["user_access_desc"]) + Environment.NewLine;
			}


			return req;
		}
		#endregion
		#region Instancias Autoarranque
		/// <summary>
		/// Reads the Start value from the service key of a named SQL Server instance, whose service
		/// name is MSSQL$ plus the instance name. For Windows services, a Start value of 2 means
		/// automatic start.
		/// </summary>
		string GetTipoInicioInstanciaSQL(string nombre)
		{
			//http://stackoverflow.com/questions/2704485/check-windows-service-start-type-is-disabled-using-c
			//http://forums.codeguru.com/showthread.php?476778-C-SQL-Windows-service-start-mode-Disabled..

			// Obtenemos la clave del registro de este servicio para ver de que tipo esta. 
			// Si no tenemos clave porque no es admin, cancelamos.
			string path = string.Format(@"SYSTEM\CurrentControlSet\Services\MSSQL$" + nombre);

			return Auxiliar.Registro.LeerLocalMachine(path, "Start");

		}

		/// <summary>
		/// Collects instance names from the 32-bit registry view and, on 64-bit systems, from the
		/// 64-bit view too. Exactly one auto-start instance leaves the result as built, while zero
		/// or more than one gives a warning. A name found in both views is checked and counted
		/// twice.
		/// </summary>
		RequisitoDetalles ComprobarInstanciasSQL()
		{
			// Solo se utiliza para instalaciones nuevas.

			if (InfoMN.TipoInstalacion != Tipo.INSTALACIONNUEVA) return null;

			RequisitoDetalles req = new RequisitoDetalles("Instancias SQL");

			//Buscamos las instancias:
			string pathinstancias = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";
			string[] instancias = Auxiliar.Registro.LeerLocalMachine(pathinstancias);
			string[] instancias64b = Auxiliar.Registro.es64Bits ? Auxiliar.Registro.LeerLocalMachine(pathinstancias, true) : new string[] { };


			//Buscamos las que tienen inicio automatico
			List<string> instanciasAutomaticas = new List<string>();
			foreach (string[] lista in new string[][] { instancias, instancias64b })
			{
				foreach (string nombre in lista)
				{
					if (GetTipoInicioInstanciaSQL(nombre) == "2")
						instanciasAutomaticas.Add(nombre);
				}
			}

			if (instanciasAutomaticas.Count == 0)
			{
				req.Resultado = Resultado.ADVERTENCIA;
				req.Mensaje = "No hay ninguna instancia SQL con inicio Automático";
			}
			else if (instanciasAutomaticas.Count > 1)
			{
				req.Resultado = Resultado.ADVERTENCIA;
				req.Mensaje = string.Format("Hay varias instancias SQL con inicio Automático ({0})", string.Join(", ", instanciasAutomaticas.ToArray()));
			}

			req.Detalle = "Instancias instaladas" + Environment.NewLine + Environment.NewLine +
				"32 bits:" + Environment.NewLine + string.Join(Environment.NewLine, instancias) + Environment.NewLine + Environment.NewLine +
				"64 bits:"  + Environment.NewLine + string.Join(Environment.NewLine, instancias64b);

			return req;

		}
		#endregion
	}



}
