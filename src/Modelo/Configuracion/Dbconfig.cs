/*
 * Loads database connection settings from a dbconfig.ini file in the program's working directory
 * and exposes them through static read-only properties. Each getter calls leerDbconfig the first
 * time it is read, and again after any failed load, because the loaded flag is set only after a
 * successful read. leerDbconfig matches each line against case-insensitive key prefixes through
 * GetValor and keeps the raw text in ContenidoFichero. It throws when the file is missing or
 * required values are absent.
 */
using System;
using System.Text;
using System.IO;

namespace Modelo.Configuracion
{
    public static class Dbconfig
    {
        static bool inicializado = false;
        static string _instanciaBD;
        public static string instanciaBD
        {
            get { 
                // Any property read can throw here, because leerDbconfig throws when the file is
                // missing or incomplete.
                if (!inicializado) leerDbconfig();
                return _instanciaBD;
            }
            private set { _instanciaBD = value; }
        }
        static string _puertoBD;

        public static string puertoBD
        {
            get {
                if (!inicializado) leerDbconfig();
                return _puertoBD;
            }
            private set { _puertoBD = value; }
        }
        static string _contrasenaBD;

        public static string contrasenaBD
        {
            get {
                if (!inicializado) leerDbconfig();
                return _contrasenaBD;
            }
            private set { _contrasenaBD = value; }
        }
        static string _usuarioBD;

        public static string usuarioBD
        {
            get {
                if (!inicializado) leerDbconfig();
                return _usuarioBD;
            }
            private set { _usuarioBD = value; }
        }
        static string _maxrec;
        public static string maxrec
        {
            get
            {
                if (!inicializado) leerDbconfig();
                // A missing key is turned into "0" and written back to the field, so later reads
                // return "0" until a reload clears it.
                if (_maxrec == null) _maxrec = "0";
                return _maxrec;
            }
            private set { _maxrec = value; }
        }
        static string _maxrecexp;
        public static string maxrecexp
        {
            get
            {
                if (!inicializado) leerDbconfig();
                if (_maxrecexp == null) _maxrecexp = "0";
                return _maxrecexp;
            }
            private set { _maxrecexp = value; }
        }
        static string _maxreccontacto;
        public static string maxreccontacto
        {
            get
            {
                if (!inicializado) leerDbconfig();
                if (_maxreccontacto == null) _maxreccontacto = "0";
                return _maxreccontacto;
            }
            private set { _maxreccontacto = value; }
        }
        public static bool autenticacionWindows 
        {
            get
            {
                if (!inicializado) leerDbconfig();
                return _autenticacionWindows;
            }
            private set { _autenticacionWindows = value; }
        }
        static bool _autenticacionWindows = false;
        /// <summary>
        /// Holds every line of the last file read, recognised or not, each followed by a newline.
        /// </summary>
        public static string ContenidoFichero { get;set;}


        /// <summary>
        /// The returned value keeps the rest of the line untrimmed, so "ip= 10" with prefix "IP="
        /// yields " 10". A null line gives false and a null value.
        /// </summary>
        static bool GetValor(string fila, string prefijo, out string Valor) {
            if (fila != null && fila.StartsWith(prefijo, StringComparison.CurrentCultureIgnoreCase)) {
                Valor = fila.Substring(prefijo.Length);
                return true;
            }
            Valor = null;
            return false;
        }
 

        public static void leerDbconfig() {
            // Cleared first, values included, so that if the file is missing or incomplete, the flag
            // stays false and the next property read tries the whole load again.
            inicializado = false;
            ContenidoFichero = null;
            _instanciaBD = _puertoBD = _usuarioBD = _contrasenaBD = _maxrec = _maxrecexp = _maxreccontacto = null;
            _autenticacionWindows = false;
            string FichConfig = Path.Combine(Herramienta_Soporte.Requisitos.InfoMN.RutaProgramaWorkingDirectory, "dbconfig.ini");
            if (!File.Exists(FichConfig)) throw new Exception(string.Format("El fichero '{0}' no existe", FichConfig));
            using (StreamReader configFile = new StreamReader(FichConfig, System.Text.Encoding.Default)) {
                while (!configFile.EndOfStream) {
                    string fila = configFile.ReadLine();
                    // The property starts out null, and concatenating onto null in C# acts like
                    // concatenating onto an empty string.
                    ContenidoFichero += fila + Environment.NewLine;
                    string valor;
                    // The first matching prefix wins, and each prefix includes the '=', so
                    // "maxrecexp=5" does not match "maxrec=". A repeated key overwrites the
                    // earlier one. The password is stored as the result of Claves.encriptar, not
                    // as the file text. Windows-only authentication is set only when the value is
                    // exactly "1".
                    if (GetValor(fila, "IP=", out valor)) 
                        instanciaBD = valor;
                    else if (GetValor(fila, "User=", out valor)) usuarioBD = valor;
                    else if (GetValor(fila, "Puerto=", out valor)) puertoBD = valor;
                    else if (GetValor(fila, "maxrec=", out valor)) maxrec = valor;
                    else if (GetValor(fila, "Password=", out valor)) 
                        contrasenaBD = Herramienta_Soporte.Auxiliar.Claves.encriptar(valor);
                    else if (GetValor(fila, "maxrecexp=", out valor)) maxrecexp = valor;
                    else if (GetValor(fila, "maxreccontacto=", out valor)) maxreccontacto = valor;
                    else if (GetValor(fila, "SoloAutenticacionWindows=", out valor)) _autenticacionWindows = valor == "1";
                }
            }
            // IP and Puerto are always required. User and Password are also required unless
            // SoloAutenticacionWindows=1. For example, a file with IP, Puerto and
            // SoloAutenticacionWindows=1 passes even with no user.
            if ((!(_autenticacionWindows || (!String.IsNullOrEmpty(_usuarioBD) && !String.IsNullOrEmpty(_contrasenaBD))) 
                 || String.IsNullOrEmpty(_puertoBD) || String.IsNullOrEmpty(_instanciaBD))) 
                throw new Exception("Faltan datos en el fichero dbconfig.ini");
            inicializado = true;
        }
    }
}
