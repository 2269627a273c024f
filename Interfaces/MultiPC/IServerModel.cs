/*
 * Describes the server to reach: its host name, whether multi-PC mode is on, and whether it is
 * available.
 */
namespace RenlaVan.Interfaces.MultiPC
{
	public interface IServerModel
	{
		bool Available { get; }
		bool MultiPCEnabled { get; set; }
		string HostName { get; set; }
	}
}
