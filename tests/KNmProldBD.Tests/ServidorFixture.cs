using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmProldBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server in-process on a free loopback port.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public readonly int Puerto = PuertoLibre();
        private readonly ServiceHost host;

        public ServidorFixture()
        {
            host = KNmProldWCF.Abrir(Puerto);
        }

        public static int PuertoLibre()
        {
            TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
            oyente.Start();
            int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
            oyente.Stop();
            return puerto;
        }

        /// <summary>
        /// What the COM client does first: create KNmProld, point it at the server and log in.
        /// </summary>
        public static KNmProld Ingresar(int puerto)
        {
            KNmProld cliente = new KNmProld();
            cliente.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return cliente;
        }

        public void Dispose()
        {
            host.Close();
        }
    }
}
