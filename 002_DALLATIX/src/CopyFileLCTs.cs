/*
 * Copies the files listed one per line in the supplied text to a folder the user picks. It uses
 * the same null-separated list format and shell copy routine as the item-based copy.
 */
using DWORD = System.UInt32;
using HWND = System.IntPtr;
using System;
using System.Text;
using System.Windows;

namespace DALLATIX
{
    class CopyFileLCTs : CopyFileBase
    {
        public CopyFileLCTs()
            : base(PSAInputTypes.Files, IndexLocations.Any, SchemaUIDs.Any, ConnectorUIDs.Any)
        {
        }

        public override void Run(Int32 psaID, IntPtr itemIterator, string LCTsText)
        {
            string[] lctsSeparator = new string[] { "\r\n" };
            // Blank lines are dropped, so "a\r\n\r\nb" yields two paths. Text holding only line
            // breaks yields none and shows an error.
            string[] paths = LCTsText.Split(lctsSeparator, System.StringSplitOptions.RemoveEmptyEntries);
            if (paths.Length == 0)
            {
                Utils.X1MessageDlg(ToLogic.GetTranslatedText("IDS_949"),
                                    ToLogic.GetTranslatedText("IDS_3001"),
                                    Utils.MB_OK | Utils.MB_ICONERROR);
                return;
            }

            // No starting path is suggested, and an empty result means the prompt was cancelled.
            string destination = GetDestinationFolder(psaID, "");
            if (destination == "")
            {
                return;
            }

            StringBuilder builder=new StringBuilder();
            foreach(string path in paths)
            {
                builder.Append(path);
                builder.Append('\0');
            }
            builder.Append('\0');

            DoShellFileCopy(builder.ToString(), destination + "\0\0");
        }
    }
}
