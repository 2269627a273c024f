/*
 * Client proxy that connects to, and disconnects from, the server described by its IServerModel.
 */
using RenlaVan.Interfaces.MultiPC;

namespace RenlaVan.Interfaces.WCF
{
	public interface ISimpleProxy
	{
		IServerModel ServerModel { get; }

		void Connect();
		void Disconnect();
	}
}
