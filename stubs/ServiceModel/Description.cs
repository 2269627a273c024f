// A stand-in for WCF (System.ServiceModel.Description and .Discovery): behaviors are kept, not
// enforced, and discovery endpoints have no address.
using System.Collections.ObjectModel;

namespace System.ServiceModel.Description
{
	public interface IServiceBehavior
	{
	}

	public class ServiceDescription
	{
		public Collection<IServiceBehavior> Behaviors { get; } = new Collection<IServiceBehavior>();
	}

	public class ServiceEndpoint
	{
		public Type Contract { get; internal set; }
		public Uri Address { get; internal set; }
	}

	public class ServiceThrottlingBehavior : IServiceBehavior
	{
		public int MaxConcurrentCalls { get; set; }
		public int MaxConcurrentSessions { get; set; }
	}
}

namespace System.ServiceModel.Discovery
{
	public class ServiceDiscoveryBehavior : Description.IServiceBehavior
	{
	}

	public class UdpDiscoveryEndpoint : Description.ServiceEndpoint
	{
	}
}
