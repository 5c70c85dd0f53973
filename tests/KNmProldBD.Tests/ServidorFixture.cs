using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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

        /// <summary>
        /// Makes the client's next call time out unless the server answers within 100 ms: sets the
        /// operation timeout of KNmProld's channel.
        /// </summary>
        public static void AgotarEspera(KNmProld cliente)
        {
            FieldInfo com = typeof(KNmProld).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IContextChannel)com.GetValue(cliente)).OperationTimeout = TimeSpan.FromMilliseconds(100);
        }

        public void Dispose()
        {
            host.Close();
        }
    }
}
