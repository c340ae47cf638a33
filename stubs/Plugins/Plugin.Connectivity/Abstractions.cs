// Stand-in for Plugin.Connectivity.Abstractions (the package is not served for this platform).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi, Desktop, Wimax, Other, Bluetooth }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        IEnumerable<ConnectionType> ConnectionTypes { get; }

        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}
