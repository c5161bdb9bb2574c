/*
 * Forwards list pane, search menu, hot key, tab column, tree node, highlighting and startup
 * requests to one dispatcher. Each method ends up passing a command constant plus up to six
 * pointer-sized arguments to one of LogicMethodNoArgs through LogicMethodSixArgs. Numbers and
 * handles travel by value as IntPtr. Results come back in one of two ways: through the address of
 * a local in an unsafe method, or through a UI string slot that is pushed before the call and
 * popped after it. Outgoing text is copied into unmanaged memory and freed once the call returns.
 * State lives on the far side of the dispatcher, so some calls have an order: a header enumeration
 * starts with BeginTabColumnHeaderEnum, and highlight positions are prepared before they are
 * queried.
 */
using System;
using System.Runtime.InteropServices;

namespace DALLATIX
{
    partial class ToLogic
    {
        // Logging
        //******************************************************************************
        public static void SendLogIfNecessary(bool uninstallSend, bool crashSend) 
        {
            // IntPtrFromBool packs each flag into its own slot. Nothing is read back, so the
            // caller cannot tell whether a log was actually sent.
            LogicMethodTwoArgs(SEND_LOG_IF_NECESSARY, IntPtrFromBool(uninstallSend), IntPtrFromBool(crashSend));
        }

        public static void LogCurrentIndexCounts() 
        {
            LogicMethodNoArgs(LOG_CURRENT_INDEX_COUNTS);
        }

        public static void EndLogSession() 
        {
            LogicMethodNoArgs(END_LOG_SESSION);
        }
        
        // Main Window
        //******************************************************************************
        public static unsafe int GetButtonTagFromID(int buttonID)
        {
            // tag receives the answer. The dispatcher gets its address as an IntPtr, and the
            // method returns whatever is stored there once the call comes back. C# treats a local
            // as definitely assigned after & is applied to it, so no initial value is required.
            int tag;
            // The explicit cast widens the int to pointer size and keeps its sign, so an ID of -1
            // arrives as -1 rather than as a large unsigned number.
            LogicMethodTwoArgs( GET_BUTTON_TAG_FROM_ID, (IntPtr)buttonID, (IntPtr)(&tag) );
            return tag;
        }

        public static void MaybeClearSelectionOnTabChange() 
        {
            // No arguments and no result: whether the selection is cleared is decided entirely
            // from state held behind the dispatcher.
            LogicMethodNoArgs(MAYBE_CLEAR_SELECTION_ON_TAB_CHANGE);
        }

        public static void CommonTabChangeCalls() 
        {
            LogicMethodNoArgs(COMMON_TAB_CHANGE_CALLS);
        }

        public static void DetectRegionalSettingsChange() 
        {
            LogicMethodNoArgs(DETECT_REGIONAL_SETTINGS_CHANGE);
        }
        
        // Search Menu
        //******************************************************************************
        public static void LoadLastSearchSelectionInfo() 
        {
            LogicMethodNoArgs(LOAD_LAST_SEARCH_SELECTION_INFO);
        }

        public static void BackupSearchStates() 
        {
            LogicMethodNoArgs(BACKUP_SEARCH_STATES);
        }

        public static void ClearCurrentSearchSelectionInfo() 
        {
            LogicMethodNoArgs(CLEAR_CURRENT_SEARCH_SELECTION_INFO);
        }

        public static void HandleSearchMenuButtonClick(IntPtr data) 
        {
            // data is handed over as a raw handle. This wrapper neither inspects it nor compares
            // it with IntPtr.Zero.
            LogicMethodOneArg(HANDLE_SEARCH_MENU_BUTTON_CLICK, data);
        }

        public static void SaveCurrentSearchSelectionInfo() 
        {
            LogicMethodNoArgs(SAVE_CURRENT_SEARCH_SELECTION_INFO);
        }

        public static void SaveCurrentSearchLayout() 
        {
            LogicMethodNoArgs(SAVE_CURRENT_SEARCH_LAYOUT);
        }

        public static void CacheSearchStateForNode(IntPtr nodeDataHandle) 
        {
            // Takes a node data handle of the same IntPtr kind that
            // GetSearchesTreeSelectedNodeData returns, and passes it through unchanged.
            LogicMethodOneArg(CACHE_SEARCH_STATE_FOR_NODE, nodeDataHandle);
        }

        public static void LoadSearch(IntPtr nodeDataHandle) 
        {
            LogicMethodOneArg(LOAD_SEARCH, nodeDataHandle);
        }

        public static void ClearCurrentSearchTreeSelection() 
        {
            LogicMethodNoArgs(CLEAR_CURRENT_SEARCH_TREE_SELECTION);
        }

        public static unsafe bool ShouldCarryOver(bool shiftKeyDown)
        {
            bool carryOver;
            // The shift state goes in the first slot by value. The answer is written through the
            // address in the second slot and returned as carryOver.
            LogicMethodTwoArgs( SHOULD_CARRY_OVER, IntPtrFromBool(shiftKeyDown), (IntPtr)(&carryOver) );
            return carryOver;
        }

        public static void SendCrashServiceEvent(int serviceCrashType) 
        {
            // The crash type is passed as a plain number. No mapping or range check happens on
            // this side.
            LogicMethodOneArg(SEND_CRASH_SERVICE_EVENT, (IntPtr)serviceCrashType);
        }
        
