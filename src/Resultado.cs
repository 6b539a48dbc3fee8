namespace Herramienta_Soporte
{
	/// <summary>
	/// Outcome of one check. OK is the default of a new RequisitoDetalles; CORRECTO is the same
	/// value under the other name the checks use.
	/// </summary>
	public enum Resultado
	{
		OK,
		CORRECTO = OK,
		AVISO,
		ADVERTENCIA,
		ERROR
	}
}
