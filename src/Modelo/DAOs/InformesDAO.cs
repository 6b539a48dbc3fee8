/*
 * Stores and loads saved reports in the database named by App.config's "Informes" connection
 * string, which CapturasDAO also uses. Inserts return the new identity, and lookups return one
 * mapped row or null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Herramienta_Soporte.Modelo.Entidades;
using Herramienta_Soporte.Modelo.Factorias;

namespace Herramienta_Soporte.Modelo.DAOs
{
	/// <summary>
	/// Reports in the reports database (App.config connection string "Informes").
	/// </summary>
	public static class InformesDAO
	{
		/// <summary>
		/// Read from App.config on every access rather than cached.
		/// </summary>
		internal static string ConnectionString { get { return ConfigurationManager.ConnectionStrings["Informes"].ConnectionString; } }

		/// <summary>
		/// Inserts the report and returns its new number.
		/// </summary>
		public static int crearInformes(informes informe)
		{
			// The batch with SCOPE_IDENTITY returns the id generated by this insert, and callers
			// use that id as the report number.
			return Convert.ToInt32(ConexionSql.valorUnico(ConnectionString,
				"INSERT INTO informes (nombre, fecha, informe) VALUES (@nombre, @fecha, @informe); SELECT CAST(SCOPE_IDENTITY() AS INT)",
				new List<Parametro>() {
					new Parametro(DbType.String, "nombre", informe.nombre),
					new Parametro(DbType.DateTime, "fecha", informe.fecha),
					new Parametro(DbType.Binary, "informe", informe.informe)
				}));
		}

		/// <summary>
		/// The report with that number, or null.
		/// </summary>
		public static informes obtenerInformes(int id)
		{
			DataTable tabla = ConexionSql.lectura(ConnectionString, "SELECT id, nombre, fecha, informe FROM informes WHERE id = @id",
				new List<Parametro>() { new Parametro(DbType.Int32, "id", id) });
			// An unknown number gives null, which frmSeleccionarNumero turns into a warning.
			if (tabla.Rows.Count == 0) return null;

			DataRow fila = tabla.Rows[0];
			return new informes() {
				id = Convert.ToInt32(fila["id"]),
				nombre = Convert.ToString(fila["nombre"]),
				fecha = Convert.ToDateTime(fila["fecha"]),
				informe = (byte[])fila["informe"]
			};
		}
	}
}
