/*
 * Copies the folders behind the selected file items to a folder the user picks. Each item's path
 * is checked, trimmed and added to a null-separated list. The first item's path seeds the
 * destination prompt, and the list goes to the shared shell copy routine. Applicability limits the
 * action to a single remote folder item whose path does not contain ".zip" in any letter case.
 */
using DWORD = System.UInt32;
using HWND = System.IntPtr;
using System;
using System.Text;
using System.IO;
using System.Windows;

namespace DALLATIX
{
    class CopyFileItems : CopyFileBase
    {
        public CopyFileItems()
            : base(PSAInputTypes.Items, IndexLocations.Any, SchemaUIDs.Files, ConnectorUIDs.Files)
        {
        }

        public override void Run(Int32 psaID, IntPtr itemIterator, string LCTsText)
        {
            IntPtr selection;
            Int32 itemNum = ToLogic.GetNextPSAItem(itemIterator, out selection);// 1st selection
            IntPtr firstSelection = selection;
            Int32 firstItemNum = itemNum;
            StringBuilder builder=new StringBuilder();
            bool missingFolderAccepted = false;

            while (itemNum != -1)
            {
                string filePath = ToLogic.GetFileItemPath(selection, itemNum);
                // Trailing separators are stripped, so "C:\Data\" becomes "C:\Data" both for the
                // existence check and in the copy list.
                filePath = filePath.TrimEnd(new char[] { '\\', '/' });
                // The warning appears at most once. The first entry that is not an existing
                // directory prompts the user: No aborts the whole copy, and Yes suppresses prompts
                // for the rest.
                if (!System.IO.Directory.Exists(filePath) && !missingFolderAccepted)
                {
                    if (Utils.X1MessageDlg(
                            ToLogic.GetTranslatedText("IDS_1145"),
                            ToLogic.GetTranslatedText("IDS_3000"),
                            DALLATIX.Utils.MB_YESNO | DALLATIX.Utils.MB_ICONWARNING) == DALLATIX.Utils.IDNO
                        )
                    { return; }
                    missingFolderAccepted = true;
                }
                builder.Append(filePath);
                builder.Append('\0');
                itemNum = ToLogic.GetNextPSAItem(itemIterator, out selection);
                ToLogic.StepProgressDialog();
            }
            // Each path ends with a null and the list ends with one more, so two items give
            // "a\0b\0\0".
            builder.Append('\0');

            string destination = GetDestinationFolder(psaID, ToLogic.GetFileItemPath(firstSelection, firstItemNum));
            // An empty destination means the prompt was dismissed, so nothing is copied.
            if (destination == "")
            {
                return;
            }

            DoShellFileCopy(builder.ToString(), destination + "\0\0");
        }

        public override string Applicability(IntPtr itemIterator)
        {
            string result;
            if (itemIterator != IntPtr.Zero)
            {
                result = DOESNT_APPLY;
                if (ToLogic.IsSingleRemoteItem(itemIterator))
                {
                    IntPtr f;
                    Int32 itemNum = ToLogic.GetSingleRemoteItemNum(itemIterator, out f);
                    if (itemNum != -1 && ToLogic.FileItemIsFolder(f, itemNum))
                    {
                        Int32 fieldIndex = ToLogic.FindColumnByName(f, "Path");
                        if (fieldIndex != -1)
                        {
                            string path = ToLogic.GetFieldString(f, itemNum, fieldIndex);
                            if (!path.ToLower().Contains(".zip"))
                            { 
                                result = ""; 
                            }
                        }
                    }
                }

            }
            else
            { 
                // Without an iterator, the same folder and ".zip" rules are returned as a filter
                // string instead of being evaluated here.
                result = "flags:folder path:-.zip" ;
            }

            return result;
        }
    }
}
