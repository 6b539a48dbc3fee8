/*
 * Checks two web-server prerequisites in HKLM, each through RequisitoDetalles.ejecutar so that an
 * exception becomes an ERROR row. A missing IIS or an old or absent .NET Framework 4.x install
 * gives an ADVERTENCIA, not an ERROR. The two rows always come in IIS, framework order.
 */
using System.Collections.Generic;
using Herramienta_Soporte.Auxiliar;

namespace Herramienta_Soporte.Requisitos.WelleToWeb
{
	/// <summary>
	/// The web server's general requirements: IIS and .NET Framework 4.5 or later.
	/// </summary>
	public class General : IRequisito
	{
		/// <summary>
		/// The "Release" value of .NET Framework 4.5.
		/// </summary>
		const int RELEASE_FRAMEWORK_45 = 378389;

		public string Descripción { get { return "WelleTo Web"; } }

		public List<RequisitoDetalles> Comprobar()
		{
			List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();

			lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarIIS));
			lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarFramework45));

			return lisRequisitos;
		}

		RequisitoDetalles ComprobarIIS()
		{
			RequisitoDetalles detalles = new RequisitoDetalles("IIS");

			// The presence of the MajorVersion value is taken as IIS being installed. The raw
			// value is shown without being parsed.
			string version = Registro.LeerLocalMachine(@"SOFTWARE\Microsoft\InetStp", "MajorVersion");
			if (string.IsNullOrEmpty(version))
			{
				detalles.Resultado = Resultado.ADVERTENCIA;
				detalles.Mensaje = "IIS no está instalado.";
			}
			else
				detalles.Detalle = "Versión: " + version;

			return detalles;
		}

		RequisitoDetalles ComprobarFramework45()
		{
			RequisitoDetalles detalles = new RequisitoDetalles(".NET Framework 4.5");

			string release = Registro.LeerLocalMachine(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
			int numero;
			// TryParse fails on a null, empty or non-numeric value, so a missing key also warns.
			// For example, 528040 is at least 378389 and stays OK, while 378388 warns.
			if (!int.TryParse(release, out numero) || numero < RELEASE_FRAMEWORK_45)
			{
				detalles.Resultado = Resultado.ADVERTENCIA;
				detalles.Mensaje = "El .NET Framework 4.5 o superior no está instalado.";
			}
			// Set in both branches, so a missing value shows as "Release: " with nothing after it.
			detalles.Detalle = "Release: " + release;

			return detalles;
		}
	}
}
