/*
 * Gathers the machine's software prerequisites: the Windows edition name, the .NET Framework 3.5
 * service pack, the version of the installed word processor executable, and the PDF printer
 * software with its spool folder. Comprobar runs each check through RequisitoDetalles.ejecutar and
 * collects the results in order. Most values are read from the local machine registry through
 * Registro.LeerLocalMachine.
 */
using Herramienta_Soporte.Auxiliar;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Herramienta_Soporte.Requisitos.Generales
{
    public class Software : IRequisito
    {
        public string Descripción
        {
            get
            {
                return "Software";
            }
        }

        public List<RequisitoDetalles> Comprobar()
        {
            List<RequisitoDetalles> lisRequisitos = new List<RequisitoDetalles>();

            lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarVersionWindows));
            lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarFramework35SP1));
            lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarOffice));

            RequisitoDetalles detallePDFCreator = RequisitoDetalles.ejecutar(ComprobarPDFCreator);
            lisRequisitos.Add(detallePDFCreator);
            // The spool folder check runs only when the PDF check ended as OK, which means the
            // exact expected version was found.
            if (detallePDFCreator.Resultado == Resultado.OK)
                lisRequisitos.Add(RequisitoDetalles.ejecutar(ComprobarPDFCreatorSpool));

            return lisRequisitos;
        }

        /// <summary>
        /// Records the product name as the detail only. It sets no result, so whatever
        /// RequisitoDetalles starts with stands.
        /// </summary>
        RequisitoDetalles ComprobarVersionWindows()
        {
            RequisitoDetalles detalles = new RequisitoDetalles("Versión de Windows");

            string versionWindows = Registro.LeerLocalMachine(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            detalles.Detalle = versionWindows;

            return detalles;
        }

        RequisitoDetalles ComprobarFramework35SP1()
        {
            RequisitoDetalles detalles = new RequisitoDetalles(".NET Framework 3.5 SP1");

            string versionFramework = Registro.LeerLocalMachine(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "SP");

            // Any value other than "1", including an absent one, counts as not installed and gives
            // an error.
            if (versionFramework != "1")
            {
                detalles.Resultado = Resultado.ERROR;
                detalles.Mensaje = "El .NET Framework 3.5 SP1 no está instalado.";
            }

            return detalles;
        }

        /// <summary>
        /// Holds the file version of the executable examined. It is set only when the executable
        /// path exists.
        /// </summary>
        FileVersionInfo OfficeVersion = null;

        RequisitoDetalles ComprobarOffice()
        {
            RequisitoDetalles detalles = new RequisitoDetalles("Microsoft Office");
            // An empty value name reads the key's default value, which holds the executable's full
            // path.
            string wordExe = Registro.LeerLocalMachine(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe", "");
            if (string.IsNullOrEmpty(wordExe) || !File.Exists(wordExe))
            {
                detalles.Resultado = Resultado.ADVERTENCIA;
                detalles.Mensaje = "Microsof Office no instalado";
                detalles.Detalle = "Ruta WINWORD.exe: " + wordExe;
                return detalles;
            }
            OfficeVersion = FileVersionInfo.GetVersionInfo(wordExe);
            string versText;
            // Only the major version part is used. 13, and anything below 7 or above 16, falls to
            // the default case.
            switch (OfficeVersion.FileMajorPart)
            {
                case 7: versText = "95"; break;
                case 8: versText = "97"; break;
                case 9: versText = "2000"; break;
                case 10: versText = "2002"; break;
                case 11: versText = "2003"; break;
                case 12: versText = "2007"; break;
                case 14: versText = "2010"; break;
                case 15: versText = "2012"; break;
                case 16: versText = "2015"; break;
                default: versText = null; break;
            }
            // Unrecognised majors give a warning without checking the minimum, and show the full
            // version text.
            if (versText == null)
            {
                detalles.Resultado = Resultado.ADVERTENCIA;
                detalles.Mensaje = "Versión de MS Office no reconocida";
                detalles.Detalle = "Versión: " + OfficeVersion.ToString();
            }
            else if (OfficeVersion.FileMajorPart < 11)
            {
                detalles.Resultado = Resultado.ADVERTENCIA;
                detalles.Mensaje = "La Versión de MS Office no cumple los requisitos mínimos de MN";
                detalles.Detalle = "Versión: " + versText;
            }
            else
                detalles.Detalle = "Versión: " + versText;

            return detalles;
        }

        RequisitoDetalles ComprobarPDFCreator()
        {
            RequisitoDetalles detalles = new RequisitoDetalles("PDF Creator");

            string version = Registro.LeerLocalMachine(@"SOFTWARE\PDFCreator\Program", "ApplicationVersion");

            // A missing version only gives AVISO, so PDF features are treated as optional.
            if (string.IsNullOrEmpty(version))
            {
                detalles.Resultado = Resultado.AVISO;
                detalles.Mensaje = "PDF Creator no está instalado, no podrá usar algunas características de creación de PDFs.";
            }
            else if (version != "1.7.1")
            {
                detalles.Resultado = Resultado.AVISO;
                detalles.Mensaje = "La versión de PDF Creator debe ser exactamente la 1.7.1 para poder usar algunas características de creación de PDFs.";
                detalles.Detalle = "Versión instalada: " + version;
            }
            else
                detalles.Detalle = "Versión: " + version;

            return detalles;
        }

        RequisitoDetalles ComprobarPDFCreatorSpool()
        {
            RequisitoDetalles detalles = new RequisitoDetalles("PDF Creator Spool");
            // The spool folder is looked up under the TEMP variable of the running process's
            // environment.
            string pathTEMP = Environment.GetEnvironmentVariable("TEMP");

            pathTEMP = Path.Combine(pathTEMP, "PdfCreator");
            pathTEMP = Path.Combine(pathTEMP, "Spool");
            //C:\Users\XXXX\AppData\Local\Temp\PdfCreator\Spool
            if (!Directory.Exists(pathTEMP))
            {
                detalles.Resultado = Resultado.AVISO;
                detalles.Mensaje = string.Format("Falta la carpeta '{0}'. PDF Creator podría no funcionar correctamente.", pathTEMP);
                return detalles;
            }
            // Probar permisos escribir en ella
            pathTEMP = Path.Combine(pathTEMP, "test_permisos.txt");
            try
            {
                using (StreamWriter sw = new StreamWriter(pathTEMP, false))
                {
                    sw.WriteLine("Fichero de prueba. Puede eliminarse.");
                }
                // The test file is deleted straight after writing. A failure in Delete is reported
                // the same way as a failed write.
                File.Delete(pathTEMP);
            }
            catch (Exception ex)
            {
                detalles.Resultado = Resultado.AVISO;
                detalles.Mensaje = string.Format("La carpeta '{0}' no tiene permisos o no es accesible. PDF Creator podría no funcionar correctamente.", pathTEMP);
                detalles.Detalle = ex.Message;
                return detalles;
            }

            return detalles;
        }
    }
}
