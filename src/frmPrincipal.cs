/*
 * Main window of a requirements-checking tool. Each tab is a category of check classes; running
 * the checks creates each class by reflection, calls Comprobar on it, and appends the returned
 * rows to one shared result list bound to the selected tab's grid. Results can be saved to or
 * loaded from an XML file, or stored in the database as compressed XML, where the returned report
 * number becomes idInformeActual. Screenshots and attached files are tied to that number, so they
 * are refused until a report has been saved to or loaded from the database. LimpiarResultados
 * resets the title, report number, results and attachments before every run or load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Herramienta_Soporte.Auxiliar;
using Herramienta_Soporte.Forms;
using Herramienta_Soporte.Modelo;
using Herramienta_Soporte.Modelo.DAOs;
using Herramienta_Soporte.Modelo.Entidades;
using Herramienta_Soporte.Properties;
using Herramienta_Soporte.Requisitos;

namespace Herramienta_Soporte
{
	public class frmPrincipal : Form
	{
		const string NS_BASE = "Herramienta_Soporte";
		const string TITULO = "Requisitos WelleTo";

		TabControl tabRequisitos;
		TabPage tabPage1;
		TabPage tabPage2;
		Button btnSalir;
		Button btnEjecutar;
		Button btnCargarLog;
		Button btnCargarDeBD;
		Panel pnlAdministrador;
		FlowLayoutPanel pnlBotones;
		Button btnAdministrar;
		Button btnGuardarEnBD;
		Button btnGuardarLog;
		Panel pnlCapturas;
		DataGridView gridCapturas;
		Button btnCapturarPantalla;
		Button btnBorrarCaptura;
		DataGridViewTextBoxColumn Fecha;
		DataGridViewTextBoxColumn Nombre;
		Button btnAdjuntar;
		Button btnFTP;

		/// <summary>
		/// Maps each tab caption to the check classes it runs, named relative to NS_BASE. Array
		/// order is the run order and gives the "N.-" numbering. A class such as
		/// Requisitos.Generales.Instalación may appear under several categories. Keys must match
		/// tab text once spaces become underscores, because getClasesCategoriaSeleccionada looks
		/// them up that way.
		/// </summary>
		Dictionary<string, string[]> Categorias = new Dictionary<string, string[]> {
			{
				"Generales",
				new string[] {
					"Requisitos.Generales.Hardware",
					"Requisitos.Generales.Software",
					"Requisitos.Generales.Instalación",
					"Requisitos.Generales.ConexionBD",
					"Requisitos.Generales.RecogerLogs",
					"Requisitos.Generales.EstructuraBD",
					"Requisitos.Incidencias.Configuracion",
					"Requisitos.Incidencias.Datos",
					"Requisitos.WelleToWeb.General"
			 }
			},
			{
				"Documentación",
				new string[] {
					"Requisitos.Generales.Instalación",
					"Requisitos.Documentacion.Ficheros"
		}
			},
			{
				"Limpieza_Adjuntos_Mail",
				new string[] {
					"Requisitos.Generales.Instalación",
					"Requisitos.Documentacion.LimpiezaAdjuntosMail"
		}
			}
		};

		/// <summary>
		/// One result list shared by every tab. Only the grid of the selected tab is bound to it,
		/// in AñadirResultado.
		/// </summary>
		BindingList<RequisitoDetalles> Resultados = new BindingList<RequisitoDetalles>();
		BindingList<capturas> Capturas = new BindingList<capturas>();
		/// <summary>
		/// Holds -1 while no database report is current. It is set from the id returned by the DAO
		/// on save, or from the loaded report's id on load.
		/// </summary>
		int idInformeActual = -1;

		IContainer components = null;

		public frmPrincipal()
		{
			InitializeComponent();

			this.Icon = Resources.logomn1;
		}

		/// <summary>
		/// Runs on form load. The FTP button shows only on 32-bit runs. The designer tab pages are
		/// replaced by the category tabs. The capture grid keeps automatic columns off, so only the
		/// designer's Fecha and Nombre columns appear.
		/// </summary>
		void Inicializar()
		{
			btnFTP.Visible = Program.es32Bits;

			FTP.actualizarHerramienta();

			CrearPestañas();

			gridCapturas.AutoGenerateColumns = false;
			gridCapturas.DataSource = Capturas;
		}

		/// <summary>
		/// Clears the designer's placeholder pages and builds one page per Categorias entry. Each
		/// page holds a single grid, which getGridCategoriaSeleccionada relies on.
		/// </summary>
		void CrearPestañas()
		{
			tabRequisitos.TabPages.Clear();

			foreach (var categoria in Categorias)
			{
				string categoriaName = getCategoriaName(categoria.Key);

				TabPage pestaña = new TabPage(categoria.Key);
				pestaña.Name = "tab" + categoriaName;
				tabRequisitos.TabPages.Add(pestaña);

				DataGridView grid = CrearGrid(categoriaName);
				pestaña.Controls.Add(grid);
			}
		}

		/// <summary>
		/// Maps a result level to its status icon. Any value outside the four cases gets the
		/// transparent image.
		/// </summary>
		public static System.Drawing.Image GetImagen(Resultado resultado)
		{
			switch (resultado)
			{
				case Resultado.OK:
					return Resources.OK;
				case Resultado.AVISO:
					return Resources.AVISO;
				case Resultado.ADVERTENCIA:
					return Resources.ADVERTENCIA;
				case Resultado.ERROR:
					return Resources.ERROR;
			}	

			return Resources.transparente;
		}

		/// <summary>
		/// Column 0 is bound to the Resultado enum. The CellFormatting handler swaps the enum for
		/// its icon, skipping the header row (index -1). Double-clicking any row opens VerDetalle
		/// for the selected row.
		/// </summary>
		DataGridView CrearGrid(string categoriaName)
		{
			var grid = new DataGridView() {
				Name = "grid" + categoriaName,
				Dock = DockStyle.Fill,
				ReadOnly = true,
				AllowUserToAddRows = false,
				AllowUserToResizeRows = false,
				AutoGenerateColumns = false,
				ScrollBars = ScrollBars.Both,
				RowHeadersVisible = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect
			};
			grid.CellFormatting += (sender, e) => {
				if (e.RowIndex != -1 && e.ColumnIndex == 0 && e.Value is Resultado)
				{
					e.Value = GetImagen((Resultado)e.Value);
				}
			};
			grid.CellDoubleClick += (sender, e) => {
				VerDetalle();
			};

			grid.Columns.Add(new DataGridViewImageColumn() {
				DataPropertyName = "Resultado",
				Width = 30
			});
			grid.Columns.Add(new DataGridViewTextBoxColumn() {
				DataPropertyName = "Categoría",
				HeaderText = "Categoría",
				Width = 105
			});
			grid.Columns.Add(new DataGridViewTextBoxColumn() {
				DataPropertyName = "Descripción",
				HeaderText = "Descripción",
				Width = 150
			});
			grid.Columns.Add(new DataGridViewTextBoxColumn() {
				DataPropertyName = "Mensaje",
				HeaderText = "Mensaje",
				Width = 300
			});
			grid.Columns.Add(new DataGridViewTextBoxColumn() {
				DataPropertyName = "Detalle",
				HeaderText = "Detalle",
				Width = 300
			});

			return grid;
		}

		/// <summary>
		/// Replaces spaces with underscores, so a caption "Limpieza Adjuntos Mail" would map to the
		/// key "Limpieza_Adjuntos_Mail". Existing keys have no spaces and pass through unchanged.
		/// </summary>
		string getCategoriaName(string texto)
		{
			return texto.Replace(' ', '_');
		}

		string[] getClasesCategoriaSeleccionada()
		{
			TabPage tab = tabRequisitos.SelectedTab;
			if (tab == null) return null;
			string categoria = getCategoriaName(tab.Text);
			// Returns null when no tab is selected or its caption has no entry. The checker then
			// receives a null argument and runs nothing.
			if (string.IsNullOrEmpty(categoria) || !Categorias.ContainsKey(categoria)) return null;

			return Categorias[categoria];
		}

		DataGridView getGridCategoriaSeleccionada()
		{
			TabPage tab = tabRequisitos.SelectedTab;
			if (tab == null) return null;

			// Takes the first control of the page, which CrearPestañas always adds as the grid.
			return tab.Controls[0] as DataGridView;
		}

		/// <summary>
		/// Worker for ProgressForm. Percent is computed before incrementing: with 9 classes the
		/// label shows 0.00%, 11.11% … 88.89%, never 100%.
		/// </summary>
		void AsyncComprobarRequisitos(ProgressForm sender, DoWorkEventArgs e)
		{
			string[] clases = (string[])e.Argument;
			Assembly ass = Assembly.GetExecutingAssembly();
			if (clases == null) return;

			int i = 0;
			int numeroClase = 1;
			foreach (var clase in clases)
			{
				decimal porcentaje = (decimal)i++ / clases.Length * 100;
				sender.SetProgress(0, string.Format("Comprobando requisitos... ({0}%)", porcentaje.ToString("F")));

				IRequisito requisito = null;
				try
				{
					// Builds the full type name, e.g.
					// "Herramienta_Soporte.Requisitos.Generales.Hardware". Assembly.CreateInstance
					// returns null for an unknown type, so the cast succeeds and the Comprobar
					// call throws. That lands in the catch below with the raw class string as the
					// name.
					requisito = (IRequisito)ass.CreateInstance(NS_BASE + "." + clase);
					var resultado = requisito.Comprobar();

					// Invoke marshals onto the UI thread and waits for it to finish. The lambda
					// therefore reads numeroClase before the increment below changes it.
					this.Invoke(new MethodInvoker(() => {
						AñadirResultado(numeroClase, requisito.Descripción, resultado);
						}));
				}
				catch (Exception ex)
				{
					// A failing check becomes a single ERROR row carrying the exception message,
					// and the loop moves on to the next class.
					string nombre = requisito != null ? requisito.Descripción : clase;

					this.Invoke(new MethodInvoker(() => {
						AñadirResultado(numeroClase, nombre,
							new List<RequisitoDetalles>() {
								new RequisitoDetalles(null, Resultado.ERROR, ex.Message)
								});
						}));
				}

				numeroClase++;

				Application.DoEvents();
			}
		}

		/// <summary>
		/// Clears only the selected tab's grid binding. Other tabs keep pointing at the same list,
		/// which is cleared anyway.
		/// </summary>
		void LimpiarResultados()
		{
			this.Text = TITULO;
			idInformeActual = -1;
			Resultados.Clear();
			Capturas.Clear();
			InfoMN.Reiniciar();

			DataGridView grid = getGridCategoriaSeleccionada();
			if (grid == null) return;

			grid.DataSource = null;
		}

		/// <summary>
		/// Labels each row's Categoría as "number.- description", e.g. "3.- Conexión" for the third
		/// class. Null rows are skipped.
		/// </summary>
		void AñadirResultado(int numeroCategoria, string categoria, List<RequisitoDetalles> resultado)
		{
			foreach (var requisito in resultado)
			{
				if (requisito != null) requisito.Categoría = string.Format("{0}.- {1}", numeroCategoria, categoria);
			}

			AñadirResultado(resultado);
		}

		/// <summary>
		/// Null rows are dropped. Rebinding the selected grid makes it show the shared list even
		/// when it was unbound by LimpiarResultados.
		/// </summary>
		void AñadirResultado(List<RequisitoDetalles> resultado)
		{
			foreach (var requisito in resultado)
			{
				if (requisito != null) Resultados.Add(requisito);
			}

			DataGridView grid = getGridCategoriaSeleccionada();
			if (grid == null) return;

			grid.DataSource = Resultados;
		}

		/// <summary>
		/// When DescomprimirGZ reports it handled the row, no detail window opens.
		/// </summary>
		void VerDetalle()
		{
			DataGridView grid = getGridCategoriaSeleccionada();
			if (grid == null || grid.SelectedRows.Count == 0) return;

			RequisitoDetalles requisito = grid.SelectedRows[0].DataBoundItem as RequisitoDetalles;

			if (DescomprimirGZ(requisito)) return;

			var frm = new frmVerRequisito(requisito);
			frm.Show(this);
		}

		/// <summary>
		/// Handles only ERROR rows whose Detalle ends in ".gz" and whose InfoLog holds base64 data.
		/// It returns true for those even when the folder dialog is cancelled.
		/// </summary>
		bool DescomprimirGZ(RequisitoDetalles requisito)
		{
			if (requisito.Resultado != Resultado.ERROR ||
				string.IsNullOrEmpty(requisito.Detalle) ||
				string.IsNullOrEmpty(requisito.InfoLog) ||
				!requisito.Detalle.EndsWith(".gz"))
			{
				return false;
			}

			var fb = new FolderBrowserDialog();
			fb.ShowNewFolderButton = true;
			fb.Description = "Seleccionar carpeta raíz para guardar los logs. Dentro de ella se creará automáticamente una carpeta con la fecha y hora actuales que contendrá los ficheros de log.";
			if (fb.ShowDialog() == DialogResult.OK)
			{
				var path = fb.SelectedPath;
				// The folder name is Detalle plus the current time in "dd-MM HH.mm.ss" form. This
				// keeps repeated extractions apart.
				var nombreCarpeta = requisito.Detalle + " " + DateTime.Now.ToString("dd-MM HH.mm.ss");
				var pathFinal = Path.Combine(path, nombreCarpeta);

				if (!Directory.Exists(pathFinal)) Directory.CreateDirectory(pathFinal);

				var val = Convert.FromBase64String(requisito.InfoLog);
				var stream = new MemoryStream(val);
				Compresion.DecompressToDirectory(stream, pathFinal, null);

				MessageBox.Show(string.Format("Carpeta '{0}' creada correctamente en '{1}'", nombreCarpeta, path), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			return true;
		}

		/// <summary>
		/// Keeps the current title when nombre is empty. It appends " - Número 12" only for a saved
		/// or loaded database report with id 12 above zero.
		/// </summary>
		void PonerTituloInforme(string nombre)
		{
			if (!string.IsNullOrEmpty(nombre)) this.Text = nombre;
			if (idInformeActual > 0) this.Text += " - Número " + idInformeActual;
		}

		/// <summary>
		/// Minimizes this window first, pumps messages, then waits a second so the form is gone
		/// from the screenshot. The bitmap covers the bounds of the screen showing this form, is
		/// encoded as PNG, and the window is then restored.
		/// </summary>
		byte[] ObtenerCaptura()
		{
			Program.SetDpiAwareness();

			WindowState = FormWindowState.Minimized;
			Application.DoEvents();
			System.Threading.Thread.Sleep(1000);
			var screenSize = Screen.FromControl(this).Bounds;
			// 24 bits per pixel: a format every graphics library can draw into.
			var captura = new Bitmap(screenSize.Width, screenSize.Height, PixelFormat.Format24bppRgb);
			var g = Graphics.FromImage(captura);
			g.CopyFromScreen(Point.Empty, Point.Empty, screenSize.Size);

			var stream = new MemoryStream();
			captura.Save(stream, ImageFormat.Png);
			g.Dispose();
			captura.Dispose();

			WindowState = FormWindowState.Normal;
			return stream.ToArray();
		}

		/// <summary>
		/// Writes the attachment to the temp folder and opens it with the file's associated
		/// program. Screenshots get "name dd.MM.yyyy-HH.ss.png"; files keep their own name.
		/// Path.GetFileName strips any folder part. An existing file of that name is overwritten.
		/// </summary>
		void AbrirCaptura(capturas captura)
		{
			var path = Path.GetTempPath();
			var val = captura.captura;

			string archivo;
			if (captura.tipo == TipoCaptura.CapturaPantalla)
				archivo = Path.Combine(path, string.Format("{0} {1}.png", Path.GetFileName(captura.nombre), captura.fecha.ToString("dd.MM.yyyy-HH.ss")));
			else
				archivo = Path.Combine(path, Path.GetFileName(captura.nombre));

			// GZip entries were compressed by Adjuntar and must be expanded before writing.
			if (captura.compresion == TipoCompresion.GZip) val = Compresion.Descomprimir(val).ToArray();

			using (BinaryWriter writer = new BinaryWriter(File.Create(archivo)))
			{
				writer.Write(val);
			}

			Process.Start(archivo);
		}

		void BorrarCaptura()
		{
			if (gridCapturas.SelectedRows.Count == 0 ||
				MessageBox.Show("¿Quieres borrar el elemento seleccionado?", "Atención", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				return;
			}

			// The row is deleted from the database first, then removed from the bound list, which
			// updates the grid.
			capturas captura = (capturas)gridCapturas.SelectedRows[0].DataBoundItem;
			CapturasDAO.eliminarCapturas(captura.id);
			Capturas.Remove(captura);
		}

		/// <summary>
		/// Stores the attachment through the DAO and keeps the returned id on the entity so
		/// BorrarCaptura can delete it later. The list is updated only when one is passed, since
		/// Adjuntar may be called without one.
		/// </summary>
		static void CrearAdjunto(int idInforme, TipoCaptura tipo, TipoCompresion compresion, string nombre, byte[] contenido, BindingList<Modelo.Entidades.capturas> capturas)
		{
			var adjunto = new capturas();
			adjunto.idinforme = idInforme;
			adjunto.fecha = DateTime.Now;
			adjunto.nombre = nombre;
			adjunto.captura = contenido;
			adjunto.tipo = tipo;
			adjunto.compresion = compresion;

			adjunto.id = CapturasDAO.crearCapturas(adjunto);
			if (capturas != null) capturas.Add(adjunto);
		}

		void CapturarPantalla()
		{
			if (idInformeActual < 0)
			{
				MessageBox.Show("No se puede capturar pantalla sin haber guardado o cargado un informe.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			var captura = ObtenerCaptura();
			// The name counts all attachments, files included: with two already listed this one is
			// "Captura 3". Screenshots are stored uncompressed.
			CrearAdjunto(idInformeActual, TipoCaptura.CapturaPantalla, TipoCompresion.Ninguna, "Captura " + (Capturas.Count + 1), captura, Capturas);
			MessageBox.Show("Captura guardada correctamente.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Compresses the file and keeps whichever copy is smaller. A 1000-byte file compressing to
		/// 400 bytes is stored as GZip. If compression does not shrink it, the raw bytes are stored
		/// marked Ninguna.
		/// </summary>
		public static void Adjuntar(int idInforme, string ruta, BindingList<capturas> capturas = null)
		{
			var bytes = File.ReadAllBytes(ruta);
			var comprimido = Compresion.Comprimir(bytes);

			TipoCompresion compresion;
			byte[] final;
			if (bytes.Length > comprimido.Length)
			{
				final = comprimido;
				compresion = TipoCompresion.GZip;
			}
			else
			{
				final = bytes;
				compresion = TipoCompresion.Ninguna;
			}

			CrearAdjunto(idInforme, TipoCaptura.Fichero, compresion, Path.GetFileName(ruta), final, capturas);
		}

		/// <summary>
		/// Collects every result that has a Corregir action and tells the user to double-click
		/// those rows.
		/// </summary>
		void GestionarCorreccionesAutomaticas()
		{
			if (Resultados == null) return;

			var errores = new List<string>();
			foreach (var resultado in Resultados)
			{
				if (resultado.Corregir != null)
					errores.Add(string.Format("- {1}: {2}", resultado.Categoría, resultado.Descripción, resultado.Mensaje));
			}

			if (errores.Count > 0)
			{
				MessageBox.Show("Corrección automática con DOBLE CLICK en cada error:" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, errores.ToArray()), "IMPORTANTE", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void frmPrincipal_Load(object sender, EventArgs e)
		{
			Inicializar();
		}

		/// <summary>
		/// The class list is taken while the selected tab is known. Results are cleared before the
		/// modal progress dialog runs the checks.
		/// </summary>
		private void btnEjecutar_Click(object sender, EventArgs e)
		{
			var pf = new ProgressForm("Realizando comprobaciones");
			pf.DoWork += AsyncComprobarRequisitos;
			pf.Argument = getClasesCategoriaSeleccionada();

			LimpiarResultados();
			pf.ShowDialog(this);

			MessageBox.Show("Comprobaciones finalizadas", "Finalizado", MessageBoxButtons.OK, MessageBoxIcon.Information);
			GestionarCorreccionesAutomaticas();
		}

		private void btnGuardarLog_Click(object sender, EventArgs e)
		{
			if (Resultados == null || Resultados.Count == 0) return;

			var sfd = new SaveFileDialog();
			sfd.FileName = frmNombreInforme.NombreDefecto;
			sfd.Filter = "Ficheros XML|*.xml";
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				using (var sw = new StreamWriter(sfd.FileName))
				{
					// Serializes the whole shared list as BindingList<RequisitoDetalles>.
					// btnCargarLog_Click and the database load read back the same type.
					var serializer = new XmlSerializer(Resultados.GetType());
					serializer.Serialize(sw, Resultados);
				}
				MessageBox.Show("Fichero guardado con éxito", "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void btnCargarLog_Click(object sender, EventArgs e)
		{
			var ofd = new OpenFileDialog();
			ofd.Filter = "Ficheros XML|*.xml";
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Loading from XML leaves idInformeActual at -1. Screenshots and attachments
					// stay unavailable until the report is saved to the database.
					LimpiarResultados();
					PonerTituloInforme(Path.GetFileNameWithoutExtension(ofd.FileName));

					BindingList<RequisitoDetalles> binding;
					using (var sr = new StreamReader(ofd.FileName))
					{
						var serializer = new XmlSerializer(Resultados.GetType());
						binding = (BindingList<RequisitoDetalles>)serializer.Deserialize(sr);
					}
					var lista = new List<RequisitoDetalles>(binding);

					AñadirResultado(lista);

					MessageBox.Show(string.Format("Fichero '{0}' cargado correctamente.", ofd.FileName), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch (Exception ex)
				{
					MessageBox.Show("No se ha podido cargar el fichero: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void btnGuardarEnBD_Click(object sender, EventArgs e)
		{
			if (Resultados == null || Resultados.Count == 0) return;

			// A positive id means the current results already have a database report, so a second
			// copy is not created.
			if (idInformeActual > 0)
			{
				MessageBox.Show("El informe ya está guardado con el número " + idInformeActual, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			var frmNombreInforme = new frmNombreInforme();
			if (frmNombreInforme.ShowDialog() != DialogResult.OK) return;

			var nombre = frmNombreInforme.Nombre;
			using (var ms = new MemoryStream())
			{
				// The report is stored as XML serialized in memory and then compressed.
				// btnCargarDeBD_Click reverses both steps.
				var serializer = new XmlSerializer(Resultados.GetType());
				serializer.Serialize(ms, Resultados);
				var comprimido = Compresion.Comprimir(ms.ToArray());

				informes informe = new informes();
				informe.nombre = nombre;
				informe.fecha = DateTime.Now;
				informe.informe = comprimido;
				// The new id becomes the current report, which enables screenshots and attachments
				// for it.
				idInformeActual = InformesDAO.crearInformes(informe);
				PonerTituloInforme(informe.nombre);

				MessageBox.Show(string.Format("Informe número '{0}' creado correctamente.", idInformeActual), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void btnCargarDeBD_Click(object sender, EventArgs e)
		{
			var frmSeleccionarNumero = new frmSeleccionarNumero();
			if (frmSeleccionarNumero.ShowDialog() != DialogResult.OK) return;

			informes informe = frmSeleccionarNumero.informe;
			LimpiarResultados();
			idInformeActual = informe.id;
			PonerTituloInforme(informe.nombre);

			BindingList<RequisitoDetalles> binding;
			using (var ms = Compresion.Descomprimir(informe.informe))
			{
				var serializer = new XmlSerializer(Resultados.GetType());
				// Rewinds the decompressed stream so deserialization starts from the first byte.
				ms.Position = 0;
				binding = (BindingList<RequisitoDetalles>)serializer.Deserialize(ms);
			}
			var lista = new List<RequisitoDetalles>(binding);

			AñadirResultado(lista);

			// Attachments stored under this report id are listed after the results.
			var capturas = CapturasDAO.obtenerCapturas(idInformeActual);
			foreach (var captura in capturas) Capturas.Add(captura);

			MessageBox.Show(string.Format("Informe número '{0}' cargado correctamente.", informe.id), "Éxito", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void btnAdministrar_Click(object sender, EventArgs e)
		{
			// After the password dialog succeeds, the Administrador button is hidden. The panel
			// with the XML and load-report buttons and the delete-attachment button become
			// visible.
			var frmPasswordAdministrador = new frmClaveAdministrador();
			if (frmPasswordAdministrador.ShowDialog() == DialogResult.OK)
			{
				btnAdministrar.Visible = false;
				pnlAdministrador.Visible = true;

				btnBorrarCaptura.Visible = true;
			}
		}

		private void btnCapturarPantalla_Click(object sender, EventArgs e)
		{
			CapturarPantalla();
		}

		private void gridCapturas_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// Ignores header clicks (row -1) and acts only with exactly one selected row.
			if (e.RowIndex != -1 && gridCapturas.SelectedRows.Count == 1) AbrirCaptura((capturas)gridCapturas.SelectedRows[0].DataBoundItem);
		}

		private void btnBorrarCaptura_Click(object sender, EventArgs e)
		{
			BorrarCaptura();
		}

		private void btnAdjuntar_Click(object sender, EventArgs e)
		{
			// Attachments need a database report id to be stored under.
			if (idInformeActual < 0)
			{
				MessageBox.Show("No se puede adjuntar nada sin haber guardado o cargado un informe.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			OpenFileDialog ofd = new OpenFileDialog();
			if (ofd.ShowDialog() == DialogResult.OK)
			{
				Adjuntar(idInformeActual, ofd.FileName, Capturas);
			}
		}

		private void btnFTP_Click(object sender, EventArgs e)
		{
			// Executable download is allowed only after results exist, whether from a run or a
			// load.
			if (Resultados.Count == 0)
			{
				MessageBox.Show("No se permite descargar los ejecutables sin haber primero realizado las comprobaciones", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			if (MessageBox.Show("Se van a descargar los últimos ejecutables del FTP. ¿Desea continuar?", "Aviso", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				FTP.revisarEjecutablesFTP();
		}

		private void btnSalir_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. tabPage1 and tabPage2 are placeholders removed by CrearPestañas when
		/// the form loads. pnlAdministrador and btnBorrarCaptura start hidden until
		/// btnAdministrar_Click succeeds.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabRequisitos = new TabControl();
			this.tabPage1 = new TabPage();
			this.tabPage2 = new TabPage();
			this.btnSalir = new Button();
			this.btnEjecutar = new Button();
			this.btnCargarLog = new Button();
			this.btnCargarDeBD = new Button();
			this.pnlAdministrador = new Panel();
			this.btnGuardarLog = new Button();
			this.btnFTP = new Button();
			this.pnlBotones = new FlowLayoutPanel();
			this.btnGuardarEnBD = new Button();
			this.btnAdministrar = new Button();
			this.pnlCapturas = new Panel();
			this.btnAdjuntar = new Button();
			this.btnBorrarCaptura = new Button();
			this.btnCapturarPantalla = new Button();
			this.gridCapturas = new DataGridView();
			this.Fecha = new DataGridViewTextBoxColumn();
			this.Nombre = new DataGridViewTextBoxColumn();
			this.tabRequisitos.SuspendLayout();
			this.pnlAdministrador.SuspendLayout();
			this.pnlBotones.SuspendLayout();
			this.pnlCapturas.SuspendLayout();
			((ISupportInitialize)(this.gridCapturas)).BeginInit();
			this.SuspendLayout();
			// 
			// tabRequisitos
			// 
			this.tabRequisitos.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tabRequisitos.Controls.Add(this.tabPage1);
			this.tabRequisitos.Controls.Add(this.tabPage2);
			this.tabRequisitos.Location = new Point(13, 13);
			this.tabRequisitos.Name = "tabRequisitos";
			this.tabRequisitos.SelectedIndex = 0;
			this.tabRequisitos.Size = new Size(809, 354);
			this.tabRequisitos.TabIndex = 1;
			// 
			// tabPage1
			// 
			this.tabPage1.Location = new Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new Padding(3);
			this.tabPage1.Size = new Size(801, 328);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Location = new Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new Padding(3);
			this.tabPage2.Size = new Size(801, 328);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// btnSalir
			// 
			this.btnSalir.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnSalir.Location = new Point(718, 512);
			this.btnSalir.Name = "btnSalir";
			this.btnSalir.Size = new Size(100, 40);
			this.btnSalir.TabIndex = 11;
			this.btnSalir.Text = "Salir";
			this.btnSalir.UseVisualStyleBackColor = true;
			this.btnSalir.Click += new EventHandler(this.btnSalir_Click);
			// 
			// btnEjecutar
			// 
			this.btnEjecutar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnEjecutar.Location = new Point(0, 0);
			this.btnEjecutar.Margin = new Padding(0, 0, 3, 0);
			this.btnEjecutar.Name = "btnEjecutar";
			this.btnEjecutar.Size = new Size(98, 40);
			this.btnEjecutar.TabIndex = 0;
			this.btnEjecutar.Text = "Iniciar Comprobaciones";
			this.btnEjecutar.UseVisualStyleBackColor = true;
			this.btnEjecutar.Click += new EventHandler(this.btnEjecutar_Click);
			// 
			// btnCargarLog
			// 
			this.btnCargarLog.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnCargarLog.Location = new Point(190, 0);
			this.btnCargarLog.Name = "btnCargarLog";
			this.btnCargarLog.Size = new Size(92, 40);
			this.btnCargarLog.TabIndex = 7;
			this.btnCargarLog.Text = "Cargar XML";
			this.btnCargarLog.UseVisualStyleBackColor = true;
			this.btnCargarLog.Click += new EventHandler(this.btnCargarLog_Click);
			// 
			// btnCargarDeBD
			// 
			this.btnCargarDeBD.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnCargarDeBD.Location = new Point(0, 0);
			this.btnCargarDeBD.Name = "btnCargarDeBD";
			this.btnCargarDeBD.Size = new Size(92, 40);
			this.btnCargarDeBD.TabIndex = 5;
			this.btnCargarDeBD.Text = "Cargar Informe";
			this.btnCargarDeBD.UseVisualStyleBackColor = true;
			this.btnCargarDeBD.Click += new EventHandler(this.btnCargarDeBD_Click);
			// 
			// pnlAdministrador
			// 
			this.pnlAdministrador.Controls.Add(this.btnCargarLog);
			this.pnlAdministrador.Controls.Add(this.btnGuardarLog);
			this.pnlAdministrador.Controls.Add(this.btnCargarDeBD);
			this.pnlAdministrador.Location = new Point(386, 0);
			this.pnlAdministrador.Margin = new Padding(0, 0, 3, 0);
			this.pnlAdministrador.Name = "pnlAdministrador";
			this.pnlAdministrador.Size = new Size(289, 40);
			this.pnlAdministrador.TabIndex = 4;
			this.pnlAdministrador.Visible = false;
			// 
			// btnGuardarLog
			// 
			this.btnGuardarLog.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnGuardarLog.Location = new Point(95, 0);
			this.btnGuardarLog.Margin = new Padding(0, 0, 3, 0);
			this.btnGuardarLog.Name = "btnGuardarLog";
			this.btnGuardarLog.Size = new Size(92, 40);
			this.btnGuardarLog.TabIndex = 6;
			this.btnGuardarLog.Text = "Guardar XML";
			this.btnGuardarLog.UseVisualStyleBackColor = true;
			this.btnGuardarLog.Click += new EventHandler(this.btnGuardarLog_Click);
			// 
			// btnFTP
			// 
			this.btnFTP.Location = new Point(196, 0);
			this.btnFTP.Margin = new Padding(0, 0, 3, 0);
			this.btnFTP.Name = "btnFTP";
			this.btnFTP.Size = new Size(92, 40);
			this.btnFTP.TabIndex = 3;
			this.btnFTP.Text = "Actualizar Ejecutables";
			this.btnFTP.UseVisualStyleBackColor = true;
			this.btnFTP.Click += new EventHandler(this.btnFTP_Click);
			// 
			// pnlBotones
			// 
			this.pnlBotones.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlBotones.Controls.Add(this.btnEjecutar);
			this.pnlBotones.Controls.Add(this.btnGuardarEnBD);
			this.pnlBotones.Controls.Add(this.btnFTP);
			this.pnlBotones.Controls.Add(this.btnAdministrar);
			this.pnlBotones.Controls.Add(this.pnlAdministrador);
			this.pnlBotones.Location = new Point(13, 512);
			this.pnlBotones.Name = "pnlBotones";
			this.pnlBotones.Size = new Size(805, 40);
			this.pnlBotones.TabIndex = 10;
			// 
			// btnGuardarEnBD
			// 
			this.btnGuardarEnBD.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnGuardarEnBD.Location = new Point(101, 0);
			this.btnGuardarEnBD.Margin = new Padding(0, 0, 3, 0);
			this.btnGuardarEnBD.Name = "btnGuardarEnBD";
			this.btnGuardarEnBD.Size = new Size(92, 40);
			this.btnGuardarEnBD.TabIndex = 2;
			this.btnGuardarEnBD.Text = "Guardar Informe";
			this.btnGuardarEnBD.UseVisualStyleBackColor = true;
			this.btnGuardarEnBD.Click += new EventHandler(this.btnGuardarEnBD_Click);
			// 
			// btnAdministrar
			// 
			this.btnAdministrar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnAdministrar.Location = new Point(291, 0);
			this.btnAdministrar.Margin = new Padding(0, 0, 3, 0);
			this.btnAdministrar.Name = "btnAdministrar";
			this.btnAdministrar.Size = new Size(92, 40);
			this.btnAdministrar.TabIndex = 4;
			this.btnAdministrar.Text = "Administrador";
			this.btnAdministrar.UseVisualStyleBackColor = true;
			this.btnAdministrar.Click += new EventHandler(this.btnAdministrar_Click);
			// 
			// pnlCapturas
			// 
			this.pnlCapturas.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlCapturas.Controls.Add(this.btnAdjuntar);
			this.pnlCapturas.Controls.Add(this.btnBorrarCaptura);
			this.pnlCapturas.Controls.Add(this.btnCapturarPantalla);
			this.pnlCapturas.Controls.Add(this.gridCapturas);
			this.pnlCapturas.Location = new Point(16, 370);
			this.pnlCapturas.Margin = new Padding(2);
			this.pnlCapturas.Name = "pnlCapturas";
			this.pnlCapturas.Size = new Size(803, 136);
			this.pnlCapturas.TabIndex = 12;
			// 
			// btnAdjuntar
			// 
			this.btnAdjuntar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnAdjuntar.Location = new Point(708, 45);
			this.btnAdjuntar.Margin = new Padding(0, 0, 3, 0);
			this.btnAdjuntar.Name = "btnAdjuntar";
			this.btnAdjuntar.Size = new Size(92, 40);
			this.btnAdjuntar.TabIndex = 9;
			this.btnAdjuntar.Text = "Adjuntar Vídeo";
			this.btnAdjuntar.UseVisualStyleBackColor = true;
			this.btnAdjuntar.Click += new EventHandler(this.btnAdjuntar_Click);
			// 
			// btnBorrarCaptura
			// 
			this.btnBorrarCaptura.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnBorrarCaptura.Location = new Point(708, 87);
			this.btnBorrarCaptura.Margin = new Padding(0, 0, 3, 0);
			this.btnBorrarCaptura.Name = "btnBorrarCaptura";
			this.btnBorrarCaptura.Size = new Size(92, 40);
			this.btnBorrarCaptura.TabIndex = 10;
			this.btnBorrarCaptura.Text = "Borrar Seleccionado";
			this.btnBorrarCaptura.UseVisualStyleBackColor = true;
			this.btnBorrarCaptura.Visible = false;
			this.btnBorrarCaptura.Click += new EventHandler(this.btnBorrarCaptura_Click);
			// 
			// btnCapturarPantalla
			// 
			this.btnCapturarPantalla.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnCapturarPantalla.Location = new Point(708, 2);
			this.btnCapturarPantalla.Margin = new Padding(0, 0, 3, 0);
			this.btnCapturarPantalla.Name = "btnCapturarPantalla";
			this.btnCapturarPantalla.Size = new Size(92, 40);
			this.btnCapturarPantalla.TabIndex = 8;
			this.btnCapturarPantalla.Text = "Capturar Pantalla";
			this.btnCapturarPantalla.UseVisualStyleBackColor = true;
			this.btnCapturarPantalla.Click += new EventHandler(this.btnCapturarPantalla_Click);
			// 
			// gridCapturas
			// 
			this.gridCapturas.AllowUserToAddRows = false;
			this.gridCapturas.AllowUserToDeleteRows = false;
			this.gridCapturas.AllowUserToResizeRows = false;
			this.gridCapturas.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.gridCapturas.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridCapturas.Columns.AddRange(new DataGridViewColumn[] {
				this.Fecha,
				this.Nombre});
			this.gridCapturas.Location = new Point(3, 2);
			this.gridCapturas.Margin = new Padding(2);
			this.gridCapturas.MultiSelect = false;
			this.gridCapturas.Name = "gridCapturas";
			this.gridCapturas.ReadOnly = true;
			this.gridCapturas.RowHeadersVisible = false;
			this.gridCapturas.RowTemplate.Height = 24;
			this.gridCapturas.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.gridCapturas.Size = new Size(693, 130);
			this.gridCapturas.TabIndex = 0;
			this.gridCapturas.CellDoubleClick += new DataGridViewCellEventHandler(this.gridCapturas_CellDoubleClick);
			// 
			// Fecha
			// 
			this.Fecha.DataPropertyName = "fecha";
			this.Fecha.HeaderText = "Fecha";
			this.Fecha.Name = "Fecha";
			this.Fecha.ReadOnly = true;
			this.Fecha.Width = 200;
			// 
			// Nombre
			// 
			this.Nombre.DataPropertyName = "nombre";
			this.Nombre.HeaderText = "Nombre";
			this.Nombre.Name = "Nombre";
			this.Nombre.ReadOnly = true;
			this.Nombre.Width = 500;
			// 
			// frmPrincipal
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(834, 561);
			this.Controls.Add(this.pnlCapturas);
			this.Controls.Add(this.btnSalir);
			this.Controls.Add(this.tabRequisitos);
			this.Controls.Add(this.pnlBotones);
			this.Name = "frmPrincipal";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = TITULO;
			this.Load += new EventHandler(this.frmPrincipal_Load);
			this.tabRequisitos.ResumeLayout(false);
			this.pnlAdministrador.ResumeLayout(false);
			this.pnlBotones.ResumeLayout(false);
			this.pnlCapturas.ResumeLayout(false);
			((ISupportInitialize)(this.gridCapturas)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
