/*
 * Dispose-pattern base: an object can register itself on an outer dispose stack, and it owns a
 * lazily created stack of its own children that is emptied on explicit disposal.
 */
using System;
using RenlaVan.Interfaces.Dispose;

namespace RenlaVan.Utilities.Dispose
{
	public class DisposableObjectBase : IDisposable
	{
		private DisposeStack _disposeStack;

		protected IDisposeStack DisposeStack
		{
			get
			{
				// Created on first use, so an object that never pushes children allocates no
				// stack.
				return _disposeStack ?? (_disposeStack = new DisposeStack());
			}
		}

		protected DisposableObjectBase()
		{
		}

		protected DisposableObjectBase(IDisposeStack disposeStack)
			: this()
		{
			if (disposeStack == null)
			{
				throw new ArgumentNullException("disposeStack");
			}

			// Registering here makes disposal of the outer stack dispose this object as well.
			disposeStack.Push(this);
		}

		~DisposableObjectBase()
		{
			Dispose (false);
		}

		protected bool IsDisposed
		{
			get;
			private set;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				// Children are disposed only on explicit disposal, because during finalization
				// they may already have been finalized.
				if (_disposeStack != null)
				{
					_disposeStack.Dispose();
					_disposeStack = null;
				}
			}

			IsDisposed = true;
		}
	}
}
