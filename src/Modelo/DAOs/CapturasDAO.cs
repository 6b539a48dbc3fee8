/*
 * Data access for report attachments, using InformesDAO's connection string and ConexionSql's
 * helpers. Each row maps to one capturas object, with the two enums stored as their integer
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Herramienta_Soporte.Modelo.Entidades;
using Herramienta_Soporte.Modelo.Factorias;

namespace Herramienta_Soporte.Modelo.DAOs
{
	/// <summary>
	/// Screenshots and files attached to the reports.
	/// </summary>
	public static class CapturasDAO
	{
		/// <summary>
		/// Inserts the attachment and returns its new id.
		/// </summary>
		public static int crearCapturas(capturas captura)
		{
			// The insert and SCOPE_IDENTITY run in one batch on one connection, so the id returned
			// is the one this insert generated. The enums go in as ints; for example,
			// TipoCompresion.GZip is stored as 1.
			return Convert.ToInt32(ConexionSql.valorUnico(InformesDAO.ConnectionString,
				"INSERT INTO capturas (idinforme, fecha, nombre, captura, tipo, compresion) VALUES (@idinforme, @fecha, @nombre, @captura, @tipo, @compresion); SELECT CAST(SCOPE_IDENTITY() AS INT)",
				new List<Parametro>() {
					new Parametro(DbType.Int32, "idinforme", captura.idinforme),
					new Parametro(DbType.DateTime, "fecha", captura.fecha),
					new Parametro(DbType.String, "nombre", captura.nombre),
					new Parametro(DbType.Binary, "captura", captura.captura),
					new Parametro(DbType.Int32, "tipo", (int)captura.tipo),
					new Parametro(DbType.Int32, "compresion", (int)captura.compresion)
				}));
		}

		public static void eliminarCapturas(int id)
		{
			// Deleting an id that has no row changes nothing and raises no error; the affected-row
			// count is discarded.
			ConexionSql.escritura(InformesDAO.ConnectionString, "DELETE FROM capturas WHERE id = @id",
				new List<Parametro>() { new Parametro(DbType.Int32, "id", id) });
		}

		/// <summary>
		/// The attachments of a report, oldest first.
		/// </summary>
		public static List<capturas> obtenerCapturas(int idInforme)
		{
			DataTable tabla = ConexionSql.lectura(InformesDAO.ConnectionString,
				"SELECT id, idinforme, fecha, nombre, captura, tipo, compresion FROM capturas WHERE idinforme = @idinforme ORDER BY id",
				new List<Parametro>() { new Parametro(DbType.Int32, "idinforme", idInforme) });

			var lista = new List<capturas>();
			foreach (DataRow fila in tabla.Rows)
			{
				// Stored ints are cast back to the enums, so a compresion of 1 reads as GZip and a
				// tipo of 0 reads as CapturaPantalla.
				lista.Add(new capturas() {
					id = Convert.ToInt32(fila["id"]),
					idinforme = Convert.ToInt32(fila["idinforme"]),
					fecha = Convert.ToDateTime(fila["fecha"]),
					nombre = Convert.ToString(fila["nombre"]),
					captura = (byte[])fila["captura"],
					tipo = (TipoCaptura)Convert.ToInt32(fila["tipo"]),
					compresion = (TipoCompresion)Convert.ToInt32(fila["compresion"])
				});
			}
			// A report with no attachments gives an empty list, not null.
			return lista;
		}
	}
}
