/*
 * Pairs an action with its undo: the do action runs in the constructor, and the undo runs on the
 * first explicit Dispose.
 */
using System;

namespace RenlaVan.Utilities.Dispose
{
	public class DisposableAction : DisposableObjectBase
	{
		private Action UndoAction { get; }

		public DisposableAction(Action doAction, Action undoAction)
		{
			UndoAction = undoAction;
			doAction.Invoke();
		}

		public DisposableAction(Action undoAction)
		{
			UndoAction = undoAction;
		}

		protected override void Dispose(bool disposing)
		{
			if(IsDisposed)
			{
				return;
			}

			if(disposing)
			{
				// The finalizer path passes false, so the undo is skipped there.
				UndoAction.Invoke();
			}

			base.Dispose(disposing);
		}
	}
}
