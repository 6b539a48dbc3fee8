/*
 * Compares the columns of a SQL Server common database and of each company database against
 * expected column lists stored as embedded XML per program version, and reports tables that have
 * no primary key. Comprobar runs both checks only when InfoMN.BDMNprogramCorrectas is true. For
 * the column check, GetCamposBase merges the base XML with the current version's XML into one
 * sorted list. CalcularDiferencias then walks that list against the live column list, both sorted
 * by name, and labels each difference with the first version that introduced the column
 * (GetVersionCampo). Deserialized XML lists are cached per version in two dictionaries, one for
 * the common database and one for company databases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Herramienta_Soporte.Auxiliar;
using Herramienta_Soporte.Modelo.Configuracion;
using Herramienta_Soporte.Modelo.Factorias;
using System.Configuration;

namespace Herramienta_Soporte.Requisitos.Generales
{
    public class EstructuraBD : IRequisito
    {
        private const string PREFIJO_BASE = "Base";
        /// <summary>
        /// Returns one row per user column as "table.column" in COLUMNA, sorted by it. The
        /// exclusions keep optional or per-year tables and columns out of the list so that
        /// CalcularDiferencias does not report them as surplus. TIPO and TAMANO are also returned,
        /// but Field reads only COLUMNA.
        /// </summary>
        private const string CONSULTA_CAMPOS = @"SELECT
	T.NAME + '.' + C.NAME AS [COLUMNA], P.NAME AS [TIPO], P.MAX_LENGTH AS [TAMANO]
FROM 
	SYS.OBJECTS AS T
	JOIN SYS.COLUMNS AS C ON T.OBJECT_ID=C.OBJECT_ID
	JOIN SYS.TYPES   AS P ON C.SYSTEM_TYPE_ID=P.SYSTEM_TYPE_ID
WHERE 
	T.TYPE_DESC='USER_TABLE'

	-- Tablas por ejercicio. Se ignoran inicialmente para evitar hacer un código que recorra los ejercicios
	AND T.NAME NOT LIKE '20__cueconta' AND T.NAME NOT LIKE '20__cuentas' AND T.NAME NOT LIKE '20__diario'
	AND T.NAME NOT LIKE '20__Equivalencias'

	-- Tablas de logs, solo están creadas si en algún momento se activaron los logs
	AND T.NAME NOT IN ('audit', 'Terminales', 'AuditCampos', 'AuditLog', 'AuditLogHistorico', 'AuditTablas')

	-- Tablas de módulos de control, solo están creadas si se abrió algún módulo por lo menos una vez
	AND T.NAME NOT IN ('basedatosfiltro', 'columnaconfig', 'consulta', 'consultaLlamada', 
		'consultausuario', 'filtro', 'filtroconfig', 'filtromultiple', 'filtrosalvado', 
		'gestorbasedatos', 'gestorcache', 'gestorcacheindicador', 'gestorcachelinea', 
		'gestorcarpeta', 'gestorindicador', 'gestorcolumna',
		'gestorcuadro', 'gestorcuadrousuario', 'gestordashboard', 'gestordetalle', 'gestorgrupo',
		'gestoropcion', 'gestorresumen', 'gestorsqlcolumna', 'gestorvalores', 'grupofiltro', 'tipogestor',
		'gestorcuadroinformes', 'gestorcuadroinformesfechas', 'gestorcuadroinformesEnvios', 'gestorcuadroinformesConsultas')

	-- Tablas y campos de Prestashop, solo existen si se configuró alguna vez la integración
	AND T.NAME NOT IN ('MensajesIntPresta')
	AND C.NAME NOT IN ('idprestashop', 'isprestashopcombination')

	-- Campos que están en los scripts de creación de BD pero no en el actualizador. NO se necesitan
	AND T.NAME + '.' + C.NAME NOT IN ('proforma.ccaja', 'codpais.codigo', 'codpais.pais')

	-- Campos que no deberían existir (otros motivos)
	AND T.NAME + '.' + C.NAME NOT IN ('backupcloudconfig.sololocal')

	-- Tablas de logs de migraciones, no siempre existen y no son necesarias
	AND T.NAME NOT LIKE 'logMigracion%'

	AND P.NAME <> 'sysname'

ORDER BY COLUMNA";
        /// <summary>
        /// Consulta para listar las tablas que no tienen clave primaria
        /// </summary>
        const string CONSULTA_CLAVES = @"SELECT SCHEMA_NAME(schema_id) AS SchemaName,name AS TableName
FROM sys.tables
WHERE OBJECTPROPERTY(OBJECT_ID,'TableHasPrimaryKey') = 0
ORDER BY SchemaName, TableName";


        /// <summary>
        /// Order matters: GetVersionCampo returns the first entry whose XML contains a column, and
        /// GetTextoEstadisticasCamposFaltan prints counts in this order. A label not produced from
        /// this list, such as "Versión N/D", is never printed in the statistics.
        /// </summary>
        readonly string[] ListaVersionesXML = new string[] { PREFIJO_BASE, "16.11.3.1", "17.3.3.0", "17.5.3.0", "17.9.3.0", "17.11.3.0", "17.11.3.1", "18.1.3.0", "18.3.3.0", "18.6.3.0", "18.9.3.0", "19.1.3.0", "19.1.3.1", "19.6.3.0", "19.9.3.0", "19.10.3.0", "19.10.3.1", "19.10.3.2", "19.10.3.3", "19.12.3.0", "20.1.3.0", "20.2.3.0", "20.2.3.1", "20.2.3.2", "20.3.3.0", "20.4.3.0", "20.5.3.0", "20.6.3.0", "20.7.3.0", "20.9.3.0", "20.10.3.0", "20.11.3.0", "20.12.3.0", "21.2.3.0", "21.2.3.1", "21.3.3.0", "21.4.3.0", "21.4.3.1", "21.5.3.0", "21.7.3.0", "21.9.3.0", "21.10.3.0", "21.12.3.0", "22.1.3.0", "22.3.3.0", "22.4.3.0", "22.6.3.0", "22.7.3.0", "22.9.3.0" };

        /// <summary>
        /// Cache keyed by version string. A version whose resource is missing is not stored, so it
        /// is looked up again on every call.
        /// </summary>
        Dictionary<string, List<Field>> CamposComPorVersion = new Dictionary<string, List<Field>>();
        Dictionary<string, List<Field>> CamposUsuPorVersion = new Dictionary<string, List<Field>>();

        private readonly string separador = "------------------------" + Environment.NewLine;

        public string Descripción { get { return "Estructura BD"; } }

        /// <summary>
        /// Tables allowed to lack a primary key, compared in lower case: this list for the common
        /// database, the next for company databases.
        /// </summary>
        List<string> listaSinClaveComun = new List<string> { "audit", "campos", "configtpv", "configuracion", "infoagenda", "infovers", "resultados" };
        List<string> listaSinClaveEmpresa = new List<string> { "bloqueos", "config", "config_ftp_gasnatural", "diarioccaja", "lexnetsujetostipos" };

        public List<RequisitoDetalles> Comprobar()
        {
            var lista = new List<RequisitoDetalles>();

            // When the program databases are not marked correct, no checks run and the list is
            // empty.
            if (!InfoMN.BDMNprogramCorrectas)
                return lista;

            lista.Add(RequisitoDetalles.ejecutar(ComprobarTablasCampos));
            lista.Add(RequisitoDetalles.ejecutar(ComprobarClavesTablas));
            
            return lista;
        }

        private List<Field> GetCampos(string version, bool comun)
        {
            var campos = comun ? CamposComPorVersion : CamposUsuPorVersion;
            if (campos.ContainsKey(version))
                return campos[version];

            const string embeddedResource = "Herramienta_Soporte.App_Data.XML.BaseDatos.{0}_{1}.xml";
            string suffix = comun ? "advAboCom" : "advAboUsu";
            byte[] byteArray = Recursos.GetEmbeddedResource(string.Format(embeddedResource, version, suffix));
            if (byteArray == null)
                return null;
            List<Field> lista;
            using (var stream = new MemoryStream(byteArray))
            {
                var serializer = new XmlSerializer(typeof(List<Field>));
                lista =  (List<Field>)serializer.Deserialize(stream);
            }
            // The cached list itself is returned, so callers must copy it before changing it, as
            // GetCamposBase does with the base list.
            campos.Add(version, lista);
            return lista;
        }

        /// <summary>
        /// Inserts each field of the current version's list into a copy of the base list while
        /// keeping it sorted. index is not reset between fields, so the version list must also be
        /// sorted. Example: base [a.x, c.y] and version [b.z]: index moves past a.x, b.z is
        /// inserted at 1, giving [a.x, b.z, c.y]. A name equal to an existing one is inserted
        /// before it. Returns null if the current version has no XML.
        /// </summary>
        private List<Field> GetCamposBase(bool comun)
        {
            var campos = GetCampos(InfoMN.VersionPrograma, comun);
            if (campos == null)
                return null;

            // The copy keeps the cached base list unchanged by the inserts below.
            List<Field> camposFinal = new List<Field>(GetCampos(PREFIJO_BASE, comun)); // En la base ya están ordenados los campos
            int index = 0;
            foreach (Field field in campos)
            {
                while (index < camposFinal.Count)
                {
                    if (string.Compare(camposFinal[index].Name, field.Name, StringComparison.InvariantCultureIgnoreCase) < 0) // El nuevo campo es mayor
                        index++;
                    else
                    {
                        camposFinal.Insert(index, field);
                        break;
                    }
                }
                // The field sorts after everything seen so far, so it is appended at the end.
                if (index == camposFinal.Count)
                    camposFinal.Add(field);
            }
            return camposFinal;
        }

        private string GetTextoVersion(string version)
        {
            return version == PREFIJO_BASE ? "<= 16.11.3.0" : version;
        }

        /// <summary>
        /// Scans versions oldest first and loads, then caches, each version's XML on first use. The
        /// name comparison uses current culture and ignores case. Returns "Versión N/D" when no
        /// list contains the column.
        /// </summary>
        private string GetVersionCampo(string campo, bool comun)
        {
            foreach (string version in ListaVersionesXML)
            {
                var campos = GetCampos(version, comun);
                if (campos == null)
                    continue;
                for (int i = 0; i < campos.Count; i++)
                {
                    if (campos[i].Name.Equals(campo, StringComparison.CurrentCultureIgnoreCase))
                        return GetTextoVersion(version);
                }
            }
            return "Versión N/D";
        }

        private RequisitoDetalles ComprobarTablasCampos()
        {
            //Solo exportar el xml si está con la variable rellenada

            var rutaXMLCom = ConfigurationManager.AppSettings["RutaXMLCom"];
            var rutaXMLUsu = ConfigurationManager.AppSettings["RutaXMLUsu"];

            // Export runs only when both settings are set. Each path is a format string whose {0}
            // receives the program version. The first file is written from the default connection
            // and the second from ConnectionString(1).
            if (!string.IsNullOrEmpty(rutaXMLCom) && !string.IsNullOrEmpty(rutaXMLUsu)) {
                // Writes the serialized list without indentation or line breaks.
                XmlWriterSettings ajustes = new XmlWriterSettings()
                {
                    Indent = false,
                    NewLineHandling = NewLineHandling.None
                };

                var tabla = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(), CONSULTA_CAMPOS);
                var lista = Field.FromDataTable(tabla);
                using (XmlWriter writer = XmlWriter.Create(string.Format(rutaXMLCom, InfoMN.VersionPrograma), ajustes))
                {
                    XmlSerializer serializer = new XmlSerializer(lista.GetType());
                    serializer.Serialize(writer, lista);
                }

                tabla = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(1), CONSULTA_CAMPOS);
                lista = Field.FromDataTable(tabla);
                using (XmlWriter writer = XmlWriter.Create(string.Format(rutaXMLUsu, InfoMN.VersionPrograma), ajustes))
                {
                    XmlSerializer serializer = new XmlSerializer(lista.GetType());
                    serializer.Serialize(writer, lista);
                }
            }

            RequisitoDetalles detalle = new RequisitoDetalles("Tablas y campos");
            // If either expected list cannot be built because the current version has no XML, the
            // result is AVISO and no database is compared.
            List<Field> camposBase = GetCamposBase(true);
            List<Field> camposBaseUsuario = GetCamposBase(false);
            if (camposBase == null || camposBaseUsuario == null) {
                detalle.Resultado = Resultado.AVISO;
                detalle.Mensaje = "No existe XML para la BD de la versión " + InfoMN.VersionPrograma;
                return detalle;
            }

            var table = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(), CONSULTA_CAMPOS);
            List<Field> camposCom = Field.FromDataTable(table);

            Dictionary<string, int> estadisticasCamposFaltan;
            // Detalle receives the per-version missing counts and the FALTA lines. InfoLog
            // receives every other difference. Any difference, surplus included, sets ADVERTENCIA.
            List<Diferencia> diferencias = CalcularDiferencias(camposBase, camposCom, true, out estadisticasCamposFaltan);

            detalle.InfoLog += "advAboCom:" + Environment.NewLine;
            detalle.Detalle += "advAboCom:" + Environment.NewLine + separador + GetTextoEstadisticasCamposFaltan(estadisticasCamposFaltan);

            foreach (Diferencia dif in diferencias)
            {
                detalle.Resultado = Resultado.ADVERTENCIA;
                // Surplus lines, in either text or XML form, do not start with "FALTA", so they go
                // to InfoLog.
                if (dif.descripcion.StartsWith("FALTA"))
                    detalle.Detalle += dif.ToString() + Environment.NewLine;
                else
                    detalle.InfoLog += dif.ToString() + Environment.NewLine;
            }

            // Every company id is compared against the same merged company-level list. Stats and
            // differences are written under a header that carries the id.
            foreach (int idEmpresa in ConexionBD.ObtenerListaEmpresasInt())
            {
                table = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(idEmpresa), CONSULTA_CAMPOS);
                List<Field> camposActuales = Field.FromDataTable(table);

                diferencias = CalcularDiferencias(camposBaseUsuario, camposActuales, false, out estadisticasCamposFaltan);

                detalle.Detalle += "advAboUsu" + idEmpresa + ":" + Environment.NewLine + separador + GetTextoEstadisticasCamposFaltan(estadisticasCamposFaltan);
                detalle.InfoLog += "advAboUsu" + idEmpresa + ":" + Environment.NewLine;

                foreach (Diferencia dif in diferencias)
                {
                    detalle.Resultado = Resultado.ADVERTENCIA;
                    if (dif.descripcion.StartsWith("FALTA"))
                        detalle.Detalle += dif.ToString() + Environment.NewLine;
                    else
                        detalle.InfoLog += dif.ToString() + Environment.NewLine;
                }
            }
            return detalle;
        }

        private string GetTextoEstadisticasCamposFaltan(Dictionary<string, int> estadisticasCamposFaltan)
        {
            if (estadisticasCamposFaltan == null || estadisticasCamposFaltan.Count == 0)
                return null;

            string texto = string.Empty;
            foreach (string version in ListaVersionesXML)
            {
                string textoVersion = GetTextoVersion(version);
                if (estadisticasCamposFaltan.ContainsKey(textoVersion))
                {
                    texto += string.Format("{0}: Faltan {1} campos{2}", textoVersion, estadisticasCamposFaltan[textoVersion], Environment.NewLine);
                }
            }

            return texto + separador;
        }


        /// <summary>
        /// Counts tables without a key across the common database and all company databases, and
        /// reports a single total message.
        /// </summary>
        private RequisitoDetalles ComprobarClavesTablas() 
        {
            int sinClave = 0;
            RequisitoDetalles detalle = new RequisitoDetalles("Claves Primarias Tabla");
            var tabla = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(), CONSULTA_CLAVES);
            detalle.Detalle += "advAboCom:" + Environment.NewLine;
            foreach (DataRow fila in tabla.Rows)
            {
                // DataRow lookup by column name falls back to a case-insensitive match, so
                // "tablename" finds the TableName alias.
                var nombre = fila["tablename"].ToString();
                if(!listaSinClaveComun.Contains(nombre.ToLower())) {
                    detalle.Detalle += nombre + Environment.NewLine;
                    sinClave++;
                }
            }

            foreach(var empresa in ConexionBD.ObtenerListaEmpresasInt()) {
                tabla = ConexionSql.lectura(ObtenerConfiguracion.ConnectionString(empresa), CONSULTA_CLAVES);
                detalle.Detalle += "advAboUsu" +empresa+ ":" + Environment.NewLine;
                foreach (DataRow fila in tabla.Rows)
                {
                    var nombre = fila["tablename"].ToString();
                    // Company tables whose name contains "cueconta" are never reported.
                    if(nombre.ToLower().Contains("cueconta"))
                        continue;//si no tiene clave los primeros 20 dígitos son la tabla y los últimos el ejercicio

                    if(!listaSinClaveEmpresa.Contains(nombre.ToLower())) {
                        detalle.Detalle += nombre + Environment.NewLine;
                        sinClave++;
                    }
                }
            }

            if (sinClave > 0)
            {
                detalle.Resultado = Resultado.ADVERTENCIA;
                detalle.Mensaje = string.Format("Hay {0} tablas sin clave primaria", sinClave) + Environment.NewLine;
            }
            return detalle;
        }

        /// <summary>
        /// Walks two name-sorted lists in step, comparing names with invariant culture and ignoring
        /// case. It removes matched and surplus entries from camposActuales, so the caller's list
        /// is consumed. Example: base [a.x, b.y] and current [a.w, b.y, c.z] give SOBRA a.w, FALTA
        /// a.x, then b.y matches and is removed, and the leftover c.z is SOBRA. Each missing column
        /// also increments the count for its version label.
        /// </summary>
        private List<Diferencia> CalcularDiferencias(List<Field> camposBase, List<Field> camposActuales, bool comun, out Dictionary<string, int> estadisticasCamposFaltan)
        {
            // With GenerarXMLDiferencial set to "1", surplus columns are written as F/N elements
            // that match Field's XML shape, so the lines can be reused as XML entries; the version
            // argument is then ignored.
            string textoSobraCampo = ConfigurationManager.AppSettings["GenerarXMLDiferencial"] == "1" ? "<F><N>{0}</N></F>" : "SOBRA {0} ({1})";
            string textoFaltaCampo = "FALTA {0} ({1})";

            List<Diferencia> lista = new List<Diferencia>();
            estadisticasCamposFaltan = new Dictionary<string, int>();

            // This consumes camposActuales up to the last expected field. The current fields
            // sorting after it are listed as surplus after the loop.
            foreach (var field in camposBase)
            {
                // Current columns that sort before the expected one cannot match any later
                // expected column, so they are surplus.
                while (camposActuales.Count > 0 && string.Compare(camposActuales[0].Name, field.Name, StringComparison.InvariantCultureIgnoreCase) < 0) // El nuevo campo es mayor
                {
                    lista.Add(new Diferencia(string.Format(textoSobraCampo, camposActuales[0].ToString(), GetVersionCampo(camposActuales[0].Name, comun))));
                    camposActuales.RemoveAt(0);
                }

                // The expected column is missing when the current list is exhausted or its head
                // sorts after it. Otherwise the names are equal and the head is consumed as a
                // match.
                if (camposActuales.Count == 0 || string.Compare(camposActuales[0].Name, field.Name, StringComparison.InvariantCultureIgnoreCase) > 0) // El nuevo campo es mayor
                {
                    string version = GetVersionCampo(field.Name, comun);
                    lista.Add(new Diferencia(string.Format(textoFaltaCampo, field.ToString(), version)));

                    if (!estadisticasCamposFaltan.ContainsKey(version))
                        estadisticasCamposFaltan.Add(version, 1);
                    else
                        estadisticasCamposFaltan[version] += 1;
                }
                else
                    camposActuales.RemoveAt(0);
            }
            // Whatever is left sorts after the last expected column and is surplus.
            foreach (var campo in camposActuales)
                lista.Add(new Diferencia(string.Format(textoSobraCampo, campo.ToString(), GetVersionCampo(campo.Name, comun))));
            return lista;
        }

        /// <summary>
        /// The element names F and N define the format of the embedded XML, of the exported files
        /// and of the surplus lines in XML form.
        /// </summary>
        [XmlType(TypeName = "F")]
        public class Field
        {
            [XmlElement("N")]
            public string Name { get; set; }

            public static List<Field> FromDataTable(DataTable tabla)
            {
                List<Field> lista = new List<Field>();

                foreach (DataRow fila in tabla.Rows)
                    lista.Add(FromDataRow(fila));

                return lista;
            }

            /// <summary>
            /// Reads only the COLUMNA value, which holds "table.column".
            /// </summary>
            public static Field FromDataRow(DataRow fila)
            {
                const string COLUMNA = "COLUMNA";

                Field campo = new Field();
                campo.Name = fila[COLUMNA].ToString();

                return campo;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Holds one formatted difference line; ComprobarTablasCampos routes it to Detalle or
        /// InfoLog by its "FALTA" prefix.
        /// </summary>
        public class Diferencia
        {
            public Diferencia(string descripcion)
            {
                this.descripcion = descripcion;
            }
            public string descripcion { get; set; }

            public override string ToString()
            {
                return descripcion;
            }
            
        }
    }
}
