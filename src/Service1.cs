using System;
using System.Linq;
using System.Data.Linq;
using System.IO;


namespace ServiceInicio
{ 
    public class Service1 : IService1
    {
        /// <summary>
        /// Set while errorlog mails its report. The nested errorlog call made on a send failure
        /// sees it set and only writes the log, so the recursion stops after one level.
        /// </summary>
        private bool enviandoInformeError = false;
        // Los logs se leen y se reescriben enteros: una peticion a la vez
        private static readonly object bloqueoLogs = new object();
        // Carpeta de las copias de los clientes: clave CarpetaBackups de la configuracion
        private static readonly string carpetaBackups = System.Configuration.ConfigurationManager.AppSettings["CarpetaBackups"] ?? @"F:\t\BackupsClientes\";

        /// <summary>
        /// Se apunta en el Log las peticiones al servicio de inicios
        /// </summary>
        /// <param name="cSoft"></param>
        /// <param name="cClien"></param>
        /// <param name="cmensaje"></param>
        public void Inicios(string cSoft, string cClien, string cmensaje)
        {

            // Exceptions are written to Inicios.log and never reach the caller.
            try
            {
                // cSoft and cClien are joined with no separator between them.
                String mensaje = cSoft + cClien + " Mensaje:" + cmensaje;
                Mensajes(mensaje);
              
            }
            catch (Exception error)
            {
                Mensajes(error.Message);
            }
  

        }

        /// <summary>
        /// En base al nombre del equipo y la app, retorna los dias que le quedan disponibles de su licencia
        /// Si no tiene licencia, se crea una trial de 30 dias.
        /// </summary>
        /// <param name="cNomPc"></param>
        /// <param name="cApp"></param>
        /// <returns></returns>
        public int LicenciaDias(string cNomPc, string cApp)
        {
            // The result is 0 for empty inputs, for errors and for a licence ending within the day
            // alike.
            int lver = 0;
            try
            {

                CadenaConexion cCone = new CadenaConexion();
                string cCadena = cCone.cCadena;

                if (!String.IsNullOrEmpty(cNomPc) && !String.IsNullOrEmpty(cApp))
                {

                    LicenciasDataClassesDataContext db = new LicenciasDataClassesDataContext(cCadena);
                    // Busco el equipo y la aplicacion para retornar los dias que le quedan
                    var regis = from d in db.Licencias
                                where d.nomPc == cNomPc && d.app == cApp
                                select d;

                    // If several rows match the same PC and app, only the first is read.
                    if (regis.Count() > 0)
                    {
                        DateTime dNow = System.DateTime.Now;
                        // TimeSpan.Days truncates toward zero. With 29.9 days left this gives 29,
                        // and half a day past the end still gives 0. It only turns negative once a
                        // full day has passed.
                        lver = (regis.First().fechaFin - dNow).Days;

                    }
                    // Si no encuentro la licencia -> creo una licencia de bajada de 30 dias
                    else
                    {
                        // A new trial answers 30 directly without reading the inserted row. A
                        // failed insert leaves 0.
                        if (CreaLicenciaTrial(cNomPc, cApp)) { lver = 30; }

                    }

                    db.Connection.Close();

                }

            }
            catch (Exception error)
            {
                Mensajes(error.Message);
            }
            return lver;
        }

