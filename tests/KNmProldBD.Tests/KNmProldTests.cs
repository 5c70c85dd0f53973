using System;
using System.Runtime.InteropServices;
using AppServer;
using KNmProldBD;
using Xunit;

namespace KNmProldBD.Tests
{
    public class KNmProldTests : IClassFixture<ServidorFixture>
    {
        private readonly ServidorFixture servidor;

        public KNmProldTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYClave_RechazaClaveVacia()
        {
            KNmProld cliente = new KNmProld();
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
            object datos;
            string error;

            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Contains("clave", error);

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void Falla_AntesDeProgramLogin_LlegaComoCOMExceptionConSuTexto()
        {
            KNmProld cliente = new KNmProld();
            cliente.Set_Appserver("localhost", servidor.Puerto.ToString());

            COMException ex = Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { "a" }));
            Assert.Contains("Debe ingresar con ProgramLogin", ex.Message);
        }

        [Fact]
        public void Reconexion_EjecutarSQLIngresaDeNuevo_GenericInforma()
        {
            int puerto = ServidorFixture.PuertoLibre();
            System.ServiceModel.ServiceHost host = KNmProldWCF.Abrir(puerto);
            KNmProld reconecta = ServidorFixture.Ingresar(puerto);
            KNmProld informa = ServidorFixture.Ingresar(puerto);
            host.Close();
            host = KNmProldWCF.Abrir(puerto);
            try
            {
                object datos;
                string error;
                Assert.Equal(0, reconecta.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);

                COMException ex = Assert.Throws<COMException>(() => informa.Generic(new object[] { "a" }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