        // UIState
        //******************************************************************************
        public static void RegisterUIWithService(IntPtr handle) 
        {
            // UnregisterUIWithService takes the same kind of handle. These wrappers keep no record
            // of what was registered, so pairing the two calls is up to the callers.
            LogicMethodOneArg(REGISTER_UI_WITH_SERVICE, handle);
        }

        public static void UnregisterUIWithService(IntPtr handle)
        {
            LogicMethodOneArg(UNREGISTER_UI_WITH_SERVICE, handle);
        }
        
        // Hot Keys
        //******************************************************************************
        public static void CreateHotKeyList() 
        {
            // FreeHotKeyList is the matching release call. None of these hot key wrappers track
            // whether a list exists, so callers must order create, load or set defaults, save and
            // free themselves.
            LogicMethodNoArgs(CREATE_HOT_KEY_LIST);
        }

        public static void FreeHotKeyList() 
        {
            LogicMethodNoArgs(FREE_HOT_KEY_LIST);
        }

        public static void SaveHotKeyList() 
        {
            LogicMethodNoArgs(SAVE_HOT_KEY_LIST);
        }

        public static void LoadHotKeyList() 
        {
            LogicMethodNoArgs(LOAD_HOT_KEY_LIST);
        }

        public static void SetDefaultHotKeys()
        {
            LogicMethodNoArgs(SET_DEFAULT_HOT_KEYS);
        }

        public static unsafe bool HandleHotKey(int hotKey, int modifiers) 
        {
            bool processed;
            // Key and modifier values go in as two separate ints. The caller learns from processed
            // whether the key was handled.
            LogicMethodThreeArgs( HANDLE_HOT_KEY, (IntPtr)hotKey, (IntPtr)modifiers, (IntPtr)(&processed) );
            return processed;
        }

        // Tab Columns
        //******************************************************************************
        public static IntPtr BeginTabColumnHeaderEnum(out int iter, bool ignoreFieldNoCol) 
        {
            // iter is reset to 0 and the first header is fetched straight away. One call therefore
            // yields the first handle and leaves iter at whatever position the dispatcher wrote
            // back; pass it unchanged to GetNextTabColumnHeader to continue.
            iter = 0;            
            return GetNextTabColumnHeader(ref iter, ignoreFieldNoCol);
        }

        public static unsafe IntPtr GetNextTabColumnHeader(ref int iter, bool ignoreFieldNoCol) 
        {
            IntPtr handle;
            // A ref parameter cannot have its address taken without fixed. The value is copied
            // into local iter2, whose address is passed, and then copied back. Dropping the
            // copy-back would make every call resume from the position the caller passed in.
            int iter2 = iter;

            LogicMethodThreeArgs(GET_NEXT_TAB_COLUMN_HEADER, (IntPtr)(&iter2), IntPtrFromBool(ignoreFieldNoCol), (IntPtr)(&handle));
            iter = iter2;
            
            return handle;
        }

        public static unsafe bool EnsureLoaded()
        {
            // reload starts at false, so false is returned if the call never writes to it.
            bool reload = false;
            LogicMethodOneArg( ENSURE_LOADED, (IntPtr)(&reload) );
            return reload;
        }

        public static void InitHeaders() 
        {
            LogicMethodNoArgs(INIT_HEADERS);
        }

        public static unsafe bool CurrentTabIsEmail()
        {
            // Same shape as the other bool queries: the only argument is the address the answer is
            // written to.
            bool isEmail;
            LogicMethodOneArg(CURRENT_TAB_IS_EMAIL, (IntPtr)(&isEmail));
            return isEmail;
        }

        public static void ClearImposedSearches() 
        {
            LogicMethodNoArgs(CLEAR_IMPOSED_SEARCHES);
        }

        public static void FreeTabs() 
        {
            LogicMethodNoArgs(FREE_TABS);
        }
        
        // TabColumnRangeValuesForm
        //******************************************************************************
        public static unsafe bool GetColumnSortInfo(int columnID, out bool forwards, out int sortLevels)  
        {
            // out parameters, like ref ones, cannot be addressed directly. The locals ret, f and
            // sl act as buffers whose addresses go to the call.
            bool ret;
            bool f;
            int sl;
            
            // columnID goes in by value. The direction, the level count and the return flag are
            // written through the last three addresses, in that order.
            LogicMethodFourArgs( GET_COLUMN_SORT_INFO, (IntPtr)columnID, (IntPtr)(&f), (IntPtr)(&sl), (IntPtr)(&ret));
            
            // The out parameters are assigned only after the call, from the buffers it filled.
            forwards = f;
            sortLevels = sl;
            
            return ret;
        }

        public static void SetupColumnHeaderRangeDropDowns() 
        {
            LogicMethodNoArgs(SETUP_COLUMN_HEADER_RANGE_DROP_DOWNS);
        }
        
        // ListPane
        //******************************************************************************
        public static void CreateListPaneLogic() 
        {
            LogicMethodNoArgs(CREATE_LIST_PANE_LOGIC);
        }

        public static void SetupListPaneSize(int logy, int clientWidth, int clientHeight) 
        {
            // The three ints fill the slots in the order logy, clientWidth, clientHeight. Swapping
            // width and height here would swap them on the far side.
            LogicMethodThreeArgs(SETUP_LIST_PANE_SIZE, (IntPtr)logy, (IntPtr)clientWidth, (IntPtr)clientHeight);
        }

