using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Herramienta_Soporte.Requisitos;

namespace Herramienta_Soporte.Auxiliar
{
	/// <summary>
	/// Updates from the maker's FTP server: the tool itself, and the checked program's
	/// executables. Server, user and password come from App.config.
	/// </summary>
	public static class FTP
	{
		static string Servidor { get { return ConfigurationManager.AppSettings["FTPServidor"].TrimEnd('/'); } }

		static FtpWebRequest crearPeticion(string ruta, string metodo)
		{
			var peticion = (FtpWebRequest)WebRequest.Create(Servidor + "/" + ruta);
			peticion.Method = metodo;
			peticion.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["FTPUsuario"], ConfigurationManager.AppSettings["FTPClave"]);
			peticion.UseBinary = true;
			peticion.Timeout = 10000;
			return peticion;
		}

		static void descargar(string ruta, string destino)
		{
			using (var respuesta = crearPeticion(ruta, WebRequestMethods.Ftp.DownloadFile).GetResponse())
			using (Stream origen = respuesta.GetResponseStream())
			using (FileStream fichero = File.Create(destino))
			{
				origen.CopyTo(fichero);
			}
		}

		/// <summary>
		/// When the FTP holds a newer copy of this tool, it takes the running file's place (the
		/// running file is renamed aside first, as Windows requires) and the user is told to
		/// restart. An FTP that cannot be reached does not stop the start.
		/// </summary>
		public static void actualizarHerramienta()
		{
			try
			{
				string ejecutable = Assembly.GetExecutingAssembly().Location;
				string ruta = ConfigurationManager.AppSettings["FTPCarpetaHerramienta"] + "/" + Path.GetFileName(ejecutable);

				DateTime fechaFTP;
				using (var respuesta = (FtpWebResponse)crearPeticion(ruta, WebRequestMethods.Ftp.GetDateTimestamp).GetResponse())
				{
					fechaFTP = respuesta.LastModified;
				}
				if (fechaFTP <= File.GetLastWriteTime(ejecutable)) return;

				string nuevo = ejecutable + ".nuevo";
				descargar(ruta, nuevo);
				File.SetLastWriteTime(nuevo, fechaFTP);

				string anterior = ejecutable + ".old";
				if (File.Exists(anterior)) File.Delete(anterior);
				File.Move(ejecutable, anterior);
				File.Move(nuevo, ejecutable);

				MessageBox.Show("Se ha descargado una nueva versión de la herramienta. Ciérrela y vuelva a abrirla para usarla.", "Actualización", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception)
			{
				// Sin conexión con el FTP se sigue con la versión actual.
			}
		}

		/// <summary>
		/// Downloads every file of the FTP's executables folder into the program's folder.
		/// </summary>
		public static void revisarEjecutablesFTP()
		{
			try
			{
				string carpeta = ConfigurationManager.AppSettings["FTPCarpetaEjecutables"];
				var ficheros = new List<string>();
				using (var respuesta = crearPeticion(carpeta + "/", WebRequestMethods.Ftp.ListDirectory).GetResponse())
				using (var lector = new StreamReader(respuesta.GetResponseStream()))
				{
					string linea;
					while ((linea = lector.ReadLine()) != null)
						if (linea.Trim() != "") ficheros.Add(Path.GetFileName(linea.Trim()));
				}

				foreach (string fichero in ficheros)
					descargar(carpeta + "/" + fichero, Path.Combine(InfoMN.RutaPrograma, fichero));

				MessageBox.Show(string.Format("Se han descargado {0} ficheros en '{1}'.", ficheros.Count, InfoMN.RutaPrograma), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show("No se han podido descargar los ejecutables: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
