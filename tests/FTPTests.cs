/*
 * Runs the FTP jobs against a local FTP server process. xUnit builds a new instance for each test,
 * so every test gets its own server on a free port, serving a temporary root with Herramienta and
 * Ejecutables folders, and the FTPServidor setting is pointed at it. The assembly containing FTP
 * may be replaced by actualizarHerramienta, so its bytes and write time are saved first. Dispose
 * stops the server, deletes any ".old" copy, restores the timestamp and then removes the temporary
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Herramienta_Soporte.Auxiliar;
using Herramienta_Soporte.Requisitos;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	/// <summary>
	/// The FTP jobs against a real FTP server (Debian's pyftpdlib) on a free port.
	/// </summary>
	public class FTPTests : IDisposable
	{
		readonly Entorno entorno = new Entorno();
		readonly string raizFTP;
		readonly Process servidor;
		readonly string ejecutable = typeof(FTP).Assembly.Location;
		readonly byte[] contenidoOriginal;
		readonly DateTime fechaOriginal;

		public FTPTests()
		{
			// Snapshot kept so the assembly can be compared and restored after an update test.
			contenidoOriginal = File.ReadAllBytes(ejecutable);
			fechaOriginal = File.GetLastWriteTime(ejecutable);
			raizFTP = Path.Combine(entorno.Carpeta, "ftp");
			Directory.CreateDirectory(Path.Combine(raizFTP, "Herramienta"));
			Directory.CreateDirectory(Path.Combine(raizFTP, "Ejecutables"));

			// A port with no listener, so that parallel processes do not collide.
			int puerto = ServidorSql.PuertoLibre();
			servidor = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d \"{1}\" -u soporte -P soporte", puerto, raizFTP)) { UseShellExecute = false, RedirectStandardError = true });
			// The redirected error output is read and discarded. Otherwise a full pipe buffer
			// could block the server.
			servidor.ErrorDataReceived += delegate { };
			servidor.BeginErrorReadLine();
			// Polls up to 100 times at 100 ms intervals, about 10 seconds. The test continues even
			// if the server never answers.
			for (int i = 0; i < 100 && !Escucha(puerto); i++) Thread.Sleep(100);
			Entorno.Ajuste("FTPServidor", "ftp://127.0.0.1:" + puerto);
			Mensajes.Vigilar();
		}

		static bool Escucha(int puerto)
		{
			try
			{
				// A successful connection means the server is listening. The client is closed
				// right away.
				using (new TcpClient("127.0.0.1", puerto)) return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>
		/// The write time is set because actualizarHerramienta compares dates: a copy 2 hours older
		/// is ignored, while one 2 hours newer replaces the assembly.
		/// </summary>
		string EnFTP(string ruta, byte[] contenido, DateTime fecha)
		{
			string completa = Path.Combine(raizFTP, ruta);
			File.WriteAllBytes(completa, contenido);
			File.SetLastWriteTime(completa, fecha);
			return completa;
		}

		[Fact]
		public void RevisarEjecutables_DescargaCadaFicheroEnLaCarpetaDelPrograma()
		{
			entorno.Instalar();
			// Bytes 0 and 255 and a 70000-byte file check that binary content arrives unchanged.
			EnFTP("Ejecutables/WelleTo.exe", new byte[] { 1, 2, 3, 0, 255 }, DateTime.Now);
			EnFTP("Ejecutables/Informes.dll", new byte[70000], DateTime.Now);

			FTP.revisarEjecutablesFTP();

			// The downloads land in InfoMN.RutaPrograma, which Instalar set.
			Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, File.ReadAllBytes(Path.Combine(InfoMN.RutaPrograma, "WelleTo.exe")));
			Assert.Equal(new byte[70000], File.ReadAllBytes(Path.Combine(InfoMN.RutaPrograma, "Informes.dll")));
		}

		[Fact]
		public void ActualizarHerramienta_TomaLaVersionMasNuevaYDejaLaAntigua()
		{
			string nombre = "Herramienta/" + Path.GetFileName(ejecutable);
			// The older server copy must leave the assembly unchanged and create no ".old" backup.
			EnFTP(nombre, new byte[] { 9 }, fechaOriginal.AddHours(-2));
			FTP.actualizarHerramienta();
			Assert.Equal(contenidoOriginal, File.ReadAllBytes(ejecutable));
			Assert.False(File.Exists(ejecutable + ".old"));

			// The newer copy has the original bytes, so the test assembly stays usable after the
			// replacement.
			EnFTP(nombre, contenidoOriginal, fechaOriginal.AddHours(2));
			FTP.actualizarHerramienta();
			Assert.True(File.Exists(ejecutable + ".old"));
			Assert.Equal(contenidoOriginal, File.ReadAllBytes(ejecutable));
			// The new write time shows the file was actually rewritten, not left in place.
			Assert.True(File.GetLastWriteTime(ejecutable) > fechaOriginal.AddHours(1));
		}

		[Fact]
		public void ActualizarHerramienta_SinServidorSigueElArranque()
		{
			// Nothing listens on a fresh free port, so the update fails quietly and startup
			// continues.
			Entorno.Ajuste("FTPServidor", "ftp://127.0.0.1:" + ServidorSql.PuertoLibre());
			FTP.actualizarHerramienta();
			Assert.Equal(contenidoOriginal, File.ReadAllBytes(ejecutable));
		}

		public void Dispose()
		{
			// The FTP root lies inside entorno.Carpeta, so the server is stopped before
			// entorno.Dispose deletes that folder.
			servidor.Kill();
			servidor.WaitForExit();
			File.Delete(ejecutable + ".old");
			File.SetLastWriteTime(ejecutable, fechaOriginal);
			entorno.Dispose();
		}
	}
}
