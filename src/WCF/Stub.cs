/*
 * Stub that answers IPing. A ping names the handling thread after the calling client and always
 * returns true, so a successful reply shows the service is reachable.
 */
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.WCF;

namespace RenlaVan.Utilities.WCF
{
	public abstract class Stub
		: SimpleStub
		, IPing
	{
		#region construction

		protected Stub(IDisposeStack disposeStack, bool enableMultiPC, bool logRequests = false)
			: base(disposeStack, enableMultiPC, logRequests)
		{
		}

		#endregion
		#region overrides

		bool IPing.Ping()
		{
			SetThreadName(WCFService.GetClientInformation<object>());
			return true;
		}

		#endregion
	}
}
