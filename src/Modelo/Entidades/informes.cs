using System;

namespace Herramienta_Soporte.Modelo.Entidades
{
	/// <summary>
	/// A saved report: the results' XML, gzip-compressed.
	/// </summary>
	public class informes
	{
		public int id { get; set; }
		public string nombre { get; set; }
		public DateTime fecha { get; set; }
		public byte[] informe { get; set; }
	}
}
