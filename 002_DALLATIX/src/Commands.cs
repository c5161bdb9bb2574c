/*
 * Builds the application's routed commands once, binds each one to a handler on the main window,
 * and exposes them through static properties. Initialize creates the shared key list and the menu
 * list, then the single instance, whose constructor calls CreateCommand for every command.
 * CreateCommand attaches an optional key gesture, adds a CommandBinding to App.MainForm, and
 * records any key used with exactly Ctrl+Shift. The saved-search shortcuts on Ctrl+Shift plus a
 * digit or letter are created last, so they can skip keys already recorded, and
 * GetNextCtrlShiftKey lets other code walk those recorded keys. Some commands exist only when a
 * feature state, an ini flag, a file or the tags feature allows them. The handlers forward to
 * ToLogic, dialogs or the main window, and most of them mark the event handled.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using System.Windows.Controls;
using System.Windows.Input;

namespace DALLATIX {
	/// <summary>
	/// Holds one instance, created by Initialize, whose fields carry the commands. The static
	/// properties read through that instance, so none of them can be used before Initialize has
	/// run.
	/// </summary>
	public class Commands {

		#region Private fields

		/// <summary>
		/// Passed as the style argument of Utils.X1MessageDlg for the information prompts shown by
		/// the content export and report handlers.
		/// </summary>
		private const uint MB_ICONINFORMATION = 0x40;

		/// <summary>
		/// The single instance built by Initialize. Every command property dereferences it.
		/// </summary>
		private static Commands commands;
		/// <summary>
		/// Keys that non-saved-search commands bind with exactly Ctrl+Shift. CreateCommand fills it
		/// during construction. The saved-search loops read it to skip taken keys, and
		/// GetNextCtrlShiftKey walks it.
		/// </summary>
		private static List<Key> ctrlShiftKeys;
		/// <summary>
		/// Commands in the order the constructor added them, exposed through MenuCommands. Only
		/// commands that are explicitly added appear, so the PSA commands, help, rename, applyTags
		/// and the saved searches are not in it.
		/// </summary>
		private static List<X1RoutedCommand> menuCommands;

		/// <summary>
		/// Holds 36 slots. Indexes 0–9 are Ctrl+Shift+0–9 and indexes 10–35 are Ctrl+Shift+A–Z. A
		/// slot stays null when another Ctrl+Shift command already uses its key.
		/// </summary>
		private X1RoutedCommand[] savedSearch;
		/// <summary>
		/// Holds five slots, which are filled only when the AllowForcedCrashes ini flag is true.
		/// Otherwise every entry stays null.
		/// </summary>
		private X1RoutedCommand[] forcedCrash;
		private X1RoutedCommand open;
		private X1RoutedCommand print;
		private X1RoutedCommand reply;
		private X1RoutedCommand replyToAll;
		private X1RoutedCommand forward;
		private X1RoutedCommand viewFolder;
		private X1RoutedCommand moveToFolder;
		private X1RoutedCommand newItem;
		private X1RoutedCommand markRead;
		private X1RoutedCommand markUnread;
		private X1RoutedCommand newMeeting;
		private X1RoutedCommand newTaskRequest;
		private X1RoutedCommand markComplete;
		private X1RoutedCommand help;
		private X1RoutedCommand saveSearch;
		private X1RoutedCommand saveSearchAs;
		private X1RoutedCommand openSelectedItems;
		private X1RoutedCommand clear;
		private X1RoutedCommand rename;
		private X1RoutedCommand openSearch;
		private X1RoutedCommand export;
		private X1RoutedCommand exit;
		private X1RoutedCommand cut;
		private X1RoutedCommand copy;
		private X1RoutedCommand paste;
		private X1RoutedCommand selectAll;
		private X1RoutedCommand showSearchesPane;
		private X1RoutedCommand showStatusPane;
		private X1RoutedCommand showRefineSearch;
		private X1RoutedCommand showPreviewRight;
		private X1RoutedCommand showPreviewBottom;
		private X1RoutedCommand hidePreviewPane;
		private X1RoutedCommand showStatusBar;
		private X1RoutedCommand highlightSearchTerms;
		private X1RoutedCommand federate;
		private X1RoutedCommand showColumnChooser;
		private X1RoutedCommand selectSources;
		private X1RoutedCommand showOptions;
		private X1RoutedCommand reportBug;
		private X1RoutedCommand getSupport;
		private X1RoutedCommand suggestFeature;
		private X1RoutedCommand tellAFriend;
		private X1RoutedCommand register;
		private X1RoutedCommand viewReleaseNotes;
		private X1RoutedCommand deskbarHelp;
		private X1RoutedCommand about;
		private X1RoutedCommand searchYahoo;
		/// <summary>
		/// Stays null unless the fSearchLogging feature state was enabled at construction. The same
		/// holds for showSearchSessions.
		/// </summary>
		private X1RoutedCommand searchSession;
		private X1RoutedCommand showSearchSessions;
		/// <summary>
		/// Stays null unless fQueryReporting was enabled. contentExport below also needs its own
		/// feature state and the export executable.
		/// </summary>
		private X1RoutedCommand report;
		private X1RoutedCommand contentExport;
		private X1RoutedCommand federatorSearch;
		private X1RoutedCommand fileProperties;
		private X1RoutedCommand scheduleMeeting;
		private X1RoutedCommand annotate;
		/// <summary>
		/// Together with applyTags, this is created only when Tags.Enabled was true at
		/// construction.
		/// </summary>
		private X1RoutedCommand restoreTags;
		private X1RoutedCommand applyTags;
		private X1RoutedCommand sendSearchByEmail;
		private X1RoutedCommand checkForUpdates;

		#endregion


		#region Public properties

		/// <summary>
		/// Returns the list itself rather than a copy, so callers see the constructor's insertion
		/// order and any later changes to the list.
		/// </summary>
		public static List<X1RoutedCommand> MenuCommands {
			get { return menuCommands; }
		}
        /// <summary>
        /// Each property below reads a field of the single instance, so calling one before
        /// Initialize throws a NullReferenceException. The feature-gated properties return null
        /// when their command was not created.
        /// </summary>
        public static X1RoutedCommand Open {
            get { return commands.open; }
        }
        public static X1RoutedCommand Print {
            get { return commands.print; }
        }
        public static X1RoutedCommand Reply {
            get { return commands.reply; }
        }
        public static X1RoutedCommand ReplyToAll {
            get { return commands.replyToAll; }
        }
        public static X1RoutedCommand Forward {
            get { return commands.forward; }
        }
        public static X1RoutedCommand ViewFolder {
            get { return commands.viewFolder; }
        }
        public static X1RoutedCommand MoveToFolder {
            get { return commands.moveToFolder; }
        }
        public static X1RoutedCommand NewItem {
            get { return commands.newItem; }
        }
        public static X1RoutedCommand MarkRead {
            get { return commands.markRead; }
        }
        public static X1RoutedCommand MarkUnread {
            get { return commands.markUnread; }
        }
        public static X1RoutedCommand NewMeeting {
            get { return commands.newMeeting; }
        }
        public static X1RoutedCommand NewTaskRequest {
            get { return commands.newTaskRequest; }
        }
        public static X1RoutedCommand MarkComplete {
            get { return commands.markComplete; }
        }
        /// <summary>
        /// Bound to F1 with no modifier. Its handler always marks the event handled after asking
        /// ToLogic to handle the help click.
        /// </summary>
        public static X1RoutedCommand Help {
            get { return commands.help; }
        }

        /// <summary>
        /// Ctrl+S. SaveSearchCanExecute enables it only while App.MainForm.allowSaveSearch is true.
        /// </summary>
        public static X1RoutedCommand SaveSearch {
            get { return commands.saveSearch; }
        }
        public static X1RoutedCommand SaveSearchAs {
            get { return commands.saveSearchAs; }
        }
        public static X1RoutedCommand OpenSelectedItems {
            get { return commands.openSelectedItems; }
        }
        public static X1RoutedCommand Clear {
            get { return commands.clear; }
        }
        /// <summary>
        /// F2. The handler acts only when the selected tree node passes the rename checks in
        /// RenameExecuted.
        /// </summary>
        public static X1RoutedCommand Rename {
            get { return commands.rename; }
        }
        public static X1RoutedCommand OpenSearch {
            get { return commands.openSearch; }
        }
        public static X1RoutedCommand Export {
            get { return commands.export; }
        }
        public static X1RoutedCommand Exit {
            get { return commands.exit; }
        }

        /// <summary>
        /// The four clipboard commands reuse the gestures of the matching built-in
        /// ApplicationCommands and forward execution to them for the element that raised the event.
        /// </summary>
        public static X1RoutedCommand Cut {
            get { return commands.cut; }
        }
        public static X1RoutedCommand Copy {
            get { return commands.copy; }
        }
        public static X1RoutedCommand Paste {
            get { return commands.paste; }
        }
        public static X1RoutedCommand SelectAll {
            get { return commands.selectAll; }
        }

        public static X1RoutedCommand ShowSearchesPane {
            get { return commands.showSearchesPane; }
        }
        public static X1RoutedCommand ShowStatusPane {
            get { return commands.showStatusPane; }
        }
        public static X1RoutedCommand ShowRefineSearch {
            get { return commands.showRefineSearch; }
        }
        public static X1RoutedCommand ShowPreviewRight {
            get { return commands.showPreviewRight; }
        }
        public static X1RoutedCommand ShowPreviewBottom {
            get { return commands.showPreviewBottom; }
        }
        public static X1RoutedCommand HidePreviewPane {
            get { return commands.hidePreviewPane; }
        }
        public static X1RoutedCommand ShowStatusBar {
            get { return commands.showStatusBar; }
        }
        public static X1RoutedCommand HighlightSearchTerms {
            get { return commands.highlightSearchTerms; }
        }
        /// <summary>
        /// Executable only when the selected tree node is a search that ToLogic.SearchCanFederate
        /// accepts.
        /// </summary>
        public static X1RoutedCommand Federate {
            get { return commands.federate; }
        }
        public static X1RoutedCommand ShowColumnChooser {
            get { return commands.showColumnChooser; }
        }
        public static X1RoutedCommand SelectSources {
            get { return commands.selectSources; }
        }
        public static X1RoutedCommand ShowOptions {
            get { return commands.showOptions; }
        }

        public static X1RoutedCommand ReportBug {
            get { return commands.reportBug; }
        }
        public static X1RoutedCommand GetSupport {
            get { return commands.getSupport; }
        }
        public static X1RoutedCommand SuggestFeature {
            get { return commands.suggestFeature; }
        }
        public static X1RoutedCommand TellAFriend {
            get { return commands.tellAFriend; }
        }
        public static X1RoutedCommand Register {
            get { return commands.register; }
        }
        public static X1RoutedCommand ViewReleaseNotes {
            get { return commands.viewReleaseNotes; }
        }
        public static X1RoutedCommand CheckForUpdates {
            get { return commands.checkForUpdates; }
        }
        public static X1RoutedCommand DeskbarHelp {
            get { return commands.deskbarHelp; }
        }
        public static X1RoutedCommand About {
            get { return commands.about; }
        }

        public static X1RoutedCommand SearchYahoo {
            get { return commands.searchYahoo; }
        }
        /// <summary>
        /// Null unless fSearchLogging was enabled at construction. ShowSearchSessions below follows
        /// the same rule.
        /// </summary>
        public static X1RoutedCommand SearchSession {
            get { return commands.searchSession; }
        }
        public static X1RoutedCommand ShowSearchSessions {
            get { return commands.showSearchSessions; }
        }

        /// <summary>
        /// Null unless the fQueryReporting feature state was "fsEnabled" at construction.
        /// </summary>
        public static X1RoutedCommand Report {
            get { return commands.report; }
        }
        /// <summary>
        /// Null unless fContentExport was enabled and X1ContentExport.exe existed in the
        /// executable's folder at construction.
        /// </summary>
        public static X1RoutedCommand ContentExport {
            get { return commands.contentExport; }
        }

        /// <summary>
        /// Its CanExecute handler returns the command's own Enabled property, so whatever sets
        /// Enabled on this command decides whether it can run.
        /// </summary>
        public static X1RoutedCommand FederatorSearch {
            get { return commands.federatorSearch; }
        }

        public static X1RoutedCommand FileProperties {
            get { return commands.fileProperties; }
        }
        public static X1RoutedCommand ScheduleMeeting {
            get { return commands.scheduleMeeting; }
        }
        public static X1RoutedCommand Annotate {
            get { return commands.annotate; }
        }

        /// <summary>
        /// Null, together with ApplyTags, when Tags.Enabled was false at construction.
        /// </summary>
        public static X1RoutedCommand RestoreTags {
            get { return commands.restoreTags; }
        }
        public static X1RoutedCommand ApplyTags {
            get { return commands.applyTags; }
        }

        public static X1RoutedCommand SendSearchByEmail {
            get { return commands.sendSearchByEmail; }
        }
		#endregion


		#region Public static methods

		/// <summary>
		/// Must run after App.MainForm exists, because construction adds bindings to its
		/// CommandBindings. The two lists are created before the instance because the constructor
		/// fills both of them.
		/// </summary>
		public static void Initialize() {

			ctrlShiftKeys = new List<Key>();
			menuCommands = new List<X1RoutedCommand>();

			commands = new Commands();
		}

		#endregion


		#region Constructor

		/// <summary>
		/// Creates the commands in a fixed order. Every non-saved-search Ctrl+Shift command must be
		/// created before the saved-search region at the end, because that region consults
		/// ctrlShiftKeys to avoid reusing a key.
		/// </summary>
		private Commands() {

            #region Development tools commands
            forcedCrash = new X1RoutedCommand[5];
			
			int n = 0;
			// false is passed as the default, and with the flag off no forced-crash command is
			// created.
			if( ToLogic.ReadIniBool( "General", "AllowForcedCrashes", false ) ) {
				// Binds Ctrl+Alt+Shift+1 through 5, with n running 0–4 alongside. For example,
				// Key.D3 gets the name ForcedCrash3Command and tag 3. These gestures include Alt,
				// so CreateCommand does not record them in ctrlShiftKeys.
				for( Key i = Key.D1; i <= Key.D5; ++i ) {
					forcedCrash[n] = CreateCommand( "ForcedCrash" + (n+1) + "Command", i, ModifierKeys.Alt|ModifierKeys.Control|ModifierKeys.Shift, new ExecutedRoutedEventHandler(ForcedCrashExecuted), null, n+1, "" );
					++n;
				}
			}
			#endregion

            #region Primary Shared Actions (PSA)
            // Open uses OpenCanExecute, which follows Actions.OpenItemButton.IsEnabled. The other
            // PSA commands pass a null CanExecute handler, and a WPF CommandBinding without one
            // reports its command as executable. Every PSA command shares PSAExecuted.
            open = CreateCommand( "PSAOpenCommand", Key.O, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), new CanExecuteRoutedEventHandler(OpenCanExecute), null, "" );
            print = CreateCommand( "PSAPrintCommand", Key.P, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
            reply = CreateCommand( "PSAReplyCommand", Key.R, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
            // ReplyToAll, MoveToFolder, NewMeeting and NewTaskRequest use exactly Ctrl+Shift. So
            // R, V, W and U enter ctrlShiftKeys here, and the saved-search loop later skips them.
            replyToAll = CreateCommand( "PSAReplyToAllCommand", Key.R, ModifierKeys.Control|ModifierKeys.Shift, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
            forward = CreateCommand( "PSAForwardCommand", Key.F, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
            viewFolder = CreateCommand( "PSAViewFolderCommand", Key.G, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			moveToFolder = CreateCommand( "PSAMoveToFolderCommand", Key.V, ModifierKeys.Control|ModifierKeys.Shift, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			newItem = CreateCommand( "PSANewItemCommand", Key.N, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			markRead = CreateCommand( "PSAMarkReadCommand", Key.Q, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			markUnread = CreateCommand( "PSAMarkUnreadCommand", Key.U, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			newMeeting = CreateCommand( "PSANewMeetingCommand", Key.W, ModifierKeys.Control|ModifierKeys.Shift, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			newTaskRequest = CreateCommand( "PSANewTaskRequestCommand", Key.U, ModifierKeys.Control|ModifierKeys.Shift, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			markComplete = CreateCommand( "PSAMarkCompleteCommand", Key.M, ModifierKeys.Control, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "" );
			#endregion

			#region BELDAFEN commands
			// F1 still gets a gesture with ModifierKeys.None, because only Key.None suppresses the
			// gesture.
			help = CreateCommand( "HelpMenuItem", Key.F1, ModifierKeys.None, new ExecutedRoutedEventHandler(HelpExecuted), null, null, "" );

            // The last argument is the icon name handed to X1RoutedCommand. Commands created with
            // Key.None below get an empty gesture collection and no shortcut.
            saveSearch = CreateCommand("SaveSearch1", Key.S, ModifierKeys.Control, new ExecutedRoutedEventHandler(SaveSearchExecuted), new CanExecuteRoutedEventHandler(SaveSearchCanExecute), null, "Save");
            menuCommands.Add(saveSearch);
            saveSearchAs = CreateCommand("SaveSearchAsButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(SaveSearchAsExecuted), null, null, "saveas");
            menuCommands.Add(saveSearchAs);
            // Shares OpenCanExecute with Open, so both commands follow the same button state.
            openSelectedItems = CreateCommand("OpenSelectedItemsButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(OpenSelectedItemsExecuted), new CanExecuteRoutedEventHandler(OpenCanExecute), null, "");
            menuCommands.Add(openSelectedItems);
            // The two trailing flags are isCheckable (false) and beginGroup (true). The shorter
            // overloads default both flags to false.
            clear = CreateCommand("ClearButton", Key.K, ModifierKeys.Control, new ExecutedRoutedEventHandler(ClearExecuted), null, null, "clear", false, true);
            menuCommands.Add(clear);
            // Rename is bound to F2 but is not added to menuCommands.
            rename = CreateCommand("RenameCommand", Key.F2, ModifierKeys.None, new ExecutedRoutedEventHandler(RenameExecuted), null, null, "");
            openSearch = CreateCommand("OpenSearchButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(OpenSearchExecuted), null, null, "");
            menuCommands.Add(openSearch);
            export = CreateCommand("ExportButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ExportExecuted), null, null, "Export", false, true);
            menuCommands.Add(export);

            exit = CreateCommand("Exit1", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ExitExecuted), null, null, "", false, true);
            menuCommands.Add(exit);
            #endregion

            #region Clipboard commands
            // This overload takes the built-in command's whole gesture collection instead of one
            // key. It passes no tag, no icon and false for both flags, and it never touches
            // ctrlShiftKeys.
            cut = CreateCommand("CutButton", ApplicationCommands.Cut.InputGestures, new ExecutedRoutedEventHandler(CutExecuted), new CanExecuteRoutedEventHandler(CutCanExecute));
            menuCommands.Add(cut);
            copy = CreateCommand("CopyButton", ApplicationCommands.Copy.InputGestures, new ExecutedRoutedEventHandler(CopyExecuted), new CanExecuteRoutedEventHandler(CopyCanExecute));
            menuCommands.Add(copy);
            paste = CreateCommand("PasteButton", ApplicationCommands.Paste.InputGestures, new ExecutedRoutedEventHandler(PasteExecuted), new CanExecuteRoutedEventHandler(PasteCanExecute));
            menuCommands.Add(paste);
            selectAll = CreateCommand("SelectAllButton", ApplicationCommands.SelectAll.InputGestures, new ExecutedRoutedEventHandler(SelectAllExecuted), new CanExecuteRoutedEventHandler(SelectAllCanExecute));
            menuCommands.Add(selectAll);
            #endregion

            #region layout commands
            // The layout commands pass isCheckable as true. Their handlers only toggle or switch
            // the layout and set no checked state themselves.
            showSearchesPane = CreateCommand("SearchesPaneVisibleMenu", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowSearchesPaneExecuted), null, null, "", true);
            menuCommands.Add(showSearchesPane);
			showStatusPane = CreateCommand("SearchResultsStatus1", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowStatusPaneExecuted), null, null, "", true);
			menuCommands.Add(showStatusPane);
			showRefineSearch = CreateCommand("RefineSearchButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowRefineSearchExecuted), null, null, "", true);
			menuCommands.Add(showRefineSearch);
			showPreviewRight = CreateCommand("Right1", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowPreviewRightExecuted), null, null, "", true);
			menuCommands.Add(showPreviewRight);
			showPreviewBottom = CreateCommand("Bottom1", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowPreviewBottomExecuted), null, null, "", true);
			menuCommands.Add(showPreviewBottom);
			hidePreviewPane = CreateCommand("ViewPaneOffButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(HidePreviewPaneExecuted), null, null, "", true);
			menuCommands.Add(hidePreviewPane);
			// The status bar toggle is both checkable and starts a group.
			showStatusBar = CreateCommand("ToggleStatusVisibility", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowStatusBarExecuted), null, null, "", true, true);
			menuCommands.Add(showStatusBar);
			#endregion

            #region Search options commands
            highlightSearchTerms = CreateCommand("HighlightResultsButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(HighlightSearchTermsExecuted), null, null, "", true);
            menuCommands.Add(highlightSearchTerms);
            // Enabled through FederateCanExecute, which looks at the selected search node.
            federate = CreateCommand("MakeFederatingSearchButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(FederateExecuted), new CanExecuteRoutedEventHandler(FederateCanExecute), null, "");
            menuCommands.Add(federate);
            showColumnChooser = CreateCommand("LayoutButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowColumnChooserExecuted), null, null, "");
            menuCommands.Add(showColumnChooser);
            // Enabled only while ToLogic.IsSelectSourceFeatureEnabled returns true.
            selectSources = CreateCommand("SelectSourcesButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(SelectSourcesExecuted), new CanExecuteRoutedEventHandler(SelectSourcesCanExecute), null, "");
            menuCommands.Add(selectSources);
            showOptions = CreateCommand("Options1", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowOptionsExecuted), null, null, "", false, true);
            menuCommands.Add(showOptions);
			#endregion

            #region Tools
            reportBug = CreateCommand("ReportABugMenuItem", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ReportBugExecuted), null, null, "", false, true);
            menuCommands.Add(reportBug);
            getSupport = CreateCommand("EmailCustomerServiceMenuItem", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(GetSupportExecuted), null, null, "");
            menuCommands.Add(getSupport);
            suggestFeature = CreateCommand("SuggestAFeatureMenuItem", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(SuggestFeatureExecuted), null, null, "", false, true);
            menuCommands.Add(suggestFeature);
            tellAFriend = CreateCommand("TellAFriendMenuItem", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(TellAFriendExecuted), null, null, "");
            menuCommands.Add(tellAFriend);
            register = CreateCommand("RegisterMenuButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(RegisterExecuted), null, null, "", false, true);
            menuCommands.Add(register);
            viewReleaseNotes = CreateCommand("ReleaseNotesButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ViewReleaseNotesExecuted), null, null, "");
            menuCommands.Add(viewReleaseNotes);
            checkForUpdates = CreateCommand("CheckForUpdatesButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(CheckForUpdatesExecuted), null, null, "");
            menuCommands.Add(checkForUpdates);
            deskbarHelp = CreateCommand("X1Deskbar1", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(DeskbarHelpExecuted), null, null, "", false, true);
            menuCommands.Add(deskbarHelp);
            about = CreateCommand("AboutX1Button", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(AboutExecuted), null, null, "", false, true);
            menuCommands.Add(about);
            #endregion

            #region Search History
            // The tooltip is assigned after creation from a translated text key, because
            // CreateCommand has no tooltip parameter.
            searchYahoo = CreateCommand("yodelSearchButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(SearchYahooExecuted), null, null, "yahoo", false, true);
			searchYahoo.ToolTip = ToLogic.GetTranslatedText( "Hint_yodelSearchButton" );
			menuCommands.Add(searchYahoo);

			// Only the exact state string "fsEnabled" turns this on. Both search-session commands
			// are then created and listed; otherwise both fields stay null.
			if( ToLogic.GetFeatureState( "fSearchLogging" ) == "fsEnabled" ) {
				searchSession = CreateCommand("searchSessionButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(SearchSessionExecuted), null, null, "SearchSession", false, true);
				searchSession.ToolTip = ToLogic.GetTranslatedText( "Hint_searchSessionButton" );
				menuCommands.Add(searchSession);

				showSearchSessions = CreateCommand("searchSessions", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ShowSearchSessionsExecuted), null, null, "SearchSession", false, false);
				showSearchSessions.ToolTip = ToLogic.GetTranslatedText( "Hint_showSearchSessions" );
				menuCommands.Add(showSearchSessions);
			}
			#endregion

            #region Content Export
            // The report command and its CanExecute handler exist only when the fQueryReporting
            // state is exactly "fsEnabled".
            if (ToLogic.GetFeatureState("fQueryReporting") == "fsEnabled") {
                report = CreateCommand("reportButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ReportExecuted), new CanExecuteRoutedEventHandler(ReportCanExecute), null, "Report", false, true);
                menuCommands.Add(report);
            }

            // Both conditions must hold. Because && short-circuits, the file check runs only when
            // the feature is enabled, and the executable is looked up directly under the path that
            // ToLogic.GetExePath returns.
            if (ToLogic.GetFeatureState("fContentExport") == "fsEnabled" && 
                File.Exists( ToLogic.GetExePath() + "\\X1ContentExport.exe" ) ) {
                contentExport = CreateCommand("contentExportButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ContentExportExecuted), new CanExecuteRoutedEventHandler(ContentExportCanExecute), null, "ContentExport", false, true);
                menuCommands.Add(contentExport);
            }
            #endregion

            #region Federator Search
            federatorSearch = CreateCommand("FederatorSearchButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(FederatorSearchExecuted), new CanExecuteRoutedEventHandler(FederatorSearchCanExecute), null, "search");
            menuCommands.Add(federatorSearch);
            #endregion

            #region Messages
            // fileProperties, scheduleMeeting and annotate below go through PSAExecuted like the
            // PSA commands. They have no gesture and are not added to menuCommands.
            fileProperties = CreateCommand("FileProperitesButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "");
            scheduleMeeting = CreateCommand("ScheduleMeetingButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "");
            #endregion

            #region Tags
            // Both tag commands are created only when tags are enabled. Of the two, only
            // restoreTags is added to menuCommands.
            if (Tags.Enabled) {
                restoreTags = CreateCommand("RestoreTagsButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(RestoreTagsExecuted), new CanExecuteRoutedEventHandler(RestoreTagsCanExecute), null, "", false, false);
                menuCommands.Add(restoreTags);
                applyTags = CreateCommand("ApplyTagsButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(ApplyTagsExecuted), new CanExecuteRoutedEventHandler(ApplyTagsCanExecute), null, "Tag");
            }
            annotate = CreateCommand("AnnotateButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(PSAExecuted), null, null, "");
            #endregion

            #region Sharing
            sendSearchByEmail = CreateCommand("SendSearchByEmailButton", Key.None, ModifierKeys.None, new ExecutedRoutedEventHandler(SendSearchByEmailExecuted), null, null, "SendFile");
            menuCommands.Add(sendSearchByEmail);
            #endregion

            #region Saved Searches ctrl+shift+0-9,a-z
            // Created last so that ctrlShiftKeys already holds every other Ctrl+Shift key.
            savedSearch = new X1RoutedCommand[36];

			#region savedSearch[0-9]
			n = 0;
			// Relies on Key.D0 through Key.D9 being consecutive values in the WPF Key enum.
			for( Key i = Key.D0; i <= Key.D9; ++i ) {
                // IndexOf returns -1 when no other command uses the key. A taken key leaves its
                // slot null.
                if( ctrlShiftKeys.IndexOf( i ) < 0 ) {
					// The tag is 48 plus the digit offset; for example, Key.D7 gives 55. The name
					// is built from the enum name, such as SavedSearchD7Command, which
					// CreateCommand recognises, so the key is not added to ctrlShiftKeys.
					savedSearch[n] = CreateCommand( "SavedSearch" + i + "Command", i, ModifierKeys.Control|ModifierKeys.Shift, new ExecutedRoutedEventHandler(SavedSearchExecuted), null, 48+(int)i-(int)Key.D0, "" );
				}
				// n advances even for a skipped key, so each slot index stays tied to its key and
				// Ctrl+Shift+A is always slot 10.
				++n;
			}
            #endregion

            #region savedSearch[10-35]
            // Relies on Key.A through Key.Z being consecutive in the Key enum, and continues n
            // from 10.
            for (Key i = Key.A; i <= Key.Z; ++i)
            {
                if (ctrlShiftKeys.IndexOf(i) < 0)
                {
                    // The tag is 65 plus the letter offset; for example, Key.C gives 67. Because
                    // R, U, V and W are already taken by PSA commands, slots 27, 30, 31 and 32
                    // stay null.
                    savedSearch[n] = CreateCommand("SavedSearch" + i + "Command", i, ModifierKeys.Control | ModifierKeys.Shift, new ExecutedRoutedEventHandler(SavedSearchExecuted), null, 65 + (int)i - (int)Key.A, "");
				}
				++n;
			}
            #endregion
            #endregion
        }
        #endregion


		#region Private methods

		/// <summary>
		/// Builds a command with at most one key gesture, records its key when the modifiers are
		/// exactly Ctrl+Shift, and binds it to the main window so that the executed and canExecute
		/// handlers run when the command is routed there.
		/// </summary>
		private static X1RoutedCommand CreateCommand( string name, Key key, ModifierKeys mod, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, object tag, string iconName, bool isCheckable, bool beginGroup ) {

			InputGestureCollection gestures = new InputGestureCollection();
			// With Key.None the collection stays empty, so the command has no keyboard shortcut
			// and the modifier is ignored.
			if( key != Key.None ) {
				gestures.Add( new KeyGesture( key, mod ) );
			}
			X1RoutedCommand command = new X1RoutedCommand(name, gestures, tag, iconName, isCheckable, beginGroup);

			// Equality with Ctrl|Shift is exact, so Ctrl+Alt+Shift does not match. The name test
			// excludes the saved-search commands themselves: for Key.Q it compares against
			// "SavedSearchQCommand", so only saved-search names skip recording.
			if( mod == (ModifierKeys.Control|ModifierKeys.Shift) && name != "SavedSearch" + key + "Command" ) {
				ctrlShiftKeys.Add( key );
			}

			// The binding lives on App.MainForm, so App.MainForm must already exist when the
			// constructor runs.
			App.MainForm.CommandBindings.Add( new CommandBinding( command, executed, canExecute ) );

			return command;
		}

        /// <summary>
        /// Used for the clipboard commands. It binds the same way as the main overload but never
        /// records keys in ctrlShiftKeys.
        /// </summary>
        private static X1RoutedCommand CreateCommand(string name, InputGestureCollection inputGestures,
                                                     ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
        {
            X1RoutedCommand command = new X1RoutedCommand( name, inputGestures, null, "", false, false );

            App.MainForm.CommandBindings.Add(new CommandBinding(command, executed, canExecute));

            return command;
        }
        /// <summary>
        /// Defaults isCheckable and beginGroup to false.
        /// </summary>
        private static X1RoutedCommand CreateCommand( string name, Key key, ModifierKeys mod, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, object tag, string iconName ) {
			return CreateCommand( name, key, mod, executed, canExecute, tag, iconName, false, false );
		}

		/// <summary>
		/// Defaults beginGroup to false.
		/// </summary>
		private static X1RoutedCommand CreateCommand( string name, Key key, ModifierKeys mod, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute, object tag, string iconName, bool isCheckable ) {
			return CreateCommand( name, key, mod, executed, canExecute, tag, iconName, isCheckable, false );
		}


		/// <summary>
		/// Steps through ctrlShiftKeys one entry per call, using iter as the caller's cursor
		/// starting at 0. It returns 48 plus the offset for a digit key or 65 plus the offset for a
		/// letter key, and then advances iter. With R, V, W and U recorded, successive calls return
		/// 82, 86, 87, 85 and then 0.
		/// </summary>
		public static int GetNextCtrlShiftKey( ref int iter ) {

			// Once iter reaches Count, the method returns 0 and iter stays unchanged, so a loop
			// can stop on 0.
			if( iter < ctrlShiftKeys.Count ) {
				Key key = ctrlShiftKeys[iter];
				if( (int)key >= (int)Key.D0 && (int)key <= (int)Key.D9 ) {
					++iter;
					return 48 + (int)key - (int)Key.D0;
				} else if( (int)key >= (int)Key.A && (int)key <= (int)Key.Z ) {
					++iter;
					return 65 + (int)key - (int)Key.A;
				}
			}
			// A key that is neither a digit nor a letter also yields 0 without advancing iter,
			// which ends the walk at that entry.
			return 0;
		}

		#endregion


		#region Command execution handlers

		/// <summary>
		/// The tag is the 48-based or 65-based key code set in the saved-search loops, passed to
		/// HandleHotKey along with 3. Whether the event counts as handled depends on HandleHotKey's
		/// result.
		/// </summary>
		private void SavedSearchExecuted( object sender, ExecutedRoutedEventArgs e ) {
			e.Handled = ToLogic.HandleHotKey( (int)((X1RoutedCommand)e.Command).Tag, 3 );
		}

		private void ForcedCrashExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Stores the tag, 1–5, on the main window as crashOnNextIdle. The handler does nothing
			// else itself.
			App.MainForm.crashOnNextIdle = (int)((X1RoutedCommand)e.Command).Tag;
			e.Handled = true;
		}

		private void PSAExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Every PSA command, plus fileProperties, scheduleMeeting and annotate, arrives here.
			// The full event args are passed on so Actions can tell the commands apart, and its
			// return value decides Handled.
			e.Handled = Actions.HandleCommandExecuted( sender, e );
		}

		private void HelpExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleHelpButtonClick();
			e.Handled = true;
		}

		private void SaveSearchCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// Reads the main window flag on each requery, so the command's enabled state follows
			// allowSaveSearch.
			e.CanExecute = App.MainForm.allowSaveSearch;
		}

		private void SaveSearchExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Passes false to HandleSaveSearchClick. SaveSearchAsExecuted below opens its own
			// dialog instead of calling this handler.
			ToLogic.HandleSaveSearchClick(false);
			e.Handled = true;
		}

		private void SaveSearchAsExecuted( object sender, ExecutedRoutedEventArgs e ) {
            // The selected node is cast to SearchTreeNode. With no selection, the cast passes null
            // to the dialog.
            SaveSearchAsDialog dlg = new SaveSearchAsDialog( (SearchTreeNode)App.MainForm.AllSearchesTree.SelectedNode );
            Utils.X1ShowDialog(dlg);
			e.Handled = true;
		}

		private void OpenSelectedItemsExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Logs the performance event before running the open-item action handlers, using the
			// open button's caption in both calls. Handled is not set here.
			PerfLog.LogEvent( PerfEvents.PSA_EXECUTE, "PSA Invoke: " + Actions.OpenItemButton.Caption );
			ToLogic.ExecuteActionHandlers( ToLogic.GetButtonTagFromID( ButtonIDs.OPEN_ITEM ), "", Actions.OpenItemButton.Caption );
		}

		private void ClearExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.ClearMainSearchEdit();
			e.Handled = true;
		}

		private void RenameExecuted( object sender, ExecutedRoutedEventArgs e ) {
			SearchTree tree = App.MainForm.AllSearchesTree;

            SearchTreeNode nd = (SearchTreeNode)tree.SelectedNode;
            // Each flag first checks for a null node, so with no selection everything is false and
            // nothing is renamed.
            bool isServerStatus = (null != nd) && (nd.IsServerStatus || nd.IsNonLocalServerSearch);
            bool isRenameable = (null != nd) && (!ToLogic.IsReadOnlySearchNode( nd.Handle ) && !tree.Editing);
			bool  isFolder = (null != nd) && nd.IsFolder;
			bool  isServerFolder = (null != nd) && nd.IsServerFolder;
			bool  isServerStuff = isServerFolder || isServerStatus;
			bool  isSearch = (null != nd) && nd.IsSearch;
			bool  hasTabName = (null != nd) && (isSearch && ToLogic.SearchNodeHasTabName( nd.Data ));
            // Rename requires an editable, non-read-only node that is not server-related, and it
            // must be either a folder or a search that has a tab name. For example, a local folder
            // with the tree not editing passes, while a search without a tab name does not.
            bool allowRename = isRenameable && !isServerStuff && (hasTabName || isFolder);

			// When rename is refused, Handled stays false.
			if( allowRename ) {
				ToLogic.HandleRenameButtonClick(true);
				e.Handled = true;
			}
		}

		private void OpenCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// Shared by Open and OpenSelectedItems, so both follow Actions.OpenItemButton.
			e.CanExecute = Actions.OpenItemButton.IsEnabled;
		}

		private void OpenSearchExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleOpenSearchButtonClick();
			e.Handled = true;
		}

		private void ExportExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ExportResultsDialog.ShowExportResultsDialog();
			e.Handled = true;
		}
		
		private void ExitExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.DoFileExit();
			e.Handled = true;
		}


		private void CutExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Forwards to the built-in Cut for the element that raised the event, letting that
			// control run its own cut. When the source is not an IInputElement nothing happens and
			// Handled stays false.
			IInputElement element = e.Source as IInputElement;
			if( element != null ) {
				ApplicationCommands.Cut.Execute( sender, element );
			}
		}
		private void CutCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// If the source is not an IInputElement, CanExecute keeps its default of false.
			IInputElement element = e.Source as IInputElement;
			if( element != null ) {
				e.CanExecute = ApplicationCommands.Cut.CanExecute( sender, element );
			}
		}

		private void CopyExecuted( object sender, ExecutedRoutedEventArgs e ) {
			IInputElement element = e.Source as IInputElement;
			// Uses the built-in Copy only when the source element accepts it. Otherwise, including
			// when the source is not an input element, the selected result rows are copied
			// instead.
			if( element != null && ApplicationCommands.Copy.CanExecute( sender, element ) ) {
				ApplicationCommands.Copy.Execute( sender, element );
			} else {
				ListPane.CopySelectedRowsToClipboard();
			}
		}

        private void CopyCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
			// Always true, because CopyExecuted falls back to copying list rows whenever the
			// source cannot copy.
			e.CanExecute = true;
		}

		private void PasteExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Same forwarding pattern as CutExecuted, applied to the built-in Paste.
			IInputElement element = e.Source as IInputElement;
			if( element != null ) {
				ApplicationCommands.Paste.Execute( sender, element );
			}
		}
		private void PasteCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// If the source is not an IInputElement, CanExecute stays false.
			IInputElement element = e.Source as IInputElement;
			if( element != null ) {
				e.CanExecute = ApplicationCommands.Paste.CanExecute( sender, element );
			}
		}

		private void SelectAllExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Same forwarding pattern, applied to the built-in SelectAll.
			IInputElement element = e.Source as IInputElement;
			if( element != null ) {
				ApplicationCommands.SelectAll.Execute( sender, element );
			}
		}
		private void SelectAllCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// If the source is not an IInputElement, CanExecute stays false.
			IInputElement element = e.Source as IInputElement;
			if( element != null ) {
				e.CanExecute = ApplicationCommands.SelectAll.CanExecute( sender, element );
			}
		}

		private void ShowSearchesPaneExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Each layout handler hands its work to the main window or the results grid and then
			// marks the event handled.
			App.MainForm.ToggleSearchesPane();
			e.Handled = true;
		}

		private void ShowStatusPaneExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.ResultsPane.ToggleStatusPane();
			e.Handled = true;
		}

		private void ShowRefineSearchExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.ToggleRefineSearch();
			e.Handled = true;
		}

		private void ShowPreviewRightExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.ResultsAndPreviewGrid.HandlePreviewPaneRightClick();
			e.Handled = true;
		}
		private void ShowPreviewBottomExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.ResultsAndPreviewGrid.HandlePreviewPaneBottomClick();
			e.Handled = true;
		}
		private void HidePreviewPaneExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.ResultsAndPreviewGrid.HandlePreviewPaneOffClick();
			e.Handled = true;
		}

		private void ShowStatusBarExecuted( object sender, ExecutedRoutedEventArgs e ) {
			App.MainForm.HandleShowStatusBarClick();
			e.Handled = true;
		}

		private void HighlightSearchTermsExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Toggles the setting by reading the current value and writing its negation.
			ToLogic.SetShouldHighlightResults( !ToLogic.ShouldHighlightResults() );
			e.Handled = true;
		}

		private void FederateExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleFederatingSearchButtonClick();
			e.Handled = true;
		}
		private void FederateCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// The cast yields null when nothing is selected, and the null check guards the later
			// property reads.
			SearchTreeNode nd = (SearchTreeNode)App.MainForm.AllSearchesTree.SelectedNode;
			bool isSearch = (null != nd) && nd.IsSearch;
			// nd.Data is read only when isSearch is true, because && short-circuits.
			e.CanExecute = isSearch && ToLogic.SearchCanFederate(nd.Data);
		}

		private void ShowColumnChooserExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ColumnChooserDialog.ShowColumnChooser();
			e.Handled = true;
		}

		private void SelectSourcesExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Opens the source dialog with an empty string and false as its two arguments.
			SelectSourceDialog.ShowSelectSourceDialog("",false);
			e.Handled = true;
		}
        private void SelectSourcesCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Asked on every requery, so the command follows the feature state as it changes.
            e.CanExecute = ToLogic.IsSelectSourceFeatureEnabled();
        }
        private void ShowOptionsExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Opens the options dialog with all three flags false.
			OptionsDialog.ShowOptionsDialog( false, false, false );
			e.Handled = true;
		}


        #region Tags
        private void RestoreTagsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reads Tags.RestoreCanExecute on each requery.
            e.CanExecute = Tags.RestoreCanExecute;
        }
        private void RestoreTagsExecuted(object sender, ExecutedRoutedEventArgs e) {

            RestoreTagsDialog dlg = new RestoreTagsDialog();
            // Shows the restore dialog through Utils.X1ShowDialog and then marks the event
            // handled, whatever the dialog result.
            Utils.X1ShowDialog(dlg);

            e.Handled = true;
        }
        private void ApplyTagsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reads the CanExecute property of the static TagsPane.tagsPane instance.
            e.CanExecute = TagsPane.tagsPane.CanExecute;
        }
        private void ApplyTagsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Applies tags through the same static pane instance that ApplyTagsCanExecute reads.
            TagsPane.tagsPane.ApplyTags();
            e.Handled = true;
        }
        #endregion


        #region Sharing
        private void SendSearchByEmailExecuted(object sender, ExecutedRoutedEventArgs e) {
            ToLogic.HandleSendSearchByEmailButtonClick();
            e.Handled = true;
        }
        #endregion


        #region Tools
        private void ReportBugExecuted(object sender, ExecutedRoutedEventArgs e) {
            ToLogic.HandleReportABugButtonClick();
            e.Handled = true;
        }

		private void GetSupportExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleEmailCustomerServiceButtonClick();
			e.Handled = true;
		}

		private void SuggestFeatureExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleSuggestAFeatureButtonClick();
			e.Handled = true;
		}

		private void TellAFriendExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleTellAFriendButtonClick();
			e.Handled = true;
		}

		private void RegisterExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// regcodeChanged is set only when the register click reports true, and it is never
			// cleared here.
			if( ToLogic.HandleRegisterButtonClick() ) {
				App.MainForm.regcodeChanged = true;
			}
			e.Handled = true;
		}

		private void ViewReleaseNotesExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleReleaseNotesButtonClick();
			e.Handled = true;
		}

		private void CheckForUpdatesExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Runs the update client with an empty string and two false flags.
			X1Updater.RunTrueUpdateClient( "", false, false );
			e.Handled = true;
		}

		private void DeskbarHelpExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// MaybeShow decides by itself whether the dialog actually appears.
			DeskbandHelpDialog.MaybeShow();
			e.Handled = true;
		}

		private void AboutExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleAboutX1ButtonClick();
			e.Handled = true;
		}
		#endregion


        #region Search History
		private void SearchYahooExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleYahooSearchClick();
			e.Handled = true;
		}

		private void SearchSessionExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Acts as a toggle: a running audit log is stopped with true, and otherwise the
			// session dialog opens.
			if( AuditLog.IsRunning() ) {

				AuditLog.Stop(true);

			} else {

				SearchSessionDialog dlg = new SearchSessionDialog();
				Utils.X1ShowDialog(dlg);

			}
			e.Handled = true;
		}

		private void ShowSearchSessionsExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// Always opens the session dialog, without checking the audit log.
			SearchSessionDialog dlg = new SearchSessionDialog();
			Utils.X1ShowDialog(dlg);

			e.Handled = true;
		}
		
		#endregion


        #region Content Export
        private void ContentExportExecuted(object sender, ExecutedRoutedEventArgs e) {
		    int itemNum;
		    int iter;
		    IntPtr tab;
		    // GetFirstSelection returns -1 when nothing is selected, and it also supplies the tab
		    // used for the login lookup below.
		    itemNum = ToLogic.GetFirstSelection(out iter, out tab);
            // With no selection, the user is prompted and the method returns early, leaving
            // Handled false.
            if (-1 == itemNum) {
                Utils.X1MessageDlg(ToLogic.GetTranslatedText("TContentExportDialog.exportEnsureResults"),
                    ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
                return;
            }

            // The local all-database search needs no credentials and goes straight to the client
            // dialog.
            if (ToLogic.CurrentSearchIsLocalAllDB()) {
                ContentExportClientDialog.ShowContentExportClientDialog();
            } else {

                string serverURL;
                string selectedValue;
                string userId;
                string pswd;
                ToLogic.GetServerLoginInfo(tab, out serverURL, out selectedValue, out userId, out pswd);
                // A missing or empty user ID or password stops the export after a prompt, again
                // without setting Handled.
                if (string.IsNullOrEmpty( userId ) || string.IsNullOrEmpty( pswd )) {
                    Utils.X1MessageDlg(ToLogic.GetTranslatedText("EnsureCredentials"),
                        ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
                    return;
                } else {
                    // The server dialog opens only when MaybeLaunchContentExportTool returns true.
                    if (Utils.MaybeLaunchContentExportTool()) {
                        ContentExportServerDialog dlg = new ContentExportServerDialog();
                        Utils.X1ShowDialog(dlg);
                    }
                }
            }
            e.Handled = true;
		}
		private void ContentExportCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// Starts at false so that every early return leaves the command disabled.
			e.CanExecute = false;

			IntPtr node = App.MainForm.GetSelectedNodeData();
			if( IntPtr.Zero == node ) {
				return;
			}

			IntPtr tab = ToLogic.GetCurrentTab();

			// Reads the supported connector UIDs from a multi-string value under the ContentExport
			// subkey of the base registry name. A missing value disables the command.
			string[] supportedConnectorUIDs = Utils.GetMultiStringFromRegKey( ToLogic.GetBaseRegName() + "\\ContentExport", "supportedConnectorUIDs", null, false );
			if(null == supportedConnectorUIDs) {
				return;
			}

			string connectorUIDForSearch = ToLogic.GetConnectorsForSearch(node);
			// The connector list is comma-separated, and entries are trimmed before comparing. For
			// example, "a, b" yields "a" and " b", which is compared as "b".
			string[] connectorsForSearch = connectorUIDForSearch.Split(',');
            if (ToLogic.CurrentSearchIsLocalAllDB())
            {
                // For the local search, any connector matching any supported UID is enough to
                // enable the command.
                foreach (string c1 in connectorsForSearch)
                {
                    string trimmedC = c1.Trim();
                    foreach (string u in supportedConnectorUIDs)
                    {
                        if (trimmedC == u.Trim())
                        {
                            e.CanExecute = true;
                            return;
                        }
                    }
                }
            } else if (ToLogic.CurrentSearchIsSimulatingServerSearch())
            {
                // A simulated server search needs the ExportResults server feature and exactly one
                // connector. For example, "a,b" has length 2 and stays disabled.
                if (ToLogic.IsServerSearchFeatureEnabled(node, "ExportResults") && 1 == connectorsForSearch.Length)
                {
                    foreach (string u in supportedConnectorUIDs)
                    {
                        string trimmedU = u.Trim();
                        if (trimmedU == connectorsForSearch[0].Trim())
                        {
                            e.CanExecute = true;
                            return;
                        }
                    }
                }
            } else if (ToLogic.CurrentSearchIsPluginSearch())
            {

                uint sourceID = ToLogic.GetTabSourceID(tab);
                string namespaces;
                ToLogic.GetNamespaces(sourceID, out namespaces);

                // A plugin search needs a supported namespace, a source setting ExportResults that
                // equals "true" exactly (so "True" fails), and exactly one matching connector.
                if (Utils.IsPluginNameSupported(namespaces))
                {
                    string supported;
                    if (ToLogic.GetSourceSetting(namespaces, sourceID, "ExportResults", out supported) 
                        && "true" == supported && 1 == connectorsForSearch.Length)
                    {
                        foreach (string u in supportedConnectorUIDs)
                        {
                            string trimmedU = u.Trim();
                            if (trimmedU == connectorsForSearch[0].Trim())
                            {
                                e.CanExecute = true;
                                return;
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region Report
        private void ReportExecuted( object sender, ExecutedRoutedEventArgs e ) {
			// A result of exactly one space is treated as having no report terms, and in that case
			// the handler only marks the event handled.
			string searchTerms = ToLogic.GetReportTerms(App.MainForm.MainSearchText);
			if(" " != searchTerms) {

				int itemNum;
				int iter;
				IntPtr tab;
				itemNum = ToLogic.GetFirstSelection(out iter, out tab);
				// With no selected result, the user is prompted and the method returns without
				// setting Handled.
				if(-1 == itemNum) {
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("ReportEnsureResults"),
						ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
					return;
				}

				string serverURL;
				string selectedValue;
				string userId;
				string pswd;
				// The credentials come from the tab of the first selection and are checked only in
				// the server and plugin branches.
				ToLogic.GetServerLoginInfo(tab, out serverURL, out selectedValue, out userId, out pswd);

				// editTerms starts as the original terms and carries the user's edits from one
				// round of the loop to the next.
				string editTerms = searchTerms;
				if(ToLogic.CurrentSearchIsLocalAllDB()) {
					bool doContinue;
					// Alternates the terms dialog and the preview. The loop repeats while the
					// preview reports GoBack, reopening the terms dialog with the last edits, and
					// it stops when the terms dialog returns false.
					do {

						ReportTermsDialog dlg = new ReportTermsDialog( searchTerms, editTerms, false );
                        if (false == Utils.X1ShowDialog(dlg)) {
							break;
						}
						editTerms = dlg.CurrentTerms;

						ReportPreviewDialog prevDlg = new ReportPreviewDialog( searchTerms, editTerms );
                        Utils.X1ShowDialog(prevDlg);

						doContinue = prevDlg.GoBack;
					} while (doContinue);

				} else if(ToLogic.CurrentSearchIsSimulatingServerSearch()) {
                    // Server reports need both a user ID and a password. The terms dialog here
                    // gets true as its third argument and runs once, with no preview loop.
                    if (string.IsNullOrEmpty( userId ) || string.IsNullOrEmpty( pswd )) {
						Utils.X1MessageDlg(ToLogic.GetTranslatedText("EnsureCredentials"),
							ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
						return;
					} else {
                        ReportTermsDialog dlg = new ReportTermsDialog(searchTerms, editTerms, true);
                        Utils.X1ShowDialog(dlg);
					}
				} else if(ToLogic.CurrentSearchIsPluginSearch()) {

                    // Plugin reports need credentials and a supported namespace before the terms
                    // dialog opens.
                    if (string.IsNullOrEmpty( userId ) || string.IsNullOrEmpty( pswd )) {
						Utils.X1MessageDlg(ToLogic.GetTranslatedText("EnsureCredentials"),
							ToLogic.GetTranslatedText("IDS_3002"), MB_ICONINFORMATION);
						return;
					} else {
						// The source id here comes from the current tab, as in ReportCanExecute.
						uint sourceID = ToLogic.GetTabSourceID(ToLogic.GetCurrentTab());
						string namespaces;
						ToLogic.GetNamespaces(sourceID, out namespaces);

						if(Utils.IsPluginNameSupported(namespaces)) {
                            ReportTermsDialog dlg = new ReportTermsDialog(searchTerms, editTerms, true);
                            Utils.X1ShowDialog(dlg);
						}
					}
				}
			}
			e.Handled = true;
		}

		private void ReportCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// Starts at false so that a missing node, blank terms or an unmatched search type
			// leaves the command disabled.
			e.CanExecute = false;

	        IntPtr node = App.MainForm.GetSelectedNodeData();
	        if( IntPtr.Zero == node ) {
				return;
		    }

			IntPtr tab = ToLogic.GetCurrentTab();

			string searchTerms = ToLogic.GetReportTerms(App.MainForm.MainSearchText);
			// The same single-space test as ReportExecuted, so the command is disabled exactly
			// when the handler would do nothing.
			if(" " == searchTerms) {
				return;
			}

			// Local all-database searches always allow reports. Server searches need the
			// EnableReports feature, and plugin searches need an EnableReports setting of exactly
			// "true".
			if( ToLogic.CurrentSearchIsLocalAllDB() ) {
				e.CanExecute = true;
			} else if(ToLogic.CurrentSearchIsSimulatingServerSearch()) {
				if(ToLogic.IsServerSearchFeatureEnabled(node, "EnableReports")) {
					e.CanExecute = true;
				}
			} else if(ToLogic.CurrentSearchIsPluginSearch()) {
				uint sourceID = ToLogic.GetTabSourceID(tab);
				string namespaces;
				ToLogic.GetNamespaces(sourceID, out namespaces);

				if(Utils.IsPluginNameSupported(namespaces)) {
					string supported = "";
					if (ToLogic.GetSourceSetting(namespaces, sourceID, "EnableReports", out supported) 
                        && "true" == supported ) {
						e.CanExecute = true;
					}
				}
			}
		}
        #endregion


        #region Federator Search
        private void FederatorSearchExecuted( object sender, ExecutedRoutedEventArgs e ) {
			ToLogic.HandleFederatorSearchButtonClick();
			// The tags pane is notified only when its static instance exists.
			if( null != TagsPane.tagsPane ) {
				TagsPane.tagsPane.SearchButtonWasPressed();
			}
			e.Handled = true;
		}

		private void FederatorSearchCanExecute( object sender, CanExecuteRoutedEventArgs e ) {
			// Returns the Enabled property of the command itself, so requery only reflects what
			// was last assigned to federatorSearch.Enabled.
			e.CanExecute = federatorSearch.Enabled;
		}

		#endregion

		#endregion Command execution handlers
	}

}
