/*
 * Client proxy that adds Ping to the Connect and Disconnect of ISimpleProxy.
 */
namespace RenlaVan.Interfaces.WCF
{
	public interface IProxy : ISimpleProxy
	{
		bool Ping();
	}
}
