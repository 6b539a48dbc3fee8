/*
 * Checks configuration tables inside each company database, and runs only when ConexionBD has set
 * InfoMN.BDWelleToCorrectas. For every company code from ConexionBD.ObtenerListaEmpresasInt, it
 * verifies that config has exactly one row and looks for lexnetconfig dates later than now. In
 * both cases it can attach a Corregir delegate that repairs the data when invoked. It also dumps
 * mail account settings from cuencorreo as text. Dates are parsed by verificarModificacionFecha,
 * which reports unparsable values through the shared haiErrores field that the date fix reads and
 * resets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Herramienta_Soporte.Modelo.Factorias;
using Herramienta_Soporte.Requisitos.Generales;
using System.Windows.Forms;

namespace Herramienta_Soporte.Requisitos.Incidencias
{
	class Configuracion : IRequisito
	{
		public string Descripción { get { return "Configuración"; } }

		/// <summary>
		/// The K specifier adds the local offset, so a rewritten value parses back as the same
		/// instant.
		/// </summary>
		private const string DATE_MASK = "yyyy-MM-dd'T'HH:mm:ss.fffK";

		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> respuesta = new List<RequisitoDetalles>();

			if (!InfoMN.BDWelleToCorrectas) return respuesta;

			respuesta.Add(RequisitoDetalles.ejecutar(ComprobarTablaConfig));
			respuesta.Add(RequisitoDetalles.ejecutar(CorregirFechasLexnetConfig));
			respuesta.Add(RequisitoDetalles.ejecutar(RecogerInfoCuencorreo));

			return respuesta;
		}

		#region Consultas
		/// <summary>
		/// The {0} slot is filled with either count(*) or id, valor, so the count and the read
		/// cover the same rows: every key containing Fecha.
		/// </summary>
		private static string CONSULTA_BASE_LEXNETCONFIG = "SELECT {0} FROM lexnetconfig WHERE llave like '%Fecha%'";
		private static string CONSULTA_COUNT_FECHAS_LEXNETCONFIG = string.Format(CONSULTA_BASE_LEXNETCONFIG, "count(*)");
		private static string CONSULTA_SELECT_FECHAS_LEXNETCONFIG = string.Format(CONSULTA_BASE_LEXNETCONFIG, "id, valor");
		private static string CONSULTA_UPDATE_FECHAS_LEXNETCONFIG = "UPDATE lexnetconfig SET valor = @valor WHERE id = @id";

		/// <summary>
		/// The WHERE drops LEFT JOIN rows without an operator, so only accounts with an existing
		/// operator are listed. Otros is empty when the incoming and outgoing passwords match and
		/// flags them otherwise.
		/// </summary>
		private static string CONSULTA_CUENCORREO = @"	SELECT o.operador as Operador, c.iLinea as Linea, 
				c.Pop3Mail + '/' + CAST(c.PuertoPopMail as VARCHAR(10)) + '/SSL=' + CAST(c.IMAPSSL as VARCHAR(10)) as Entrada, 
				c.SmtpMail + '/' + CAST(c.PuertoSmtpMail as VARCHAR(10)) + '/SSL=' + CAST(c.SmtpSSl as VARCHAR(10)) as Salida, 
				CASE WHEN c.ClaveMail = c.ClaveSmtp THEN '' ELSE 'CONTRASEÑAS DISTINTAS' END as 'Otros' 
				FROM cuencorreo c 
				LEFT JOIN operador o ON c.icodope = o.codope
				WHERE o.Operador IS NOT NULL
				ORDER BY o.Operador,c.iLinea  "; 
		#endregion
		#region TablaConfig
		/// <summary>
		/// Stops at the first company whose config table is empty and returns an ERROR with a fix
		/// for that company only. Companies with more than one row give a warning listed in
		/// InfoLog, and the loop goes on.
		/// </summary>
		private RequisitoDetalles ComprobarTablaConfig()
		{
			RequisitoDetalles respuesta = new RequisitoDetalles("Tabla config");

			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();

				foreach (int numempresa in empresas)
				{
					DataTable dt = ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa), "SELECT * FROM config");
					if (dt.Rows.Count == 0)
					{
						respuesta.Resultado = Resultado.ERROR;
						respuesta.Mensaje = string.Format("No existe la configuración de la empresa {0}", numempresa);
						respuesta.Corregir = delegate(ref string logCorreccion)
							{
								// The fix copies the whole config row set from a sibling company
								// database: company 2 copies from advabousu1, and every other
								// company copies from advabousu2, both with the instance prefix.
								int origen = (numempresa == 2 ? 1 : 2); // insertamos la configuración de la empresa del advabousu1 o advabousu2
								// The insert runs only while the target table is still empty, so
								// invoking the fix twice does not duplicate rows. For example,
								// company 3 copies from the advabousu2 database into advabousu3,
								// both prefixed with the instance.
								ConexionSql.escritura(
									Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa),
									string.Format(@"if ((select COUNT(*) from {2}advabousu{0}.dbo.config) = 0) 
									insert into {2}advabousu{0}.dbo.config 
									select * from {2}advabousu{1}.dbo.config", numempresa, origen, Modelo.Configuracion.ObtenerConfiguracion.instancia)
									);
							};

						return respuesta;
					}
					else if (dt.Rows.Count > 1)
					{
						respuesta.Resultado = Herramienta_Soporte.Resultado.ADVERTENCIA;
						respuesta.Mensaje = "Alguna empresa tiene más de 1 definición en config";
						respuesta.InfoLog += string.Format("Empresa {0} ({1} filas)", numempresa, dt.Rows.Count) + Environment.NewLine;
					}
				}

			}
			catch (Exception ex)
			{
				respuesta.Resultado = Resultado.ERROR;
				respuesta.Mensaje = "No se ha podido verificar la tabla config: " + ex.Message;
			}


			return respuesta;
		}
		#endregion
		#region LexnetConfig
		/// <summary>
		/// When any future date exists, every company gets its own fix appended with +=, even a
		/// company whose dates are all in the past. Invoking Corregir runs them one after another,
		/// each re-reading its own rows against its own moment of invocation.
		/// </summary>
		private RequisitoDetalles CorregirFechasLexnetConfig()
		{
			RequisitoDetalles respuesta = new RequisitoDetalles("Fechas de lexnetconfig");

			try
			{
				List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();
				// comprobarfechas scans all companies, so it runs once; each company adds its own
				// fix, which captures its numempresa.
				bool hayFechasFuturas = comprobarfechas();

				foreach (int numempresa in empresas)
				{
					object resultadof = ConexionSql.valorUnico(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_COUNT_FECHAS_LEXNETCONFIG);
					if (hayFechasFuturas)
					{
						respuesta.Resultado = Resultado.ADVERTENCIA;
						respuesta.Mensaje = "Hay fechas futuras en la tabla lexnetconfig";
						respuesta.Corregir += delegate(ref string logCorreccion)
						{
							DataTable dt = ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_SELECT_FECHAS_LEXNETCONFIG);
							bool huboErrores = false;
							// haiErrores is shared with verificarModificacionFecha, which sets it
							// when a value does not parse. Clearing it here and after each logged
							// error ties the flag to the row just checked.
							haiErrores = false;
							// Any stored date later than this moment is treated as a future date
							// and is overwritten with this same instant, so every row corrected in
							// one company gets an identical value.
							DateTimeOffset limit = DateTimeOffset.Now;
							logCorreccion += "LOG DE RESULTADOS EN LAS FECHAS INCORRECTAS DE LEXNETCONFIG" + Environment.NewLine;
							foreach (DataRow row in dt.Rows)
							{
								try
								{
									string id = Convert.ToString(row["id"]);
									string valor = Convert.ToString(row["valor"]);
									if (verificarModificacionFecha(valor, limit))
									{
										// DATE_MASK writes milliseconds and the offset ("K"), for
										// example 2024-03-05T10:15:30.123+01:00, which the
										// TryParse in verificarModificacionFecha reads back.
										string nuevoValor = limit.ToString(DATE_MASK);
										ConexionSql.escritura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_UPDATE_FECHAS_LEXNETCONFIG,
											new List<Parametro>() { new Parametro(DbType.String, "valor", nuevoValor), new Parametro(DbType.String, "id", id) });
										logCorreccion += Environment.NewLine + string.Format("{0} \t idcampo:{1}, valor:[{2}], nuevoValor:[{3}]", "\t\t ", id, valor, nuevoValor);
									}
									else if (haiErrores)
									{
										logCorreccion += Environment.NewLine + string.Format("{0} \t id:{1}, valor: [{2}]", "ERROR\t\t ", id, valor);
										huboErrores = true;
										haiErrores = false;
									}

								}
								catch (Exception ex)
								{
									logCorreccion += Environment.NewLine + string.Format("{0} \t {1}", "ERROR\t\t", ex.Message);
									huboErrores = true;
								}

							}
							// The warning box appears at most once per company fix, after all its
							// rows have been processed.
							if (huboErrores) MessageBox.Show("No se han podido corregir algunos elementos.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						};
					}
				}


			}
			catch (Exception ex)
			{
				respuesta.Resultado = Resultado.ERROR;
				respuesta.Mensaje = "No se ha podido verificar la tabla lexnetconfig: " + ex.Message;
			}


			return respuesta;
		}
		#endregion
		#region CueCorreo
		/// <summary>
		/// Uses the default connection string, not a per-company one, and builds one text line per
		/// account with each column as Caption: value. Mensaje is emptied, so only Detalle carries
		/// the listing.
		/// </summary>
		private RequisitoDetalles RecogerInfoCuencorreo()
		{
			RequisitoDetalles respuesta = new RequisitoDetalles("Configuración cuentas de correo");
			try
			{
				DataTable dt = ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(), CONSULTA_CUENCORREO);
				StringBuilder sb = new StringBuilder();
				foreach (DataRow row in dt.Rows)
				{
					foreach (DataColumn col in dt.Columns)
					{
						sb.AppendFormat("{0}: {1}   ", col.Caption, row[col]);
					}
					sb.AppendLine();
				}
				respuesta.Mensaje = "";
				respuesta.Detalle = sb.ToString();
			}
			catch (Exception ex)
			{
				respuesta.Resultado = Resultado.ERROR;
				respuesta.Mensaje = "Error leyendo cuencorreo: " + ex.Message;
			}
			return respuesta;
		}

		#endregion
		#region Fechas Lexnetconfig
		/// <summary>
		/// Returns true when any company has at least one Fecha key whose value parses to a time
		/// later than now. The row read is skipped when the count is zero or unparsable. Rows that
		/// throw are ignored, though a failed parse still sets haiErrores.
		/// </summary>
		private bool comprobarfechas()
		{
			bool respuesta = false;
			List<int> empresas = ConexionBD.ObtenerListaEmpresasInt();

			foreach (int numempresa in empresas)
			{
				object resultadof = ConexionSql.valorUnico(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_COUNT_FECHAS_LEXNETCONFIG);
				int resultado;
				if (int.TryParse(Convert.ToString(resultadof), out resultado))
				{
					if (resultado > 0)
					{
						DataTable dt = ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numempresa), CONSULTA_SELECT_FECHAS_LEXNETCONFIG);
						DateTimeOffset limit = DateTimeOffset.Now;
						foreach (DataRow row in dt.Rows)
						{
							try
							{
								string valor = Convert.ToString(row["valor"]);
								if (verificarModificacionFecha(valor, limit))
								{
									respuesta = true;
								}
							}
							catch { }

						}
					}

				}

			}

			return respuesta;
		}
		private bool haiErrores = false;
		/// <summary>
		/// With a null provider, TryParse uses the current culture, and a value without an offset
		/// is read in the local time zone. Only a parsed value strictly later than limit returns
		/// true; an unparsable one returns false after setting haiErrores.
		/// </summary>
		public bool verificarModificacionFecha(string datetimeoffsetstring, DateTimeOffset limit)
		{
			DateTimeOffset datetimeoffset;
			if (DateTimeOffset.TryParse(datetimeoffsetstring, null, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out datetimeoffset))
			{
				return datetimeoffset > limit;
			}
			haiErrores = true;
			return false;
		}
		#endregion
	}
}
