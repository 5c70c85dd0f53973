/*
 * Exercises KNmProld end to end against KNmProldWCF, which ServidorFixture hosts in-process on a
 * free loopback port, so each assertion checks what the client returns after a real net.tcp round
 * trip. Most tests log in through ServidorFixture.Ingresar as "ana", and that name is the first
 * element Generic echoes back. The expected values follow from how KNmProldWCF answers: it echoes
 * its input, stores it per session, or joins it into a string. The assertions rely on each new
 * KNmProld starting with empty session data, and they expect server faults, timeouts and a closed
 * channel to surface as COMException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using Xunit;

namespace KNmProldBD.Tests
{
    /// <summary>
    /// Each test does what the COM client does: creates KNmProld, Set_Appserver, ProgramLogin, the
    /// member under test, and releases the object.
    /// </summary>
    public class KNmProldTests : IClassFixture<ServidorFixture>
    {
        /// <summary>
        /// IClassFixture gives every test in this class the same fixture instance, so one server
        /// and one port serve them all.
        /// </summary>
        private readonly ServidorFixture servidor;

        public KNmProldTests(ServidorFixture servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaUsuarioYClave_RechazaClaveVacia()
        {
            using (KNmProld cliente = new KNmProld())
            {
                cliente.Set_Appserver("localhost", servidor.Puerto.ToString());
                object datos;
                string error;

                // An empty password makes the service return 1 with "Usuario y clave son
                // obligatorios", which contains "clave".
                Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                Assert.Contains("clave", error);

                // A second login on the same client succeeds; the service answers pDataOUT =
                // {usuario}, so datos is {"ana"} and error is "".
                Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.Equal(new object[] { "ana" }, (object[])datos);
                Assert.Equal("", error);
            }
        }

        /// <summary>
        /// Takes the place of Console.Out while the in-process stand-in prints a call: each line
        /// waits half a second, so the server answers after the client's call has timed out.
        /// </summary>
        private class SalidaLenta : StringWriter
        {
            public override void WriteLine(string value)
            {
                // KNmProldWCF.Registrar prints the call line before it does any work, so this 500
                // ms sleep holds up the server well past the 100 ms timeout that AgotarEspera
                // sets.
                Thread.Sleep(500);
                base.WriteLine(value);
            }
        }

        [Fact]
        public void ProveedorEscrituras_ApplyUpdatesGuardaYDevuelveDBNull_ExecuteGuardaParams()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                int errores;
                object propietario = "";

                // The service returns null with ErrorCount 0; the test expects KNmProld to hand
                // that null back as DBNull.Value.
                object resultado = cliente.AS_ApplyUpdates("clientes", new byte[] { 1, 2, 3 }, -1, out errores, ref propietario);
                Assert.Equal(DBNull.Value, resultado);
                Assert.Equal(0, errores);

                object parametros = "p1";
                // AS_Execute stores Params under the provider name in the session, and
                // AS_GetParams reads it back, so "p1" makes the round trip.
                cliente.AS_Execute("clientes", "UPDATE clientes SET activo = 1", ref parametros, ref propietario);
                Assert.Equal("p1", cliente.AS_GetParams("clientes", ref propietario));

                // The stand-in stores this delta after the call has timed out, so it is reported
                // and not sent again.
                TextWriter salida = Console.Out;
                // Console.Out is process-wide, so the server's print of the next call goes through
                // SalidaLenta; the finally block restores it for the tests that follow.
                Console.SetOut(new SalidaLenta());
                try
                {
                    // This sets the operation timeout on KNmProld's private "com" channel to 100
                    // ms.
                    ServidorFixture.AgotarEspera(cliente);
                    COMException ex = Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("clientes", new byte[] { 4 }, -1, out errores, ref propietario));
                    Assert.StartsWith("System.TimeoutException", ex.Message);
                }
                finally
                {
                    Console.SetOut(salida);
                }
            }
        }

        [Fact]
        public void ProveedorLecturas_ConviertenLoQueEnvian()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                int errores;
                int registros;
                object propietario = "";
                object parametros = DBNull.Value;

                // No delta has been stored under "clientes" in this new session, so the service
                // returns null and RecsOut 0; GetParams is null because nothing was executed yet.
                Assert.Null(cliente.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref propietario));
                Assert.Equal(0, registros);
                Assert.Null(cliente.AS_GetParams("clientes", ref propietario));

                // After byte[]{7} is stored, GetRecords returns it with RecsOut 1. The service
                // never assigns Params, yet the test expects the by-ref "valor" to come back as
                // "".
                cliente.AS_ApplyUpdates("clientes", new byte[] { 7 }, -1, out errores, ref propietario);
                parametros = "valor";
                Assert.Equal(new byte[] { 7 }, cliente.AS_GetRecords("clientes", -1, out registros, 0, "SELECT *", ref parametros, ref propietario));
                Assert.Equal(1, registros);
                Assert.Equal("", parametros);

                // The service joins the session's stored provider names with commas, and only
                // "clientes" was stored.
                Assert.Equal("clientes", cliente.AS_GetProviderNames());
                Assert.Equal("a,b", cliente.AS_DataRequest("clientes", new object[] { "a", "b" }));
                // {"a","b"} joins to "a,b"; DBNull.Value is expected to reach the service as an
                // empty array, which joins to "".
                Assert.Equal("", cliente.AS_DataRequest("clientes", DBNull.Value));
                // RowRequest hands the row back unchanged.
                Assert.Equal("fila", cliente.AS_RowRequest("clientes", "fila", 0, ref propietario));
            }
        }

        [Fact]
        public void Generic_EnviaElArregloODBNullComoVacio()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                object datos;

                // Generic returns the input length, 2, and answers {usuario, empresa} followed by
                // the input; empresa is still null because AsignaEmpresa was not called in this
                // session.
                Assert.Equal(2, cliente.Generic(new object[] { "consulta", 5 }, out datos));
                Assert.Equal(new object[] { "ana", null, "consulta", 5 }, (object[])datos);

                // DBNull.Value is expected to arrive as the one-element array {""}, so the length
                // is 1 and the answer is {"ana", null, ""}.
                Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "ana", null, "" }, (object[])datos);
            }
        }

        [Fact]
        public void AsignaEmpresa_LaSesionLaConserva()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                object datos;

                // The session keeps pDataIN[0] as empresa, and Generic places empresa at index 1
                // of its answer.
                cliente.AsignaEmpresa(new object[] { "EMP01" });
                cliente.Generic(new object[] { "x" }, out datos);
                Assert.Equal("EMP01", ((object[])datos)[1]);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                // The service returns DateTime.Now from the same machine, so a one-minute window
                // on either side is enough.
                Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidorConElPrograma()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                TextWriter salida = Console.Out;
                StringWriter capturada = new StringWriter();
                // The service shows ActualizarSalidas only by printing, so the test captures
                // Console.Out to see that the call arrived with the program code and the logged-in
                // user.
                Console.SetOut(capturada);
                try
                {
                    cliente.ActualizarSalidas("NM0001");
                }
                finally
                {
                    Console.SetOut(salida);
                }
                Assert.Contains("Salida del programa NM0001 para ana", capturada.ToString());
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaRutaPorPrograma()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                object rutas;

                // Each program becomes tipo/usuario/programa?params, so "NM0001" with "A", "ana"
                // and "p=1" gives "A/ana/NM0001?p=1".
                cliente.BuscarPathProgramaArreglo(new object[] { "NM0001", "NM0002" }, "p=1", "A", "ana", out rutas);
                Assert.Equal(new object[] { "A/ana/NM0001?p=1", "A/ana/NM0002?p=1" }, (object[])rutas);
            }
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                // GenerarRMT answers with the length of the array it receives: 3.
                Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveDatos_SentenciaVaciaDevuelveError()
        {
            using (KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto))
            {
                object datos;
                string error;

                // A first element that is a non-blank string makes EjecutarSQL return 0 and echo
                // the input.
                Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1", 2 }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 1", 2 }, (object[])datos);
                Assert.Equal("", error);

                // " " is whitespace only, so the service returns 1 with its empty-statement
                // message.
                Assert.Equal(1, cliente.EjecutarSQL(new object[] { " " }, out datos, out error));
                Assert.Equal("La sentencia SQL esta vacia", error);
            }
        }

        [Fact]
        public void Falla_AntesDeProgramLogin_LlegaComoCOMExceptionConSuTexto()
        {
            using (KNmProld cliente = new KNmProld())
            {
                cliente.Set_Appserver("localhost", servidor.Puerto.ToString());

                // Without ProgramLogin, Registrar throws a FaultException whose text begins "Debe
                // ingresar con ProgramLogin"; the test expects that text inside the COMException.
                COMException ex = Assert.Throws<COMException>(() => cliente.GenerarRMT(new object[] { "a" }));
                Assert.Contains("Debe ingresar con ProgramLogin", ex.Message);
            }
        }

        /// <summary>
        /// The stand-in is restarted on the same port, so every session the clients had is gone.
        /// </summary>
        [Fact]
        public void Reconexion_EjecutarSQLIngresaDeNuevo_LosDemasInforman()
        {
            // This test uses its own port and host so that restarting the server does not disturb
            // the shared fixture.
            int puerto = ServidorFixture.PuertoLibre();
            ServiceHost host = KNmProldWCF.Abrir(puerto);
            KNmProld reconecta = ServidorFixture.Ingresar(puerto);
            KNmProld informa = ServidorFixture.Ingresar(puerto);
            KNmProld ejecuta = ServidorFixture.Ingresar(puerto);
            // Closing and reopening the host drops every session, while the three clients still
            // hold their channels.
            host.Close();
            host = KNmProldWCF.Abrir(puerto);
            try
            {
                object datos;
                string error;
                // The test expects EjecutarSQL to log in again and repeat the call, so the new
                // session has a user and echoes {"SELECT 1"}.
                Assert.Equal(0, reconecta.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);

                // Generic is expected not to log in again but to report the lost session with this
                // text.
                COMException ex = Assert.Throws<COMException>(() => informa.Generic(new object[] { "a" }, out datos));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

                object parametros = "p1";
                object propietario = "";
                Assert.Throws<COMException>(() => ejecuta.AS_Execute("clientes", "DELETE FROM clientes", ref parametros, ref propietario));
            }
            finally
            {
                reconecta.Dispose();
                host.Close();
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmProld cliente = ServidorFixture.Ingresar(servidor.Puerto);
            object datos;

            cliente.Dispose();
            // Once Dispose has closed the channel, any further call is expected to fail with a
            // COMException.
            Assert.Throws<COMException>(() => cliente.Generic(new object[] { "a" }, out datos));
        }
    }
}
