/*
 * Builds three descriptive rows, in processor, memory and disk order: the processor name with its
 * core count, total and free physical memory, and free space on one drive. Comprobar runs each
 * check through RequisitoDetalles.ejecutar, so an exception in one becomes an ERROR row named
 * after that method and the other checks still run. No check sets a result, so every row that
 * completes keeps the default OK. The disk check depends on InfoMN.RutaPrograma having been filled
 * by Instalación earlier in the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Herramienta_Soporte.Auxiliar;
using Microsoft.VisualBasic.Devices;

namespace Herramienta_Soporte.Requisitos.Generales
{
	/// <summary>
	/// Reports the workstation's processor, memory and free disk space.
	/// </summary>
	public class Hardware : IRequisito
	{
		/// <summary>
		/// Byte-to-megabyte divisor used with integer division, so values are truncated: 1,572,864
		/// bytes / 1,048,576 gives 1 MB, not 1.5.
		/// </summary>
		const long MB = 1024 * 1024;

		public string Descripción { get { return "Hardware"; } }

		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();

			// Each check is wrapped separately so one failing check cannot stop the next.
			// GeneralesTests reads these rows by index, so the order matters.
			lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarProcesador));
			lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarMemoria));
			lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarDisco));

			return lisRequisitos;
		}

		RequisitoDetalles ComprobarProcesador()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("Procesador");

			// Only the key of the first processor is read for the name. Environment.ProcessorCount
			// counts logical processors. If the value is missing, the name formats as empty text
			// and the core count still appears.
			string procesador = Registro.LeerLocalMachine(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString");
			detalles.Detalle = string.Format("{0} ({1} núcleos)", procesador, Environment.ProcessorCount);

			return detalles;
		}

		RequisitoDetalles ComprobarMemoria()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("Memoria");

			ComputerInfo info = new ComputerInfo();
			// Both ComputerInfo values are unsigned byte counts, truncated to whole megabytes by
			// the division.
			detalles.Detalle = string.Format("Total: {0} MB. Libre: {1} MB", info.TotalPhysicalMemory / MB, info.AvailablePhysicalMemory / MB);

			return detalles;
		}

		/// <summary>
		/// The drive of the program's folder; before Instalación has run, the tool's own drive.
		/// </summary>
		RequisitoDetalles ComprobarDisco()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("Espacio en disco");

			// A null or empty RutaPrograma means Instalación has not succeeded, so the tool's own
			// base directory is measured instead.
			string ruta = string.IsNullOrEmpty(InfoMN.RutaPrograma) ? AppDomain.CurrentDomain.BaseDirectory : InfoMN.RutaPrograma;
			// GetFullPath turns a relative path into an absolute one first, so that GetPathRoot
			// returns a drive root such as "C:\" and not an empty string. DriveInfo rejects an
			// empty string with an exception, which ejecutar would turn into an ERROR row.
			DriveInfo unidad = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(ruta)));
			// AvailableFreeSpace is the space usable by the current user, which can be less than
			// the drive's total free space when quotas apply.
			detalles.Detalle = string.Format("Unidad {0}: {1} MB libres de {2} MB", unidad.Name, unidad.AvailableFreeSpace / MB, unidad.TotalSize / MB);

			return detalles;
		}
	}
}
