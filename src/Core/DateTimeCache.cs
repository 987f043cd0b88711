/*
 * Reports elapsed time and the current date and time from one clock reading taken when the type
 * initialises plus a running Stopwatch, in whole-millisecond steps, so the values never jump with
 * later changes to the system clock.
 */
using System;
using System.Diagnostics;

namespace Velletra.Base.Core
{
    public static class DateTimeCache
    {
        static DateTimeCache()
        {
            realTime = new Stopwatch();
            realTime.Start();
            nowUtcAtStart = DateTime.UtcNow;
            // Local start comes from the same UTC reading, so Now and UtcNow always differ by the
            // offset in force at startup.
            nowAtStart = nowUtcAtStart.ToLocalTime();
        }

        private static Stopwatch realTime;
        private static DateTime nowAtStart;
        private static DateTime nowUtcAtStart;


        public static long MsSinceStart
        {
            get { return realTime.ElapsedMilliseconds; }
        }

        public static double TotalMsSinceStart
        {
            get { return realTime.Elapsed.TotalMilliseconds; }
        }

        public static DateTime Now
        {
            get { return nowAtStart.AddMilliseconds(realTime.ElapsedMilliseconds); }
        }

        public static DateTime UtcNow
        {
            get { return nowUtcAtStart.AddMilliseconds(realTime.ElapsedMilliseconds); }
        }
    }
}
