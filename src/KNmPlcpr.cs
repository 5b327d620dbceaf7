/*
 * Adapts COM callers to a sessionful WCF service: each forwarding method passes its arguments,
 * cast or wrapped into object arrays where the contract needs them, to the same-named operation on
 * the channel in com. Set_Appserver must run first to create that channel, and ProgramLogin saves
 * its input so InicializaServer can rebuild the channel and log in again with the same data.
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and retry once after a lost connection
 * or a timeout, four other AS_ methods only after a lost connection. Most other errors surface as
 * a COMException. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmPlcprBD
{
    /// <summary>
    /// Registers the class for COM under this GUID and ProgId; AutoDual generates a class
    /// interface, so both late-bound and early-bound COM clients reach the public members.
    /// </summary>
    [ComVisible(true)]
    [Guid("9A41C50A-24D1-4500-A935-2E30C0DC4DBE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPlcprBD.KNmPlcpr")]
        public class KNmPlcpr : IPlcProgram, Midas.IAppServer, IDisposable
        {

            /// <summary>
            /// Inactivity text used in place of the exception's own message when a timeout, or in
            /// some methods a lost connection, is reported as a COMException.
            /// </summary>
            String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
            /// <summary>
            /// Channel to the service; null until Set_Appserver runs, so a forwarding call made
            /// earlier fails with NullReferenceException inside its try and reaches the caller as a
            /// COMException through the generic handler.
            /// </summary>
            private ServiceReference.IKNmPlcprWCF com;
            /// <summary>
            /// Last value given to ProgramLogin, saved before its cast; InicializaServer replays it
            /// to open a new session after a reconnect.
            /// </summary>
            object g_data_in;
            /// <summary>
            /// Out targets of the replayed login in InicializaServer: g_data_out feeds its failure
            /// test and g_Txterror becomes the text of the COMException it throws.
            /// </summary>
            object g_data_out;
            string g_Txterror;
            /// <summary>
            /// Endpoint kept from the last Set_Appserver call so InicializaServer can build a fresh
            /// channel to the same server.
            /// </summary>
            string g_server;
            string g_port;


            

            public KNmPlcpr()
            {
            }

            /// <summary>
            /// Reconnects and logs in again so that a retried call runs in a new session on a fresh
            /// channel; the callers retry only if this returns. A login result of 1 counts as
            /// failure and ends the retry with a COMException carrying the service's error text.
            /// </summary>
            private void InicializaServer()
            {
                Set_Appserver(g_server, g_port);
                // A lost connection or timeout makes ProgramLogin return 0 with a boxed 0 in
                // g_data_out, so that stops here too instead of retrying without a session.
                if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                {
                    throw new System.Runtime.InteropServices.COMException(g_Txterror);
                }
            }

            /// <summary>
            /// Also the reconnect step inside InicializaServer, which passes back the stored
            /// endpoint; the fields are written before the channel is built, so a later reconnect
            /// targets the same server.
            /// </summary>
            public void Set_Appserver(string server, string port)
            {
                g_server = server;
                g_port = port;

                // Every call aborts the previous channel, which may be broken, and assigns a new
                // one to com.
                if (this.com != null)
                {
                    ((IClientChannel)this.com).Abort();
                }
                // Only the wrapper's Channel is kept; it is cast to IClientChannel for Abort,
                // Close and its State.
                this.com = new ServiceWrapper<ServiceReference.IKNmPlcprWCF>(g_server, g_port).Channel;
            }

            private void OnChannelFaulted(object sender, System.EventArgs e)
            {

            }

            #region Métodos de la interfaz IPlcProgram

            public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                // Catch order matters: FaultException derives from CommunicationException, so its
                // handler must come first, or a fault raised by the service would trigger a
                // reconnect and send the update again. TimeoutException is not a
                // CommunicationException and needs its own branch.
                try
                {
                    object objDevuelve = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                    // A null result is returned as DBNull.Value, which COM callers receive as a
                    // null variant rather than an empty one.
                    if (objDevuelve == null)
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return objDevuelve;
                    }
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    // The retry sits outside any try, so a second failure leaves as the raw WCF
                    // exception rather than a COMException; a failed re-login stops here with
                    // InicializaServer's COMException before the retry runs.
                    InicializaServer();
                    object objDevuelve = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                    if (objDevuelve == null)
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return objDevuelve;
                    }
                }
                catch (TimeoutException)
                {
                    InicializaServer();
                    object objDevuelve = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                    if (objDevuelve == null)
                    {
                        return DBNull.Value;
                    }
                    else
                    {
                        return objDevuelve;
                    }
                }
                catch (Exception e)
                {
                    // The text is the full type name immediately followed by the message with no
                    // separator; for a null com it starts with System.NullReferenceException.
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Normalizes Params to the object array the contract requires, then forwards; a lost
            /// connection or a timeout triggers one reconnect and a retry with the same arguments.
            /// </summary>
            public object AS_GetRecords(System.String ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
            {

                if (CommandText == null)
                    CommandText = "";

                // DBNull first becomes an empty string, which the next step wraps, so the service
                // receives a one-element array holding an empty string.
                if (Params is System.DBNull)
                {
                    Params = "";
                }

                //Parches
                object[] _Params = null;
                // An array passes through as is; any other value is wrapped as the only element,
                // e.g. a boxed 5 from COM is sent as { 5 }.
                if (Params is object[] && !(Params is System.DBNull))
                {
                    _Params = (object[])Params;
                }
                else
                {
                    _Params = new object[1];
                    _Params[0] = Params;
                }

                try
                {
                    object objDevuelve = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                    // Params is reset to an empty string after the call, so whatever the service
                    // writes back into _Params never reaches the COM caller; RecsOut and OwnerData
                    // do come back.
                    Params = "";
                    return objDevuelve;
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    InicializaServer();
                    object objDevuelve = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                    Params = "";
                    return objDevuelve;
                }
                catch (TimeoutException)
                {
                    InicializaServer();
                    object objDevuelve = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                    Params = "";
                    return objDevuelve;
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Only a lost connection is retried here; a timeout is reported with the inactivity
            /// text rather than reconnecting. AS_GetProviderNames, AS_GetParams and AS_RowRequest
            /// follow the same pattern.
            /// </summary>
            public object AS_DataRequest(string ProviderName, object Data)
            {
                Object[] _Data;

                // This cast runs before the try, so a Data value that is neither DBNull nor an
                // object array escapes as InvalidCastException rather than a COMException; DBNull
                // becomes a one-element array holding an empty string.
                if (!(Data is System.DBNull))
                    _Data = (Object[])Data;
                else
                {
                    _Data = new Object[1];
                    _Data[0] = "";
                }

                try
                {

                    return com.AS_DataRequest(ProviderName, _Data);


                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    ////No se pudo conectar al servidor remoto
                    InicializaServer();
                    return com.AS_DataRequest(ProviderName, _Data);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Takes no arguments, so nothing needs normalizing before the call.
            /// </summary>
            public object AS_GetProviderNames()
            {

                try
                {

                    return com.AS_GetProviderNames();


                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    ////No se pudo conectar al servidor remoto
                    InicializaServer();
                    return com.AS_GetProviderNames();
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// OwnerData is passed by reference and comes back with whatever the service returns.
            /// </summary>
            public object AS_GetParams(string ProviderName, ref object OwnerData)
            {
                try
                {


                    return com.AS_GetParams(ProviderName, ref OwnerData);


                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    ////No se pudo conectar al servidor remoto
                    InicializaServer();
                    return com.AS_GetParams(ProviderName, ref OwnerData);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Row is forwarded as the caller gave it, without the array wrapping used by
            /// AS_DataRequest and AS_GetRecords.
            /// </summary>
            public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
            {
                try
                {

                    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);


                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    ////No se pudo conectar al servidor remoto
                    InicializaServer();
                    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// Never reconnects: a lost connection becomes a COMException with the exception's own
            /// message, while a timeout uses the inactivity text. Params and OwnerData go through
            /// by reference unchanged, so values the service writes back reach the caller, unlike
            /// in AS_GetRecords.
            /// </summary>
            public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
            {


                try
                {

                    com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);


                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    ////No se pudo conectar al servidor remoto
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }

            }

            /// <summary>
            /// Unlike the other methods, it returns 0 on a lost connection or timeout instead of
            /// throwing, with p_data_out set to a boxed 0 and the exception message in p_txtError.
            /// </summary>
            public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
            {                

                try
                {
                    // Saved before the cast so InicializaServer can replay the login; when
                    // InicializaServer itself calls this, it just stores the same value again.
                    g_data_in = p_data_in;

                    // A non-array input fails here inside the try and is rethrown as a
                    // COMException by the generic handler.
                    Object[] _Data = (Object[])p_data_in;
                    Object[] _DataOUT;
                    int iRetorno = com.ProgramLogin(_Data, out _DataOUT, out p_txtError);
                    p_data_out = _DataOUT;
                    return iRetorno;
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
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
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
            }

            /// <summary>
            /// Never reconnects; both a lost connection and a timeout are reported as the type name
            /// followed by the inactivity text.
            /// </summary>
            public int Generic(object pDataIN, out object pDataOUT)
            {
                //Parcheee
                Object[] _DataIN;
                // DBNull is sent as a one-element array holding an empty string; any other value
                // must be an object array, and since the cast sits before the try, a mismatch
                // escapes as InvalidCastException.
                if (pDataIN is System.DBNull)
                {
                    _DataIN = new Object[1];
                    _DataIN[0] = "";
                }
                else
                {
                    _DataIN = (Object[])pDataIN;
                }


                try
                {
                    Object[] _DataOUT;
                    int iRetorno =  com.Generic(_DataIN, out _DataOUT);
                    pDataOUT = _DataOUT;
                    return iRetorno;
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                }
            }

            /// <summary>
            /// This and the methods through AsignaEmpresa never reconnect; a lost connection or a
            /// timeout becomes a COMException of the type name, two spaces and the inactivity text.
            /// </summary>
            public DateTime BuscarFechaServidor()
            {
                try
                {

                    return com.BuscarFechaServidor();

                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }

            }

            /// <summary>
            /// Forwards pStCodProg unchanged; the service sends nothing back.
            /// </summary>
            public void ActualizarSalidas(string pStCodProg)
            {
                try
                {
                    com.ActualizarSalidas(pStCodProg);
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// The cast is inside the try, so a non-array pArrPrograma becomes a COMException
            /// through the generic handler; pDataOUT is assigned only after a successful call,
            /// which suffices because every catch throws.
            /// </summary>
            public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
            {

                try
                {
                    Object[] _DataIN = (Object[])pArrPrograma;
                    Object[] _DataOUT;
                    com.BuscarPathProgramaArreglo(_DataIN, pStParams, pStTipUsua, pStCodUsua, out _DataOUT);
                    pDataOUT = _DataOUT;
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Returns the service's integer result unchanged; a non-array pDataIN fails the cast
            /// inside the try and surfaces as a COMException.
            /// </summary>
            public int GenerarRMT(object pDataIN)
            {

                try
                {
                    Object[] _DataIN = (Object[])pDataIN;

                    return com.GenerarRMT(_DataIN);

                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Same cast and error handling as GenerarRMT, with no result returned.
            /// </summary>
            public void AsignaEmpresa(object pDataIN)
            {

                try
                {
                    Object[] _DataIN = (Object[])pDataIN;

                    com.AsignaEmpresa(_DataIN);

                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (TimeoutException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            /// <summary>
            /// Retries once after a lost connection or a timeout, repeating the cast and the call
            /// on the rebuilt channel; the returned code, pDataOUT and pStError all come from
            /// whichever call completes.
            /// </summary>
            public int EjecutarSQL(object pDataIN,out object pDataOUT, out string pStError)
            {
                
                try
                {
                    Object[] _DataIN = (Object[])pDataIN;
                    Object[] _DataOUT;
                    int iRetorno = com.EjecutarSQL(_DataIN, out _DataOUT,out pStError);
                    pDataOUT = _DataOUT;
                    return iRetorno;
                }
                catch (FaultException e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.Message);
                }
                catch (CommunicationException)
                {
                    // If the re-login fails, InicializaServer's COMException leaves here; a
                    // failure of the retried call itself reaches the caller as the raw WCF
                    // exception.
                    InicializaServer();
                    Object[] _DataIN = (Object[])pDataIN;
                    Object[] _DataOUT;
                    int iRetorno= com.EjecutarSQL(_DataIN, out _DataOUT,out pStError);
                    pDataOUT = _DataOUT;
                    return iRetorno;
                }
                catch (TimeoutException)
                {
                    InicializaServer();
                    Object[] _DataIN = (Object[])pDataIN;
                    Object[] _DataOUT;
                    int iRetorno = com.EjecutarSQL(_DataIN, out _DataOUT, out pStError);
                    pDataOUT = _DataOUT;
                    return iRetorno;
                }
                catch (Exception e)
                {
                    throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
                }
            }

            #endregion
            
            /// <summary>
            /// Close on a faulted channel throws, so a faulted channel is aborted instead. Nothing
            /// happens if Set_Appserver never ran, and com keeps its reference afterwards.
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
                    {
                        channel.Close();
                    }
                }
            }
        }
    }
