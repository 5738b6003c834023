/*
 * Exposes a WCF service contract to COM clients through KNmEtHEG, which holds one channel in com
 * and forwards each service call to it. COM callers pass untyped objects, so methods that need
 * arrays cast or wrap them into object[] first, and several turn a DBNull input into a one-element
 * array holding an empty string. Set_Appserver must run first to create the channel, and
 * ProgramLogin records its input so InicializaServer can rebuild the channel and log in again.
 * Some methods retry once that way after a communication failure or timeout, while others report
 * MensajeInactividad. Most failures leave as COMException so the COM caller receives an error
 * HRESULT.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;



namespace KNmEtHEGBD
{
    /// <summary>
    /// Parameters are typed object rather than object[] so COM clients can pass VARIANTs; each
    /// implementation casts or wraps them before calling the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("CD5A5156-DAE1-41B2-A49D-46DB7B563538")]
    public interface IAppServerProxy
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError);

    }

    /// <summary>
    /// One instance serves both IAppServerProxy and the AS_ members over the same channel, so a
    /// reconnect triggered by any method replaces the channel for all of them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0A0E0B13-02E4-4C58-ABBC-12F38E214A3F")]
    [ProgId("KNmEtHEGBD.KNmEtHEG")]
    public class KNmEtHEG: IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a call made before then throws NullReferenceException
        /// inside the try, and the final catch turns it into a COMException whose text begins with
        /// the exception type name.
        /// </summary>
        private KNmEtHEGBD.ServiceReference.IKNmEtHEGWCF com;
        /// <summary>
        /// Appended directly after an exception type name, so the COM client sees text such as
        /// "System.TimeoutException" followed by this sentence.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// These five fields hold the last ProgramLogin input, output and error text and the last
        /// Set_Appserver arguments, which InicializaServer replays when it reconnects.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;

        
        /// <summary>
        /// Retries once after both a communication failure and a timeout, reconnecting and logging
        /// in again before the second attempt.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object updates;
            try
            {
                updates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM interop marshals as a null VARIANT
                // rather than an empty one.
                if (updates == null)
                    return DBNull.Value;
                else
                    return updates;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // first; a fault raised by the service keeps only its message and triggers no
                // reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // An exception thrown by InicializaServer or by the repeated call is not caught by
                // the later clauses of this try, so it leaves the method as the original exception
                // type.
                InicializaServer();
                updates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (updates == null)
                    return DBNull.Value;
                else
                    return updates;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                updates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (updates == null)
                    return DBNull.Value;
                else
                    return updates;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
      
        }

        /// <summary>
        /// Example: Params of DBNull becomes "" and is sent as {""}; Params of 5 is sent as {5}; an
        /// array is sent as it is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object rows;
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            object[] pParams;
            // The service always receives an array, so a scalar parameter is wrapped into a
            // one-element array.
            if (Params is object[])
                pParams = (object[])Params;
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }
            try
            {
                rows = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // On success the caller's Params is replaced by an empty string, so any values the
                // service writes back into pParams are not returned through Params.
                Params = "";
                return rows;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer(); 
                rows = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return rows;
            }
            catch (TimeoutException e)
            {
                InicializaServer(); 
                rows = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return rows;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// pData is declared before the try so the retry in the CommunicationException clause can
        /// resend the same array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] pData = null;
            try
            {
                // Any input other than DBNull must already be an object[]; otherwise the cast
                // throws InvalidCastException, which the final catch reports as a COMException
                // with the type name.
                if (!(Data is System.DBNull))
                    pData = (object[])Data;
                else
                {
                    pData = new object[1];
                    pData[0] = "";
                }
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {

                // Only a communication failure reconnects here. A timeout is reported with
                // MensajeInactividad and no retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once only on a communication failure; a timeout is reported with
        /// MensajeInactividad.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer(); 
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
           
        }

        /// <summary>
        /// Follows the same rule as AS_GetProviderNames; OwnerData is passed by ref, so the value
        /// the service returns reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer(); 
                return com.AS_GetParams(ProviderName,ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
           
        }

        /// <summary>
        /// The Row object is sent as received without conversion, and the same reconnect rule as
        /// AS_GetParams applies.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication failure is reported with its message alone, and a
        /// timeout with MensajeInactividad.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)

        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel and replays the stored login. This works only after Set_Appserver
        /// and ProgramLogin have each been called once. A login result of 1, or a login that
        /// failed to reach the server, is turned into a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // The replay overwrites g_data_out and g_Txterror, and g_data_out holding an int is
            // the marker ProgramLogin leaves when the service could not be reached.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The endpoint values are stored first so a later reconnect can reuse them. The new
        /// channel replaces com, the old one is aborted, and the session starts without a login.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Aborting rather than closing drops the previous session at once, without waiting on
            // a channel that may already be faulted.
            if (this.com != null)
                ((IClientChannel)this.com).Abort();

            // The service contract requires a session, so the new channel starts a new session,
            // and any server-side state from the old one is not carried over.
            this.com = new ServiceWrapper<KNmEtHEGBD.ServiceReference.IKNmEtHEGWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        { }
        
        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted, and any
                // other channel is closed normally.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                    ((IClientChannel)this.com).Close();
            }
        }


        /// <summary>
        /// On success returns the service's code; when the service cannot be reached it returns 0,
        /// with p_data_out set to the int 0 and p_txtError set to the exception message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so a later reconnect replays exactly what
                // the COM caller passed.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the final catch
                // reports with its message only, without the type name.
                object[] pDATAIN = (object[])p_data_in;
                object[] pDATAOUT;

                int iCodRet = com.ProgramLogin(pDATAIN, out pDATAOUT, out p_txtError);
                p_data_out = pDATAOUT;
                return iCodRet;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The boxed int 0 replaces the normal object[] output; InicializaServer checks for
                // an int to tell this path apart from a real login reply.
                p_data_out = 0; 
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0; 
                p_txtError = e.Message;
                return 0;

            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// The input is converted before the try, so a non-array, non-DBNull input throws
        /// InvalidCastException straight to the caller instead of as a COMException.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] pData;
            if (pDataIN is System.DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
                pData = (Object[])pDataIN;

            try
            {
                Object[] pDatOUT;
                int iCodRet = com.Generic(pData, out pDatOUT);

                pDataOUT = pDatOUT;

                return iCodRet;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects. A communication failure or a timeout surfaces as
                // MensajeInactividad for the client to handle by logging in again.
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }


        }

        /// <summary>
        /// This method and the four after it never reconnect, and they put two spaces between the
        /// exception type name and the message text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Only pArrPrograma is cast to object[]; the three strings are passed through unchanged.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] pDatOUT;
                
                Object[] pDATAIN = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(pDATAIN, pStParams, pStTipUsua, pStCodUsua, out pDatOUT);

                pDataOUT = pDatOUT;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// A null input casts to a null array and is sent as null; an input of any other non-array
        /// type throws InvalidCastException and is reported through the final catch.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// Like AS_ApplyUpdates, this method retries once after both a communication failure and a
        /// timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] pDATAOUT;
                Object[] pDATAIN = (object[])pDataIN;
                int iCodRet;

                iCodRet = com.EjecutarSQL(pDATAIN, out pDATAOUT, out pStError);
                pDataOUT = pDATAOUT;
                return iCodRet;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Variables declared in the try are out of scope in the catch, so the input is
                // cast again and new locals receive the retry's output.
                InicializaServer();
                Object[] pDatOUT;
                Object[] pDATAIN = (object[])pDataIN;
                int iCodRet;

                iCodRet = com.EjecutarSQL(pDATAIN, out pDatOUT, out pStError);
                pDataOUT = pDatOUT;
                return iCodRet;
            }
            catch (TimeoutException e)
            {
                // The timeout path repeats the same reconnect and retry, and an exception from the
                // retry propagates without conversion to COMException.
                InicializaServer();
                Object[] pDatOUT;
                Object[] pDATAIN = (object[])pDataIN;
                int iCodRet;

                iCodRet = com.EjecutarSQL(pDATAIN, out pDatOUT, out pStError);
                pDataOUT = pDatOUT;
                return iCodRet;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
