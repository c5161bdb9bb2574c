/*
 * Static wrappers that forward search-tree, favorites, add-server, source-setting, registration
 * and select-tree requests to the LogicMethodNoArgs through LogicMethodSixArgs calls, each tagged
 * with a command constant. Every argument crosses as an IntPtr. Flags go through IntPtrFromBool,
 * and integers and handles are cast. Input strings are copied into unmanaged memory with
 * Marshal.StringToHGlobalUni or StringToHGlobalAnsi and freed after the call returns. Scalar
 * results come back through the address of a local, and string results are read with PopUIString
 * from buffers pushed with PushUIString or PushUIWideString before the call, in reverse order of
 * pushing. Some wrappers rely on state kept on the logic side, such as an add-server handle or an
 * iterator value carried between a Begin call and its GetNext calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DALLATIX
{
	partial class ToLogic
	{
		public static void CreateNewSearchFolder()
		{
			// Calls that need no data pass only the command constant.
			LogicMethodNoArgs(CREATE_NEW_SEARCH_FOLDER);
		}
		public static unsafe bool CurrentSearchIsReadOnly()
		{
			// Taking the address of b counts as definite assignment in C#, so b needs no
			// initializer; the value returned is whatever the logic call left there.
			bool b; LogicMethodOneArg(CURRENT_SEARCH_IS_READ_ONLY, new IntPtr(&b)); return b;
		}
		public static void SetupAllAvailableSearches()
		{
			LogicMethodNoArgs(SETUP_ALL_AVAILABLE_SEARCHES);
		}
		public static void SetupAllAvailableServerSearches()
		{
			LogicMethodNoArgs(SETUP_ALL_AVAILABLE_SERVER_SEARCHES);
		}
		public static unsafe void LoadSavedSearchesTree(out bool searchesUpdated, out bool freshInstall)
		{
			bool a, b;
			// The out parameters are read through separate locals because an out parameter's
			// address cannot be taken without fixing it; both are copied out after the call.
			LogicMethodTwoArgs(LOAD_SAVED_SEARCHES_TREE, new IntPtr(&a), new IntPtr(&b));
			searchesUpdated = a; freshInstall = b;
		}
		public static unsafe void LoadFavoritesTree(bool searchesUpdated, out bool freshInstall)
		{
			bool a;
			// Here searchesUpdated is an input passed by value, whereas LoadSavedSearchesTree
			// reports a flag of the same name as an output; only freshInstall comes back.
			LogicMethodTwoArgs(LOAD_FAVORITES_TREE, IntPtrFromBool(searchesUpdated), new IntPtr(&a));
			freshInstall = a;
		}
		public static void AddNodeToFavorites(IntPtr nodeDataHandle, bool isDrop)
		{
			LogicMethodTwoArgs(ADD_NODE_TO_FAVORITES, nodeDataHandle, IntPtrFromBool(isDrop));
		}
		public static void CancelPendingSelection()
		{
			LogicMethodNoArgs(CANCEL_PENDING_SELECTION);
		}
		public static void SortSearchesTree(bool forwards)
		{
			// The direction flag is converted with IntPtrFromBool, the same as every boolean input
			// in this file.
			LogicMethodOneArg(SORT_SEARCHES_TREE, IntPtrFromBool(forwards));
		}
		public static void SortFavoritesTree(bool forwards)
		{
			LogicMethodOneArg(SORT_FAVORITES_TREE, IntPtrFromBool(forwards));
		}
		public static unsafe IntPtr FindFavoritesNode(IntPtr dataHandle)
		{
			IntPtr res;
			// res receives the pointer-sized node value written by the logic call and is returned
			// as is.
			LogicMethodTwoArgs(FIND_FAVORITES_NODE, dataHandle, new IntPtr(&res));
			return res;
		}
		public static void SetFavoritesSelection(IntPtr nodeHandle)
		{
			LogicMethodOneArg(SET_FAVORITES_SELECTION, nodeHandle);
		}
		public static void DoLanguageChange(int lang)
		{
			// The language number is cast to IntPtr and passed by value, not by address.
			LogicMethodOneArg(DO_LANGUAGE_CHANGE, (IntPtr)lang);
		}
		public static void SetNodeDataCarryOver(IntPtr nodeDataHandle, bool carryOver)
		{
			LogicMethodTwoArgs(SET_NODE_DATA_CARRY_OVER, nodeDataHandle, IntPtrFromBool(carryOver));
		}
		public static void ClearCachedSearchTerms(IntPtr searchNodeDataHandle)
		{
			LogicMethodOneArg(CLEAR_CACHED_SEARCH_TERMS, searchNodeDataHandle);
		}
		public static void SendExternalUpdateFavoriteMessage()
		{
			LogicMethodNoArgs(SEND_EXTERNAL_UPDATE_FAVORITES_MESSAGE);
		}
		public static unsafe bool CanFocusNode(IntPtr nodeHandle)
		{
			bool res;
			LogicMethodTwoArgs(CAN_FOCUS_NODE, nodeHandle, new IntPtr(&res));
			return res;
		}
		public static unsafe bool SelectionEventsDisabled(bool favorites)
		{
			bool res;
			LogicMethodTwoArgs(SELECTION_EVENTS_DISABLED, IntPtrFromBool(favorites), new IntPtr(&res));
			return res;
		}
		public static void SetMoveFocusToMainSearchAfterNextSelection(bool favorites, bool flag)
		{
			LogicMethodTwoArgs(SET_MOVE_FOCUS_TO_MAIN_SEARCH_AFTER_NEXT_SEL, IntPtrFromBool(favorites), IntPtrFromBool(flag));
		}
		public static void SetCarryOverNextSelection(bool favorites, bool flag)
		{
			LogicMethodTwoArgs(SET_CARRY_OVER_NEXT_SELECTION, IntPtrFromBool(favorites), IntPtrFromBool(flag));
		}
		public static string GetNodeHintText(IntPtr handle)
		{
			// The output buffer is pushed as an argument and popped right after the call, so the
			// string result is read within the same call.
			LogicMethodTwoArgs(GET_NODE_HINT_TEXT, handle, PushUIWideString());
			return PopUIString();
		}
		public static unsafe bool MaybeRenameSearchNode(IntPtr handle, string oldText, string newText)
		{
			bool res;
			// Both strings are copied into unmanaged memory as UTF-16 and freed only after the
			// logic call returns, so they stay valid for the whole call.
			IntPtr oldPtr = Marshal.StringToHGlobalUni(oldText);
			IntPtr newPtr = Marshal.StringToHGlobalUni(newText);
			// The first argument is always false here.
			LogicMethodFiveArgs(MAYBE_RENAME_SEARCH_NODE, IntPtrFromBool(false), handle, oldPtr, newPtr, new IntPtr(&res));
			Marshal.FreeHGlobal(oldPtr);
			Marshal.FreeHGlobal(newPtr);
			return res;
		}
		public static void HandleTreeNodeExpanded(bool favorites, IntPtr handle)
		{
			LogicMethodTwoArgs(HANDLE_TREE_NODE_EXPANDED, IntPtrFromBool(favorites), handle);
		}
		public static void HandleTreeNodeCollapsed(bool favorites, IntPtr handle, IntPtr childHandle)
		{
			// Both node handles are passed straight through, after the tree flag.
			LogicMethodThreeArgs(HANDLE_TREE_NODE_COLLAPSED, IntPtrFromBool(favorites), handle, childHandle);
		}
		public static void CorrectTreeSelection(bool favorites, bool onlyIfOnFolder)
		{
			LogicMethodTwoArgs(CORRECT_TREE_SELECTION, IntPtrFromBool(favorites), IntPtrFromBool(onlyIfOnFolder));
		}
		public static void MaybeRedescSearchNode(string newText)
		{
			// The text copy is freed right after the call returns.
			IntPtr ptr = Marshal.StringToHGlobalUni(newText);
			LogicMethodOneArg(MAYBE_REDESC_SEARCH_NODE, ptr);
			Marshal.FreeHGlobal(ptr);
		}
		public static void DoUpdateVisibleSearch(bool favorites)
		{
			LogicMethodOneArg(DO_UPDATE_VISIBLE_SEARCH, IntPtrFromBool(favorites));
		}
		public static unsafe bool IsReadOnlySearchNode(IntPtr handle)
		{
			bool res;
			LogicMethodTwoArgs(IS_READ_ONLY_SEARCH_NODE, handle, new IntPtr(&res));
			return res;
		}
		public static unsafe void DuringIdle(ref bool Done)
		{
			// Done is copied into a local both ways: its current value goes in and whatever the
			// logic call leaves there is written back. The copy is needed because a ref
			// parameter's address cannot be taken without fixed.
			bool a = Done; LogicMethodOneArg(DURING_IDLE, new IntPtr(&a)); Done = a;
		}
		public static void CrashNow()
		{
			LogicMethodNoArgs(CRASH_NOW);
		}
		public static string GetTempFile(string name, bool existsIsOK)
		{
			IntPtr namePtr = Marshal.StringToHGlobalUni(name);
			// The name goes in as a UTF-16 copy; the path comes from the pushed wide buffer, which
			// is popped after the name's memory is freed.
			LogicMethodThreeArgs(GET_TEMP_FILE, namePtr, IntPtrFromBool(existsIsOK), PushUIWideString());
			Marshal.FreeHGlobal(namePtr);
			return PopUIString();
		}
		public static unsafe bool CurTabHasRowIcons()
		{
			bool res; LogicMethodOneArg(CUR_TAB_HAS_ROW_ICONS, new IntPtr(&res)); return res;
		}
		public static string GetSearchDescription(IntPtr nd)
		{
			LogicMethodTwoArgs(GET_SEARCH_DESCRIPTION, nd, PushUIWideString());
			return PopUIString();
		}
		public static void SetSearchDescription(IntPtr nd, string s)
		{
			IntPtr ptr = Marshal.StringToHGlobalUni(s);
			LogicMethodTwoArgs(SET_SEARCH_DESCRIPTION, nd, ptr);
			Marshal.FreeHGlobal(ptr);
		}
		public static void ShowTaskbarIcon(bool show, int hwnd)
		{
			// The window value is cast from int to IntPtr.
			LogicMethodTwoArgs(SHOW_TASKBAR_ICON, IntPtrFromBool(show), (IntPtr)hwnd);
		}
		public static unsafe bool IsNetworkDisabled()
		{
			bool res;
			LogicMethodOneArg(IS_NETWORK_DISABLED, new IntPtr(&res));
			return res;
		}
		public static void HandleCrash(string message, string stack)
		{
			// Message and stack are sent as ANSI text rather than the UTF-16 used by most inputs
			// in this file.
			IntPtr messagePtr = Marshal.StringToHGlobalAnsi(message);
			IntPtr stackPtr = Marshal.StringToHGlobalAnsi(stack);
			LogicMethodTwoArgs(HANDLE_CRASH, messagePtr, stackPtr);
			Marshal.FreeHGlobal(messagePtr);
			Marshal.FreeHGlobal(stackPtr);
		}
		public static unsafe bool IsLoggingStyleAnonUsage()
		{
			bool res;
			LogicMethodOneArg(IS_LOGGING_STYLE_ANON_USAGE, new IntPtr(&res));
			return res;
		}
		public static void SaveIntInReg(string value, int i)
		{
			IntPtr ptr = Marshal.StringToHGlobalAnsi(value);
			// The third argument is always true.
			LogicMethodThreeArgs(SAVE_INT_IN_REG, ptr, (IntPtr)i, IntPtrFromBool(true));
			Marshal.FreeHGlobal(ptr);
		}
		public static unsafe bool GetSelectedNodeASDInfo(int column, ref string sourceNamesText, ref string expressionsText)
		{
			bool ok;
			// expPtr is pushed before srcPtr, so after the call src is popped first and exp
			// second. The call itself takes them in the order exp, src.
			IntPtr expPtr = PushUIWideString(), srcPtr = PushUIWideString();
			LogicMethodFourArgs(GET_SELECTED_NODE_ASD_INFO, (IntPtr)column, expPtr, srcPtr, new IntPtr(&ok));
			string src = PopUIString(), exp = PopUIString();
			// Both ref strings keep their earlier values when ok is false, but the pops run in
			// every case so pushes and pops stay equal in number.
			if (ok)
			{
				sourceNamesText = src;
				expressionsText = exp;
			}
			return ok;
		}
		public static unsafe bool SetSelectedNodeASDInfo(int column, string expressionsText, ref bool hasFederateExpressions)
		{
			bool ok;
			// hasF starts false so it is defined even if nothing is written to it, and it is
			// copied to the caller only when ok is true.
			bool hasF = false;
			IntPtr expPtr = Marshal.StringToHGlobalUni(expressionsText);
			LogicMethodFourArgs(SET_SELECTED_NODE_ASD_INFO, (IntPtr)column, expPtr, new IntPtr(&hasF), new IntPtr(&ok));
			Marshal.FreeHGlobal(expPtr);
			if (ok)
			{
				hasFederateExpressions = hasF;
			}
			return ok;
		}
		public static string GetNextAvailableSearchName(string name)
		{
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(name);
			IntPtr outPtr = PushUIString();
			LogicMethodTwoArgs(GET_NEXT_AVAILABLE_SEARCH_NAME, namePtr, outPtr);
			Marshal.FreeHGlobal(namePtr);
			return PopUIString();
		}
		public static unsafe bool CreateNewSearchAs(string searchName, string description, IntPtr parentNode, int iconIndex)
		{
			bool res;
			IntPtr namePtr = Marshal.StringToHGlobalUni(searchName);
			IntPtr descPtr = Marshal.StringToHGlobalUni(description);
			// Name and description go in as UTF-16 copies, the parent node handle passes straight
			// through, and iconIndex is passed by value.
			LogicMethodFiveArgs(CREATE_NEW_SEARCH_AS, namePtr, descPtr, parentNode, (IntPtr)iconIndex, new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			Marshal.FreeHGlobal(descPtr);
			return res;
		}
		public static void SetAddServerSrcIndex(IntPtr addServerLogic, int srcIndex, bool federatorNotServer, out string nameSpace)
		{
			// The namespace result comes from a non-wide buffer and is popped right after the
			// call.
			LogicMethodFourArgs(SET_ADD_SERVER_SRC_INDEX, addServerLogic, (IntPtr)srcIndex, IntPtrFromBool(federatorNotServer), PushUIString());
			nameSpace = PopUIString();
		}
		public static unsafe IntPtr CreateAddServerLogic(GCHandle addServerDlg)
		{
			// The GCHandle's explicit IntPtr conversion gives the logic side a value that refers
			// to the dialog object. The returned handle is the addServerLogic value that the other
			// add-server wrappers take, DestroyAddServerLogic included.
			IntPtr res; LogicMethodTwoArgs(CREATE_ADD_SERVER_LOGIC, (IntPtr)addServerDlg, new IntPtr(&res)); return res;
		}
		public static bool BeginFederatorPluginStringEnum(out int iter, out string s, out IntPtr p)
		{
			// Starting iter at 0 lets the first step go through the same code as every later
			// GetNextFederatorPluginString call.
			iter = 0;
			return GetNextFederatorPluginString(ref iter, out s, out p);
		}
		public static unsafe bool GetNextFederatorPluginString(ref int iter, out string s, out IntPtr p)
		{
			bool res; int iter2 = iter; IntPtr p2;
			// iter is copied to iter2 so that its address can be passed; the value the logic call
			// leaves there is written back, so the next call continues from it. s, p and iter are
			// set whatever res is.
			LogicMethodFourArgs(GET_NEXT_FEDERATOR_PLUGIN_STRING, new IntPtr(&iter2), PushUIString(), new IntPtr(&p2), new IntPtr(&res));
			iter = iter2; s = PopUIString(); p = p2;
			return res;
		}
		public static void DestroyAddServerLogic(IntPtr addServerLogic)
		{
			LogicMethodOneArg(DESTROY_ADD_SERVER_LOGIC, addServerLogic);
		}
		public static unsafe void SetupAddServerNamesValues(IntPtr addServerLogic, IntPtr plugin, out string statusCaption, out bool detailsVisible)
		{
			bool visi;
			// The status caption comes from a wide buffer, and the visibility flag comes back
			// through the address of visi.
			LogicMethodFourArgs(SETUP_ADD_SERVER_NAMES_VALUES, addServerLogic, plugin,
				PushUIWideString(), new IntPtr(&visi)); ;
			statusCaption = PopUIString(); detailsVisible = visi;
		}
		public static void BeginCustomNameValueEnum(IntPtr addServerLogic, out int iter, out string n, out string v, out uint bits, out string dropDownItems)
		{
			// iter is reset to 0 before the first step. Unlike the federator enumeration, neither
			// call returns a flag.
			iter = 0;
			GetNextCustomNameValue(addServerLogic, ref iter, out n, out v, out bits, out dropDownItems);
		}
		public static unsafe void GetNextCustomNameValue(IntPtr addServerLogic, ref int iter, out string n, out string v, out uint bits, out string dropDownItems)
		{
			int iter2 = iter;
			uint bits2;
			// The three wide buffers are pushed in the order name, value, drop-down items, and
			// after the call they are popped in reverse: drop-down items, then value, then name.
			IntPtr nPtr = PushUIWideString(), vPtr = PushUIWideString(), dPtr = PushUIWideString();

			LogicMethodSixArgs(GET_NEXT_CUSTOM_NAME_VALUE, addServerLogic, new IntPtr(&iter2),
				nPtr, vPtr, new IntPtr(&bits2), dPtr);
			dropDownItems = PopUIString(); bits = bits2; v = PopUIString(); n = PopUIString(); iter = iter2;
		}
		public static unsafe void GetAddServerBasicFields(IntPtr addServerLogic, out string loc, out string user, out string pass, out bool save)
		{
			// loc uses a non-wide buffer while user and pass use wide ones; the pops run pass,
			// user, loc to undo the pushes in reverse.
			IntPtr locPtr = PushUIString();
			IntPtr userPtr = PushUIWideString();
			IntPtr passPtr = PushUIWideString();
			bool save2;
			LogicMethodFiveArgs(GET_ADD_SERVER_BASIC_FIELDS, addServerLogic, locPtr, userPtr, passPtr, new IntPtr(&save2));
			save = save2; pass = PopUIString(); user = PopUIString(); loc = PopUIString();
		}
		public static unsafe bool SetAddServerLogicStatus(IntPtr addServerLogic, AddEditSourceStatus status)	
		{
			// The enum is cast to int first and then to IntPtr, so its numeric value is what
			// crosses.
			bool res; LogicMethodThreeArgs(SET_ADD_SERVER_LOGIC_STATUS, addServerLogic, (IntPtr)(int)status, new IntPtr(&res)); return res;
		}
		public static unsafe bool ValidateAddServerUrl(IntPtr addServerLogic, ref string url, bool serverNotFederator)
		{
			bool res;
			IntPtr ptr = Marshal.StringToHGlobalUni(url);
			// url goes in as a UTF-16 copy and is replaced by the pushed buffer's content whether
			// res is true or false.
			LogicMethodFiveArgs(VALIDATE_ADD_SERVER_URL, addServerLogic, ptr, PushUIWideString(), IntPtrFromBool(serverNotFederator),
				new IntPtr(&res)); ;
			url = PopUIString();
			Marshal.FreeHGlobal(ptr);
			return res;
		}
		public static void SetAddServerFields(IntPtr addServerLogic, string user, string pass, bool save, string custom)
		{
			// All three strings are copied as UTF-16 and each copy is freed after the call.
			IntPtr userPtr = Marshal.StringToHGlobalUni(user);
			IntPtr passPtr = Marshal.StringToHGlobalUni(pass);
			IntPtr customPtr = Marshal.StringToHGlobalUni(custom);
			LogicMethodFiveArgs(SET_ADD_SERVER_FIELDS, addServerLogic, userPtr, passPtr, IntPtrFromBool(save), customPtr);
			Marshal.FreeHGlobal(userPtr);
			Marshal.FreeHGlobal(passPtr);
			Marshal.FreeHGlobal(customPtr);
		}
		public static unsafe bool IsValidSourceName(string sourceName)
		{
			bool res;
			IntPtr ptr = Marshal.StringToHGlobalUni(sourceName);
			// The name copy is freed before res is returned.
			LogicMethodTwoArgs(IS_VALID_SOURCE_NAME, ptr, new IntPtr(&res));
			Marshal.FreeHGlobal(ptr);
			return res;
		}
		public static unsafe bool AddServerApply(IntPtr addServerLogic, IntPtr plugin)
		{
			bool res;
			LogicMethodThreeArgs(ADD_SERVER_APPLY, addServerLogic, plugin, new IntPtr(&res));
			return res;
		}
		public static void CancelAddServerPendingRequest(IntPtr addServerLogic)
		{
			LogicMethodOneArg(CANCEL_ADD_SERVER_PENDING_REQUEST, addServerLogic);
		}
		public static void HandleAddServerStatusDone(IntPtr addServerLogic)
		{
			LogicMethodOneArg(HANDLE_ADD_SERVER_STATUS_DONE, addServerLogic);
		}
		public static unsafe bool IsSelectSourceFeatureEnabled()
		{
			bool res;
			LogicMethodOneArg(IS_SELECT_SOURCE_FEATURE_ENABLED, new IntPtr(&res));
			return res;
		}
		public static unsafe uint GetSourceIdForEdit(IntPtr nd)
		{
			uint res; LogicMethodTwoArgs(GET_SOURCE_ID_FOR_EDIT, nd, new IntPtr(&res)); return res;
		}
		public static unsafe bool GetNamespaces(uint SourceID, out string namespaces)
		{
			bool res;
			// SourceID is cast from uint to IntPtr and passed by value; namespaces is set from the
			// buffer even when res is false.
			LogicMethodThreeArgs(GET_NAMESPACES, (IntPtr)SourceID, PushUIString(), new IntPtr(&res));
			namespaces = PopUIString();
			return res;
		}
		public static void PluginEditSource(string pluginName, int sourceID, bool loginFailure)
		{
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(pluginName);
			LogicMethodThreeArgs(PLUGIN_EDIT_SOURCE, namePtr, (IntPtr)sourceID, IntPtrFromBool(loginFailure));
			Marshal.FreeHGlobal(namePtr);
		}
		public static unsafe bool GetSourceSetting(string nameSpace, uint SourceID, string name, out string value)
		{
			bool res;
			// The namespace is copied as ANSI while the key is copied as UTF-16.
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(nameSpace);
			IntPtr keyPtr = Marshal.StringToHGlobalUni(name);
			LogicMethodFiveArgs(GET_SOURCE_SETTING, namePtr, (IntPtr)SourceID, keyPtr, PushUIWideString(), new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			Marshal.FreeHGlobal(keyPtr);
			// value is set from the buffer whether or not res is true.
			value = PopUIString();
			return res;
		}
		public static unsafe bool SetSourceSetting(string nameSpace, uint SourceID, string name, string value)
		{
			bool res;
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(nameSpace);
			IntPtr keyPtr = Marshal.StringToHGlobalUni(name);
			IntPtr valuePtr = Marshal.StringToHGlobalUni(value);
			// Namespace, key and value each get their own unmanaged copy, all freed after the
			// call.
			LogicMethodFiveArgs(SET_SOURCE_SETTING, namePtr, (IntPtr)SourceID, keyPtr, valuePtr, new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			Marshal.FreeHGlobal(keyPtr);
			Marshal.FreeHGlobal(valuePtr);
			return res;
		}
		public static unsafe bool IsSourceEnabled(string nameSpace, uint sourceid)
		{
			bool res;
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(nameSpace);
			// The namespace copy is freed before res is returned.
			LogicMethodThreeArgs(IS_SOURCE_ENABLED, namePtr, (IntPtr)sourceid, new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			return res;
		}
		public static void SavedSearchChanged()
		{
			LogicMethodNoArgs(SAVED_SEARCH_CHANGED);
		}
		public static unsafe bool GetSourceIDs(string nameSpace, List<int> sourceIDs)
		{
			bool res;
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(nameSpace);
			// The IDs come back as one string in a non-wide buffer.
			LogicMethodThreeArgs(GET_SOURCE_IDS, namePtr, PushUIString(), new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			string s = PopUIString();
			// An empty result adds nothing; otherwise each comma-separated piece is parsed, so
			// "3,7,12" appends 3, 7 and 12. The list is added to, not cleared, and entries are
			// added even when res is false. int.Parse throws on any piece that is not a plain
			// integer, such as the empty piece left by a trailing comma.
			if (s != "")
			{
				string[] sa = s.Split(new char[] { ',' });
				for (int i = 0; i < sa.Length; i++)
				{
					sourceIDs.Add(int.Parse(sa[i]));
				}
			}
			return res;
		}
		public static unsafe bool GetPluginDescriptionFromName(string pluginName, out string pluginDescription)
		{
			bool res;
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(pluginName);
			LogicMethodThreeArgs(GET_PLUGIN_DESCRIPTION_FROM_NAME, namePtr, PushUIWideString(), new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			// pluginDescription is set from the wide buffer whatever res is.
			pluginDescription = PopUIString();
			return res;
		}
		public static void AddAndSelectNewSearchForCreate(IntPtr parent, int sourceid, string sourceName)
		{
			IntPtr namePtr = Marshal.StringToHGlobalUni(sourceName);
			// The parent handle passes straight through, the source ID is cast by value, and the
			// name goes as UTF-16.
			LogicMethodThreeArgs(ADD_AND_SELECT_NEW_SEARCH_FOR_CREATE, parent, (IntPtr)sourceid, namePtr);
			Marshal.FreeHGlobal(namePtr);
		}
		public static unsafe bool DeleteServerFolderNodeWithLocation(string loc)
		{
			bool res;
			IntPtr namePtr = Marshal.StringToHGlobalAnsi(loc);
			// The location is copied as ANSI.
			LogicMethodTwoArgs(DELETE_SERVER_FOLDER_NODE_WITH_LOCATION, namePtr, new IntPtr(&res));
			Marshal.FreeHGlobal(namePtr);
			return res;
		}
		public static void RemoveSourceSettings(int srcIndex, bool federatorNotServer)
		{
			LogicMethodTwoArgs(REMOVE_SOURCE_SETTINGS, (IntPtr)srcIndex, IntPtrFromBool(federatorNotServer));
		}
		public static unsafe int GetAddServerSrcIndex(IntPtr addServerLogic)
		{
			// res receives an int through its address and is returned directly.
			int res; LogicMethodTwoArgs(GET_ADD_SERVER_SRC_INDEX, addServerLogic, new IntPtr(&res)); return res;
		}
		public static string GetProductName()
		{
			// The product name comes from a non-wide buffer.
			LogicMethodOneArg(GET_PRODUCT_NAME, PushUIString());
			return PopUIString();
		}
		public static void SetAddServerFolderNode(IntPtr addServerLogic, IntPtr n)
		{
			LogicMethodTwoArgs(SET_ADD_SERVER_FOLDER_NODE, addServerLogic, n);
		}
		public static unsafe bool MaybeShowTrialExpired()
		{
			bool res; LogicMethodOneArg(MAYBE_SHOW_TRIAL_EXPIRED, new IntPtr(&res)); return res;
		}
		public static unsafe IntPtr CreatePluginViewParentWindow(IntPtr parent)
		{
			IntPtr res;
			// res receives the pointer-sized window value written by the logic call.
			LogicMethodTwoArgs(CREATE_PLUGIN_VIEW_PARENT_WINDOW, parent, new IntPtr(&res));
			return res;
		}
		public static string GetRegisterProductFeatureName()
		{
			LogicMethodOneArg(GET_REGISTERED_PRODUCT_FEATURE_NAME, PushUIString());
			return PopUIString();
		}
		public static void GetHelpAboutStrings(out string mode, out string admin, out string code, out string logid, out string startup)
		{
			IntPtr modePtr = PushUIString();
			IntPtr adminPtr = PushUIString();
			IntPtr codePtr = PushUIString();
			IntPtr idPtr = PushUIString();
			IntPtr startupPtr = PushUIString();
			LogicMethodFiveArgs(GET_HELP_ABOUT_STRINGS, modePtr, adminPtr, codePtr, idPtr, startupPtr);
			// The five buffers are popped in reverse of their pushes, startup first and mode last,
			// so each result goes to its own output.
			startup = PopUIString(); logid = PopUIString(); code = PopUIString(); admin = PopUIString(); mode = PopUIString();
		}
		public static unsafe bool ParseRegistration(string newCode, out bool isNewCode)
		{
			bool res;
			IntPtr codePtr = Marshal.StringToHGlobalAnsi(newCode);
			bool isNew;
			// res and isNew both come back through addresses, and isNewCode is copied out
			// regardless of res.
			LogicMethodThreeArgs(PARSE_REGISTRATION, codePtr, new IntPtr(&res), new IntPtr(&isNew));
			Marshal.FreeHGlobal(codePtr);
			isNewCode = isNew;
			return res;
		}
		public static unsafe bool MakeRegCodeChangeOfficial(string newCode)
		{
			bool res;
			IntPtr codePtr = Marshal.StringToHGlobalAnsi(newCode);
			LogicMethodTwoArgs(MAKE_REG_CODE_CHANGE_OFFICIAL, codePtr, new IntPtr(&res));
			Marshal.FreeHGlobal(codePtr);
			return res;
		}
		public static void ForceFullListPaneUpdate()
		{
			LogicMethodNoArgs(FORCE_FULL_LIST_PANE_UPDATE);
		}
		public static unsafe bool CreateFederatedSearch(long currentUID, string availableUIDs, string originalSearch)
		{
			bool res;
			IntPtr uidsPtr = Marshal.StringToHGlobalAnsi(availableUIDs);
			IntPtr searchPtr = Marshal.StringToHGlobalAnsi(originalSearch);
			// currentUID is a by-value parameter, so its address points at this method's own copy;
			// the 64-bit value goes by address instead of being cast to IntPtr.
			LogicMethodFourArgs(CREATE_FEDERATED_SEARCH, new IntPtr(&currentUID), uidsPtr, searchPtr, new IntPtr(&res));
			Marshal.FreeHGlobal(uidsPtr);
			Marshal.FreeHGlobal(searchPtr);
			return res;
		}
		public static void CreatedFederatedSearch(IntPtr nd)
		{
			LogicMethodOneArg(CREATED_FEDERATED_SEARCH, nd);
		}
		public static unsafe bool GetFederationSourceInfo(IntPtr n, long currentUID, long originalUID, ref long uid, ref string names)
		{
			bool res;
			// suid starts from the caller's uid so the logic call sees it as input. uid and names
			// change only when res is true, but the pop always runs.
			long suid = uid;
			LogicMethodSixArgs(GET_FEDERATION_SOURCE_INFO, n, new IntPtr(&currentUID), new IntPtr(&originalUID), new IntPtr(&suid), PushUIString(), new IntPtr(&res));
			string snames = PopUIString();
			if (res)
			{
				uid = suid;
				names = snames;
			}
			return res;
		}
		/// <summary>
		/// The three buffers are pushed in the order name, desc, names, and popped in reverse. The
		/// pops always happen, and the ref updates only happen when res is true.
		/// </summary>
		public static unsafe bool GetSelectedSearchInfo(ref string name, ref string desc, ref long uid, ref string names)
		{
			bool res;
			IntPtr namePtr = PushUIWideString();
			IntPtr descPtr = PushUIWideString();
			// suid sits between the wide pushes and the narrow one but is not a buffer, so it
			// plays no part in the pop order.
			long suid = uid;
			IntPtr namesPtr = PushUIString();
			LogicMethodFiveArgs(GET_SELECTED_SEARCH_INFO, namePtr, descPtr, new IntPtr(&suid), namesPtr,
				new IntPtr(&res));
			string snames = PopUIString(), sdesc = PopUIString(), sname = PopUIString();
			if (res)
			{
				names = snames; uid = suid; desc = sdesc; name = sname;
			}
			return res;
		}
		public static void CancelSavedSearchWizard(string locator)
		{
			IntPtr locatorPtr = Marshal.StringToHGlobalAnsi(locator);
			// The locator goes as ANSI and is freed after the call.
			LogicMethodOneArg(CANCEL_SAVED_SEARCH_WIZARD, locatorPtr);
			Marshal.FreeHGlobal(locatorPtr);
		}
		public static void BlowAwayCurSearchState(IntPtr nd)
		{
			LogicMethodOneArg(BLOW_AWAY_CUR_SEARCH_STATE, nd);
		}
		public static string InitSelectTree(uint dbid, int subScanId)
		{
			// dbid and subScanId are cast to IntPtr by value; the string result comes from a wide
			// buffer.
			LogicMethodThreeArgs(INIT_SELECT_TREE, (IntPtr)dbid, (IntPtr)subScanId, PushUIWideString());
			return PopUIString();
		}
		public static void SaveFoldersListsViaConduit(uint dbid, int client)
		{
			LogicMethodTwoArgs(SAVE_FOLDERS_LISTS_VIA_CONDUIT, (IntPtr)dbid, (IntPtr)client);
		}
		public static void SelectTreeLazyFill(IntPtr nodeHandle, int nodeCount, IntPtr nodeData)
		{
			// nodeCount is cast by value between the two handles, which pass straight through.
			LogicMethodThreeArgs(SELECT_TREE_LAZY_FILL, nodeHandle, (IntPtr)nodeCount, nodeData);
		}
		public static unsafe bool SelectTreeNodeEvent(string eventString, string nodeText, IntPtr nodeData)
		{
			// The event string is copied as ANSI and the node text as UTF-16; both are freed after
			// the call.
			bool res; IntPtr evPtr = Marshal.StringToHGlobalAnsi(eventString), nodetPtr = Marshal.StringToHGlobalUni(nodeText);
			LogicMethodFourArgs(SELECT_TREE_NODE_EVENT, evPtr, nodetPtr, nodeData, new IntPtr(&res));
			Marshal.FreeHGlobal(evPtr);
			Marshal.FreeHGlobal(nodetPtr);
			return res;
		}
		public static void SelectTreeAddFolders()
		{
			LogicMethodNoArgs(SELECT_TREE_ADD_FOLDERS);
		}
		public static unsafe bool SelectTreeRemoveFolders(bool b, IntPtr nodeData)
		{
			// The flag b and nodeData go in, and res comes back through its address.
			bool res; LogicMethodThreeArgs(SELECT_TREE_REMOVE_FOLDERS, IntPtrFromBool(b), nodeData, new IntPtr(&res)); return res;
		}
		public static void SelectTreeClose(bool okNotCancel)
		{
			LogicMethodOneArg(SELECT_TREE_CLOSE, IntPtrFromBool(okNotCancel));
		}
		public static void SelectTreeSelectDeselect(IntPtr nodeData, bool s, bool d)
		{
			// The two flags are converted separately and follow the node data.
			LogicMethodThreeArgs(SELECT_TREE_SELECT_DESELECT, nodeData, IntPtrFromBool(s), IntPtrFromBool(d));
		}
		public static void SelectTreeDisposeNodeData(IntPtr nodeData)
		{
			LogicMethodOneArg(SELECT_TREE_DISPOSE_NODE_DATA, nodeData);
		}
		public static unsafe void SetupWhiteListTree(bool useDefaults, out string commaText, out bool readOnlyMode)
		{
			bool m;
			// commaText is read from a wide buffer and handed back as one string, not split here,
			// unlike in GetSourceIDs.
			LogicMethodThreeArgs(SETUP_WHITE_LIST_TREE, IntPtrFromBool(useDefaults), PushUIWideString(),
				new IntPtr(&m));
			commaText = PopUIString(); readOnlyMode = m;
		}
		public static void SaveWhiteList(string customWhiteList)
		{
			IntPtr ptr = Marshal.StringToHGlobalUni(customWhiteList);
			LogicMethodOneArg(SAVE_WHITE_LIST, ptr);
			Marshal.FreeHGlobal(ptr);
		}
		public static void SetWhiteListNodeEnabled(IntPtr data, bool enabled)
		{
			LogicMethodTwoArgs(SET_WHITE_LIST_NODE_ENABLED, data, IntPtrFromBool(enabled));
		}
		public static unsafe IntPtr CreateImageForThumbnail(int size, out int handle)
		{
			IntPtr res; int hand;
			// hand and res are separate locals because out parameters cannot have their addresses
			// taken directly; handle is set from hand after the call.
			LogicMethodThreeArgs(CREATE_IMAGE_FOR_THUMBNAIL, (IntPtr)size, new IntPtr(&hand), new IntPtr(&res));
			handle = hand;
			return res;
		}
		public static unsafe int GetApplicationDC()
		{
			// The value comes back as an int through the address of res.
			int res; LogicMethodOneArg(GET_APPLICATION_DC, new IntPtr(&res)); return res;
		}
	}
}
