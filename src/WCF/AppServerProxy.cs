/*
 * Exposes a WCF application-server client to COM callers: each public method unpacks COM variants
 * into the arrays the service contract expects, calls the same operation on the channel held in
 * `com`, and turns service errors into COMException. Callers must first call Set_Appserver to
 * create the channel and then ProgramLogin, because both steps store state (server, service, login
 * input) that InicializaServer later reuses. When some calls hit a CommunicationException (and for
 * a few, a TimeoutException), the channel is rebuilt and the login repeated through
 * InicializaServer, then the call is retried once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmAumGEBD.ServiceReference;
using System.ServiceModel;
using Midas;
using KactusDiscovery;

namespace KNmAumGEBD
{
    /// <summary>
    /// Fixed GUID so COM clients that bind to this interface keep resolving it across builds; it
    /// carries the custom operations, while the AS_* members come from IAppServer.
    /// </summary>
    [Guid("0E2C8518-D5C5-434C-B9EE-92C513B5A971")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        void Set_Appserver(string servidor, string servicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual plus the ProgId lets COM clients create the class by name and call every public
    /// member, including the IAppServer AS_* methods, through early or late binding.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), Guid("C98628E0-F197-4A89-A1B1-112738C7F13B"), ProgId("KNmAumGEBD.KNmAumGE")]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Service channel; it stays null until Set_Appserver runs, so any call before that fails
        /// inside its try block with a NullReferenceException, which the general catch rethrows as
        /// a COMException.
        /// </summary>
        IAppServerService com;

        /// <summary>
        /// Forwards a delta to the service and returns its result; only a CommunicationException
        /// triggers a reconnect and one retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value so the COM caller receives a null
                // variant instead of an empty one.
                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                // Exceptions from the retry below are outside any handler, so they reach the
                // caller unwrapped instead of as COMException.
                InicializaServer();
                var value = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (value == null)
                    return DBNull.Value;
                else
                    return value;
            }

            catch (TimeoutException exce)
            {
                // The inactivity text is appended straight after the type name with no separator,
                // e.g. "System.TimeoutException" followed by the message text.
                throw new COMException(exce.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }
            
        }

        /// <summary>
        /// Normalizes the COM arguments into the shapes the contract needs, then calls the service;
        /// both CommunicationException and TimeoutException lead to a reconnect and a single retry.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] StParams;
            // Anything that is not already an object array is wrapped in a one-element array:
            // Params "abc" becomes ["abc"], and a DBNull input (already turned into "") becomes
            // [""].
            if (Params is Object[] && !(Params is DBNull))
                StParams = (object[])Params;
            else
            {
                StParams = new object[1];
                StParams[0] = Params;
            }

            try
            {
                var value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref StParams, ref OwnerData);
                // The caller's ref Params is cleared to "" rather than receiving the StParams
                // array the service may have updated.
                Params = "";
                return value;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref StParams, ref OwnerData);
                Params = "";
                return value;
            }

            catch (TimeoutException)
            {
                InicializaServer();
                var value = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref StParams, ref OwnerData);
                Params = "";
                return value;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            
        }

        /// <summary>
        /// A non-DBNull Data value is cast straight to object[]; this cast runs before the try, so
        /// a non-array input throws InvalidCastException unwrapped. DBNull becomes [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {                        
            object[] StParams;
            if (!(Data is DBNull))
                StParams = (object[])Data;
            else
            {
                StParams = new object[1];
                StParams[0] = "";
            }

            try
            {
                // FaultException is caught before CommunicationException because it derives from
                // it; reversing the order would send service faults down the reconnect path.
                return com.AS_DataRequest(ProviderName, StParams);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, StParams);
            }
            catch (TimeoutException exce)
            {
                throw new COMException(exce.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            
        }

        /// <summary>
        /// Same error pattern as AS_DataRequest: a reconnect and one retry on
        /// CommunicationException, and a COMException for everything else.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }

            catch (TimeoutException exce)
            {
                throw new COMException(exce.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (TimeoutException exce)
            {
                throw new COMException(exce.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (TimeoutException exce)
            {
                throw new COMException(exce.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_* calls, a CommunicationException here is only wrapped in a
        /// COMException; no reconnect is attempted.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (TimeoutException exce)
            {
                throw new COMException(exce.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Text shown to COM callers when a call fails on communication or timeout, telling the
        /// user the inactivity time has been exceeded and to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input, login output, login error text and the endpoint pair, kept so
        /// InicializaServer can rebuild the channel and log in again without the caller's help.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_servidor;
        string g_servicio;

        /// <summary>
        /// Rebuilds the channel from the stored server and service, then repeats ProgramLogin with
        /// the stored input; a login result of 1 becomes a COMException carrying the service's
        /// error text. ProgramLogin returns 0 on communication or timeout errors, so those do not
        /// throw here.
        /// </summary>
        void InicializaServer()
        {            
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
            
        }

        public AppServerProxy()
        {
        }

        /// <summary>
        /// Stores the input before casting so InicializaServer can replay the same login later; a
        /// non-array input throws InvalidCastException, which is rethrown as COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] v_data_in = (object[])p_data_in;
                object[] v_data_out;
                int value = com.ProgramLogin(v_data_in, out v_data_out, out p_txtError);
                p_data_out = v_data_out;
                return value;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                // On communication or timeout failure the caller gets result 0, a boxed 0 as
                // output data and the exception message as error text instead of an exception.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }

            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }

        /// <summary>
        /// DBNull input is sent as [""]; no reconnect is tried, and communication or timeout errors
        /// reach the caller as a COMException carrying the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] v_data_in;
            if (pDataIN is DBNull)
            {
                v_data_in = new object[1];
                v_data_in[0] = "";
            }
            else
                v_data_in = (object[])pDataIN;

            try
            {
                object[] v_data_out;
                int value = com.Generic(v_data_in, out v_data_out);
                pDataOUT = v_data_out;
                return value;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's date and time; every failure becomes a COMException, with two
        /// spaces between type name and message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Passes the program code through unchanged; errors are wrapped as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array input surfaces as a
        /// COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] v_pArrPrograma = (object[])pArrPrograma;
                object[] v_data_out;
                com.BuscarPathProgramaArreglo(v_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out v_data_out);
                pDataOUT = v_data_out;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }

        /// <summary>
        /// Returns the service's integer result as is; the input must be an object array.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }

        /// <summary>
        /// Same casting and error handling as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }

        /// <summary>
        /// Reconnects and retries once on CommunicationException only; a TimeoutException is
        /// reported with the inactivity text.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            
            try
            {
                object[] d = (object[])pDataIN;

                object[] s;
                int value = com.EjecutarSQL(d, out s, out pStError);
                pDataOUT = s;
                return value;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                // The input is cast again because the variable from the try block is out of scope
                // in this handler.
                InicializaServer();
                object[] d = (object[])pDataIN;

                object[] s;
                int value = com.EjecutarSQL(d, out s, out pStError);
                pDataOUT = s;
                return value;

            }

            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Follows ProgramLogin's convention: communication or timeout errors return 0 with the
        /// message in pStError instead of throwing.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] datIn = (object[])pDataIn;
                object[] datOut;
                int value = com.Procesar(datIn, out datOut, out pStError);
                pDataOut = datOut;
                return value;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }

            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after a reconnect on both CommunicationException and TimeoutException, as
        /// AS_GetRecords does.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {

            try
            {
                object[] d = (object[])pDataIn;
                object[] s;
                int value = com.Progreso(d, out s, out pStError);
                pDataOut = s;
                return value;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }

            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] d = (object[])pDataIn;
                object[] s;
                int value = com.Progreso(d, out s, out pStError);
                pDataOut = s;
                return value;
            }

            catch (TimeoutException)
            {
                InicializaServer();
                object[] d = (object[])pDataIn;
                object[] s;
                int value = com.Progreso(d, out s, out pStError);
                pDataOut = s;
                return value;
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }      

        /// <summary>
        /// Remembers the endpoint for later reconnects and replaces the current channel; the
        /// previous channel, if any, is neither closed nor aborted here.
        /// </summary>
        public void Set_Appserver(String servidor, String servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;
            // The service contract requires a session, so a new channel is a new session, and
            // InicializaServer repeats the login on it.
            com = new ServiceWrapper<IAppServerService>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel throws if closed, so it is aborted instead; healthy channels are
        /// closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                    channel.Close();
                
            }
        }

    }

}