        /// <summary>
        /// Crea una licencia de bajada de 30 dias para un PC y una app
        /// </summary>
        /// <param name="cNomPc"></param>
        /// <param name="cApp"></param>
        /// <returns></returns>
        private bool CreaLicenciaTrial(string cNomPc, string cApp)
        {
            // Starts true and becomes false only when the insert throws.
            bool lver =true;
            try
            {

               
                DateTime dNow = System.DateTime.Now;
                // The trial ends exactly 30 days from now, down to the time of day.
                DateTime dFin = dNow.AddDays(30);

                CadenaConexion cCone = new CadenaConexion();
                

                LicenciasDataClassesDataContext db = new LicenciasDataClassesDataContext(cCone.cCadena);
                // Creo la licencia para el equipo y la aplicacion
                Licencias licen = new Licencias();
                licen.nomPc = cNomPc;
                licen.app = cApp;
                licen.empresa = "";
                licen.fechaIni = dNow;
                licen.fechaFin = dFin;
                db.Licencias.InsertOnSubmit(licen);
                db.SubmitChanges();
                db.Connection.Close();


                return lver;

            }
            catch (Exception error)
            {
                Mensajes(error.Message);
                lver = false;
            }

            return lver;
        }
        /// <summary>
        /// Asigna al PC-App -> la empresa que por teléfono nos has solicitado activar su licencia
        /// </summary>
        /// <param name="cNomPc"></param>
        /// <param name="cApp"></param>
        /// <param name="cEmpresa"></param>
        /// <returns></returns>
        public string ActivLicencia(string cNomPc, string cApp, string cEmpresa)
        {
            // S is returned even when no licence matches. Only an exception gives N.
            string lver = "S";

            try
            {
                CadenaConexion cCone = new CadenaConexion();
                string cCadena = cCone.cCadena;

                if (!String.IsNullOrEmpty(cNomPc) && !String.IsNullOrEmpty(cApp))
                {

                    LicenciasDataClassesDataContext db = new LicenciasDataClassesDataContext(cCadena);
                    // Busco el equipo y la aplicacion para retornar los dias que le quedan
                    var regis = from d in db.Licencias
                                where d.nomPc == cNomPc && d.app == cApp
                                select d;

                    if (regis.Count() > 0)
                    {
                        // Actualizo la licencia con el PC-APP con la empresa
                        regis.First().empresa = cEmpresa;
                        db.SubmitChanges();

                        // The initializer runs after the Mail constructor, so To is assigned here
                        // explicitly. A failed mail is only logged and does not change the reply.
                        Mail mai = new Mail("Petición activar licencia PC=" + cNomPc + " APP=" + cApp + " Empresa=" +  cEmpresa, "Renovar licencia a " + cEmpresa) {To="soporte@mail.example"};
                        if (!mai.enviaMail())
                        {
                            Mensajes("Fallo al enviar mail de peticion licencia a" + cEmpresa);
                            Mensajes(mai.error);
                        }
                        
                    }

                    db.Connection.Close();

                }

            }
            catch (Exception error)
            {
                Mensajes(error.Message);
                lver = "N";
            }
            return lver;
        }


        /// <summary>
        /// Appends a line to Inicios.log by reading the whole file and rewriting it. Unlike
        /// errorlog and InformeCopias, it adds no timestamp.
        /// </summary>
        private   void Mensajes(string cmensaje)
        {

           
           
                
                
            string antes="";
            // Rutas para acceder al elemento raiz del sitio y ruta para guardar el log
            String Apppath = AppDomain.CurrentDomain.BaseDirectory + "\\Inicios.log";
            // errorlog and InformeCopias take the same lock. Each log is read whole and rewritten,
            // so without it concurrent calls would overwrite each other's lines.
            lock (bloqueoLogs)
            {
                if (File.Exists(Apppath))
                {
                    StreamReader fich = new StreamReader(Apppath);
                    antes = fich.ReadToEnd();
                    fich.Close();
                
                }

                antes = antes + cmensaje + "\n";

                StreamWriter wri = new StreamWriter(Apppath);

                wri.WriteLine(antes);
                wri.Close();
            }

           


        }

