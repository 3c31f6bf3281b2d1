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
		/// Canal a net.tcp://servidor:puerto/T; el servicio se llama como el contrato T.
		/// </summary>
		public ServiceWrapper(string servidor, string puerto)
		{
			NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
			EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
			Channel = new ChannelFactory<T>(binding, address).CreateChannel();
		}
	}
}
