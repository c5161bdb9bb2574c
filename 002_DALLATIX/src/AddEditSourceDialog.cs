/*
 * Builds the window for adding or editing a source, and does its work through a logic object held
 * as an IntPtr and reached only by ToLogic calls. The constructor pins the window with a GCHandle
 * and gives it to ToLogic.CreateAddServerLogic. Code holding that pointer can then reach the
 * window through FromHandle and drive SetStatusFromLogic and the status text setters. ShowForAdd,
 * ShowForEdit and ShowForError each build the dialog, configure it and show it, and they call
 * Destroy in a finally block to release both the logic object and the handle. After Loaded fires,
 * ReadyToShow loads the stored fields and builds one control per custom name/value pair, and OK
 * packs those controls back into text for ToLogic.AddServerApply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using mshtml;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for AddEditSourceDialog.xaml
    /// </summary>
    public partial class AddEditSourceDialog : Window
    {
        /// <summary>
        /// Pins this window so its address can be handed to the logic object; FromHandle turns that
        /// address back into the window, and Destroy frees it.
        /// </summary>
        GCHandle handle;

        /// <summary>
        /// Pointer to the logic object created in the constructor; every ToLogic call here passes
        /// it, and Destroy zeroes it after destroying the object.
        /// </summary>
        IntPtr addServerLogic;

        /// <summary>
        /// Set only by SetLoginFailure; it keeps the details panel hidden and switches ReadyToShow
        /// to the login error message.
        /// </summary>
        bool loginFailure;
        /// <summary>
        /// True once SetSrcIndex gets a non-negative index; then a successful apply ends the dialog
        /// at once, and the first custom field is built disabled.
        /// </summary>
        bool edit;
        /// <summary>
        /// Last status pushed in through SetStatusFromLogic; Cancel and the location handler read
        /// it to tell whether a request is still running.
        /// </summary>
        AddEditSourceStatus status;
        /// <summary>
        /// One-second timer started only when status reaches Done; its first tick stops it and sets
        /// a true dialog result.
        /// </summary>
        DispatcherTimer autoCloseTimer;

        const int DEF_HEIGHT_LABEL = 23;
        const int DEF_HEIGHT_TEXT = 19;
        const int DEF_HEIGHT_CHECK = 13;

        const int PIXELS_PER_ROW = 21;
        const int RIGHT_MARGIN = 4;
        /// <summary>
        /// Extra window height added above MinHeight while the details panel is shown.
        /// </summary>
        const int DEF_HEIGHT_DETAILS = 109;

        /// <summary>
        /// Bits of the flags word returned with each custom name/value pair; the selection handler
        /// tests them to choose the control type and its initial state.
        /// </summary>
        const uint FLAG_HAS_DEFAULT_VALUE = 1;
        const uint FLAG_HAS_BOOLEAN = 2;
        const uint FLAG_HAS_PULL_DOWN = 4;
        const uint FLAG_HAS_PASSWORD = 8;
        const uint FLAG_BOOL_VALUE = 16;

        /// <summary>
        /// Controls for the current custom pairs in enumeration order; index 0 is read as the
        /// source name TextBox, and SetFieldsFromControls writes one line per entry in this same
        /// order.
        /// </summary>
        List<Control> customControls;
        /// <summary>
        /// Set through SetMessage before showing; ReadyToShow puts it in the status area.
        /// </summary>
        string message = "";

        private AddEditSourceDialog()
        {
            InitializeComponent();
            this.Title = ToLogic.GetTranslatedText("TAddServerDlg.TAddServerDlg");
            connectionTypeLabel.Content = ToLogic.GetTranslatedText("TAddServerDlg.ConnectionTypeLabel");
            locationLabel.Content = ToLogic.GetTranslatedText("TAddServerDlg.ServerURLLabel");
            usernameLabel.Content = ToLogic.GetTranslatedText("TAddServerDlg.UsernameLabel");
            passwordLabel.Content = ToLogic.GetTranslatedText("TAddServerDlg.PasswordLabel");
            saveUserPassCheckBox.Content = ToLogic.GetTranslatedText("TAddServerDlg.SaveUserPassCheckBox");
            detailsGroupBox.Header = ToLogic.GetTranslatedText("TAddServerDlg.DetailsGroupBox");
            okButton.Content = ToLogic.GetTranslatedText("TAddServerDlg.AddServerButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TAddServerDlg.CancelButton");

            // The handle must exist before CreateAddServerLogic, because it is what the logic
            // object receives.
            handle = GCHandle.Alloc(this);
            addServerLogic = ToLogic.CreateAddServerLogic(handle);

            autoCloseTimer = new System.Windows.Threading.DispatcherTimer();
            autoCloseTimer.IsEnabled = false;
            autoCloseTimer.Interval = TimeSpan.FromSeconds(1);
            autoCloseTimer.Tick += new EventHandler(HandleAutoCloseTimer);

            customControls = new List<Control>();
            // Entry 0 is always XES, tagged with a zero pointer; throughout this class
            // SelectedIndex 0 or a zero plugin pointer is treated as XES.
            ComboBoxItem item = new ComboBoxItem();
            item.Content = ToLogic.GetTranslatedText("XES");
            item.Tag = new IntPtr(0);
            connectionTypeComboBox.Items.Add(item);
            connectionTypeComboBox.SelectedIndex = 0;

            int minIndexPlugin;
            string plugin;
            IntPtr p;
            // Adds one entry per plugin name from the enumeration, tagged with its plugin pointer,
            // and skips empty names; if the first call returns false only XES remains.
            if (ToLogic.BeginFederatorPluginStringEnum(out minIndexPlugin, out plugin, out p))
            {
                do
                {
                    if (plugin != "")
                    {
                        item = new ComboBoxItem();
                        item.Content = plugin;
                        item.Tag = p;
                        connectionTypeComboBox.Items.Add(item);
                    }
                }
                while (ToLogic.GetNextFederatorPluginString(ref minIndexPlugin, out plugin, out p));
            }
            // Starts at the minimum height; ReadyToShow and the selection handler enlarge it when
            // details are shown.
            Height = MinHeight;

            // Cleared here and filled in ReadyToShow; ready is still false, so the change handlers
            // ignore these assignments.
            locationTextBox.Text = "";
            usernameTextBox.Text = "";
            passwordBox.Password = "";
            saveUserPassCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Cancels any pending request before destroying the logic object, then frees the GCHandle;
        /// after this FromHandle and the ToLogic wrappers can no longer be used.
        /// </summary>
        void Destroy()
        {
            ToLogic.CancelAddServerPendingRequest(addServerLogic);
            ToLogic.DestroyAddServerLogic(addServerLogic);
            addServerLogic = IntPtr.Zero;

            handle.Free();
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            ReadyToShow();
        }

        bool ready = false;
        bool validLocation;

        /// <summary>
        /// Until ready is set, the selection and location handlers return at once, so setup done in
        /// the constructor and the Set methods does not trigger them.
        /// </summary>
        void ReadyToShow()
        {
            ready = true;

            // A null sender builds the custom controls without re-validating the location; that is
            // done explicitly once the stored location is loaded below.
            HandleConnectionTypeComboBoxSelectionChanged(null, null);

            // Example: with details shown and a MinHeight of 200, the window becomes 309 high.
            if (detailsPanel.IsVisible)
            {
                Height = MinHeight + DEF_HEIGHT_DETAILS;
            }

            string location, username, password;
            bool saveUserPass;
            ToLogic.GetAddServerBasicFields(addServerLogic, out location, out username, out password, out saveUserPass);
            locationTextBox.Text = location;
            HandleLocationTextBoxTextChanged(null, null);
            usernameTextBox.Text = username;
            passwordBox.Password = password;
            saveUserPassCheckBox.IsChecked = saveUserPass;

            // A login failure yields the translated text with %s replaced by the trimmed source
            // name, followed by a colon and the message if one was set; otherwise the message is
            // shown alone.
            if (message != "" || (loginFailure && detailsPanel.IsVisible))
            {
                string displayMessage;
                if (loginFailure)
                {
                    displayMessage = ToLogic.GetTranslatedText("LOGIN_ERROR_MESSAGE").Replace("%s", GetSourceName());
                    if (message != "")
                    {
                        displayMessage += ": " + message;
                    }
                }
                else
                {
                    displayMessage = message;
                }
                statusTextBlock.Text = displayMessage;
            }
        }

        void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Fields are copied to the logic object first; an invalid location then returns
            // without applying.
            SetFieldsFromControls();
            if (!validLocation) return; // can sometimes get here when button is still 'enabled' or via enter key

            string connectionName;
            IntPtr plugin;
            GetSelectedConnectionType(out connectionName, out plugin);
            // For plugin connections the trimmed source name in the first custom field must be
            // non-empty and pass ToLogic.IsValidSourceName; otherwise a message lists the
            // forbidden characters and focus moves to that field.
            if (!plugin.Equals(IntPtr.Zero))
            {
                if (GetSourceName() == "" || !ToLogic.IsValidSourceName(GetSourceName()))
                {
                    Utils.X1MessageDlg(ToLogic.GetTranslatedText("IDS_1140") + "\r\n\r\n\\ / : * ? \" < > | && ( ) [ ] { }\r\n\r\n" + ToLogic.GetTranslatedText("IDS_1141") + " \".\".", ToLogic.GetTranslatedText("IDS_3002"), Utils.MB_ICONINFORMATION);
                    ((TextBox)customControls[0]).Focus();
                    return;
                }
            }

            // On error, dialog stays open.
            if (!ToLogic.AddServerApply(addServerLogic, plugin))
            {
                return;
            }

            // An edit ends with a true result at once; an XES add disables the inputs and waits
            // for status from the logic object, where Done starts the auto-close timer.
            if (edit)
            {
                DialogResult = true;
            }
            else
            {
                if (plugin.Equals(IntPtr.Zero))
                {
                    EnableControls(false);
                }
            }
        }

        void HandleCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // With no request running, or after an error, the dialog ends with a false result;
            // while Connecting, Downloading or Done it only cancels the pending request and stays
            // open.
            if (status == AddEditSourceStatus.None || status == AddEditSourceStatus.Error)
            {
                DialogResult = false;
                return;
            }
            ToLogic.CancelAddServerPendingRequest(addServerLogic);
        }

        // N.B.: If there are other/WindowsFormsHost descendant controls, those inputs will not appear here.
        void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                HandleCancelButtonClick(null, null);
            }
        }

        /// <summary>
        /// Resolves a pointer handed back by the logic object to this dialog; valid only until
        /// Destroy frees the handle.
        /// </summary>
        public static AddEditSourceDialog FromHandle(IntPtr handle)
        {
            return (AddEditSourceDialog)GCHandle.FromIntPtr(handle).Target;
        }

        public static bool ShowForAdd(string pluginName, ref AddEditSourceDialog dlg)
        {
            // While the dialog is shown, dlg refers to it; Destroy runs in finally even if setup
            // or showing throws, and the reference is then cleared.
            dlg = new AddEditSourceDialog();
            try
            {
                dlg.SetSelectedPlugin(pluginName);
                return Utils.X1ShowDialog(dlg);
            }
            finally
            {
                dlg.Destroy();
                dlg = null;
            }
        }

        public static bool ShowForEdit(int srcIndex, bool federatorNotServer, ref AddEditSourceDialog dlg)
        {
            dlg = new AddEditSourceDialog();
            try
            {
                dlg.SetSrcIndex(srcIndex, federatorNotServer);
                return Utils.X1ShowDialog(dlg);
            }
            finally
            {
                dlg.Destroy();
                dlg = null;
            }
        }

        // no caller param.
        public static bool ShowForError(int srcIndex, bool loginFail, string msg)
        {
            // Always treats the index as a federator source, and marks a login failure before the
            // message is stored.
            AddEditSourceDialog dlg = new AddEditSourceDialog();
            try
            {
                dlg.SetSrcIndex(srcIndex, true);
                if (loginFail)
                {
                    dlg.SetLoginFailure();
                }
                dlg.SetMessage(msg);
                return Utils.X1ShowDialog(dlg);
            }
            finally
            {
                dlg.Destroy();
            }
        }

        /// <summary>
        /// Panel heights are read before collapsing; example: a 300-high window with panels of 60
        /// and 100 becomes 140 high, and MinHeight drops to 140 if it was larger.
        /// </summary>
        void SetLoginFailure()
        {
            loginFailure = true;
            Title = ToLogic.GetTranslatedText("LOGIN_ERROR_TITLE");
            double totalToRemove = connLocPanel.Height + detailsPanel.Height;
            connLocPanel.Visibility = Visibility.Collapsed;
            detailsPanel.Visibility = Visibility.Collapsed;
            totalToRemove = this.Height - totalToRemove;
            MinHeight = Math.Min(totalToRemove, MinHeight);
            Height = totalToRemove;
        }

        void SetMessage(string msg)
        {
            message = msg;
        }

        public int GetSrcIndex()
        {
            return ToLogic.GetAddServerSrcIndex(addServerLogic);
        }

        void SetSrcIndex(int srcIndex, bool federatorNotServer)
        {
            // The logic object gets the index first; a negative index means an add and leaves the
            // dialog unchanged.
            string pluginName;
            ToLogic.SetAddServerSrcIndex(addServerLogic, srcIndex, federatorNotServer, out pluginName);
            if (srcIndex < 0)
            {
                return; // an add
            }
            edit = true;
            Title = ToLogic.GetTranslatedText("EDIT_SOURCE");
            // Resets to XES before searching, so staying at 0 shows the federator name was not
            // found.
            connectionTypeComboBox.SelectedIndex = 0;
            if (federatorNotServer)
            {
                SetSelectedPlugin(pluginName);
                if (connectionTypeComboBox.SelectedIndex == 0)
                    throw new Exception("Could not find federator in dropdown");
            }
            // Connection type and location are locked while editing.
            connectionTypeComboBox.IsEnabled = false;
            locationTextBox.IsEnabled = false;
        }

        void SetSelectedPlugin(string pluginName)
        {
            // Compares both sides lower-cased; index 0 is never matched, and with no match the
            // selection stays as it was.
            pluginName = pluginName.ToLowerInvariant();
            for (int i = 1; i < connectionTypeComboBox.Items.Count; ++i)
            {
                ComboBoxItem item = (ComboBoxItem)connectionTypeComboBox.Items[i];
                String tester = (string)item.Content;
                if (pluginName.CompareTo(tester.ToLowerInvariant()) == 0)
                {
                    connectionTypeComboBox.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Leaves the connection type box and Cancel untouched.
        /// </summary>
        void EnableControls(bool enable)
        {
            okButton.IsEnabled = enable;
            locationTextBox.IsEnabled = enable;
            usernameTextBox.IsEnabled = enable;
            passwordBox.IsEnabled = enable;
            saveUserPassCheckBox.IsEnabled = enable;
            detailsScrollViewer.IsEnabled = enable;
        }

        public bool SetStatusToLogic(AddEditSourceStatus status)
        {
            return ToLogic.SetAddServerLogicStatus(addServerLogic, status);
        }

        /// <summary>
        /// Returns true only for Error; Done also runs the logic object's XES handling when XES is
        /// selected and starts the auto-close timer.
        /// </summary>
        public bool SetStatusFromLogic(AddEditSourceStatus s)
        {
            status = s;
            switch (status)
            {
                case AddEditSourceStatus.None:
                    EnableControls(true);
                    statusTextBlock.Text = "";
                    break;

                case AddEditSourceStatus.Connecting:
                    EnableControls(false);
                    statusTextBlock.Text = ToLogic.GetTranslatedText("STATUS_CONNECTING");
                    break;

                case AddEditSourceStatus.Downloading:
                    EnableControls(false);
                    statusTextBlock.Text = ToLogic.GetTranslatedText("STATUS_DOWNLOADING");
                    break;

                case AddEditSourceStatus.Error:
                    EnableControls(true);
                    statusTextBlock.Text = ToLogic.GetTranslatedText("STATUS_ERROR");
                    return true;

                case AddEditSourceStatus.Done:
                    EnableControls(false);
                    statusTextBlock.Text = ToLogic.GetTranslatedText("STATUS_DONE");
                    if (connectionTypeComboBox.SelectedIndex == 0) // XES
                    {
                        ToLogic.HandleAddServerStatusDone(addServerLogic);
                    }
                    // Set a timer to close the dialog.
                    autoCloseTimer.Start();
                    break;
            }
            return false;
        }

        public void SetStatusLabelCaption(string s)
        {
            statusTextBlock.Text = s;
        }

        public void SetFolderNode(IntPtr n)
        {
            ToLogic.SetAddServerFolderNode(addServerLogic, n);
        }

        void HandleAutoCloseTimer(object Sender, EventArgs args)
        {
            // Stopping first keeps the timer from ticking again.
            autoCloseTimer.Stop();
            DialogResult = true;
        }

        public void SetStatusText(string s)
        {
            statusTextBlock.Text = s;
        }

        string GetSourceName()
        {
            // Assumes the first custom control is a TextBox; surrounding white space is trimmed.
            return ((TextBox)customControls[0]).Text.Trim();
        }

        void GetSelectedConnectionType(out string connectionName, out IntPtr plugin)
        {
            // With no selection the result is an empty name and a zero pointer, the same pointer
            // as XES.
            int selection = connectionTypeComboBox.SelectedIndex;
            if (selection >= 0)
            {
                ComboBoxItem item = (ComboBoxItem)connectionTypeComboBox.Items[selection];
                connectionName = (string)item.Content;
                plugin = (IntPtr)item.Tag;
            }
            else
            {
                connectionName = "";
                plugin = IntPtr.Zero;
            }
        }

        void HandleConnectionTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ready)
                return;
            string connectionName;
            IntPtr plugin;
            GetSelectedConnectionType(out connectionName, out plugin);

            // Cleared before the rebuild so indexes follow the new enumeration order.
            customControls.Clear();
            string message;
            bool hasOptions;
            // For XES the status area shows the connection type name; for a plugin it shows the
            // message returned here.
            ToLogic.SetupAddServerNamesValues(addServerLogic, plugin, out message, out hasOptions);
            // If it's XES, use the connection type name, otherwise use the message.
            if (plugin.Equals(IntPtr.Zero))
            {
                statusTextBlock.Text = connectionName;
            }
            else
            {
                statusTextBlock.Text = message;
            }
            if (hasOptions)
            {
                detailsPanel.Visibility = Visibility.Visible;
            }
            else
            {
                detailsPanel.Visibility = Visibility.Collapsed;
            }
            if (!detailsPanel.IsVisible)
            {
                detailsScrollViewer.Content = null;
            }
            else
            {
                // Grows the window to at least MinHeight plus the details height, but never
                // shrinks it.
                Height = Math.Max(Height, MinHeight + DEF_HEIGHT_DETAILS);

                Grid panel = new Grid();
                detailsScrollViewer.Content = panel;

                int y = 0;
                int locationX = 0;

                int minIndex;
                string name, value, s;
                uint flags;

                // Counts pairs; in edit mode pair 0 stays disabled, and any pair flagged with a
                // default value is disabled too.
                int ii = 0;
                ToLogic.BeginCustomNameValueEnum(addServerLogic, out minIndex, out name, out value, out flags, out s);
                // The enumeration ends when the returned name is empty.
                while (name != "")
                {
                    bool hasDefaultValue = ((flags & FLAG_HAS_DEFAULT_VALUE) != 0);
                    bool hasCheckBox = ((flags & FLAG_HAS_BOOLEAN) != 0);
                    bool isSelect = ((flags & FLAG_HAS_PULL_DOWN) != 0);
                    bool isPassword = ((flags & FLAG_HAS_PASSWORD) != 0);
                    bool bVal = ((flags & FLAG_BOOL_VALUE) != 0);
                    bool enableControl = !hasDefaultValue && (!edit || ii != 0);

                    // A checkbox row advances y by 21 and a label plus field by 42, so a text
                    // field followed by a checkbox puts the next row at y 63.
                    if (hasCheckBox)
                    {
                        CheckBox c = new CheckBox();
                        panel.Children.Add(c);
                        c.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        c.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        c.Margin = new Thickness(locationX, y + 3, RIGHT_MARGIN, 0);
                        c.Content = name;
                        c.IsChecked = bVal;
                        c.IsEnabled = enableControl;
                        customControls.Add(c);

                        y += PIXELS_PER_ROW;
                    }
                    else
                    {
                        Label l = new Label();
                        panel.Children.Add(l);
                        l.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        l.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        l.Margin = new Thickness(locationX, y, RIGHT_MARGIN, 0);
                        l.Content = name + ":";
                        y += PIXELS_PER_ROW;
                        if (isSelect)
                        {
                            ComboBox c = new ComboBox();
                            panel.Children.Add(c);
                            c.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            c.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            c.Margin = new Thickness(locationX, y, RIGHT_MARGIN, 0);
                            c.IsEnabled = enableControl;
                            // The last piece of s is the index to select, and it is removed after
                            // use; e.g. pieces A, B and 1 list A and B with B selected.
                            string[] split = Utils.NewlineSplit(s);
                            for (int i = 0; i < split.Length; ++i)
                            {
                                c.Items.Add(split[i]);
                            }
                            c.SelectedIndex = Int32.Parse((string)c.Items[c.Items.Count - 1]);
                            c.Items.RemoveAt(c.Items.Count - 1);
                            customControls.Add(c);
                        }
                        else if (isPassword)
                        {
                            PasswordBox c = new PasswordBox();
                            panel.Children.Add(c);
                            c.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            c.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            c.Margin = new Thickness(locationX, y, RIGHT_MARGIN, 0);
                            c.MaxLength = 1000;
                            c.PasswordChar = '*';
                            c.Password = value;
                            c.IsEnabled = enableControl;
                            customControls.Add(c);
                        }
                        else
                        {
                            TextBox c = new TextBox();
                            panel.Children.Add(c);
                            c.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            c.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                            c.Margin = new Thickness(locationX, y, RIGHT_MARGIN, 0);
                            c.MaxLength = 1000;
                            c.Text = value;
                            c.IsEnabled = enableControl;
                            customControls.Add(c);
                        }

                        y += PIXELS_PER_ROW;
                    }
                    ++ii;

					ToLogic.GetNextCustomNameValue(addServerLogic, ref minIndex, out name, out value, out flags, out s);
                }
            }

            // A login failure keeps the details hidden even when the connection type has options.
            if (loginFailure)
            {
                detailsPanel.Visibility = Visibility.Collapsed;
            }

            // Only do this at the end of regular user selection change handling, e.g., on add, edit, and new selection of plugins.
            if (sender != null)
            {
                HandleLocationTextBoxTextChanged(null, null);
            }
        }

        void HandleLocationTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignored until ready and while a request is running; any other status besides None is
            // reset to None first, so editing the location clears a finished or failed state.
            if (!ready)
                return;
            if (status == AddEditSourceStatus.Connecting || status ==  AddEditSourceStatus.Downloading)
            {
                return;
            }
            if (status != AddEditSourceStatus.None)
            {
                ToLogic.SetAddServerLogicStatus(addServerLogic, AddEditSourceStatus.None);
            }

            string s = locationTextBox.Text.Trim();
            // The last argument says whether XES is selected; the result enables OK and is checked
            // again in HandleOkButtonClick.
            validLocation = ToLogic.ValidateAddServerUrl(addServerLogic, ref s, connectionTypeComboBox.SelectedIndex == 0);
            okButton.IsEnabled = validLocation;
        }

        /// <summary>
        /// Writes one line per custom control, in enumeration order, so the logic can match each
        /// line to its field by position: "+t" and the text for a text, password or pull-down field,
        /// "+c1" or "+c0" for a checkbox, and "-t" for a disabled control. The source name is trimmed.
        /// </summary>
        void SetFieldsFromControls()
        {
            string extHostEntries = "";

            for (int ii = 0; ii < customControls.Count; ++ii)
            {
                Control c = customControls[ii];
                if (c.IsEnabled)
                {
                    if (c is TextBox)
                    {
                        string s;
                        if (ii == 0)
                            s = GetSourceName();
                        else
                            s = ((TextBox)c).Text;
                        extHostEntries += "+" + 't' + s + "\r\n";
                    }
                    else if (c is ComboBox)
                        extHostEntries += "+" + 't' + ((ComboBox)c).Text + "\r\n";
                    else if (c is PasswordBox)
                        extHostEntries += "+" + 't' + ((PasswordBox)c).Password + "\r\n";
                    else if (c is CheckBox)
                    {
                        if (((CheckBox)c).IsChecked ?? false)
                            extHostEntries += "+" + 'c' + '1' + "\r\n";
                        else
                            extHostEntries += "+" + 'c' + '0' + "\r\n";
                    }
                    else
                        extHostEntries += "-" + 't' + "\r\n";
                }
                else
                    extHostEntries += "-" + 't' + "\r\n";
            }
            // Custom fields travel as one CRLF-separated string next to the username, password and
            // save flag; an indeterminate checkbox counts as unchecked.
            ToLogic.SetAddServerFields(addServerLogic, usernameTextBox.Text, passwordBox.Password, saveUserPassCheckBox.IsChecked ?? false, extHostEntries);
        }
    }
}
