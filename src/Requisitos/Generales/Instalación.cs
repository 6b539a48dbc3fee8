/*
 * Reads the installation key under HKLM in two dependent steps. ComprobarRuta validates the folder
 * and, only when the folder exists, stores it in InfoMN.RutaPrograma. ComprobarVersion runs only
 * after an OK path row and always overwrites InfoMN.VersionPrograma, even with an empty value.
 * Later checks read both InfoMN values, so this class must run before them.
 */
using System.Collections.Generic;
using System.IO;
using Herramienta_Soporte.Auxiliar;

namespace Herramienta_Soporte.Requisitos.Generales
{
	/// <summary>
	/// Finds the checked program's folder and version in the registry key its setup writes. The
	/// later checks read them from InfoMN, so this check comes first in every category.
	/// </summary>
	public class Instalación : IRequisito
	{
		/// <summary>
		/// Public so the tests can write and delete the same HKLM subkey that this check reads.
		/// </summary>
		public const string CLAVE_REGISTRO = @"SOFTWARE\WelleTo";

		public string Descripción { get { return "Instalación"; } }

		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();

			RequisitoDetalles detalleRuta = RequisitoDetalles.ejecutar(ComprobarRuta);
			lisRequisitos.Add(detalleRuta);
			// When the path row fails, the version is not read, so the list holds a single ERROR
			// row. The Instalación test asserts this with Single.
			if (detalleRuta.Resultado == Resultado.OK)
				lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarVersion));

			return lisRequisitos;
		}

		RequisitoDetalles ComprobarRuta()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("Carpeta de instalación");

			// Detalle gets the raw registry value before validation, so the report shows the wrong
			// path even when the row is an error.
			string ruta = Registro.LeerLocalMachine(CLAVE_REGISTRO, "Ruta");
			detalles.Detalle = ruta;
			// Only the final success branch writes InfoMN.RutaPrograma. On either error, the value
			// from a previous run stays until InfoMN.Reiniciar clears it.
			if (string.IsNullOrEmpty(ruta))
			{
				detalles.Resultado = Resultado.ERROR;
				detalles.Mensaje = string.Format("No se encuentra la instalación en el registro (HKLM\\{0}).", CLAVE_REGISTRO);
			}
			else if (!Directory.Exists(ruta))
			{
				detalles.Resultado = Resultado.ERROR;
				detalles.Mensaje = "La carpeta de instalación no existe.";
			}
			else
				InfoMN.RutaPrograma = ruta;

			return detalles;
		}

		RequisitoDetalles ComprobarVersion()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("Versión");

			// A missing version is only an ADVERTENCIA. An empty value is still stored in InfoMN,
			// replacing any earlier version.
			InfoMN.VersionPrograma = Registro.LeerLocalMachine(CLAVE_REGISTRO, "Version");
			detalles.Detalle = InfoMN.VersionPrograma;
			if (string.IsNullOrEmpty(InfoMN.VersionPrograma))
			{
				detalles.Resultado = Resultado.ADVERTENCIA;
				detalles.Mensaje = "No se encuentra la versión en el registro.";
			}

			return detalles;
		}
	}
}
