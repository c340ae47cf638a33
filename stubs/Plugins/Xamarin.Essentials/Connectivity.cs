// Stand-in for Xamarin.Essentials Connectivity (the served portable build throws on this platform).
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    /// <summary>
    /// The device's network state. It starts from the environment variable MILATOR_NETWORK
    /// (internet, local or none; internet when unset) and the device stand-in may switch it, to put
    /// the phone off line and back.
    /// </summary>
    public static class Connectivity
    {
        static NetworkAccess networkAccess = FromEnvironment();

        public static NetworkAccess NetworkAccess
        {
            get => networkAccess;
            set => networkAccess = value;
        }

        static NetworkAccess FromEnvironment()
        {
            var value = Environment.GetEnvironmentVariable("MILATOR_NETWORK");
            if (string.IsNullOrWhiteSpace(value))
                return NetworkAccess.Internet;
            return Enum.TryParse(value.Trim(), true, out NetworkAccess access) ? access : NetworkAccess.Internet;
        }
    }
}
