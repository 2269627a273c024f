/*
 * WCF contract for callback subscriptions. The Guid cookie returned by Subscribe identifies the
 * subscription that the other three operations read, change or end.
 */
using System;
using System.ServiceModel;

namespace RenlaVan.Interfaces.WCF
{
	[ServiceContract]
	public interface ISubscription
	{
		[OperationContract]
		Guid Subscribe(string[] callbacksOfInterest);

		[OperationContract]
		void UnSubscribe(Guid cookie);

		[OperationContract]
		string[] GetCallbacksOfInterest(Guid cookie);

		[OperationContract]
		void SetCallbacksOfInterest(Guid cookie, string[] notifications);
	}
}
