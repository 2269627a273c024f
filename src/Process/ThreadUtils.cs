/*
 * Extension methods on Thread that compare managed thread ids to check whether the caller runs on
 * a given thread, or to enforce it by throwing InvalidOperationException.
 */
using System;
using System.Threading;


namespace RenlaVan.Utilities.Process
{
    public static class ThreadUtils
    {
        public static bool AmIOnYourThread(this Thread desiredThread)
        {
            return Thread.CurrentThread.ManagedThreadId == desiredThread.ManagedThreadId;
        }

        public static void ThrowWhenIAmNotOnYourThread(this Thread desiredThread)
        {
            var currentThread = Thread.CurrentThread;
            if (currentThread.ManagedThreadId == desiredThread.ManagedThreadId)
            {
                return;
            }

            // Names both threads by id and name; an unnamed thread shows an empty name, e.g. "You
            // are on thread (5, ) but you should be on thread (1, Main)".
            throw new InvalidOperationException(string.Format("You are on thread ({0}, {1}) ", currentThread.ManagedThreadId, currentThread.Name) +
                                                string.Format("but you should be on thread ({0}, {1})", desiredThread.ManagedThreadId, desiredThread.Name));
        }

        public static void ThrowWhenIAmOnYourThread(this Thread desiredThread)
        {
            var currentThread = Thread.CurrentThread;
            if (currentThread.ManagedThreadId != desiredThread.ManagedThreadId)
            {
                return;
            }

            // Describes only the current thread, which here is the same thread as desiredThread.
            throw new InvalidOperationException(string.Format("You should NOT be on thread ({0}, {1})", currentThread.ManagedThreadId, currentThread.Name));
        }
    }
}
