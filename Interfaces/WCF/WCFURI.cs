/*
 * Scheme prefixes for named-pipe and TCP endpoint addresses.
 */
namespace RenlaVan.Interfaces.WCF
{
	public static class WCFURI
	{
		public const string NamedPipePrefixBinding = "net.pipe://";
		public const string TCPPrefixBinding = "net.tcp://";
	}
}
