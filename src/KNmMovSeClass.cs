/*
 * Exposes a COM-visible object that forwards each Midas IAppServer call, and a set of extra
 * operations, to a WCF session proxy held in com. Variant-style object arguments are turned into
 * Object[] arrays before forwarding, and failures are rethrown as COMException. Set_Appserver must
 * run first to build the proxy. ProgramLogin keeps its input so InicializaServer can rebuild the
 * proxy from the stored server and service names and log in again. On a CommunicationException
 * several methods reconnect and repeat the call once, while the rest only report it.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;
namespace KNmMovSeBD
{
    /// <summary>
    /// COM-facing contract whose parameters are typed object so COM clients can pass variants; the
    /// implementing class casts or wraps them into Object[] before calling the WCF contract.
    /// </summary>
    [Guid("A8455662-29E0-4C76-8F35-C65174DD64EB")]
    [ComVisible(true)]
    public interface IKNmMovSe
    {
        /// <summary>
        /// Must be called before any other member: until then com is null, and calls end in the
        /// general catch clause as a COMException.
        /// </summary>
        void Set_Appserver(string pServidor, string pServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    /// <summary>
    /// Stateful per instance: the proxy, the last login input and the server and service names live
    /// in fields, so one instance stands for one logged-in session.
    /// </summary>
    [Guid("89235CAF-F7A3-417A-B83A-E0A4616B1AD1")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmMovSeBD.KNmMovSe")]
    public class KNmMovSe : IKNmMovSe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name on timeouts and some communication failures; some
        /// methods join the two with no separator, others with two spaces.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver, which aborts and replaces it on every call, including
        /// reconnections from InicializaServer.
        /// </summary>
        private KNmMovSeBD.ServiceReference.IKNmMovSeWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer when it logs in again on
        /// a new channel.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; it is stored but not read anywhere here.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text of a replayed login, thrown by InicializaServer when that login returns 1.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// The server and service names kept by Set_Appserver so a reconnection can rebuild the
        /// same endpoint.
        /// </summary>
        private string g_Servidor;
        private string g_Servicio;

       
        /// <summary>
        /// A null result is mapped to DBNull.Value so the COM caller receives a database null
        /// variant. On a CommunicationException the session is rebuilt and the update sent once
        /// more.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object rpta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rpta == null) { return System.DBNull.Value; }
                else return rpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // An exception thrown inside this catch block, by the reconnection or the repeated
                // call, is not caught by the sibling catch clauses below, so it reaches the caller
                // unwrapped.
                InicializaServer();
                Object rpta = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rpta == null) { return System.DBNull.Value; }
                else return rpta;
            }
            catch (System.TimeoutException ex)
            {
                // The server may have applied the delta before the reply was lost, so it is not
                // sent again: the session is rebuilt and the failure reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        /// <summary>
        /// Normalises COM input before forwarding: a null CommandText becomes "", and Params always
        /// reaches the service as an array. For example, Params = 5 is sent as {5}, and DBNull is
        /// sent as {""}.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull cannot be placed in the request as is, so it becomes "" and is wrapped below
            // into a one-element array.
            if (Params is System.DBNull) Params = "";
            Object[] parametros;
            if (Params is Object[])
            {
                parametros = (Object[])Params;
            }
            else
            {
                parametros = new Object[1];
                parametros[0] = Params;
            }

            try
            {
                Object rpta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // After the call Params is cleared to "". The array the service may return through
                // parametros is not copied back to the caller.
                Params = "";
                return rpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                Object rpta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return rpta;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                Object rpta = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return rpta;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}. Any other value is cast to Object[] before the try block, so a
        /// non-array argument raises InvalidCastException without COMException wrapping.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            Object[] pData;
            if (!(Data is System.DBNull))
            {
                pData = (Object[])Data;
            }
            else
            {
                pData = new Object[1];
                pData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Reconnects once and repeats the request. A second failure propagates unwrapped
                // from this catch block.
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout here is reported without rebuilding the session, so the next call
                // still uses the same proxy.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so it only forwards the call and maps failures; a communication
        /// failure reconnects and asks once more.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference both ways, so any value the service returns replaces the
        /// caller's.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are passed through unchanged; the retry after reconnection behaves
        /// as in AS_GetParams.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer methods, a communication failure is never retried and only
        /// its message is rethrown.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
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
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        /// <summary>
        /// Returns the service's login result. A communication failure or timeout is reported as 1
        /// with p_data_out set to a boxed 0, and other failures are thrown.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed login leaves this input ready for later
                // reconnections.
                g_data_in = p_data_in;
                Object[] pDataOUT;
                // The cast is inside the try block, so a non-array input ends in the general catch
                // clause as a COMException.
                int rpta = com.ProgramLogin((Object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return rpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A connection failure during login is returned as the value 1 with the message in
                // p_txtError, not thrown, so InicializaServer also treats it as a failure.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
               
                // Handled like a communication failure so that InicializaServer stops on it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception e)
            {
                // Only the message is used here, without the exception type name that the other
                // methods prepend.
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}. Other values are cast before the try block, so a non-array input
        /// raises InvalidCastException without wrapping. Communication failures do not reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] pData;
            if (pDataIN is System.DBNull)
            {
                pData = new Object[1];
                pData[0] = "";
            }
            else
            {
                pData = (Object[])pDataIN;
            }
            try
            {
                Object[] pDataOUT2;
                int rpta = com.Generic(pData, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return rpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Every failure except a FaultException is reported as
        /// the exception type name, two spaces and a message.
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Forwards a single string and has no reconnect path; both communication failures and
        /// timeouts become a COMException.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// The cast of pArrPrograma is inside the try block, so a non-array argument becomes a
        /// COMException through the general catch clause.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,  out object pDataOUT)
        {
            try
            {
                Object[] pDataOUT2;
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged; the argument cast and the error mapping
        /// behave as in BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// No result is returned, so a caller learns of failure only through the COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// A communication failure reconnects and runs the statement once more. A second failure,
        /// or a non-array pDataIN on the retry, propagates unwrapped from the catch block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] pDataOUT2;
                int rpta = com.EjecutarSQL((Object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return rpta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The out parameters are assigned again on the retry path.
                Object[] pDataOUT2;
                int rpta = com.EjecutarSQL((Object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return rpta;
            }
            catch (System.TimeoutException ex)
            {
                // The statement may have run before the reply was lost, so it is not run again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The order matters: the proxy is rebuilt first because ProgramLogin calls through com.
        /// ProgramLogin then replays g_data_in, which it also reassigns to the same value.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Servicio);
            // Only the value 1 is checked, so any other return code lets the caller go on to
            // repeat its request. A failure that ProgramLogin throws as a COMException passes
            // straight out.
            int ValorRetorno = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A login result of 1 aborts the retry, and its error text is surfaced as a
            // COMException.
            if (ValorRetorno == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The names are stored before the proxy is built, so InicializaServer reuses them even if
        /// building the proxy throws.
        /// </summary>
        public void Set_Appserver(string pServidor, string pServicio)
        {
            g_Servidor = pServidor;
            g_Servicio = pServicio;
            // Each call replaces the proxy, and the previous channel is aborted here.
            if (com != null) ((IClientChannel)com).Abort();
            // The new proxy is the Channel of a wrapper built from the two arguments; the cast
            // above and in Dispose relies on it implementing IClientChannel.
            com = new KactusDiscovery.ServiceWrapper<KNmMovSeBD.ServiceReference.IKNmMovSeWCF>(pServidor, pServicio).Channel;
            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted instead; any other
        /// state is closed. When com is null nothing is done.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                
                channel.Close();
            }
        }
    }
}
