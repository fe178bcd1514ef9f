/*
 * Forwards calls from COM clients to a WCF service through one channel proxy. Incoming variants
 * are turned into object arrays, and service errors come back to the caller as COMExceptions.
 * Set_Appserver must run first, because it stores the endpoint values and creates the channel that
 * every method calls. ProgramLogin and AsignaEmpresa then supply the login payload and company
 * that the object keeps. When a call cannot reach the service, some methods call InicializaServer
 * to build a new channel, replay that login and company, and try once more. Other methods report
 * the failure together with the inactivity text.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmIcomaBD
{
    /// <summary>
    /// Exposed to COM with a fixed Guid. The class below implements this interface together with
    /// Midas.IAppServer, so one COM object carries both the provider calls and the login and
    /// utility operations.
    /// </summary>
    [ComVisible(true)]
    [Guid("C192DBF9-3D33-4411-83FB-7FCAA8C4D792")]
    public interface IKNmIcoma
    {
        /// <summary>
        /// Must run before any other member, because until then com is null. A call made earlier
        /// fails with a NullReferenceException, which the general catch in that method turns into a
        /// COMException.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        /// <summary>
        /// The argument is kept for reconnects only after the service call returns without an
        /// exception.
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// AutoDual publishes the class's public members, including the Midas.IAppServer methods,
    /// through a dual class interface registered under this ProgId.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmIcomaBD.KNmIcoma"), Guid("76920F4B-F340-4635-801F-9EE48EFC9825")]
    public class KNmIcoma:
        IKNmIcoma,
            Midas.IAppServer,
            IDisposable
    {
        /// <summary>
        /// Channel proxy that every forwarding method calls. The contract requires sessions, so
        /// each replacement made by Set_Appserver starts a new session, and InicializaServer sends
        /// the login and company again on it.
        /// </summary>
        private ServiceReference.IKNmIcomaWCF com;
        /// <summary>
        /// Login payload from the last ProgramLogin call. It is stored before the service answers,
        /// so InicializaServer replays it even when that login failed.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the out values of the login that InicializaServer replays. Only g_Txterror is
        /// read afterwards, as the message of the COMException raised when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, which InicializaServer reuses to build
        /// the replacement channel.
        /// </summary>
        private String g_servidor;
        private String g_servicio;
        /// <summary>
        /// The last company the server accepted through AsignaEmpresa, chosen again on a reconnect.
        /// </summary>
        private object g_empresa;

        /// <summary>
        /// Forwards to the service. On a communication error it logs in again and retries exactly
        /// once. An exception from that retry leaves the method as raised and is not wrapped in a
        /// COMException. A timeout is not retried, as the server may have applied the delta.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            object tmp;
            try
            {
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // rather than an empty one.
                tmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (tmp == null)
                    return System.DBNull.Value;
                else
                    return tmp;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                // FaultException derives from CommunicationException, so it has to be caught
                // first. A fault reported by the service is passed on with its own message and
                // never triggers a reconnect.
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs inside this catch block, after InicializaServer. If the replayed
                // login returns 1, the COMException from InicializaServer escapes and the delta is
                // not sent again.
                InicializaServer();
                tmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (tmp == null)
                    return System.DBNull.Value;
                else
                    return tmp;
            }
            catch (System.TimeoutException executionException)
            {
                // The channel is rebuilt for the next call, and the timeout is reported with the
                // inactivity text.
                InicializaServer();
                // Example: a timeout yields System.TimeoutException followed directly by the
                // inactivity text, with no space between them.
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as its full type name joined directly to its
                // message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            // A null command text is sent as an empty string. A DBNull Params also becomes an
            // empty string, which the next step then wraps.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";
            Object[] dispArgs2;
            // An array Params is sent unchanged; any other value is wrapped in a one-element
            // array. Example: a DBNull Params became "" above and is sent as [""], and a single
            // value 5 is sent as [5].
            if ((Params is Object[]) && !(Params is System.DBNull))
                dispArgs2 = (Object[])Params;
            else
            {
                dispArgs2 = new object[1];
                dispArgs2[0] = Params;
            }
            Object tmp;
            try
            {
                // dispArgs2 is passed by ref, but whatever the service puts there is not handed
                // on. After every completed call Params is set to an empty string, so the caller
                // always gets "" back.
                tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dispArgs2, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dispArgs2, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (System.TimeoutException)
            {
                // Unlike most methods here, a timeout is also retried once, on a fresh channel
                // with the same arguments, after the login and company have been replayed.
                InicializaServer();
                tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref dispArgs2, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] dispArgs1;
            // This cast sits outside the try block. A Data that is neither DBNull nor an object
            // array raises an InvalidCastException that reaches the caller without being wrapped.
            // DBNull is sent as a one-element array holding an empty string.
            if (!(Data is System.DBNull))
                dispArgs1 = (Object[])Data;
            else
            {
                dispArgs1 = new object[1];
                dispArgs1[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, dispArgs1);
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Retried once on the rebuilt channel. A timeout here, unlike in AS_ApplyUpdates,
                // is reported without rebuilding the channel, so the next call still goes through
                // the old one.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dispArgs1);
            }
            catch (TimeoutException executionException)
            {
                // This uses the fixed inactivity text, not the exception's own message.
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A second communication failure, raised by the retry inside the catch block, is
                // not caught by the sibling clauses and reaches the caller as a raw
                // CommunicationException.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // OwnerData is passed by ref on both attempts, so the caller sees the value left
                // by whichever call completed.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                // AS_Execute never reconnects. A communication error is reported with its own
                // message and com is left as it is for the next call.
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
               g_data_in = p_data_in;
               // A p_data_in that is not an object array fails this cast inside the try. It is
               // reported through the general catch with its message only, without the type name
               // the other methods add.
               Object[] dispArgs1 = (Object[])p_data_in;
               Object[] dispArgs2;
               int retorno = com.ProgramLogin(dispArgs1, out dispArgs2, out p_txtError);
               p_data_out = dispArgs2;
               return retorno;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                // A transport failure or a timeout does not throw here. It returns 0, with the
                // exception message in p_txtError and the boxed integer 0 in p_data_out.
                p_data_out = 0;
                p_txtError = executionException.Message;
                return (0);
            }
            catch (TimeoutException executionException)
            {
                p_data_out = 0;
                p_txtError = executionException.Message;
                return (0);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] dispArgs;
            // DBNull becomes a one-element array holding an empty string. Any other value is cast
            // outside the try, so a non-array input raises an InvalidCastException to the caller
            // unwrapped.
            if (pDataIN is System.DBNull)
            {
                dispArgs = new object[1];
                dispArgs[0] = "";
            }
            else
                dispArgs = (Object[])pDataIN;
            try
            {
                Object[] dispArgs2;
                int retorno = com.Generic(dispArgs, out dispArgs2);
                pDataOUT = dispArgs2;
                return retorno;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                // Generic does not reconnect. A communication error is reported with the type name
                // and the inactivity text instead of the exception's own message.
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                // From here on, messages put two spaces between the type name and the text,
                // whereas the AS_ methods above join them directly.
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                 com.ActualizarSalidas(pStCodProg);
                           
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument comes back as a COMException
                // whose text begins with the InvalidCastException type name.
                Object[] dispArgs1 = (Object[])pArrPrograma;
                Object[] dispArgs2;
                com.BuscarPathProgramaArreglo(dispArgs1, pStParams, pStTipUsua, pStCodUsua, out dispArgs2);
                pDataOUT = dispArgs2;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] dispArgs1 = (Object[])pDataIN;
                return com.GenerarRMT(dispArgs1);
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] dispArgs1 = (Object[])pDataIN;
                com.AsignaEmpresa(dispArgs1);
                // Stored only after the service call returns without an exception, so a failed
                // assignment keeps the previous company for reconnects. During InicializaServer
                // this line runs again with the stored array and assigns the same value.
                g_empresa = dispArgs1;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException executionException)
            {
                // When this runs inside InicializaServer, the COMException escapes the calling
                // method's catch block and ends its retry.
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] dispArgs1 = (Object[])pDataIN;
                Object[] dispArgs2;
                int retorno = com.EjecutarSQL(dispArgs1, out dispArgs2, out pStError);
                pDataOUT = dispArgs2;
                return retorno;
            }
            catch (System.ServiceModel.FaultException executionException)
            {
                throw new System.Runtime.InteropServices.COMException(executionException.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors and timeouts both lead to one reconnect and one resend
                // built again from pDataIN. pDataOUT and pStError then come from that second call.
                InicializaServer();
                Object[] dispArgs1 = (Object[])pDataIN;
                Object[] dispArgs2;
                int retorno = com.EjecutarSQL(dispArgs1, out dispArgs2, out pStError);
                pDataOUT = dispArgs2;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] dispArgs1 = (Object[])pDataIN;
                Object[] dispArgs2;
                int retorno = com.EjecutarSQL(dispArgs1, out dispArgs2, out pStError);
                pDataOUT = dispArgs2;
                return retorno;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Appended to the exception's full type name when a call cannot reach the service. The AS_
        /// methods join the two with no separator, and the later methods put two spaces between
        /// them.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values, repeats the stored login and then
        /// the company last chosen through AsignaEmpresa, if any. A return of 1 from ProgramLogin
        /// ends the retry with the server's error text. If no login has happened yet, g_data_in is
        /// null and the replayed login has no data to send.
        /// </summary>
        private void InicializaServer()
        {
            
            // The channel is rebuilt first, so the replayed login and company, and the caller's
            // retry after them, all go through the new channel.
            Set_Appserver(g_servidor, g_servicio);
            // ProgramLogin returns 0 instead of throwing when the new channel cannot reach the
            // server. That case passes this check, and the caller's retry then fails by itself.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
            // The company is replayed only after the login. An exception from AsignaEmpresa leaves
            // this method and ends the caller's retry.
            if (g_empresa != null)
                AsignaEmpresa(g_empresa);

        }

        public void Set_Appserver(String pStServidor, String pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // Each call aborts the old channel and builds a new one in its place. The values are
            // stored first so a later reconnect uses these same arguments.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Abort discards the old channel at once, whatever its state, before the new proxy
            // takes its place.
            com = (new ServiceWrapper<ServiceReference.IKNmIcomaWCF>(pStServidor, pStServicio)).Channel;
        }


        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is only aborted, and a
                // channel in any other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    // Abortar el canal
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }

    }
}
