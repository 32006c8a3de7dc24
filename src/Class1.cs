/*
 * Exposes a COM class that forwards each call to the operation of the same name on a WCF service
 * channel. On the way in, COM variants are turned into object arrays, and WCF errors come back as
 * COMException. Set_Appserver must run first: it builds the channel from a host and port and
 * stores both, and ProgramLogin stores its input so the session can be rebuilt later. After a
 * CommunicationException or TimeoutException, several methods call InicializaServer, which
 * rebuilds the channel and replays the stored login, and then send the call once more; the other
 * methods report the error or return it in out parameters. Dispose closes the last channel.
 */
using System;
using System.Net.Security;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmPiangBD.ServiceReference;


namespace KNmPiangBD
{
    /// <summary>
    /// COM view of the class. The fixed Guid keeps the interface identity stable for COM clients
    /// bound to it, and KNmPiang implements each member by forwarding it to the WCF operation of
    /// the same name.
    /// </summary>
    [Guid("0A26250D-A66D-4FB3-B845-721BF8BE001B")]
    [ComVisible(true)]
    public interface IKNmPiang
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// member uses.
        /// </summary>
        void Set_Appserver(String host, String port);
        /// <summary>
        /// Returns the service result, but communication and timeout errors come back as 0 with the
        /// message in p_txtError rather than as an exception.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);

