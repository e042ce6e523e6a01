/*
 * Forwards each call from a COM client to a WCF session channel of the IKNmIccorWCF contract,
 * converting variant arguments into the object arrays the contract expects and turning exceptions
 * into COMException. Set_Appserver must run first because it builds the channel, and ProgramLogin
 * stores its input for later replay. On CommunicationException, EjecutarSQL and every AS_ method
 * except AS_Execute call InicializaServer, which rebuilds the channel from the stored strings and
 * replays the login, and then resend the request once. The other forwarding methods report
 * failures without reconnecting, and Dispose closes or aborts the current channel.
 */
using KactusDiscovery;
using KNmIccorBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmIccorBD
{
    /// <summary>
    /// AutoDual generates the class interface from the public members in declaration order, so
    /// adding, removing or reordering them changes the layout that early-bound COM clients were
    /// built against.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D952A267-632B-4324-B547-DCB68F92356C")]
    [ProgId("KNmIccorBD.KNmIccor")]
    public class KNmIccor : IKNmIccor, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the current session channel. Set_Appserver replaces it, so each reconnect
        /// starts a new server session, which is why InicializaServer replays the login.
        /// </summary>
        IKNmIccorWCF com;
        /// <summary>
        /// Used in place of the exception's own text, after the exception type name, when a timeout
        /// or, in several methods, a lost connection is reported.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in keeps the last ProgramLogin input for replay; g_data_out and g_Txterror only
        /// receive the replay's outputs, and g_Txterror becomes the message if the replay returns
        /// 1.
        /// </summary>
        object g_data_in, g_data_out;
        string g_Txterror;

        /// <summary>
        /// Arguments of the last Set_Appserver call, kept so InicializaServer can build a fresh
        /// channel with the same values.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// COM activation by ProgId needs a public parameterless constructor. No channel exists
        /// until Set_Appserver runs, so forwarding calls made before it fail with a wrapped
        /// NullReferenceException.
        /// </summary>
        public KNmIccor() { }

        /// <summary>
        /// Reconnects by calling Set_Appserver with the stored strings, then replays ProgramLogin
        /// with the stored input. It throws only when the login returns 1. Any other result,
        /// including the 0 that ProgramLogin returns after a connection failure or timeout, lets
        /// the caller go on and resend.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(String valueA, String valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB; 
            // A new wrapper is built on every call, and the field then points at its channel. The
            // previous channel, left broken by a reconnect or replaced, is aborted first.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmIccorWCF>(valueA, valueB).Channel;
        }    


    private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the current channel; a channel that Set_Appserver replaced was already aborted
        /// there.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted, which
                // drops it without the closing exchange; any other state gets a graceful Close.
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

        #region IAppServer Members

        /// <summary>
        /// FaultException derives from CommunicationException, so its catch must stay first.
        /// Otherwise server faults would trigger a reconnect and retry instead of being reported.
        /// Each retry runs once, outside any try, so a second failure reaches the COM caller as the
        /// raw exception. A timeout is reported and the delta is not resent, since the server may
        /// already have applied it.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {          
            try
            {
                var recobj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an empty one.
                if (recobj == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return recobj;                   
                }
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var recobj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (recobj == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return recobj;
                }
            }
            catch (TimeoutException ex)
            {
                // Type name and text are joined with no separator: "System.TimeoutException" is
                // followed directly by the inactivity message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Normalizes CommandText and Params into the string and object[] the contract requires.
        /// Unlike the other AS_ methods, both a lost connection and a timeout lead to a reconnect
        /// and one resend here.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; };
           
            object[] datos; 
            // A DBNull Params was already turned into "" above, so it arrives here and is sent as
            // [""]. An object[] such as {1, 2} is sent as is, any other value such as 5 is wrapped
            // as [5], and null becomes [null].
            if ((Params as object[] != null) && !(Params is System.DBNull))
            {
                datos = (object[])Params;
            }
            else
            {
                datos = new object[1];
                datos[0] = Params;
            }           

            try
            {             
                var recobj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref datos, ref OwnerData);
                // After a successful call the caller's Params is reset to "". Anything the server
                // returns through the ref array in datos is not copied out.
                Params = "";
                return recobj;             
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var recobj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref datos, ref OwnerData);
                Params = "";
                return recobj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var recobj = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref datos, ref OwnerData);
                Params = "";
                return recobj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] datos;
            // This cast runs before the try, so a Data value that is neither DBNull nor an
            // object[] surfaces as a raw InvalidCastException rather than a COMException. A DBNull
            // Data is sent as [""], and a null Data is passed on as null.
            if (!(Data is System.DBNull))
            {
                datos = (object[])Data;
            }
            else
            {
                datos = new object[1];
                datos[0] = "";
            }  

            try
            {
                return this.com.AS_DataRequest(ProviderName, datos);    
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, datos);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetProviderNames()
        {            
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// OwnerData travels to the server and back by ref, and the same variable is sent again if
        /// the request is resent after a reconnect.
        /// </summary>
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {            
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded untouched, with none of the DBNull or array conversion that
        /// AS_DataRequest applies to Data.
        /// </summary>
        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Does not reconnect. A lost connection becomes a COMException carrying only the
        /// exception's message, with no type name, and the command is not resent.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region IKNmIccor Members

        /// <summary>
        /// Does not throw for a lost connection or a timeout. Instead it returns 0, sets p_data_out
        /// to the boxed integer 0 and sets p_txtError to the exception text. Server faults and any
        /// other exception, such as a payload that is not an object[], become a COMException with
        /// the message only.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a login that then fails becomes the
                // input that InicializaServer replays.
                g_data_in = p_data_in;
                var datos = (object[])p_data_in;
                object[] data_out;
                var retorno = this.com.ProgramLogin(datos, out data_out, out p_txtError);
                p_data_out = data_out;
                return retorno;
            }
            catch(FaultException ex)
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datos;
            // DBNull is sent as [""]. Any other input must be an object[], and this cast runs
            // before the try, so a mismatch surfaces unwrapped. There is no reconnect: a lost
            // connection and a timeout both report the type name joined directly to the inactivity
            // message.
            if (pDataIN is System.DBNull)
            {
                datos = new object[1];
                datos[0] = "";
            }
            else
            {
                datos = (object[])pDataIN;
            }

            try
            {                
                object[] data_out;
                var retorno = this.com.Generic(datos, out data_out);
                pDataOUT = data_out;
                return retorno;                
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+  MensajeInactividad);
            }    
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Neither this method nor the ones below, except EjecutarSQL, reconnect. Type name and
        /// text are separated by two spaces. A subclass of CommunicationException, such as
        /// EndpointNotFoundException, reports its own full name.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName+ "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+ "  " + MensajeInactividad);
            }       
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

       
        /// <summary>
        /// Passes the code string through unchanged, and every failure reaches the caller as a
        /// COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// The cast is inside the try, so a pArrPrograma that is not an object[] comes back as a
        /// COMException beginning with "System.InvalidCastException". pDataOUT is assigned only on
        /// success, which compiles because every catch throws.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var dato = (object[])pArrPrograma;
                object[] data_out;
                this.com.BuscarPathProgramaArreglo(dato, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+ "  " + MensajeInactividad);
            }            
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Returns the server's integer unchanged. A non-array input fails inside the try and is
        /// wrapped like any other exception.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                var dato = (object[])pDataIN;
                return this.com.GenerarRMT(dato);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName +  "  " + MensajeInactividad);
            }        
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same conversion and error mapping as GenerarRMT, with no result to return.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                var dato = (object[])pDataIN;
                this.com.AsignaEmpresa(dato);
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName+ "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName+ "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_GetRecords, this reconnects and retries once on a lost connection. A second
        /// failure propagates unwrapped. A timeout is reported and the statement is not resent,
        /// since the server may still be running it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var dato = (object[])pDataIN;
                object[] data_out;
                var retorno = this.com.EjecutarSQL(dato, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;                
            }            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {                
                // If the replayed login returns 1, the COMException from InicializaServer reaches
                // the caller and nothing is resent. pDataIN is cast again because the dato of the
                // try block is out of scope here.
                InicializaServer();
                var dato = (object[])pDataIN;
                object[] data_out;
                var retorno = this.com.EjecutarSQL(dato, out data_out, out pStError);
                pDataOUT = data_out;
                return retorno;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " +ex.Message);
            }
        }

        #endregion      
    }
}
