/*
 * Exposes a remote application server to COM clients by forwarding each call to one sessioned WCF
 * channel held in a field. Where the contract needs object arrays, the arguments are reshaped into
 * them first. The client must call Set_Appserver to build the channel and then ProgramLogin. The
 * endpoint and the login input are kept so that InicializaServer can rebuild the channel and log
 * in again after a transport failure. Most forwarding members turn exceptions into COMException,
 * but each handles a lost connection its own way: it logs in and repeats the call, logs in and
 * reports the error, or only reports it.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace ComServiceBridge
{
    /// <summary>
    /// AutoDual gives COM clients both early-bound and late-bound access to the class's public
    /// members, and the ProgId lets scripting clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [Guid("0325F3F5-22AB-452B-B001-E976694C8397")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRcaesBD.KNmRcaes")]
    public class KNmRcaes : IKNmRcaes, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// The single channel every call goes through. It stays null until Set_Appserver runs, so
        /// an earlier call fails with NullReferenceException, which most members wrap in a
        /// COMException whose message starts with that type name.
        /// </summary>
        IBridgeServiceContract com = null;
        /// <summary>
        /// Appended straight after an exception type name in timeout and transport messages, so the
        /// caller sees System.TimeoutException followed by this text. Some members put two spaces
        /// between them and others none.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The last input passed to ProgramLogin, kept so InicializaServer can repeat the same
        /// login once the channel is rebuilt.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These only receive the outputs of the repeated login. g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The endpoint saved by Set_Appserver for the rebuild in InicializaServer.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// COM activation goes through this parameterless constructor, so no channel exists yet and
        /// Set_Appserver must run before anything else.
        /// </summary>
        public KNmRcaes()
        {

        }

        #region AppServer

        /// <summary>
        /// Rebuilds the channel from the saved endpoint, then repeats the saved login. The contract
        /// requires a session, so a new channel starts a new session, and the login has to follow
        /// it.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // A result of 1 counts as a refused login. When this runs inside a catch block,
                // this exception leaves that block, so the caller sees the login error in place of
                // the original one.
                throw new COMException(g_Txterror);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object returnValue;

            try
            {
                returnValue = com.AS_ApplyUpdates(ProviderName,  Delta,  MaxErrors, out  ErrorCount, ref  OwnerData);
                // A null reply goes back as DBNull, which COM clients receive as a null VARIANT
                // rather than an empty one.
                if (returnValue == null)
                {
                    returnValue = System.DBNull.Value;
                }
                return returnValue;
            }
            catch (FaultException fault)
            {
                // This handler comes before CommunicationException, from which FaultException
                // derives, so server faults are reported without logging in again.
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                // A communication failure means the session channel is lost, so the bridge logs in
                // again. The delta is not sent again: the server may have applied it before the
                // connection dropped, so the caller gets the error instead.
                InicializaServer();
                throw new COMException(communicationError.Message);
            }
            catch (System.TimeoutException timeProblem)
            {
                // A timeout also logs in again and is reported, for the same reason.
                InicializaServer();
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                // Any other exception has its type name joined to its message with no separator,
                // for example System.InvalidCastException directly followed by the text.
                throw new COMException(error.GetType().FullName + error.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Params is shaped into the object array the contract takes. DBNull becomes "" and
            // then [""], an existing array passes as is, and a single value such as 5 becomes [5].
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] myParams;
            if (Params is Object[])
            {
                myParams = (object[])Params;
            }
            else
            {
                myParams = new object[1];
                myParams[0] = Params;
            }

            object returnValue;
            try
            {
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);

                // The array the server returns through ref myParams is not copied back. On each
                // successful return the caller's Params is an empty string.
                Params = "";

                return returnValue;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Unlike AS_ApplyUpdates, a lost connection here triggers a fresh login and the
                // same request is sent once more with the already shaped parameters. A failure of
                // this second call is not caught in this method.
                InicializaServer();
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                Params = "";
                return returnValue; 
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same single retry after a fresh login.
                InicializaServer();
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref myParams, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] MyData = null;
            try
            {
                // Data must be DBNull or an object array. DBNull becomes [""], and any other value
                // makes the cast throw InvalidCastException, which the last handler reports.
                if (!(Data is System.DBNull))
                {
                    MyData = (object[])Data;
                }
                else
                {
                    MyData = new object[1];
                    MyData[0] = "";
                }

                return com.AS_DataRequest(ProviderName, MyData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection logs in again and repeats the request, while the timeout
                // handler below only reports the error.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, MyData);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // This follows the same policy as AS_DataRequest: the call is repeated after a
                // fresh login on a lost connection and only reported on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // The call is repeated once after a fresh login, and OwnerData is passed by
                // reference again.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }


        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // The same single retry after a fresh login happens here, and timeouts are only
                // reported.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }


        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                // Neither a lost connection nor a timeout logs in again here. The error is only
                // reported and the channel is left as it is.
                throw new COMException(communicationError.Message);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        #endregion
        /// <summary>
        /// Stores the endpoint values so InicializaServer can rebuild the channel later, and
        /// aborts the current channel before replacing it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Each call creates a new channel and therefore a new session, so ProgramLogin must be
            // called again afterwards.
            com = new ServiceWrapper<IBridgeServiceContract>(valueA, valueB).Channel;
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so it is kept for later reconnects even when
                // this login fails.
                g_data_in = p_data_in;

                // The input must be an object array. Otherwise the cast throws and the last
                // handler reports only the exception message.
                Object[] ent = (Object[])p_data_in;
                Object[] sal;

                int LintError = com.ProgramLogin(ent, out sal, out p_txtError);

                p_data_out = sal;

                // The server's code is returned unchanged. InicializaServer treats 1 as a refused
                // login.
                return LintError;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                // Transport failures here return 1 with the message in p_txtError instead of
                // throwing, as a refused login does, so a reconnect whose login hits a transport
                // error raises it in InicializaServer and does not go on to the retried call.
                p_data_out = 0;
                p_txtError = communicationError.Message;
                return 1;
            }
            catch (System.TimeoutException timeProblem)
            {
                p_data_out = 0;
                p_txtError = timeProblem.Message;
                return 1;
            }
            catch (Exception error)
            {
                throw new COMException(error.Message);
            }
        }


        public int Generic(object pDataIN, out object pDataOUT)
        {

            Object[] myDataIN;

            // DBNull is sent as [""]. Any other input is cast before the try block, so a value
            // that is not an array raises InvalidCastException directly rather than a
            // COMException.
            if (pDataIN is System.DBNull)
            {
                myDataIN = new object[1];
                myDataIN[0] = "";
            }
            else
            {
                myDataIN = (Object[])pDataIN;
            }

            try
            {

                object[] Sal;
                int LintRet = com.Generic(myDataIN, out Sal);

                pDataOUT = Sal;

                return LintRet;

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                // Transport failures and timeouts are reported without logging in again, and the
                // message drops the original exception text.
                throw new COMException(communicationError.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + error.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {

                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                // From this member through AsignaEmpresa, two spaces separate the exception type
                // name from the text, and no failure leads to a new login.
                throw new COMException(communicationError.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {

                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                throw new COMException(communicationError.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block, so input that is not an array reaches the
                // caller as a COMException naming InvalidCastException.
                Object[] myarrPrograma = (Object[])pArrPrograma;

                object[] myArrDataOut;
                com.BuscarPathProgramaArreglo(myarrPrograma, pStParams, pStTipUsua, pStCodUsua, out myArrDataOut);

                // The server's output array is handed out as an object, which COM clients receive
                // as an array of VARIANTs.
                pDataOUT = myArrDataOut;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                throw new COMException(communicationError.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }

        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a failed cast is reported through the last
                // handler.
                Object[] myDataIN = (Object[])pDataIN;

                return com.GenerarRMT(myDataIN);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                throw new COMException(communicationError.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The input must be an object array, and a failed cast is reported through the
                // last handler.
                Object[] myDataIN = (Object[])pDataIN;

                com.AsignaEmpresa(myDataIN);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                throw new COMException(communicationError.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                throw new COMException(timeProblem.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        /// <summary>
        /// EjecutarSQL logs in again on both dropped connections and timeouts, but does not run the
        /// statement once more: the first attempt may have reached the server, so the failure is
        /// reported.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                // The statement input must be an object array, and a failed cast is reported with
                // the type name, two spaces and the message.
                Object[] myDataIN = (Object[])pDataIN;
                object[] myDataOUT;

                int myRetValue = com.EjecutarSQL(myDataIN, out myDataOUT, out pStError);


                pDataOUT = myDataOUT;

                return myRetValue;

            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException communicationError)
            {
                // The login is repeated before the error is raised, so the client's next call
                // finds a fresh session. If that login fails, its COMException replaces this one.
                InicializaServer();
                throw new COMException(communicationError.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException timeProblem)
            {
                InicializaServer();
                throw new COMException(timeProblem.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception error)
            {
                throw new COMException(error.GetType().FullName + "  " + error.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Calling Close on a faulted channel throws, so a faulted channel is aborted
                // instead and any other channel is closed normally.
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

    }
}
