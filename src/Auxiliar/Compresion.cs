using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Herramienta_Soporte.Auxiliar
{
	/// <summary>
	/// Gzip of single contents, and gzip archives of several files. An archive holds, for each
	/// file, its path relative to the archived folder and its bytes, each preceded by its length.
	/// </summary>
	public static class Compresion
	{
		public delegate void ProgressDelegate(string mensaje);

		public static byte[] Comprimir(byte[] datos)
		{
			using (var ms = new MemoryStream())
			{
				using (var gzip = new GZipStream(ms, CompressionMode.Compress))
				{
					gzip.Write(datos, 0, datos.Length);
				}
				return ms.ToArray();
			}
		}

		public static MemoryStream Descomprimir(byte[] datos)
		{
			var resultado = new MemoryStream();
			using (var gzip = new GZipStream(new MemoryStream(datos), CompressionMode.Decompress))
			{
				gzip.CopyTo(resultado);
			}
			resultado.Position = 0;
			return resultado;
		}

		/// <summary>
		/// Archives every file under the folder, keeping the subfolders.
		/// </summary>
		public static byte[] CompressDirectory(string carpeta)
		{
			using (var ms = new MemoryStream())
			{
				using (var gzip = new GZipStream(ms, CompressionMode.Compress))
				using (var writer = new BinaryWriter(gzip, Encoding.UTF8))
				{
					foreach (string fichero in Ficheros.GetAllFiles(carpeta, "*"))
					{
						writer.Write(fichero.Substring(carpeta.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
						byte[] contenido = File.ReadAllBytes(fichero);
						writer.Write(contenido.Length);
						writer.Write(contenido);
					}
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Unpacks an archive made by CompressDirectory into the folder.
		/// </summary>
		public static void DecompressToDirectory(Stream archivo, string carpeta, ProgressDelegate progreso)
		{
			using (var gzip = new GZipStream(archivo, CompressionMode.Decompress))
			using (var reader = new BinaryReader(gzip, Encoding.UTF8))
			{
				while (true)
				{
					string ruta;
					try
					{
						ruta = reader.ReadString();
					}
					catch (EndOfStreamException)
					{
						return;
					}
					ruta = ruta.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
					if (progreso != null) progreso(ruta);

					string destino = Path.Combine(carpeta, ruta);
					Directory.CreateDirectory(Path.GetDirectoryName(destino));
					File.WriteAllBytes(destino, reader.ReadBytes(reader.ReadInt32()));
				}
			}
		}
	}
}
