/*
 * Stack of disposables whose Push returns its argument, so creating an item and registering it fit
 * in one expression.
 */
using System;

namespace RenlaVan.Interfaces.Dispose
{
	public interface IDisposeStack
	{
		T Push<T>(T disposable) where T : class, IDisposable;
		void DisposeItem(IDisposable disposable);
		void DisposeAll();
	}
}
