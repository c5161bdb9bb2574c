/*
 * Optional performance log. Initialize opens perf.log under the data path for appending and starts
 * a stopwatch, but only when the General/PerfLog ini setting is true. Otherwise the writer stays
 * null, so LogEvent and Close do nothing, Enabled is false and ElapsedMS is 0. Close writes a
 * final line and releases the writer.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DALLATIX
{
    class PerfLog
    {
        /// <summary>
        /// Once the file grows past 1048576 bytes, LogEvent reopens it without append, which
        /// empties it and starts over.
        /// </summary>
        private const int MAX_FILE_SIZE = 1048576/*1M*/;
        private static Stopwatch stopwatch;
        private static string filename;
        private static StreamWriter perfLog;

        public static void Initialize()
        {
            if (ToLogic.ReadIniBool("General", "PerfLog", false) == false)
                return;

            stopwatch = new Stopwatch();
            filename = ToLogic.GetDataPath() + "\\perf.log";
            perfLog = new StreamWriter(filename, true);
            stopwatch.Start();
            LogEvent(PerfEvents.STARTUP, "****************************************************************");
            LogEvent(PerfEvents.STARTUP, "Begin performance logging session at " + DateTime.Now.ToString("HH:mm:ss on MM/dd/yyyy"));
            LogEvent(PerfEvents.STARTUP, "****************************************************************");
        }

        public static void LogEvent (PerfEvents e, string msg)
        {
            if (perfLog != null)
            {
                // Open a new perf log if the previous one got too big.
                FileInfo fi = new FileInfo (filename);
                if (fi.Length > MAX_FILE_SIZE)
                {
                    perfLog.Close();
                    perfLog = new StreamWriter(filename);
                }

                bool inIdle = (App.MainForm == null)? false : App.MainForm.InIdle;
                int idleCount = (App.MainForm == null) ? 0 : App.MainForm.IdleCount;
                // Each line holds the elapsed milliseconds and the idle count, plus two extra
                // spaces while idle. For example, 1234 ms, count 7, in idle gives "00001234: (007)
                // msg".
                perfLog.WriteLine("{0:D8}: ({1:D3}) {3}{2}", stopwatch.ElapsedMilliseconds, idleCount, msg, inIdle ? "  " : ""); 
            }
        }

        public static void Close()
        {
            if (perfLog != null)
            {
                LogEvent(PerfEvents.SHUTDOWN, "End logging session at " + DateTime.Now.ToString("HH:mm:ss on MM/dd/yyyy"));
                perfLog.Close();
                perfLog = null;
            }
        }

        public static bool Enabled
        {
            get { return (perfLog == null) ? false : true; }
        }

        public static long ElapsedMS
        {
            get { return (perfLog == null) ? 0 : stopwatch.ElapsedMilliseconds; }
        }
    }
}
