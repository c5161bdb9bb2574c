/*
 * A static stopwatch logger for timing runs. Initialize must run before any other member, because
 * the stopwatch stays null until then. Start resets the clock, and Log writes indented lines with
 * the elapsed milliseconds to the console only while it is running. Stop halts the clock and
 * clears the indent.
 */
using System;
using System.Diagnostics;

namespace DALLATIX
{
    class Timer
    {
        private static Stopwatch stopwatch;
        private static int depth;

        public static void Initialize()
        {
            stopwatch = new Stopwatch();
            stopwatch.Reset();
        }

        public static void Start()
        {
            stopwatch.Reset();
            stopwatch.Start();
        }

        public static void Stop()
        {
            stopwatch.Stop();
            // Clearing depth here keeps unbalanced nesting from carrying over into the next run.
            depth = 0;
        }

        public static void Log(string msg)
        {
            Log(msg, 0);
        }

        /// <summary>
        /// A negative nest reduces the indent before printing, and a positive one increases it
        /// after. Example: Log("load", 1) prints at depth 0, Log("x") then prints with two spaces,
        /// and Log("done", -1) prints at depth 0 again.
        /// </summary>
        public static void Log(string msg, int nest)
        {
            if (!stopwatch.IsRunning)
                return;

            if (nest < 0)
                depth += nest;

            for (int i=0; i<depth; i++)
                Console.Write("  ");

            Console.WriteLine("{0}: {1}", msg, stopwatch.ElapsedMilliseconds);

            if (nest > 0)
                depth += nest;
        }

        public static bool IsRunning 
        {
            get { return stopwatch.IsRunning; }
        }
    }

}
