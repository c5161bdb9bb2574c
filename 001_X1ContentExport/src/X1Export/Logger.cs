using System;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using System.Windows;

namespace X1Export
{
    public class Logger
    {
        private static string logDirectory = null;

        static Logger()
        {
            // The "logging.directory" app setting overrides the default folder under
            // LocalApplicationData.
            logDirectory = ConfigurationManager.AppSettings["logging.directory"];
            if (logDirectory == null)
            {
                logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                   "\\BELDAFEN Desktop Search";
            }
            Directory.CreateDirectory(logDirectory);
        }
        
        /// <summary>
        /// A simple debug logger routine that gets /compiled/ away if the DEBUG define symbol is not set!
        /// Ensure that for your Debug builds (and e.g. local Release builds) your build DOES define the
        /// DEBUG symbol and that your distro builds DO NOT!
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(string msg)
        {
            using (StreamWriter w = File.AppendText(
                logDirectory + Path.DirectorySeparatorChar + "X1ContentExportDebug.log"))
            {
                w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + msg);
            }
            
            Console.WriteLine( msg );
        }

        public static void Error(string message)
        {
            Log(message, "ERROR");
        }

        public static void Info(string message)
        {
            Log(message, "INFO");
        }

        public static void Log(string message, string level)
        {
            DateTime now = DateTime.Now;
            
            // One file per day: for example, 5 March 2024 writes to "X1Export-20240305.log".
            string date = now.ToString("yyyyMMdd");
            string logfile = String.Concat(logDirectory, Path.DirectorySeparatorChar, "X1Export-", 
                date, ".log");

            try
            {
                if (!File.Exists(logfile))
                {
                    // Create a file to write to.
                    using (FileStream fs = File.Create(logfile))
                    {
                        fs.Close();
                    }
                }

                using (StreamWriter w = File.AppendText(logfile))
                {
                    // "hh" is a 12-hour clock with no AM/PM marker, so morning and evening entries
                    // read the same.
                    w.WriteLine(level + " - " + now.ToString("hh:mm:ss") + "|" + message);
                    w.Flush();
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine( ex.Message.ToString() );
                // A logging failure is shown in a message box.
                MessageBox.Show( ex.Message, "Logger.Log" , MessageBoxButton.OK);
            }
        }
    }
}
