/*
 * Builds and runs a modal settings dialog in which a tree of sections on the left chooses which of
 * ten page objects fills optionsFrame, while most reading, checking and saving of values goes
 * through ToLogic calls. A static entry point constructs the only instance, which stores itself in
 * the static dlg so that static callbacks can add tree nodes and plugin rows, switch pages or set
 * controls while the dialog is open; ReleaseDialog stops the timers and clears dlg when the modal
 * loop returns. The constructor runs OnCreate to fill controls from registry, ini and logic values
 * while ignoreChangeEvents is set, OnShow picks the first node and clears that flag, and from then
 * on control handlers enable Apply, which writes everything back. Several restriction layers
 * (feature states, an admin ini, a settings bitmask and real-time locks) are reapplied on each
 * node selection and by a 500 ms timer. An admin mode overlays per-control state icons that are
 * loaded from and saved to an ini in the data path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog
    {
        /// <summary>
        /// Admin visibility states for controls and tree nodes. GetAdminCheckStateName and
        /// GetAdminCheckStateIndex map them to the ini strings readwrite, hidden and readonly, and
        /// any string they don't recognise reads back as stateReadWrite.
        /// </summary>
        private const int stateReadWrite = 3;
        private const int stateHidden = 4;
        private const int stateReadOnly = 5;

        /// <summary>
        /// Tab codes carried in the low 16 bits of firstTab. OnShow masks with 0xFFFF, offers the
        /// result to OptionsGetPluginScannerInfo first and otherwise switches on it; only some
        /// codes have a case there, and the rest fall back to the first tree node.
        /// </summary>
        private const int OT_GENERAL = 0;
        private const int OT_DISK = 1;
        private const int OT_WEB = 2;
        private const int OT_EMAIL = 3;
        private const int OT_CONTACTS = 4;
        private const int OT_YAHOO = 5;
        private const int OT_IM = 6;
        private const int OT_CALENDAR = 7;
        private const int OT_TASKS = 8;
        private const int OT_NOTES = 9;
        private const int OT_JOURNAL = 10;
        private const int OT_RELEASE = 11;
        private const int OT_ABOUT = 12;
        private const int OT_REGISTER = 13;
        private const int OT_YAHOO_CONTACTS = 14;
        private const int OT_OL_CONTACTS = 15;
        private const int OT_LOTUS_CONTACTS = 16;
        private const int OT_INDEXING = 17;
        private const int OT_NUMTABS = 18;

        /// <summary>
        /// Option flags OR-ed above the tab code in firstTab. For example ShowOptionsDialog(true,
        /// true, ...) builds OT_DISK | OT_OP_SHOWFILETREE | OT_OP_SHOWWHITELIST = 0x00030001, of
        /// which OnShow keeps 0x0001 and HandleFoldersButtonClick tests the 0x00020000 bit.
        /// </summary>
        private const int OT_OP_SHOWFILETREE = 0x00010000;
        private const int OT_OP_SHOWWHITELIST = 0x00020000;
        private const int OT_OP_FROMWIZARD = 0x10000000;
        /// <summary>
        /// Control Tag layout: ApplySetting sets the low bit inside TAG_MASK when admin ini
        /// settings change a control, and SetGPOFlag ORs in GPO_FLAG. SetEnabledOnlyIfTagZero
        /// leaves alone any control with a low bit set, and ApplySetting won't re-enable one
        /// carrying GPO_FLAG. Both read Tag as an int, so a control's Tag must be null or a boxed
        /// int.
        /// </summary>
        private const int TAG_MASK = 0x0000000F;
        private const int GPO_FLAG = 0x00000010;

        /// <summary>
        /// Registry value name shared by ApplyFeatureManagerSettings, which reads it into
        /// betaCheckBox, and HandleOkButtonClick, which writes it.
        /// </summary>
        private const String BETA_CHECK_REG_NM = "BetaCheck";

        private X1TreeView optionsTreeView;
        /// <summary>
        /// The only live instance. The private constructor sets it and ReleaseDialog resets it to
        /// null, so the static callbacks that dereference it without a check may only run while the
        /// modal dialog is open.
        /// </summary>
        public static OptionsDialog dlg = null;

        /// <summary>
        /// The page last placed in optionsFrame by SetPage. Admin checks, AllowAdminChecksForPage
        /// and InSharedGroup compare against it to decide what applies to the visible page.
        /// </summary>
        private Page activePage = null;
        private OptionsBasicPage basicPage;
        private OptionsBlankPage blankPage;
        private OptionsDisplayPage displayPage;
        private OptionsEmailPage emailPage;
        private OptionsIndexingPage indexingPage;
        private OptionsPluginPage pluginPage;
        private OptionsScannerPage scannerPage;
        private OptionsSearchingPage searchingPage;
        private OptionsShortcutPage shortcutPage;
        private OptionsTestingPage testingPage;

        /// <summary>
        /// Requested start section plus option flags. ShowOptionsBox copies it in after
        /// construction, so OnCreate still sees -1 and it matters only from OnShow onward.
        /// </summary>
        private int firstTab = -1;
        /// <summary>
        /// True when the dialog was opened from the tray; Apply consults it when the tray icon
        /// setting is turned off.
        /// </summary>
        private bool fromTray = false;
        /// <summary>
        /// Starts true so that control values set during OnCreate don't count as user edits. OnShow
        /// clears it once the first node is focused, and other code raises it around programmatic
        /// updates. Handlers that respect it return early instead of enabling Apply.
        /// </summary>
        private bool ignoreChangeEvents = true;
        /// <summary>
        /// Filled by OptionsGetIniSettings; decides whether the tab manager button is shown and
        /// whether its click does anything.
        /// </summary>
        private bool allow4th = false;
        /// <summary>
        /// Set by a successful manual index click, and reset when its matching tree node is
        /// selected or at the end of OnCreate.
        /// </summary>
        private bool updateYahoo = false;
        /// <summary>
        /// sevCheckBox's state as last committed. UpdateOfflineVaultOption calls the logic only
        /// when the box differs from this value.
        /// </summary>
        private bool indexOfflineVault = false;

        /// <summary>
        /// Icon list positions for the three state images, set once by InitIconLists.
        /// ImageIndexFromState and StateFromImageIndex translate between them and the state
        /// constants, so InitIconLists must run before admin mode shows any check or node icon.
        /// </summary>
        private static int imageIndexReadWrite;
        private static int imageIndexHidden;
        private static int imageIndexReadOnly;

        /// <summary>
        /// Path of the admin options ini, left empty unless OptionsCheckAdmin succeeds. An empty
        /// value makes ApplyAdminSettingsForActivePage skip per-page ini restrictions.
        /// </summary>
        private String adminOptionsIni = "";

        /// <summary>
        /// Remember whether each real-time box was checked when a scan-radio change forced it off,
        /// so HandleScanRadioButtonChecked can re-check it when a later radio change re-enables the
        /// box. Apply resets both.
        /// </summary>
        private bool fileRTIWasChecked = false;
        private bool outlookRTIWasChecked = false;

        /// <summary>
        /// Guard that makes HandleEmailCheckBoxChecked ignore changes made by
        /// SetStoreEmailBodiesCheck.
        /// </summary>
        private bool ignoreStoreEmailBodiesCheckClicks = false;

        /// <summary>
        /// Cleared at the start of each tree selection and set by SetScannerPage, so a false value
        /// after the logic call means no sub-page was chosen and the scanner frame is emptied.
        /// </summary>
        private bool scannerPageWasSet = false;

        /// <summary>
        /// Three timers created disabled in the constructor: a 500 ms refresh of scanner status
        /// while a scanner section is shown, a 100 ms repositioning of admin checks, and a 1 ms
        /// one-shot that moves AdminCheck.Update to a later dispatcher tick.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer buttonUpdateTimer;
        private System.Windows.Threading.DispatcherTimer adminAdjustTimer;
        private System.Windows.Threading.DispatcherTimer adminUpdateTimer;

        /// <summary>
        /// Tree nodes kept for later lookups: OnShow and FindNode search under indexingNode, and
        /// plugin scanner nodes are added beneath it.
        /// </summary>
        private X1TreeViewNode basicNode = null;
        private X1TreeViewNode indexingNode = null;

        /// <summary>
        /// Memory settings read in OnCreate and passed back unchanged to OptionsSaveSettings on
        /// Apply; no control in this dialog edits them.
        /// </summary>
        private bool memoryMinimize = false;
        private int memoryMinutes = 0;

        /// <summary>
        /// Registers the three state bitmaps in the tree view's shared icon lists and records their
        /// positions. It is static and separate from the constructor, so it has to be called before
        /// any dialog relies on the image indexes, which otherwise stay 0.
        /// </summary>
        public static void InitIconLists()
        {
            imageIndexReadWrite = X1TreeView.AddCustomIconToIconLists("chkfull.bmp");
            imageIndexHidden = X1TreeView.AddCustomIconToIconLists("chkempty.bmp");
            imageIndexReadOnly = X1TreeView.AddCustomIconToIconLists("chkmixed.bmp");
        }

        /// <summary>
        /// Assigning dlg first lets static callbacks reached while OnCreate runs find this instance
        /// before the constructor returns. The timers are created before InitializeComponent and
        /// OnCreate, so any handler reached during initialisation finds them in place.
        /// </summary>
        private OptionsDialog()
        {
            dlg = this;

            buttonUpdateTimer = new System.Windows.Threading.DispatcherTimer();
            buttonUpdateTimer.IsEnabled = false;
            buttonUpdateTimer.Interval = TimeSpan.FromMilliseconds(500);
            buttonUpdateTimer.Tick += new EventHandler(HandleButtonUpdateTimer);

            adminAdjustTimer = new System.Windows.Threading.DispatcherTimer();
            adminAdjustTimer.IsEnabled = false;
            adminAdjustTimer.Interval = TimeSpan.FromMilliseconds(100);
            adminAdjustTimer.Tick += new EventHandler(HandleAdminAdjustTimer);

            adminUpdateTimer = new System.Windows.Threading.DispatcherTimer();
            adminUpdateTimer.IsEnabled = false;
            adminUpdateTimer.Interval = TimeSpan.FromMilliseconds(1);
            adminUpdateTimer.Tick += new EventHandler(HandleAdminUpdateTimer);

            InitializeComponent();
            // Mid-grey, fully opaque border around the banner.
            bannerBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 127, 127, 127));

            // Captions come from translated resource keys; SetBannerTitle wraps its text in an
            // italic run.
            this.Title = ToLogic.GetTranslatedText("IDS_0b");
            SetBannerTitle(ToLogic.GetTranslatedText("TOptionsForm2.BannerTitle"));

            bannerDescription.Content = ToLogic.GetTranslatedText("TOptionsForm2.BannerDescription");
            okButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.OK");
            cancelButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.CancelButton");
            applyButton.Content = ToLogic.GetTranslatedText("TOptionsForm2.ApplyButton");

            OnCreate();
        }

        /// <summary>
        /// Runs once the window has loaded, so OnShow can focus a tree node and start the admin
        /// timer on a live window after OnCreate has filled every control.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
            OnShow();
        }

        /// <summary>
        /// Turns the two booleans into firstTab. With showFileTree false the whitelist flag is
        /// ignored and firstTab is 0, so OnShow starts on the first node; with it true, OnShow
        /// opens the files section under the indexing node.
        /// </summary>
        public static void ShowOptionsDialog(
            bool showFileTree,
            bool showWhiteList,
            bool fromTray
            )
        {
            int firstTab;

            if (showFileTree)
            {
                firstTab = OT_DISK | OT_OP_SHOWFILETREE;

                if (showWhiteList)
                {
                    firstTab |= OT_OP_SHOWWHITELIST;
                }
            }
            else
            {
                firstTab = 0;
            }
            ShowOptionsBox(firstTab, fromTray);
        }

        /// <summary>
        /// Static entry point that runs one dialog to completion. The constructor's result is
        /// discarded because the instance stores itself in dlg, and the finally block releases it
        /// even if the modal loop throws. The highlight setting is sampled before and after so the
        /// right pane is redrawn only when it changed, and the wizard flag brackets the dialog with
        /// LoadState and SaveState on the main form.
        /// </summary>
        public static void ShowOptionsBox(int firstTab, bool fromTray)
        {
            ToLogic.OptionsButtonClicked();
            // Bit 0x10000000 of firstTab marks a run started from the wizard.
            bool fromWizard = (firstTab & OT_OP_FROMWIZARD) == OT_OP_FROMWIZARD;
            if (fromWizard && App.MainForm != null)
            {
                App.MainForm.LoadState();
            }

            if (App.MainForm != null)
            {
                App.MainForm.ListPane.Refresh();
            }

            // Captured before the dialog can change the setting, then compared afterwards to
            // decide on a right-pane refresh.
            bool HLTerms_when = ToLogic.ShouldHighlightResults();
            new OptionsDialog();
            try
            {
                // Set after construction, so OnCreate cannot use these values; they take effect
                // from OnShow onward.
                dlg.firstTab = firstTab;
                dlg.fromTray = fromTray;
                Utils.X1ShowDialog(dlg);
            }
            finally
            {
                dlg.ReleaseDialog();
            }

            // Wizard runs skip this refresh and save main form state instead.
            if (!fromWizard && HLTerms_when != ToLogic.ShouldHighlightResults() && App.MainForm != null && App.MainForm.fileViewer != null)
            {
                App.MainForm.UpdateRightPane(true /* fromListView */, false /* refreshContent */);
            }

            if (fromWizard && App.MainForm != null)
            {
                App.MainForm.SaveState(true);
            }

            if (App.MainForm != null)
            {
                // Runs last, after the dialog has closed and settings have been written, whatever
                // the result.
                App.MainForm.MaybeCloseAndRestart();
            }
        }

        /// <summary>
        /// Stops all three timers first so none ticks against a released dialog, then lets the
        /// logic release its options state, frees the tree handles and clears dlg, which turns
        /// PluginScannerRemoved into a no-op.
        /// </summary>
        private void ReleaseDialog()
        {
            buttonUpdateTimer.Stop();
            adminAdjustTimer.Stop();
            adminUpdateTimer.Stop();
            ToLogic.OptionsDestroy();
            optionsTreeView.FreeHandles();
            dlg = null;
        }

        /// <summary>
        /// Finds the first node whose NodeData.data equals the handle and deletes it, along with
        /// its parent if that leaves the parent childless. The loop breaks right after the
        /// deletion, so the node list is not enumerated again after it changed. Every node must
        /// carry a NodeData, since the cast has no fallback.
        /// </summary>
        public static void PluginScannerRemoved(IntPtr handle)
        {
            if (dlg == null)
            {
                return;
            }
            X1TreeViewNode node;
            foreach (X1TreeViewNode n in dlg.optionsTreeView.AllNodesList)
            {
                node = n;
                NodeData data = (NodeData)node.DataObject;
                if (handle == data.data)
                {
                    X1TreeViewNode parent = node.ParentNode;
                    node.Delete();
                    if (parent.NumChildren == 0)
                    {
                        parent.Delete();
                    }
                    break;
                }
            }
        }

        public static void RefreshOptionsDialog()
        {
        }

        /// <summary>
        /// Callback for building plugin scanner nodes. Empty text with a zero data pointer means
        /// expand the parent one level and add nothing, returning IntPtr.Zero. Otherwise a child
        /// gets NodeData index -1, which makes GetOptionsTreeDataForLogic pass the data pointer
        /// instead of an index and keeps admin lookups, which need an index of 0 or more, away from
        /// the node.
        /// </summary>
        public static IntPtr OptionsAddNode(IntPtr parent, String text, IntPtr data)
        {
            X1TreeViewNode p = X1TreeViewNode.NodeFromHandle(parent);
            if (text == "" && data == IntPtr.Zero)
            {
                p.Expand(false);
                return IntPtr.Zero;
            }
            else
            {
                X1TreeViewNode node = p.AddChild();

                node.Caption = text;
                node.DataObject = new NodeData(-1, data);
                return node.Handle;
            }
        }

        /// <summary>
        /// Callback that selects a page by number; numbers without a page in PageFromIndex are
        /// ignored. It dereferences dlg without a check.
        /// </summary>
        public static void OptionsSetPage(int pageIndex)
        {
            Page page = dlg.PageFromIndex(pageIndex);
            if (page != null)
            {
                dlg.SetPage(page);
            }
        }

        /// <summary>
        /// activePage must always match what optionsFrame shows, because the admin code and
        /// InSharedGroup read activePage rather than the frame.
        /// </summary>
        private void SetPage(Page page)
        {
            optionsFrame.Content = page;
            activePage = page;
        }

        /// <summary>
        /// Maps the page numbers used by the logic (OptionsSetPage and the menuId from
        /// OptionsGetSection) to page objects. Numbers 7, 10 and 11 and anything outside 0 to 12
        /// return null, which every caller treats as no page.
        /// </summary>
        private Page PageFromIndex(int pageIndex)
        {
            switch (pageIndex)
            {
                default: return null;
                case 0: return basicPage;
                case 1: return indexingPage;
                case 2: return scannerPage;
                case 3: return emailPage;
                case 4: return testingPage;
                case 5: return displayPage;
                case 6: return shortcutPage;
                case 8: return blankPage;
                case 9: return searchingPage;
                case 12: return pluginPage;
            }
        }

        /// <summary>
        /// Creates each page once. Every tree node that shows the same page reuses that instance,
        /// so values left by one node stay on screen for the next unless something resets them.
        /// </summary>
        private void SetupPages()
        {
            activePage = null;

            basicPage = new OptionsBasicPage();
            blankPage = new OptionsBlankPage();
            displayPage = new OptionsDisplayPage();
            emailPage = new OptionsEmailPage();
            indexingPage = new OptionsIndexingPage();
            pluginPage = new OptionsPluginPage();
            scannerPage = new OptionsScannerPage();
            searchingPage = new OptionsSearchingPage();
            shortcutPage = new OptionsShortcutPage();
            testingPage = new OptionsTestingPage();
        }

        /// <summary>
        /// Builds the fixed section skeleton from translated captions; removals happen later in
        /// OnCreate. The first node is attached under RootNode on its own, then grandNode is
        /// rebound to RootNode so all other sections become its siblings rather than its children.
        /// Leaves that share a caption, such as the pairs under the contacts, calendar and tasks
        /// sections, are separate nodes told apart only by position.
        /// </summary>
        private void SetupOptionsTree()
        {
            optionsTreeView = new X1TreeView(false);

            optionsTreeView.BorderThickness = new Thickness(0, 1, 1, 1);
            optionsTreeView.Padding = new Thickness(0, 5, 0, 0);
            optionsTreeView.BorderBrush = new SolidColorBrush(Colors.LightGray);
            optionsTreeView.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<Object>(HandleOptionsTreeSelectionChanged);

            this.optionsGrid.Children.Add(optionsTreeView);

            // OnCreate numbers this node together with the rest and later deletes it through
            // RootNode.GetFirstChild().
            X1TreeViewNode grandNode = optionsTreeView.RootNode.AddChild();
            grandNode.Caption = ToLogic.GetTranslatedText("OPTIONS_X1");

            {
                // From here on new sections are added at the top level next to the node above.
                grandNode = optionsTreeView.RootNode;
                X1TreeViewNode node = grandNode.AddChild();
                basicNode = node;
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_BASIC");
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_DISPLAY");
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_INDEXING");
                X1TreeViewNode parent = node;
                // Kept for FindNode lookups in OnShow and uninstall, and as the parent that plugin
                // scanner nodes are added to.
                indexingNode = parent;
                node = parent.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_YAHOO");
                {
                    X1TreeViewNode p = node;
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_ADDRESS");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_MESSENGER");
                }
                node = parent.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_FILES");
                node = parent.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_EMAIL");
                {
                    X1TreeViewNode p = node;
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_OUTLOOK");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_OE");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_EUDORA");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_NETSCAPE");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_LOTUS");
                }
                node = parent.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_CONTACTS");
                {
                    X1TreeViewNode p = node;
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_OUTLOOK");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_LOTUS");
                }
                node = parent.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_CALENDAR");
                {
                    X1TreeViewNode p = node;
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_OUTLOOK");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_LOTUS");
                }
                node = parent.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_TASKS");
                {
                    X1TreeViewNode p = node;
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_OUTLOOK");
                    p.AddChild().Caption = ToLogic.GetTranslatedText("OPTIONS_LOTUS");
                }
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_KEYBOARD");
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_MEMORY");
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_SEARCHING");
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_SERVER");
                node = grandNode.AddChild();
                node.Caption = ToLogic.GetTranslatedText("OPTIONS_PLUGIN");
                // This extra section exists only in debug builds and has an untranslated caption.
                if (ToLogic.IsDebugBuild())
                {
                    node = grandNode.AddChild();
                    node.Caption = "Unit Tests";
                }
            }

            // Expands the whole tree; the true argument is passed to the root so all levels open.
            optionsTreeView.RootNode.Expand(true);
        }

        /// <summary>
        /// Runs once from the constructor with ignoreChangeEvents still true. The order matters:
        /// pages and tree must exist before controls are filled, nodes are numbered while the tree
        /// is complete so each index names a fixed position, removals and plugin nodes come after
        /// numbering, admin pruning needs those numbers, and the hotkey combos are filled before
        /// the search tree captions are updated and the admin checks are built.
        /// </summary>
        private void OnCreate()
        {
            SetupPages();
            SetupOptionsTree();

            // In either of the two special editions the files sub-page's note label is hidden.
            if (ToLogic.IsYahooEdition() || ToLogic.IsCylaraEdition())
            {
                scannerPage.FilesPage.noteLabel.Visibility = Visibility.Hidden;
            }

            ToLogic.OptionsCreate();

            // Freezing makes the banner bitmap read-only before it is assigned to the image.
            BitmapImage img = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("options1.bmp")));
            img.Freeze();
            bannerImage.Source = img;

            // Registry strings are compared with the literal Yes, and the default passed decides
            // the unset case: load-at-startup and the splash screen default to checked, the tray
            // icon to unchecked.
            basicPage.loadCheckBox.IsChecked = ToLogic.GetStringFromReg("LoadAtStartup", "Yes") == "Yes";
            basicPage.systrayCheckBox.IsChecked = ToLogic.GetStringFromReg("IconInSystemTray", "No") == "Yes";
            basicPage.splashCheckBox.IsChecked = ToLogic.GetStringFromReg("ShowSplashScreen", "Yes") == "Yes";

            if (Tags.Enabled)
            {
                basicPage.selectNextCheckBox.IsChecked = Tags.SelectNextResultAfterTagging;
            }

            // A registry int of 1 means checked, and the default of 1 makes an unset value
            // checked.
            emailPage.signatureCheckBox.IsChecked = (Utils.GetIntFromRegKey(ToLogic.GetBaseRegName(), "AddX1Signature", 1, true) == 1);
            emailPage.signatureTextbox.Text = ToLogic.GetX1EmailSignature();

            bool indexMinimized, indexOnBattery, storeEmailBodies;
            int ignoreAccents, cjkVal, sortLanguage;

            // The out order matters: the fourth out is the accent value and the fifth the CJK
            // value, and the two checkbox handlers call this again with their variables in
            // matching positions.
            ToLogic.OptionsGetIndexSettings(
                out indexMinimized,
                out indexOnBattery,
                out storeEmailBodies,
                out ignoreAccents,
                out cjkVal,
                out sortLanguage);

            int maxTotalBytesToIndex;

            ToLogic.OptionsGetMoreIndexSettings(out maxTotalBytesToIndex);

            bool allowEmailImages;
            bool showCheck;
            bool allowLanguageChange;

            // allow4th is written straight into the field rather than into a local.
            ToLogic.OptionsGetIniSettings(
                out allowEmailImages,
                out showCheck,
                out allow4th,
                out allowLanguageChange);

            bool autoPlayMedia, carryOverBool;
            int carryOverIndex;

            // The memory values go straight into fields because Apply passes them back unchanged.
            ToLogic.OptionsGetGlobalSettings(
                out memoryMinimize,
                out memoryMinutes,
                out autoPlayMedia,
                out carryOverBool,
                out carryOverIndex);

            // The box has the inverted meaning: checked means email images are not allowed, and
            // Apply writes the negation back.
            basicPage.htmlCheckBox.IsChecked = !allowEmailImages;
            // Called after the ini read and before the indexing values are set. It decides
            // visibility, enablement and checked state for the feature-gated boxes, including
            // sevCheckBox, whose result it records in indexOfflineVault.
            ApplyFeatureManagerSettings();
            indexingPage.minimizeCheckBox.IsChecked = indexMinimized;
            indexingPage.batteryCheckBox.IsChecked = indexOnBattery;
            indexingPage.ignoreAccentsCheckBox.IsChecked = (ignoreAccents > 0);
            indexingPage.cjkCheckBox.IsChecked = (cjkVal > 0);
            // Converts bytes to megabytes by shifting 20 bits as a uint, so a stored 41943040
            // shows as 40; Apply shifts back. The uint cast makes the shift logical, so a set top
            // bit is not copied into the result.
            indexingPage.maxWordBytesRangeTextBox.Value = (UInt32)((uint)maxTotalBytesToIndex >> 20);
            indexingPage.curTextBox.Text = ToLogic.OptionsGetDataPath();
            displayPage.mediaCheckBox.IsChecked = autoPlayMedia;
            // Goes through SetStoreEmailBodiesCheck so the checkbox handler does not treat this as
            // a user toggle that would clear the indexes.
            SetStoreEmailBodiesCheck(storeEmailBodies);
            searchingPage.scrollCheckBox.IsChecked = ToLogic.ShouldAutoScroll();
            searchingPage.highlightCheckBox.IsChecked = ToLogic.ShouldHighlightResults();
            searchingPage.carryoverCheckBox.IsChecked = carryOverBool;
            // The combo follows the checkbox; HandleCarryoverCheckBoxChecked keeps them in step
            // afterwards.
            searchingPage.carryoverComboBox.IsEnabled = carryOverBool;
            // Index 0 is an empty entry and index 1 a translated one; carryOverIndex is applied as
            // a position in this two-item list.
            searchingPage.carryoverComboBox.Items.Add("");
            searchingPage.carryoverComboBox.Items.Add(ToLogic.GetTranslatedText("IDS_1012"));
            searchingPage.carryoverComboBox.SelectedIndex = carryOverIndex;

            // Numbers every node by its position in AllNodesList while the skeleton is whole,
            // before OptionsInitNodes and any deletion. The index is what
            // GetOptionsTreeDataForLogic hands to the logic and what OptionsGetSection looks up,
            // and it stays with the node after others are removed: if the node numbered 3 is
            // deleted, the one numbered 4 keeps 4.
            for (int i = 0; i < optionsTreeView.AllNodesList.Count; i++)
            {
                ((X1TreeViewNode)optionsTreeView.AllNodesList[i]).DataObject = new NodeData(i, IntPtr.Zero);
            }

            ToLogic.OptionsInitNodes();
            // The debug-only tests checkbox takes the value read from the ini settings above.
            testingPage.showCheckBox.IsChecked = showCheck;

            // delete any nodes that shouldn't be there
            for (int i = optionsTreeView.AllNodesList.Count - 1; i >= 0; i--)
            {
                // The walk runs from the last entry down, so removing an entry shifts only
                // positions already visited and none is skipped. Each node is judged by its own
                // stored index, not its current position.
                X1TreeViewNode node = (X1TreeViewNode)optionsTreeView.AllNodesList[i];
                if (ToLogic.OptionsShouldRemoveNode(((NodeData)node.DataObject).index))
                {
                    node.Delete();
                }
            }

            // Plugin scanner nodes go under the indexing node through OptionsAddNode after
            // numbering, so they carry index -1.
            ToLogic.OptionsAddPluginScannerNodes(indexingNode.Handle);

            // Removes the first node whose caption equals the translated Server text, stopping at
            // once because the node list changes on deletion.
            foreach (X1TreeViewNode node in optionsTreeView.AllNodesList)
            {
                if (node.Caption == ToLogic.GetTranslatedText("Server"))
                {
                    node.Delete();
                    break;
                }
            }

            // Deletes whatever is now the first top-level node; in the skeleton this is the node
            // added first under RootNode.
            optionsTreeView.RootNode.GetFirstChild().Delete();
            // Admin pruning runs after the fixed deletions and relies on the NodeData indices
            // assigned above.
            LoadAdminSettings();


            // The tab manager button is hidden, not collapsed, when allow4th is false, so its
            // space in the layout is kept.
            if (allow4th)
            {
                basicPage.tabManageButton.Visibility = Visibility.Visible;
            }
            else
            {
                basicPage.tabManageButton.Visibility = Visibility.Hidden;
            }

            // Copies the main form's searches tree into the shortcut page; App.MainForm must exist
            // here, unlike the null-checked uses elsewhere.
            LoadSearchesTree((SearchTreeNode)App.MainForm.AllSearchesTree.RootNode, shortcutPage.treeView.RootNode);
            ToLogic.OptionsIsHotKeyInUse(0);

            // '\0' is the none entry at index 0 of both combos. It sorts below every digit and
            // letter, which keeps it first when AddHotKeyToCombo inserts keys in order.
            shortcutPage.searchComboBox.Items.Add('\0');    // none
            shortcutPage.launchComboBox.Items.Add('\0');

            {
                // Character codes used as loop bases: digits start at '0' and letters run from 'A'
                // to 'Z'.
                const int c_zero_character = (ushort)'0';
                const int c_capA_character = (ushort)'A';
                const int c_capZ_character = (ushort)'Z';

                ushort us;
                // add numbers in use
                for (var ii = 0; ii < 10; ii++)
                {
                    // Only the searchComboBox add is governed by the if; launchComboBox takes
                    // every digit and letter regardless. A key enters the search list when
                    // OptionsIsHotKeyInUse returns 0 for it.
                    us = (ushort)(ii + c_zero_character);
                    if (ToLogic.OptionsIsHotKeyInUse(us) == 0)
                        shortcutPage.searchComboBox.Items.Add((char)us);
                    shortcutPage.launchComboBox.Items.Add((char)us);
                }

                // add letters in use
                for (var ii = 0; ii < (c_capZ_character - c_capA_character + 1); ii++)
                {
                    // The bound is 'Z' - 'A' + 1 = 26, so us runs through the codes 65 to 90.
                    us = (ushort)(ii + c_capA_character);
                    if (ToLogic.OptionsIsHotKeyInUse(us) == 0)
                        shortcutPage.searchComboBox.Items.Add((char)us);
                    shortcutPage.launchComboBox.Items.Add((char)us);
                }

                // remove global hotkeys in use
                int ctrlShiftEnum;
                // Walks the keys returned by the main form's CtrlShift enumeration and removes
                // each from the search list; a returned 0 ends the loop, and ctrlShiftEnum carries
                // the position between calls.
                ushort globalHotKey = (ushort)App.MainForm.BeginCtrlShiftHotKeyEnum(out ctrlShiftEnum);
                while (globalHotKey != 0)
                {
                    RemoveHotKeyFromCombo(shortcutPage.searchComboBox, (char)globalHotKey);
                    globalHotKey = (ushort)App.MainForm.GetNextCtrlShiftHotKey(ref ctrlShiftEnum);
                }

                // The same call with 1 gives the launch key: a result of 1 hides the launch combo
                // and its label, a larger value is preselected, and 0 leaves the combo without a
                // selection.
                ushort hotKey = (ushort)ToLogic.OptionsIsHotKeyInUse(1);

                if (hotKey == 1)
                {
                    shortcutPage.ctrlaltLabel.Visibility = Visibility.Hidden;
                    shortcutPage.launchComboBox.Visibility = Visibility.Hidden;
                }
                else if (hotKey > 0)
                {
                    SelectComboHotKey(shortcutPage.launchComboBox, hotKey);
                }

                // update searches tree hotkeys
                foreach (X1TreeViewNode node in shortcutPage.treeView.AllNodesList)
                {
                    // Replaces each mirrored caption with the logic's name for that search when it
                    // returns one.
                    UpdateSearchTreeNodeName(node);
                }

                X1TreeViewNode root;
                // Focuses the first search when the tree has any; an empty tree leaves the search
                // combo as it is.
                if (shortcutPage.treeView.RootNode.NumChildren > 0)
                {
                    root = shortcutPage.treeView.RootNode.GetFirstChild();
                    shortcutPage.treeView.SetFocusedNode(root);
                }

                // Clears the manual-index flag so no earlier value survives into the new dialog.
                updateYahoo = false;

                // Admin overlays are built after every control's visibility is final, since
                // CreateAdminChecks skips hidden checkboxes and buttons.
                LoadAdminVisibilityChecks();

                // Fills the plugin list through OptionsAddPlugin callbacks; the install handler
                // calls the same function with the new plugin's name instead of an empty one.
                ToLogic.OptionsSetupPluginList("");
            }
        }

        /// <summary>
        /// Callback that appends one plugin row: a Grid holding a checkbox and a TextBlock shifted
        /// 15 px right, inside a 15 px high ListBoxItem whose Tag holds val3. That Tag string
        /// identifies the plugin for uninstall, tree lookup and OptionsHandlePluginNode, and val4
        /// sets the checkbox. For the first row, buttons and the details panel are refreshed at
        /// once.
        /// </summary>
        public static void OptionsAddPlugin(String text, bool val1, bool val2, String val3, bool val4)      // add one line to the plugin list
        {
            Grid grid = new Grid();

            CheckBox cBox1 = new CheckBox();
            cBox1.IsChecked = val4;
            // Both events go to HandlePluginListCheckChange, which finds the owning row by
            // comparing against each row's first grid child, so the checkbox must stay at
            // Children[0].
            cBox1.Checked += dlg.HandlePluginListCheckChange;
            cBox1.Unchecked += dlg.HandlePluginListCheckChange;
            grid.Children.Add(cBox1);

            TextBlock label = new TextBlock();
            label.Margin = new Thickness(15, 0, 0, 0);
            label.Text = text;
            grid.Children.Add(label);

            ListBoxItem item = new ListBoxItem();
            item.Content = grid;
            item.Height = 15;
            item.Tag = val3;

            dlg.pluginPage.pluginListBox.Items.Add(item);
            if (dlg.pluginPage.pluginListBox.Items.Count == 1)
            {
                dlg.pluginPage.UpdateButtons();
                dlg.HandlePluginListBoxSelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Depth-first copy of the searches tree: each new node takes the source caption and icon
        /// and keeps the source SearchTreeNode as DataObject, which the hotkey handlers read for
        /// its Data pointer.
        /// </summary>
        private void LoadSearchesTree(SearchTreeNode srcParent, X1TreeViewNode dstParent)
        {
            for (SearchTreeNode srcNode = (SearchTreeNode)srcParent.GetFirstChild(); srcNode != null; srcNode = (SearchTreeNode)srcParent.GetNextChild(srcNode))
            {
                X1TreeViewNode dstNode = dstParent.AddChild();
                dstNode.Caption = srcNode.Caption;
                dstNode.ImageIndex = srcNode.ImageIndex;
                dstNode.DataObject = srcNode;
                LoadSearchesTree(srcNode, dstNode);
            }
        }

        /// <summary>
        /// For each gated control the feature state string picks one branch: fsHidden and
        /// fsDisabled mostly switch the control off, fsMarket shows a fixed value that the matching
        /// handler snaps back, and fsEnabled loads the real setting. Any other string leaves the
        /// control as designed. Beta mode and the trial flags then override some results, and the
        /// logging group hides when both of its boxes ended hidden.
        /// </summary>
        private void ApplyFeatureManagerSettings()
        {
            bool isBetaMode = ToLogic.IsBetaMode();
            bool networkDisabled = ToLogic.IsNetworkDisabled();
            String state;

            state = ToLogic.GetFeatureState("fOutlookPublicFolders");

            // Hidden or disabled forces the ignore box on and hides it; market shows it checked
            // and enabled, and HandleIgnorePublicCheckBoxChecked re-checks it with a message when
            // clicked. Enabled leaves the checked value as set elsewhere, for example by
            // OptionsSetChecked.
            if (state == "fsHidden" || state == "fsDisabled")
            {
                scannerPage.OutlookPage.ignorePublicCheckBox.IsChecked = true;
                scannerPage.OutlookPage.ignorePublicCheckBox.Visibility = Visibility.Hidden;
                scannerPage.OutlookPage.ignorePublicCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                scannerPage.OutlookPage.ignorePublicCheckBox.IsChecked = true;
                scannerPage.OutlookPage.ignorePublicCheckBox.Visibility = Visibility.Visible;
                scannerPage.OutlookPage.ignorePublicCheckBox.IsEnabled = true;
            }
            else if (state == "fsEnabled")
            {
                scannerPage.OutlookPage.ignorePublicCheckBox.Visibility = Visibility.Visible;
                scannerPage.OutlookPage.ignorePublicCheckBox.IsEnabled = true;
            }

            // Same pattern for ignoreAdditionalCheckBox under its own feature name.
            state = ToLogic.GetFeatureState("fOutlookOtherMailboxes");

            if (state == "fsHidden" || state == "fsDisabled")
            {
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsChecked = true;
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.Visibility = Visibility.Hidden;
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsChecked = true;
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.Visibility = Visibility.Visible;
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsEnabled = true;
            }
            else if (state == "fsEnabled")
            {
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.Visibility = Visibility.Visible;
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsEnabled = true;
            }

            state = ToLogic.GetFeatureState("fUpgradeCheck");

            // Hidden or disabled clears and hides both the version and the beta box; market shows
            // version checked and beta unchecked.
            if (state == "fsHidden" || state == "fsDisabled")
            {
                basicPage.versionCheckBox.IsChecked = false;
                basicPage.versionCheckBox.Visibility = Visibility.Hidden;
                basicPage.versionCheckBox.IsEnabled = false;
                basicPage.betaCheckBox.IsChecked = false;
                basicPage.betaCheckBox.Visibility = Visibility.Hidden;
                basicPage.betaCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                basicPage.versionCheckBox.IsChecked = true;
                basicPage.versionCheckBox.Visibility = Visibility.Visible;
                basicPage.versionCheckBox.IsEnabled = true;
                basicPage.betaCheckBox.IsChecked = false;
                basicPage.betaCheckBox.Visibility = Visibility.Visible;
                basicPage.betaCheckBox.IsEnabled = true;
            }
            else if (state == "fsEnabled")
            {
                // In the enabled state the value from OptionsGetVersionCheck(0) is replaced
                // straight away by the result of OptionsGetVersionCheck(1). The beta box comes
                // from the BetaCheck registry int, where 1 means checked.
                basicPage.versionCheckBox.IsChecked = !ToLogic.OptionsGetVersionCheck(0);
                basicPage.versionCheckBox.Visibility = Visibility.Visible;
                basicPage.versionCheckBox.IsEnabled = true;
                basicPage.betaCheckBox.Visibility = Visibility.Visible;
                basicPage.betaCheckBox.IsEnabled = true;
                if (ToLogic.OptionsGetVersionCheck(1))
                {
                    basicPage.versionCheckBox.IsChecked = true;
                }
                else
                {
                    basicPage.versionCheckBox.IsChecked = false;
                }

                basicPage.betaCheckBox.IsChecked = Utils.GetIntFromRegKey(ToLogic.GetBaseRegName(), BETA_CHECK_REG_NM, 0, true) == 1;
            }

            // Beta mode overrides whatever the feature state chose: version checking on, beta box
            // off.
            if (isBetaMode)
            {
                basicPage.versionCheckBox.IsChecked = true;
                basicPage.betaCheckBox.IsChecked = false;
            }

            state = ToLogic.GetFeatureState("fAddOfflineVault");

            // Hidden clears and hides sevCheckBox; fsDisabled and fsMarket both show it unchecked
            // and disabled; fsEnabled asks OptionsCheckKVS for both its enablement and its checked
            // state.
            if (state == "fsHidden")
            {
                scannerPage.OutlookPage.sevCheckBox.IsChecked = false;
                scannerPage.OutlookPage.sevCheckBox.Visibility = Visibility.Hidden;
                scannerPage.OutlookPage.sevCheckBox.IsEnabled = false;
            }
            else if (state == "fsDisabled")
            {
                scannerPage.OutlookPage.sevCheckBox.IsChecked = false;
                scannerPage.OutlookPage.sevCheckBox.Visibility = Visibility.Visible;
                scannerPage.OutlookPage.sevCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                scannerPage.OutlookPage.sevCheckBox.IsChecked = false;
                scannerPage.OutlookPage.sevCheckBox.Visibility = Visibility.Visible;
                scannerPage.OutlookPage.sevCheckBox.IsEnabled = false;
            }
            else if (state == "fsEnabled")
            {
                scannerPage.OutlookPage.sevCheckBox.Visibility = Visibility.Visible;
                bool canChange;
                bool isChecked;

                ToLogic.OptionsCheckKVS(out canChange, out isChecked);

                scannerPage.OutlookPage.sevCheckBox.IsEnabled = canChange;
                scannerPage.OutlookPage.sevCheckBox.IsChecked = isChecked;
            }

            // Snapshot of the initial sevCheckBox state, which UpdateOfflineVaultOption compares
            // against when Apply runs.
            this.indexOfflineVault = scannerPage.OutlookPage.sevCheckBox.IsChecked == true;

            bool isNotActivated;
            bool trialMode;
            bool bannerBool;

            // All three trial values are read before the banner branch, which uses isNotActivated
            // in the market state and the other two in the enabled state.
            ToLogic.OptionsCheck30DayTrial(out isNotActivated, out trialMode, out bannerBool);

            state = ToLogic.GetFeatureState("fBanner");

            if (state == "fsHidden")
            {
                displayPage.bannerCheckBox.Visibility = Visibility.Hidden;
            }
            else if (state == "fsDisabled")
            {
                displayPage.bannerCheckBox.IsChecked = true;
                displayPage.bannerCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                displayPage.bannerCheckBox.IsChecked = true;
                displayPage.bannerCheckBox.IsEnabled = !isNotActivated;
            }
            else if (state == "fsEnabled")
            {
                // In trial mode the box is forced checked and disabled with ignoreChangeEvents
                // raised, and the previous flag value is restored even if a setter throws.
                if (trialMode)
                {
                    bool prevstate = ignoreChangeEvents;
                    ignoreChangeEvents = true;
                    try
                    {
                        displayPage.bannerCheckBox.IsChecked = true;
                        displayPage.bannerCheckBox.IsEnabled = false;
                    }
                    finally
                    {
                        ignoreChangeEvents = prevstate;
                    }
                }
                else
                {
                    displayPage.bannerCheckBox.IsChecked = bannerBool;
                    displayPage.bannerCheckBox.IsEnabled = true;
                }
            }

            // The thumbnail box has no feature gate and is always enabled; its value is the
            // registry string compared with Yes.
            displayPage.thumbnailCheckBox.IsChecked = (ToLogic.GetStringFromReg("ThumbnailAttachments", "No") == "Yes");
            displayPage.thumbnailCheckBox.IsEnabled = true;

            state = ToLogic.GetFeatureState("fUploadCrashLogs");

            // In the enabled state, network-disabled or beta mode hides the whole logging group.
            // Otherwise the crash box is shown only for the anonymous-usage logging style, and a
            // locked setting disables it.
            if (state == "fsHidden" || state == "fsDisabled")
            {
                basicPage.crashCheckBox.Visibility = Visibility.Hidden;
                basicPage.crashCheckBox.IsChecked = false;
                basicPage.crashCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                basicPage.crashCheckBox.IsChecked = true;
                basicPage.crashCheckBox.IsEnabled = true;
            }
            else if (state == "fsEnabled")
            {
                if (networkDisabled || isBetaMode)
                {
                    basicPage.loggingGroupBox.Visibility = Visibility.Hidden;
                }
                else
                {
                    basicPage.loggingGroupBox.Visibility = Visibility.Visible;

                    if (ToLogic.IsLoggingStyleAnonUsage())
                    {
                        basicPage.crashCheckBox.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        basicPage.crashCheckBox.Visibility = Visibility.Hidden;
                    }

                    bool locked;
                    basicPage.crashCheckBox.IsChecked = ToLogic.GetUploadCrash(out locked);
                    basicPage.crashCheckBox.IsEnabled = !locked;
                }
            }

            // Same rules for the usage box, except that its visibility is not tied to the logging
            // style.
            state = ToLogic.GetFeatureState("fUploadUsageLogs");

            if (state == "fsHidden" || state == "fsDisabled")
            {
                basicPage.usageCheckBox.Visibility = Visibility.Hidden;
                basicPage.usageCheckBox.IsChecked = false;
                basicPage.usageCheckBox.IsEnabled = false;
            }
            else if (state == "fsMarket")
            {
                basicPage.usageCheckBox.IsChecked = true;
                basicPage.usageCheckBox.IsEnabled = true;
            }
            else if (state == "fsEnabled")
            {
                if (networkDisabled || isBetaMode)
                {
                    basicPage.loggingGroupBox.Visibility = Visibility.Hidden;
                }
                else
                {
                    basicPage.loggingGroupBox.Visibility = Visibility.Visible;
                    bool locked;
                    basicPage.usageCheckBox.IsChecked = ToLogic.GetUploadUsage(out locked);
                    basicPage.usageCheckBox.IsEnabled = !locked;
                }
            }

            // Has the last word on the group: if both boxes ended hidden, the group hides even
            // when an earlier branch made it visible.
            if (basicPage.crashCheckBox.Visibility == Visibility.Hidden &&
                basicPage.usageCheckBox.Visibility == Visibility.Hidden)
            {
                basicPage.loggingGroupBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Searches only the direct children of parent and compares captions after invariant
        /// upper-casing, so case differences don't matter; the first match wins and null means
        /// none. name must not be null.
        /// </summary>
        private X1TreeViewNode FindNode(X1TreeViewNode parent, String name)
        {
            String nameUpper = name.ToUpperInvariant();

            for (X1TreeViewNode child = parent.GetFirstChild(); child != null; child = parent.GetNextChild(child))
            {
                if (child.Caption.ToUpperInvariant() == nameUpper)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs from Loaded. It fills the long help text, resolves firstTab's low 16 bits to a node
        /// and focuses it, which runs the tree selection handler while ignoreChangeEvents is still
        /// true, then applies restrictions, clears Apply and opens change tracking. In admin mode
        /// it also starts the 100 ms admin-check adjust timer.
        /// </summary>
        private void OnShow()
        {
            TextBox textBox = scannerPage.LotusPage.lotusTextBox;
            // Lines come from translated keys joined with CRLF, and a doubled CRLF separates
            // groups.
            textBox.Text =
                ToLogic.GetTranslatedText("IDS_79") + "\r\n\r\n" +
                ToLogic.GetTranslatedText("IDS_80") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_81") + "\r\n\r\n" +
                ToLogic.GetTranslatedText("IDS_82") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_83a") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_84") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_87") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_88") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_89") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_90") + "\r\n\r\n" +
                ToLogic.GetTranslatedText("IDS_91") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_92") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_93") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_94") + "\r\n\r\n" +
                ToLogic.GetTranslatedText("IDS_95") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_96") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_97") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_98") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_99");

            X1TreeViewNode selectNode = null;

            // For example firstTab 0x00030001 gives fTab 1, which is OT_DISK unless the logic
            // reports it as a plugin scanner tab.
            int fTab = firstTab & 0x0000ffff;
            String pluginScannerType;
            String pluginScannerName;
            // A plugin scanner tab is resolved two levels down: the type node under the indexing
            // node, then the name node under that. If either lookup misses, selectNode stays null
            // and the fallback below applies.
            if (ToLogic.OptionsGetPluginScannerInfo(fTab, out pluginScannerType, out pluginScannerName))
            {
                selectNode = FindNode(indexingNode, pluginScannerType);
                if (selectNode != null)
                {
                    selectNode = FindNode(selectNode, pluginScannerName);
                }
            }
            else
            {
                switch (fTab)
                {
                    case OT_INDEXING:
                        selectNode = indexingNode;
                        break;

                    // OT_DISK looks up the caption translated from OT_FILES, not from OT_DISK.
                    case OT_DISK:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_FILES"));
                        break;

                    case OT_EMAIL:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_EMAIL"));
                        break;

                    case OT_CONTACTS:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_CONTACTS"));
                        break;

                    case OT_CALENDAR:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_CALENDAR"));
                        break;

                    case OT_TASKS:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_TASKS"));
                        break;

                    // Two-level lookup: the contacts node first, then the child whose caption
                    // matches the given key.
                    case OT_OL_CONTACTS:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_CONTACTS"));
                        if (selectNode != null)
                        {
                            selectNode = FindNode(selectNode, ToLogic.GetTranslatedText("IDS_22"));
                        }
                        break;

                    case OT_LOTUS_CONTACTS:
                        selectNode = FindNode(indexingNode, ToLogic.GetTranslatedText("OT_CONTACTS"));
                        if (selectNode != null)
                        {
                            selectNode = FindNode(selectNode, ToLogic.GetTranslatedText("IDS_28"));
                        }
                        break;
                }
            }

            // Covers tab codes without a case and failed lookups; AllNodesList[0] assumes the tree
            // still has at least one node.
            if (selectNode == null)
            {
                // default to the first node selected
                selectNode = (X1TreeViewNode)optionsTreeView.AllNodesList[0];
            }

            // Focusing fires HandleOptionsTreeSelectionChanged, which asks the logic to set up the
            // page for this node.
            optionsTreeView.SetFocusedNode(selectNode);
            ApplyAdminSettingsForActivePage();

            // Disabled after focusing so nothing the selection handler did counts as a user
            // change.
            applyButton.IsEnabled = false;
            ignoreChangeEvents = false;

            if (ToLogic.ParamAdminMode())
            {
                adminAdjustTimer.Start();
            }
        }

        /// <summary>
        /// Each control is switched only when its Tag low bits are zero, so admin ini restrictions
        /// win. The delay combo also needs the delay radio checked: with isEnabled true and the
        /// never radio checked, the combo stays disabled.
        /// </summary>
        private void EnablePostponeControlGroup(bool isEnabled)
        {
            bool enable = isEnabled;
            SetEnabledOnlyIfTagZero(indexingPage.neverRadioButton, enable);
            SetEnabledOnlyIfTagZero(indexingPage.delayRadioButton, enable);
            SetEnabledOnlyIfTagZero(indexingPage.alwaysRadioButton, enable);
            SetEnabledOnlyIfTagZero(indexingPage.delayLabel1, enable);
            SetEnabledOnlyIfTagZero(indexingPage.delayLabel2, enable);
            SetEnabledOnlyIfTagZero(indexingPage.priorityGroupBox, enable);
            enable = isEnabled ? indexingPage.delayRadioButton.IsChecked == true : false;
            SetEnabledOnlyIfTagZero(indexingPage.delayComboBox, enable);
        }

        /// <summary>
        /// Builds the banner title by prefixing ancestor captions joined with " - ", stopping below
        /// the root or below a node captioned with the product name. A leaf under ancestors A and
        /// then B gives "A - B - leaf".
        /// </summary>
        private String NodeHierarchyName(X1TreeViewNode node)
        {
            String name = node.Caption;
            while (node.ParentNode != null && (node.ParentNode != optionsTreeView.RootNode && node.ParentNode.Caption != ToLogic.GetProductName()))
            {
                node = node.ParentNode;
                name = node.Caption + " - " + name;
            }
            return name;
        }

        /// <summary>
        /// Runs on every selection. It raises ignoreChangeEvents and saves Apply's state so that
        /// refilling shared controls for the new node is not taken as an edit, and the finally
        /// block restores both even on the early return. The logic receives the node's index or
        /// plugin data, may pick pages through callbacks, and returns banner text and a folders
        /// button caption. Restrictions are applied after the finally so they see the final page.
        /// </summary>
        private void HandleOptionsTreeSelectionChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<Object> e)
        {
            X1TreeViewNode node = optionsTreeView.SelectedNode;
            if (node == null)
            {
                return;
            }

            ignoreChangeEvents = true;
            bool isApplyEnabled = applyButton.IsEnabled;
            // Both buttons are enabled first because the settings bitmask may have disabled them
            // for the previous node; ApplyAdminSettingsForActivePage disables them again when it
            // still applies.
            scannerPage.manualButton.IsEnabled = true;
            scannerPage.foldersButton.IsEnabled = true;

            try
            {
                scannerPageWasSet = false;
                // Stopped so the timer cannot refresh scanner status for the old node while the
                // new one is being set up.
                buttonUpdateTimer.Stop();
                String parentName = "";
                if (node.ParentNode != null && node.ParentNode != optionsTreeView.RootNode)
                {
                    parentName = node.ParentNode.Caption;
                }

                String bannerDescr, buttonCaption;
                bool result = ToLogic.OptionsTreeSelectionChanged(
                    GetOptionsTreeDataForLogic(node),
                    node.Caption,
                    parentName,
                    out bannerDescr,
                    out buttonCaption);

                SetBannerTitle(NodeHierarchyName(node));
                bannerDescription.Content = bannerDescr;

                // A false result keeps the new banner text but skips the page setup below.
                if (!result)
                {
                    return;
                }

                EnablePostponeControlGroup(true);

                // No callback chose a sub-page during the logic call, so the scanner frame is
                // emptied.
                if (!scannerPageWasSet)
                {
                    SetScannerPage(null);
                }

                // Selecting a node captioned with the product name moves focus to the first
                // top-level node, which runs this handler again for that node.
                if (node.Caption == ToLogic.GetProductName())
                {
                    optionsTreeView.SetFocusedNode(optionsTreeView.RootNode.GetFirstChild());
                }
                else if (node.Caption == ToLogic.GetTranslatedText("OT_YAHOO"))
                {
                    // Selecting this node resets the flag set by HandleManualButtonClick.
                    if (updateYahoo)
                    {
                        updateYahoo = false;
                    }
                }
                else if (buttonCaption != "")
                {
                    scannerPage.manualButton.Content = ToLogic.GetTranslatedText("IDS_16").Replace("%s", node.Caption);
                    scannerPage.scheduleGroupBox.Header = ToLogic.GetTranslatedText("IDS_18") + node.Caption;
                    scannerPage.manualRadioButton.Content = ToLogic.GetTranslatedText("IDS_19") + node.Caption;
                    scannerPage.foldersButton.Content = buttonCaption;
                    buttonUpdateTimer.Start();
                    HandleButtonUpdateTimer(null, null);
                }
            }
            finally
            {
                applyButton.IsEnabled = isApplyEnabled;
                ignoreChangeEvents = false;
            }

            ApplyAdminSettingsForActivePage();
        }

        /// <summary>
        /// Numbered nodes pass their index cast to IntPtr, so index 5 becomes (IntPtr)5; plugin
        /// nodes with index -1 pass their native data pointer. The logic receives both kinds in the
        /// same parameter.
        /// </summary>
        private IntPtr GetOptionsTreeDataForLogic(X1TreeViewNode node)
        {
            NodeData data = (NodeData)node.DataObject;
            if (data.index >= 0)
            {
                return (IntPtr)data.index;
            }

            return data.data;
        }

        /// <summary>
        /// Callback that sets the three postpone radios and the combo position; it does not raise
        /// ignoreChangeEvents itself.
        /// </summary>
        public static void OptionsUpdatePostponeControls(bool b1, bool b2, bool b3, int i)
        {
            dlg.indexingPage.neverRadioButton.IsChecked = b1;
            dlg.indexingPage.delayRadioButton.IsChecked = b2;
            dlg.indexingPage.alwaysRadioButton.IsChecked = b3;
            dlg.indexingPage.delayComboBox.SelectedIndex = i;
        }

        /// <summary>
        /// Swaps the scanner sub-frame and records that a sub-page was chosen. In admin mode the 1
        /// ms timer moves AdminCheck.Update to a later dispatcher tick, after the swap.
        /// </summary>
        private void SetScannerPage(Page page)
        {
            scannerPage.SetPage(page);
            scannerPageWasSet = true;

            if (ToLogic.ParamAdminMode())
            {
                adminUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Callback that chooses a scanner sub-page by code: 1 and 4 also set that page's real-time
        /// box from whether data is non-zero, 2 shows the sub-page with the password button, and 3
        /// shows the sevCheckBox sub-page only when either gated mailbox feature is in the market
        /// or enabled state. Other codes do nothing and leave scannerPageWasSet unchanged.
        /// </summary>
        public static void OptionsShowControl(int i, IntPtr data)
        {
            switch (i)
            {
                default:
                    break;

                case 1:
                    dlg.SetScannerPage(dlg.scannerPage.OutlookPage);
                    dlg.scannerPage.OutlookPage.realtimeCheckBox.IsChecked = (data != IntPtr.Zero);
                    break;


                case 2:
                    dlg.SetScannerPage(dlg.scannerPage.LotusPage);
                    break;

                case 3:
                    String state1 = ToLogic.GetFeatureState("fOutlookOtherMailboxes");
                    String state2 = ToLogic.GetFeatureState("fOutlookPublicFolders");
                    if (state1 == "fsMarket" || state1 == "fsEnabled" ||
                        state2 == "fsMarket" || state2 == "fsEnabled")
                    {
                        dlg.SetScannerPage(dlg.scannerPage.OutlookPage);
                    }
                    break;

                case 4:
                    dlg.SetScannerPage(dlg.scannerPage.FilesPage);
                    dlg.scannerPage.FilesPage.realtimeCheckBox.IsChecked = (data != IntPtr.Zero);
                    break;
            }
        }

        /// <summary>
        /// Callback: code 1 sets ignorePublicCheckBox and code 2 ignoreAdditionalCheckBox; other
        /// codes are ignored.
        /// </summary>
        public static void OptionsSetChecked(int i, bool b)
        {
            switch (i)
            {
                default:
                    break;

                case 1:
                    dlg.scannerPage.OutlookPage.ignorePublicCheckBox.IsChecked = b;
                    break;

                case 2:
                    dlg.scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsChecked = b;
                    break;
            }
        }

        /// <summary>
        /// Reapplies every restriction layer for the current page; it runs on show, on selection,
        /// on each button timer tick and on plugin selection changes. It first makes the two
        /// real-time related boxes visible again because case 7 below hides them and the boxes are
        /// reused across sections. Outside admin mode it applies the admin ini section for numbered
        /// nodes, with the testing page exempt, and the settings bitmask; in both modes it applies
        /// the real-time lock and then AdminCheck.Update.
        /// </summary>
        private void ApplyAdminSettingsForActivePage()
        {
            scannerPage.OutlookPage.realtimeCheckBox.Visibility = Visibility.Visible;
            // sevCheckBox is shown again only when its feature isn't hidden, so the hidden state
            // set in ApplyFeatureManagerSettings lasts.
            if (ToLogic.GetFeatureState("fAddOfflineVault") != "fsHidden")
            {
                scannerPage.OutlookPage.sevCheckBox.Visibility = Visibility.Visible;
            }

            X1TreeViewNode node;
            if (!ToLogic.ParamAdminMode())
            {
                if (this.adminOptionsIni != "" && optionsTreeView.SelectedNode != null)
                {
                    node = optionsTreeView.SelectedNode;
                    NodeData data = (NodeData)node.DataObject;
                    if (data.index >= 0)
                    {
                        int menuId;
                        String section = ToLogic.OptionsGetSection(data.index, out menuId);
                        if (section != "" && activePage != testingPage)
                        {
                            ApplySettings(section, activePage, false, false);
                        }
                    }
                }

                ApplyGPOSettingsForActivePage();
            }

            // Lock codes traced through the switch: 1 keeps the files real-time box as it is and 2
            // disables it, with its note label copying the box's enablement and visibility. 3 and
            // 5 keep the other real-time box and 4 and 6 disable it; 5 and 6 keep sevCheckBox,
            // while 3 and 4 disable it. 7 hides both boxes, and other values change nothing. No
            // case enables a control, since each ANDs with the current IsEnabled.
            int lockRealTime = ToLogic.OptionsCheckRealTime();

            switch (lockRealTime)
            {
                case 1:
                case 2:
                    scannerPage.FilesPage.realtimeCheckBox.IsEnabled = scannerPage.FilesPage.realtimeCheckBox.IsEnabled && lockRealTime == 1;
                    scannerPage.FilesPage.noteLabel.IsEnabled = scannerPage.FilesPage.realtimeCheckBox.IsEnabled;
                    scannerPage.FilesPage.noteLabel.Visibility = scannerPage.FilesPage.realtimeCheckBox.Visibility;
                    break;

                case 3:
                case 4:
                case 5:
                case 6:
                    scannerPage.OutlookPage.realtimeCheckBox.IsEnabled = scannerPage.OutlookPage.realtimeCheckBox.IsEnabled && (lockRealTime == 3 || lockRealTime == 5);
                    scannerPage.OutlookPage.sevCheckBox.IsEnabled = scannerPage.OutlookPage.sevCheckBox.IsEnabled && (lockRealTime == 5 || lockRealTime == 6);
                    break;

                case 7:
                    scannerPage.OutlookPage.sevCheckBox.Visibility = Visibility.Hidden;
                    scannerPage.OutlookPage.realtimeCheckBox.Visibility = Visibility.Hidden;
                    break;
            }

            AdminCheck.Update();
        }

        /// <summary>
        /// Recursive walk from a page: each element looks up its admin name in the section, ORs the
        /// result into the hide and disable flags inherited from its parent and applies them, so a
        /// hidden group box hides everything inside it. The walk enters Page, Frame and GroupBox
        /// content and Grid children only. GetAdminName throws for any element reached for which it
        /// can build no name at all.
        /// </summary>
        private void ApplySettings(String sectionName, FrameworkElement p, bool forceHide, bool forceDisable)
        {
            String name = GetAdminName(p);
            String status = GetAdminVisibility(sectionName, name, p);
            bool subhide = forceHide || status == "hidden";
            bool subdisable = forceDisable || status == "readonly";
            bool sharedGroup = InSharedGroup(p);

            ApplySetting(p, subhide, subdisable, sharedGroup);

            if (p is Page)
            {
                ApplySettings(sectionName, (FrameworkElement)((Page)p).Content, subhide, subdisable);
            }
            else if (p is Frame)
            {
                ApplySettings(sectionName, (FrameworkElement)((Frame)p).Content, subhide, subdisable);
            }
            else if (p is GroupBox)
            {
                ApplySettings(sectionName, (FrameworkElement)((GroupBox)p).Content, subhide, subdisable);
            }
            else if (p is Grid)
            {
                foreach (FrameworkElement sub in ((Grid)p).Children)
                {
                    ApplySettings(sectionName, sub, subhide, subdisable);
                }
            }
        }

        /// <summary>
        /// Inside a shared group it can undo earlier restrictions: a control that isn't hidden but
        /// isn't visible is shown, and one not ordered disabled and without GPO_FLAG is re-enabled,
        /// unless CanOverrideFeatureManager refuses; when the show branch runs, the enable and
        /// disable branch is skipped. Otherwise hide wins over disable, and enable or disable
        /// changes set Tag bit 1. The flags then flow down the GetNextControlInGroup chain, so a
        /// read-only carryoverCheckBox also disables whenLabel, carryoverComboBox, clickingLabel
        /// and noteTextBlock.
        /// </summary>
        private void ApplySetting(FrameworkElement c, bool hide, bool disable, bool sharedGroup)
        {
            if (sharedGroup && !hide && c.Visibility != Visibility.Visible && CanOverrideFeatureManager(c))
            {
                c.Visibility = Visibility.Visible;
            }
            else if (hide)
            {
                c.Visibility = Visibility.Hidden;
            }
            else
            {
                if (sharedGroup && !disable && !c.IsEnabled && (c.Tag == null || ((int)c.Tag & GPO_FLAG) == 0) && CanOverrideFeatureManager(c))
                {
                    SetEnabledWrapper(c, true);
                    if (c.Tag == null)
                    {
                        c.Tag = 1;
                    }
                    else
                    {
                        c.Tag = (int)c.Tag | 1;
                    }
                }
                if (disable)
                {
                    SetEnabledWrapper(c, false);
                    if (c.Tag == null)
                    {
                        c.Tag = 1;
                    }
                    else
                    {
                        c.Tag = (int)c.Tag | 1;
                    }
                }
            }
            FrameworkElement next = GetNextControlInGroup(c);
            if (next != null)
            {
                ApplySetting(next, hide, disable, sharedGroup);
            }
        }

        /// <summary>
        /// Reads the element's key from the admin options ini under the node's section; a missing
        /// key yields readwrite.
        /// </summary>
        private String GetAdminVisibility(String sectionName, String adminName, FrameworkElement c)
        {
            String status = Utils.ReadIniString(adminOptionsIni, sectionName, adminName, GetAdminCheckStateName(stateReadWrite));
            return status;
        }

        /// <summary>
        /// Refuses to show or enable sevCheckBox or versionCheckBox again when
        /// OptionsCheckLicenseFeature returns true for their feature; every other control may be
        /// overridden.
        /// </summary>
        private bool CanOverrideFeatureManager(FrameworkElement c)
        {
            if (c == scannerPage.OutlookPage.sevCheckBox)
            {
                if (ToLogic.OptionsCheckLicenseFeature("fAddOfflineVault"))
                {
                    return false;
                }
            }
            else if (c == basicPage.versionCheckBox)
            {
                if (ToLogic.OptionsCheckLicenseFeature("fUpgradeCheck"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only while the scanner page is active and p is one of the scanner page's own
        /// schedule and manual-index controls, or one of the listed controls of whichever of the
        /// two sub-pages is showing. Those controls are reused by several tree nodes, and only for
        /// them may ApplySetting undo restrictions left by another node.
        /// </summary>
        private bool InSharedGroup(FrameworkElement p)
        {
            if (activePage == scannerPage)
            {
                if (p != scannerPage.manualGroupBox && p != scannerPage.manualGrid && p != scannerPage.manualButton &&
                    p != scannerPage.scheduleGroupBox && p != scannerPage.scheduleGrid && p != scannerPage.prevLabel &&
                    p != scannerPage.prevvalLabel && p != scannerPage.nextLabel && p != scannerPage.nextvalLabel &&
                    p != scannerPage.intervalRadioButton && p != scannerPage.intervalGrid && p != scannerPage.intervalRangeTextBox &&
                    p != scannerPage.minutesLabel && p != scannerPage.dailyRadioButton && p != scannerPage.dailyTimeTextBox &&
                    p != scannerPage.dailyGrid && p != scannerPage.manualRadioButton && p != scannerPage.foldersButton)
                {
                    if (scannerPage.ActivePage != scannerPage.OutlookPage || (p != scannerPage.OutlookPage.outlookGroupBox &&
                        p != scannerPage.OutlookPage.outlookGrid && p != scannerPage.OutlookPage.ignorePublicCheckBox &&
                        p != scannerPage.OutlookPage.ignoreAdditionalCheckBox && p != scannerPage.OutlookPage.realtimeCheckBox &&
                        p != scannerPage.OutlookPage.sevCheckBox))
                    {
                        if (scannerPage.ActivePage != scannerPage.LotusPage || (p != scannerPage.LotusPage.lotusTextBox && p != scannerPage.LotusPage.passwordButton))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fixed chains that tie labels and partner controls to a lead control so ApplySetting
        /// restricts them together: launch combo, ctrlalt label, launch label; search combo,
        /// ctrlshift label, search label, tree, available label; email box, its text, signature box
        /// and text; interval radio, range, minutes, daily radio, time, manual radio; the three
        /// postpone radios, combo and two labels; carryover box onward; tray box and label.
        /// Anything else ends with null.
        /// </summary>
        private FrameworkElement GetNextControlInGroup(FrameworkElement c)
        {
            if (c == shortcutPage.launchComboBox)
            {
                return shortcutPage.ctrlaltLabel;
            }

            if (c == shortcutPage.ctrlaltLabel)
            {
                return shortcutPage.launchLabel;
            }

            if (c == shortcutPage.searchComboBox)
            {
                return shortcutPage.ctrlshiftLabel;
            }

            if (c == shortcutPage.ctrlshiftLabel)
            {
                return shortcutPage.searchLabel;
            }

            if (c == shortcutPage.searchLabel)
            {
                return shortcutPage.treeView;
            }

            if (c == shortcutPage.treeView)
            {
                return shortcutPage.availableLabel;
            }

            if (c == emailPage.emailCheckBox)
            {
                return emailPage.emailTextBlock;
            }

            if (c == emailPage.emailTextBlock)
            {
                return emailPage.signatureCheckBox;
            }

            if (c == emailPage.signatureCheckBox)
            {
                return emailPage.signatureTextbox;
            }

            if (c == scannerPage.intervalRadioButton)
            {
                return scannerPage.intervalRangeTextBox;
            }

            if (c == scannerPage.intervalRangeTextBox)
            {
                return scannerPage.minutesLabel;
            }

            if (c == scannerPage.minutesLabel)
            {
                return scannerPage.dailyRadioButton;
            }

            if (c == scannerPage.dailyRadioButton)
            {
                return scannerPage.dailyTimeTextBox;
            }

            if (c == scannerPage.dailyTimeTextBox)
            {
                return scannerPage.manualRadioButton;
            }

            if (c == indexingPage.neverRadioButton)
            {
                return indexingPage.delayRadioButton;
            }

            if (c == indexingPage.delayRadioButton)
            {
                return indexingPage.alwaysRadioButton;
            }

            if (c == indexingPage.alwaysRadioButton)
            {
                return indexingPage.delayComboBox;
            }

            if (c == indexingPage.delayComboBox)
            {
                return indexingPage.delayLabel1;
            }

            if (c == indexingPage.delayLabel1)
            {
                return indexingPage.delayLabel2;
            }

            if (c == searchingPage.carryoverCheckBox)
            {
                return searchingPage.whenLabel;
            }

            if (c == searchingPage.whenLabel)
            {
                return searchingPage.carryoverComboBox;
            }

            if (c == searchingPage.carryoverComboBox)
            {
                return searchingPage.clickingLabel;
            }

            if (c == searchingPage.clickingLabel)
            {
                return searchingPage.noteTextBlock;
            }

            if (c == basicPage.systrayCheckBox)
            {
                return basicPage.systrayLabel;
            }

            return null;
        }

        /// <summary>
        /// ORs GPO_FLAG into Tag while keeping any low admin bits, so ApplySetting won't re-enable
        /// the control. Nothing in this dialog clears the flag, so it lasts for the dialog's
        /// lifetime.
        /// </summary>
        private void SetGPOFlag(FrameworkElement e)
        {
            if (e.Tag == null)
            {
                e.Tag = GPO_FLAG;
            }
            else
            {
                e.Tag = (int)e.Tag | GPO_FLAG;
            }
        }

        /// <summary>
        /// Each set bit of the logic's mask disables a fixed set of controls and flags its lead
        /// control, and clear bits leave controls untouched, with two exceptions: a clear 0x100000
        /// re-enables the three schedule radios, and the 0x400000 and 0x200000 pair always rewrite
        /// the size box's visibility, enablement and MaxValue. For example mask 0x8003 disables the
        /// splash, load-at-startup, version and beta boxes.
        /// </summary>
        private void ApplyGPOSettingsForActivePage()
        {
            uint settings = ToLogic.OptionsCheckGPOSettings();

            if ((settings & 1) != 0)
            {
                basicPage.splashCheckBox.IsEnabled = false;
                SetGPOFlag(basicPage.splashCheckBox);
            }
            if ((settings & 2) != 0)
            {
                basicPage.loadCheckBox.IsEnabled = false;
                SetGPOFlag(basicPage.loadCheckBox);
            }
            if ((settings & 4) != 0)
            {
                basicPage.systrayCheckBox.IsEnabled = false;
                basicPage.systrayLabel.IsEnabled = false;
                SetGPOFlag(basicPage.systrayCheckBox);
            }
            if ((settings & 8) != 0)
            {
                emailPage.emailCheckBox.IsEnabled = false;
                emailPage.emailTextBlock.IsEnabled = false;
                SetGPOFlag(emailPage.emailCheckBox);
            }
            if ((settings & 0x10) != 0)
            {
                indexingPage.minimizeCheckBox.IsEnabled = false;
                SetGPOFlag(indexingPage.minimizeCheckBox);
            }
            if ((settings & 0x20) != 0)
            {
                indexingPage.batteryCheckBox.IsEnabled = false;
                SetGPOFlag(indexingPage.batteryCheckBox);
            }
            if ((settings & 0x40) != 0)
            {
                indexingPage.cjkCheckBox.IsEnabled = false;
                SetGPOFlag(indexingPage.cjkCheckBox);
            }
            if ((settings & 0x80) != 0)
            {
                scannerPage.FilesPage.realtimeCheckBox.IsEnabled = false;
                scannerPage.FilesPage.noteLabel.IsEnabled = false;
                SetGPOFlag(scannerPage.FilesPage.realtimeCheckBox);
            }
            if ((settings & 0x100) != 0)
            {
                scannerPage.OutlookPage.realtimeCheckBox.IsEnabled = false;
                SetGPOFlag(scannerPage.OutlookPage.realtimeCheckBox);
            }
            if ((settings & 0x200) != 0)
            {
                searchingPage.carryoverCheckBox.IsEnabled = false;
                searchingPage.carryoverComboBox.IsEnabled = false;
                searchingPage.whenLabel.IsEnabled = false;
                searchingPage.clickingLabel.IsEnabled = false;
                searchingPage.noteTextBlock.IsEnabled = false;
                SetGPOFlag(searchingPage.carryoverCheckBox);
            }
            if ((settings & 0x400) != 0)
            {
                displayPage.mediaCheckBox.IsEnabled = false;
                SetGPOFlag(displayPage.mediaCheckBox);
            }
            if ((settings & 0x800) != 0)
            {
                searchingPage.scrollCheckBox.IsEnabled = false;
                SetGPOFlag(searchingPage.scrollCheckBox);
            }
            if ((settings & 0x1000) != 0)
            {
                scannerPage.OutlookPage.sevCheckBox.IsEnabled = false;
                SetGPOFlag(scannerPage.OutlookPage.sevCheckBox);
            }
            if ((settings & 0x2000) != 0)
            {
                basicPage.usageCheckBox.IsEnabled = false;
                SetGPOFlag(basicPage.usageCheckBox);
            }
            if ((settings & 0x4000) != 0)
            {
                basicPage.crashCheckBox.IsEnabled = false;
                SetGPOFlag(basicPage.crashCheckBox);
            }
            if ((settings & 0x8000) != 0)
            {
                basicPage.versionCheckBox.IsEnabled = false;
                basicPage.betaCheckBox.IsEnabled = false;
                SetGPOFlag(basicPage.versionCheckBox);
                SetGPOFlag(basicPage.betaCheckBox);
            }
            if ((settings & 0x10000) != 0)
            {
                scannerPage.OutlookPage.ignorePublicCheckBox.IsEnabled = false;
                SetGPOFlag(scannerPage.OutlookPage.ignorePublicCheckBox);
            }
            if ((settings & 0x20000) != 0)
            {
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsEnabled = false;
                SetGPOFlag(scannerPage.OutlookPage.ignoreAdditionalCheckBox);
            }
            if ((settings & 0x40000) != 0)
            {
                basicPage.htmlCheckBox.IsEnabled = false;
                SetGPOFlag(basicPage.htmlCheckBox);
            }
            if ((settings & 0x80000) != 0)
            {
                scannerPage.manualButton.IsEnabled = false;
                SetGPOFlag(scannerPage.manualButton);
                scannerPage.foldersButton.IsEnabled = false;
                SetGPOFlag(scannerPage.foldersButton);
            }
            if ((settings & 0x100000) != 0)
            {
                scannerPage.intervalRangeTextBox.IsEnabled = false;
                SetGPOFlag(scannerPage.intervalRangeTextBox);
                scannerPage.minutesLabel.IsEnabled = false;
                SetGPOFlag(scannerPage.minutesLabel);
                scannerPage.dailyTimeTextBox.IsEnabled = false;
                SetGPOFlag(scannerPage.dailyTimeTextBox);
                scannerPage.manualRadioButton.IsEnabled = false;
                SetGPOFlag(scannerPage.manualRadioButton);
                scannerPage.intervalRadioButton.IsEnabled = false;
                SetGPOFlag(scannerPage.intervalRadioButton);
                scannerPage.dailyRadioButton.IsEnabled = false;
                SetGPOFlag(scannerPage.dailyRadioButton);
                // Also greys the postpone group, apart from controls whose Tag low bits are set.
                EnablePostponeControlGroup(false);
            }
            else
            {
                scannerPage.intervalRadioButton.IsEnabled = true;
                scannerPage.dailyRadioButton.IsEnabled = true;
                scannerPage.manualRadioButton.IsEnabled = true;
            }
            // 0x400000 hides the size limit and caps it at 1. Otherwise it is shown, and 0x200000
            // locks it with the cap MAX_TEXT_TO_EXTRACT_IN_MB while a clear bit allows editing up
            // to 40.
            if ((settings & 0x400000) != 0)
            {
                indexingPage.maxWordBytesLabel.Visibility = Visibility.Hidden;
                indexingPage.maxWordBytesRangeTextBox.Visibility = Visibility.Hidden;
                indexingPage.maxWordBytesRangeTextBox.MaxValue = 1;
            }
            else
            {
                indexingPage.maxWordBytesLabel.Visibility = Visibility.Visible;
                indexingPage.maxWordBytesRangeTextBox.Visibility = Visibility.Visible;

                if ((settings & 0x200000) != 0)
                {
                    indexingPage.maxWordBytesLabel.IsEnabled = false;
                    indexingPage.maxWordBytesRangeTextBox.IsEnabled = false;
                    indexingPage.maxWordBytesRangeTextBox.MaxValue = indexingPage.MAX_TEXT_TO_EXTRACT_IN_MB;
                }
                else
                {
                    indexingPage.maxWordBytesLabel.IsEnabled = true;
                    indexingPage.maxWordBytesRangeTextBox.IsEnabled = true;
                    indexingPage.maxWordBytesRangeTextBox.MaxValue = 40;
                }
            }
        }

        /// <summary>
        /// Applies everything first, then, only when the upgrade feature is in the enabled state,
        /// stores the version and beta boxes as registry ints and passes the inverse of the version
        /// box to OptionsSetVersionCheck. Setting DialogResult closes the modal dialog.
        /// </summary>
        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            HandleApplyButtonClick(null, null);
            if (ToLogic.GetFeatureState("fUpgradeCheck") == "fsEnabled")
            {
                if (basicPage.versionCheckBox.IsChecked == true)
                {
                    ToLogic.SaveIntInReg("VersionCheck", 1);
                }
                else
                {
                    ToLogic.SaveIntInReg("VersionCheck", 0);
                }

                if (basicPage.betaCheckBox.IsChecked == true)
                {
                    ToLogic.SaveIntInReg(BETA_CHECK_REG_NM, 1);
                }
                else
                {
                    ToLogic.SaveIntInReg(BETA_CHECK_REG_NM, 0);
                }

                ToLogic.OptionsSetVersionCheck(basicPage.versionCheckBox.IsChecked == false);
            }
            DialogResult = true;
        }

        /// <summary>
        /// Writes every page's state back as registry Yes/No strings, registry ints, ini booleans
        /// and logic calls. Upload settings are written only when their box is visible and enabled
        /// and differs from the current value. Afterwards Apply is disabled, plugin details and
        /// toolbars are refreshed, admin states are saved (admin mode only), and any sevCheckBox
        /// change is committed last.
        /// </summary>
        private void HandleApplyButtonClick(object sender, RoutedEventArgs e)
        {
            if (basicPage.loadCheckBox.IsChecked == true)
            {
                ToLogic.SaveStringInReg("LoadAtStartup", "Yes");
            }
            else
            {
                ToLogic.SaveStringInReg("LoadAtStartup", "No");
            }

            // OptionsLoadAtStartup is called twice: with false for the load box here and with true
            // for the tray box below.
            ToLogic.OptionsLoadAtStartup(
                false,
                basicPage.loadCheckBox.IsChecked == true);

            if (basicPage.systrayCheckBox.IsChecked == true)
            {
                ToLogic.SaveStringInReg("IconInSystemTray", "Yes");
            }
            else
            {
                ToLogic.SaveStringInReg("IconInSystemTray", "No");
                // With the tray icon off, a dialog opened from the tray calls ShowTaskbarIcon when
                // the main form is missing or hidden.
                if (fromTray)
                {
                    if (App.MainForm == null || !App.MainForm.IsVisible)
                    {
                        ToLogic.ShowTaskbarIcon(true, 0);
                    }
                }
            }

            if (emailPage.signatureCheckBox.IsChecked == true)
            {
                Utils.SaveIntInRegKey(ToLogic.GetBaseRegName(), "AddX1Signature", 1, true);
            }
            else
            {
                Utils.SaveIntInRegKey(ToLogic.GetBaseRegName(), "AddX1Signature", 0, true);
            }
            ToLogic.SetX1EmailSignature(emailPage.signatureTextbox.Text);

            ToLogic.OptionsLoadAtStartup(
                true,
                basicPage.systrayCheckBox.IsChecked == true);

            if (basicPage.splashCheckBox.IsChecked == true)
            {
                ToLogic.SaveStringInReg("ShowSplashScreen", "Yes");
            }
            else
            {
                ToLogic.SaveStringInReg("ShowSplashScreen", "No");
            }

            if (Tags.Enabled)
            {
                Tags.SelectNextResultAfterTagging = basicPage.selectNextCheckBox.IsChecked == true;
            }

            // Banner settings are saved only outside the two special editions.
            if (!ToLogic.IsYahooEdition() && !ToLogic.IsCylaraEdition())
            {
                if (App.MainForm != null)
                {
                    App.MainForm.SetShowBanner(displayPage.bannerCheckBox.IsChecked == true);
                }

                if (displayPage.bannerCheckBox.IsChecked == true)
                {
                    ToLogic.SaveStringInReg("ShowBanner", "Yes");
                }
                else
                {
                    ToLogic.SaveStringInReg("ShowBanner", "No");
                }
            }

            if (displayPage.thumbnailCheckBox.IsChecked == true)
            {
                ToLogic.SaveStringInReg("ThumbnailAttachments", "Yes");
            }
            else
            {
                ToLogic.SaveStringInReg("ThumbnailAttachments", "No");
            }

            if (App.MainForm != null)
            {
                // Both sides carry the inverted meaning, so equality means the main form's flag
                // disagrees with the box. For example the box checked (images blocked) while
                // AllowEmailImages is true sets it to false.
                if (App.MainForm.AllowEmailImages == basicPage.htmlCheckBox.IsChecked)
                {
                    App.MainForm.AllowEmailImages = basicPage.htmlCheckBox.IsChecked == false;
                }
            }

            ToLogic.WriteIniBool("General", "AllowEmailImages", basicPage.htmlCheckBox.IsChecked == false);

            bool locked;

            // Usage uploading is written only when the box can be seen and used, and
            // SetUploadUsage is called only when the stored value differs.
            if (basicPage.loggingGroupBox.Visibility == Visibility.Visible && basicPage.usageCheckBox.Visibility == Visibility.Visible && basicPage.usageCheckBox.IsEnabled)
            {
                if (basicPage.usageCheckBox.IsChecked == true)
                {
                    if (!ToLogic.GetUploadUsage(out locked))
                    {
                        ToLogic.SetUploadUsage(true);
                    }
                }
                else if (ToLogic.GetUploadUsage(out locked))
                {
                    ToLogic.SetUploadUsage(false);
                }
            }

            if (basicPage.loggingGroupBox.Visibility == Visibility.Visible && basicPage.crashCheckBox.Visibility == Visibility.Visible && basicPage.crashCheckBox.IsEnabled)
            {
                if (basicPage.crashCheckBox.IsChecked == true)
                {
                    if (!ToLogic.GetUploadCrash(out locked))
                    {
                        ToLogic.SetUploadCrash(true);
                    }
                }
                else if (ToLogic.GetUploadCrash(out locked))
                {
                    ToLogic.SetUploadCrash(false);
                }
            }

            // Megabytes back to bytes: 40 << 20 = 41943040. The shift is done on the UInt32 value
            // before the int cast.
            ToLogic.OptionsSetIndexSetting(4, (int)(indexingPage.maxWordBytesRangeTextBox.Value << 20));

            ToLogic.OptionsSetUIStuff(
                displayPage.mediaCheckBox.IsChecked == true,
                searchingPage.scrollCheckBox.IsChecked == true,
                searchingPage.highlightCheckBox.IsChecked == true,
                searchingPage.carryoverCheckBox.IsChecked == true,
                searchingPage.carryoverComboBox.SelectedIndex);

            // Keeps the menu command's checked state in step with the highlight box.
            Commands.HighlightSearchTerms.IsChecked = searchingPage.highlightCheckBox.IsChecked == true;

            ToLogic.OptionsSaveSettings(
                indexingPage.minimizeCheckBox.IsChecked == true,
                indexingPage.batteryCheckBox.IsChecked == true,
                memoryMinimize,
                memoryMinutes);

            // The remembered real-time states are only needed until the change is applied, so both
            // are cleared here.
            fileRTIWasChecked = false;
            outlookRTIWasChecked = false;

            if (ToLogic.IsDebugBuild())
            {
                ToLogic.WriteIniBool("Tests", "ShowTestsDialog", testingPage.showCheckBox.IsChecked == true);
            }

            // For each row the logic gets whether it is the selected row, its checkbox and its Tag
            // name. A v1 of 0 or more sets the options button (above 0 enables), and a v3 of 0 or
            // more rewrites the row's checkbox; negative values leave them alone.
            foreach (ListBoxItem item in pluginPage.pluginListBox.Items)
            {
                Grid g = (Grid)item.Content;
                CheckBox c1 = (CheckBox)(g.Children[0]);

                int v1;
                int v2;
                int v3;
                ToLogic.OptionsHandlePluginNode(
                    pluginPage.pluginListBox.SelectedItem == item,
                    c1.IsChecked == true,
                    (String)item.Tag,
                    out v1,
                    out v2,
                    out v3);

                if (v1 >= 0)
                {
                    pluginPage.optionsButton.IsEnabled = v1 > 0;
                }

                if (v3 >= 0)
                {
                    c1.IsChecked = v3 > 0;
                }
            }

            // Apply is disabled only after the plugin loop, because rewriting a row's checkbox
            // fires HandlePluginListCheckChange, which would enable it again.
            applyButton.IsEnabled = false;
            // Refreshes the details panel for the current selection with the values the loop may
            // have changed.
            HandlePluginListBoxSelectionChanged(null, null);
            ToLogic.RepopulateActionBar();
            ToLogic.UpdateToolbarButtons();
            SaveAdminVisibilityChecks();
            // Runs last, so the offline vault change reaches the logic only after every other
            // setting is saved.
            UpdateOfflineVaultOption();
        }

        public void HandleTabManageButtonClick(object sender, RoutedEventArgs e)
        {
            // Checked again here, so even with the button shown the tab manager opens only when
            // the ini allowed it.
            if (allow4th)
            {
                FourthTabDialog.ShowTabManager();
            }
        }

        /// <summary>
        /// Builds a warning from translated fragments and returns true only for OK; Cancel or
        /// closing the box returns false.
        /// </summary>
        private bool ConfirmIndexClear()
        {
            String s =
                ToLogic.GetTranslatedText("IDS_46") +
                ToLogic.GetTranslatedText("IDS_39") +
                ", " +
                ToLogic.GetTranslatedText("IDS_20") +
                ", " +
                ToLogic.GetTranslatedText("IDS_15") +
                ", " +
                ToLogic.GetTranslatedText("IDS_42") +
                ToLogic.GetTranslatedText("IDS_47") +
                ToLogic.GetTranslatedText("IDS_45") +
                ToLogic.GetTranslatedText("IDS_48") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_49") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_50");

            if (Utils.X1MessageDlg(s, ToLogic.GetTranslatedText("IDS_3000"), Utils.MB_OKCANCEL | Utils.MB_ICONWARNING) == Utils.IDOK)
            {
                return true;
            }

            return false;
        }

        public void HandleClearButtonClick(object sender, RoutedEventArgs e)
        {
            // Clears the indexes immediately, not on Apply, then shows the search home pages and
            // lets the tags pane delete its log.
            if (ConfirmIndexClear())
            {
                ToLogic.OptionsClearIndexes(false);
                ToLogic.ShowSearchHomePages(true);
                TagsPane.MaybeDeleteTagsLog();
            }
        }

        /// <summary>
        /// Respects admin restrictions: a Tag with any of the low four bits set, such as 1 after
        /// ApplySetting, blocks the change, while a Tag of only GPO_FLAG (0x10) does not.
        /// </summary>
        private void SetEnabledOnlyIfTagZero(FrameworkElement c, bool e)
        {
            if (c.Tag == null || ((int)c.Tag & TAG_MASK) == 0)
            {
                SetEnabledWrapper(c, e);
            }
        }

        /// <summary>
        /// Dependent controls can only be enabled while their radio is checked, so enabling the
        /// interval box with the interval radio unchecked leaves it disabled. Disabling always
        /// applies.
        /// </summary>
        private void SetEnabledWrapper(FrameworkElement c, bool e)
        {
            if (c == scannerPage.intervalRangeTextBox || c == scannerPage.minutesLabel)
            {
                c.IsEnabled = e ? scannerPage.intervalRadioButton.IsChecked == true : false;
            }
            else if (c == scannerPage.dailyTimeTextBox)
            {
                c.IsEnabled = e ? scannerPage.dailyRadioButton.IsChecked == true : false;
            }
            else
            {
                c.IsEnabled = e;
            }
        }

        /// <summary>
        /// Refresh run by the 500 ms timer and called directly after selection, manual index and
        /// radio changes. It reapplies restrictions, then decodes the status bitmask from
        /// OptionsUpdateButtons into button enablement, labels, radios and values. At the end,
        /// dependent boxes are disabled whenever their radio is not checked, whatever earlier steps
        /// did.
        /// </summary>
        private void HandleButtonUpdateTimer(Object Sender, EventArgs args)
        {
            if (optionsTreeView.SelectedNode != null)
            {
                ApplyAdminSettingsForActivePage();
            }

            String text1;
            String text2;
            int num;
            double sTime;
            int delayOption;

            uint result = ToLogic.OptionsUpdateButtons(
                out text1,
                out text2,
                out num,
                out sTime,
                out delayOption);

            // Bit 1 disables the folders button and bit 2 enables it; with neither set it is left
            // as is.
            if ((result & 0x00000001) != 0)
            {
                scannerPage.foldersButton.IsEnabled = false;
            }
            else if ((result & 0x00000002) != 0)
            {
                scannerPage.foldersButton.IsEnabled = true;
            }

            // Bits 4 and 8 pick fixed label texts. Otherwise the logic's text1 and text2 are
            // shown, and bit 0x10 resets the manual button caption. These read
            // SelectedNode.Caption, so a node must be selected when bits 4, 8 or 0x10 are set.
            if ((result & 0x00000004) != 0)
            {
                scannerPage.manualButton.Content = ToLogic.GetTranslatedText("IDS_55").Replace("%s", optionsTreeView.SelectedNode.Caption);
                scannerPage.prevvalLabel.Content = ToLogic.GetTranslatedText("IDS_56");
                scannerPage.nextvalLabel.Content = "";
            }
            else if ((result & 0x00000008) != 0)
            {
                scannerPage.manualButton.Content = ToLogic.GetTranslatedText("IDS_57").Replace("%s", optionsTreeView.SelectedNode.Caption);
                scannerPage.prevvalLabel.Content = ToLogic.GetTranslatedText("IDS_58");
                scannerPage.nextvalLabel.Content = ToLogic.GetTranslatedText("IDS_59");
            }
            else
            {
                if ((result & 0x00000010) != 0)
                {
                    scannerPage.manualButton.Content = ToLogic.GetTranslatedText("IDS_16").Replace("%s", optionsTreeView.SelectedNode.Caption);
                }
                scannerPage.prevvalLabel.Content = text1;
                scannerPage.nextvalLabel.Content = text2;
            }

            // Bits 0x20, 0x40 and 0x80 pick the schedule radio; 0x100, 0x200 and 0x400 the
            // postpone radio. Setting IsChecked here can raise the radios' Checked handlers.
            scannerPage.manualRadioButton.IsChecked = (result & 0x00000020) != 0;
            scannerPage.intervalRadioButton.IsChecked = (result & 0x00000040) != 0;
            scannerPage.dailyRadioButton.IsChecked = (result & 0x00000080) != 0;
            scannerPage.intervalRangeTextBox.Value = (uint)num;
            // The time is rewritten only when it differs by more than 0.00001, so a refresh leaves
            // an equal time untouched instead of replacing it on every tick.
            if (Math.Abs(scannerPage.dailyTimeTextBox.Time - sTime) > 0.00001)
            {
                scannerPage.dailyTimeTextBox.Time = sTime;
            }
            indexingPage.neverRadioButton.IsChecked = (result & 0x00000100) != 0;
            indexingPage.delayRadioButton.IsChecked = (result & 0x00000200) != 0;
            indexingPage.alwaysRadioButton.IsChecked = (result & 0x00000400) != 0;
            indexingPage.delayComboBox.SelectedIndex = delayOption;

            // Bit 0x800 re-evaluates the dependent boxes and the postpone group against the radio
            // bits.
            if ((result & 0x00000800) != 0)
            {
                SetEnabledOnlyIfTagZero(scannerPage.intervalRangeTextBox, (result & 0x00000040) != 0);
                SetEnabledOnlyIfTagZero(scannerPage.minutesLabel, (result & 0x00000040) != 0);
                SetEnabledOnlyIfTagZero(scannerPage.dailyTimeTextBox, (result & 0x00000080) != 0);
                EnablePostponeControlGroup(true);
            }

            if (scannerPage.intervalRadioButton.IsChecked != true)
            {
                SetEnabledWrapper(scannerPage.intervalRangeTextBox, false);
                SetEnabledWrapper(scannerPage.minutesLabel, false);
            }
            if (scannerPage.dailyRadioButton.IsChecked != true)
            {
                SetEnabledWrapper(scannerPage.dailyTimeTextBox, false);
            }
        }

        public void HandleManualButtonClick(object sender, RoutedEventArgs e)
        {
            // A true result sets the flag that the next selection of its matching node resets; the
            // status labels are refreshed either way.
            if (ToLogic.OptionsManualIndexButtonClick())
            {
                updateYahoo = true;
            }

            HandleButtonUpdateTimer(null, null);
        }

        /// <summary>
        /// Tells the logic which radio was checked (manual, interval, or neither) and applies its
        /// bitmask: 1 and 2 force a real-time box off and disabled, remembering whether it was
        /// checked; 4 and 8 enable it again, re-checking it only if it was checked before and is
        /// still disabled; 0x10 counts as a change and refreshes status. For example 2 and then 8
        /// on a later click restores a checked files box.
        /// </summary>
        public void HandleScanRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            uint result = ToLogic.OptionsScanRadioClick(
                sender == scannerPage.manualRadioButton,
                sender == scannerPage.intervalRadioButton);

            if ((result & 0x00000001) != 0)
            {
                outlookRTIWasChecked = scannerPage.OutlookPage.realtimeCheckBox.IsChecked == true;
                if (scannerPage.OutlookPage.realtimeCheckBox.IsChecked == true)
                {
                    scannerPage.OutlookPage.realtimeCheckBox.IsChecked = false;
                }
                scannerPage.OutlookPage.realtimeCheckBox.IsEnabled = false;
            }

            if ((result & 0x00000002) != 0)
            {
                fileRTIWasChecked = scannerPage.FilesPage.realtimeCheckBox.IsChecked == true;
                if (scannerPage.FilesPage.realtimeCheckBox.IsChecked == true)
                {
                    scannerPage.FilesPage.realtimeCheckBox.IsChecked = false;
                }
                scannerPage.FilesPage.realtimeCheckBox.IsEnabled = false;
                scannerPage.FilesPage.noteLabel.IsEnabled = false;
            }

            if ((result & 0x00000004) != 0)
            {
                if (outlookRTIWasChecked && !scannerPage.OutlookPage.realtimeCheckBox.IsEnabled)
                {
                    scannerPage.OutlookPage.realtimeCheckBox.IsChecked = true;
                }
                scannerPage.OutlookPage.realtimeCheckBox.IsEnabled = true;
            }

            if ((result & 0x00000008) != 0)
            {
                if (fileRTIWasChecked && !scannerPage.FilesPage.realtimeCheckBox.IsEnabled)
                {
                    scannerPage.FilesPage.realtimeCheckBox.IsChecked = true;
                }
                scannerPage.FilesPage.realtimeCheckBox.IsEnabled = true;
                scannerPage.FilesPage.noteLabel.IsEnabled = true;
            }

            if ((result & 0x00000010) != 0)
            {
                HandleControlChanged(sender, e);
                HandleButtonUpdateTimer(null, null);
            }
        }

        public void HandleFoldersButtonClick(object sender, RoutedEventArgs e)
        {
            // Passes whether the whitelist flag was set in firstTab.
            ToLogic.OptionsSelectFolders((firstTab & OT_OP_SHOWWHITELIST) != 0);
        }

        public void HandleIntervalRangeBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            // Counts as a change only when the logic accepts the new interval.
            if (ToLogic.OptionsNewInterval((int)scannerPage.intervalRangeTextBox.Value))
            {
                HandleControlChanged(sender, e);
            }
        }

        public void HandleMaxWordBytesRangeBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            HandleControlChanged(sender, e);
        }

        /// <summary>
        /// Needs a selected ComboBoxItem whose content is an integer string such as "5"; the parsed
        /// value goes to OptionsNewPostpone with the three radio states, and a true result counts
        /// as a change.
        /// </summary>
        public void HandleDelayComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            ComboBoxItem item = (ComboBoxItem)indexingPage.delayComboBox.SelectedItem;
            String s = (string)item.Content;
            int delay = Int32.Parse(s);

            if (ToLogic.OptionsNewPostpone(
                delay,
                indexingPage.neverRadioButton.IsChecked == true,
                indexingPage.delayRadioButton.IsChecked == true,
                indexingPage.alwaysRadioButton.IsChecked == true))
            {
                HandleControlChanged(sender, e);
            }
        }

        public void HandleDailyTimeBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            // Counts as a change only when the logic accepts the new daily time.
            if (ToLogic.OptionsNewTime(scannerPage.dailyTimeTextBox.Time))
            {
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// In the market state the box is forced back to checked with events suppressed and a
        /// marketing message is shown; only the enabled state counts as a change, and other states
        /// do nothing.
        /// </summary>
        public void HandleBannerCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            if (ToLogic.GetFeatureState("fBanner") == "fsMarket")
            {
                ignoreChangeEvents = true;
                displayPage.bannerCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
                ToLogic.ShowMarketingMessage("fBanner");
            }
            else if (ToLogic.GetFeatureState("fBanner") == "fsEnabled")
            {
                HandleControlChanged(sender, e);
            }
        }

        public void HandleSignatureCheckboxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            HandleControlChanged(sender, e);
        }

        /// <summary>
        /// Receiving focus in the signature text counts as a change, whether or not the text is
        /// edited.
        /// </summary>
        public void HandleSignatureTextBoxFocus(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            HandleControlChanged(sender, e);
        }

        public void HandleThumbnailCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            HandleControlChanged(sender, e);
        }

        /// <summary>
        /// Central change sink: enables Apply unless events are suppressed. Several handlers have
        /// already made their own ignoreChangeEvents check before calling it.
        /// </summary>
        public void HandleControlChanged(object sender, RoutedEventArgs e)
        {
            if (!ignoreChangeEvents)
            {
                applyButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Market state snaps the box back to checked and shows a message; only the enabled state
        /// counts as a change.
        /// </summary>
        public void HandleVersionCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            if (ToLogic.GetFeatureState("fUpgradeCheck") == "fsMarket")
            {
                ignoreChangeEvents = true;
                basicPage.versionCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
                ToLogic.ShowMarketingMessage("fUpgradeCheck");
            }
            else if (ToLogic.GetFeatureState("fUpgradeCheck") == "fsEnabled")
            {
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Shares the upgrade feature's state with the version box and follows the same market and
        /// enabled rules.
        /// </summary>
        public void HandleBetaCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            if (ToLogic.GetFeatureState("fUpgradeCheck") == "fsMarket")
            {
                ignoreChangeEvents = true;
                basicPage.betaCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
                ToLogic.ShowMarketingMessage("fUpgradeCheck");
            }
            else if (ToLogic.GetFeatureState("fUpgradeCheck") == "fsEnabled")
            {
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Market state snaps the crash box back to checked with events suppressed; only the
        /// enabled state counts as a change.
        /// </summary>
        public void HandleCrashCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            if (ToLogic.GetFeatureState("fUploadCrashLogs") == "fsMarket")
            {
                ignoreChangeEvents = true;
                basicPage.crashCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
                ToLogic.ShowMarketingMessage("fUploadCrashLogs");
            }
            else if (ToLogic.GetFeatureState("fUploadCrashLogs") == "fsEnabled")
            {
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Same rules as the crash box, under the usage logs feature.
        /// </summary>
        public void HandleUsageCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            if (ToLogic.GetFeatureState("fUploadUsageLogs") == "fsMarket")
            {
                ignoreChangeEvents = true;
                basicPage.usageCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
                ToLogic.ShowMarketingMessage("fUploadUsageLogs");
            }
            else if (ToLogic.GetFeatureState("fUploadUsageLogs") == "fsEnabled")
            {
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// The local dlg hides the static field within this method. Any exception while setting up
        /// or showing the folder picker returns without changes, as does cancelling; only a path
        /// the logic accepts is shown and counts as a change.
        /// </summary>
        public void HandleChangeButtonClick(object sender, RoutedEventArgs e)
        {
            String path = ToLogic.OptionsGetDataPath();
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            {
                try
                {
                    dlg.SelectedPath = path;
                    dlg.Description = ToLogic.GetTranslatedText("IDS_66");

                    if (!Utils.X1ShowDialog(dlg))
                    {
                        return;
                    }
                    path = dlg.SelectedPath;
                }
                catch
                {
                    return;
                }
            }

            if (ToLogic.OptionsSetDataPath(path))
            {
                indexingPage.curTextBox.Text = ToLogic.OptionsGetDataPath();
                HandleControlChanged(sender, e);
            }
        }

        public void HandlePostponeRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            // Passes -1 as the delay; the combo handler passes the parsed value instead.
            ToLogic.OptionsNewPostpone(
                -1,
                indexingPage.neverRadioButton.IsChecked == true,
                indexingPage.delayRadioButton.IsChecked == true,
                indexingPage.alwaysRadioButton.IsChecked == true);

            EnablePostponeControlGroup(true);
            HandleControlChanged(sender, e);
        }

        /// <summary>
        /// In the market state the message is shown and the box is forced back to checked.
        /// Otherwise the value goes to OptionsSetProperty with code 1 at once, before Apply, and
        /// counts as a change.
        /// </summary>
        public void HandleIgnorePublicCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }
            if (ToLogic.GetFeatureState("fOutlookPublicFolders") == "fsMarket")
            {
                ToLogic.ShowMarketingMessage("fOutlookPublicFolders");
                ignoreChangeEvents = true;
                scannerPage.OutlookPage.ignorePublicCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
            }
            else
            {
                ToLogic.OptionsSetProperty(1, (scannerPage.OutlookPage.ignorePublicCheckBox.IsChecked == true));
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Same flow as the public folders box, under its own feature and with property code 2.
        /// </summary>
        public void HandleIgnoreAdditionalCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }
            if (ToLogic.GetFeatureState("fOutlookOtherMailboxes") == "fsMarket")
            {
                ToLogic.ShowMarketingMessage("fOutlookOtherMailboxes");
                ignoreChangeEvents = true;
                scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
            }
            else
            {
                ToLogic.OptionsSetProperty(2, (scannerPage.OutlookPage.ignoreAdditionalCheckBox.IsChecked == true));
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Unchecking asks for confirmation, and No re-checks the box with events suppressed; Yes
        /// or checking counts as a change. The logic only learns the value through
        /// UpdateOfflineVaultOption on Apply.
        /// </summary>
        public void HandleSevCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }
            if (scannerPage.OutlookPage.sevCheckBox.IsChecked == false && Utils.X1MessageDlg(ToLogic.GetTranslatedText("RemoveOfflineVaultFromIndex"), ToLogic.GetTranslatedText("IDS_3000"), Utils.MB_YESNO | Utils.MB_ICONWARNING) == Utils.IDNO)
            {
                ignoreChangeEvents = true;
                scannerPage.OutlookPage.sevCheckBox.IsChecked = true;
                ignoreChangeEvents = false;
            }
            else
            {
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Sends the files real-time value with property code 3; the other real-time handler below
        /// also uses code 3.
        /// </summary>
        public void HandleFilesRealtimeCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            ToLogic.OptionsSetProperty(3, (scannerPage.FilesPage.realtimeCheckBox.IsChecked == true));
            HandleControlChanged(sender, e);
        }

        public void HandleOutlookRealtimeCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreChangeEvents)
            {
                return;
            }

            ToLogic.OptionsSetProperty(3, (scannerPage.OutlookPage.realtimeCheckBox.IsChecked == true));
            HandleControlChanged(sender, e);
        }

        /// <summary>
        /// Runs at the end of Apply and acts only when the box differs from the last committed
        /// value. A true result from OptionsOfflineVaults forces the box off with events
        /// suppressed. Either way the resulting state becomes the new baseline and is written to
        /// the ini.
        /// </summary>
        private void UpdateOfflineVaultOption()
        {
            if (this.indexOfflineVault != scannerPage.OutlookPage.sevCheckBox.IsChecked)
            {
                if (ToLogic.OptionsOfflineVaults(scannerPage.OutlookPage.sevCheckBox.IsChecked == true))
                {
                    ignoreChangeEvents = true;
                    scannerPage.OutlookPage.sevCheckBox.IsChecked = false;
                    ignoreChangeEvents = false;
                }
                this.indexOfflineVault = scannerPage.OutlookPage.sevCheckBox.IsChecked == true;
                ToLogic.WriteIniBool("General", "IndexOfflineVault", scannerPage.OutlookPage.sevCheckBox.IsChecked == true);
            }
        }

        /// <summary>
        /// Passes true to HideTestsDialog for the debug-only testing page.
        /// </summary>
        public void HandleShowButtonClick(object sender, RoutedEventArgs e)
        {
            ToLogic.HideTestsDialog(true);
        }

        /// <summary>
        /// Keeps the search combo listing only free keys plus the selected search's own key. The
        /// previous search's key (when above 0) is removed again, and the new search's key is
        /// inserted in sorted position and selected. A key of 0 selects the none entry, -2 selects
        /// index 0 too, and a node without Data disables the combo. Moving from a search on B to
        /// one on D removes B and adds and selects D.
        /// </summary>
        public void HandleSearchesTreeSelectionChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<Object> e)
        {
            X1TreeViewNode node = (X1TreeViewNode)e.NewValue;
            if (node == null)
            {
                return;
            }

            IntPtr newNodeData = IntPtr.Zero;
            if (node.DataObject != null)
            {
                SearchTreeNode stn = (SearchTreeNode)(node.DataObject);
                newNodeData = stn.Data;
            }

            IntPtr oldNodeData = IntPtr.Zero;
            if (e.OldValue != null)
            {
                // node is reused here for the previous selection.
                node = (X1TreeViewNode)e.OldValue;
                if (node.DataObject != null)
                {
                    SearchTreeNode stn = (SearchTreeNode)(node.DataObject);
                    oldNodeData = stn.Data;
                }
            }

            int oldHotKeyVal;
            int newHotKeyVal;
            String name;
            ToLogic.OptionsHotKeySearch(
                newNodeData,
                oldNodeData,
                out oldHotKeyVal,
                out newHotKeyVal,
                out name);

            if (oldNodeData != IntPtr.Zero && oldHotKeyVal > 0)
            {
                RemoveHotKeyFromCombo(shortcutPage.searchComboBox, (char)oldHotKeyVal);
            }

            if (newNodeData != IntPtr.Zero)
            {
                shortcutPage.searchComboBox.IsEnabled = true;
                shortcutPage.selectedLabel.Content = name;

                if (newHotKeyVal > 0)
                {
                    AddHotKeyToCombo(shortcutPage.searchComboBox, (char)newHotKeyVal);
                }

                if (newHotKeyVal >= 0)
                {
                    SelectComboHotKey(shortcutPage.searchComboBox, (ushort)newHotKeyVal);
                }

                if (newHotKeyVal == -2)
                {
                    shortcutPage.searchComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                shortcutPage.searchComboBox.SelectedIndex = 0;
                shortcutPage.searchComboBox.IsEnabled = false;
                shortcutPage.selectedLabel.Content = "";
            }
        }

        /// <summary>
        /// Replaces the caption with the logic's name for the search when the node has Data and the
        /// name is non-empty; otherwise the caption stays.
        /// </summary>
        private void UpdateSearchTreeNodeName(X1TreeViewNode node)
        {
            if (node == null)
            {
                return;
            }

            if (node.DataObject != null)
            {
                SearchTreeNode stn = (SearchTreeNode)(node.DataObject);
                if (stn.Data != IntPtr.Zero)
                {
                    String name = ToLogic.OptionsHotKeySearchName(stn.Data);
                    if (name != "")
                    {
                        node.Caption = name;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first item equal to hotKey; items are chars compared numerically, so 0
        /// selects the '\0' none entry. No match leaves the selection unchanged.
        /// </summary>
        private void SelectComboHotKey(ComboBox comboBox, ushort hotKey)
        {
            foreach (char key in comboBox.Items)
            {
                if (key == hotKey)
                {
                    comboBox.SelectedItem = key;
                    break;
                }
            }
        }

        /// <summary>
        /// A null selection is sent as '\0'. Apply is enabled directly, without the
        /// ignoreChangeEvents check the other handlers make.
        /// </summary>
        public void HandleLaunchComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Object o = shortcutPage.launchComboBox.SelectedItem;
            char value = o == null ? '\0' : (char)o;
            ToLogic.OptionsRequestHotKey(value, IntPtr.Zero);
            applyButton.IsEnabled = true;
        }

        /// <summary>
        /// Applies only when the selected tree node has non-zero Data, so nodes without a search
        /// pointer are skipped. The node's caption is refreshed afterwards to show the new key.
        /// </summary>
        public void HandleSearchComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Object o = shortcutPage.searchComboBox.SelectedItem;
            char value = o == null ? '\0' : (char)o;

            if (shortcutPage.treeView.SelectedNode != null)
            {
                SearchTreeNode stn = (SearchTreeNode)(shortcutPage.treeView.SelectedNode.DataObject);
                if (stn.Data != IntPtr.Zero)
                {
                    IntPtr data = stn.Data;
                    ToLogic.OptionsRequestHotKey(value, data);
                    applyButton.IsEnabled = true;
                    UpdateSearchTreeNodeName(shortcutPage.treeView.SelectedNode);
                }
            }
        }

        /// <summary>
        /// Inserts key before the first larger item, keeping ascending order with '\0' first; a
        /// duplicate is ignored and a key larger than all is appended. For example
        /// ['\0','0','A','C'] plus 'B' inserts at index 3.
        /// </summary>
        private void AddHotKeyToCombo(ComboBox comboBox, char key)
        {
            foreach (char item in comboBox.Items)
            {
                if (item == key)
                    return;
            }

            for (int ii = 0; ii < comboBox.Items.Count; ++ii)
            {
                if ((char)comboBox.Items[ii] > key)
                {
                    comboBox.Items.Insert(ii, key);
                    return;
                }
            }

            comboBox.Items.Add(key);
        }

        /// <summary>
        /// Removes the first matching item and stops at once, so the enumeration does not continue
        /// over a changed collection; a missing key changes nothing.
        /// </summary>
        private void RemoveHotKeyFromCombo(ComboBox comboBox, char key)
        {
            foreach (char item in comboBox.Items)
            {
                if (item == key)
                {
                    comboBox.Items.Remove(item);
                    break;
                }
            }
        }

        public void HandleCarryoverCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            ComboBox combobox = searchingPage.carryoverComboBox;
            // The combo follows the checkbox, and any change counts as an edit; this handler does
            // not check ignoreChangeEvents.
            combobox.IsEnabled = searchingPage.carryoverCheckBox.IsChecked == true;
            HandleControlChanged(sender, e);
        }

        /// <summary>
        /// When OptionsCheckAdmin passes, records adminoptions.ini beside the executable and prunes
        /// the nodes it marks hidden; otherwise adminOptionsIni stays empty and later ini
        /// restrictions are skipped.
        /// </summary>
        private void LoadAdminSettings()
        {
            if (ToLogic.OptionsCheckAdmin())
            {
                adminOptionsIni = ToLogic.GetExePath() + "\\adminoptions.ini";
                this.HideChildrenAsNecessary(optionsTreeView.RootNode);
            }
        }

        /// <summary>
        /// Post-order: a node's children are pruned before the node itself is judged. i advances
        /// only when the node stays, because deleting shifts the next child into position i; with
        /// children a, b, c and b hidden, i stays at 1 and c is checked there. Plugin nodes (index
        /// -1) and nodes without a section are kept.
        /// </summary>
        private void HideChildrenAsNecessary(X1TreeViewNode p)
        {
            int i = 0;
            while (i < p.NumChildren)
            {
                X1TreeViewNode node = p.GetNode(i);
                HideChildrenAsNecessary(node);
                NodeData data = (NodeData)node.DataObject;
                if (data.index >= 0)
                {
                    int menuId;
                    String section = ToLogic.OptionsGetSection(
                        data.index,
                        out menuId);

                    if (section != "")
                    {
                        if (IsNodeHidden(section))
                        {
                            node.Delete();
                            continue;
                        }
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// True only for a nodeState of hidden; a missing key or any other string reads as
        /// readwrite.
        /// </summary>
        private bool IsNodeHidden(String sectionName)
        {
            String status = Utils.ReadIniString(adminOptionsIni, sectionName, "nodeState", GetAdminCheckStateName(stateReadWrite));
            return GetAdminCheckStateIndex(status) == stateHidden;
        }

        public void HandlePasswordButtonClick(Object sender, RoutedEventArgs args)
        {
            // The password form opens only when OptionsLotusPassword returns true.
            if (ToLogic.OptionsLotusPassword())
            {
                LotusPasswordDialog.ShowLotusPasswordForm();
            }
        }

        /// <summary>
        /// Admin mode only. After the checks are created, each numbered node with a section takes
        /// its icon from nodeState in admin_setting_up_options.ini under the data path, and that
        /// icon becomes clickable. Check states for the node's page are loaded too, and for the
        /// scanner page its three sub-pages as well, matching how the checks were created.
        /// </summary>
        private void LoadAdminVisibilityChecks()
        {
            if (!ToLogic.ParamAdminMode())
            {
                return;
            }

            CreateAdminVisibilityChecks();

            foreach (X1TreeViewNode node in optionsTreeView.AllNodesList)
            {
                NodeData data = (NodeData)node.DataObject;
                if (data.index >= 0)
                {
                    String ini = ToLogic.GetDataPath() + "\\admin_setting_up_options.ini";

                    int menuId;
                    String section = ToLogic.OptionsGetSection(data.index, out menuId);

                    if (section != "")
                    {
                        node.ImageIndex = ImageIndexFromState(LoadNodeState(ini, section));

                        node.Img.MouseLeftButtonDown += new MouseButtonEventHandler(HandleAdminCheckMouseLeftButtonDown);
                        Page page = PageFromIndex(menuId);
                        if (page != null)
                        {
                            LoadCheckStates(ini, section, data, page);
                            if (page == scannerPage)
                            {
                                LoadCheckStates(ini, section, data, scannerPage.FilesPage);
                                LoadCheckStates(ini, section, data, scannerPage.LotusPage);
                                LoadCheckStates(ini, section, data, scannerPage.OutlookPage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing nodeState reads as readwrite.
        /// </summary>
        private int LoadNodeState(String ini, String sectionName)
        {
            return GetAdminCheckStateIndex(Utils.ReadIniString(ini, sectionName, "nodeState", GetAdminCheckStateName(stateReadWrite)));
        }

        /// <summary>
        /// Walks Page, GroupBox and Grid content, but not Frame, and loads the state of each
        /// AdminCheck it reaches from the key derived from that check's name.
        /// </summary>
        private void LoadCheckStates(String ini, String s, NodeData d, FrameworkElement p)
        {
            if (p is AdminCheck)
            {
                int state = LoadCheckState(ini, s, ((AdminCheck)p).Name);
                this.SetAdminCheckState(d.index, (AdminCheck)p, state);
            }
            else if (p is Page)
            {
                LoadCheckStates(ini, s, d, (FrameworkElement)((Page)p).Content);
            }
            else if (p is GroupBox)
            {
                LoadCheckStates(ini, s, d, (FrameworkElement)((GroupBox)p).Content);
            }
            else if (p is Grid)
            {
                foreach (FrameworkElement child in ((Grid)p).Children)
                {
                    LoadCheckStates(ini, s, d, child);
                }
            }
        }

        /// <summary>
        /// A missing key reads as readwrite.
        /// </summary>
        private int LoadCheckState(String ini, String sectionName, String checkName)
        {
            return GetAdminCheckStateIndex(Utils.ReadIniString(ini, sectionName, GetAdminCheckIniNameFromCheckName(checkName), GetAdminCheckStateName(stateReadWrite)));
        }

        /// <summary>
        /// Drops the 10-character "AdminCheck" prefix that InsertAdminCheck adds, so
        /// "AdminCheckLoadStartupCheck" becomes "LoadStartupCheck", the same key GetAdminName gives
        /// for the admin options ini. The name must start with that prefix.
        /// </summary>
        private String GetAdminCheckIniNameFromCheckName(String checkName)
        {
            int len = "AdminCheck".Length;
            String name = checkName.Substring(len, checkName.Length - len);
            return name;
        }

        /// <summary>
        /// Any state other than hidden or read-only, including -1, maps to the read-write image.
        /// </summary>
        private int ImageIndexFromState(int state)
        {
            switch (state)
            {
                case stateReadOnly:
                    return imageIndexReadOnly;

                case stateHidden:
                    return imageIndexHidden;

                default:
                    return imageIndexReadWrite;
            }
        }

        /// <summary>
        /// Inverse of ImageIndexFromState; any other index gives stateReadWrite.
        /// </summary>
        private int StateFromImageIndex(int imageIndex)
        {
            if (imageIndex == imageIndexHidden)
            {
                return stateHidden;
            }
            else if (imageIndex == imageIndexReadOnly)
            {
                return stateReadOnly;
            }

            return stateReadWrite;
        }

        /// <summary>
        /// Hands the state to the logic by ref, and the call may replace it. Only a resulting state
        /// of 0 or more updates the icon and Tag, so passing -1 changes nothing unless the call
        /// supplies a value. Tag holds the current state for the click cycle.
        /// </summary>
        private void SetAdminCheckState(int nodesIdx, AdminCheck check, int state)
        {
            ToLogic.OptionsSetAdminCheckState(nodesIdx, check.Id, ref state);

            if (state >= 0)
            {
                int imageIndex = ImageIndexFromState(state);
                X1TreeView.SetImageSource(check, imageIndex);
                check.Tag = state;
            }
        }

        /// <summary>
        /// Cycles readwrite, readonly, hidden and back to readwrite; any Tag other than 3 or 5 goes
        /// to readwrite. Tag must be a boxed int.
        /// </summary>
        private void HandleAdminCheckClick(object sender, RoutedEventArgs e)
        {
            AdminCheck check = (AdminCheck)sender;
            if ((int)check.Tag == stateReadWrite)
            {
                SetAdminCheckState(-1, check, stateReadOnly);
            }
            else if ((int)check.Tag == stateReadOnly)
            {
                SetAdminCheckState(-1, check, stateHidden);
            }
            else
            {
                SetAdminCheckState(-1, check, stateReadWrite);
            }
        }

        /// <summary>
        /// Clears earlier checks and creates new ones page by page, passing the owning page
        /// separately so the sub-pages' controls are attributed to scannerPage. The testing page is
        /// not included, and AdminCheck.Adjust positions the checks once they exist.
        /// </summary>
        private void CreateAdminVisibilityChecks()
        {
            if (!ToLogic.ParamAdminMode())
            {
                return;
            }

            AdminCheck.Clear();

            CreateAdminChecks(basicPage, basicPage);
            CreateAdminChecks(indexingPage, indexingPage);
            CreateAdminChecks(scannerPage, scannerPage);
            CreateAdminChecks(scannerPage, scannerPage.FilesPage);
            CreateAdminChecks(scannerPage, scannerPage.LotusPage);
            CreateAdminChecks(scannerPage, scannerPage.OutlookPage);
            CreateAdminChecks(emailPage, emailPage);
            CreateAdminChecks(displayPage, displayPage);
            CreateAdminChecks(shortcutPage, shortcutPage);
            CreateAdminChecks(blankPage, blankPage);
            CreateAdminChecks(searchingPage, searchingPage);
            CreateAdminChecks(pluginPage, pluginPage);

            AdminCheck.Adjust();
        }

        /// <summary>
        /// A visible checkbox, button, launch combo, tree view or list box gets a check. Group
        /// boxes always get one and are also descended into, as are grids and pages other than
        /// testingPage. Hidden leaf controls get none.
        /// </summary>
        private void CreateAdminChecks(Page page, FrameworkElement p)
        {
            if ((p is CheckBox || p is Button || p == shortcutPage.launchComboBox ||
                 p is X1TreeView || p is ListBox) &&
                 p.Visibility == Visibility.Visible)
            {
                InsertAdminCheck(page, p);
            }
            else if (p is Page && p != testingPage)
            {
                CreateAdminChecks(page, (FrameworkElement)((Page)p).Content);
            }
            else if (p is GroupBox)
            {
                InsertAdminCheck(page, p);
                CreateAdminChecks(page, (FrameworkElement)((GroupBox)p).Content);
            }
            else if (p is Grid)
            {
                foreach (FrameworkElement child in ((Grid)p).Children)
                {
                    CreateAdminChecks(page, child);
                }
            }
        }

        /// <summary>
        /// New checks start read-write, with Tag 3 and the read-write icon, and are named
        /// "AdminCheck" plus the control's admin name, which later yields their ini key.
        /// </summary>
        private void InsertAdminCheck(Page page, FrameworkElement c)
        {
            AdminCheck ac = new AdminCheck(page, c);
            X1TreeView.SetImageSource(ac, imageIndexReadWrite);
            ac.Name = "AdminCheck" + GetAdminName(c);
            X1TreeView.SetImageSource(ac, imageIndexReadWrite);
            ac.Tag = stateReadWrite;
            ac.MouseLeftButtonDown += new MouseButtonEventHandler(HandleAdminCheckClick);
            AdminCheck.Add(ac);
        }

        /// <summary>
        /// Positions img over its control when the control's page is active and the control is
        /// visible, returning false otherwise. Stretch counts as Left or Top, and centred alignment
        /// throws. On the left, checkboxes and group boxes get the icon inside their right edge and
        /// other controls just past it: margin 10, width 120 and a 16 px icon give 114 or 130. The
        /// state is then refreshed from the logic, with no stored index meaning read-write.
        /// </summary>
        public bool AdjustAdminCheck(Image img, Page page, FrameworkElement c)
        {
            if (page != activePage)
            {
                return false;
            }

            if (!c.IsVisible)
            {
                return false;
            }

            img.HorizontalAlignment = c.HorizontalAlignment;
            if (img.HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                img.HorizontalAlignment = HorizontalAlignment.Left;
            }
            img.VerticalAlignment = c.VerticalAlignment;
            if (img.VerticalAlignment == VerticalAlignment.Stretch)
            {
                img.VerticalAlignment = VerticalAlignment.Top;
            }

            img.Width = img.Source.Width;
            img.Height = img.Source.Height;

            double leftMargin = 0;
            double rightMargin = 0;
            double topMargin;
            double bottomMargin;

            switch (img.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    if (c is CheckBox || c is GroupBox)
                    {
                        leftMargin = c.Margin.Left + c.ActualWidth - img.Source.Width;
                    }
                    else
                    {
                        leftMargin = c.Margin.Left + c.ActualWidth;
                    }
                    break;

                case HorizontalAlignment.Right:
                    if (c is CheckBox || c is GroupBox)
                    {
                        rightMargin = c.Margin.Right;
                    }
                    else
                    {
                        // Right-aligned controls other than checkboxes and group boxes have the
                        // icon width subtracted from their right margin.
                        rightMargin = c.Margin.Right - img.Source.Width;
                    }
                    break;

                case HorizontalAlignment.Center:
                default:
                    throw new Exception("Unsupported admin check image horizontal alignment");
            }

            topMargin = 0;
            bottomMargin = 0;
            switch (img.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    topMargin = c.Margin.Top;
                    break;
                case VerticalAlignment.Bottom:
                    // Bottom-aligned: the bottom margin is raised by the control height less the
                    // icon height, which lines the icon's top up with the control's top.
                    bottomMargin = c.Margin.Bottom + c.ActualHeight - img.Source.Height;
                    break;
                case VerticalAlignment.Center:
                default:
                    throw new Exception("Unsupported admin check image vertical alignment");
            }

            img.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);

            int checkState;
            int checkIndex = ToLogic.OptionsGetAdminCheckIndex(-1, ((AdminCheck)img).Id, out checkState);
            if (checkIndex == -1)
            {
                SetAdminCheckState(-1, (AdminCheck)img, stateReadWrite);
            }
            else
            {
                SetAdminCheckState(-1, (AdminCheck)img, -1);
            }
            return true;
        }

        private void HandleAdminAdjustTimer(Object Sender, EventArgs args)
        {
            // Repositions admin checks every 100 ms while admin mode keeps the timer running.
            AdminCheck.Adjust();
        }

        /// <summary>
        /// One-shot: it stops itself after a single AdminCheck.Update.
        /// </summary>
        private void HandleAdminUpdateTimer(Object Sender, EventArgs args)
        {
            AdminCheck.Update();
            adminUpdateTimer.Stop();
        }

        /// <summary>
        /// Admin mode only: refreshes every admin check on the active page from the logic.
        /// </summary>
        public void LoadOptionsVisibiltyChecksForCurrentNode()
        {
            if (!ToLogic.ParamAdminMode())
            {
                return;
            }

            LoadChecks(activePage);
        }

        /// <summary>
        /// Unlike LoadCheckStates, this also descends into Frame content, so sub-pages shown in a
        /// frame are covered. A check becomes read-write when the logic has no index for it;
        /// otherwise -1 is passed to SetAdminCheckState.
        /// </summary>
        private void LoadChecks(FrameworkElement p)
        {
            if (p is AdminCheck)
            {
                int checkState;
                int index = ToLogic.OptionsGetAdminCheckIndex(-1, ((AdminCheck)p).Id, out checkState);

                if (index == -1)
                {
                    SetAdminCheckState(-1, (AdminCheck)p, stateReadWrite);
                }
                else
                {
                    SetAdminCheckState(-1, (AdminCheck)p, -1);
                }
            }
            else if (p is Page)
            {
                LoadChecks((FrameworkElement)((Page)p).Content);
            }
            else if (p is Frame)
            {
                LoadChecks((FrameworkElement)((Frame)p).Content);
            }
            else if (p is GroupBox)
            {
                LoadChecks((FrameworkElement)((GroupBox)p).Content);
            }
            else if (p is Grid)
            {
                foreach (FrameworkElement child in ((Grid)p).Children)
                {
                    LoadChecks(child);
                }
            }
        }

        /// <summary>
        /// Inverse of GetAdminCheckStateIndex; any state other than hidden or read-only becomes
        /// "readwrite".
        /// </summary>
        private String GetAdminCheckStateName(int state)
        {
            if (state == stateHidden)
            {
                return "hidden";
            }
            else if (state == stateReadOnly)
            {
                return "readonly";
            }
            return "readwrite";
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Hidden" reads as readwrite.
        /// </summary>
        private int GetAdminCheckStateIndex(String stateName)
        {
            if (stateName == "hidden")
            {
                return stateHidden;
            }
            else if (stateName == "readonly")
            {
                return stateReadOnly;
            }
            return stateReadWrite;
        }

        /// <summary>
        /// Admin-mode mirror of LoadAdminVisibilityChecks: for each numbered node with a section it
        /// writes nodeState from the node's icon and the states of its page's checks, plus the
        /// scanner sub-pages, to the same data-path ini.
        /// </summary>
        private void SaveAdminVisibilityChecks()
        {
            if (!ToLogic.ParamAdminMode())
            {
                return;
            }

            foreach (X1TreeViewNode node in optionsTreeView.AllNodesList)
            {
                NodeData data = (NodeData)node.DataObject;
                if (data.index >= 0)
                {
                    String ini = ToLogic.GetDataPath() + "\\admin_setting_up_options.ini";

                    int menuId;
                    String section = ToLogic.OptionsGetSection(
                        data.index,
                        out menuId);

                    if (section != "")
                    {
                        this.StoreNodeState(ini, section, this.StateFromImageIndex(node.ImageIndex));

                        Page page = PageFromIndex(menuId);
                        if (page != null)
                        {
                            StoreCheckStates(ini, section, data, page);
                            if (page == scannerPage)
                            {
                                StoreCheckStates(ini, section, data, scannerPage.FilesPage);
                                StoreCheckStates(ini, section, data, scannerPage.LotusPage);
                                StoreCheckStates(ini, section, data, scannerPage.OutlookPage);
                            }
                        }
                    }
                }
            }
        }

        private void StoreNodeState(String ini, String sectionName, int state)
        {
            Utils.WriteIniString(ini, sectionName, "nodeState", GetAdminCheckStateName(state));
        }

        /// <summary>
        /// Asks the logic about each check under this node's index; no index (-1) is saved as
        /// readwrite, otherwise as the state returned by the call. Like the loader it does not
        /// enter Frame content.
        /// </summary>
        private void StoreCheckStates(String ini, String s, NodeData d, FrameworkElement p)
        {
            if (p is AdminCheck)
            {
                int checkState;
                int index = ToLogic.OptionsGetAdminCheckIndex(d.index, ((AdminCheck)p).Id, out checkState);
                int state;
                if (index == -1)
                {
                    state = stateReadWrite;
                }
                else
                {
                    state = checkState;
                }
                StoreCheckState(ini, s, ((AdminCheck)p).Name, state);
            }
            else if (p is Page)
            {
                StoreCheckStates(ini, s, d, (FrameworkElement)((Page)p).Content);
            }
            else if (p is GroupBox)
            {
                StoreCheckStates(ini, s, d, (FrameworkElement)((GroupBox)p).Content);
            }
            else if (p is Grid)
            {
                foreach (FrameworkElement child in ((Grid)p).Children)
                {
                    StoreCheckStates(ini, s, d, child);
                }
            }
        }

        private void StoreCheckState(String ini, String sectionName, String checkName, int state)
        {
            Utils.WriteIniString(ini, sectionName, GetAdminCheckIniNameFromCheckName(checkName), GetAdminCheckStateName(state));
        }

        /// <summary>
        /// Replaces the banner's inlines with a single italic run of the given text.
        /// </summary>
        private void SetBannerTitle(string text)
        {
            Italic it = new Italic();
            it.Inlines.Add(new Run(text));
            this.bannerTitle.Inlines.Clear();
            this.bannerTitle.Inlines.Add(it);
        }

        /// <summary>
        /// Sets the box with its handler suppressed; the finally block resets the guard even if a
        /// handler throws.
        /// </summary>
        private void SetStoreEmailBodiesCheck(bool isChecked)
        {
            ignoreStoreEmailBodiesCheckClicks = true;
            try
            {
                emailPage.emailCheckBox.IsChecked = isChecked;
            }
            finally
            {
                ignoreStoreEmailBodiesCheckClicks = false;
            }
        }

        /// <summary>
        /// Changing whether email bodies are stored requires clearing the indexes: only after
        /// confirmation are the indexes cleared and the new value sent, immediately rather than on
        /// Apply. Cancel puts the box back to its previous state through SetStoreEmailBodiesCheck.
        /// </summary>
        public void HandleEmailCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (ignoreStoreEmailBodiesCheckClicks)
            {
                return;
            }
            if (ConfirmIndexClear())
            {
                ToLogic.OptionsClearIndexes(false);
                ToLogic.OptionsStoreEmailBodies(emailPage.emailCheckBox.IsChecked == true);
            }
            else
            {
                SetStoreEmailBodiesCheck(emailPage.emailCheckBox.IsChecked == false);
            }
        }

        /// <summary>
        /// Finds the node whose icon was clicked and toggles it between hidden and read-write; a
        /// node showing the read-only icon is not changed. The result is saved only on Apply.
        /// </summary>
        private void HandleAdminCheckMouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs args)
        {
            if (!ToLogic.ParamAdminMode())
            {
                return;
            }

            Image img = (Image)sender;
            X1TreeViewNode node = null;
            foreach (X1TreeViewNode child in optionsTreeView.AllNodesList)
            {
                if (child.Img.Equals(img))
                {
                    node = child;
                    break;
                }
            }

            if (node == null)
            {
                return;
            }
            if (node.ImageIndex == imageIndexHidden)
            {
                node.ImageIndex = imageIndexReadWrite;
            }
            else if (node.ImageIndex == imageIndexReadWrite)
            {
                node.ImageIndex = imageIndexHidden;
            }
        }

        /// <summary>
        /// Compares the box with the stored value, read through the fifth out parameter into num3.
        /// When they are equal nothing happens, which also stops the handler when its own revert
        /// fires it again. Otherwise a warning is shown: OK writes setting 2 at once, Cancel
        /// restores the box from the stored value.
        /// </summary>
        public void HandleCjkCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            bool b1;
            bool b2;
            bool b3;
            int num1;
            int num2;
            int num3;

            ToLogic.OptionsGetIndexSettings(
                out b1,
                out b2,
                out b3,
                out num1,
                out num3,
                out num2);

            int num4 = indexingPage.cjkCheckBox.IsChecked == true ? 1 : 0;
            if (num3 == num4)
            {
                return;
            }

            // The message puts IDS_46 in front of IDS_48 with its first character removed,
            // followed by two more lines.
            String text = ToLogic.GetTranslatedText("IDS_48");
            text =
                ToLogic.GetTranslatedText("IDS_46") +
                text.Substring(1, text.Length - 1) + "\r\n" +
                ToLogic.GetTranslatedText("IDS_49") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_50");

            if (Utils.X1MessageDlg(text, ToLogic.GetTranslatedText("IDS_3000"), Utils.MB_OKCANCEL | Utils.MB_ICONWARNING) == Utils.IDOK)
            {
                ToLogic.OptionsSetIndexSetting(2, num4);
            }
            else
            {
                indexingPage.cjkCheckBox.IsChecked = num3 > 0;
            }
        }

        /// <summary>
        /// Same flow as the CJK box, with the fourth out parameter (the accent value) read into
        /// num3 and setting code 3.
        /// </summary>
        public void HandleIgnoreAccentsCheckBoxChecked(Object sender, RoutedEventArgs args)
        {
            bool b1;
            bool b2;
            bool b3;
            int num1;
            int num2;
            int num3;

            ToLogic.OptionsGetIndexSettings(
                out b1,
                out b2,
                out b3,
                out num3,
                out num1,
                out num2);

            int num4 = indexingPage.ignoreAccentsCheckBox.IsChecked == true ? 1 : 0;
            if (num3 == num4)
            {
                return;
            }

            String text = ToLogic.GetTranslatedText("IDS_48");
            text =
                ToLogic.GetTranslatedText("IDS_46") +
                text.Substring(1, text.Length - 1) + "\r\n" +
                ToLogic.GetTranslatedText("IDS_49") + "\r\n" +
                ToLogic.GetTranslatedText("IDS_50");

            if (Utils.X1MessageDlg(text, ToLogic.GetTranslatedText("IDS_3000"), Utils.MB_OKCANCEL | Utils.MB_ICONWARNING) == Utils.IDOK)
            {
                ToLogic.OptionsSetIndexSetting(3, num4);
            }
            else
            {
                indexingPage.ignoreAccentsCheckBox.IsChecked = num3 > 0;
            }
        }

        /// <summary>
        /// After the chosen file installs, the list is cleared and rebuilt by the logic through
        /// OptionsAddPlugin, given the new plugin's file name without its extension, then enabled
        /// with its first row selected.
        /// </summary>
        public void HandlePluginInstallButtonClick(object sender, RoutedEventArgs e)
        {
            String filter = "BELDAFEN Plugin Files (*.x1i)|*.x1i";
            String defExt = "x1i";

            String filename;

            if (Utils.ShowOpenDialog("", filter, defExt, "", false, out filename))
            {
                if (ToLogic.InstallPlugin(filename))
                {
                    String plugName = ExtractFileNameNoExt(filename);
                    if (pluginPage.pluginListBox.Items != null)
                    {
                        pluginPage.pluginListBox.Items.Clear();
                    }
                    ToLogic.OptionsSetupPluginList(plugName);
                    if (!pluginPage.pluginListBox.IsEnabled)
                    {
                        pluginPage.pluginListBox.IsEnabled = true;
                    }
                    if (pluginPage.pluginListBox.Items.Count > 0)
                    {
                        pluginPage.pluginListBox.SelectedItem = pluginPage.pluginListBox.Items[0];
                    }
                }
            }
        }

        String ExtractFileNameNoExt(String fn)
        {
            String fileName = System.IO.Path.GetFileName(fn);		// just the file name "foo.bar"

            // we could just return the first part of the file name, 'foo'. However, it's possible
            // for plugins to be named stuff like "Foo.bar.x1i", so we need to only lop off the ext
            String ext = System.IO.Path.GetExtension(fileName);		// the extension ".bar"
            String ret = fileName.Substring(0, fileName.Length - ext.Length);        // 'foo'
            return ret;
        }

        /// <summary>
        /// With no rows or no selection the details group is disabled and shows a fixed
        /// placeholder. Otherwise details come from OptionsCheckPlugin for the selected index; its
        /// result enables the source button, and the options button is enabled only when that
        /// result is true and the plugin is active.
        /// </summary>
        public void HandlePluginListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)pluginPage.pluginListBox.SelectedItem;
            if (pluginPage.pluginListBox.Items.Count == 0 || item == null)
            {
                pluginPage.pluginGroupBox.IsEnabled = false;
                pluginPage.namevalLabel.Content = "No plugin selected";
                pluginPage.descvalTextBlock.Text = "";
                pluginPage.vervalLabel.Content = "";
                return;
            }
            if (!pluginPage.pluginGroupBox.IsEnabled)
            {
                pluginPage.pluginGroupBox.IsEnabled = true;
            }
            pluginPage.UpdateButtons();

            int selected = pluginPage.pluginListBox.SelectedIndex;
            String name;
            String description;
            String version;
            bool active;

            pluginPage.sourceButton.IsEnabled = ToLogic.OptionsCheckPlugin(
                selected,
                out name,
                out description,
                out version,
                out active);

            pluginPage.namevalLabel.Content = name;
            pluginPage.descvalTextBlock.Text = description;
            pluginPage.vervalLabel.Content = version;

            if (pluginPage.sourceButton.IsEnabled)
            {
                pluginPage.optionsButton.IsEnabled = active;
            }
            else
            {
                pluginPage.optionsButton.IsEnabled = false;
            }

            ApplyAdminSettingsForActivePage();
        }

        private void HandlePluginListCheckChange(object sender, RoutedEventArgs e)
        {
            // We don't get the item that belongs to the check box with this event, so we
            // have to find it ourselves.
            if (null != sender)
            {
                foreach (ListBoxItem item in pluginPage.pluginListBox.Items)
                {
                    Grid g = (Grid)item.Content;
                    CheckBox cb = (CheckBox)g.Children[0];
                    if (cb == sender)
                    {
                        pluginPage.pluginListBox.SelectedItem = item;
                        break;
                    }
                }

                // Selecting the row first fires the selection handler, which refreshes the details
                // panel, and only then is the change recorded.
                HandleControlChanged(sender, e);
            }
        }

        /// <summary>
        /// Needs a selected row. After Yes and a successful uninstall, the node captioned with the
        /// row's Tag under indexingNode is removed, then the row, and the first remaining row is
        /// selected; a false uninstall leaves everything as it was.
        /// </summary>
        public void HandlePluginUninstallButtonClick(object sender, RoutedEventArgs e)
        {
            const String warningText2 = "IDS_1149";

            if (Utils.X1MessageDlg(ToLogic.GetTranslatedText(warningText2), ToLogic.GetTranslatedText("IDS_3000"), Utils.MB_YESNO | Utils.MB_ICONWARNING) == Utils.IDYES)
            {
                ListBoxItem item = (ListBoxItem)pluginPage.pluginListBox.SelectedItem;

                if (!ToLogic.UninstallPlugin((String)item.Tag))
                {
                    return;
                }

                // remove the node from the indexing container
                X1TreeViewNode node = FindNode(indexingNode, (String)item.Tag);
                if (node != null)
                {
                    node.Delete();
                }

                // remove the item from the install list
                pluginPage.pluginListBox.Items.Remove(item);

                if (pluginPage.pluginListBox.Items.Count > 0)
                {
                    pluginPage.pluginListBox.SelectedItem = pluginPage.pluginListBox.Items[0];
                }
            }
        }

        public void HandlePluginOptionsButtonClick(object sender, RoutedEventArgs e)
        {
            // Uses the list position as the plugin number passed to the logic.
            ToLogic.OptionsShowPluginPropertyPage(pluginPage.pluginListBox.SelectedIndex);
        }

        public void HandlePluginSourceButtonClick(object sender, RoutedEventArgs e)
        {
            // The plugin name comes from the logic by list position and is handed to the source
            // dialog.
            String pluginName = ToLogic.OptionsGetPluginInfo(pluginPage.pluginListBox.SelectedIndex);
            SelectSourceDialog.ShowSelectSourceDialog(pluginName, false);
        }

        /// <summary>
        /// Returns the ini key for a control: fixed names for the listed controls, otherwise the
        /// name built by MakeAdminName, throwing when that is empty. null maps to an empty name.
        /// </summary>
        private String GetAdminName(FrameworkElement c)
        {
            if (c == null)
            {
                return "";
            }

            if (c == basicPage.htmlCheckBox)
            {
                return "DisableHTMLImagesCheck";
            }
            if (c == basicPage.usageCheckBox)
            {
                return "UploadUsageCheck";
            }
            if (c == basicPage.crashCheckBox)
            {
                return "UploadCrashCheck";
            }
            if (c == basicPage.loadCheckBox)
            {
                return "LoadStartupCheck";
            }
            if (c == basicPage.systrayCheckBox)
            {
                return "IconInSystemTrayCheck";
            }
            if (c == basicPage.splashCheckBox)
            {
                return "ShowSplashScreenCheck";
            }
            if (c == basicPage.versionCheckBox)
            {
                return "VersionCheckCheck";
            }
            if (c == basicPage.betaCheckBox)
            {
                return "BetaCheckCheck";
            }
            if (c == basicPage.emailGroupBox)
            {
                return "GroupBox4";
            }
            if (c == basicPage.loggingGroupBox)
            {
                return "Logging";
            }
            if (c == basicPage.startupGroupBox)
            {
                return "GroupBox1";
            }
            if (c == basicPage.tabManageButton)
            {
                return "SetVisibleTabsButton";
            }
            if (c == displayPage.mediaCheckBox)
            {
                return "AutoPlayCheckBox";
            }
            if (c == displayPage.bannerCheckBox)
            {
                return "ShowBannerCheck";
            }
            if (c == displayPage.displayGroupBox)
            {
                return "GroupBox6";
            }
            if (c == indexingPage.minimizeCheckBox)
            {
                return "IndexMinimizedCheck";
            }
            if (c == indexingPage.batteryCheckBox)
            {
                return "IndexBatteryCheck";
            }
            if (c == indexingPage.changeButton)
            {
                return "StoreLocationButton";
            }
            if (c == indexingPage.clearButton)
            {
                return "ClearIndexesButton";
            }
            if (c == indexingPage.optionsGroupBox)
            {
                return "GroupBox2";
            }
            if (c == indexingPage.dirGroupBox)
            {
                return "GroupBox3";
            }
            if (c == indexingPage.priorityGroupBox)
            {
                return "PostponeGroupBox";
            }
            if (c == scannerPage.manualGroupBox)
            {
                return "GroupBox5";
            }
            if (c == scannerPage.manualButton)
            {
                return "ManualIndexButton";
            }
            if (c == scannerPage.scheduleGroupBox)
            {
                return "IndexScheduleGroup";
            }
            if (c == scannerPage.foldersButton)
            {
                return "SelectFoldersButton";
            }
            if (c == scannerPage.FilesPage.filesGroupBox)
            {
                return "FileOptionsGroup";
            }
            if (c == scannerPage.FilesPage.realtimeCheckBox)
            {
                return "realTimeCheckBox";
            }
            if (c == scannerPage.OutlookPage.outlookGroupBox)
            {
                return "OutlookOptionsGroup";
            }
            if (c == scannerPage.OutlookPage.ignorePublicCheckBox)
            {
                return "IgnorePublicCheckBox";
            }
            if (c == scannerPage.OutlookPage.ignoreAdditionalCheckBox)
            {
                return "IgnoreOtherMailboxesCheckBox";
            }
            if (c == scannerPage.OutlookPage.realtimeCheckBox)
            {
                return "OutlookRTICheck";
            }
            if (c == scannerPage.LotusPage.passwordButton)
            {
                return "SetLotusPasswordButton";
            }
            if (c == emailPage.emailCheckBox)
            {
                return "StoreEmailBodiesCheck";
            }
            if (c == emailPage.emailGroupBox)
            {
                return "GroupBox10";
            }
            if (c == shortcutPage.treeView)
            {
                return "SearchesTree";
            }
            if (c == shortcutPage.searchGroupBox)
            {
                return "GroupBox8";
            }
            if (c == shortcutPage.launchGroupBox)
            {
                return "GroupBox9";
            }
            if (c == searchingPage.highlightCheckBox)
            {
                return "HighlightCheck";
            }
            if (c == searchingPage.scrollCheckBox)
            {
                return "AutoScrollCheck";
            }
            if (c == searchingPage.carryoverCheckBox)
            {
                return "CarryOverCheck";
            }
            if (c == searchingPage.searchingGroupBox)
            {
                return "Searching";
            }
            if (c == searchingPage.carryoverGroupBox)
            {
                return "CarryOverGroup";
            }
            if (c == pluginPage.optionsButton)
            {
                return "OptionsButton";
            }
            if (c == pluginPage.sourceButton)
            {
                return "SelectSourcesButton";
            }
            if (c == pluginPage.uninstallButton)
            {
                return "UninstallButton";
            }
            if (c == pluginPage.pluginListBox)
            {
                return "PluginList";
            }
            if (c == pluginPage.pluginGroupBox)
            {
                return "PluginDetailsGroupBox";
            }
            if (c == pluginPage.installButton)
            {
                return "InstallNewPluginButton";
            }

            String ret = MakeAdminName(c);
            if (ret == "")
            {
                throw new Exception("Unable to find admin name for control: " + c.Name);
            }
            return ret;
        }

        /// <summary>
        /// Concatenates, from the outside in, the Page title and the Name of each ancestor down to
        /// the control; optionsFrame or a missing parent ends the chain with an empty string. A box
        /// named b in grid g on a page titled T gives "Tgb", and unnamed ancestors add nothing.
        /// </summary>
        private String MakeAdminName(FrameworkElement c)
        {
            if (c == null || c == optionsFrame)
            {
                return "";
            }
            else if (c is Page)
            {
                return ((Page)c).Title;
            }
            else
            {
                return MakeAdminName((FrameworkElement)c.Parent) + c.Name;
            }
        }

        /// <summary>
        /// True only for the active page when the selected node has an index of 0 or more, so
        /// plugin nodes and other pages get no admin checks.
        /// </summary>
        public bool AllowAdminChecksForPage(Page page)
        {
            if (page == activePage)
            {
                X1TreeViewNode node = optionsTreeView.SelectedNode;
                if (node != null)
                {
                    NodeData data = (NodeData)node.DataObject;
                    if (data.index >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
