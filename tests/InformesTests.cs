/*
 * Stores an XML report through InformesDAO after compressing it, and reads it back by the id that
 * crearInformes returns. It then attaches a repetitive text log and a random binary file with
 * frmPrincipal.Adjuntar, checks how CapturasDAO keeps each one, and deletes one of them.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Herramienta_Soporte.Auxiliar;
using Herramienta_Soporte.Modelo.DAOs;
using Herramienta_Soporte.Modelo.Entidades;
using Herramienta_Soporte.Requisitos;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class InformesTests
	{
		/// <summary>
		/// "Guardar Informe", "Cargar Informe" and the attachments, as frmPrincipal does them.
		/// </summary>
		[Fact]
		public void Informe_SeGuardaSeCargaPorNumeroYGuardaAdjuntos()
		{
			using (var servidor = new ServidorSql())
			{
				var resultados = new BindingList<RequisitoDetalles>() { new RequisitoDetalles("IIS", Resultado.ADVERTENCIA, "IIS no está instalado.") };
				var ms = new MemoryStream();
				var serializer = new XmlSerializer(resultados.GetType());
				serializer.Serialize(ms, resultados);
				// The serialized bytes are compressed before they are stored, and the returned id
				// is the key for the reads and attachments below.
				int id = InformesDAO.crearInformes(new informes() { nombre = "Puesto 1", fecha = System.DateTime.Now, informe = Compresion.Comprimir(ms.ToArray()) });

				informes informe = InformesDAO.obtenerInformes(id);
				Assert.Equal("Puesto 1", informe.nombre);
				// Descomprimir's result goes straight to Deserialize, which reads the XML from it.
				var leidos = (BindingList<RequisitoDetalles>)serializer.Deserialize(Compresion.Descomprimir(informe.informe));
				Assert.Equal("IIS no está instalado.", leidos.Single().Mensaje);
				// An id with no report gives null rather than an exception.
				Assert.Null(InformesDAO.obtenerInformes(id + 1));

				// 200 copies of one line compress well, and the test expects this file stored with
				// GZip.
				string texto = string.Concat(Enumerable.Repeat("línea de log repetida\n", 200));
				string fichero = servidor.Entorno.Fichero("registro.log", texto);
				var capturas = new BindingList<capturas>();
				frmPrincipal.Adjuntar(id, fichero, capturas);
				// The fixed seed makes the bytes repeatable. Random bytes do not shrink, and the
				// test expects them stored as they are, with no compression.
				var aleatorio = new byte[20000];
				new System.Random(1).NextBytes(aleatorio);
				string video = Path.Combine(servidor.Entorno.Carpeta, "video.avi");
				File.WriteAllBytes(video, aleatorio);
				frmPrincipal.Adjuntar(id, video, capturas);

				var guardadas = CapturasDAO.obtenerCapturas(id);
				// Attachments come back in the order they were added, with the same ids that
				// Adjuntar put into the capturas list.
				Assert.Equal(new[] { "registro.log", "video.avi" }, guardadas.Select(c => c.nombre));
				Assert.Equal(capturas.Select(c => c.id), guardadas.Select(c => c.id));
				Assert.Equal(TipoCompresion.GZip, guardadas[0].compresion);
				Assert.Equal(File.ReadAllBytes(fichero), Compresion.Descomprimir(guardadas[0].captura).ToArray());
				Assert.Equal(TipoCompresion.Ninguna, guardadas[1].compresion);
				Assert.Equal(aleatorio, guardadas[1].captura);
				Assert.Equal(TipoCaptura.Fichero, guardadas[1].tipo);

				// Deleting by capture id removes only that attachment.
				CapturasDAO.eliminarCapturas(guardadas[0].id);
				Assert.Equal(new[] { "video.avi" }, CapturasDAO.obtenerCapturas(id).Select(c => c.nombre));
			}
		}
	}
}
