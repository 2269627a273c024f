/*
 * Shared state and ITimer checks for timers, while derived classes do the actual scheduling
 * through Start, Stop and GetInterval. ITimer.Start refuses a second start and intervals under the
 * minimum, calls the derived Start, then marks the timer as started. ITimer.Stop clears the flag
 * before calling the derived Stop, and both return early once the timer is disposed.
 */
using System;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Tasks;
using RenlaVan.Utilities.Dispose;


namespace RenlaVan.Utilities.Tasks
{
    public abstract class TimerBase : DisposableObjectBase, ITimer
    {
        protected abstract TimeSpan GetInterval();
        protected abstract void Start(Action action, TimeSpan interval);
        protected abstract void Stop();

        protected bool IsStarted { get; private set; }
        /// <summary>
        /// The protected setter lets derived classes record the last tick, which ITimer exposes
        /// unchanged.
        /// </summary>
        protected DateTime LastTickInUTCAt { get; set; }
        protected IDispatcher Dispatcher { get; }
        protected DispatcherPriority Priority { get; }
        protected string Name { get; }

        public ITimer TimerItf => this;

        protected TimerBase(IDisposeStack disposeStack, IDispatcher dispatcher, string name, DispatcherPriority priority) : base(disposeStack)
        {
            Dispatcher = dispatcher;
            Priority = priority;
            Name = name;
        }

        /// <summary>
        /// Clears only the started flag before base disposal, so a later ITimer.Stop returns early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                IsStarted = false;
            }

            base.Dispose(disposing);
        }

        #region ITimer

        string ITimer.Name => Name;
        IDispatcher ITimer.Dispatcher => Dispatcher;
        DispatcherPriority ITimer.Priority => Priority;
        TimeSpan ITimer.Interval => GetInterval();
        bool ITimer.IsStarted => IsStarted;
        DateTime ITimer.LastTickAtInUTC => LastTickInUTCAt;

        void ITimer.Start(Action action, TimeSpan interval)
        {
            if (IsDisposed)
            {
                return;
            }

            if (IsStarted)
            {
                throw new InvalidOperationException("Already started");
            }

            if (interval < Constants.MinimumTimerInterval)
            {
                throw new ArgumentOutOfRangeException(nameof(interval));
            }

            // IsStarted is set only after the derived Start returns, so if that call throws, the
            // timer stays unstarted and can be started again.
            Start(action, interval);
            IsStarted = true;
        }

        void ITimer.Stop()
        {
            if (IsDisposed || !IsStarted)
            {
                return;
            }

            // The flag is cleared before the derived Stop runs, so a throw there still leaves the
            // timer marked stopped.
            IsStarted = false;
            Stop();
        }

        #endregion
    }
}
