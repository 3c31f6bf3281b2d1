using System.ServiceModel;

namespace ValreviaDiscovery
{
	/// <summary>
	/// Crea el canal WCF net.tcp hacia el servidor de aplicaciones Valrevia.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		/// <summary>
		/// valueA es el nombre del servidor y valueB su puerto; el servicio se llama como el contrato T.
		/// </summary>
		public ServiceWrapper(string valueA, string valueB)
		{
			NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
			EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
			Channel = new ChannelFactory<T>(binding, address).CreateChannel();
		}
	}
}