        public static void BlockServerSearchPerform(bool block) 
        {
            LogicMethodOneArg(BLOCK_SERVER_SEARCH_PERFORM, IntPtrFromBool(block));
        }

        public static void SetListPaneColumnHeadersInfo() 
        {
            LogicMethodNoArgs(SET_LIST_PANE_COLUMN_HEADERS_INFO);
        }

        public static void SetDefaultListPaneSortSpec() 
        {
            LogicMethodNoArgs(SET_DEFAULT_LIST_PANE_SORT_SPEC);
        }

        public static unsafe bool ShouldFocusFileViewer(bool visible) 
        {
            bool result;
            // visible goes in by value, and the decision comes back through result.
            LogicMethodTwoArgs(SHOULD_FOCUS_FILE_VIEWER, IntPtrFromBool(visible), (IntPtr)(&result));
            return result;
        }

        public static void ListPaneSelectAll() 
        {
            LogicMethodNoArgs(LIST_PANE_SELECT_ALL);
        }

        public static unsafe int GetListPaneSelectedCount() 
        {
            int cnt;
            // cnt is filled by the call. The wrapper adds no bounds or check of its own.
            LogicMethodOneArg(GET_LIST_PANE_SELECTED_COUNT, (IntPtr)(&cnt));
            return cnt;
        }

        public static void HandleListPaneWMRButtonUp(int x, int y) 
        {
            // Button-up messages send only the coordinates, while the button-down handlers below
            // also send the shift and ctrl states.
            LogicMethodTwoArgs(HANDLE_LIST_PANE_WM_RBUTTON_UP, (IntPtr)x, (IntPtr)y);
        }

        public static void HandleListPaneWMLButtonUp(int x, int y)
        {
            LogicMethodTwoArgs(HANDLE_LIST_PANE_WM_LBUTTON_UP, (IntPtr)x, (IntPtr)y);
        }
        
        public static void HandleListPaneWMLButtonDown(int x, int y, bool shift, bool ctrl)
        {
            // shift and ctrl each become a separate slot through IntPtrFromBool, which makes four
            // arguments after the command.
            LogicMethodFourArgs(HANDLE_LIST_PANE_WM_LBUTTON_DOWN, (IntPtr)x, (IntPtr)y, IntPtrFromBool(shift), IntPtrFromBool(ctrl) );
        }

        public static void HandleListPaneWMRButtonDown(int x, int y, bool shift, bool ctrl)
        {
            LogicMethodFourArgs(HANDLE_LIST_PANE_WM_RBUTTON_DOWN, (IntPtr)x, (IntPtr)y, IntPtrFromBool(shift), IntPtrFromBool(ctrl) );
        }

        public static unsafe int GetListPaneSortSpecSortInfoIndexByField(int field)
        {
           int index;
           // The index returned here is what GetListPaneSortSpecDirection takes as sortInfoIndex,
           // so a direction lookup by field runs through this method first.
           LogicMethodTwoArgs(GET_LIST_PANE_SORT_INFO_INDEX_BY_FIELD, (IntPtr)field, (IntPtr)(&index));
           return index;
        }
        
        public static unsafe bool GetListPaneSortSpecDirection(int sortInfoIndex)
        {
           bool direction;
           // Which boolean value means ascending is not fixed here; this wrapper only relays what
           // the call writes.
           LogicMethodTwoArgs(GET_LIST_PANE_SORT_SPEC_DIRECTION, (IntPtr)sortInfoIndex, (IntPtr)(&direction));
           return direction;
        }

        public static unsafe int GetListPaneSortSpecNumSortLevels()
        {
            int num;
            LogicMethodOneArg(GET_LIST_PANE_SORT_SPEC_NUM_SORT_LEVELS, (IntPtr)(&num));
            return num;
        }

        public static unsafe bool ShouldHighlightResults() 
        {
            bool highlight;
            // Getter side of a pair: it reads through a pointer, while SetShouldHighlightResults
            // sends the new flag by value.
            LogicMethodOneArg(SHOULD_HIGHLIGHT_RESULTS, (IntPtr)(&highlight));
            return highlight;
        }

        public static void SetShouldHighlightResults(bool highlight) 
        {
            LogicMethodOneArg(SET_SHOULD_HIGHLIGHT_RESULTS, IntPtrFromBool(highlight));
        }

        public static unsafe bool ShouldAutoScroll()
        {
            bool autoScroll;
            LogicMethodOneArg(SHOULD_AUTO_SCROLL, (IntPtr)(&autoScroll));
            return autoScroll;
        }

        public static unsafe bool ShouldMinimizeToSysTray()
        {
            bool minimize;
            LogicMethodOneArg(SHOULD_MINIMIZE_TO_SYSTRAY, (IntPtr)(&minimize));
            return minimize;
        }
        
        public static void SaveUIState()
        {
            LogicMethodNoArgs(SAVE_UI_STATE);
        }

        public static void LoadUIState()
        {
            LogicMethodNoArgs(LOAD_UI_STATE);
        }

        public static unsafe int CurTabColIndexToFieldIndex(int columnIndex) 
        {
            int fieldIndex;
            // Maps a column position in the current tab to a field index. That field index is what
            // GetFieldStringsToPaint and GetListPaneHighlightTermColor expect as fieldIndex.
            LogicMethodTwoArgs(CUR_TAB_COL_INDEX_TO_FIELD_INDEX, (IntPtr)columnIndex, (IntPtr)(&fieldIndex));
            return fieldIndex;
        }

