/*
 * Collects disposables and disposes them in reverse order of pushing. Pushing, removal and the
 * snapshot taken before disposal all run under the list's lock, but the Dispose calls themselves
 * run outside it.
 */
using System;
using System.Collections.Generic;
using RenlaVan.Interfaces.Dispose;

namespace RenlaVan.Utilities.Dispose
{
	public sealed class DisposeStack : DisposableObjectBase, IDisposeStack
	{
		private List<IDisposable> Disposables { get; } = new List<IDisposable>();

		public IDisposeStack DisposeStackItf
		{
			get
			{
				return this;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				InternalDispose();
			}

			base.Dispose(disposing);
		}

		private void InternalDispose()
		{
			var tmp = new List<IDisposable>();

			lock (Disposables)
			{
				tmp.AddRange (Disposables);
				// Clearing before disposing means a repeat call, such as DisposeAll followed by
				// Dispose, finds nothing left and disposes no item twice.
				Disposables.Clear();
			}

			// Pushes A, B, C are disposed as C, B, A, so later items go before the ones pushed
			// earlier.
			tmp.Reverse();

			foreach (var disposable in tmp)
			{
				disposable.Dispose();
			}
		}

		private T Push<T>(T disposable) where T : class, IDisposable
		{
			if (disposable == null)
			{
				throw new ArgumentNullException("disposable", "Your are Pushing a null reference");
			}

			// Pushing the stack onto itself would make it dispose itself from its own disposal.
			if (this == disposable)
			{
				throw new ArgumentException("You are Pushing the DisposeStack", "disposable");
			}

			lock(Disposables)
			{
				Disposables.Add (disposable);
			}

			return disposable;
		}

		private void DisposeAndRemove(IDisposable disposable)
		{
			if (disposable == null)
			{
				return;
			}

			lock (Disposables)
			{
				// Removal comes first, so the stack's own later disposal will not dispose this
				// item again.
				Disposables.Remove(disposable);
			}

			disposable.Dispose();
		}

		T IDisposeStack.Push<T>(T disposable)
		{
			return Push (disposable);
		}

		void IDisposeStack.DisposeItem(IDisposable disposable)
		{
			DisposeAndRemove (disposable);
 		}

		void IDisposeStack.DisposeAll()
		{
			// Empties the stack but leaves it usable; items pushed afterwards are kept.
			InternalDispose();
		}
	}
}
