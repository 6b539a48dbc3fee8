/*
 * Runs a series of data-integrity checks against the database at number 0 and against every
 * company database, and reports each one as a RequisitoDetalles carrying a Resultado, a message
 * and optional Detalle or InfoLog text. Comprobar runs the checks in a fixed order, and only when
 * InfoMN.BDMNprogramCorrectas is true. Each check gets its company list from
 * ConexionBD.ObtenerListaEmpresasInt and runs the SQL held in the static fields. Some of those
 * fields are templates that get table and column names through string.Format first. Several checks
 * also attach a Corregir delegate that writes repairs later, when invoked, capturing the company
 * number and the result object it belongs to.
 */
using Herramienta_Soporte.Modelo.Configuracion;
using Herramienta_Soporte.Modelo.Factorias;
using Herramienta_Soporte.Requisitos.Generales;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace Herramienta_Soporte.Requisitos.Incidencias
{
	/// <summary>
	/// Implements IRequisito. It keeps no per-run state apart from the instance list of client file
	/// types, so each Comprobar call rebuilds every result from scratch.
	/// </summary>
	class Datos : IRequisito
	{
		public string Descripción { get { return "Datos"; } }
		/// <summary>
		/// Template with {0} as the select list. It matches perfil values of date-type fields that
		/// are non-null and either don't have the dd/mm/yyyy digit shape (each position checked
		/// against a digit range) or don't measure exactly 10 characters after trimming.
		/// </summary>
		static string CONSULTA_BASE = "SELECT {0} FROM cliValoresPerfil WHERE idcampo IN (SELECT id FROM etiquetasPerfil WHERE tipoCampo = 'Campo de fecha') AND valor IS NOT null AND (valor NOT LIKE '[0-3][0-9]/[0-1][0-9]/[1-2][0-9][0-9][0-9]' OR LEN(ltrim(rtrim(valor))) <> 10)";
		/// <summary>
		/// The count and row variants come from the same template, so the check and its repair
		/// always look at the same set of rows.
		/// </summary>
		static string CONSULTA_COUNT_FECHAS_PERFIL = string.Format(CONSULTA_BASE, "count(*)");
		static string CONSULTA_SELECT_FECHAS_PERFIL = string.Format(CONSULTA_BASE, "icodcli, idcampo, valor");
		static string CONSULTA_UPDATE_FECHAS_PERFIL = "UPDATE cliValoresPerfil SET valor = @valor WHERE icodcli = @icodcli and idcampo = @idcampo";
		static string CONSULTA_FECHAS_NACIMIENTO_FUTURAS = "SELECT snombrecli, icodcli, fechanacimiento, tipobd FROM clientes WHERE fechanacimiento > GETDATE()";
		/// <summary>
		/// Placeholders are filled from TuplaRelacionados: {0} expediente column, {1} relation code
		/// column, {2} entity code column, {3} relation table, {4} entity table. The left join
		/// leaves codEntidad null when the related code has no entity row.
		/// </summary>
		static string CONSULTA_RELACIONADOS_EXPEDIENTE = "SELECT {0}, iyear, rel.{1} codRelacion, ent.{2} codEntidad FROM {3} rel left join {4} ent on rel.{1} = ent.{2}";
        /// <summary>
        /// Returns ids of first-level rows (padre = 0) and second-level rows (whose parent has
        /// padre = 0) that have no row pointing to them as padre.
        /// </summary>
        static string CONSULTA_PREDEFINIDAS_SIN_HIJAS_NIVEL = "SELECT uno.id FROM pestanasActuPredef uno LEFT JOIN pestanasActuPredef dos ON uno.id = dos.padre WHERE ((uno.padre IN (SELECT id FROM pestanasActuPredef WHERE padre = 0)) OR (uno.padre = 0)) AND dos.id IS NULL";
		static string CONSULTA_EXPEDIENTE = "SELECT expediente FROM expedien WHERE inumexp = @inumexp AND iyear = @iyear";
		static string CONSULTA_CLIENTE_PRINCIPAL_NO_EXISTE = "SELECT codcliente, inumexp, iyear FROM expedien where codcliente not in (select icodcli from clientes)";
		static string CONSULTA_CONFIG_TIPOSFICHEROCLI = "SELECT bverpaciente, bveralumno, bvercompania, bvermascota, bvermutua, bverproveedor, bvervoluntarios, bVerFinancieras, bverterceraedad FROM config";
		List<string> stringsTiposFicheroCli = new List<string> {
			"bverpaciente@4@Paciente",
			"bveralumno@5@Alumno",
			"bvercompania@6@Compañía",
			"bvermascota@7@Mascota/Tutor",
			"bvermutua@8@Mutua",
			"bverproveedor@9@Proveedor",
			"bvervoluntarios@10@Voluntario",
			"bVerFinancieras@11@Financieras",
			"bverterceraedad@12@Tercera Edad"
		};
		static string CONSULTA_TIPOFICHEROCLI = "SELECT COUNT(*) FROM tipoficherocli WHERE tipobd = @tipo"; // integer tipo
		static string CONSULTA_TIPOFICHEROCLI_DUPLICADOS = "SELECT tipobd FROM tipoficherocli GROUP BY tipobd HAVING count(*) > 1";
		static string CONSULTA_PREVISIONCONCLIENTESNOEXISTEN = "select count(*) as total from prevcobros p left join clientes c on p.inumexp = c.icodcli where p.origen = 'cli' and c.icodcli is null";
		static string CONSULTA_FACTURASCONCLIENTESNOEXISTEN = "select count(*) as total from facturas p left join clientes c on p.inumexp = c.icodcli where p.origen = 'cli' and c.icodcli is null";
		/// <summary>
		/// ISNULL turns null into '' on both sides, so a null on one side and an empty string on
		/// the other count as equal. Only the row of the court flagged principal = 1 is compared.
		/// </summary>
		static string CONSULTA_EXPEDIENTE_CON_NIG_O_ASUNTO_DISTINTO_JUZGADO_PRINCIPAL = @"SELECT ex.inumexp as inumexp, ex.iyear AS iyear, ex.expediente AS expediente,
				ISNULL(ex.NIG,'') AS nigEx, ISNULL(rel.NIG,'') AS nigRel, 
				ISNULL(ex.snumasunto,'') AS numAsuntoEx, ISNULL(rel.numasunto,'') AS numAsuntoRel
				FROM expedien ex JOIN expjuzga rel 
				ON ex.inumexp = rel.numexp 
				AND ex.iyear = rel.iyear 
				AND rel.principal = 1
				WHERE ISNULL(ex.nig,'') <> ISNULL(rel.nig,'') 
					OR ISNULL(ex.snumasunto,'') <> ISNULL(rel.numasunto,'')";

		/// <summary>
		/// The case key is packed into one bigint as inumexp * 10000 + iyear, e.g. inumexp 15 and
		/// iyear 2019 give 152019. It is compared against the same packing of principal courts,
		/// picking cases with a NIG or case number but no principal court row.
		/// </summary>
		static string CONSULTA_EXPEDIENTE_CON_NIG_O_ASUNTO_SIN_JUZGADO_PRINCIPAL = @"SELECT inumexp, iyear, expediente,
				ISNULL(NIG,'') AS nigEx,  
				ISNULL(snumasunto,'') AS numAsuntoEx
				FROM expedien
				WHERE (ISNULL(nig,'') <> '' OR ISNULL(snumasunto,'') <> '')
				AND inumexp * CAST(10000 as bigint) + iyear NOT IN
				(SELECT DISTINCT numexp * CAST(10000 as bigint) + iyear as idexp FROM expjuzga WHERE principal = 1)";
		/// <summary>
		/// Placeholders: {0} code column, {1} name column, {2} source table, {3} origen value. A
		/// row comes back when the record has a non-empty email and there is either no diremail row
		/// for it (d.id null) or the match isn't flagged principal.
		/// </summary>
		static string CONSULTA_REVISAR_DIREMAIL = @"SELECT t.{0}, t.email, t.{1}, d.id, d.principal FROM {2} t LEFT JOIN diremail d
				ON t.{0} = d.codigo AND t.email = d.email AND d.origen = {3}
				WHERE t.email IS NOT NULL AND t.email <> '' AND (d.principal is null OR d.principal = 0)";
		/// <summary>
		/// Describes one relation table to check: the expediente column, the relation table and its
		/// code column, and the entity table and its key column that the code must exist in.
		/// </summary>
		struct TuplaRelacionados
		{
			public string tablaRelacion;
			public string codRelacion;
			public string tablaEntidad;
			public string codEntidad;
			public string codExpediente;
			public TuplaRelacionados(string codExpediente, string tablaRelacion, string codRelacion, string tablaEntidad, string codEntidad)
			{
				this.codExpediente = codExpediente;
				this.tablaRelacion = tablaRelacion;
				this.codRelacion = codRelacion;
				this.tablaEntidad = tablaEntidad;
				this.codEntidad = codEntidad;
			}
		}
		/// <summary>
		/// Describes one source table whose email column is checked against diremail, plus the
		/// origen value used in the join.
		/// </summary>
		struct TuplaDiremail
		{
			public string colCodigo;
			public string colNombre;
			public string nombreTabla;
			public string codOrigen;
			public TuplaDiremail(string colCodigo, string colNombre, string nombreTabla, string codOrigen)
			{
				this.colCodigo = colCodigo;
				this.colNombre = colNombre;
				this.nombreTabla = nombreTabla;
				this.codOrigen = codOrigen;
			}
		}
		static string CONSULTA_REVISAR_JUZGADOS_SEGEXP = @"SELECT COUNT(*) 
				FROM segexp 
				WHERE codjuzga IS NULL AND lineajuzga IS NOT NULL";
		/// <summary>
		/// Copies codjuzga from the expjuzga row that has the same case and the same line as
		/// segexp.lineajuzga, touching only rows where the court code is null but the line is set.
		/// </summary>
		static string CONSULTA_REPARAR_JUZGADOS_SEGEXP = @"UPDATE
				s
			SET
				s.codjuzga = j.codjuzga
			FROM
				segexp AS s
				INNER JOIN expjuzga AS j
					ON s.inumexp = j.numexp AND s.iyear = j.iyear AND s.lineajuzga = j.linea
			WHERE
				s.codjuzga IS NULL AND s.lineajuzga IS NOT NULL";
		/// <summary>
		/// Groups reminders by all seven identifying columns. Each group with more than one row is
		/// one repeated reminder, and repetido holds its size.
		/// </summary>
		static string CONSULTA_REVISAR_RECORDATORIOS_TRABAJADORES = @"SELECT iorigen, icodigo, iyear, linea, dfechaact, icodtrab, itipo, count(*) AS repetido
				FROM segtrab
				GROUP BY iorigen, icodigo, iyear, linea, dfechaact, icodtrab, itipo
				HAVING count(*) > 1";
		static string CONSULTA_REPARAR_RECORDATORIOS_TRABAJADORES = @"DELETE FROM segtrab
				WHERE id NOT IN
					(SELECT MIN(id)
						FROM segtrab
						GROUP BY iorigen, icodigo, iyear, linea, dfechaact, icodtrab, itipo)";
		/// <summary>
		/// Four updates run in order: the principal court's case number, then its NIG, are filled
		/// from the case; then the case's number and NIG are filled from the court. Each one only
		/// writes an empty or null target from a non-empty source, so pairs where both sides hold
		/// different values stay as they are.
		/// </summary>
		static string CONSULTA_REPARAR_JUZGADOS_PRINCIPALES_EXPEDIENTES = @"UPDATE ej SET numasunto = e.snumasunto FROM expedien e JOIN expjuzga ej ON e.inumexp = ej.numexp and e.iyear = ej.iyear WHERE ej.principal = 1 and (numasunto = '' or numasunto is null) and (snumasunto is not null and snumasunto <> ''); UPDATE ej SET NIG = e.NIG FROM expedien e JOIN expjuzga ej ON e.inumexp = ej.numexp and e.iyear = ej.iyear WHERE ej.principal = 1 and (ej.NIG = '' or ej.NIG is null) and (e.NIG is not null and e.NIG <> ''); UPDATE e SET snumasunto = ej.numasunto FROM expedien e JOIN expjuzga ej ON e.inumexp = ej.numexp and e.iyear = ej.iyear WHERE ej.principal = 1 and (e.snumasunto = '' or e.snumasunto is null) and (ej.numasunto is not null and ej.numasunto <> ''); UPDATE e SET NIG = ej.NIG FROM expedien e JOIN expjuzga ej ON e.inumexp = ej.numexp and e.iyear = ej.iyear WHERE ej.principal = 1 and (e.NIG = '' or e.NIG is null) and (ej.NIG is not null and ej.NIG <> ''); ";
		const string CONSULTA_CAMPOS_PERSO_FECHAS = "SELECT id FROM PersoCampos WHERE tipoCampo = 2";
		/// <summary>
		/// Template whose {0} takes a comma-separated list of integer field ids. The trailing %
		/// accepts text after the date, and anything shorter than 10 trimmed characters is
		/// reported.
		/// </summary>
		const string CONSULTA_VALORES_PERSO_FECHAS = "SELECT * FROM PersoValores WHERE idCampo IN ({0}) AND valor IS NOT NULL AND valor <> '' AND (valor NOT LIKE '[0-3][0-9]/[0-1][0-9]/[1-2][0-9][0-9][0-9]%' OR LEN(ltrim(rtrim(valor))) < 10)";
		/// <summary>
		/// Returns an empty list when InfoMN.BDMNprogramCorrectas is false. Otherwise it returns
		/// one entry per check, in the order listed, each produced through
		/// RequisitoDetalles.ejecutar.
		/// </summary>
		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> retorno = new List<RequisitoDetalles>();
			if (!InfoMN.BDMNprogramCorrectas)
				return retorno;
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarOperadorSupervisor));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarFechasPerfil));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarFechasNacimientoFuturas));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarClientePrincipalExpediente));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarRelacionadosExpediente));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarActuacionesPredefinidas));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarTiposDeFichero));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarPrevisionesConClientesQueNoExisten));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarFacturasConClientesQueNoExisten));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarNigNumAsuntoExpedientes));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarDiremail));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarJuzgadosSegExp));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarRecordatoriosTrabajadores));
			retorno.Add(RequisitoDetalles.ejecutar(ComprobarFechasPersoValores));
			return retorno;
		}

		/// <summary>
		/// Counts suspicious perfil dates company by company and stops at the first company with a
		/// count above zero. Only that company gets the warning and the Corregir delegate, so later
		/// companies are reached on a later run. A count that doesn't parse as an int is passed
		/// over.
		/// </summary>
		RequisitoDetalles ComprobarFechasPerfil()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Fechas del perfil");
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numempresa in empresas)
				{
					object valorCount = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_COUNT_FECHAS_PERFIL);
					int cantidad;
					if (int.TryParse(Convert.ToString(valorCount), out cantidad))
					{
						if (cantidad > 0)
						{
							retorno.Resultado = Resultado.ADVERTENCIA;
							retorno.Mensaje = string.Format("Puede haber valores incorrectos de fecha en la tabla cliValoresPerfil de la empresa {0}", numempresa);
							// The repair re-reads the offending rows when invoked. It splits each
							// value on '/', pads day and month with dosDigitos, widens the year
							// with corregirAnho, and writes the value back only if the rebuilt
							// string parses with DateTime.TryParse under the current culture.
							retorno.Corregir = delegate(ref string logCorreccion)
							{
								DataTable valores = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_SELECT_FECHAS_PERFIL);
								bool huboErrores = false;
								logCorreccion = "LOG DE RESULTADOS EN LAS FECHAS INCORRECTAS DE PERFIL" + Environment.NewLine;
								foreach (DataRow valor in valores.Rows)
								{
									// A failure on one row is logged and the loop carries on. An
									// exception such as corregirAnho receiving a one-character
									// year therefore only marks that row as an error.
									try
									{
										string codigo = Convert.ToString(valor["icodcli"]);
										string idcampo = Convert.ToString(valor["idcampo"]);
										string original = Convert.ToString(valor["valor"]);
										string[] partes = original.Split('/');
										// A value with fewer than two slashes can't be rebuilt.
										// Example: "12-03-2001" splits into one part and is logged
										// as ERROR unchanged.
										if (partes.Length < 3)
										{
											logCorreccion += Environment.NewLine + string.Format("ERROR\t\t icodcli:{0}, idcampo:{1}, valor: [{2}]", codigo, idcampo, original);
											huboErrores = true;
											continue;
										}
										partes[0] = dosDigitos(partes[0]);
										partes[1] = dosDigitos(partes[1]);
										partes[2] = corregirAnho(partes[2]);
										// Worked example: "3/7/85" becomes "03", "07" and, via
										// corregirAnho, "1985" or "2085", giving "03/07/1985" or
										// "03/07/2085".
										string fecha = string.Format("{0}/{1}/{2}", partes[0], partes[1], partes[2]);
										DateTime temp;
										if (!DateTime.TryParse(fecha, out temp))
										{
											logCorreccion += Environment.NewLine + string.Format("ERROR\t\t icodcli:{0}, idcampo:{1}, valor: [{2}]", codigo, idcampo, original);
											huboErrores = true;
											continue;
										}
										List<Parametro> paramFecha = new List<Parametro> { new Parametro(DbType.String, "valor", fecha), new Parametro(DbType.String, "icodcli", codigo), new Parametro(DbType.String, "idcampo", idcampo) };
										ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_UPDATE_FECHAS_PERFIL, paramFecha);
										logCorreccion += Environment.NewLine + string.Format("\t\t icodcli:{0}, idcampo:{1}, valor:[{2}], nuevoValor:[{3}]", codigo, idcampo, original, fecha);
									}
									catch (Exception exc)
									{
										logCorreccion += Environment.NewLine + string.Format("ERROR\t\t {0}", exc.Message);
										huboErrores = true;
									}
								}
								// The warning only tells the user something failed; the per-row
								// details are in logCorreccion.
								if (huboErrores)
									MessageBox.Show("No se han podido corregir algunos elementos.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							};
							return retorno;
						}
					}
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "No se ha podido verificar la tabla cliValoresPerfil: " + exc.Message;
			}

			return retorno;
		}

		/// <summary>
		/// Reads the ids of date-type fields from the database at number 0, then queries every
		/// company's PersoValores for those ids. Rows found are only listed in InfoLog as a
		/// warning, and no repair is offered.
		/// </summary>
		RequisitoDetalles ComprobarFechasPersoValores()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Fechas de persovalores");
			try
			{
				DataTable tablaCampos = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(0), CONSULTA_CAMPOS_PERSO_FECHAS);
				// With no date fields there is nothing to filter on, so the result stays at its
				// initial state.
				if (tablaCampos.Rows.Count == 0)
					return retorno;

				List<string> esquemaIdsCampos = new List<string>();
				foreach (DataRow idcampo in tablaCampos.Rows)
					esquemaIdsCampos.Add(Convert.ToInt32(idcampo["id"]).ToString());
				string strIdsCampos = string.Join(", ", esquemaIdsCampos.ToArray());
				string consulta = string.Format(CONSULTA_VALORES_PERSO_FECHAS, strIdsCampos);
				// sb stays null until the first company with matches, so its null state decides
				// whether the result becomes a warning. A blank line separates the blocks of
				// different companies.
				StringBuilder sb = null;
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numempresa in empresas)
				{
					bool encontrado = false;
					DataTable valores = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), consulta);
					if (valores.Rows.Count > 0)
					{
						if (!encontrado)
						{
							if (sb == null)
								sb = new StringBuilder();
							else
								sb.AppendLine();
							encontrado = true;
							sb.AppendLine(string.Format("Puede haber valores de fecha incorrectos en la tabla PersoValores de la empresa {0}", numempresa));
						}

						foreach (DataRow valor in valores.Rows)
							sb.AppendLine(string.Format("   idCampo:{0}, codigo:{1}, valor:[{2}]", Convert.ToString(valor["idCampo"]), Convert.ToString(valor["codigo"]), Convert.ToString(valor["valor"])));
					}
				}
				if (sb != null)
				{
					retorno.Resultado = Resultado.ADVERTENCIA;
					retorno.InfoLog = sb.ToString();
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "No se ha podido verificar la tabla PersoValores: " + exc.Message;
			}

			return retorno;
		}

		/// <summary>
		/// Normalises a day or month part: null or blank gives "01", "5" gives "05", "12" stays,
		/// and "123" is cut to "12".
		/// </summary>
		string dosDigitos(string strNumero)
		{
			if (strNumero == null || strNumero.Trim() == "")
				return "01";
			string strRetorno = strNumero.Trim();
			if (strRetorno.Length == 2)
				return strRetorno;
			else if (strRetorno.Length == 1)
				return "0" + strRetorno;
			return strRetorno.Substring(0, 2);
		}

		/// <summary>
		/// Normalises a year part: null or blank gives "1900" and four characters are kept as they
		/// are. With two digits the cut-off is the current year's last two digits plus 10. For a
		/// year ending in 25, "30" gives "2030" and "40" gives "1940". Non-numeric two-character
		/// input gives "1900".
		/// </summary>
		string corregirAnho(string strAnho)
		{
			if (strAnho == null || strAnho.Trim() == "")
				return "1900";
			string strRetorno = strAnho.Trim();
			if (strRetorno.Length == 4)
				return strRetorno;
			else if (strRetorno.Length == 2)
			{
				int numAnho;
				if (int.TryParse(strRetorno, out numAnho))
				{
					if (numAnho < (DateTime.Now.Year%100) + 10)
						return "20" + strRetorno;
					else
						return "19" + strRetorno;
				}
				else
					return "1900";
			}
			// Any other length takes the last two characters after "20": "024" gives "2024" and
			// "12345" gives "2045". A single character makes Substring throw, and the caller's
			// per-row catch handles that.
			return "20" + strRetorno.Substring(strRetorno.Length - 2, 2);
		}

		/// <summary>
		/// Reads the code of the operator named 'Supervisor' from the database at number 0. The
		/// result is ERROR when the query yields null or when the code converts to something other
		/// than 1, and the result is left untouched otherwise.
		/// </summary>
		RequisitoDetalles ComprobarOperadorSupervisor()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Operador Supervisor");
			try
			{
				object idOperadorSupervisor = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(0), "SELECT codOpe FROM Operador WHERE operador = 'Supervisor'");
				if (idOperadorSupervisor == null)
				{
					retorno.Resultado = Resultado.ERROR;
					retorno.Mensaje = "El Operador Supervisor no existe";

				}
				else if (Convert.ToInt32(idOperadorSupervisor) != 1)
				{
					retorno.Resultado = Resultado.ERROR;
					retorno.Mensaje = "El Operador Supervisor no tiene el código 1";
					return retorno;
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando el Operador Supervisor: " + exc.Message;
			}
			return retorno;
		}
		
		/// <summary>
		/// Lists, per company, the clients whose birth date is later than the server's GETDATE().
		/// The inner try lets one failing company set ERROR and append to Detalle while the
		/// remaining companies are still checked.
		/// </summary>
		RequisitoDetalles ComprobarFechasNacimientoFuturas()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Fechas nacimiento");
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int empresa in empresas)
				{
					try
					{
						DataTable fechasNacimientoFuturas = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(empresa), CONSULTA_FECHAS_NACIMIENTO_FUTURAS);
						if (fechasNacimientoFuturas.Rows.Count > 0)
						{
							// Mensaje and InfoLog are appended to, not replaced, so the warnings
							// of several companies accumulate. A later company error, however,
							// replaces Mensaje.
							retorno.Mensaje += "La empresa " + Convert.ToString(empresa) + " tiene clientes con fechas de nacimiento futuras." + System.Environment.NewLine;
							retorno.Resultado = Resultado.ADVERTENCIA;
							foreach (DataRow fila in fechasNacimientoFuturas.Rows)
							{
								retorno.InfoLog += "Nombre: " + fila["snombrecli"].ToString() + " ";
								retorno.InfoLog += "Fecha nacimiento: " + Convert.ToDateTime(fila["fechanacimiento"]).ToString("dd/MM/yyyy") + " ";
								retorno.InfoLog += "Tipo bd: " + fila["tipobd"].ToString() + System.Environment.NewLine;
							}
						}
					}
					catch (Exception exc)
					{
						retorno.Resultado = Resultado.ERROR;
						retorno.Mensaje = "Error al acceder a alguna empresa.";
						retorno.Detalle += string.Format("Empresa {0}: {1}", empresa, exc.Message) + System.Environment.NewLine;
					}
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error accediendo a la base de datos: " + exc.Message;
			}
			return retorno;
		}
		
		/// <summary>
		/// Lists, per company, the cases whose codcliente has no row in clientes. It uses the same
		/// per-company error handling as the birth-date check.
		/// </summary>
		RequisitoDetalles ComprobarClientePrincipalExpediente()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Cliente Principal");
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int empresa in empresas)
				{
					try
					{
						DataTable clientesCodigosNoValidos = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(empresa), CONSULTA_CLIENTE_PRINCIPAL_NO_EXISTE);
						if (clientesCodigosNoValidos.Rows.Count > 0)
						{
							retorno.Mensaje += "La empresa " + Convert.ToString(empresa) + " tiene clientes principales que no existen en algún expediente." + System.Environment.NewLine;
							retorno.Resultado = Resultado.ADVERTENCIA;
							foreach (DataRow fila in clientesCodigosNoValidos.Rows)
							{
								retorno.InfoLog += "CodCliente: " + fila["codcliente"].ToString() + " ";
								retorno.InfoLog += "INumExp: " + fila["inumexp"].ToString() + " ";
								retorno.InfoLog += "IYear: " + fila["iyear"].ToString() + System.Environment.NewLine;
							}
						}
					}
					catch (Exception exc)
					{
						retorno.Resultado = Resultado.ERROR;
						retorno.Mensaje = "Error al acceder a alguna empresa.";
						retorno.Detalle += string.Format("Empresa {0}: {1}", empresa, exc.Message) + System.Environment.NewLine;
					}
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error accediendo a la base de datos: " + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// Runs the relation query for every company and tuple. Each row whose codEntidad is empty
		/// means the relation code has no entity row. For such a row it looks up the case's display
		/// number and adds a line to Detalle.
		/// </summary>
		RequisitoDetalles ComprobarRelacionadosExpediente()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Inexistentes relacionados con expediente");
			// tuplaActual records the tuple being processed so the catch can name the table. Any
			// exception ends the whole check, including for the remaining companies.
			TuplaRelacionados tuplaActual = new TuplaRelacionados();
			List<TuplaRelacionados> tuplas = new List<TuplaRelacionados>();
			tuplas.Add(new TuplaRelacionados("inumexp", "exclipro", "icodcli", "clientes", "icodcli"));
			tuplas.Add(new TuplaRelacionados("inumexp", "exclicon", "icodclicon", "cliecont", "icodclicon"));
			tuplas.Add(new TuplaRelacionados("inumexp", "expropro", "icodpro", "abogados", "icodabo"));
			tuplas.Add(new TuplaRelacionados("inumexp", "exabocon", "icodabo", "abogados", "icodabo"));
			tuplas.Add(new TuplaRelacionados("inumexp", "exabopro", "icodabo", "procurad", "icodpro"));
			tuplas.Add(new TuplaRelacionados("inumexp", "exprocon", "icodpro", "procurad", "icodpro"));
			// These last three tables hold the case number in numexp rather than inumexp, which is
			// why the expediente column is carried per tuple.
			tuplas.Add(new TuplaRelacionados("numexp", "exporgan", "codorgan", "organism", "codorgan"));
			tuplas.Add(new TuplaRelacionados("numexp", "expjuzga", "codjuzga", "juzgado", "codjuzga"));
			tuplas.Add(new TuplaRelacionados("numexp", "expcolab", "codcolab", "colabora", "codcolab"));
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numempresa in empresas)
				{
					foreach (TuplaRelacionados tupla in tuplas)
					{
						// For the first tuple this builds "SELECT inumexp, iyear, rel.icodcli
						// codRelacion, ent.icodcli codEntidad FROM exclipro rel left join clientes
						// ent on rel.icodcli = ent.icodcli".
						string consultaCodE = string.Format(CONSULTA_RELACIONADOS_EXPEDIENTE, tupla.codExpediente, tupla.codRelacion, tupla.codEntidad, tupla.tablaRelacion, tupla.tablaEntidad);
						tuplaActual = tupla;
						DataTable comprobarEntidad = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), consultaCodE);
						string strExpedienteExpedien = "";
						foreach (DataRow fila in comprobarEntidad.Rows)
						{
							if (string.IsNullOrEmpty(fila["codEntidad"].ToString()))
							{
								// Both parameters are sent as strings, taken from the row's number
								// and year.
								List<Parametro> paramExpediente = new List<Parametro> { new Parametro(DbType.String, "inumexp", fila[tupla.codExpediente].ToString()), new Parametro(DbType.String, "iyear", fila["iyear"].ToString()) };
								DataTable expedien = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_EXPEDIENTE, paramExpediente);
								if (expedien.Rows.Count > 0)
									strExpedienteExpedien = expedien.Rows[0]["expediente"].ToString();

								retorno.Resultado = Resultado.ADVERTENCIA;
								retorno.Mensaje = "Hay personas inexistentes relacionadas con expedientes";
								retorno.Detalle += System.Environment.NewLine + string.Format("La tabla {0} de la empresa {1} relaciona el expediente {2}/{3} (inumexp {4}) con el {5} con {6} = {7}", tupla.tablaRelacion, numempresa, strExpedienteExpedien, fila["iyear"].ToString(), fila[tupla.codExpediente].ToString(), tupla.tablaEntidad, tupla.codRelacion, fila["codRelacion"].ToString());
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				string nombreTabla = tuplaActual.tablaRelacion;
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "No se ha podido verificar la tabla " + nombreTabla + " : " + exc.Message;
			}
			return retorno;
		}
		
		/// <summary>
		/// Checks the predefined-actions table in the database at number 0. An empty table returns
		/// ERROR with restore instructions at once. Otherwise each first- or second-level row with
		/// no children is listed in Detalle.
		/// </summary>
		RequisitoDetalles ComprobarActuacionesPredefinidas()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Actuaciones Predefinidas");
			try
			{
				object count = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(0), "SELECT COUNT(*) FROM pestanasActuPredef");
				if (Convert.ToInt32(count) == 0)
				{
					retorno.Resultado = Resultado.ERROR;
					retorno.Mensaje = "La tabla de actuaciones predefinidas está vacía";
					retorno.Detalle = "Haz copia de seguridad. En la carpeta de instalación abre BasesIni/DatosComunes.sql. Busca pestanasActuPredef y ejecuta esas consultas.";
					return retorno;
				}
				DataTable comprobarGruposSinHijas = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(0), CONSULTA_PREDEFINIDAS_SIN_HIJAS_NIVEL);
				foreach (DataRow fila in comprobarGruposSinHijas.Rows)
				{
					retorno.Resultado = Resultado.ERROR;
					retorno.Mensaje = "Hay grupos de actuaciones predefinidas sin hijas";
					// The header is written only before the first id, so each later id just
					// appends a line.
					if (string.IsNullOrEmpty(retorno.Detalle))
						retorno.Detalle = "Base común" + " tabla pestanasActuPredef";
					retorno.Detalle += System.Environment.NewLine + "Actuación con id = " + fila["id"].ToString();
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando las Actuaciones Predefinidas: " + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// For each company it reads the single config row. For each flag equal to 1 it checks that
		/// tipoficherocli has a row with the matching tipobd, and it also looks for duplicate
		/// tipobd values. Absent types are written into InfoLog in a form the Corregir delegate
		/// parses later.
		/// </summary>
		RequisitoDetalles ComprobarTiposDeFichero()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Tipos de Fichero");
			bool correcciones = false;
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numempresa in empresas)
				{
					DataTable valoresConfigActivosCli = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_CONFIG_TIPOSFICHEROCLI);
					DataTable tiposPorBDRepetido;
					// Type checks need exactly one config row. Otherwise the company is reported
					// as ERROR, its type checks are skipped and only the duplicate check runs.
					if (valoresConfigActivosCli != null && valoresConfigActivosCli.Rows.Count == 1)
					{
						foreach (string strTipoFicheroCli in stringsTiposFicheroCli)
						{
							string[] datosTipoFicheroCli = strTipoFicheroCli.Split('@');
							object activo = valoresConfigActivosCli.Rows[0][datosTipoFicheroCli[0]];
							// A null or DBNull flag counts as 0, and only a value of exactly 1
							// triggers the lookup.
							int valor = (activo == null || activo == DBNull.Value) ? 0 : Convert.ToInt32(activo);
							if (valor == 1)
							{
								List<Parametro> param = new List<Parametro> { new Parametro(DbType.Int32, "tipo", Convert.ToInt32(datosTipoFicheroCli[1])) };
								object existe = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_TIPOFICHEROCLI, param);
								if (existe == null || existe == DBNull.Value || Convert.ToInt32(existe) == 0)
								{
									// Building Mensaje by appending a newline and then trimming
									// keeps the first line free of a leading newline.
									retorno.Mensaje = string.Format("{0}{1}Empresa {2}: el tipo de fichero '{3}' no existe", retorno.Mensaje, Environment.NewLine, numempresa, datosTipoFicheroCli[2]).Trim();
									retorno.Resultado = Resultado.ADVERTENCIA;
									// Each InfoLog line reads "company@configColumn@tipobd@label",
									// e.g. "3@bvermascota@7@Mascota/Tutor".
									retorno.InfoLog = string.Format("{0}{1}{2}@{3}", retorno.InfoLog, Environment.NewLine, numempresa, strTipoFicheroCli).Trim();
									correcciones = true;
								}
							}
						}
					}
					else
					{
						retorno.Resultado = Resultado.ERROR;
						retorno.Mensaje = string.Format("{0}{1}La tabla config de la empresa {2} no tiene una única fila", retorno.Mensaje, Environment.NewLine, numempresa).Trim();
					}

					// Comprobar si hay tiposBD repetidos
					tiposPorBDRepetido = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_TIPOFICHEROCLI_DUPLICADOS);
					if (tiposPorBDRepetido != null && tiposPorBDRepetido.Rows.Count > 0)
					{
						List<string> tipos = new List<string>();
						foreach (DataRow tipoBD in tiposPorBDRepetido.Rows)
							tipos.Add(tipoBD["tipobd"] + "");
						string msg = Environment.NewLine + string.Format("La empresa {0} tiene tiposBD duplicados: {1}", numempresa, string.Join(",", tipos.ToArray()));
						retorno.Resultado = Resultado.ERROR;
						// These lines also go to InfoLog, where the repair splits them on '@'.
						// They have fewer than four parts, so the repair logs them as ERROR and
						// moves on.
						retorno.Mensaje += msg;
						retorno.InfoLog += msg;
					}
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando los tipos de fichero de clientes: " + exc.Message;
			}
			// The repair is attached only when an absent type was found, and it reads
			// retorno.InfoLog at the time it is invoked rather than when it is created.
			if (correcciones)
			{
				retorno.Corregir = delegate(ref string logCorreccion)
				{
					if (string.IsNullOrEmpty(retorno.InfoLog))
						return;
					string[] lineas = retorno.InfoLog.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
					bool huboErrores = false;
					logCorreccion = "LOG DE RESULTADOS EN LOS TIPOS DE FICHERO DE CLIENTES" + Environment.NewLine;
					foreach (string linea in lineas)
					{
						try
						{
							if (string.IsNullOrEmpty(linea))
								continue;
							// From "3@bvermascota@7@Mascota/Tutor" the parts are company 3, tipobd
							// 7 and name "Mascota/Tutor". The config column part isn't used here.
							string[] partes = linea.Split('@');
							if (partes.Length < 4)
							{
								logCorreccion += Environment.NewLine + string.Format("ERROR\t\t[{0}]", linea);
								huboErrores = true;
								continue;
							}
							int numempresa = Convert.ToInt32(partes[0]);
							int tipobd = Convert.ToInt32(partes[2]);
							string tipofichero = partes[3];
							
							string query = "SELECT MAX(icod) AS id FROM tipoficherocli";
							object ultimoId = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numempresa), query);
							// MAX(icod) on an empty table yields DBNull, so id becomes 1 and the
							// insert uses icod 2. Otherwise the insert uses the current maximum
							// plus one.
							int id = (ultimoId is DBNull) ? 1 : Convert.ToInt32(ultimoId);
							query = @"INSERT INTO tipoficherocli (icod,tipofichero,cliotro,clipoten,clitrabajador,etiqnotascli1,etiqnotascli2,etiqnotascli3,etiqnotascli4,etiqnotascli5,etiqnotascli6,etiqnotasotros1,etiqnotasotros2,etiqnotasotros3,etiqnotasotros4,etiqnotasotros5,etiqnotasotros6,etiotrosdatostit1,etiotrosdatostit2,etiotrosdatostit3,etiotrodatoscampo21,etiotrodatoscampo22,etiotrodatoscampo23,etiotrodatoscampo24,etiotrodatosfecha9,etiotrodatosfecha10,etiotrodatosfecha11,etiotrodatosfecha12,etiotrodatosfecha13,etiotrodatosnie,etiotrodatospasaporte,etiotrodatostarjetaresidencia,etiotrodatosorigen,etiotrodatoszona,etiotrodatosempresa,etiotrodatosdepartamento,etiotrodatoscargo,etiotrodatosnumempleados,etiotrodatossector,etiotrodatosfechanacimiento,etiotrodatosfechapermiso,tipobd) VALUES (@icod,@tipofichero,@cliotro,@clipoten,@clitrabajador,@etiqnotascli1,@etiqnotascli2,@etiqnotascli3,@etiqnotascli4,@etiqnotascli5,@etiqnotascli6,@etiqnotasotros1,@etiqnotasotros2,@etiqnotasotros3,@etiqnotasotros4,@etiqnotasotros5,@etiqnotasotros6,@etiotrosdatostit1,@etiotrosdatostit2,@etiotrosdatostit3,@etiotrodatoscampo21,@etiotrodatoscampo22,@etiotrodatoscampo23,@etiotrodatoscampo24,@etiotrodatosfecha9,@etiotrodatosfecha10,@etiotrodatosfecha11,@etiotrodatosfecha12,@etiotrodatosfecha13,@etiotrodatosnie,@etiotrodatospasaporte,@etiotrodatostarjetaresidencia,@etiotrodatosorigen,@etiotrodatoszona,@etiotrodatosempresa,@etiotrodatosdepartamento,@etiotrodatoscargo,@etiotrodatosnumempleados,@etiotrodatossector,@etiotrodatosfechanacimiento,@etiotrodatosfechapermiso,@tipobd)";
							List<Parametro> param = new List<Parametro>();
							// The new row gets zero flags and fixed default labels for every note,
							// title, free field and personal data field, with the requested
							// tipofichero name and tipobd.
							param.Add(new Parametro(DbType.Int32, "icod", id + 1));
							param.Add(new Parametro(DbType.String, "tipofichero", tipofichero));
							param.Add(new Parametro(DbType.Int32, "cliotro", 0));
							param.Add(new Parametro(DbType.Int32, "clipoten", 0));
							param.Add(new Parametro(DbType.Int32, "clitrabajador", 0));
							param.Add(new Parametro(DbType.String, "etiqnotascli1", "Notas"));
							param.Add(new Parametro(DbType.String, "etiqnotascli2", "Notas 2"));
							param.Add(new Parametro(DbType.String, "etiqnotascli3", "Notas 3"));
							param.Add(new Parametro(DbType.String, "etiqnotascli4", "Notas 4"));
							param.Add(new Parametro(DbType.String, "etiqnotascli5", "Notas 5"));
							param.Add(new Parametro(DbType.String, "etiqnotascli6", "Notas 6"));
							param.Add(new Parametro(DbType.String, "etiqnotasotros1", "Notas"));
							param.Add(new Parametro(DbType.String, "etiqnotasotros2", "Notas 2"));
							param.Add(new Parametro(DbType.String, "etiqnotasotros3", "Notas 3"));
							param.Add(new Parametro(DbType.String, "etiqnotasotros4", "Notas 4"));
							param.Add(new Parametro(DbType.String, "etiqnotasotros5", "Notas 5"));
							param.Add(new Parametro(DbType.String, "etiqnotasotros6", "Notas 6"));
							param.Add(new Parametro(DbType.String, "etiotrosdatostit1", "Campos de Información"));
							param.Add(new Parametro(DbType.String, "etiotrosdatostit2", "Campos de Tipologías"));
							param.Add(new Parametro(DbType.String, "etiotrosdatostit3", "Campos de Fechas/Plazos"));
							param.Add(new Parametro(DbType.String, "etiotrodatoscampo21", "Campo Libre 1"));
							param.Add(new Parametro(DbType.String, "etiotrodatoscampo22", "Campo Libre 2"));
							param.Add(new Parametro(DbType.String, "etiotrodatoscampo23", "Campo Libre 3"));
							param.Add(new Parametro(DbType.String, "etiotrodatoscampo24", "Campo Libre 4"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfecha9", "Campo Fecha Libre 1"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfecha10", "Campo Fecha Libre 2"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfecha11", "Campo Fecha Libre 3"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfecha12", "Campo Fecha Libre 4"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfecha13", "Campo Fecha Libre 5"));
							param.Add(new Parametro(DbType.String, "etiotrodatosnie", "NIE"));
							param.Add(new Parametro(DbType.String, "etiotrodatospasaporte", "Pasaporte"));
							param.Add(new Parametro(DbType.String, "etiotrodatostarjetaresidencia", "Tarjeta de Residencia"));
							param.Add(new Parametro(DbType.String, "etiotrodatosorigen", "Origen"));
							param.Add(new Parametro(DbType.String, "etiotrodatoszona", "Zona"));
							param.Add(new Parametro(DbType.String, "etiotrodatosempresa", "Empresa"));
							param.Add(new Parametro(DbType.String, "etiotrodatosdepartamento", "Departamento"));
							param.Add(new Parametro(DbType.String, "etiotrodatoscargo", "Cargo"));
							param.Add(new Parametro(DbType.String, "etiotrodatosnumempleados", "Nº Empleados"));
							param.Add(new Parametro(DbType.String, "etiotrodatossector", "Sector"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfechapermiso", "Fecha Permiso Conducir"));
							param.Add(new Parametro(DbType.String, "etiotrodatosfechanacimiento", "Fecha Nacimiento"));
							param.Add(new Parametro(DbType.Int32, "tipobd", tipobd));
							ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(numempresa), query, param);
							logCorreccion += Environment.NewLine + string.Format("\t\t Empresa:{0}, Creado el fichero {1}, tipobd:{2}", numempresa, tipofichero, tipobd);
						}
						catch (Exception exc)
						{
							logCorreccion += Environment.NewLine + string.Format("ERROR\t\t {0}", exc.Message);
							huboErrores = true;
						}
					}
					if (huboErrores)
						MessageBox.Show("No se han podido corregir algunos elementos.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				};
			}
			return retorno;
		}

		/// <summary>
		/// Adds up, across companies, the cash-forecast rows with origen 'cli' whose inumexp has no
		/// row in clientes. A total above zero becomes a warning that reports the count.
		/// </summary>
		RequisitoDetalles ComprobarPrevisionesConClientesQueNoExisten()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Previsiones Clientes No existen");
			try
			{
				int total = 0;
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();

				foreach (int numempresa in empresas)
				{
					object valor = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_PREVISIONCONCLIENTESNOEXISTEN);
					if (valor != null || valor != DBNull.Value || Convert.ToInt32(valor) != 0)
					{
						total += Convert.ToInt32(valor);
					}
				}

				retorno.Resultado = Resultado.OK;
				if (total > 0)
				{
					retorno.Resultado = Resultado.ADVERTENCIA;
					retorno.Mensaje = string.Format("Hay {0} previsiones de cobro con clientes asociados que no existen", total);
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando previsiones con clientes que no existen: " + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// Same count as the forecast check, run against the facturas table. Resultado is set to OK
		/// after the loop, so only the total decides between OK and ADVERTENCIA.
		/// </summary>
		RequisitoDetalles ComprobarFacturasConClientesQueNoExisten()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Facturas Clientes No existen");
			try
			{
				int total = 0;
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();

				foreach (int numempresa in empresas)
				{
					object valor = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_FACTURASCONCLIENTESNOEXISTEN);
					if (valor != null || valor != DBNull.Value || Convert.ToInt32(valor) != 0)
					{
						retorno.Resultado = Resultado.ADVERTENCIA;
						total += Convert.ToInt32(valor);
					}
				}

				retorno.Resultado = Resultado.OK;
				if (total > 0)
				{
					retorno.Resultado = Resultado.ADVERTENCIA;
					retorno.Mensaje = string.Format("Hay {0} facturas con clientes asociados que no existen", total);
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando facturas con clientes que no existen: " + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// Returns the column as text, or "vacío" when it is empty, so blank NIG or case numbers
		/// stay visible in the messages.
		/// </summary>
		string valorColumna(DataRow fila, string nombreCol)
		{
			string valor = fila[nombreCol].ToString();
			if (string.IsNullOrEmpty(valor))
				return "vacío";
			return valor;
		}

		/// <summary>
		/// For each company it reports cases whose NIG or case number differs from their principal
		/// court, and cases that have either value but no principal court at all. Only the first
		/// kind gets a repair delegate. A failure in one company sets ERROR and the loop moves on.
		/// </summary>
		RequisitoDetalles ComprobarNigNumAsuntoExpedientes()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Juzgado Principal Expedientes");
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numEmpresa in empresas)
				{
					try
					{
						DataTable valoresDiferentes = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numEmpresa), CONSULTA_EXPEDIENTE_CON_NIG_O_ASUNTO_DISTINTO_JUZGADO_PRINCIPAL);
						if (valoresDiferentes.Rows.Count > 0)
						{
							foreach (DataRow fila in valoresDiferentes.Rows)
							{
								retorno.Resultado = Resultado.ADVERTENCIA;
								retorno.Mensaje = "Hay expedientes con problemas en su juzgado principal.";
								retorno.Detalle += System.Environment.NewLine + string.Format("El expediente {0}/{1} (inumexp {2}) de la empresa {3} ", fila["expediente"], fila["iyear"], fila["inumexp"], numEmpresa)
									+ string.Format("tiene NIG {0} y núm. de autos {1} mientras que su juzgado principal tiene NIG ", valorColumna(fila, "nigEx"), valorColumna(fila, "numAsuntoEx"))
									+ string.Format("{0} y núm. de autos {1}", valorColumna(fila, "nigRel"), valorColumna(fila, "numAsuntoRel"));
							}
							// The repair fills the empty values of this company's cases and principal
							// courts (it cannot help cases with no principal court) and clears the
							// connection pools after writing.
							retorno.Corregir += delegate(ref string logCorreccion)
							{
								ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(numEmpresa), CONSULTA_REPARAR_JUZGADOS_PRINCIPALES_EXPEDIENTES);
								ConexionSql.clearPools();
							};
						}

						valoresDiferentes = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numEmpresa), CONSULTA_EXPEDIENTE_CON_NIG_O_ASUNTO_SIN_JUZGADO_PRINCIPAL);
						if (valoresDiferentes.Rows.Count > 0)
						{
							foreach (DataRow fila in valoresDiferentes.Rows)
							{
								retorno.Resultado = Resultado.ADVERTENCIA;
								retorno.Mensaje = "Hay expedientes con problemas en su juzgado principal.";
								retorno.Detalle += System.Environment.NewLine + string.Format("El expediente {0}/{1} (inumexp {2}) de la empresa {3} ", fila["expediente"], fila["iyear"], fila["inumexp"], numEmpresa)
									+ string.Format("tiene NIG {0} y núm. de autos {1} pero no tiene juzgado principal", valorColumna(fila, "nigEx"), valorColumna(fila, "numAsuntoEx"));
							}
						}
					}
					catch (Exception exc)
					{
						retorno.Resultado = Resultado.ERROR;
						retorno.Mensaje = "Error al acceder a alguna empresa.";
						retorno.Detalle += string.Format("Empresa {0}: {1}", numEmpresa, exc.Message) + System.Environment.NewLine;
					}
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error accediendo a la base de datos: " + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// For lawyers and procuradores in each company, it lists the records whose email isn't
		/// registered as principal in diremail. It tells apart a record with no diremail row at all
		/// from one whose matching row lacks the principal mark.
		/// </summary>
		RequisitoDetalles ComprobarDiremail()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Diremail principales");
			TuplaDiremail tuplaActual = new TuplaDiremail();
			List<TuplaDiremail> tuplas = new List<TuplaDiremail>();
			tuplas.Add(new TuplaDiremail("icodabo", "snombreabo", "abogados", "1"));
			tuplas.Add(new TuplaDiremail("icodpro", "snombrepro", "procurad", "2"));
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numempresa in empresas)
				{
					foreach (TuplaDiremail tupla in tuplas)
					{
						string consultaDiremailPrincipal = string.Format(CONSULTA_REVISAR_DIREMAIL, tupla.colCodigo, tupla.colNombre, tupla.nombreTabla, tupla.codOrigen);
						tuplaActual = tupla;
						DataTable comprobarDiremail = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), consultaDiremailPrincipal);

						if (comprobarDiremail.Rows.Count > 0)
						{
							retorno.Resultado = Resultado.ADVERTENCIA;
							retorno.Mensaje = "Hay ficheros con errores en las direcciones de correo principal";
						}
						foreach (DataRow fila in comprobarDiremail.Rows)
						{

							retorno.Detalle += System.Environment.NewLine + string.Format("El {0} {1} (codigo {2}) de la empresa {3} ", tupla.nombreTabla, fila[tupla.colNombre].ToString(), fila[tupla.colCodigo].ToString(), numempresa);
							// An empty d.id means the left join found no diremail row with the
							// same code, email and origen.
							if (string.IsNullOrEmpty(fila["id"].ToString()))
								retorno.Detalle += "no tiene añadido su correo principal en la tabla diremail";
							else
								retorno.Detalle += "tiene añadido un correo principal pero no tiene marca de principal en la tabla diremail";
						}
					}
				}
			}
			catch (Exception exc)
			{
				string nombreTabla = tuplaActual.nombreTabla;
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "No se ha podido verificar la tabla diremail de " + nombreTabla + " : " + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// Counts, per company, segexp rows with a court line but no court code. The message shows
		/// the running total, e.g. counts 3 and 2 give "Hay 5". int.Parse throws if the count comes
		/// back null, and the outer catch turns that into ERROR.
		/// </summary>
		RequisitoDetalles ComprobarJuzgadosSegExp()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Juzgados actuaciones expedientes");
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				int totalJuzgados = 0;
				foreach (int numempresa in empresas)
				{
					object comprobarJuzgados = ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_REVISAR_JUZGADOS_SEGEXP);

					int tieneJuzgados = int.Parse(comprobarJuzgados.ToString());
					if (tieneJuzgados > 0)
					{
						totalJuzgados += tieneJuzgados;
						retorno.Resultado = Resultado.ERROR;
						retorno.Mensaje = string.Format("Hay {0} actuaciones de expediente que no están bien enlazadas a su juzgado", totalJuzgados);
						// Each company adds a repair that runs the update on its connection and
						// then clears the connection pools.
						retorno.Corregir += delegate(ref string logCorreccion)
						{
							ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_REPARAR_JUZGADOS_SEGEXP);
							ConexionSql.clearPools();
						};
					}
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando los juzgados de actuaciones de expediente." + exc.Message;
			}
			return retorno;
		}

		/// <summary>
		/// Finds repeated worker reminders per company, adds one Detalle line per repeated group
		/// with its repeat count, and for each affected company adds a delete to Corregir.
		/// </summary>
		RequisitoDetalles ComprobarRecordatoriosTrabajadores()
		{
			RequisitoDetalles retorno = new RequisitoDetalles("Recordatorios de trabajadores");
			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				foreach (int numempresa in empresas)
				{
					DataTable recordatoriosRepetidos = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_REVISAR_RECORDATORIOS_TRABAJADORES);
					if (recordatoriosRepetidos.Rows.Count > 0)
					{
						retorno.Resultado = Resultado.ERROR;
						retorno.Mensaje = "Hay recordatorios repetidos para la misma actuación y el mismo trabajador.";
						// Each company adds a repair that deletes all but the lowest id in each of its
						// repeated groups and then clears the connection pools.
						retorno.Corregir += delegate(ref string logCorreccion)
						{
							ConexionSql.escritura(ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_REPARAR_RECORDATORIOS_TRABAJADORES);
							ConexionSql.clearPools();
						};
					}
					foreach (DataRow fila in recordatoriosRepetidos.Rows)
						retorno.Detalle += System.Environment.NewLine + string.Format("La actuación con código {0}, iyear {1}, línea {2} y ", fila["icodigo"], fila["iyear"], fila["linea"])
						+ string.Format("fecha {0} de tipo {1} está asociada {2} veces al trabajador {3}", fila["dfechaact"], fila["itipo"], fila["repetido"], fila["icodtrab"]);
				}
			}
			catch (Exception exc)
			{
				retorno.Resultado = Resultado.ERROR;
				retorno.Mensaje = "Error revisando los recordatorios de trabajadores." + exc.Message;
			}
			return retorno;
		}
	}
}
