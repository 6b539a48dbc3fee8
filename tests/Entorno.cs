using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Linq;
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

		/// <summary>
		/// Changes an App.config setting of this process (the loaded settings are read-only).
		/// </summary>
		public static void Ajuste(string nombre, string valor)
		{
			// The settings are rebuilt from the loaded configuration at each read.
			var seccion = (ConfigurationSection)ConfigurationManager.GetSection("connectionStrings");
			var config = (Configuration)typeof(ConfigurationElement).GetField("_configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(seccion);
			config.AppSettings.Settings[nombre].Value = valor;
		}

		public static void ConexionInformes(string valor)
		{
			var conexion = ConfigurationManager.ConnectionStrings["Informes"];
			typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(conexion, false);
			conexion.ConnectionString = valor;
		}

		public void Dispose()
		{
			BorrarRegistro(Requisitos.Generales.Instalación.CLAVE_REGISTRO);
			InfoMN.Reiniciar();
			Directory.Delete(Carpeta, true);
		}
	}
}

namespace Herramienta_Soporte.Tests
{
	/// <summary>
	/// Answers every message box that the tool shows, so that no test waits on one, and keeps
	/// their captions.
	/// </summary>
	public static class Mensajes
	{
		public static readonly System.Collections.Concurrent.ConcurrentQueue<string> Titulos = new System.Collections.Concurrent.ConcurrentQueue<string>();
		static System.Threading.Timer vigilante;

		public static void Vigilar()
		{
			if (vigilante != null) return;
			vigilante = new System.Threading.Timer(delegate {
				foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray())
				{
					if (!form.GetType().Name.Contains("MessageBox") || !form.IsHandleCreated) continue;
					form.BeginInvoke((System.Windows.Forms.MethodInvoker)delegate {
						if (form.Visible) Titulos.Enqueue(form.Text);
						form.DialogResult = System.Windows.Forms.DialogResult.OK;
					});
				}
			}, null, 300, 300);
		}
	}
}
