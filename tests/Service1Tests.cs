using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceInicio.Tests
{
    // Necesitan los sustitutos de stubs/start.sh: SQL Server (sobre PostgreSQL) y el correo en /tmp/ServiceInicio/correo
    public class Service1Tests
    {
        static string Ruta(string fichero) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fichero); }

        static string Nuevo(string prefijo) { return prefijo + Guid.NewGuid().ToString("N").Substring(0, 12); }

        static LicenciasDataClassesDataContext Licencias() { return new LicenciasDataClassesDataContext(new CadenaConexion().cCadena); }

        // Los mensajes que han llegado al sustituto del servidor de correo con ese asunto
        static string[] Correos(string asunto)
        {
            return Directory.GetFiles("/tmp/ServiceInicio/correo/new").Select(File.ReadAllText)
                .Where(m => m.Contains("Subject: " + asunto + "\n") || m.Contains("Subject: " + asunto + "\r\n")).ToArray();
        }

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
            Assert.Equal(30, new Service1().LicenciaDias(pc, "Gestion"));

            var db = Licencias();
            Licencias licen = db.Licencias.Single(l => l.nomPc == pc && l.app == "Gestion");
            Assert.Equal(30, Math.Round((licen.fechaFin - licen.fechaIni).TotalDays, 3));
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
            Assert.False(Licencias().Licencias.Any(l => l.app == app || l.nomPc == pc));
        }

        [Fact]
        public void ActivLicencia_guarda_la_empresa_y_avisa_a_soporte()
        {
            string pc = Nuevo("PC"), empresa = Nuevo("Empresa");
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
            Assert.Equal("S", new Service1().ActivLicencia(pc, "Gestion", empresa));
            Assert.False(Licencias().Licencias.Any(l => l.nomPc == pc));
            Assert.Empty(Correos("Renovar licencia a " + empresa));
        }

        [Fact]
        public void Con_el_login_rechazado_el_error_va_al_log_y_no_hay_licencia()
        {
            string conexion = File.ReadAllText(Ruta("Conexion.dat"));
            File.Delete(Ruta("Inicios.log"));
            try
            {
                File.WriteAllText(Ruta("Conexion.dat"), conexion.Replace("\ninicios\ninicios", "\ninicios\notra"));
                Assert.Equal(0, new Service1().LicenciaDias(Nuevo("PC"), "Gestion"));
                Assert.Equal("N", new Service1().ActivLicencia(Nuevo("PC"), "Gestion", "Acme"));
            }
            finally
            {
                File.WriteAllText(Ruta("Conexion.dat"), conexion);
            }
            Assert.Contains("Login failed for user 'inicios'", File.ReadAllText(Ruta("Inicios.log")));
        }
    }
}
