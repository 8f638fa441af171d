using System;
using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the service pServicio of the application server at
    /// pServidor (host:port) over net.tcp, which carries the session the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String pServidor, String pServicio)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + pServidor + "/" + pServicio));
            Channel = factory.CreateChannel();
        }
    }
}
