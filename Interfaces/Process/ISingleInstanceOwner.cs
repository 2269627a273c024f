/*
 * Owner side of a single instance: announce its start, then poll or wait for a stop request.
 */
using System;

namespace RenlaVan.Interfaces.Process
{
	public interface ISingleInstanceOwner
	{
		bool SetStarted();
		bool IsStopRequested();
		bool WaitUntilStopRequested(TimeSpan timeout);
	}
}
