/*
 * These xUnit tests call Service1 methods directly and check what they leave behind: rows read
 * through the LINQ to SQL data contexts, log files in the test's base directory, uploaded files
 * under /tmp/ServiceInicio/PruebasBackups, and mail files in /tmp/ServiceInicio/correo/new. Every
 * pc, company and user name comes from Nuevo, so each lookup sees only the rows its own test
 * created, even after earlier runs. Parallel execution is turned off because the tests share the
 * log files, the mail folder and Conexion.dat, and one test rewrites Conexion.dat while it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceInicio.Tests
{
    // Necesitan los sustitutos de stubs/start.sh: SQL Server (sobre PostgreSQL) y el correo en /tmp/ServiceInicio/correo
    public class Service1Tests
    {
        static string Ruta(string fichero) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fichero); }

        /// <summary>
        /// Adds the first 12 hex digits of a dash-free GUID to the prefix, so Nuevo("PC") gives a
        /// 14-character name that is new on each call.
        /// </summary>
        static string Nuevo(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 12); }

        static LicenciasDataClassesDataContext Licencias() { return new LicenciasDataClassesDataContext(new CadenaConexion().cCadena); }

        // Los mensajes que han llegado al sustituto del servidor de correo con ese asunto, con el cuerpo ya decodificado
        static string[] Correos(string asunto)
        {
            // Keeps every mail file with an exact "Subject: asunto" header line. For a base64
            // message, it appends the decoded text of everything after the first blank line to the
            // raw message, so a single Contains can match both headers and body. This assumes the
            // whole rest of such a message is base64, because Convert.FromBase64String throws
            // otherwise.
            return Directory.GetFiles("/tmp/ServiceInicio/correo/new").Select(File.ReadAllText)
                .Where(m => m.Contains("Subject: " + asunto + "\n"))
                .Select(m => m.Contains("Content-Transfer-Encoding: base64")
                    ? m + Encoding.UTF8.GetString(Convert.FromBase64String(m.Substring(m.IndexOf("\n\n") + 2))) : m).ToArray();
        }

        // Un usuario de upload nuevo en UsusUpload
        static string Usuario(string bloqueado)
        {
            // The bloqueado flag is "S" for a blocked user and "N" for an allowed one, as the
            // upload tests use it.
            string usuario = Nuevo("Usu");
            var db = new UsusUploadDataClassesDataContext(new CadenaConexion().cCadena);
            db.UsusUpload.InsertOnSubmit(new UsusUpload { claveUsuario = usuario, empresa = "Acme", bloqueado = bloqueado });
            db.SubmitChanges();
            return usuario;
        }

        static string Subido(string usuario, string fichero) { return "/tmp/ServiceInicio/PruebasBackups/" + usuario + "/" + fichero; }

        [Fact]
        public void Inicios_apunta_el_mensaje_en_el_log()
        {
            new Service1().Inicios("Gestion", "Cliente1", "arranque");
            Assert.Contains("GestionCliente1 Mensaje:arranque", File.ReadAllText(Ruta("Inicios.log")));
        }

        [Fact]
        public void LicenciaDias_crea_una_de_prueba_de_30_dias_y_luego_cuenta_los_que_quedan()
        {
            string pc = Nuevo("PC");
            // A pc with no licence row gets a new trial licence, and the first call reports its 30
            // days.
            Assert.Equal(30, new Service1().LicenciaDias(pc, "Gestion"));

            var db = Licencias();
            Licencias licen = db.Licencias.Single(l => l.nomPc == pc && l.app == "Gestion");
            // Rounding to three decimals lets the check pass despite the sub-second gap between
            // the stored start and end times.
            Assert.Equal(30, Math.Round((licen.fechaFin - licen.fechaIni).TotalDays, 3));
            // The extra hour keeps more than ten whole days remaining while the next call runs,
            // and that call is expected to return exactly 10.
            licen.fechaFin = DateTime.Now.AddDays(10).AddHours(1);
            db.SubmitChanges();

            Assert.Equal(10, new Service1().LicenciaDias(pc, "Gestion"));
        }

        [Fact]
        public void LicenciaDias_sin_pc_o_app_da_0_y_no_crea_nada()
        {
            string pc = Nuevo("PC"), app = Nuevo("App");
            Assert.Equal(0, new Service1().LicenciaDias("", app));
            Assert.Equal(0, new Service1().LicenciaDias(pc, ""));
            // Because the names are new, any matching row could only have been created by the two
            // calls above.
            Assert.False(Licencias().Licencias.Any(l => l.app == app || l.nomPc == pc));
        }

        [Fact]
        public void ActivLicencia_guarda_la_empresa_y_avisa_a_soporte()
        {
            string pc = Nuevo("PC"), empresa = Nuevo("Empresa");
            // Creates the licence row first, so ActivLicencia has a row to update and a mail to
            // send.
            new Service1().LicenciaDias(pc, "Gestion");

            Assert.Equal("S", new Service1().ActivLicencia(pc, "Gestion", empresa));

            Assert.Equal(empresa, Licencias().Licencias.Single(l => l.nomPc == pc).empresa);
            string correo = Assert.Single(Correos("Renovar licencia a " + empresa));
            Assert.Contains("To: soporte@mail.example", correo);
        }

        [Fact]
        public void ActivLicencia_de_un_pc_sin_licencia_no_cambia_nada()
        {
            string pc = Nuevo("PC"), empresa = Nuevo("Empresa");
            // The reply is "S" even though there is no row to change, and the next two assertions
            // check that nothing was written or mailed.
            Assert.Equal("S", new Service1().ActivLicencia(pc, "Gestion", empresa));
            Assert.False(Licencias().Licencias.Any(l => l.nomPc == pc));
            Assert.Empty(Correos("Renovar licencia a " + empresa));
        }

        [Fact]
        public void Con_el_login_rechazado_el_error_va_al_log_y_no_hay_licencia()
        {
            string conexion = File.ReadAllText(Ruta("Conexion.dat"));
            // Deleting the log means the final assertion can only match entries written during
            // this test.
            File.Delete(Ruta("Inicios.log"));
            try
            {
                File.WriteAllText(Ruta("Conexion.dat"), conexion.Replace("\ninicios\ninicios", "\ninicios\notra"));
                Assert.Equal(0, new Service1().LicenciaDias(Nuevo("PC"), "Gestion"));
                Assert.Equal("N", new Service1().ActivLicencia(Nuevo("PC"), "Gestion", "Acme"));
            }
            finally
            {
                // Restores the original file even if an assertion fails, so later tests can still
                // connect.
                File.WriteAllText(Ruta("Conexion.dat"), conexion);
            }
            Assert.Contains("Login failed for user 'inicios'", File.ReadAllText(Ruta("Inicios.log")));
        }

        [Fact]
        public void UploadFile_guarda_el_fichero_del_usuario_y_lo_apunta()
        {
            string usuario = Usuario("N");
            byte[] datos = Encoding.UTF8.GetBytes("copia " + usuario);

            Assert.Equal("OK", new Service1().UploadFile(datos, "copia.bak", usuario));

            Assert.Equal(datos, File.ReadAllBytes(Subido(usuario, "copia.bak")));
            Assert.Contains("Fichero:copia.bak Usuario:" + usuario + " Trasmision ->OK", File.ReadAllText(Ruta("DocBackup.log")));
            // Con la ruta del cliente, el fichero queda igual en la carpeta del usuario
            Assert.Equal("OK", new Service1().UploadFile(datos, @"C:\Copias\cliente.bak", usuario));
            Assert.Equal(datos, File.ReadAllBytes(Subido(usuario, "cliente.bak")));
        }

        [Fact]
        public void UploadFile_de_un_usuario_bloqueado_o_desconocido_falla_y_se_avisa_del_error()
        {
            string bloqueado = Usuario("S"), desconocido = Nuevo("Usu");

            Assert.Equal("FALLO", new Service1().UploadFile(new byte[] { 1 }, "copia.bak", bloqueado));
            Assert.Equal("FALLO", new Service1().UploadFile(new byte[] { 1 }, "copia.bak", desconocido));

            // Nothing is written for a blocked user, and both refusals must appear in Error.log.
            Assert.False(File.Exists(Subido(bloqueado, "copia.bak")));
            string errores = File.ReadAllText(Ruta("Error.log"));
            Assert.Contains("El usuario:" + bloqueado + ", de upload esta bloqueado", errores);
            Assert.Contains("El usuario:" + desconocido + ", de upload no existe", errores);
            Assert.Contains(Correos("Informe Errores Servicio Inicios"), m => m.Contains("To: soporte@mail.example") && m.Contains(desconocido));
        }

        [Fact]
        public void UploadFilePart_junta_las_partes_en_orden_y_la_primera_quita_el_fichero_anterior()
        {
            string usuario = Usuario("N");
            Directory.CreateDirectory(Path.GetDirectoryName(Subido(usuario, "partes.bak")));
            // This pre-existing file shows that a first part replaces an older file instead of
            // appending to it.
            File.WriteAllText(Subido(usuario, "partes.bak"), "anterior");
            var servicio = new Service1();

            // The flags mark the first and last part. Every part before the last answers
            // "PENDIENTE", and only the last answers "OK".
            Assert.Equal("PENDIENTE", servicio.UploadFilePart(new byte[] { 1, 2 }, "partes.bak", usuario, true, false));
            Assert.Equal("PENDIENTE", servicio.UploadFilePart(new byte[] { 3 }, "partes.bak", usuario, false, false));
            Assert.Equal("OK", servicio.UploadFilePart(new byte[] { 4, 5 }, "partes.bak", usuario, false, true));

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(Subido(usuario, "partes.bak")));
            // Con la ruta del cliente, la primera parte quita el fichero de la carpeta del usuario y se escribe en él
            Assert.Equal("OK", servicio.UploadFilePart(new byte[] { 6 }, @"C:\Copias\partes.bak", usuario, true, true));
            Assert.Equal(new byte[] { 6 }, File.ReadAllBytes(Subido(usuario, "partes.bak")));
            // A blocked user gets this specific message from UploadFilePart, unlike the plain
            // "FALLO" from UploadFile.
            Assert.Equal("FALLO - Usuario sin permiso", servicio.UploadFilePart(new byte[] { 1 }, "partes.bak", Usuario("S"), true, true));
        }

        [Fact]
        public void El_informe_de_copias_pasado_de_20000_bytes_se_manda_a_soporte_y_tecnico_y_se_borra()
        {
            string marca = Nuevo("Informe");
            // The marker plus 20000 'x' characters pushes the log past 20000 bytes. Any upload
            // should then mail the log to both addresses and delete the file.
            File.WriteAllText(Ruta("DocBackup.log"), marca + new string('x', 20000));

            new Service1().UploadFile(new byte[] { 1 }, "copia.bak", Usuario("N"));

            Assert.False(File.Exists(Ruta("DocBackup.log")));
            var correos = Correos("Informe Backup SQL").Where(m => m.Contains(marca)).ToArray();
            Assert.Contains(correos, m => m.Contains("To: soporte@mail.example"));
            Assert.Contains(correos, m => m.Contains("To: tecnico@mail.example"));
        }
    }
}
