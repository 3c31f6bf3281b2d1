/*
 * Exposes a WCF service channel to COM clients by forwarding each call to IKNmPesunWCF and turning
 * WCF exceptions into COMException. Set_Appserver must run first, because it creates the channel.
 * ProgramLogin records its input so that InicializaServer can later rebuild the channel and log in
 * again. After a CommunicationException, AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL reconnect and retry once;
 * AS_GetRecords also does this after a timeout. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KNmPesunBD.ServiceReference;
using System.ServiceModel;
using ValreviaDiscovery;

namespace KNmPesunBD
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("62855CBC-518C-41A9-9D60-8DF4707349E6")]
	[ProgId("KNmPesunBD.KNmPesun")]
	public class KNmPesun : IKNmPesun, IAppServer, IDisposable
	{
		/// <summary>
		/// Channel proxy built by Set_Appserver; it is null until then, so an earlier call ends in
		/// a general catch and surfaces as a COMException.
		/// </summary>
		private IKNmPesunWCF com;
		/// <summary>
		/// Appended to the exception type name when a call fails with a timeout or a communication
		/// error that is not retried.
		/// </summary>
		private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		//Parámetros Autoconexion
		private object g_data_in = null;
		private object g_data_out;
		private string g_Txterror;
		private string g_servidor;
		private string g_puerto;
		/// <summary>
		/// Metodo que en caso de perder la conexion con el servidor la vuelve a inicializar.
		/// </summary>
		private void InicializaServer()
		{
			// Replays the saved address first, so the login below goes through a fresh channel.
			Set_Appserver(g_servidor, g_puerto);
			// Only a return of 1 counts as failure here; ProgramLogin returns 0 after a
			// communication error or timeout, so a failed reconnect does not throw at this point.
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
			{
				throw new COMException(g_Txterror);
			}
		}

		public void Set_Appserver(string servidor, string puerto)
		{
			g_servidor = servidor;
			g_puerto = puerto;
			// Each call replaces com with a new channel for the given host and port.
			com = new ServiceWrapper<IKNmPesunWCF>(servidor, puerto).Channel;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object rtnApplyUpdates;
			try
			{
				rtnApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
				// A null reply reaches the COM caller as DBNull.Value.
				if (rtnApplyUpdates == null)
					return DBNull.Value;
				else
					return rtnApplyUpdates;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				// An exception from this retry is thrown from inside a catch clause, so the
				// sibling catch clauses below do not handle it and it reaches the caller
				// unconverted.
				InicializaServer();
				// The retry sends the same arguments, so ErrorCount and OwnerData come from this
				// second call.
				object data2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
				if (data2 == null)
					return DBNull.Value;
				else
					return data2;
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options
			, string CommandText, ref object Params, ref object OwnerData)
		{
			// The service takes an object[]; null text becomes "", and DBNull params become "". A
			// single value is wrapped in a one-element array, for example 5 becomes {5}, while an
			// object[] such as {1, 2} passes unchanged.
			if (CommandText == null)
				CommandText = "";

			if (Params is DBNull)
				Params = "";

			object[] arrData;
			if (Params is object[] && !(Params is DBNull))
				arrData = (object[])Params;
			else
			{
				arrData = new object[1];
				arrData[0] = Params;
			}

			try
			{
				object rtnData = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref arrData, ref OwnerData);
				// Any change the service makes to arrData is not copied back; on success the
				// caller's Params always becomes an empty string.
				Params = "";
				return rtnData;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				object data2 = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref arrData, ref OwnerData);
				Params = "";
				return data2;
			}
			catch (TimeoutException)
			{
				// AS_GetRecords is the only method that also reconnects and retries after a
				// timeout.
				InicializaServer();
				object data2 = com.AS_GetRecords(ProviderName, Count, out  RecsOut, Options, CommandText, ref arrData, ref OwnerData);
				Params = "";
				return data2;
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] arrData;
			// Data must be DBNull, null or an object[]. A different type throws
			// InvalidCastException here, before the try block.
			if (!(Data is DBNull))
				arrData = (object[])Data;
			else
			{
				arrData = new object[1];
				arrData[0] = "";
			}

			try
			{
				return com.AS_DataRequest(ProviderName, arrData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				// The reconnect replays the stored login before this single retry.
				return com.AS_DataRequest(ProviderName, arrData);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}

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
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}

		}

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
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}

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
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				// AS_Execute does not reconnect; a communication failure comes back as a
				// COMException with the service message.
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
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Stored before the call, so these login details are replayed on later reconnects
				// even if this login fails.
				g_data_in = p_data_in;
				object[] pData = (object[])p_data_in;
				object[] pDataOUT;
				// The service's return code is passed through unchanged; InicializaServer treats 1
				// as a failed login.
				int rtnProgramLogin = com.ProgramLogin(pData, out pDataOUT, out p_txtError);
				p_data_out = pDataOUT;
				return rtnProgramLogin;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				// Communication errors and timeouts do not throw here: the method returns 0, sets
				// the message as p_txtError, and sets p_data_out to the integer 0 instead of an
				// array.
				p_data_out = 0;
				p_txtError = e.Message;
				return 0;
			}
			catch (TimeoutException exp)
			{
				p_data_out = 0;
				p_txtError = exp.Message;
				return 0;
			}
			catch (Exception exp)
			{
				// Other errors, including a p_data_in that is not an object[], become a
				// COMException with only the message.
				throw new COMException(exp.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] arrData;
			// DBNull input is sent as the one-element array {""}.
			if (!(pDataIN is DBNull))
				arrData = (object[])pDataIN;
			else
			{
				arrData = new object[1];
				arrData[0] = "";
			}

			try
			{
				object[] pDataOut;
				int rtnGeneric = com.Generic(arrData, out pDataOut);
				pDataOUT = pDataOut;
				return rtnGeneric;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				// Generic does not reconnect; both communication errors and timeouts are reported
				// with the inactivity message.
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + exp.Message);
			}
		}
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
				// From here on, the type name and the message are separated by two spaces.
				throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + exp.Message);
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
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + exp.Message);
			}
		}
		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams
										, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				// The cast is inside the try block, so a non-array argument comes back as a
				// COMException naming InvalidCastException.
				object[] pData = (object[])pArrPrograma;
				object[] pResult;
				com.BuscarPathProgramaArreglo(pData, pStParams, pStTipUsua, pStCodUsua, out pResult);
				pDataOUT = pResult;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + exp.Message);
			}
		}

		public int GenerarRMT(object pDataIN)
		{
			try
			{
				object[] pData = (object[])pDataIN;
				return com.GenerarRMT(pData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + exp.Message);
			}
		}
		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] pData = (object[])pDataIN;
				com.AsignaEmpresa(pData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + exp.Message);
			}
		}
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] pData = (object[])pDataIN;
				object[] pDataOut;
				int rtnEjecutarSQL = com.EjecutarSQL(pData, out pDataOut, out pStError);
				pDataOUT = pDataOut;
				return rtnEjecutarSQL;
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException)
			{
				// EjecutarSQL reconnects and repeats the whole call once, including the cast, so
				// pDataOUT and pStError come from the retry.
				InicializaServer();
				object[] pData = (object[])pDataIN;
				object[] pDataOut;
				int rtnEjecutarSQL = com.EjecutarSQL(pData, out pDataOut, out pStError);
				pDataOUT = pDataOut;
				return rtnEjecutarSQL;
			}
			catch (TimeoutException exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (Exception exp)
			{
				throw new COMException(exp.GetType().FullName + "  " + exp.Message);
			}

		}
		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}
		#region Implementación IDisposable 
		public void Dispose()
		{
			// A faulted channel is aborted rather than closed, because closing a faulted WCF
			// channel throws.
			if (com != null)
				if (((IClientChannel)com).State == CommunicationState.Faulted)
					((IClientChannel)com).Abort();
				else
					((IClientChannel)com).Close();
		}

		#endregion
	}
}
