// Stand-in for Plugin.Connectivity CrossConnectivity (the package is not served for this platform).
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> implementation = new Lazy<IConnectivity>(() => new ConnectivityImplementation());

        public static IConnectivity Current => implementation.Value;
    }

    /// <summary>
    /// Follows the device's network state (Xamarin.Essentials Connectivity): connected means WiFi;
    /// without a network there is no connection type. IsRemoteReachable opens a real TCP connection.
    /// </summary>
    public class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.None && Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Unknown;

        public IEnumerable<ConnectionType> ConnectionTypes
        {
            get
            {
                if (IsConnected)
                    yield return ConnectionType.WiFi;
            }
        }

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (string.IsNullOrWhiteSpace(host))
                throw new ArgumentNullException(nameof(host));

            if (!IsConnected)
                return false;

            // The callers pass a URL; only its host name is connected to.
            host = host.Replace("http://www.", string.Empty)
                       .Replace("http://", string.Empty)
                       .Replace("https://www.", string.Empty)
                       .Replace("https://", string.Empty)
                       .TrimEnd('/');
            var slash = host.IndexOf('/');
            if (slash >= 0)
                host = host.Substring(0, slash);

            using (var client = new TcpClient())
            using (var cts = new CancellationTokenSource(msTimeout))
            {
                try
                {
                    await client.ConnectAsync(host, port, cts.Token);
                    return client.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
