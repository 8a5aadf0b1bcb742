/*
 * Exposes a sessionful WCF service channel to COM clients: each public method adapts the loosely
 * typed COM arguments to the object[] shapes the service contract expects, forwards the call over
 * the channel and copies out parameters back. Set_Appserver has to run first because it creates
 * the channel, and ProgramLogin before any reconnect because it stores the login payload that
 * InicializaServer replays. On a CommunicationException or TimeoutException, depending on the
 * method, the class rebuilds the channel, logs in again and repeats the call once, or reports a
 * COMException carrying an inactivity message, or (ProgramLogin only) returns 0 with the error
 * text. Service faults and other caught errors are rethrown as COMException.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmRrevaBD.ServiceReference;
using System.ServiceModel;

namespace KNmRrevaBD
{
    /// <summary>
    /// Registered for COM under a fixed ProgId and GUID with an AutoDual class interface, so COM
    /// clients can bind both early and by name; besides IKNmRreva it carries the Midas.IAppServer
    /// members, which are the AS_ methods below.
    /// </summary>
    [ComVisible(true), ProgId("KNmRrevaBD.KNmRreva"), ClassInterface(ClassInterfaceType.AutoDual), Guid("F17F6DCE-A142-454D-AFB5-89C045791564")]
    public class KNmRreva : IKNmRreva, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a communication or timeout error is
        /// reported as an expired session instead of being retried; it asks the user to sign in
        /// again.
        /// </summary>
        private String MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Sessionful service channel, null until Set_Appserver runs; a call before that fails
        /// inside its try and, in most methods, surfaces as a COMException naming
        /// NullReferenceException.
        /// </summary>
        private IAppServerService com;

        /// <summary>
        /// Login payload saved by ProgramLogin and replayed by InicializaServer, so the session on
        /// a rebuilt channel is logged in again; null if ProgramLogin has never run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login; g_Txterror becomes the message of the
        /// COMException thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint names kept by Set_Appserver so that InicializaServer can build a channel to the
        /// same place.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// Rebuilds the channel from the saved endpoint names and logs in again with the saved
        /// payload. A result of 1 is treated as a failed login and thrown; any other result,
        /// including the 0 that ProgramLogin returns on a communication or timeout error, lets the
        /// calling method go on and resend its request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }
        /// <summary>
        /// Leaves the channel unset; Set_Appserver must be called before any service method.
        /// </summary>
        public KNmRreva()
        {
        }

        /// <summary>
        /// Stores the endpoint names before building the channel so a later reconnect reuses them;
        /// calling it again replaces the current channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // A new channel replaces the old one, which is aborted first: after a dropped session it
            // is usually faulted, and Close on a faulted channel throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Only the channel is kept; the wrapper object itself is not stored.
            com = new ServiceWrapper<IAppServerService>(pStServidor, pStServicio).Channel;
        }

   


        private void OnChannelFaulted(object sender, EventArgs e)
        {


        }
        /// <summary>
        /// Forwards a delta to the service. FaultException is caught before CommunicationException
        /// because it derives from it; in the other order a server-side fault would trigger a
        /// reconnect and resend instead of being reported.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            object salida;

            try
            {
                salida = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop hands over as a Null
                // variant instead of an empty one.
                if (salida == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return salida;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect, log in again and resend once. The retry runs inside the catch block,
                // so an exception it throws is not handled by the later catch clauses and reaches
                // the caller as is.
                InicializaServer();
                salida = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (salida == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return salida;
                }
            }
            catch (System.TimeoutException)
            {
                // A timeout is treated like a dropped connection here: the same reconnect and
                // single resend.
                InicializaServer();
                 salida= com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (salida == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return salida;
                }
            }
            catch (Exception ex)
            {
                // Other errors keep their type in the message, joined with no separator, e.g. an
                // InvalidCastException yields "System.InvalidCastException" followed directly by
                // its text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Adapts the COM variant Params to the object[] the contract takes: DBNull becomes an
        /// array holding one empty string, any other non-array value is wrapped in a one-element
        /// array, and an object[] passes through unchanged. Example: Params = 5 is sent as {5}, and
        /// after the call Params holds the array returned through param, not 5.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null command text is sent as an empty string.
            if (CommandText == null)
            { CommandText = ""; }
            // DBNull is first replaced by an empty string so the wrapping below yields {""}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] param;
            if (Params is object[])
            {
                param = (object[])Params;
            }
            else
            {
                param = new object[1];
                param[0] = Params;
            }

            object salida;
            try
            {

                salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The values returned by the server through param reach the caller in Params.
                Params = param;
                return salida;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect and single resend as in AS_ApplyUpdates, with Params again taking
                // the returned array.
                InicializaServer();
                salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = param;
                return salida;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                salida = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = param;
                return salida;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Any Data other than DBNull is expected to be an object[]; the cast sits before the try,
        /// so another type raises InvalidCastException directly rather than a COMException. DBNull
        /// is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] param;
            if (!(Data is DBNull))
            {
                param = (object[])Data;
            }
            else
            {
                param = new object[1];
                param[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, param);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A dropped connection is retried once after reconnecting; a timeout, below, is
                // not retried but reported as an expired session.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);

            }
            catch (System.TimeoutException ex)
            {
                // The type name and the inactivity text are joined without a separator.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: reconnect and retry on a dropped connection,
        /// inactivity message on a timeout.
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Passes OwnerData by reference in both directions; error handling matches AS_DataRequest.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// Forwards the row request with OwnerData by reference; error handling matches
        /// AS_DataRequest.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// No reconnect is attempted here: a dropped connection is reported with its own message
        /// and a timeout with the inactivity text, and the channel is left as it is until a method
        /// that reconnects rebuilds it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText,
                         ref object Params, ref object OwnerData)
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
                throw new COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }


        }



        /// <summary>
        /// Releases the channel: Abort when it is faulted, Close otherwise. Nothing happens if
        /// Set_Appserver never ran, and com keeps its reference afterwards.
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
                    ((IClientChannel)com).Close();
            }
        }

        /// <summary>
        /// Logs in over the current channel. The payload is saved in g_data_in before the cast, so
        /// InicializaServer can replay it later even if this attempt fails. A communication or
        /// timeout error does not throw: it returns 0, sets p_data_out to the boxed integer 0 and
        /// p_txtError to the error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in;
                object[] datain = (object[])p_data_in;
                object[] dataout;
                // The typed out array is copied into the object out parameter, which COM receives
                // as a variant array.
                int salida = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return salida;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Only the message is kept here, without the type name used in the other methods.
                throw new COMException(ex.Message);

            }

        }

        /// <summary>
        /// Runs the service's generic operation. DBNull input is sent as {""}; any other input must
        /// be an object[] and is cast before the try. Connection loss and timeouts are both
        /// reported as an expired session, without reconnecting.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datain;
            if (pDataIN is DBNull)
            {
                datain = new object[1];
                datain[0] = "";
            }
            else
                datain = (object[])pDataIN;
            try
            {
                object[] dataout;
                int salida = com.Generic(datain, out dataout);
                pDataOUT = dataout;
                return salida;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// Returns the server's date and time. Communication and timeout errors become the
        /// inactivity text and other errors their own message, each prefixed by the exception type
        /// and two spaces; the methods below through AsignaEmpresa share this mapping.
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
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        /// <summary>
        /// Forwards the program code and returns nothing; errors are mapped as in
        /// BuscarFechaServidor.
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
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }


        }

        /// <summary>
        /// Casts the program array inside the try and copies the typed result array into pDataOUT;
        /// a non-array argument raises InvalidCastException and is reported as a COMException
        /// starting with that type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrprograma = (object[])pArrPrograma;
                object[] dataout;

                com.BuscarPathProgramaArreglo(arrprograma, pStParams, pStTipUsua, pStCodUsua, out dataout);
                pDataOUT = dataout;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }
        /// <summary>
        /// Returns the service's integer result unchanged; the payload must be an object[], and
        /// error mapping matches BuscarFechaServidor.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] datain = (object[])pDataIN;
                return com.GenerarRMT(datain);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }
        /// <summary>
        /// Sends the payload and returns nothing; same cast rule and error mapping as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] datain = (object[])pDataIN;
                com.AsignaEmpresa(datain);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        /// <summary>
        /// Forwards the request and returns the service's status, result array and error text. Both
        /// a dropped connection and a timeout lead to a reconnect, a replayed login and one resend,
        /// as in AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] datain;
            object[] dataout;
            int salida;
            try
            {
                datain = (object[])pDataIN;
                salida = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return salida;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // datain is cast again because the compiler does not treat the assignment made
                // inside the try as definitely done in the catch block.
                datain = (object[])pDataIN;
                salida = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return salida;

            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                datain = (object[])pDataIN;
                salida = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return salida;

            }

            catch (Exception ex)
            {
                // The type name and message are separated by two spaces, as in the methods from
                // BuscarFechaServidor on.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }
    }
}
