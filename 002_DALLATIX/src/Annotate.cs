/*
 * Lets the user set one annotation on all selected items. The current annotations are read first,
 * and a dialog is prefilled with the shared value, or left blank when the values differ. On
 * confirmation the text is written back to each item and the results list is redrawn. The same
 * iterator is walked twice: once to read, once to write.
 */
using DWORD = System.UInt32;
using HWND = System.IntPtr;
using System;

namespace DALLATIX
{
    class Annotate : PSAHandler
    {
        const Int32 FIELD_ALL_ANNOTATION = 129;

        public Annotate()
            : base(PSATypes.Annotate, PSAInputTypes.Items, IndexLocations.Local, SchemaUIDs.Any, ConnectorUIDs.Any)
        {
            ToLogic.SetPSAHandlerOptions(Handle, 1);
        }

        public override void Run(Int32 psaID, IntPtr itemIterator, string LCTsText)
        {
            AnnotateDialog dialog = new AnnotateDialog();
            IntPtr selection;
            // An empty selection returns before any dialog is shown.
            Int32 itemNum=ToLogic.GetNextPSAItem(itemIterator, out selection);
            if (itemNum == -1) { return; }
            string annotation = ToLogic.GetFieldString(selection, itemNum, FIELD_ALL_ANNOTATION);
            itemNum = ToLogic.GetNextPSAItem(itemIterator, out selection);
            while(itemNum!=-1)
            {
                if(ToLogic.GetFieldString(selection, itemNum, FIELD_ALL_ANNOTATION)!=annotation)
                {
                    if (Utils.X1MessageDlg(
                            ToLogic.GetTranslatedText("IDS_950"),
                            ToLogic.GetTranslatedText("IDS_3000"),
                            DALLATIX.Utils.MB_OKCANCEL | DALLATIX.Utils.MB_ICONWARNING) == DALLATIX.Utils.IDCANCEL
                        )
                    { return; }
                    // Once the user accepts the warning, the differing values are replaced by a
                    // blank prefill, and the remaining items need no further comparison.
                    annotation = "";
                    break;
                }

                itemNum = ToLogic.GetNextPSAItem(itemIterator, out selection); 
            }
            dialog.Annotation = annotation;

            if (!Utils.X1ShowDialog(dialog)) 
            {
                return; 
            }

            // The read pass used up the iterator, so it is rewound before the write pass.
            ToLogic.ResetItemnumIterator(itemIterator);
            itemNum = ToLogic.GetNextPSAItem(itemIterator, out selection);
            while (itemNum != -1)
            {
                ToLogic.SetFieldString(selection, itemNum, FIELD_ALL_ANNOTATION, dialog.Annotation);
                itemNum = ToLogic.GetNextPSAItem(itemIterator, out selection);
            }

            ListPane.listPane.DoResize(App.MainForm.ResultsPane.ListPane.ClientHeight, true); //refresh
        }

    }
}
