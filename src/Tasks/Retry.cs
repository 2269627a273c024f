/*
 * Polls a predicate about once a millisecond until it returns true or the time span has passed,
 * and returns its last result.
 */
namespace RenlaVan.Utilities.Tasks
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    public static class Retry
    {
        public static bool RetryUntil<TContainer>(this TContainer container, Func<TContainer, bool> function, TimeSpan timeSpan)
        {
            bool result;
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                // The function always runs at least once, even with TimeSpan.Zero.
                result = function(container);
                if (result ||
                    (stopwatch.Elapsed > timeSpan))
                {
                    break;
                }

                Thread.Sleep(1);
            }

            return result;
        }
    }
}
