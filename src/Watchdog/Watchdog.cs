/*
 * Runs a health check at a fixed interval on the watchdog's own dispatcher and turns its results
 * into Failed and Recovered notifications, raised on a separate dispatcher only when the state
 * changes. Start and Stop from IWatchdog are marshalled onto the watchdog dispatcher, and the
 * private methods assert they run there, so Failure is read and written from one thread.
 */
namespace RenlaVan.Utilities.Watchdog
{
    using System;
    using RenlaVan.Interfaces.Dispatchers;
    using RenlaVan.Interfaces.Dispose;
    using RenlaVan.Interfaces.Notifications;
    using RenlaVan.Interfaces.Tasks;
    using RenlaVan.Interfaces.Watchdog;
    using RenlaVan.Utilities.Dispatchers;
    using RenlaVan.Utilities.Notifications;
    using RenlaVan.Utilities.Tasks;
    using RenlaVan.Utilities.Dispose;

    public sealed class Watchdog : DisposableObjectBase, IWatchdog, IWatchdogNotifications
    {
        /// <summary>
        /// Exposes the explicitly implemented IWatchdog members.
        /// </summary>
        public IWatchdog WatchdogItf => this;

        private Notification<string> Failed { get; } = "Failed";

        private Notification<NoArgument> Recovered { get; } = "Recovered";

        private string Name { get; }

        /// <summary>
        /// Receives the current failure state and returns whether the check passed, with text for
        /// the Failed notification.
        /// </summary>
        private Func<bool, (bool success, string failureStateText)> BarkFunc { get; }

        private IDispatcher DispatcherForNotifications { get; }

        private IDispatcher Dispatcher { get; }

        private ITimer Timer { get; }

        private bool Failure { get; set; }

        private TimeSpan Interval { get; }

        public Watchdog(IDisposeStack disposeStack, string id, string name, Func<bool, (bool success, string failureStateText)> barkFunc, TimeSpan interval, IDispatcher dispatcherForNotifications)
            : base(disposeStack)
        {
            this.Name = name;
            this.BarkFunc = barkFunc;
            this.Interval = interval;
            this.DispatcherForNotifications = dispatcherForNotifications;

            this.Dispatcher = new Dispatcher(this.DisposeStack, id + "WatchdogDispatcher", "Watchdog for " + name);
            // The timer posts Bark to this watchdog's own dispatcher, which is what lets Bark pass
            // its thread check.
            this.Timer = new DefaultTimer(this.DisposeStack, this.Dispatcher, "Watchdog Bark for " + name, DispatcherPriority.Normal);
        }

        private void Start(bool initialFailureState)
        {
            this.Dispatcher.ThrowWhenIAmNotOnYourThread();

            // Set even when the timer is already running, so a repeated Start resets the state.
            // With true, the first passing check raises Recovered and a failing one raises
            // nothing.
            this.Failure = initialFailureState;
            if (this.Timer.IsStarted)
            {
                return;
            }

            this.Timer.Start(this.Bark, this.Interval);
        }

        private void Stop()
        {
            this.Dispatcher.ThrowWhenIAmNotOnYourThread();

            if (!this.Timer.IsStarted)
            {
                return;
            }

            this.Timer.Stop();
        }

        private void Bark()
        {
            this.Dispatcher.ThrowWhenIAmNotOnYourThread();

            //Do it; do not let exceptions go out of the Watchdog. This ensure the watchdog is running.
            var failed = false;
            var errorText = string.Empty;
            try
            {
                var (success, failureStateText) = this.BarkFunc(this.Failure);
                if (!success)
                {
                    failed = true;
                    errorText = failureStateText;
                }
            }
            catch
            {
                // A thrown exception counts as failure with empty text.
                failed = true;
            }

            // Only transitions notify: a run of failures raises one Failed, and the next success
            // raises one Recovered.
            if (failed && !this.Failure)
            {
                this.Failure = true;
                this.DispatcherForNotifications.Raise(this.Failed, errorText);
            }
            else if (!failed && this.Failure)
            {
                this.Failure = false;
                this.DispatcherForNotifications.Raise(this.Recovered);
            }
        }

        #region IWatchdog
        INotification<string> IWatchdogNotifications.Failed => this.Failed;

        INotification<NoArgument> IWatchdogNotifications.Recovered => this.Recovered;

        IWatchdogNotifications IWatchdog.Notifications => this;

        string IWatchdog.Name => this.Name;

        void IWatchdog.Start(bool initialFailureState)
        {
            // Marshalled so that the thread assertion in Start holds.
            this.Dispatcher.Invoke(() => { this.Start(initialFailureState); }, DispatcherPriority.Normal);
        }

        void IWatchdog.Stop()
        {
            this.Dispatcher.Invoke(this.Stop, DispatcherPriority.Normal);
        }
        #endregion
    }
}
