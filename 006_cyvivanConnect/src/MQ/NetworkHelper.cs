using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace cyvivan.Connect.MQ
{
    public static class NetworkHelper
    {
        /// <summary>
        /// The address family to reach <paramref name="host"/> with, starting from the one the
        /// library asks for: IPv6 only when it is enabled and the host has an IPv6 address, else
        /// IPv4 when the host has an IPv4 address.
        /// </summary>
        public static AddressFamily EnsureValidIPvXAddressFamiliy(AddressFamily family, string host, bool enableIPv6)
        {
            var families = Dns.GetHostAddresses(host).Select(a => a.AddressFamily).ToList();
            var ipv6 = enableIPv6 && families.Contains(AddressFamily.InterNetworkV6);

            if (family == AddressFamily.InterNetworkV6 && ipv6)
                return AddressFamily.InterNetworkV6;
            if (families.Contains(AddressFamily.InterNetwork))
                return AddressFamily.InterNetwork;
            return ipv6 ? AddressFamily.InterNetworkV6 : family;
        }
    }
}
