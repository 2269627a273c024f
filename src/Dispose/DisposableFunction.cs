/*
 * Runs a function at construction, keeps its result, and hands that result to the undo action on
 * the first explicit Dispose.
 */
using System;

namespace RenlaVan.Utilities.Dispose
{
	public class DisposableFunction<TResult> : DisposableObjectBase
	{
		private Action<TResult> UndoAction { get; }
		private TResult DoResult { get; }

		public DisposableFunction(Func<TResult> doFunction, Action<TResult> undoAction)
		{
			UndoAction = undoAction;
			// If doFunction throws, the constructor fails and no object exists whose undo could
			// run.
			DoResult = doFunction.Invoke();
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				UndoAction.Invoke(DoResult);
			}

			base.Dispose(disposing);
		}
	}
}
