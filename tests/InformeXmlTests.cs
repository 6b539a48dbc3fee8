/*
 * Serializes a BindingList of RequisitoDetalles to a string with XmlSerializer and reads it back.
 * It then checks which fields survive that round trip.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Herramienta_Soporte.Requisitos;
using Xunit;

namespace Herramienta_Soporte.Tests
{
	public class InformeXmlTests
	{
		/// <summary>
		/// "Guardar XML" and "Cargar XML" serialize the results as frmPrincipal does.
		/// </summary>
		[Fact]
		public void GuardarYCargarXml_DevuelveLasFilas()
		{
			var resultados = new BindingList<RequisitoDetalles>() {
				new RequisitoDetalles("Memoria", Resultado.CORRECTO, null) { Categoría = "1.- Hardware", Detalle = "Total" },
				new RequisitoDetalles("IIS", Resultado.ADVERTENCIA, "IIS no está instalado.") { InfoLog = "log", Corregir = delegate (ref string log) { } }
			};
			var serializer = new XmlSerializer(resultados.GetType());
			var sw = new StringWriter();
			serializer.Serialize(sw, resultados);

			var leidos = (BindingList<RequisitoDetalles>)serializer.Deserialize(new StringReader(sw.ToString()));
			Assert.Equal(2, leidos.Count);
			// The row built with CORRECTO reads back equal to OK.
			Assert.Equal(Resultado.OK, leidos[0].Resultado);
			Assert.Equal("1.- Hardware", leidos[0].Categoría);
			Assert.Equal("Total", leidos[0].Detalle);
			Assert.Equal(Resultado.ADVERTENCIA, leidos[1].Resultado);
			Assert.Equal("IIS no está instalado.", leidos[1].Mensaje);
			Assert.Equal("log", leidos[1].InfoLog);
			// Delegates are not serialized, so a row loaded from XML has no correction to offer.
			Assert.Null(leidos[1].Corregir);
		}
	}
}
