using System;
using System.Configuration;
using System.IO;
using Herramienta_Soporte.Requisitos;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Herramienta_Soporte.Tests
{
	/// <summary>
	/// What the tests set up: a temporary folder, registry keys and App.config settings, all
	/// undone by Dispose.
	/// </summary>
	public class Entorno : IDisposable
	{
		public readonly string Carpeta = Path.Combine(Path.GetTempPath(), "soporte-" + Guid.NewGuid().ToString("N"));

		public Entorno()
		{
			Directory.CreateDirectory(Carpeta);
			InfoMN.Reiniciar();
		}

		public string Fichero(string ruta, string contenido = "x")
		{
			string completa = Path.Combine(Carpeta, ruta);
			Directory.CreateDirectory(Path.GetDirectoryName(completa));
			File.WriteAllText(completa, contenido);
			return completa;
		}

		/// <summary>
		/// Writes HKLM values; the keys under SOFTWARE\SoporteTests... are removed afterwards.
		/// </summary>
		public static void Registro(string clave, string nombre, object valor)
		{
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(clave))
				k.SetValue(nombre, valor);
		}

		public static void BorrarRegistro(string clave)
		{
			Registry.LocalMachine.DeleteSubKeyTree(clave, false);
		}

		/// <summary>
		/// The installation key that Instalación reads, pointing at the temporary folder.
		/// </summary>
		public void Instalar(string version = "22.9.3.0")
		{
			Registro(Requisitos.Generales.Instalación.CLAVE_REGISTRO, "Ruta", Carpeta);
			Registro(Requisitos.Generales.Instalación.CLAVE_REGISTRO, "Version", version);
			new Requisitos.Generales.Instalación().Comprobar();
		}

		public static void Ajuste(string nombre, string valor)
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			config.AppSettings.Settings.Remove(nombre);
			config.AppSettings.Settings.Add(nombre, valor);
			config.Save();
			ConfigurationManager.RefreshSection("appSettings");
		}

		public void Dispose()
		{
			BorrarRegistro(Requisitos.Generales.Instalación.CLAVE_REGISTRO);
			InfoMN.Reiniciar();
			Directory.Delete(Carpeta, true);
		}
	}
}
