using System.IO;

namespace Herramienta_Soporte.Auxiliar
{
	public static class Ficheros
	{
		/// <summary>
		/// Every file under the folder and its subfolders that matches the pattern.
		/// </summary>
		public static string[] GetAllFiles(string carpeta, string patron)
		{
			return Directory.GetFiles(carpeta, patron, SearchOption.AllDirectories);
		}
	}
}
