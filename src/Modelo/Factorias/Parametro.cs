using System.Data;

namespace Herramienta_Soporte.Modelo.Factorias
{
	/// <summary>
	/// A named value for a query; the name goes without '@'.
	/// </summary>
	public class Parametro
	{
		public Parametro(DbType tipo, string nombre, object valor)
		{
			Tipo = tipo;
			Nombre = nombre;
			Valor = valor;
		}

		public DbType Tipo { get; private set; }
		public string Nombre { get; private set; }
		public object Valor { get; private set; }
	}
}
