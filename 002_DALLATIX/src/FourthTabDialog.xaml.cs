/*
 * Lists the extra tabs that ToLogic reports and lets the user add one from a table file or remove
 * the selected one. The constructor fills the list through ToLogic.GetNext4thTab. Each item keeps
 * its caption as content and its IntPtr handle in Tag. The add and remove handlers pass that
 * handle back to ToLogic, so the list and the logic side change together. The remove button is
 * disabled at start when the list is empty and again when the last item is removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for FourthTabDialog.xaml
    /// </summary>
    public partial class FourthTabDialog : Window
    {
        public FourthTabDialog()
        {
            InitializeComponent();
            OnCreate();

            listBox.Focus();
            // Selecting the first item gives Remove a target. With no items, the remove button
            // starts disabled, and only a successful add enables it again.
            if (listBox.Items.Count > 0)
                listBox.SelectedItem = listBox.Items[0];
            else
                removeButton.IsEnabled = false;
        }

        /// <summary>
        /// The dialog returns nothing to its caller, because each add or remove is applied through
        /// ToLogic as soon as it happens.
        /// </summary>
        public static void ShowTabManager()
        {
            FourthTabDialog dlg = new FourthTabDialog();
            Utils.X1ShowDialog(dlg);
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void OnCreate()
        {
            int i = 0;

            string caption;
            IntPtr data;

            // i is a cursor passed by reference, and GetNext4thTab reports the next entry until it
            // returns false. Entries with an empty caption are skipped, so they never show up here
            // and can't be removed from this dialog.
            while (ToLogic.GetNext4thTab(ref i, out caption, out data))
            {
                if (caption != "")
                {
                    ListBoxItem item = new ListBoxItem();
                    item.Content = caption;
                    item.Tag = data;
                    listBox.Items.Add(item);
                }
            }
        }

        private void HandleAddButtonClick(object sender, RoutedEventArgs e)
        {
            string filters = "Tables|*.table|All Files|*.*";
            string defExt = ".table";
            string path;
            
            if (Utils.ShowOpenDialog("", filters, defExt, "", false, out path))
            {
                string caption;
                IntPtr data;
                // ToLogic registers the chosen file and supplies the caption and handle shown for
                // it.
                ToLogic.Add4thTab(path, out caption, out data);
            
                ListBoxItem item = new ListBoxItem();
                item.Content = caption;
                item.Tag = data;

                listBox.Items.Add(item);

                // Only fills an empty selection, so the item the user had selected stays selected.
                if (listBox.SelectedItem == null)
                {
                    listBox.SelectedItem = listBox.Items[0];
                }

                removeButton.IsEnabled = true;
            }
        }

        private void HandleRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)listBox.SelectedItem;

            if (item == null)
            {
                Utils.X1MessageDlg(ToLogic.GetTranslatedText("IDS_1129"), ToLogic.GetTranslatedText("IDS_3001"), Utils.MB_ICONERROR);
                return;
            }

            // On any answer other than Yes, nothing changes.
            if (Utils.X1MessageDlg("Remove the '" + (string)item.Content + "' tab?", "Confirm", Utils.MB_YESNO | Utils.MB_ICONWARNING) == Utils.IDYES)
            {
                // The Tag holds the handle that GetNext4thTab or Add4thTab gave for this item.
                ToLogic.Remove4thTab((IntPtr)item.Tag);

                listBox.Items.Remove(item);

                // Removing the selected item leaves no selection, so the first remaining item is
                // selected to keep Remove usable.
                if (listBox.Items.Count > 0)
                {
                    if (listBox.SelectedItem == null)
                    {
                        listBox.SelectedItem = listBox.Items[0];
                    }
                }
                else
                {
                    removeButton.IsEnabled = false;
                }
            }
        }

    }
}
