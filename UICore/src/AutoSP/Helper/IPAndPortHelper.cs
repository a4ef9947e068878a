using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace UICore.AutoSP.Helper
{
    /// <summary>
    /// Finds local ports that no TCP or UDP socket of this machine is using.
    /// </summary>
    public static class IPAndPortHelper
    {
        public static bool PortIsAvailable(int port)
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            return !properties.GetActiveTcpListeners()
                .Concat(properties.GetActiveUdpListeners())
                .Concat(properties.GetActiveTcpConnections().Select(c => c.LocalEndPoint))
                .Any(e => e.Port == port);
        }

        /// <summary>
        /// The first free port from start upwards; throws when none is left.
        /// </summary>
        public static int GetFirstAvailablePort(int start)
        {
            for (int port = start; port <= IPEndPoint.MaxPort; port++)
            {
                if (PortIsAvailable(port))
                {
                    return port;
                }
            }
            throw new InvalidOperationException($"no free port from {start}");
        }
    }
}
