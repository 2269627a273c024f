using RenlaVan.Interfaces.WCF;

namespace RenlaVan.Utilities.WCF
{
	public static class WCFConnection
	{
		public static string FormatURI(string uri, bool enableTCP, string serviceHostNameOrIPAddress, int tcpPortNumber)
		{
			var returnValue = Bindings.FormatURI(uri, enableTCP, serviceHostNameOrIPAddress, tcpPortNumber);
			return returnValue;
		}
	}
}
