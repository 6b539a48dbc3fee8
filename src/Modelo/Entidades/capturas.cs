using System;

namespace Herramienta_Soporte.Modelo.Entidades
{
	public enum TipoCaptura { CapturaPantalla, Fichero }

	public enum TipoCompresion { Ninguna, GZip }

	/// <summary>
	/// A screenshot or a file attached to a report.
	/// </summary>
	public class capturas
	{
		public int id { get; set; }
		public int idinforme { get; set; }
		public DateTime fecha { get; set; }
		public string nombre { get; set; }
		public byte[] captura { get; set; }
		public TipoCaptura tipo { get; set; }
		public TipoCompresion compresion { get; set; }
	}
}
