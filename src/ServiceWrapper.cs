using System.ServiceModel;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a sessionful net.tcp channel of contract T to the application server at host and port;
    /// its factory is released when the channel closes or is aborted.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress($"net.tcp://{host}:{port}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
            ((IClientChannel)Channel).Closed += (sender, e) => factory.Abort();
        }
    }
}
