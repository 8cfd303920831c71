using System;
using System.IO;
using Xunit;

namespace ServiceInicio.Tests
{
    public class Service1Tests
    {
        static string Ruta(string fichero) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fichero); }

        [Fact]
        public void Inicios_apunta_el_mensaje_en_el_log()
        {
            new Service1().Inicios("Gestion", "Cliente1", "arranque");
            Assert.Contains("GestionCliente1 Mensaje:arranque", File.ReadAllText(Ruta("Inicios.log")));
        }
    }
}
