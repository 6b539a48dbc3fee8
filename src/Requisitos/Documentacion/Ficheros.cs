/*
 * Checks that the file paths stored in the databases still exist on disk, and gives one result per
 * company. Comprobar reads the company codes from the main connection and puts code 0 first, for
 * the main database itself. For each code it sets the shared numEmpresa field, then hands
 * ValidarExistenciaFicheros to RequisitoDetalles.ejecutar, so the field must be set just before
 * each run. ValidarExistenciaFicheros chooses the tables and columns for that code and calls
 * ValidarRutas once per table. It then turns the combined count of missing files into OK, a
 * warning or an error.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Herramienta_Soporte.Requisitos.Documentacion
{
    public class Ficheros : IRequisito
    {
        /// <summary>
        /// Result of scanning one table. Total is the number of rows read. ListadoNoExistentes
        /// holds the full paths that were not found, plus a description for each row whose path
        /// could not be built at all.
        /// </summary>
        private struct ResultadoFicheros {
            public int Total { get; set; }
            public List<string> ListadoNoExistentes { get; set; }
        }
        public string Descripción
        {
            get
            {
                return "Ficheros";
            }
        }

        /// <summary>
        /// Company code read by ValidarExistenciaFicheros, which takes no parameters. Comprobar
        /// overwrites it before each check, so the checks must run one after another and not
        /// interleaved.
        /// </summary>
        private int numEmpresa;

        public List<RequisitoDetalles> Comprobar()
        {
            List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();
            // Without a program path nothing is checked and an empty list is returned.
            if (string.IsNullOrEmpty(InfoMN.RutaPrograma)) return lisRequisitos;

            string sqlCodPro = "SELECT icodprocu, snombreprocu FROM director";
            DataTable tabCodPro;
            List<int> lisCodPro;
            try
            {
                tabCodPro = Modelo.Factorias.ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(0), sqlCodPro);
            }
            catch (Exception ex)
            {
                // If the company list cannot be read, a single error entry is returned and no
                // per-company results are produced.
                lisRequisitos.Add(new RequisitoDetalles("Ficheros existentes") { Resultado = Herramienta_Soporte.Resultado.ERROR, Mensaje = "Error al obtener la lista de empresas: " + ex.Message});
                return lisRequisitos;
            }

            lisCodPro = new List<int>();
            // Code 0 goes first and selects the main connection; its only checked table is the
            // mail attachments one.
            lisCodPro.Add(0);
            foreach (DataRow rCodpro in tabCodPro.Rows)
                lisCodPro.Add(Convert.ToInt32(rCodpro["icodprocu"]));

            foreach (int codEmpresa in lisCodPro)
            {
                numEmpresa = codEmpresa;
                lisRequisitos.Add(RequisitoDetalles.ejecutar(ValidarExistenciaFicheros));
            }
            return lisRequisitos;
        }

        private RequisitoDetalles ValidarExistenciaFicheros()
        {
            // Code 0 is labelled advAboCom; any other code is labelled with its company number.
            string infoEmpresa = numEmpresa == 0 ? "advAboCom" : "empresa " + numEmpresa;
            RequisitoDetalles detalle = new RequisitoDetalles("Ficheros " + infoEmpresa);
            try
            {
                List<ResultadoFicheros> lisResultados = new List<ResultadoFicheros>();

                if (numEmpresa == 0)
                {
                    lisResultados.Add(ValidarRutas(numEmpresa, "adjuntos", "archivo", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.AdjuntosCorreo));
                }
                else
                {
                    lisResultados.Add(ValidarRutas(numEmpresa, "cliadjun", "imagen", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.Adjuntos));
                    lisResultados.Add(ValidarRutas(numEmpresa, "cliimage", "imagen", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.AdjuntosHistorial));
                    lisResultados.Add(ValidarRutas(numEmpresa, "clidcto", "nombrecarta", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.DocumentosHistorial));
                    lisResultados.Add(ValidarRutas(numEmpresa, "expadjun", "imagen", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.Adjuntos));
                    lisResultados.Add(ValidarRutas(numEmpresa, "expimage", "imagen", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.AdjuntosHistorial));
                    lisResultados.Add(ValidarRutas(numEmpresa, "expedcto", "nombrecarta", Modelo.Configuracion.ConfigFicheros.tipoDirectorio.DocumentosHistorial));
                }

                int total = 0;
                int totalWarnings = 0;

                foreach (ResultadoFicheros resultado in lisResultados)
                {
                    total += resultado.Total;
                    totalWarnings += resultado.ListadoNoExistentes.Count;

                    if (resultado.ListadoNoExistentes.Count > 0)
                        detalle.InfoLog += (string.IsNullOrEmpty(detalle.InfoLog)?"Ficheros NO encontrados:" + Environment.NewLine: "") + string.Join(Environment.NewLine, resultado.ListadoNoExistentes.ToArray())+Environment.NewLine;
                }
                if (totalWarnings == 0)
                {
                    detalle.Resultado = Resultado.OK;
                    detalle.Mensaje = string.Format("{0} ficheros validados", total);
                }
                else
                {
                    // Integer division truncates. For example, 4 missing of 50 gives 8 and a
                    // warning, while 5 of 50 gives 10 and an error. total cannot be zero here,
                    // because each missing entry comes from a counted row.
                    int porcentaje = (totalWarnings * 100) / total;
                    if (porcentaje < 10)
                        detalle.Resultado = Resultado.ADVERTENCIA;
                    else
                        detalle.Resultado = Resultado.ERROR;
                    detalle.Mensaje = string.Format("{0} de {1} (un {2}%) de los ficheros NO existen en la carpeta", totalWarnings, total, porcentaje);
                }
            }
            catch (Exception ex)
            {
                // A failed query for any one table ends up here. The whole company is then marked
                // as an error, and the counts from the other tables are discarded.
                detalle.Resultado = Resultado.ERROR;
                detalle.Mensaje = "Error al validar los ficheros: " + ex.Message;
            }
            return detalle;
        }

        private ResultadoFicheros ValidarRutas(int numEmpresa, string nombreTabla, string campo, Modelo.Configuracion.ConfigFicheros.tipoDirectorio tipo)
        {
            // The column is aliased as ruta so the loop can read every table the same way.
            string sqlRutas = string.Format("SELECT {0} as ruta FROM {1} ", campo, nombreTabla);
            DataTable tabRutas = Modelo.Factorias.ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(numEmpresa), sqlRutas);

            ResultadoFicheros result = new ResultadoFicheros();
            result.Total = tabRutas.Rows.Count;
            result.ListadoNoExistentes = new List<string>();
            for (int i = 0; i < tabRutas.Rows.Count; i++)
            {
                // Interpolation turns a DBNull into an empty string instead of throwing.
                string rutaFichero = $"{tabRutas.Rows[i]["ruta"]}";
                try
                {
                    string rutaCompleta = Modelo.Configuracion.ConfigFicheros.PathCombine(Modelo.Configuracion.ConfigFicheros.directorio(numEmpresa, tipo), rutaFichero, true);
                    if (!System.IO.File.Exists(rutaCompleta))
                        result.ListadoNoExistentes.Add(rutaCompleta);
                }
                catch (Exception ex)
                {
                    // A path that cannot be combined counts as missing. It is listed with its
                    // table and raw value rather than a full path.
                    result.ListadoNoExistentes.Add(string.Format("{0}: {1} (NO VALIDABLE: {2})", nombreTabla, rutaFichero, ex.Message));
                }
            }

            return result;
        }
    }
}
