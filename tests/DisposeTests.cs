/*
 * Checks the unwind order of DisposeStack and its guards. Pushes: "first"; an action pair whose
 * do-part has run by the time of the check; a function whose "third" result reaches undone.Add;
 * and "fourth". Disposing the second item alone gives "second", and disposing the stack then gives
 * fourth, third, first. The repeated Dispose calls add nothing, so the list ends as do, second,
 * fourth, third, first.
 */
using System;
using System.Collections.Generic;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Utilities.Dispose;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class DisposeTests
	{
		[Fact]
		public void ItemsAreDisposedLastPushedFirstAndUndoRunsOnce()
		{
			var undone = new List<string>();
			var stack = new DisposeStack();
			IDisposeStack itf = stack.DisposeStackItf;
			itf.Push(new DisposableAction(() => undone.Add("first")));
			var second = itf.Push(new DisposableAction(() => undone.Add("do"), () => undone.Add("second")));
			itf.Push(new DisposableFunction<string>(() => "third", undone.Add));
			itf.Push(new DisposableAction(() => undone.Add("fourth")));

			itf.DisposeItem(second);
			stack.Dispose();
			second.Dispose();
			stack.Dispose();

			Assert.Equal(new[] { "do", "second", "fourth", "third", "first" }, undone);
		}

		[Fact]
		public void PushRefusesNullAndTheStackItself()
		{
			using (var stack = new DisposeStack())
			{
				Assert.Throws<ArgumentNullException>(() => stack.DisposeStackItf.Push<IDisposable>(null));
				// Pushing the stack onto itself is refused with an ArgumentException.
				Assert.Throws<ArgumentException>(() => stack.DisposeStackItf.Push(stack));
			}
		}
	}
}
