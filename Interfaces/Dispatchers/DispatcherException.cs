using System;

namespace RenlaVan.Interfaces.Dispatchers
{
	/// <summary>
	/// A failed dispatcher item; a handler sets Handled to stop it being rethrown.
	/// </summary>
	public class DispatcherException
	{
		public bool DuringPost { get; set; }
		public Exception Exception { get; set; }
		public bool Handled { get; set; }
	}
}
