/*
 * Launches the external update client from the common application data folder after ending any
 * running instance found by process name, passing data-file, no-focus and quiet options as
 * arguments, and reports whether it started.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DALLATIX
{
    class X1Updater
    {
        public static string UPDATE_NM = "X1Updater";

        public static string UPDATE_CLIENT = UPDATE_NM + ".exe";

        public static string DEFAULT_DATA_FILE = UPDATE_NM + ".dat";

        public static string UPDATER_FOLDER = "BELDAFEN Updater";

        public static bool RunTrueUpdateClient(string dataFile, bool noFocusEnabled, bool doQuietCheck)
        {
            String path = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // E.g. the path ends in "BELDAFEN Updater//X1Updater.exe".
            path = path + "//" + UPDATER_FOLDER + "//" + UPDATE_CLIENT;

            //check for update client already running
            Utils.KillProcess(Utils.GetProcess(UPDATE_NM));

            bool bRetVal = true;
            //launch update client
            try
            {
                Process p = new Process();

                p.StartInfo.FileName = path; //run path
                p.StartInfo.Arguments = "";
                if (dataFile != "")
                {
                    // Quotes are stripped so the value cannot close the quoted argument early; a
                    // null dataFile passes the check and yields an empty quoted value.
                    string safeDataFile = (dataFile ?? "").Replace("\"", "");
                    // Options end with a space, e.g. /DATAFILE:"x.dat" /NOFOCUS -quiet.
                    p.StartInfo.Arguments += "/DATAFILE:\"" + safeDataFile + "\" ";
                }
                if (noFocusEnabled)
                {
                    p.StartInfo.Arguments += "/NOFOCUS ";
                }
                if (doQuietCheck)
                {
                    p.StartInfo.Arguments += "-quiet ";
                }
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

                bRetVal = p.Start();
            }
            catch (Win32Exception)
            {
                // Only Win32 launch errors, such as a missing executable, become false; other
                // exceptions propagate.
                bRetVal = false;
            }
            return bRetVal;
        }
    }
}
