/*
 * Coordinates one owner process and its client processes through two named machine-wide mutexes
 * derived from an id. Register creates both mutexes and fails if either already exists; Attach
 * opens them and is retried until a timeout. The owner signals that it has started by taking the
 * started mutex, which a client sees through IsStarted. A client asks for a stop by taking the
 * process mutex, which the owner sees through IsStopRequested. The mutexes are pushed on the
 * dispose stack given at creation, and each role's checks return false for the other role.
 */
using System;
using System.Threading;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.Process;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Tasks;


namespace RenlaVan.Utilities.Process
{
    public class SingleInstance : DisposableObjectBase, ISingleInstanceOwner, ISingleInstanceClient
    {
        private Mutex ProcessMutex { get; set; }
        private Mutex StartedMutex { get; set; }
        /// <summary>
        /// The Global\ prefix puts the name in the machine-wide namespace, so processes in other
        /// sessions see the same mutex.
        /// </summary>
        private string ProcessMutexName => "Global\\" + Id;
        private string StartedMutexName => "Global\\" + Id + ".Started";
        private bool Owner { get; set; }

        public string Id { get; }

        public static (bool, ISingleInstanceOwner) Register(IDisposeStack disposeStack, string id)
        {
            var singleInstance = new SingleInstance(disposeStack, id);
            return singleInstance.Register() ? (true, singleInstance) : (false, null);
        }

        public static (bool, ISingleInstanceClient) Attach(IDisposeStack disposeStack, string id, TimeSpan timeout)
        {
            var singleInstance = new SingleInstance(disposeStack, id);
            // Retries Attach until it succeeds or the timeout passes, which covers a client that
            // starts before the owner has registered.
            return singleInstance.RetryUntil(x => x.Attach(), timeout) ? (true, singleInstance) : (false, null);
        }

        private SingleInstance(IDisposeStack disposeStack, string id) : base(disposeStack)
        {
            Id = id;
        }

        private bool Register()
        {
            try
            {
                bool createdNew;
                // createdNew is false when another process already made this mutex, meaning an
                // owner already exists.
                ProcessMutex = DisposeStack.Push(new Mutex(false, ProcessMutexName, out createdNew));
                if (!createdNew)
                {
                    // Throwing routes to the catch below, so both mutex fields are released and
                    // cleared in one place.
                    throw new InvalidOperationException();
                }

                StartedMutex = DisposeStack.Push(new Mutex(false, StartedMutexName, out createdNew));
                if (!createdNew)
                {
                    throw new InvalidOperationException();
                }

                Owner = true;
                return true;
            }
            catch
            {
                // Both fields are disposed and nulled, so a failed registration keeps no handle to
                // either name.
                DisposeStack.DisposeItem(ProcessMutex);
                ProcessMutex = null;

                DisposeStack.DisposeItem(StartedMutex);
                StartedMutex = null;
                return false;
            }
        }

        private bool Attach()
        {
            try
            {
                // OpenExisting throws when the owner has not created the mutex yet; Attach then
                // returns false, so the retry loop tries again.
                ProcessMutex = DisposeStack.Push(Mutex.OpenExisting(ProcessMutexName));
                StartedMutex = DisposeStack.Push(Mutex.OpenExisting(StartedMutexName));
                Owner = false;
                return true;
            }
            catch
            {
                DisposeStack.DisposeItem(ProcessMutex);
                ProcessMutex = null;

                DisposeStack.DisposeItem(StartedMutex);
                StartedMutex = null;
                return false;
            }
        }

        private bool RequestToStop()
        {
            try
            {
                // The client blocks with no timeout until it holds the process mutex and then
                // keeps holding it; that held mutex is the stop signal, and the owner always gets
                // false.
                return !Owner && ProcessMutex.WaitOne();
            }
            catch
            {
                return false;
            }
        }

        private bool IsStopRequested()
        {
            if (!Owner)
            {
                return false;
            }

            try
            {
                // The owner probes for 1 ms: failing to take the mutex means a client holds it, so
                // stop was requested; succeeding means it releases at once so a client can still
                // take it.
                if (!ProcessMutex.WaitOne(1))
                {
                    return true;
                }

                ProcessMutex.ReleaseMutex();
                return false;
            }
            catch
            {
                // Wait exceptions, such as AbandonedMutexException when a holder exited without
                // releasing, count as no stop request.
                return false;
            }
        }

        private bool SetStarted()
        {
            try
            {
                // The owner takes the started mutex and keeps it as the started signal; a client
                // always gets false.
                return Owner && StartedMutex.WaitOne();
            }
            catch
            {
                return false;
            }
        }

        private bool IsStarted()
        {
            if (Owner)
            {
                return false;
            }

            try
            {
                // Mirrors IsStopRequested: a client that cannot take the started mutex within 1 ms
                // concludes the owner holds it and has started.
                if (!StartedMutex.WaitOne(1))
                {
                    return true;
                }

                StartedMutex.ReleaseMutex();
                return false;
            }
            catch
            {
                return false;
            }
        }

        #region ISingleInstanceOwner

        bool ISingleInstanceOwner.SetStarted() => SetStarted();
        bool ISingleInstanceOwner.IsStopRequested() => IsStopRequested();
        bool ISingleInstanceOwner.WaitUntilStopRequested(TimeSpan timeout) => RetryUntil(x => x.IsStopRequested(), timeout);

        #endregion

        #region ISingleInstanceClient

        bool ISingleInstanceClient.IsStarted() => IsStarted();
        bool ISingleInstanceClient.WaitUntilStarted(TimeSpan timeout) => RetryUntil(x => x.IsStarted(), timeout);
        bool ISingleInstanceClient.RequestToStop() => RequestToStop();

        #endregion

        private bool RetryUntil(Func<SingleInstance, bool> condition, TimeSpan timeout)
        {
            // Delegates the polling to Retry.RetryUntil, passing this instance to the condition.
            return Retry.RetryUntil(this, condition, timeout);
        }
    }
}
