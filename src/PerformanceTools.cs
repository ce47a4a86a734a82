using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace TorlaDex
{
    public static class PerformanceTools
    {
        public static Stopwatch GlobalStopwatch = new Stopwatch();

        static Dictionary<Guid, Stopwatch> stopwatches = new Dictionary<Guid, Stopwatch>();
        static Dictionary<Guid, string> stopwatchMethodNames = new Dictionary<Guid, string>();

        public static Guid LogStart(string method, int logLevel = 0)
        {
            // disabling performance logs as the timestamps remain even if people disable logging and they cost processing power
            return Guid.NewGuid();
        }

        public static void LogElapsedTime(Guid g, string msg, int logLevel = 0)
        {
        }

        public static void LogEnd(Guid g, int logLevel = 0)
        {
        }
    }
}
