using System;
using System.Xml.Serialization;

namespace Herramienta_Soporte.Requisitos
{
	/// <summary>
	/// One result row. It is saved as XML ("Guardar XML" and the reports), so every shown field
	/// is a public property; the fix action is not saved.
	/// </summary>
	public class RequisitoDetalles
	{
		public delegate void CorregirDelegate(ref string logCorreccion);
		public delegate RequisitoDetalles RequisitoDelegate();

		public RequisitoDetalles()
		{
		}

		public RequisitoDetalles(string descripción)
		{
			Descripción = descripción;
		}

		public RequisitoDetalles(string descripción, Resultado resultado, string mensaje) : this(descripción)
		{
			Resultado = resultado;
			Mensaje = mensaje;
		}

		public Resultado Resultado { get; set; }
		public string Categoría { get; set; }
		public string Descripción { get; set; }
		public string Mensaje { get; set; }
		public string Detalle { get; set; }
		public string InfoLog { get; set; }

		[XmlIgnore]
		public CorregirDelegate Corregir { get; set; }

		/// <summary>
		/// Runs one check. A null result is passed through; an exception becomes an ERROR row
		/// named after the check's method.
		/// </summary>
		public static RequisitoDetalles ejecutar(RequisitoDelegate requisito)
		{
			try
			{
				return requisito();
			}
			catch (Exception ex)
			{
				return new RequisitoDetalles(requisito.Method.Name, Resultado.ERROR, ex.Message);
			}
		}
	}
}
