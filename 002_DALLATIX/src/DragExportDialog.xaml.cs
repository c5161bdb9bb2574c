/*
 * Shows a modal progress window for a drag export, run entirely through static methods and static
 * fields so outside code can reach the single current window. ResetDragExport and
 * IncDragExportProgressMax set the maximum before ShowDragProgressForm builds the window, which
 * reads progMax once. When the window loads, it marks the result as ok and starts the export
 * through ToLogic. Progress then arrives through SetDragExportProgressVal, and
 * MaybeSetDragProgressOk closes the window at the end. The Cancel button or closing the window
 * records a cancellation, which DragProgressCanceled reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Web;

namespace DALLATIX
{
    public partial class DragExportDialog : System.Windows.Window
    {
        const int mrNone = 0;
        const int mrOk = 1;
        const int mrCancel = 2;
        static DragExportDialog dlg = null;
        static int progMax = 0;
        static int modalResult = 0;
        static bool showing = false;

        private DragExportDialog()
        {
            InitializeComponent();
            this.Title = ToLogic.GetTranslatedText("TDragProgressForm.TDragProgressForm");
            label.Content = "";
            cancelButton.Content = ToLogic.GetTranslatedText("TDragProgressForm.CancelButton");
            // Maximum is read only here, so IncDragExportProgressMax calls made after the window
            // is built do not change the bar.
            progressBar.Maximum = progMax;
        }

        private void HandleLoaded(Object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            // The result is set to ok before the export starts, so DragProgressCanceled stays
            // false until Cancel runs.
            modalResult = mrOk;
            ToLogic.StartDragExport();
        }

        unsafe public static void CreateDragProgressForm()
        {
        }
        unsafe public static void DestroyDragProgressForm()
        {
            dlg = null;
        }
        unsafe public static void ShowDragProgressForm()
        {
            if (dlg != null)
            {
                dlg.Close();
            }
            dlg = new DragExportDialog();
            showing = true;
            try
            {
                // Blocks until the window closes, and the finally block clears showing even if the
                // dialog throws.
                Utils.X1ShowDialog(dlg);
            }
            finally
            {
                showing = false;
            }
            dlg = null;
        }
        unsafe public static void SetDragExportProgressVal(int v, bool stepIt)
        {
            if (dlg == null)
            {
                return;
            }
            if (stepIt)
            {
                // With stepIt the bar moves by LargeChange, and v itself only appears in the
                // label.
                dlg.progressBar.Value = dlg.progressBar.Value + dlg.progressBar.LargeChange;
            }
            // For example, v = 3 with a maximum of 10 gives "3", then the translated separator
            // text, then "10".
            dlg.label.Content = v.ToString() + ToLogic.GetTranslatedText("IDS_159") + dlg.progressBar.Maximum.ToString();
        }
        unsafe public static void IncDragExportProgressMax()
        {
            progMax++;
        }
        unsafe public static void ResetDragExport()
        {
            progMax = 0;
            modalResult = mrNone;
            if (dlg != null)
            {
                dlg.label.Content = "";
                dlg.progressBar.Maximum = progMax;
            }
        }
        unsafe public static bool DragProgressIsVisible()
        {
            return showing;
        }
        unsafe public static bool DragProgressCanceled()
        {
            return (modalResult == mrCancel);
        }
        unsafe public static void MaybeSetDragProgressOk()
        {
            // A cancellation already recorded is never turned back into ok.
            if (modalResult != mrCancel)
            {
                modalResult = mrOk;
                showing = false;
                if (dlg != null)
                {
                    // Setting DialogResult closes the modal window, and because showing is already
                    // false, the Closed handler's Cancel call does nothing.
                    dlg.DialogResult = true;
                }
            }
        }
        private static void Cancel()
        {
            // The showing guard makes the cancellation act once, even though a button click is
            // followed by the Closed event.
            if (showing)
            {
                ToLogic.CancelDragExport();
                modalResult = mrCancel;
                showing = false;
            }
        }
        private void HandleCancelButtonClick(Object sender, RoutedEventArgs e)
        {
            Cancel();
            DialogResult = false;
        }

        private void HandleClosed(object sender, EventArgs e)
        {
            Cancel();
        }
    }
}
