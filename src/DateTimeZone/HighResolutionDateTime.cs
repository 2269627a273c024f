/*
 * Hands out UTC timestamps that strictly increase across all threads: under a lock, each reading
 * is pushed at least one tick past the last one handed out, and Now converts that same reading to
 * local time.
 */
using System;

namespace RenlaVan.Utilities.DateTimeZone
{
    public static class HighResolutionDateTime
    {
        private static readonly object Synchronization = new object();
        private static long _lastTimeStamp = DateTime.UtcNow.Ticks;

        public static DateTime NowInUTC
        {
            get
            {
                long nowTicks;

                lock (Synchronization)
                {
                    // If the clock has not moved on, or has gone back, Max keeps the last stamp
                    // and the increment makes it unique; e.g. last 1000, clock 1000 gives 1001.
                    nowTicks = Math.Max(DateTime.UtcNow.Ticks, _lastTimeStamp);

                    if (nowTicks == _lastTimeStamp)
                    {
                        nowTicks++;
                    }

                    _lastTimeStamp = nowTicks;
                }

                return new DateTime(nowTicks, DateTimeKind.Utc);
            }
        }

        public static DateTime Now
        {
            get
            {
                return NowInUTC.ToLocalTime();
            }
        }
    }
}
