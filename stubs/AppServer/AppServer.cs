// Stand-in for the application server that KNmProld talks to: each session answers from what it sent, and every call is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmProldBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per client session: the login, the company and the providers' data live here.
    /// Faults carry their text to the client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmProldWCF : IKNmProldWCF
    {
        private string usuario;
        private object empresa;
        private readonly Dictionary<string, object> datos = new Dictionary<string, object>();
        private readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Abrir(puerto);
            Console.WriteLine("Servidor escuchando en " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on net.tcp://localhost:{puerto}/IKNmProldWCF.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmProldWCF), new Uri("net.tcp://localhost:" + puerto + "/"));
            host.AddServiceEndpoint(typeof(IKNmProldWCF), new NetTcpBinding(SecurityMode.None), "IKNmProldWCF");
            host.Open();
            return host;
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            if (arreglo != null)
            {
                return "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
            }
            byte[] bytes = valor as byte[];
            if (bytes != null)
            {
                return BitConverter.ToString(bytes);
            }
            return valor == null ? "null" : valor.ToString();
        }

        private void Registrar(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (usuario == null)
            {
                throw new FaultException("Debe ingresar con ProgramLogin antes de llamar " + operacion);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string clave = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            Console.WriteLine("ProgramLogin(" + usuarioIN + ", " + (string.IsNullOrEmpty(clave) ? "" : "***") + ")");
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(usuarioIN) || string.IsNullOrEmpty(clave))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
            Console.WriteLine("Salida del programa " + pStCodProg + " para " + usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            pDataOUT = new object[0];
            if (string.IsNullOrWhiteSpace(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object registros;
            datos.TryGetValue(ProviderName, out registros);
            RecsOut = registros == null ? 0 : 1;
            return registros;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return string.Join(",", datos.Keys);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            parametros[ProviderName] = Params;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName, OwnerData);
            object valor;
            parametros.TryGetValue(ProviderName, out valor);
            return valor;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }
    }
}
