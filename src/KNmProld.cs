/*
 * Implements a COM-visible object that forwards the Midas IAppServer calls and the IKNmProld calls
 * to a WCF channel held in com, and turns service exceptions into COMException for the COM caller.
 * Set_Appserver must run first to create the channel, and ProgramLogin should follow, since it
 * saves its input in g_data_in. On a CommunicationException, the AS_ methods other than
 * AS_Execute, and EjecutarSQL, call InicializaServer and then make the call once more.
 * InicializaServer rebuilds the channel from the saved g_servidor and g_puerto and replays that
 * login. AS_GetRecords and EjecutarSQL do the same on a TimeoutException. Dispose closes or aborts
 * the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmProldBD.ServiceReference;
using Midas;

namespace KNmProldBD
{
    /// <summary>
    /// COM clients find and create this class through the fixed Guid and ProgId, so changing either
    /// breaks clients already registered against them.
    /// </summary>
    [Guid("4FBF3BB3-C4BA-4D5E-87C7-AFE8235FAC5B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmProldBD.KNmProld")]
    public class KNmProld : IKNmProld, IAppServer, IDisposable
    {
        /// <summary>
        /// Follows the exception type name when a timeout is reported, and also when a
        /// communication failure is reported by the methods that do not reconnect. The COM user
        /// then sees this fixed text instead of the service's message.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current service channel. It is null until Set_Appserver runs, and is replaced, not
        /// repaired, on each reconnect. A call made before Set_Appserver fails with a
        /// NullReferenceException inside the try, and the general catch wraps it in a COMException.
        /// </summary>
        private IKNmProldWCF com;
        /// <summary>
        /// Last login input, saved by ProgramLogin so InicializaServer can log in again on a new
        /// channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output and error text of the replayed login. Only g_Txterror is read, as the
        /// message of the COMException when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Retries once after a reconnect when the channel drops. The retry sits outside the try, so
        /// a second failure reaches the COM client as a raw exception, not a COMException. A timeout
        /// is reported with no retry, because the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The FaultException catch has to stay ahead of CommunicationException, from which it
            // derives. A service-side fault is passed on with its own message and is never
            // retried.
            try
            {
                object objs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands the caller as
                // a null variant rather than an empty one.
                return objs == null ? DBNull.Value : objs;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                object objs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return objs == null ? DBNull.Value : objs;

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // COM can pass a null string, which is sent as an empty command text instead.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params is first turned into an empty string, so it ends up wrapped like any
            // single value below.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] arrParams;

            // The service takes an array, so a non-array value is wrapped in a one-element array.
            // For example, Params of DBNull becomes [""] and Params of 7 becomes [7], while an
            // object[] is sent as it is.
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object objs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is overwritten after every successful call, so the COM caller never gets
                // parameters back from this method.
                Params = "";
                return objs;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                object objs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objs;
            }
            catch (TimeoutException ex)
            {
                // Unlike most AS_ methods, a timeout here also leads to a reconnect and one more
                // call, so the same read is sent a second time.
                InicializaServer();

                object objs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return objs;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] gen;
            // Any value other than DBNull is cast to object[] before the try, so a non-array value
            // throws InvalidCastException without a COMException wrapper, and null passes on as a
            // null array. DBNull becomes the one-element array [""].
            if (!(Data is DBNull))
            {
                gen = (object[])Data;
            }
            else
            {
                gen = new object[1];
                gen[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, gen);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, gen);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_ApplyUpdates: one reconnect and one more call on a
        /// CommunicationException, and the fixed MensajeInactividad text on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Does not reconnect: a CommunicationException reaches the caller as a COMException with
        /// its own message, so the command is never sent twice by this method.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Channel failures and timeouts do not throw here. They return 1, set p_data_out to a
        /// boxed 0 and put the exception message in p_txtError, and InicializaServer reads that
        /// return value as a failed login. Faults and other exceptions become a COMException
        /// carrying only the message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so g_data_in holds the latest input even
                // when this login fails, and later reconnects replay it.
                g_data_in = p_data_in;
                object[] valores = (object[])p_data_in;
                object[] valoresRetorno;
                int resultado = com.ProgramLogin(valores, out valoresRetorno, out p_txtError);
                p_data_out = valoresRetorno;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes [""], and any other value is cast to object[] outside the try. No
        /// reconnect happens here: communication failures and timeouts both become a COMException
        /// with MensajeInactividad.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] gen;
            if (pDataIN is DBNull)
            {
                gen = new object[1];
                gen[0] = "";
            }
            else
            {
                gen = (object[])pDataIN;
            }

            try
            {
                object[] valoresRetorno;
                int resultado = com.Generic(gen, out valoresRetorno);
                pDataOUT = valoresRetorno;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// This method and the four after it do not reconnect. Communication failures and timeouts
        /// are reported as the exception type name, two spaces, then MensajeInactividad.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array input is reported as a COMException
                // that starts with the InvalidCastException type name. GenerarRMT, AsignaEmpresa
                // and EjecutarSQL cast the same way.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] valoresRetorno;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out valoresRetorno);
                pDataOUT = valoresRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] gen = (object[])pDataIN;
                return com.GenerarRMT(gen);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                object[] gen = (object[])pDataIN;
                com.AsignaEmpresa(gen);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Both a CommunicationException and a TimeoutException lead to a reconnect and one more
        /// call, so after a timeout the statement is sent again. A failed cast in the try reaches
        /// the general catch and is not retried.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] gen = (object[])pDataIN;
                object[] valoresRetorno;
                int resultado = com.EjecutarSQL(gen, out valoresRetorno, out pStError);
                pDataOUT = valoresRetorno;
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // The cast is repeated because gen is scoped to the try block.
                object[] gen = (object[])pDataIN;
                object[] valoresRetorno;
                int resultado = com.EjecutarSQL(gen, out valoresRetorno, out pStError);
                pDataOUT = valoresRetorno;
                return resultado;

            }
            catch (TimeoutException ex)
            {
                InicializaServer();

                object[] gen = (object[])pDataIN;
                object[] valoresRetorno;
                int resultado = com.EjecutarSQL(gen, out valoresRetorno, out pStError);
                pDataOUT = valoresRetorno;
                return resultado;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved arguments, then logs in on it with g_data_in. The
        /// contract requires a session, so each new channel starts a new one. It runs inside a
        /// catch block, so any COMException it throws takes the place of the original error.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);

            // A communication failure during this login also returns 1, so no retry runs on a
            // channel that is not logged in.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Aborts the previous channel and replaces com. The arguments are saved for later
        /// reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_servidor = valueA;
            g_puerto = valueB;

            // Abort tears down the old channel at once, without a close exchange, and works even
            // when that channel is faulted.
            if (com != null)
            {
                ((System.ServiceModel.IClientChannel)com).Abort();
            }
            // Nothing here logs in; InicializaServer follows this call with ProgramLogin.
            com = new ServiceWrapper<IKNmProldWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel throws on Close, so it is aborted instead. Any other state gets a
        /// normal Close that ends the session.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion
    }
}
