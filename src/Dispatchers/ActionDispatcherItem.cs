/*
 * Wraps a parameterless Action as a dispatcher work item; the base class runs InvokeConcrete,
 * records any exception and sets the optional event.
 */
using System;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;

namespace RenlaVan.Utilities.Dispatchers
{
	public sealed class ActionDispatcherItem : DispatcherItem
	{
		public Action Action { get; }

		public ActionDispatcherItem(
			Action action, 
			DispatcherPriority priority = DispatcherPriority.Normal, 
			bool isPost = false, 
			ManualResetEventSlim invokedEvent = null)
			: base (priority, isPost, invokedEvent)
		{
			Action = action;
		}

		protected override void InvokeConcrete()
		{
			Action.Invoke();
		}

		public override string ToString()
		{
			// Method and target instance together identify which queued delegate this item will
			// run.
			return $"{Action.Method} {Action.Target}";
		}
	}
}
