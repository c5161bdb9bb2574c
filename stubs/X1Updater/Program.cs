// Stand-in for the updater program X1Updater.exe that DALLATIX's X1Updater.RunTrueUpdateClient starts
// from <CommonApplicationData>\BELDAFEN Updater\X1Updater.exe with /DATAFILE:"<file>", /NOFOCUS and -quiet.
// It never finds an update: it posts no WM_DOWNLOADNEW to DALLATIX, says "no update" unless -quiet,
// and exits with 0.
using System;

namespace X1Updater
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dataFile = "X1Updater.dat";
            bool quiet = false;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/DATAFILE:", StringComparison.OrdinalIgnoreCase))
                    dataFile = arg.Substring(10).Trim('"');
                else if (arg == "-quiet")
                    quiet = true;
                else if (arg != "/NOFOCUS")
                {
                    Console.Error.WriteLine("Unknown argument: " + arg);
                    return 1;
                }
            }
            if (!quiet)
                Console.WriteLine("No update is available (data file " + dataFile + ").");
            return 0;
        }
    }
}
