using System.IO;
using System.Reflection;

namespace Herramienta_Soporte.Auxiliar
{
	public static class Recursos
	{
		/// <summary>
		/// The bytes of a resource embedded in this assembly, or null when there is none.
		/// </summary>
		public static byte[] GetEmbeddedResource(string nombre)
		{
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(nombre))
			{
				if (stream == null) return null;

				var ms = new MemoryStream();
				stream.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
