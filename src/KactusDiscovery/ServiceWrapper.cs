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
        /// valueA is the app server's host name and valueB its TCP port, as given to Set_Appserver.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmPreMsWCF");
            channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
