using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel of contract T to the application server. The contract is
    /// session-mode, so the binding is net.tcp, which carries a session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// servidor is the server's host and port (for example 127.0.0.1:8523), servicio the
        /// service's name on it (AppServer).
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = fabrica.CreateChannel();
        }
    }
}
