using System;
using Microsoft.Win32;

namespace Herramienta_Soporte.Auxiliar
{
	/// <summary>
	/// Reads HKEY_LOCAL_MACHINE.
	/// </summary>
	public static class Registro
	{
		public static bool es64Bits { get { return Environment.Is64BitOperatingSystem; } }

		/// <summary>
		/// The value as text, or null when the key or the value is missing.
		/// </summary>
		public static string LeerLocalMachine(string path, string name)
		{
			using (RegistryKey clave = Registry.LocalMachine.OpenSubKey(path))
			{
				object valor = clave == null ? null : clave.GetValue(name);
				return valor == null ? null : valor.ToString();
			}
		}

		/// <summary>
		/// The key's value names; empty when the key is missing.
		/// </summary>
		public static string[] LeerLocalMachine(string path)
		{
			return LeerLocalMachine(path, false);
		}

		/// <summary>
		/// The key's value names, from the 64-bit view of the registry when asked.
		/// </summary>
		public static string[] LeerLocalMachine(string path, bool vista64Bits)
		{
			using (RegistryKey raiz = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, vista64Bits ? RegistryView.Registry64 : RegistryView.Default))
			using (RegistryKey clave = raiz.OpenSubKey(path))
			{
				return clave == null ? new string[0] : clave.GetValueNames();
			}
		}
	}
}
