/*
 * Adds a ping to SimpleProxy for channels that implement IPing. It exposes that ping through
 * IProxy and also registers disconnection on the dispose stack.
 */
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Interfaces.WCF;
using RenlaVan.Utilities.Dispose;

namespace RenlaVan.Utilities.WCF
{
	public abstract class Proxy<TChannel>
		: SimpleProxy<TChannel>
		, IProxy
		where TChannel : IPing
	{
		public IProxy ProxyItf => this;

		#region overrides

		bool IProxy.Ping()
		{
			return Ping();
		}

		#endregion

		#region construction

		protected Proxy(IDisposeStack disposeStack, IServerModel serverModel, bool recoverRemoteCall, bool rethrowExceptionOnRemoteCall)
			: base(disposeStack, serverModel, recoverRemoteCall, rethrowExceptionOnRemoteCall)
		{
			DisposeStack.Push(new DisposableAction(DisconnectFromStub));
		}

		#endregion
		#region internals

		private bool Ping()
		{
			// Uses fixed flags, recover true and rethrow false, whatever the constructor was
			// given, so a failed ping does not throw. It yields false when no connection exists.
			return DoRemoteCall((channel) => channel.Ping(), true, false);
		}

		#endregion
	}
}
