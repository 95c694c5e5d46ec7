/*
 * Exposes to COM clients a class that passes each call straight to a WCF service channel. It turns
 * the COM variants it receives into the object arrays the service contract expects, and it turns
 * service errors into COMException. Set_Appserver must run first to build the channel, and
 * ProgramLogin is expected next. Both store their inputs in fields, so InicializaServer can
 * rebuild the channel and log in again. Some methods catch a lost connection or a timeout,
 * reconnect and repeat the request once; the others only report the failure. Dispose closes the
 * current channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPreMsBD.ServiceReference;

namespace KNmPreMsBD
{
    #region Interface

    /// <summary>
    /// COM view of the methods that are not part of Midas.IAppServer. The GUID fixes its identity
    /// for clients bound to it, so changing the GUID or the order of its members breaks early-bound
    /// clients.
    /// </summary>
    [Guid("1D39A573-3AC5-4EAE-AF5E-DC15131EB2CE")]
    [ComVisible(true)]
    public interface IKNmPreMs
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    #endregion

    /// <summary>
    /// Holds one channel at a time in com and hands every public call to it. AutoDual exposes the
    /// public members both through IDispatch and as a vtable interface, so reordering or removing
    /// them changes the layout that early-bound clients were built against.
    /// </summary>
    [Guid("DDBE15BB-E9DC-41EC-BD50-C2E7EB973327")]
    [ProgId("KNmPreMsBD.KNmPreMs")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmPreMs : IKNmPreMs, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. A call made before then fails on this field; inside the
        /// try blocks that failure surfaces as a COMException whose text starts with the
        /// NullReferenceException type name.
        /// </summary>
        KNmPreMsBD.ServiceReference.IKNmPreMsWCF com;
        /// <summary>
        /// Fixed text used instead of the exception's own message when a lost connection or timeout
        /// is reported without a retry. It follows the exception type name directly in the Midas
        /// methods and Generic, and after two spaces in the later methods.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in keeps the last ProgramLogin input so that InicializaServer can replay the
        /// login; g_data_out receives that replay's output.
        /// </summary>
        private object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror receives the replayed login's error text; g_valueA and g_valueB keep the last
        /// Set_Appserver arguments for the same replay.
        /// </summary>
        private string g_Txterror, g_valueA, g_valueB;

        public KNmPreMs()
        {
        }

        /// <summary>
        /// Called only from catch blocks. It replaces com, so the single retry that follows in the
        /// caller runs on a new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Reconnect and log in again with the values saved by the last Set_Appserver and
            // ProgramLogin calls. Both must have succeeded once before, or this retries with null
            // values. A return of 1 from ProgramLogin, or an error text (a communication failure or
            // timeout returns 0 with one), is treated as failure, and its error text becomes the
            // COM error.
            if(ProgramLogin(g_data_in, out g_data_out, out g_Txterror)==1 || !string.IsNullOrEmpty(g_Txterror)) throw new COMException(g_Txterror);
        }

        #region APPSERVER

        /// <summary>
        /// Retries once after a lost connection or a timeout, on the channel rebuilt by
        /// InicializaServer. FaultException must be caught before CommunicationException because it
        /// derives from it; service-side faults therefore keep their own message and are never
        /// retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // rather than an empty one.
                if (resultado == null) return DBNull.Value;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null) return DBNull.Value;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null) return DBNull.Value;
                return resultado;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose text is the full type name
                // followed directly by the message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string, never a null command text.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            // Params always travels as an array. An object array is sent as it is, DBNull becomes
            // {""} through the step above, and any other value is wrapped, so 5 becomes {5}.
            object[] arrParams;
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object resultado;
            try
            {
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller's Params is reset to "" after each successful call, so whatever the
                // service writes back into arrParams never reaches COM.
                Params = "";
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry sends the same arrParams that was built before the first attempt.
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retries only after a lost connection. A timeout is reported with the fixed Message text
        /// and is not retried.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // Data must be DBNull or an object array, and DBNull becomes {""}. The cast runs
            // before the try block, so any other value leaves as an InvalidCastException rather
            // than a COMException.
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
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
        /// Follows the same retry rule as AS_DataRequest: one reconnect after a lost connection,
        /// none after a timeout.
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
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
        /// OwnerData goes to the service by reference, so any change the service makes to it comes
        /// back to the COM caller. Retries once, only after a lost connection.
        /// </summary>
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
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
        /// Same error handling as AS_GetParams; Row is passed through unconverted.
        /// </summary>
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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
        /// Never reconnects. A lost connection is reported with its own message and a timeout with
        /// Message, so afterwards the channel is only rebuilt by Set_Appserver or by a method that
        /// retries.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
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

        #endregion

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so a later reconnect reuses these values even if
            // building the channel here throws.
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call builds a new channel and aborts the old one, so that its session and
            // connection do not stay open; Close could wait on a connection that is already lost.
            // This field is also where InicializaServer points every reconnect.
            if (com != null) ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<IKNmPreMsWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Unlike the other methods, reports a lost connection or a timeout through its return
        /// value. It returns 0, sets p_data_out to the integer 0 and puts the message in
        /// p_txtError, which is how InicializaServer detects a failed replay.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even input from a failed login becomes
                // what InicializaServer later replays.
                g_data_in = p_data_in;
                // p_data_in must be an object array. Anything else is caught as Exception and
                // rethrown as a COMException that carries only the message, without the type name.
                object[] arrDataIn = (object[])p_data_in;
                object[] arrDataOut;
                int resultado = com.ProgramLogin(arrDataIn, out arrDataOut, out p_txtError);
                p_data_out = arrDataOut;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
        /// Never reconnects. Both a lost connection and a timeout are reported as the exception
        /// type name followed by Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrDataIn;
            // DBNull is sent as {""}. Any other value must be an object array; because this cast
            // runs before the try block, a wrong type escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                arrDataIn = new object[1];
                arrDataIn[0] = "";
            }
            else
            {
                arrDataIn = (object[])pDataIN;
            }

            try
            {
                object[] arrDataOut;
                int resultado = com.Generic(arrDataIn, out arrDataOut);
                pDataOUT = arrDataOut;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Returns the service's date and time. Failures are never retried, and from this method on
        /// the error texts put two spaces between the type name and the message.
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
            catch (CommunicationException ex)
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

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Errors are reported without a retry, as in BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try block, so a non-array input is reported as a
                // COMException that names InvalidCastException. The output array is passed back
                // unchanged as the COM out value.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrDataOut;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDataOut);
                pDataOUT = arrDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same handling as BuscarPathProgramaArreglo: the cast is inside the try block and
                // no failure is retried. The service's integer result is returned as it is.
                object[] arrDataIn = (object[])pDataIN;
                return com.GenerarRMT(arrDataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A non-array input is reported as a COMException, and no failure is retried.
                object[] arrDataIn = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Retries once after a lost connection or a timeout, like AS_ApplyUpdates. A failed SQL
        /// run reported by the service comes back through pStError and the return value, not as an
        /// exception.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arrDataIn;
            object[] arrDataOut;
            int resultado;
            try
            {
                arrDataIn = (object[])pDataIN;
                resultado = com.EjecutarSQL(arrDataIn, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again for the retry; it yields the same array, since pDataIN
                // does not change between attempts.
                arrDataIn = (object[])pDataIN;
                resultado = com.EjecutarSQL(arrDataIn, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                arrDataIn = (object[])pDataIN;
                resultado = com.EjecutarSQL(arrDataIn, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws. A
                // healthy channel is closed, so its session ends normally.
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