        public static unsafe bool CurTabColumnIsRightSmall(int columnIndex) 
        {
            bool result;
            LogicMethodTwoArgs(CUR_TAB_COLUMN_IS_RIGHT_SMALL, (IntPtr)columnIndex, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool CurTabColumnIsRightAligned(int columnIndex) 
        {
            bool result;
            LogicMethodTwoArgs(CUR_TAB_COLUMN_IS_RIGHT_ALIGNED, (IntPtr)columnIndex, (IntPtr)(&result));
            return result;
        }

        public static string GetFieldStringsToPaint(int row, int fieldIndex)
        {
            // PushUIUtf8String supplies the slot the call writes into, and PopUIString then turns
            // that slot into the returned string. Every string wrapper here pairs one push with
            // one pop, so the slots stay balanced across calls.
            LogicMethodThreeArgs( GET_FIELD_STRINGS_TO_PAINT, (IntPtr)row, (IntPtr)fieldIndex, PushUIUtf8String() );
            return PopUIString();
        }

        public static unsafe int PrepareListPanePositions(int row, int column, string text)
        {
            int termCount;
            // StringToHGlobalUni copies text into unmanaged memory as null-terminated UTF-16. The
            // copy is freed right after the call, so the call cannot keep using the pointer.
            IntPtr ptr = Marshal.StringToHGlobalUni(text);
            // Row and column go in by value, then the text pointer, and termCount is written
            // through the last slot. GetListPaneHighlightPositionsCount and the info getter take
            // term indexes of the same kind.
            LogicMethodFourArgs(PREPARE_LIST_PANE_POSITIONS, (IntPtr)row, (IntPtr)column, ptr, (IntPtr)(&termCount) );
            Marshal.FreeHGlobal(ptr);
            return termCount;
        }

        public static unsafe int GetListPaneHighlightTermColor(int termIndex, int columnIndex, int fieldIndex)
        {
            int color;
            LogicMethodFourArgs(GET_LIST_PANE_HIGHLIGHT_TERM_COLOR, (IntPtr)termIndex, (IntPtr)columnIndex, (IntPtr)fieldIndex, (IntPtr)(&color) );
            return color;
        }

        public static unsafe int GetListPaneHighlightPositionsCount(int termIndex)
        {
            int count;
            // Gives the number of positions for one term. That count goes with the positionIndex
            // argument of GetListPaneHighlightPositionsInfo.
            LogicMethodTwoArgs(GET_LIST_PANE_HIGHLIGHT_POSITIONS_COUNT, (IntPtr)termIndex, (IntPtr)(&count) );
            return count;
        }

        public static unsafe void GetListPaneHighlightPositionsInfo(int termIndex, int positionIndex, out int start, out int len, out bool firstSubTerm, out bool lastSubTerm)
        {
            int s;
            int l;
            bool f;
            bool las;
            
            // termIndex and positionIndex go in by value. The start, length and the two sub-term
            // flags are written through four local addresses.
            LogicMethodSixArgs( GET_LIST_PANE_HIGHLIGHT_POSITIONS_INFO, 
                                (IntPtr)termIndex, (IntPtr)positionIndex, (IntPtr)(&s), (IntPtr)(&l), (IntPtr)(&f), (IntPtr)(&las) );
              
            // The out parameters are copied from the locals, because their own addresses cannot be
            // passed without fixed.
            start = s;
            len = l;
            firstSubTerm = f;
            lastSubTerm = las;
        }
        
        public static unsafe bool RowIconHelper(int row, out String name, out String originalName, out bool getit, out bool forFolder)
        {
            // Two string slots are pushed, name first and originalName second.
            IntPtr nameHandle = PushUIString();
            IntPtr originalNameHandle = PushUIString();
            // g, ff and status start at false, so any of them the call leaves unwritten comes back
            // as false.
            bool g = false;
            bool ff = false;
            bool status = false;
            
            LogicMethodSixArgs( ROW_ICON_HELPER, (IntPtr)row, nameHandle, originalNameHandle, (IntPtr)(&g), (IntPtr)(&ff), (IntPtr)(&status) );
            
            // The pops run in reverse of the pushes. The first PopUIString belongs to
            // originalNameHandle, which was pushed last; swapping these two lines would swap the
            // two names.
            originalName = PopUIString();
            name = PopUIString();
            getit = g;
            forFolder = ff;
            
            return status;
        }
        
        // Tree Menu Node Data
        //******************************************************************************
        public static void SetNodeDataStatusPaneHeight(IntPtr nodeDataHandle, int height) 
        {
            // The height goes in by value. GetNodeDataStatusPaneHeight reads the same setting back
            // through a pointer.
            LogicMethodTwoArgs(SET_NODE_DATA_STATUS_PANE_HEIGHT, nodeDataHandle, (IntPtr)height);
        }

        public static unsafe int GetNodeDataStatusPaneHeight(IntPtr nodeDataHandle)
        {
            int height;
            LogicMethodTwoArgs( GET_NODE_DATA_STATUS_PANE_HEIGHT, nodeDataHandle, (IntPtr)(&height) );
            return height;
        }

        public static unsafe IntPtr GetSearchesTreeSelectedNodeData()
        {
            IntPtr data;
            // The handle written into data is returned as is. It is the same IntPtr kind that the
            // node data methods in this section take.
            LogicMethodOneArg( GET_SEARCHES_TREE_SELECTED_NODE_DATA, (IntPtr)(&data) );
            return data;
        }

        public static void SetNodeDataStatusPaneMode(IntPtr nodeData, int mode) 
        {
            LogicMethodTwoArgs(SET_NODE_DATA_STATUS_PANE_MODE, nodeData, (IntPtr)mode);
        }

        public static string GetNodeDataSearchUTF8Description(IntPtr nodeDataHandle) 
        {
            // Uses the UTF-8 push variant, while NodeDataConstructFavoritesDisplayName uses the
            // wide one and GetNodeDataHotKeyString the plain one. Each is matched with
            // PopUIString.
            LogicMethodTwoArgs( GET_NODE_DATA_SEARCH_UTF8_DESCRIPTION, nodeDataHandle, PushUIUtf8String() );
            return PopUIString();
        }

        public static unsafe int FindNodeDataSearchColumn(IntPtr data, string column) 
        {
            int fieldNo;
            // The column name is copied as a null-terminated ANSI string. It is freed after the
            // call, and the found field number comes back through fieldNo.
            IntPtr ptr = Marshal.StringToHGlobalAnsi(column);
            LogicMethodThreeArgs( FIND_NODE_DATA_SEARCH_COLUMN, data, ptr, (IntPtr)(&fieldNo) );
            Marshal.FreeHGlobal(ptr);
            return fieldNo;
        }

        public static string NodeDataConstructFavoritesDisplayName(IntPtr nodeDataHandle) 
        {
            LogicMethodTwoArgs( NODE_DATA_CONSTRUCT_FAVORITES_DISPLAY_NAME, nodeDataHandle, PushUIWideString() );
            return PopUIString();
        }

        public static unsafe int GetNodeDataIconIndex(IntPtr nodeDataHandle) 
        {
            int index;
            // The icon index and the image index are separate queries on the same node handle,
            // each written through its own local.
            LogicMethodTwoArgs( GET_NODE_DATA_ICON_INDEX, nodeDataHandle, (IntPtr)(&index) );
            return index;
        }

        public static unsafe int GetNodeDataImageIndex(IntPtr nodeDataHandle)
        {
            int index;
            LogicMethodTwoArgs( GET_NODE_DATA_IMAGE_INDEX, nodeDataHandle, (IntPtr)(&index) );
            return index;
        }

        public static string GetNodeDataHotKeyString(IntPtr nodeDataHandle) 
        {
            LogicMethodTwoArgs( GET_NODE_DATA_HOT_KEY_STRING, nodeDataHandle, PushUIString() );
            return PopUIString();
        }

        // Tab Tree View
        //******************************************************************************
        public static void OrganizeSearches(bool forceSearches, bool forceFavorites) 
        {
            // The two force flags occupy separate slots, searches first and favorites second.
            LogicMethodTwoArgs(ORGANIZE_SEARCHES, IntPtrFromBool(forceSearches), IntPtrFromBool(forceFavorites));
        }

        // BELDAFEN State
        //******************************************************************************
        public static void MaybeRetainIndexMinimizedFromStateIni() 
        {
            // No arguments: whether anything is retained depends only on state behind the
            // dispatcher.
            LogicMethodNoArgs(MAYBE_RETAIN_INDEX_MINIMIZED_FROM_STATE_INI);
        }

        public static void MaybeRetainStoreEmailBodiesFromStateIni() 
        {
            LogicMethodNoArgs(MAYBE_RETAIN_STORE_EMAIL_BODIES_FROM_STATE_INI);
        }
        
        // -----------
        // X1RunParams
        // -----------
        public static void HandlePowerBroadcast()
        {
            LogicMethodNoArgs(HANDLE_POWER_BROADCAST);
        }

        public static unsafe bool IsAdminInstall()
        {
            bool result;
            // The edition, mode and parameter queries from here on share one shape: a bool local
            // whose address is the only argument, returned after the call.
            LogicMethodOneArg(IS_ADMIN_INSTALL, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool IsYahooEdition()
        {
            bool result;
            LogicMethodOneArg(IS_YAHOO_EDITION, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool IsCylaraEdition()
        {
            bool result;
            LogicMethodOneArg(IS_CYLARA_EDITION, (IntPtr)(&result));
            return result;
        }

        public static string GetStringFromReg(string value, string def)
        {
            // Both strings are copied as ANSI. The output slot is pushed inline as the third
            // argument.
            IntPtr valuePtr = Marshal.StringToHGlobalAnsi(value);
            IntPtr defPtr = Marshal.StringToHGlobalAnsi(def);

            LogicMethodThreeArgs(GET_STRING_FROM_REG, valuePtr, defPtr, PushUIString() );

            // The input copies are freed before the pop. This is fine, because the result sits in
            // the pushed slot and not in valuePtr or defPtr.
            Marshal.FreeHGlobal(valuePtr);
            Marshal.FreeHGlobal(defPtr);

            return PopUIString();
        }

        public static void SaveStringInReg(string value, string str)
        {
            // Forwards with hkcu set to true, so SaveStringInReg("a", "b") behaves exactly like
            // SaveStringInReg("a", "b", true).
            SaveStringInReg(value, str, true);
        }

        public static void SaveStringInReg(string value, string str, bool hkcu)
        {
            IntPtr valuePtr = Marshal.StringToHGlobalAnsi(value);
            IntPtr strPtr = Marshal.StringToHGlobalAnsi(str);

            // hkcu is sent by value in the third slot. Nothing is read back, so a failed save is
            // not reported to the caller.
            LogicMethodThreeArgs(SAVE_STRING_IN_REG, valuePtr, strPtr, IntPtrFromBool(hkcu));

            Marshal.FreeHGlobal(valuePtr);
            Marshal.FreeHGlobal(strPtr);
        }

        public static void SetMainWindowHandleInRegistry(IntPtr handle)
        {
            // The window handle is passed through unchanged.
            LogicMethodOneArg(SET_MAIN_WINDOW_HANDLE_IN_REGISTRY, handle);
        }

        public static void SetApplicationWindowHandleInRegistry(IntPtr handle)
        {
            LogicMethodOneArg(SET_APPLICATION_WINDOW_HANDLE_IN_REGISTRY, handle);
        }

        public static void HandleOpenSavedSearchMessage()
        {
            LogicMethodNoArgs(HANDLE_OPEN_SAVED_SEARCH_MESSAGE);
        }

        public static void InitProductStrings()
        {
            LogicMethodNoArgs(INIT_PRODUCT_STRINGS);
        }

        public static unsafe bool IsTrialMode()
        {
            bool result;
            LogicMethodOneArg(IS_TRIAL_MODE, (IntPtr)(&result));
            return result;
        }

        public static string GetDataPath()
        {
            // A wide string slot is pushed for the path and popped into the returned string. The
            // other path and name getters below follow the same pattern.
            LogicMethodOneArg(GET_DATA_PATH, PushUIWideString() );
            return PopUIString();
        }

        public static string GetExePath()
        {
            LogicMethodOneArg(GET_EXE_PATH, PushUIWideString() );
            return PopUIString();
        }

        public static string GetBaseRegName()
        {
            LogicMethodOneArg(GET_BASE_REG_NAME, PushUIWideString() );
            return PopUIString();
        }

        public static string GetX1EmailSignature()
        {
            LogicMethodOneArg(GET_X1_EMAIL_SIGNATURE, PushUIWideString() );
            return PopUIString();

        }

        public static string GetRequiredImageResPath(string filename)
        {
            IntPtr filenamePtr = Marshal.StringToHGlobalAnsi(filename);
            // The push is evaluated as the second argument. The filename copy is freed before the
            // pop, which leaves the result unaffected.
            LogicMethodTwoArgs( GET_REQUIRED_IMG_RES_PATH, filenamePtr, PushUIString() );
            Marshal.FreeHGlobal(filenamePtr);
            return PopUIString();
        }

        public static unsafe bool IsPaidMode()
        {
            bool result;
            LogicMethodOneArg(IS_PAID_MODE, (IntPtr)(&result));
            return result;
        }

        public static void SetLoadAtStartup()
        {
            LogicMethodNoArgs(SET_LOAD_AT_STARTUP);
        }

        public static void SetX1IsClosing()
        {
            LogicMethodNoArgs(SET_X1_IS_CLOSING);
        }

        public static unsafe bool IsFirstRun()
        {
            bool result;
            LogicMethodOneArg(IS_FIRST_RUN, (IntPtr)(&result));
            return result;
        }

        public static void BrowseInNewWindow(string url)
        {
            // The url is copied as ANSI and freed after the call. Non-ANSI characters may not
            // survive that conversion.
            IntPtr urlPtr = Marshal.StringToHGlobalAnsi(url);
            LogicMethodOneArg(BROWSE_IN_NEW_WINDOW, urlPtr);
            Marshal.FreeHGlobal(urlPtr);
        }

        public static string GenerateErrorHTML(string msg)
        {
            // Text goes out as UTF-16 and comes back through a wide slot. GetMP3Tags and
            // ButtonCaptionEncode instead send ANSI and use the plain slot.
            IntPtr msgPtr = Marshal.StringToHGlobalUni(msg);
            LogicMethodTwoArgs(GENERATE_ERROR_HTML, msgPtr, PushUIWideString());
            Marshal.FreeHGlobal(msgPtr);
            return PopUIString();
        }

        public static void SendQuitToX1Service()
        {
            LogicMethodNoArgs(SEND_QUIT_TO_X1_SERVICE);
        }

        public static string GetMP3Tags(string filename)
        {
            IntPtr filenamePtr = Marshal.StringToHGlobalAnsi(filename);
            LogicMethodTwoArgs(GET_MP3_TAGS, filenamePtr, PushUIString());
            Marshal.FreeHGlobal(filenamePtr);
            return PopUIString();
        }
        public static unsafe bool CanUseStellent()
        {
            bool result;
            LogicMethodOneArg(CAN_USE_STELLENT, (IntPtr)(&result));
            return result;
        }

        public static string ButtonCaptionEncode(string caption)
        {
            IntPtr captionPtr = Marshal.StringToHGlobalAnsi(caption);
            LogicMethodTwoArgs(BUTTON_CAPTION_ENCODE, captionPtr, PushUIString());
            Marshal.FreeHGlobal(captionPtr);
            return PopUIString();
        }

        public static void UpdateHeaderPanelVisibility()
        {
            LogicMethodNoArgs(UPDATE_HEADER_PANEL_VISIBILITY);
        }

        public static void ResetLastSelectedItemNum()
        {
            LogicMethodNoArgs(RESET_LAST_SELECTED_ITEM_NUM);
        }

        public static void CreateHeaderObject()
        {
            LogicMethodNoArgs(CREATE_HEADER_OBJECT);
        }

        public static void SetupSearchTerms(string main, bool updatePluginTerms)
        {
            IntPtr mainPtr = Marshal.StringToHGlobalUni(main);
            // The search text is copied as UTF-16, and the plugin flag fills the second slot. The
            // copy is freed once the call returns.
            LogicMethodTwoArgs(SETUP_SEARCH_TERMS, mainPtr, IntPtrFromBool(updatePluginTerms));
            Marshal.FreeHGlobal(mainPtr);
        }

        public static void KillX1Systray(bool doItQuickly)
        {
            // doItQuickly is passed as a flag. How quickly it acts is not controlled on this side.
            LogicMethodOneArg(KILL_X1_SYSTRAY, IntPtrFromBool(doItQuickly));
        }

        public static void SignalX1Systray()
        {
            LogicMethodNoArgs(SIGNAL_X1_SYSTRAY);
        }

        public static void CreateX1IsClosingMutex()
        {
            // DestroyX1IsClosingMutex is the counterpart. The wrapper keeps no handle, so the
            // create and destroy calls must be paired by callers.
            LogicMethodNoArgs(CREATE_X1_IS_CLOSING_MUTEX);
        }

        public static void DestroyX1IsClosingMutex()
        {
            LogicMethodNoArgs(DESTROY_X1_IS_CLOSING_MUTEX);
        }

        public static void HandleSavedSearchExecute()
        {
            // The single argument is always false here, so callers of this wrapper cannot choose
            // it.
            LogicMethodOneArg(HANDLE_SAVED_SEARCH_EXECUTE, IntPtrFromBool(false));
        }

        public static unsafe bool ParamOpenSaveSearch()
        {
            bool result;
            LogicMethodOneArg(PARAM_OPEN_SAVED_SEARCH, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool ParamDeskbandHelp()
        {
            bool result;
            LogicMethodOneArg(PARAM_DESKBAND_HELP, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool ParamDeskbandSearch()
        {
            bool result;
            LogicMethodOneArg(PARAM_DESKBAND_SEARCH, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool ParamMsSearch()
        {
            bool result;
            LogicMethodOneArg(PARAM_MS_SEARCH, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool ParamAdminMode()
        {
            bool result;
            LogicMethodOneArg(PARAM_ADMIN_MODE, (IntPtr)(&result));
            return result;
        }

        public static unsafe IntPtr GetCurTabHeaderPanel()
        {
            IntPtr result;
            // The current tab's panel comes from the dispatcher. GetTabHeaderPanel asks for a
            // specific tabid instead.
            LogicMethodOneArg(GET_CUR_TAB_HEADER_PANEL, (IntPtr)(&result));
            return result;
        }

        public static unsafe IntPtr GetTabHeaderPanel(int tabid)
        {
            IntPtr result;
            LogicMethodTwoArgs(GET_TAB_HEADER_PANEL, (IntPtr)tabid, (IntPtr)(&result));
            return result;
        }

        public static void SetTabHeaderPanel(int tabid, IntPtr handle)
        {
            // Stores a panel handle for a tab id. GetTabHeaderPanel with the same id is the read
            // side.
            LogicMethodTwoArgs(SET_TAB_HEADER_PANEL, (IntPtr)tabid, handle);
        }

        public static void SetTabHeaderPaintBox(int tabid, int handle)
        {
            // Unlike SetTabHeaderPanel, the paint box handle arrives as an int and is widened to
            // IntPtr.
            LogicMethodTwoArgs(SET_TAB_HEADER_PAINT_BOX, (IntPtr)tabid, (IntPtr)handle);
        }

        public static void InitColumnHeaderPanels(int tabid)
        {
            LogicMethodOneArg(INIT_COLUMN_HEADER_PANELS, (IntPtr)tabid);
        }

        public static unsafe bool ShouldStartMinimized()
        {
            bool result;
            LogicMethodOneArg(SHOULD_START_MINIMIZED, (IntPtr)(&result));
            return result;
        }

        public static unsafe bool MaybeRunUnitTests()
        {
            bool result;
            LogicMethodOneArg(MAYBE_RUN_UNIT_TESTS, (IntPtr)(&result));
            return result;
        }

        public static void PrepareForNormalRun(IntPtr mainWindowHandle)
        {
            // mainWindowHandle fills both slots, and then the same handle is recorded through both
            // registry setters, main window first. The three calls run in sequence with no result
            // checked between them.
            LogicMethodTwoArgs(PREPARE_FOR_NORMAL_RUN, mainWindowHandle, mainWindowHandle);
            SetMainWindowHandleInRegistry(mainWindowHandle);
            SetApplicationWindowHandleInRegistry(mainWindowHandle);
        }

        public static unsafe bool InitFilePositions()
        {
            bool positionFound;
            // positionFound is returned as written by the call. The file highlight getters below
            // work on the positions set up here and by PrepareFilePositions.
            LogicMethodOneArg(INIT_FILE_POSITIONS, (IntPtr)(&positionFound) );
            return positionFound;
        }

        public static unsafe int GetFileHighlightTermsCount()
        {
            int ret;
            LogicMethodOneArg(GET_FILE_HIGHLIGHT_TERMS_COUNT, (IntPtr)(&ret) );
            return ret;
        }

        public static void PrepareFilePositions(string text)
        {
            // The text is copied as UTF-16 and freed after the call, so the positions are computed
            // during the call, before the copy disappears.
            IntPtr textPtr = Marshal.StringToHGlobalUni(text);
            LogicMethodOneArg(PREPARE_FILE_POSITIONS, textPtr);
            Marshal.FreeHGlobal(textPtr);
        }

        public static unsafe int GetFileHighlightPositionsCount(int termIndex)
        {
            int ret;
            // Gives the per-term count that bounds positionIndex in GetFileHighlightPositionsInfo,
            // as in the list pane version.
            LogicMethodTwoArgs( GET_FILE_HIGHLIGHT_POSITIONS_COUNT, (IntPtr)termIndex, (IntPtr)(&ret) );
            return ret;
        }

        public static unsafe void GetFileHighlightPositionsInfo(int termIndex, int positionIndex, out int start, out int len, out  bool firstSubTerm, out bool lastSubTerm)
        {
            int s;
            int l;
            bool fs;
            bool ls;

            // Two indexes in by value, and four results out through local addresses: start,
            // length, first flag, last flag.
            LogicMethodSixArgs( GET_FILE_HIGHLIGHT_POSITIONS_INFO, (IntPtr)termIndex, (IntPtr)positionIndex, (IntPtr)(&s), (IntPtr)(&l), (IntPtr)(&fs), (IntPtr)(&ls));

            // Copied into the out parameters after the call, for the same addressing reason as in
            // GetColumnSortInfo.
            start = s;
            len = l;
            firstSubTerm = fs;
            lastSubTerm = ls;
        }

        public static unsafe int GetFileHighlightTermColor(int termIndex)
        {
            int color;
            LogicMethodTwoArgs(GET_FILE_HIGHLIGHT_TERM_COLOR, (IntPtr)termIndex, (IntPtr)(&color) );
            return color;
        }

        public static void ReleaseFilePositions()
        {
            // Release side of the file positions set up by InitFilePositions and
            // PrepareFilePositions. Queries are meant to come before this call.
            LogicMethodNoArgs(RELEASE_FILE_POSITIONS);
        }

        public static void FixLoadingServerNodes()
        {
            LogicMethodNoArgs(FIX_LOADING_SERVER_NODES);
        }

        public static unsafe bool IsInFavorites(IntPtr handle)
        {
            bool result;
            // Query side of a pair; SetInFavorites changes the flag for a node handle.
            LogicMethodTwoArgs(IS_IN_FAVORITES, handle, (IntPtr)(&result));
            return result;
        }

        public static void HandleSearchesMenuServerFolderPopup(string caption)
        {
            // The caption is copied as UTF-16 and freed after the call.
            IntPtr captionPtr = Marshal.StringToHGlobalUni(caption);
            LogicMethodOneArg(HANDLE_SEARCHES_MENU_SERVER_FOLDER_POPUP, captionPtr);
            Marshal.FreeHGlobal(captionPtr);
        }


        public static void SetInFavorites(IntPtr nodeHandle, bool flag)
        {
            LogicMethodTwoArgs(SET_IN_FAVORITES, nodeHandle, IntPtrFromBool(flag));
        }

        public static void CreateSavedSearchesTree(int handle)
        {
            // The tree handle arrives as an int and is widened. DestroySavedSearchesTree is the
            // teardown call.
            LogicMethodOneArg(CREATE_SAVED_SEARCHES_TREE, (IntPtr)handle);
        }

        public static void CreateFavoritesTree(int handle)
        {
            // Same as the searches tree, but for favorites; DestroyFavoritesTree is the
            // counterpart.
            LogicMethodOneArg(CREATE_FAVORITES_TREE, (IntPtr)handle);
        }

        public static void DestroySavedSearchesTree()
        {
            LogicMethodNoArgs(DESTROY_SAVED_SEARCHES_TREE);
        }

        public static void DestroyFavoritesTree()
        {
            LogicMethodNoArgs(DESTROY_FAVORITES_TREE);
        }

        public static void SaveFavoritesTree()
        {
            // Takes no arguments, so which favorites tree gets saved is decided by the
            // dispatcher's own state.
            LogicMethodNoArgs(SAVE_FAVORITES_TREE);
        }

        public static void SaveSearchesTree()
        {
            LogicMethodNoArgs(SAVE_SEARCHES_TREE);
        }

        public static void FreeAllAvailableLocalSearches()
        {
            // The local and server search lists are freed by separate commands. Calling one leaves
            // the other untouched on this side.
            LogicMethodNoArgs(FREE_ALL_AVAILABLE_LOCAL_SEARCHES);
        }

        public static void FreeAllAvailableServerSearches()
        {
            LogicMethodNoArgs(FREE_ALL_AVAILABLE_SERVER_SEARCHES);
        }

        public static void ClearSearchesSelection()
        {
            // Takes no arguments and returns nothing, like the other plain command forwards in
            // this class.
            LogicMethodNoArgs(CLEAR_SEARCHES_SELECTION);
        }
        
        
    }
}