        /// <summary>
        /// EjecutarSQL and Progreso reconnect and retry once on communication or timeout errors,
        /// while Procesar returns 0 with the message in pStError instead.
        /// </summary>
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
        Int32 Procesar(Object pDataIn, out Object pDataOut, out String pStError);
        Int32 Progreso(Object pDataIn, out Object pDataOut, out String pStError);
    }

    /// <summary>
    /// Implementación de interfaz IAppServer COM
    /// </summary>
    [Guid("59E44FFA-7732-4527-8475-8B7780CCE256")]
    [ProgId("KNmPiangBD.KNmPiang")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]

    public class KNmPiang : IKNmPiang, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text placed after the exception type name when a communication or timeout error is
        /// reported without a retry.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service, null until Set_Appserver runs. A call made before that
        /// dereferences null, and the catch-all blocks turn the resulting NullReferenceException
        /// into a COMException.
        /// </summary>
        private IKNmPiangWCF com;
        //Usado para la reconección en caso de que cierre por inactividad
        private Object g_data_in;
        /// <summary>
        /// Receive the output and error text of the login that InicializaServer replays. Only the
        /// error text is read, to build the exception when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private String g_Txterror;
        /// <summary>
        /// Stored by Set_Appserver so InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        private String g_host;
        private String g_port;


        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor, and no
        /// channel exists until Set_Appserver is called.
        /// </summary>
        public KNmPiang()
        {
        }

        /// <summary>
        /// Rebuilds the session after a lost connection by creating a new channel to the stored
        /// host and port and sending the stored login input again. It throws only when that login
        /// returns 1; a login that itself hits a communication or timeout error returns 0, so the
        /// caller goes on to retry on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // The message is the error text returned by the replayed login.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Host and port are stored first for later reconnection. The old channel is aborted only
        /// after the new one is assigned to com.
        /// </summary>
        public void Set_Appserver(String host, String port)
        {
            g_host = host;
            g_port = port;

            IKNmPiangWCF previous = com;
            com = new ServiceWrapper<IKNmPiangWCF>(host, port).Channel;
            // The replaced channel may hold a lost session, where Close could throw or wait, so it
            // is aborted.
            if (previous != null)
                ((IClientChannel)previous).Abort();
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region Implementación de la interfaz IAppServer

        /// <summary>
        /// Sends a delta of changes. On a communication or timeout error the session is rebuilt and
        /// the call is sent once more with the same arguments.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Object returnValue;

            try
            {
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back to COM as DBNull.Value, which marshals as a null variant
                // rather than an empty one.
                if (returnValue == null)
                    return DBNull.Value;
                else
                    return returnValue;
            }
            catch (FaultException Fault)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first; otherwise a service fault would trigger a reconnection instead of being
                // reported.
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                // If the retried call throws, that exception leaves the method unconverted,
                // because sibling catch clauses do not handle exceptions thrown inside a catch
                // block.
                InicializaServer();
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null)
                    return DBNull.Value;
                else
                    return returnValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null)
                    return DBNull.Value;
                else
                    return returnValue;
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, so the text is the full type
                // name followed directly by the message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records. Params from COM may be DBNull, a single value or an array, and it is
        /// reshaped into the array that the contract requires.
        /// </summary>
        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            Object returnValue;
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string, which the branch below wraps, so the service
            // receives a one-element array holding an empty string.
            if (Params is System.DBNull)
                Params = "";
            Object[] arrParams;
            if ((Params is Object[]) && (!(Params is System.DBNull)))
            {
                arrParams = (Object[])Params;
            }
            else
            {
                // A non-array value is wrapped, so Params = 5 gives arrParams = { 5 }.
                arrParams = new Object[1];
                arrParams[0] = Params;
            }

            try
            {
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The array the service returns by reference is discarded, and the COM caller gets
                // an empty string back in Params.
                Params = "";
                return returnValue;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, null or an object array. The cast runs before the try, so any other
        /// type raises InvalidCastException to the caller without conversion to COMException.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            Object[] arrParams;
            if (!(Data is System.DBNull))
            {
                arrParams = (Object[])Data;
            }
            else
            {
                // DBNull becomes a one-element array holding an empty string.
                arrParams = new Object[1];
                arrParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                // Only communication errors reconnect and retry here; a timeout is reported with
                // the inactivity text.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException Fault)
            {
                // The type name is followed directly by Message, with no space between them.
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {

                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Lists provider names, reconnecting and retrying once only after a communication error.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once after a communication error, while a timeout is reported
        /// with the inactivity text.
        /// </summary>
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Requests a row, with the same error handling as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Runs a command with no reconnection: every failure, a lost connection included, is
        /// reported as a COMException.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                 com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region Implementación de componente

        /// <summary>
        /// Stores the raw input before anything else, so InicializaServer can replay it later even
        /// if this attempt fails.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // The input must be an object array; any other type raises InvalidCastException,
                // reported as a COMException carrying only its message.
                Object[] pDataIn = (Object[])p_data_in;
                Object[] pDataOut;
                Int32 result = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return result;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                // A communication or timeout error raises no exception: the output is the boxed
                // integer 0, the message goes to p_txtError and the result is 0.
                p_data_out = 0;
                p_txtError = Fault.Message;
                return 0;
            }
            catch (TimeoutException Fault)
            {
                p_data_out = 0;
                p_txtError = Fault.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Does not reconnect, unlike the record calls, and reports a lost connection or a timeout
        /// with the inactivity text.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] arrParams;
            if (pDataIN is System.DBNull)
            {
                // DBNull input becomes a one-element array holding an empty string. Any other
                // input that is not an array fails the cast before the try and reaches the caller
                // unconverted.
                arrParams = new Object[1];
                arrParams[0] = "";
            }
            else
            {
                arrParams = (Object[])pDataIN;
            }
            try
            {
                Object[] paramsOut;
                Int32 result = com.Generic(arrParams, out paramsOut);
                pDataOUT = paramsOut;
                return result;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reads the server's date and time with no retry, and reports errors with two spaces
        /// between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reports errors the same way as BuscarFechaServidor, for a call that returns nothing.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array input and the array output both cross COM as Object, and the input
        /// must be an object array.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] pDataIN = (Object[])pArrPrograma;
                Object[] pArrTemp;
                com.BuscarPathProgramaArreglo(pDataIN, pStParams, pStTipUsua, pStCodUsua, out pArrTemp);
                pDataOUT = pArrTemp;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result; the input must be an object array.
        /// </summary>
        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] pParam = (Object[])pDataIN;
                return com.GenerarRMT(pParam);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] pParam = (Object[])pDataIN;
                com.AsignaEmpresa(pParam);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Fault)
            {
                throw new COMException(Fault.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Runs the request and retries once on a rebuilt session after a communication or timeout
        /// error.
        /// </summary>
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] pParams = (Object[])pDataIN;
                Object[] outParams;
                Int32 result = com.EjecutarSQL(pParams, out outParams,out pStError);
                pDataOUT = outParams;
                return result;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because the try block's locals are out of scope here.
                Object[] pParams = (Object[])pDataIN;
                Object[] outParams;
                Int32 result = com.EjecutarSQL(pParams, out outParams, out pStError);
                pDataOUT = outParams;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] pParams = (Object[])pDataIN;
                Object[] outParams;
                Int32 result = com.EjecutarSQL(pParams, out outParams, out pStError);
                pDataOUT = outParams;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            
        }

        /// <summary>
        /// As in ProgramLogin, communication and timeout errors return 0, with the message in
        /// pStError and the boxed integer 0 in pDataOut, and there is no retry.
        /// </summary>
        public Int32 Procesar(Object pDataIn, out Object pDataOut, out String pStError)
        {
            try
            {
                Object[] pDatos = (Object[])pDataIn;
                Object[] pDatosOut;
                Int32 result = com.Procesar(pDatos, out pDatosOut, out pStError);
                pDataOut = pDatosOut;
                return result;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException Fault)
            {
                pDataOut = 0;
                pStError = Fault.Message;
                return 0;
            }
            catch (TimeoutException Fault)
            {
                pDataOut = 0;
                pStError = Fault.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            

        }

        /// <summary>
        /// Uses the same retry pattern as EjecutarSQL, so a progress query survives one lost
        /// session.
        /// </summary>
        public Int32 Progreso(Object pDataIn, out Object pDataOut, out String pStError)
        {
            try
            {
                Object[] pDatos = (Object[])pDataIn;
                Object[] pDatosOut;
                Int32 result = com.Progreso(pDatos, out pDatosOut, out pStError);
                pDataOut = pDatosOut;
                return result;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object[] pDatos = (Object[])pDataIn;
                Object[] pDatosOut;
                Int32 result = com.Progreso(pDatos, out pDatosOut, out pStError);
                pDataOut = pDatosOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] pDatos = (Object[])pDataIn;
                Object[] pDatosOut;
                Int32 result = com.Progreso(pDatos, out pDatosOut, out pStError);
                pDataOut = pDatosOut;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        #endregion

        /// <summary>
        /// Closes the channel of the most recent Set_Appserver call; Set_Appserver has already
        /// aborted the channels it replaced.
        /// </summary>
        public void Dispose()
        {
            // com is null when Set_Appserver was never called, and in that case nothing is closed.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Close on a faulted channel throws, so a faulted channel is aborted instead.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }

}
