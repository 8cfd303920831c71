/*
 * Builds a database connection string from a five-line Conexion.dat file in the application base
 * directory: server, database, an S/N flag, user and password. The constructor does all the work,
 * and the two read-only properties expose the result, which stays empty when the file is missing
 * or lacks a server or database.
 */
using System;
using System.IO;
using System.Web;

namespace ServiceInicio
{
    public class CadenaConexion
    {
        /// <summary>
        /// Cadena de conexion desde el archivo de configuracion.
        /// </summary>
        private string _cCadena;
        public string cCadena { get { return _cCadena; } }
        /// <summary>
        /// Nombre del servidor de BD.
        /// </summary>
        private string _cServer;
        public string cServer { get { return _cServer; } }


       public CadenaConexion()
        {

            _cCadena="";
            _cServer = "";
            String nomFichConf = AppDomain.CurrentDomain.BaseDirectory + "\\";

            // Leo los datos de conexion desde el fichero de configuracion.
            String cServer = "";
            String cBD = "";
            String cTipo="";
            String cUser = "";
            String cPwd = "";
            if (File.Exists(nomFichConf + "Conexion.dat"))
            {
                StreamReader fich = new StreamReader(nomFichConf + "Conexion.dat");
                cServer=fich.ReadLine();
                cBD=fich.ReadLine();
                // The ?? guard keeps a short file from throwing here, and null server or database
                // lines are caught by the check further down.
                cTipo = (fich.ReadLine() ?? "").ToUpper();
                cUser = fich.ReadLine(); 
                cPwd = fich.ReadLine(); 
                fich.Close();


                // Any other flag, including a missing line, falls back to S; a lowercase "n" has
                // already become "N" above, so it still picks the user and password form.
                if ((cTipo != "S") && (cTipo != "N")) { cTipo = "S";}


            }
            // Both values must be non-empty, otherwise cCadena and cServer keep the empty strings
            // set at the start.
            if (!String.IsNullOrEmpty(cServer) && !String.IsNullOrEmpty(cBD))
            {
                if (cTipo == "S")
                {
                    _cCadena = "Data Source=" + cServer + ";Initial Catalog=" + cBD + ";Integrated Security=SSPI";
                }
                else
                {
                    _cCadena = "Data Source =" + cServer + "; Initial Catalog =" + cBD + "; User Id =" + cUser + "; Password =" + cPwd;
                    
                
                    }

                _cServer = cServer;
            }

        }
    }
}
