/*
 * Client side of a single instance: query or wait for its start, and request its stop.
 */
using System;

namespace RenlaVan.Interfaces.Process
{
	public interface ISingleInstanceClient
	{
		bool IsStarted();
		bool WaitUntilStarted(TimeSpan timeout);
		bool RequestToStop();
	}
}
