using System;
using System.IO;
using Herramienta_Soporte.Modelo.Factorias;

namespace Herramienta_Soporte.Modelo.Configuracion
{
	/// <summary>
	/// The folders where the checked program keeps its files.
	/// </summary>
	public static class ConfigFicheros
	{
		/// <summary>
		/// Each name is also the column of the config table that holds that folder.
		/// </summary>
		public enum tipoDirectorio { AdjuntosCorreo, Adjuntos, AdjuntosHistorial, DocumentosHistorial }

		public static string directorio(int numEmpresa, tipoDirectorio tipo)
		{
			return Convert.ToString(ConexionSql.valorUnico(ObtenerConfiguracion.ConnectionString(numEmpresa), "SELECT " + tipo + " FROM config"));
		}

		/// <summary>
		/// With relativa, ruta is taken as inside carpeta even when it starts with a separator.
		/// </summary>
		public static string PathCombine(string carpeta, string ruta, bool relativa)
		{
			if (relativa) ruta = ruta.TrimStart('\\', '/');
			return Path.Combine(carpeta, ruta);
		}
	}
}
