/*
 * Exercises Notification<T>, which is created from a name string. Subscribers receive each raised
 * argument in turn, and a handler that throws does not stop the others. The stop callback passed
 * to Raise can end delivery after a handler. When a dispatcher raises a notification, its
 * associated handlers run on the dispatcher thread until their dispose stack or returned handle is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Notifications;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class NotificationTests
	{
		[Fact]
		public void SubscribersGetTheArgumentDespiteAThrowingOneUntilUnsubscribed()
		{
			Notification<int> notification = "Changed";
			var received = new List<int>();
			// Throwing handlers sit on both sides of the recording one, and 7 is still recorded,
			// so an exception does not keep later subscribers from running.
			notification.NotificationItf.Subscribe(x => throw new InvalidOperationException());
			var id = notification.NotificationItf.Subscribe(received.Add);
			notification.NotificationItf.Subscribe(x => throw new InvalidOperationException());

			// The callback decides whether to stop after a handler runs; returning false lets
			// every subscriber run.
			notification.RaiseNotificationItf.Raise(7, () => false);
			// UnSubscribe takes the id that Subscribe returned, so the later raise of 8 is not
			// recorded.
			notification.NotificationItf.UnSubscribe(id);
			notification.RaiseNotificationItf.Raise(8, () => false);

			Assert.Equal("Changed", notification.Name);
			Assert.Equal(new[] { 7 }, received);
		}

		[Fact]
		public void StopRaiseEndsTheRaiseAfterAHandler()
		{
			Notification<int> notification = "Changed";
			var count = 0;
			Assert.False(notification.RaiseNotificationItf.HasSubscribers);
			notification.NotificationItf.Subscribe(x => count++);
			notification.NotificationItf.Subscribe(x => count++);

			// The stop callback returns true, so delivery ends after the first of the two handlers
			// and count stays at 1.
			notification.RaiseNotificationItf.Raise(1, () => true);

			Assert.True(notification.RaiseNotificationItf.HasSubscribers);
			Assert.Equal(1, count);
		}

		[Fact]
		public void DispatcherRaiseDeliversOnItsThreadToAssociatedHandlersUntilDisposed()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Name").DispatcherItf;
				Notification<string> text = "Text";
				Notification<NoArgument> plain = "Plain";
				var received = new List<string>();
				var threads = new List<bool>();
				var subscriptions = new DisposeStack();
				text.NotificationItf.Associate(subscriptions, x => { received.Add(x); threads.Add(dispatcher.AmIOnYourThread()); });
				plain.NotificationItf.Associate(subscriptions, () => received.Add("plain"));
				// This overload takes no dispose stack and returns its own handle; disposing the
				// handle ends the association.
				var owned = plain.NotificationItf.Associate(() => received.Add("owned"));

				dispatcher.Raise(text.RaiseNotificationItf, "hello");
				dispatcher.Raise(plain.RaiseNotificationItf);
				// WaitForIdle lets the first two raises finish before the subscriptions are
				// disposed.
				dispatcher.WaitForIdle();
				subscriptions.Dispose();
				owned.Dispose();
				dispatcher.Raise(text.RaiseNotificationItf, "gone");
				dispatcher.Raise(plain.RaiseNotificationItf);
				dispatcher.WaitForIdle();

				// Only "hello" is pinned to first place, and the order of "plain" and "owned" is
				// not checked. The raises after disposal add nothing, so the count stays at 3.
				Assert.Equal("hello", received[0]);
				Assert.Equal(3, received.Count);
				Assert.Contains("plain", received);
				Assert.Contains("owned", received);
				// The single text delivery ran on the dispatcher's thread.
				Assert.Equal(new[] { true }, threads);
			}
		}
	}
}
