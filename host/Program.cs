using System;
using System.ServiceModel;
using System.Threading;

namespace ServiceInicio
{
    /// <summary>
    /// Ejemplo de alojamiento: hace la parte de IIS (Service1.svc), que no hay en este equipo.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Uri url = new Uri(args.Length > 0 ? args[0] : "http://localhost:8080/Service1.svc");
            ServiceHost host = new ServiceHost(typeof(Service1), url);
            host.AddServiceEndpoint(typeof(IService1), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("Servicio de inicios en " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
