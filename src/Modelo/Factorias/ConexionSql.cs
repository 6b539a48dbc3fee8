/*
 * Thin SQL Server helpers. Each query method builds a command from SQL text and Parametro objects,
 * runs it on a connection opened for that call alone, and disposes both. lectura returns a filled
 * table, escritura the affected-row count, and valorUnico the scalar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Herramienta_Soporte.Modelo.Factorias
{
	/// <summary>
	/// Runs SQL on SQL Server. Each call opens its own connection.
	/// </summary>
	public static class ConexionSql
	{
		const int TIMEOUT_DEFECTO = 30;

		static SqlCommand crearComando(SqlConnection conexion, string sql, List<Parametro> parametros, int timeOut)
		{
			var comando = new SqlCommand(sql, conexion);
			comando.CommandTimeout = timeOut;
			if (parametros != null)
			{
				foreach (Parametro parametro in parametros)
				{
					// Names get the "@" prefix here, and a null value is sent as DBNull so the
					// parameter still exists in the command.
					comando.Parameters.Add(new SqlParameter("@" + parametro.Nombre, parametro.Valor ?? DBNull.Value) { DbType = parametro.Tipo });
				}
			}
			return comando;
		}

		public static DataTable lectura(string connectionString, string sql, List<Parametro> parametros = null, int timeOut = TIMEOUT_DEFECTO)
		{
			using (var conexion = new SqlConnection(connectionString))
			using (SqlCommand comando = crearComando(conexion, sql, parametros, timeOut))
			using (var adaptador = new SqlDataAdapter(comando))
			{
				var tabla = new DataTable();
				// Fill opens and closes the connection itself, which is why lectura has no Open
				// call.
				adaptador.Fill(tabla);
				return tabla;
			}
		}

		public static int escritura(string connectionString, string sql, List<Parametro> parametros = null)
		{
			using (var conexion = new SqlConnection(connectionString))
			using (SqlCommand comando = crearComando(conexion, sql, parametros, TIMEOUT_DEFECTO))
			{
				conexion.Open();
				return comando.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The first column of the first row; null when there is no row.
		/// </summary>
		public static object valorUnico(string connectionString, string sql, List<Parametro> parametros = null)
		{
			using (var conexion = new SqlConnection(connectionString))
			using (SqlCommand comando = crearComando(conexion, sql, parametros, TIMEOUT_DEFECTO))
			{
				conexion.Open();
				return comando.ExecuteScalar();
			}
		}

		public static void clearPools()
		{
			// Empties every pooled connection in the process, not just those for one connection
			// string.
			SqlConnection.ClearAllPools();
		}

		public static decimal? getNullableDecimal(object valor)
		{
			// A C# null and a database NULL both come back as null, whether the value came from
			// ExecuteScalar or from a row field.
			if (valor == null || valor == DBNull.Value) return null;
			return Convert.ToDecimal(valor);
		}
	}
}
