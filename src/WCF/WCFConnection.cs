/*
 * Public entry point to Bindings.FormatURI, for code outside this assembly where Bindings is
 * internal.
 */
using RenlaVan.Interfaces.WCF;

namespace RenlaVan.Utilities.WCF
{
	public static class WCFConnection
	{
		public static string FormatURI(string uri, bool enableTCP, string serviceHostNameOrIPAddress, int tcpPortNumber)
		{
			return Bindings.FormatURI(uri, enableTCP, serviceHostNameOrIPAddress, tcpPortNumber);
		}
	}
}