        // Controla que un cliente puede subir ficheros al servidor de backups
        public string UploadFile(byte[] f, string fileName,string cUsuario)
        {
            string lresult = "FALLO";
            try
            {
                // Primero verifico que el usuario puede acceder
                if (AcesoUpload(cUsuario))
                {
                  
                    // Primero creo el directorio del usuario si no existe
                    System.IO.Directory.CreateDirectory(carpetaBackups + cUsuario);
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(f);

                   // Path.GetFileName keeps only the last segment of fileName. FileMode.Create
                   // overwrites an earlier upload with the same name.
                   System.IO.FileStream sw = new System.IO.FileStream(carpetaBackups + cUsuario + @"\" + Path.GetFileName(fileName), System.IO.FileMode.Create);

                    stream.WriteTo(sw);
                    stream.Close();
                    sw.Close();
                    sw.Dispose();
                    lresult = "OK";
                    
                }
                else 
                {
                    lresult = "FALLO"; 
                }

                // This is logged for denied users too, but not when an exception is thrown.
                InformeCopias("Fichero:" + fileName + " Usuario:" + cUsuario + " Trasmision ->" + lresult);
            }
            catch (Exception error)
            {
                errorlog(error.Message);
                lresult = "FALLO";
            
            }
            return lresult;

        }


        /// <summary>
        /// Chunks must arrive in order, one at a time per file. The first chunk clears any previous
        /// file, every chunk is appended, and only the last one makes the reply OK.
        /// </summary>
        public string UploadFilePart(byte[] filePart, string fileName, string cUsuario, bool isFirstChunk, bool isLastChunk)
        {
            string lresult = "FALLO";
            string logPath = carpetaBackups + cUsuario + @"\" + Path.GetFileName(fileName);

            try
            {
                // Primero verifico que el usuario puede acceder
                if (AcesoUpload(cUsuario))
                {

                    // Crear el directorio si no existe
                    if (isFirstChunk)
                    {
                        if (!System.IO.Directory.Exists(carpetaBackups + cUsuario))
                        {
                            System.IO.Directory.CreateDirectory(carpetaBackups + cUsuario);
                        }
                        // Eliminar archivo previo si existe
                        if (System.IO.File.Exists(logPath))
                        {
                            System.IO.File.Delete(logPath);
                        }
                    }

                    // Abrir el archivo en modo "Append"
                    using (var fileStream = new FileStream(logPath, FileMode.Append, FileAccess.Write))
                    {
                        fileStream.Write(filePart, 0, filePart.Length);
                    }


                    if (isLastChunk)
                    {
                        lresult = "OK";
                    }
                    else
                    {
                        lresult = "PENDIENTE";
                    }
                    InformeCopias("Parte recibida de fichero: " + fileName + " Usuario: " + cUsuario + " -> " + lresult);
                }
                else
                {
                    lresult = "FALLO - Usuario sin permiso";
                    errorlog("Intento de subida sin permisos del usuario: " + cUsuario);
                }
            }
            catch (Exception error)
            {
                errorlog(error.Message);
                lresult = "FALLO";

            }
            return lresult;

        }
        /// <summary>
        /// Access needs an existing row whose bloqueado, after trimming, equals N. The comparison
        /// is case-sensitive. An empty user returns false without logging anything.
        /// </summary>
        private bool AcesoUpload(string cUsuario)
         {
            bool lresult = false;
            try
            {

                CadenaConexion cCone = new CadenaConexion();
                string cCadena = cCone.cCadena;

                if (!String.IsNullOrEmpty(cUsuario))
                {

                    UsusUploadDataClassesDataContext db = new UsusUploadDataClassesDataContext(cCadena);
                    // Busco el usuario en la base de datos de acceso de usuarios
                    var regis = from d in db.UsusUpload
                                where d.claveUsuario == cUsuario
                                select d;

                    if (regis.Count() > 0)
                    {
                        if (regis.First().bloqueado.Trim().Equals("N")) { lresult = true; }
                        else { errorlog("El usuario:" + cUsuario + ", de upload esta bloqueado"); }
                      
                    }
                    else
                    {
                        errorlog("El usuario:" + cUsuario + ", de upload no existe");
                    }

                    db.Connection.Close();

                }

            }
            catch (Exception error)
            {
                errorlog("Error validando usuario de upload " + error.Message);
                lresult = false;
            }
            return lresult;


        }
        /// <summary>
        /// Appends a timestamped line to Error.log and then mails the whole log, not just the new
        /// line.
        /// </summary>
        private void errorlog(string cmensaje)
        {



            string antes = "";
            DateTime dnow = System.DateTime.Now;
            // Rutas para acceder al elemento raiz del sitio y ruta para guardar el log
            String Apppath = AppDomain.CurrentDomain.BaseDirectory + "\\Error.log";

            // Monitor locks are reentrant, so a call from InformeCopias while it holds bloqueoLogs
            // on the same thread does not block.
            lock (bloqueoLogs)
            {
                if (File.Exists(Apppath))
                {
                    StreamReader fich = new StreamReader(Apppath);
                    antes = fich.ReadToEnd();
                    fich.Close();
                }

                antes = antes + dnow.ToString() + "->" + cmensaje + "\n";

                StreamWriter wri = new StreamWriter(Apppath);

                wri.WriteLine(antes);
                wri.Close();
            }




            // The send-failure branch below calls errorlog again. That call finds the flag set and
            // skips mailing, which keeps the recursion to one level.
            if (antes.Length > 10 && !enviandoInformeError)
            {
                enviandoInformeError = true;

                String[] cMailsSoporte = new String[1];

                cMailsSoporte[0] = "soporte@mail.example";


                for (int i = 0; i < cMailsSoporte.Length; i++)
                {
                    Mail mai = new Mail(antes, "Informe Errores Servicio Inicios");
                    mai.To =  cMailsSoporte[i];
                    if (!mai.enviaMail())
                    {
                        errorlog("Error enviando mail de informe backup SQL:" + cMailsSoporte[i]);
                    }
                }

                enviandoInformeError = false;
            }



        }

        /// <summary>
        /// Genera un informe de las copias de backup subidas a la nube y si el informe se sale de 20K lo envia por mail a soporte
        /// </summary>
        private void InformeCopias(string cmensaje)
        {
            try
            {
                string antes = "";
                DateTime dnow = System.DateTime.Now;
                // Rutas para acceder al elemento raiz del sitio y ruta para guardar el log
                String Apppath = AppDomain.CurrentDomain.BaseDirectory + "\\DocBackup.log";

                lock (bloqueoLogs)
                {
                    if (File.Exists(Apppath))
                    {
                        StreamReader fich = new StreamReader(Apppath);
                        antes = fich.ReadToEnd();
                        fich.Close();
                    }

                    antes = antes + dnow.ToString() + "->" + cmensaje + "\n";

                    StreamWriter wri = new StreamWriter(Apppath);

                    wri.WriteLine(antes);
                    wri.Close();

                    // Si supera los 20K lo envio por mail
                    FileInfo infFich = new FileInfo(Apppath);
                    // Length is in bytes, and the mail body is the full log.
                    if (infFich.Length > 20000)
                    {

                        String[] cMailsSoporte = new String[2];

                        cMailsSoporte[0] = "soporte@mail.example";
                        cMailsSoporte[1] = "tecnico@mail.example";


                        // If every send fails, the file is kept. Since it is still over the limit,
                        // each later call retries the send.
                        bool enviado = false;
                        for (int i = 0; i < cMailsSoporte.Length; i++)
                        {
                            Mail mai = new Mail(antes, "Informe Backup SQL");
                            mai.To =  cMailsSoporte[i];
                            if (!mai.enviaMail())
                            {
                                errorlog("Error enviando mail de informe backup SQL:" + cMailsSoporte[i]);
                            }
                            else { enviado = true; }
                        }
                        // Solo se borra si le ha llegado a alguien
                        if (enviado) { File.Delete(Apppath); }

                    }
                }
            }
            catch (Exception error)
            {
                // errorlog may run while this thread still holds bloqueoLogs, which the reentrant
                // lock allows.
                errorlog("Error generando informe de copias:" + error.Message);
            }




        }

    }
}
