/*
 * Drives a periodic callback from a dedicated high-priority background thread that polls a
 * stopwatch and, once per interval, posts the caller's action to a dispatcher at the set priority.
 * Start creates the polling thread, Stop hands it to the dispose stack, and GetInterval reads the
 * interval back from whichever thread is current.
 */
namespace RenlaVan.Utilities.Tasks
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using RenlaVan.Interfaces.Dispatchers;
    using RenlaVan.Interfaces.Dispose;
    using RenlaVan.Utilities.Dispose;

    public sealed class DefaultTimer : TimerBase
    {
        private SpinWaitThread Timer { get; set; }

        public DefaultTimer(IDisposeStack disposeStack, IDispatcher dispatcher, string name, DispatcherPriority priority = DispatcherPriority.Normal)
            : base(disposeStack, dispatcher, name, priority)
        {
        }

        protected override TimeSpan GetInterval()
        {
            // Zero when the timer has not been started or has been stopped.
            return this.Timer?.Interval ?? TimeSpan.Zero;
        }

        protected override void Start(Action action, TimeSpan interval)
        {
            this.Timer = new SpinWaitThread(this.DisposeStack, this.Name, interval, () =>
            {
                // Checked here on the timer thread and again on the dispatcher, because the timer
                // can be stopped or disposed between posting the tick and the dispatcher running
                // it.
                if (this.IsDisposed || !this.IsStarted)
                {
                    return;
                }

                this.LastTickInUTCAt = DateTime.UtcNow;
                this.Dispatcher.Invoke(() =>
                {
                    if (this.IsDisposed || !this.IsStarted)
                    {
                        return;
                    }

                    action();
                }, this.Priority);
            });
        }

        protected override void Stop()
        {
            this.DisposeStack.DisposeItem(this.Timer);
            this.Timer = null;
        }

        private class SpinWaitThread : DisposableObjectBase
        {
            private Action Action { get; }

            private Thread PulseThread { get; set; }

            private string Name { get; }

            private bool Stop { get; set; }

            public TimeSpan Interval { get; }

            public SpinWaitThread(IDisposeStack disposeStack, string name, TimeSpan interval, Action action)
                : base(disposeStack)
            {
                this.Name = name;
                this.Interval = interval;
                this.Action = action;

                // StartThread and StopThread are registered with the dispose stack as a pair;
                // StopThread only raises the Stop flag that the polling loop watches.
                this.DisposeStack.Push(new DisposableAction(this.StartThread, this.StopThread));
            }

            private void StartThread()
            {
                this.PulseThread = new Thread(() =>
                {
                    var stopwatch = Stopwatch.StartNew();
                    while (true)
                    {
                        // SpinUntil polls instead of blocking, so the thread stays busy while
                        // waiting; with a zero interval the condition holds at once and Action
                        // runs back to back.
                        SpinWait.SpinUntil(() => this.Stop || (stopwatch.Elapsed >= this.Interval));
                        if (this.Stop)
                        {
                            break;
                        }

                        // The stopwatch restarts before Action, so time spent in Action counts
                        // toward the next interval: with 100 ms and an action taking 30 ms, ticks
                        // start about 100 ms apart.
                        stopwatch.Reset();
                        stopwatch.Start();

                        this.Action();
                    }
                })
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest,
                    Name = "Thread for Timer " + this.Name
                };

                this.PulseThread.Start();
            }

            private void StopThread()
            {
                this.Stop = true;
            }
        }
    }
}
