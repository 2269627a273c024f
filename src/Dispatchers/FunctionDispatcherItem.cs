/*
 * Work item that runs a Func and keeps its return value for the synchronous caller to read once
 * the item's event is set.
 */
using System;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;

namespace RenlaVan.Utilities.Dispatchers
{
	public sealed class FunctionDispatcherItem<TResult> : DispatcherItem
	{
		public Func<TResult> Function { get; }
		public TResult Result { get; private set; }

		public FunctionDispatcherItem(
			Func<TResult> function, 
			DispatcherPriority priority = DispatcherPriority.Normal, 
			bool isPost = false,
			ManualResetEventSlim invokedEvent = null) 
			: base(priority, isPost, invokedEvent)
		{
			Function = function;
		}

		protected override void InvokeConcrete()
		{
			// If Function throws, Result stays default(TResult); when a subscriber marks that
			// error handled, Dispatcher.Invoke returns this default.
			Result = Function.Invoke();
		}

		public override string ToString()
		{
			return $"{Function.Method} {Function.Target}";
		}
	}
}
