// Stand-in of the Valrevia application server, the WCF service behind IKNmPesunWCF: a per-session
// ServiceHost over net.tcp whose data is a SQLite file; a provider is the table of that name.
// Run with Mono: AppServer.exe <port> <database file> [<script.sql>]
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmPesunBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
	/// <summary>
	/// Servicio de una sesión de cliente: recuerda el usuario que ingresó y su empresa.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	public class Servicio : IKNmPesunWCF
	{
		public static string Conexion;
		private object[] usuario;
		private object empresa;

		/// <summary>
		/// Ejecuta sql con sus parámetros; devuelve las filas y en cambios las filas modificadas.
		/// </summary>
		public static object[] Ejecutar(string sql, object[] parametros, out int cambios)
		{
			using (SqliteConnection conexion = new SqliteConnection(Conexion))
			{
				conexion.Open();
				SqliteCommand comando = new SqliteCommand(sql, conexion);
				foreach (object parametro in parametros)
					comando.Parameters.Add(new SqliteParameter { Value = parametro });
				List<object> filas = new List<object>();
				using (SqliteDataReader lector = comando.ExecuteReader())
				{
					while (lector.Read())
					{
						object[] fila = new object[lector.FieldCount];
						lector.GetValues(fila);
						filas.Add(Array.ConvertAll(fila, valor => valor is DBNull ? null : valor));
					}
					lector.Close();
					cambios = lector.RecordsAffected;
				}
				return filas.ToArray();
			}
		}

		public static object[] Ejecutar(string sql, params object[] parametros)
		{
			int cambios;
			return Ejecutar(sql, parametros, out cambios);
		}

		/// <summary>
		/// Nombres de las columnas de la tabla del proveedor.
		/// </summary>
		private static object[] Columnas(string ProviderName)
		{
			return Array.ConvertAll(Ejecutar("PRAGMA table_info(" + ProviderName + ")"), fila => ((object[])fila)[1]);
		}

		private static string Marcas(int cantidad)
		{
			return string.Join(", ", Enumerable.Repeat("?", cantidad));
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			List<object> errores = new List<object>();
			foreach (object[] fila in (object[])Delta)
			{
				try
				{
					Ejecutar("INSERT OR REPLACE INTO " + ProviderName + " VALUES (" + Marcas(fila.Length) + ")", fila);
				}
				catch (SqliteException e)
				{
					errores.Add(e.Message);
				}
			}
			ErrorCount = errores.Count;
			return errores.Count == 0 ? null : errores.ToArray();
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			object[] filas = Ejecutar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
			if (Count >= 0 && filas.Length > Count)
				Array.Resize(ref filas, Count);
			RecsOut = filas.Length;
			return filas;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Ejecutar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " IN (" + Marcas(Data.Length) + ")", Data);
		}

		public object AS_GetProviderNames()
		{
			object[] tablas = Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
			return string.Join(",", Array.ConvertAll(tablas, fila => ((object[])fila)[0]));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return Columnas(ProviderName);
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			object[] filas = Ejecutar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = ?", Row);
			return filas.Length == 0 ? null : filas[0];
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			int cambios;
			Ejecutar(CommandText, Params as object[] ?? new object[] { Params }, out cambios);
			Params = cambios;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			object[] filas = Ejecutar("SELECT CODIGO, NOMBRE FROM USUARIOS WHERE CODIGO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]);
			pDataOUT = null;
			pStError = "";
			if (filas.Length == 0)
			{
				pStError = "Usuario o clave incorrectos";
				return 1;
			}
			usuario = (object[])filas[0];
			pDataOUT = usuario;
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
			return pDataOUT.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Ejecutar("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE CODIGO = ?", pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = new object[pArrPrograma.Length];
			for (int i = 0; i < pArrPrograma.Length; i++)
			{
				object[] filas = Ejecutar("SELECT PATH FROM PROGRAMAS WHERE CODIGO = ?", pArrPrograma[i]);
				pDataOUT[i] = filas.Length == 0 ? "" : ((object[])filas[0])[0] + " " + pStParams;
			}
		}

		public int GenerarRMT(object[] pDataIN)
		{
			object[] filas = Ejecutar("INSERT INTO RMT (EMPRESA, USUARIO, DATOS) VALUES (?, ?, ?); SELECT last_insert_rowid()"
				, empresa, usuario[0], string.Join(";", pDataIN));
			return Convert.ToInt32(((object[])filas[0])[0]);
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			empresa = pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = null;
			pStError = "";
			try
			{
				pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
				return 0;
			}
			catch (SqliteException e)
			{
				pStError = e.Message;
				return 1;
			}
		}
	}

	/// <summary>
	/// Mono no aplica [ServiceKnownType] en operaciones síncronas: cada serializador conoce object[].
	/// </summary>
	public class Serializador : DataContractSerializerOperationBehavior
	{
		public Serializador(OperationDescription operacion) : base(operacion)
		{
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
		}
	}

	/// <summary>
	/// Mono envía las fallas sin RelatesTo: cada excepción vuelve como falla con su mensaje y RelatesTo.
	/// </summary>
	public class Fallas : IServiceBehavior, IErrorHandler
	{
		public bool HandleError(Exception error)
		{
			return true;
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
			fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher despachador in serviceHostBase.ChannelDispatchers)
				despachador.ErrorHandlers.Add(this);
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase
			, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}

	/// <summary>
	/// Mono guarda los canales aceptados y, al aceptar otro cliente, lee el extremo remoto de cada uno:
	/// si uno acaba de cerrarse, el cliente nuevo se pierde. Esta colección no guarda ninguno.
	/// </summary>
	public class SinCanales : SynchronizedCollection<IDuplexSessionChannel>
	{
		/// <summary>
		/// Stores nothing, unlike SynchronizedCollection, whose InsertItem puts the item at index;
		/// Count always stays zero.
		/// </summary>
		protected override void InsertItem(int index, IDuplexSessionChannel item)
		{
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			Servicio.Conexion = "Data Source=" + args[1];
			if (args.Length > 2)
				Servicio.Ejecutar(File.ReadAllText(args[2]));
			ServiceHost host = new ServiceHost(typeof(Servicio));
			ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IKNmPesunWCF), new NetTcpBinding(SecurityMode.None)
				, "net.tcp://127.0.0.1:" + args[0] + "/IKNmPesunWCF");
			foreach (OperationDescription operacion in punto.Contract.Operations)
			{
				operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				operacion.Behaviors.Add(new Serializador(operacion));
			}
			host.Description.Behaviors.Add(new Fallas());
			host.Open();
			BindingFlags privado = BindingFlags.NonPublic | BindingFlags.Instance;
			object transacciones = host.ChannelDispatchers[0].Listener;
			object escucha = transacciones.GetType().GetField("inner_listener", privado).GetValue(transacciones);
			escucha.GetType().GetField("accepted_channels", privado).SetValue(escucha, new SinCanales());
			Console.WriteLine("AppServer escuchando en " + punto.Address);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
