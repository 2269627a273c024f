/*
 * WCF service contract with a single operation, Ping, which returns a bool.
 */
using System.ServiceModel;

namespace RenlaVan.Interfaces.WCF
{
	[ServiceContract]
	public interface IPing
	{
		[OperationContract]
		bool Ping();
	}
}
