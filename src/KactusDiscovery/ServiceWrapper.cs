using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel that KNmPreMs forwards every call through. NetTcp because the contract
    /// requires a session; no security, because no Windows domain stands behind the app server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        /// <summary>
        /// The host and port are the two values given to Set_Appserver.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmPreMsWCF");
            channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
