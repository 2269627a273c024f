/*
 * Looks up this machine's first IPv4 address and resolves names or addresses through DNS.
 * ResolveHostNameViaDNS returns its input unchanged when the lookup fails.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RenlaVan.Interfaces.Process;


namespace RenlaVan.Utilities.Network
{
    public static class NetworkUtils
    {
        public static string GetLocalIPAddress()
        {
            // Only InterNetwork (IPv4) entries count, so a host with only IPv6 addresses yields
            // the unknown-address constant.
            IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
            return ipAddress == null ? Constants.UnknownIPAddress : ipAddress.ToString();
        }

        public static string ResolveHostNameViaDNS(string hostNameOrIPAddress)
        {
            try
            {
                return Dns.GetHostEntry(hostNameOrIPAddress).HostName;
            }
            catch
            {
                return hostNameOrIPAddress;
            }
        }
    }
}
