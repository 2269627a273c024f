/*
 * Raise posts a notification onto a dispatcher at normal priority instead of calling subscribers
 * right away. Associate pairs a subscribe call with notification.UnSubscribe in a
 * DisposableFunction<Guid>, which is either pushed on a dispose stack or returned to the caller.
 */
using System;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Lambdas;


namespace RenlaVan.Utilities.Notifications
{
    public static class NotificationExtensions
    {
        public static DispatcherPriority DefaultPriority { get; } = DispatcherPriority.Normal;

        public static void Raise(this IDispatcher dispatcher, IRaiseNotification<NoArgument> notification)
        {
            // The notification is captured now but raised later when the dispatcher runs the
            // posted action, with NoStop so every subscriber is called.
            dispatcher.Post(() => notification.Raise(NoArgument.Instance, FunctionPresets.NoStop), DefaultPriority);
        }

        public static void Raise<TArgument>(this IDispatcher dispatcher, IRaiseNotification<TArgument> notification, TArgument argument)
        {
            // The argument is captured when posting, so the value raised is the one passed here,
            // even if the caller's data changes before the dispatcher runs.
            dispatcher.Post(() => notification.Raise(argument, FunctionPresets.NoStop), DefaultPriority);
        }

        public static void Associate<TArgument>(this INotification<TArgument> notification, IDisposeStack disposeStack, Action<TArgument> handler)
        {
            disposeStack.Push(new DisposableFunction<Guid>(() => notification.Subscribe(handler), notification.UnSubscribe));
        }

        public static void Associate(this INotification<NoArgument> notification, IDisposeStack disposeStack, Action handler)
        {
            // Wraps the parameterless handler so it can subscribe to a NoArgument notification,
            // ignoring the NoArgument value.
            disposeStack.Push(new DisposableFunction<Guid>(() => notification.Subscribe(x => handler()), notification.UnSubscribe));
        }

        public static IDisposable Associate<TArgument>(this INotification<TArgument> notification, Action<TArgument> handler)
        {
            // No dispose stack holds this object; the caller decides when disposing it pairs with
            // UnSubscribe.
            return new DisposableFunction<Guid>(() => notification.Subscribe(handler), notification.UnSubscribe);
        }

        public static IDisposable Associate(this INotification<NoArgument> notification, Action handler)
        {
            return new DisposableFunction<Guid>(() => notification.Subscribe(x => handler()), notification.UnSubscribe);
        }
    }
}
