using System;
using System.Collections.Generic;
using System.IO;
using Herramienta_Soporte.Auxiliar;

namespace Herramienta_Soporte.Requisitos.Generales
{
	/// <summary>
	/// Gathers the checked program's log files into the row, so a saved report carries them.
	/// Double-clicking the row unpacks them (frmPrincipal.DescomprimirGZ).
	/// </summary>
	public class RecogerLogs : IRequisito
	{
		public string Descripción { get { return "Logs"; } }

		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();
			if (string.IsNullOrEmpty(InfoMN.RutaPrograma)) return lisRequisitos;

			lisRequisitos.Add(RequisitoDetalles.ejecutar(Recoger));

			return lisRequisitos;
		}

		RequisitoDetalles Recoger()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("Ficheros de log");

			string carpeta = Path.Combine(InfoMN.RutaPrograma, "Logs");
			string[] ficheros = Directory.Exists(carpeta) ? Ficheros.GetAllFiles(carpeta, "*") : new string[0];
			if (ficheros.Length == 0)
			{
				detalles.Mensaje = "No hay ficheros de log.";
				return detalles;
			}

			// ERROR and the ".gz" ending make the row open as an archive of the logs.
			detalles.Resultado = Resultado.ERROR;
			detalles.Mensaje = string.Format("Se han recogido {0} ficheros de log. Doble click para guardarlos.", ficheros.Length);
			detalles.Detalle = "Logs.gz";
			detalles.InfoLog = Convert.ToBase64String(Compresion.CompressDirectory(carpeta));

			return detalles;
		}
	}
}
