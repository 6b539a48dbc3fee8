/*
 * Compares the mail attachments recorded in the database with the files actually present in each
 * owner's folder: first for every operator, then once for the emailer. It writes text logs and a
 * move script for any differences. Comprobar loads the operators and stores each one's code and
 * name in shared fields, then runs ObtenerListaEliminar through RequisitoDetalles.ejecutar. Both
 * variants build a query and a folder and pass them to auxObtenerListaEliminar. That method lists
 * the folder, gets the missing and surplus files from AnalizarDirectorio, and writes the reports.
 * No file is moved or deleted here; surplus files only end up listed in a batch file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Herramienta_Soporte.Properties;

namespace Herramienta_Soporte.Requisitos.Documentacion
{
    class LimpiezaAdjuntosMail : IRequisito
    {
        /// <summary>
        /// ListadoNoExistentes holds full paths that are recorded in the database but absent from
        /// disk. ListadoSobrantes holds files found in the folder that no database row points to.
        /// </summary>
        private struct ResultadoLimpieza
        {
            public List<string> ListadoNoExistentes { get; set; }
            public string[] ListadoSobrantes { get; set; }
        }

        public string Descripción
        {
            get
            {
                return "Limpieza Adjuntos Mail";
            }
        }

        /// <summary>
        /// This is a relative path, so logs and batch files land under the process's current
        /// working directory.
        /// </summary>
        const string CARPETA_LOGS = "LimpiezaAdjuntosMail";

        /// <summary>
        /// Read by ObtenerListaEliminar, which takes no parameters. Comprobar sets both fields just
        /// before each call.
        /// </summary>
        int CodOpe;
        string Operador;

        public List<RequisitoDetalles> Comprobar()
        {
            List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();
            if (string.IsNullOrEmpty(InfoMN.RutaPrograma)) return lisRequisitos;

            string sqlOperadores = "SELECT CodOpe, Operador FROM Operador ORDER BY CodOpe ASC";
            DataTable tabOperadores;
            try
            {
                tabOperadores = Modelo.Factorias.ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(0), sqlOperadores);
            }
            catch (Exception ex)
            {
                lisRequisitos.Add(new RequisitoDetalles(Descripción) { Resultado = Resultado.ERROR, Mensaje = "Error al obtener la lista de operadores: " + ex.Message });
                return lisRequisitos;
            }

            foreach (DataRow rfCodOpe in tabOperadores.Rows)
            {
                CodOpe = Convert.ToInt32(rfCodOpe["CodOpe"]);
                Operador = $"{rfCodOpe["Operador"]}";
                lisRequisitos.Add(RequisitoDetalles.ejecutar(ObtenerListaEliminar));
            }
            // Runs once after all operators and does not use the shared operator fields.
            lisRequisitos.Add(RequisitoDetalles.ejecutar(ObtenerListaEliminarEmailer));

            return lisRequisitos;
        }

        RequisitoDetalles ObtenerListaEliminar()
        {
            RequisitoDetalles detalles = new RequisitoDetalles($"Limpiar Mail de {Operador} ({CodOpe})");

            // Lists only the attachments of mails whose Operador column equals this code.
            string sqlListaAdjuntos = $"SELECT archivo as ruta FROM adjuntos A LEFT JOIN mail M ON A.id = M.id WHERE M.Operador = {CodOpe}";
            string carpetaAdjuntosMail = Modelo.Configuracion.ConfigFicheros.directorio(0, Modelo.Configuracion.ConfigFicheros.tipoDirectorio.AdjuntosCorreo);
            // Each operator's files live in a subfolder named after its code, under the common
            // mail attachments folder.
            string carpetaMailOpe = Modelo.Configuracion.ConfigFicheros.PathCombine(carpetaAdjuntosMail, $"{CodOpe}", true);
            auxObtenerListaEliminar(detalles, sqlListaAdjuntos, carpetaAdjuntosMail, carpetaMailOpe, $"{CodOpe}");

            return detalles;
        }
        RequisitoDetalles ObtenerListaEliminarEmailer()
        {
            RequisitoDetalles detalles = new RequisitoDetalles("Limpiar Mail de Emailer");

            string sqlListaAdjuntos = "SELECT archivo as ruta FROM adjuntosemailer";
            string carpetaAdjuntosMail = Modelo.Configuracion.ConfigFicheros.directorio(0, Modelo.Configuracion.ConfigFicheros.tipoDirectorio.AdjuntosCorreo);
            string carpetaMailOpe = Modelo.Configuracion.ConfigFicheros.PathCombine(carpetaAdjuntosMail, "Emailer", true);
            auxObtenerListaEliminar(detalles, sqlListaAdjuntos, carpetaAdjuntosMail, carpetaMailOpe, "Emailer");

            return detalles;
        }

        /// <summary>
        /// nombreOperador only names the log and batch files. carpetaMail is the common root, and
        /// carpeta must lie under it for the relative paths in the batch file to come out right.
        /// </summary>
        void auxObtenerListaEliminar(RequisitoDetalles detalles, string consulta, string carpetaMail, string carpeta, string nombreOperador)
        {
            try
            {
                DataTable tabListaAdjuntos = Modelo.Factorias.ConexionSql.lectura(Modelo.Configuracion.ObtenerConfiguracion.ConnectionString(0), consulta);

                string[] ListaCarpeta;
                if (Directory.Exists(carpeta))
                    ListaCarpeta = Auxiliar.Ficheros.GetAllFiles(carpeta, "*");
                else
                    ListaCarpeta = new string[0];

                detalles.Detalle += $"Total BD: {tabListaAdjuntos.Rows.Count}. Total Carpeta: {ListaCarpeta.Length}{Environment.NewLine}";

                ResultadoLimpieza resultado = AnalizarDirectorio(tabListaAdjuntos, ListaCarpeta);
                if (resultado.ListadoNoExistentes.Count > 0 || resultado.ListadoSobrantes.Length > 0)
                {
                    detalles.Resultado = Herramienta_Soporte.Resultado.ADVERTENCIA;

                    if (resultado.ListadoNoExistentes.Count > 0)
                    {
                        if (!Directory.Exists(CARPETA_LOGS))
                            Directory.CreateDirectory(CARPETA_LOGS);
                        // The file name carries the count, e.g. "12 - Faltan 3.txt". A rerun with
                        // the same count overwrites the file; a different count creates a new one.
                        string logNoExistentes = $"{CARPETA_LOGS}\\{nombreOperador} - Faltan {resultado.ListadoNoExistentes.Count}.txt";
                        detalles.Mensaje += $"Ficheros que FALTAN: {resultado.ListadoNoExistentes.Count}. Ver Log {logNoExistentes}{Environment.NewLine}";
                        using (StreamWriter sw = new StreamWriter(logNoExistentes, false))
                        {
                            sw.Write(string.Join(Environment.NewLine, resultado.ListadoNoExistentes.ToArray()));
                        }
                    }
                    if (resultado.ListadoSobrantes.Length > 0)
                    {
                        if (!Directory.Exists(CARPETA_LOGS))
                            Directory.CreateDirectory(CARPETA_LOGS);
                        string logSobran = $"{CARPETA_LOGS}\\{nombreOperador} - Sobran {resultado.ListadoSobrantes.Length}.txt";
                        detalles.Mensaje += $"Ficheros que SOBRAN: {resultado.ListadoSobrantes.Length}. Ver Log {logSobran}{Environment.NewLine}";
                        using (StreamWriter sw = new StreamWriter(logSobran, false))
                        {
                            sw.Write(string.Join(Environment.NewLine, resultado.ListadoSobrantes));
                        }
                        string bat = $"{CARPETA_LOGS}\\Mover {nombreOperador}.bat";
                        using (StreamWriter sw = new StreamWriter(bat, false))
                        {
                            // Each line moves one surplus file with ROBOCOPY /MOV into ELIMINADOS,
                            // keeping its path relative to carpetaMail. For example, with root
                            // D:\Mail and file D:\Mail\12\a\x.pdf, the target folder is built from
                            // \12\a. ELIMINADOS resolves relative to wherever the batch file is
                            // run.
                            foreach (string fichero in resultado.ListadoSobrantes)
                                sw.WriteLine($"ROBOCOPY \"{Path.GetDirectoryName(fichero)}\" \"ELIMINADOS\\{Path.GetDirectoryName(fichero.Substring(carpetaMail.Length))}\" \"{Path.GetFileName(fichero)}\" /MOV");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a query error or a log write error, replaces the message
                // built so far. Detalle keeps the totals line if it was already written.
                detalles.Resultado = Herramienta_Soporte.Resultado.ERROR;
                detalles.Mensaje = "Error al recorrer los ficheros: " + ex.Message;
            }
        }

        private ResultadoLimpieza AnalizarDirectorio(System.Data.DataTable ficherosBD, string[] ficherosCarpeta)
        {
            // Database paths are resolved against the common root, not the operator subfolder. A
            // row matches a folder file only if its combined path equals that file's path,
            // ignoring case.
            string carpetaAdjuntosEmail = Modelo.Configuracion.ConfigFicheros.directorio(0, Modelo.Configuracion.ConfigFicheros.tipoDirectorio.AdjuntosCorreo);

            ResultadoLimpieza resultado = new ResultadoLimpieza();
            Dictionary<string, string> ficherosSobran = new Dictionary<string, string>();
            foreach (string carpeta in ficherosCarpeta)
                ficherosSobran.Add(carpeta.ToLower(), carpeta);

            resultado.ListadoNoExistentes = new List<string>();
            foreach (DataRow rwAdjunto in ficherosBD.Rows)
            {
                string rutaCompleta = Modelo.Configuracion.ConfigFicheros.PathCombine(carpetaAdjuntosEmail, $"{rwAdjunto["ruta"]}", true);
                if (!File.Exists(rutaCompleta))
                    resultado.ListadoNoExistentes.Add(rutaCompleta);
                else
                {
                    string keySobran = rutaCompleta.ToLower();
                    if (ficherosSobran.ContainsKey(keySobran))
                        ficherosSobran.Remove(keySobran);
                }
            }

            resultado.ListadoSobrantes = new string[ficherosSobran.Count];
            // The values keep the original casing from the folder listing.
            ficherosSobran.Values.CopyTo(resultado.ListadoSobrantes, 0);

            return resultado;
        }
    }
}
