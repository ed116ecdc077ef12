using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;

namespace KBiEdfamBD
{
    /// <summary>
    /// COM entry point for the desktop client. Every call goes through the channel in com, which
    /// stays null until Set_Appserver runs. A call made before that fails with a
    /// NullReferenceException, and the last catch reports it as a COMException.
    /// </summary>
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("D9F65855-FDC5-44A8-9D49-3BBC4CEC1394")]
    [ProgIdAttribute("KBiEdfamBD.KBiEdfam")]
    public class KBiEdfam : IKBiEdfam, IAppServer, IDisposable
    {
        /// <summary>
        /// Text shown for dropped connections and timeouts, added after the exception type name. It
        /// is Spanish on purpose because the client shows it to the user as it is.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KBiEdfam()
        {
        }

        ///Miembros
        KBiEdfamBD.ServiceReference.IAppServerWcf com;
        /// <summary>
        /// Dropped connections get exactly one reconnect and one retry. If the retry
        /// throws, that exception leaves the method unwrapped, because it is raised inside a catch
        /// block.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ldData;
            try
            {
                // A null reply is returned as DBNull so the COM caller receives a variant rather
                // than a missing value.
                ldData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // Si la función no retornó ningún valor, se hace inválido (variant vacío).
                if (ldData == null) 
                    return System.DBNull.Value;
                else
                    return ldData;
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // FaultException derives from CommunicationException, so its catch must stay above
                // this one. Otherwise a server-side error would cause a reconnect and resend the
                // updates.
                InicializaServer();
                ldData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ldData == null)
                    return System.DBNull.Value;
                else
                    return ldData;
            }
            catch (TimeoutException te)
            {
                // Timeouts are not retried: the server may still be applying the delta, and a resend
                // would apply it twice.
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // The type name is put before the message so the client can tell local failures
                // apart from server faults, which carry only the message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract takes a string and an object array, so null and DBNull are turned into
            // an empty string before the call.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            // A single scalar parameter, including the empty string set above, is sent as a
            // one-element array. For example, DBNull becomes { "" }.
            object[] aData;
            if (Params is object[])
                aData = (object[]) Params;
            else
            {
                aData = new object[] { Params };
            }

            object ldData;

            try
            {
                ldData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aData, ref OwnerData);
                // Params is cleared after the call, so any changes the server makes to aData are
                // not passed back to the caller.
                Params = "";
                return ldData;
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                ldData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aData, ref OwnerData);
                Params = "";
                return ldData;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ldData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aData, ref OwnerData);
                Params = "";
                return ldData;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }
        /// <summary>
        /// Anything other than DBNull must already be an object array. The cast runs before the
        /// try, so a wrong type reaches COM as an InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aData;
            if (!(Data is System.DBNull))
                aData = (object[])Data;
            else
                aData = new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Se ha producido un error al intentar acceder al servidor.
                // A veces esto es solo por un timeout y vamos a reintentar que es posible que funcione solo, establecemos nuevamente la variable COM y reintentamos.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (TimeoutException te)
            {
                // Here timeouts are not retried. Only dropped connections reconnect.
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Se ha producido un error al intentar acceder al servidor.
                // A veces esto es solo por un timeout y vamos a reintentar que es posible que funcione solo, establecemos nuevamente la variable COM y reintentamos.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Se ha producido un error al intentar acceder al servidor.
                // A veces esto es solo por un timeout y vamos a reintentar que es posible que funcione solo, establecemos nuevamente la variable COM y reintentamos.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Se ha producido un error al intentar acceder al servidor.
                // A veces esto es solo por un timeout y vamos a reintentar que es posible que funcione solo, establecemos nuevamente la variable COM y reintentamos.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// This call has no retry in any case. Connection errors are passed on with only the WCF
        /// message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException cc)
            {
                throw new System.Runtime.InteropServices.COMException(cc.Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// The last server address values, kept so InicializaServer can rebuild the channel after a
        /// failure.
        /// </summary>
        private string g_Txterror;
        private string g_host;
        private string g_port;

        /// <summary>
        /// The login input is stored before the call, so a later reconnect replays it even if this
        /// login failed. A connection failure or timeout does not throw. It returns 0, with
        /// p_data_out set to 0 and the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                int res;
                object[] out_data;

                res = com.ProgramLogin((object[])p_data_in, out out_data, out p_txtError);
                p_data_out = out_data;
                return res;
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException tie)
            {
                p_data_out = 0;
                p_txtError = tie.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Order matters: the channel has to be rebuilt before the login is replayed on it. A
        /// replayed login that returns 1 is raised as a COMException with the server's error text.
        /// A login lost to a connection failure returns 0 and does not throw, so the caller's retry
        /// still runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// The host (valueA) and port (valueB) are kept for reconnects. The channel that was there
        /// before is aborted, since after a failure it can't be closed, and then replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<KBiEdfamBD.ServiceReference.IAppServerWcf>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        private object g_data_in;
        private object g_data_out;
        

        /// <summary>
        /// DBNull input is sent as { "" } so the server always receives an array. Any other value
        /// must be an object array.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrFormulario;
            if (pDataIN is System.DBNull)
                arrFormulario = new object[] { "" };
            else
                arrFormulario = (object[])pDataIN;

            try
            {
                object[] objData;

                int intRes = com.Generic(arrFormulario, out objData);
                pDataOUT = objData;
                return intRes;
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #region "IDisposable Support"
        /// <summary>
        /// A faulted WCF channel throws on Close, so it has to be aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                // In this method and the ones after it, two spaces separate the type name from the
                // text. The earlier methods use no separator.
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] objData;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out objData);
                pDataOUT = objData;
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// This method retries once after a dropped connection, like AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objData;

                int intRes = com.EjecutarSQL((object[])pDataIN, out objData, out pStError);
                pDataOUT = objData;

                return intRes;
            }
            catch (FaultException ex)
            {
                // Esta excepción se genera cuando el delegado lanza una excepción.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // If the retry throws here, it is not turned into a COMException.
                InicializaServer();
                object[] objData;

                int intRes = com.EjecutarSQL((object[])pDataIN, out objData, out pStError);
                pDataOUT = objData;

                return intRes;
            }
            catch (TimeoutException te)
            {
                // Timeouts are not retried: the server may already have run the statement.
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
