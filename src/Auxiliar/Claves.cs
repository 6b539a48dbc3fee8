namespace Herramienta_Soporte.Auxiliar
{
	public static class Claves
	{
		/// <summary>
		/// Encodes the dbconfig.ini password. Each printable character is turned half way round
		/// the printable range (ROT47), so the same call also decodes.
		/// </summary>
		public static string encriptar(string texto)
		{
			if (texto == null) return null;

			char[] letras = texto.ToCharArray();
			for (int i = 0; i < letras.Length; i++)
			{
				if (letras[i] >= '!' && letras[i] <= '~')
					letras[i] = (char)('!' + (letras[i] - '!' + 47) % 94);
			}
			return new string(letras);
		}
	}
}
