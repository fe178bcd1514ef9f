using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server: a net.tcp endpoint at
    /// net.tcp://{server}/{service}, without security, since the contract requires a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="server">The server as host:port.</param>
        /// <param name="service">The service's name.</param>
        public ServiceWrapper(string server, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + server + "/" + service);
            Channel = factory.CreateChannel();
        }
    }
}
