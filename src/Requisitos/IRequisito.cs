using System.Collections.Generic;

namespace Herramienta_Soporte.Requisitos
{
	/// <summary>
	/// A group of checks, created by reflection from frmPrincipal.Categorias.
	/// </summary>
	public interface IRequisito
	{
		string Descripción { get; }

		List<RequisitoDetalles> Comprobar();
	}
}
