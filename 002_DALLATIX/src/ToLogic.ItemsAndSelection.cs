/*
 * Wraps many native logic calls as static C# methods, each of which reduces to one LogicMethod
 * call taking an operation constant and up to six IntPtr arguments. Inputs go across as IntPtr
 * casts of ints, IntPtrFromBool values, or strings copied into unmanaged UTF-16 memory that is
 * freed right after the call. Outputs come back through the addresses of local variables, which
 * the callee fills, and through string buffers from PushUIWideString that are read back with
 * PopUIString. Some methods form sequences: a Begin or First call yields a handle or iterator that
 * the matching Next calls carry forward.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DALLATIX
{
    // If the UI is only calling one particular logic function, it should add
    // a helper method and mark it private.
    partial class ToLogic
    {
        /// <summary>
        /// The path is copied into unmanaged memory as a null-terminated UTF-16 string for the
        /// length of the call, and the callee writes the bool result into r through its address.
        /// </summary>
        public static bool ViewThisFile(string fn)
        {
            bool r;
            IntPtr fp = Marshal.StringToHGlobalUni(fn);

            unsafe
            {
                // Taking the address of a local needs no fixed block because locals never move,
                // but the pointer is valid only until this method returns, so the callee must not
                // keep it.
                IntPtr rp = new IntPtr(&r);
                LogicMethodTwoArgs(VIEW_THIS_FILE, fp, rp);
            }

            // Freed only after the call, since the callee reads the path through fp until it
            // returns.
            Marshal.FreeHGlobal(fp);

            return r;
        }

        public static void DoForegroundAndIconicChecks(bool isInForeground)
        {
            LogicMethodOneArg(DO_FOREGROUND_AND_ICONIC_CHECKS,
                              IntPtrFromBool(isInForeground));
        }

        /// <summary>
        /// The three int settings travel as IntPtr values, while schemaUID and connectorUID are
        /// passed by address, so their full 64 bits reach the callee even in a process where IntPtr
        /// is 32 bits wide.
        /// </summary>
        public static void RegisterPSAHandler(IntPtr handle, int psaType,
                              int inputType, int indexLocation, long schemaUID,
                              long connectorUID)
        {
            unsafe
            {
                LogicMethodSixArgs(REGISTER_PSA_HANDLER, handle,
                                   (IntPtr)psaType, (IntPtr)inputType,
                                   (IntPtr)indexLocation,
                                   new IntPtr(&schemaUID),
                                   new IntPtr(&connectorUID));
            }
        }

        /// <summary>
        /// The callee advances the iterator and writes the item's table into t and its number into
        /// n. The locals are needed because an out parameter's address cannot be taken without a
        /// fixed block, so tab is assigned from t afterwards.
        /// </summary>
        public static int GetNextPSAItem(IntPtr iterator, out IntPtr tab)
        {
            int n;
            IntPtr t;

            unsafe
            {
                LogicMethodThreeArgs(GET_NEXT_PSA_ITEMNUM, iterator,
                                     new IntPtr(&t), new IntPtr(&n));
            }

            tab = t;
            return n;
        }

        public static bool IsSingleRemoteItem(IntPtr iterator)
        {
            bool r;

            unsafe
            {
                LogicMethodTwoArgs(IS_SINGLE_REMOTE_ITEM, iterator,
                                   new IntPtr(&r));
            }

            return r;
        }

        /// <summary>
        /// Same output pattern as GetNextPSAItem, with t and n filled for the iterator's single
        /// remote item; IsSingleRemoteItem reports whether the callee sees that case for the
        /// iterator.
        /// </summary>
        public static int GetSingleRemoteItemNum(IntPtr iterator, out IntPtr tab)
        {
            int n;
            IntPtr t;

            unsafe
            {
                LogicMethodThreeArgs(GET_SINGLE_REMOTE_ITEMNUM, iterator,
                                     new IntPtr(&t), new IntPtr(&n));
            }

            tab = t;
            return n;
        }

        /// <summary>
        /// Returns the stopped flag exactly as the callee writes it, so a true result reports a
        /// stop seen on the native side.
        /// </summary>
        public static bool StepProgressDialog()
        {
            bool stopped;

            unsafe
            {
                LogicMethodOneArg(STEP_PROGRESS_DIALOG, new IntPtr(&stopped));
            }

            return stopped;
        }

        /// <summary>
        /// The callee writes into the wide buffer from PushUIWideString, and PopUIString right
        /// after returns it; in every method of this file that pushes, the pushes and pops stay
        /// paired one to one.
        /// </summary>
        public static string GetFileItemPath(IntPtr tab, int itemNum)
        {
            LogicMethodThreeArgs(GET_FILE_ITEM_PATH, tab, (IntPtr)itemNum,
                                 PushUIWideString());
            return PopUIString();
        }

        public static string GetFileItemName(IntPtr tab, int itemNum)
        {
            LogicMethodThreeArgs(GET_FILE_ITEM_NAME, tab, (IntPtr)itemNum,
                                 PushUIWideString());
            return PopUIString();
        }

        public static bool FileItemIsFolder(IntPtr tab, int itemNum)
        {
            bool b;
            unsafe
            {
                LogicMethodThreeArgs(FILE_ITEM_IS_FOLDER, tab, (IntPtr)itemNum,
                                     new IntPtr(&b));
            }
            return b;
        }

        /// <summary>
        /// searchTerms is freed before the pop, because only the output buffer has to outlive the
        /// call, not the input copy.
        /// </summary>
        public static string GetFacets(IntPtr nodeDataHandle, string searchTerms, int field)
        {
            IntPtr p = Marshal.StringToHGlobalUni(searchTerms);
            LogicMethodFourArgs(GET_FACETS, nodeDataHandle, p, (IntPtr)field,
                                PushUIWideString());
            Marshal.FreeHGlobal(p);
            return PopUIString();
        }

        /// <summary>
        /// Takes no input; the whole result arrives as one string in a single pushed buffer.
        /// </summary>
        public static string GetDateRanges()
        {
            LogicMethodOneArg(GET_DATE_RANGES, PushUIWideString());
            return PopUIString();
        }

        /// <summary>
        /// Both strings are allocated before the call and freed after it, and the match count comes
        /// back through n.
        /// </summary>
        public static int GetColumnSearchResultCount(IntPtr nodeDataHandle, string columnName, string term)
        {
            int n;

            IntPtr c = Marshal.StringToHGlobalUni(columnName);
            IntPtr t = Marshal.StringToHGlobalUni(term);

            unsafe
            {
                LogicMethodFourArgs(GET_COLUMN_SEARCH_RESULT_COUNT,
                                    nodeDataHandle, c, t, new IntPtr(&n));
            }

            Marshal.FreeHGlobal(c);
            Marshal.FreeHGlobal(t);

            return n;
        }

        /// <summary>
        /// Three output buffers are pushed in the order names, emails, clients and popped in
        /// reverse, so the last pushed (cs) fills clients and the first (ns) fills names;
        /// reordering either side would swap the outputs. The uint result is written into ret.
        /// </summary>
        public static uint PseudoContactLookUp(string selectedText, string absorbedText,
                                               out string names, out string emails, out string clients)
        {
            IntPtr s = Marshal.StringToHGlobalUni(selectedText);
            IntPtr a = Marshal.StringToHGlobalUni(absorbedText);
            IntPtr ns = PushUIWideString();
            IntPtr es = PushUIWideString();
            IntPtr cs = PushUIWideString();
            uint ret;
            unsafe
            {
                LogicMethodSixArgs(PSEUDO_CONTACT_LOOKUP, s, a, ns, es, cs, new IntPtr(&ret));
            }
            Marshal.FreeHGlobal(s);
            Marshal.FreeHGlobal(a);
            clients = PopUIString();
            emails = PopUIString();
            names = PopUIString();
            return ret;
        }

        /// <summary>
        /// kind is passed as a plain value and the two strings as temporary UTF-16 copies that are
        /// freed once the call returns.
        /// </summary>
        public static void PseudoContactAction(int kind,
                                               string names, string emails)
        {
            IntPtr ns = Marshal.StringToHGlobalUni(names);
            IntPtr es = Marshal.StringToHGlobalUni(emails);
            LogicMethodThreeArgs(PSEUDO_CONTACT_ACTION, (IntPtr)kind, ns, es);
            Marshal.FreeHGlobal(ns);
            Marshal.FreeHGlobal(es);
        }

        /// <summary>
        /// iter is copied into the local i because a ref parameter's address cannot be taken
        /// without a fixed block. The callee advances i, which is copied back so the next call
        /// continues from it. The buffers pushed as f then c are popped as column, then facet.
        /// </summary>
        public static bool GetNextSearchFacet(IntPtr nodeDataHandle, ref int iter, out string facetName, out string columnName, out int field)
        {
            int i = iter;
            IntPtr f = PushUIWideString();
            IntPtr c = PushUIWideString();
            int n;
            bool r;

            unsafe
            {
                LogicMethodSixArgs(GET_NEXT_SEARCH_FACET, nodeDataHandle,
                                   new IntPtr(&i), f, c, new IntPtr(&n), new IntPtr(&r));
            }
        
            columnName = PopUIString();
            facetName = PopUIString();
            field = n;
            iter = i;

            return r;
        }

        /// <summary>
        /// fields is marshalled as an ANSI string, unlike the other string inputs in this file,
        /// which are all UTF-16 copies.
        /// </summary>
        public static void CopySelectedRowsToClipboard(string fields)
        {
            IntPtr fieldsPtr = Marshal.StringToHGlobalAnsi(fields);
            LogicMethodOneArg(COPY_SELECTED_ROWS_TO_CLIPBOARD, fieldsPtr);
            Marshal.FreeHGlobal(fieldsPtr);
        }

        public static string GetFieldString(IntPtr tab, int itemNum, int field)
        {
            LogicMethodFourArgs(GET_FIELD_STRING, tab, (IntPtr)itemNum,
                                (IntPtr)field, PushUIWideString());
            return PopUIString();
        }

        /// <summary>
        /// s is only borrowed for the call and freed afterwards, so anything the callee keeps must
        /// be its own copy.
        /// </summary>
        public static void SetFieldString(IntPtr tab, int itemNum, int field,
                                          string s)
        {
            IntPtr p = Marshal.StringToHGlobalUni(s);
            LogicMethodFourArgs(SET_FIELD_STRING, tab, (IntPtr)itemNum,
                                (IntPtr)field, p);
            Marshal.FreeHGlobal(p);
        }

        public static void MaybeShowLotusScannerPausedMsg()
        {
            LogicMethodNoArgs(MAYBE_SHOW_LOTUS_SCANNER_PAUSED_MSG);
        }

        public static bool DoDisableLotusAutoSignIn()
        {
            bool autosignin;

            unsafe
            {
                LogicMethodOneArg(DO_DISABLE_LOTUS_AUTO_SIGN_IN, new IntPtr(&autosignin));
            }

            return autosignin;
        }

        public static void ReleaseItemList()
        {
            LogicMethodNoArgs(RELEASE_ITEMLIST);
        }

        public static void ResetItemnumIterator(IntPtr handle)
        {
            LogicMethodOneArg(RESET_ITEMNUM_ITERATOR, handle);
        }

        public static void SetPSAHandlerOptions(IntPtr handle, int options)
        {
            LogicMethodTwoArgs(SET_PSA_HANDLER_OPTIONS, handle, (IntPtr)options);
        }

        public static string GetGlobalTagsList()
        {
            LogicMethodOneArg(GET_GLOBAL_TAG_LIST, PushUIWideString());
            return PopUIString();
        }

        /// <summary>
        /// Only the first of the six slots carries a destination, for the single int that becomes
        /// the out value; the other five are passed as IntPtr.Zero.
        /// </summary>
        public static void OptionsGetMoreIndexSettings(out int X1Obj_Server_ServerMaxWordBytes)
        {
            int i;
            unsafe
            {
                IntPtr ip = new IntPtr(&i);
                LogicMethodSixArgs(OPTIONS_GET_MORE_INDEX_SETTINGS, ip, 
                                   IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }

            X1Obj_Server_ServerMaxWordBytes = i;
        }

        public static bool IsRemoteDataSource(IntPtr tab)
        {
            bool r;

            unsafe
            {
                LogicMethodTwoArgs(IS_REMOTE_DATA_SOURCE, tab, new IntPtr(&r));
            }

            return r;
        }

        /// <summary>
        /// The column index comes back in r, and the copy of the name is freed after the call.
        /// </summary>
        public static int FindColumnByName(IntPtr tab, string column)
        {
            IntPtr c = Marshal.StringToHGlobalUni(column);
            int r;

            unsafe
            {
                LogicMethodThreeArgs(FIND_COLUMN_BY_NAME, tab, c, new IntPtr(&r));
            }

            Marshal.FreeHGlobal(c);
            return r;
        }

        /// <summary>
        /// Four buffers are pushed for address, command, name and password in argument order and
        /// popped in reverse, so password is popped first; the pop order has to mirror the push
        /// order exactly.
        /// </summary>
        public static void
        GetServerLoginInfo(IntPtr tab, out string address, out string command,
                           out string name, out string password)
        {
            LogicMethodFiveArgs(GET_SERVER_LOGIN_INFO, tab, PushUIWideString(),
                                PushUIWideString(), PushUIWideString(), 
                                PushUIWideString());

            password = PopUIString(); name = PopUIString();
            command = PopUIString(); address = PopUIString();

        }

        /// <summary>
        /// Unlike the field readers above, this one takes only itemNum, with no table handle.
        /// </summary>
        public static string GetHashableFieldStrings(int itemNum)
        {
            LogicMethodTwoArgs(GET_HASHABLE_FIELD_STRINGS, (IntPtr)itemNum, 
                               PushUIWideString());
            return PopUIString();
        }

        /// <summary>
        /// Writes the item count into total and returns the handle that GetNextDBItem then takes,
        /// one item number per call.
        /// </summary>
        public static IntPtr BeginDBItemIteration(int dbID, out int total)
        {
            IntPtr r;
            int t;

            unsafe
            {
                LogicMethodThreeArgs(BEGIN_DB_ITEM_ITERATION, (IntPtr)dbID,
                                     new IntPtr(&t), new IntPtr(&r));
            }

            total = t;
            return r;
        }

        public static int GetNextDBItem(IntPtr handle)
        {
            int r;

            unsafe
            {
                LogicMethodTwoArgs(GET_NEXT_DB_ITEM, handle, new IntPtr(&r));
            }

            return r;
        }

        public static void EraseIndex(int dbID)
        {
            LogicMethodOneArg(ERASE_INDEX, (IntPtr)dbID);
        }

        public static void SetScannerThreadEnabled(bool enabled)
        {
            LogicMethodOneArg(SET_SCANNER_THREAD_ENABLED, IntPtrFromBool(enabled));
        }

        /// <summary>
        /// terms is freed before the pop, as in GetFacets, because the pushed buffer alone carries
        /// the result.
        /// </summary>
        public static string GetReportTerms(string terms)
        {
            IntPtr p = Marshal.StringToHGlobalUni(terms);
            LogicMethodTwoArgs(GET_REPORT_TERMS, p, PushUIWideString());
            Marshal.FreeHGlobal(p);
            return PopUIString();
        }

        public static string GetSearchNodeValueByTagID(IntPtr nodeDataHandle, string tag)
        {
            IntPtr t = Marshal.StringToHGlobalUni(tag);
            LogicMethodThreeArgs(GET_SEARCH_NODE_VALUE_BY_TAG_ID,
                                 nodeDataHandle, t, PushUIString());
            Marshal.FreeHGlobal(t);
            return PopUIString();
        }

        public static string GetConnectorsForSearch(IntPtr nodeDataHandle)
        {
            LogicMethodTwoArgs(GET_CONNECTORS_FOR_SEARCH, nodeDataHandle,
                               PushUIWideString());
            return PopUIString();
        }

        public static bool IsServerSearchFeatureEnabled(IntPtr nodeDataHandle, string feature)
        {
            bool r;
            IntPtr f = Marshal.StringToHGlobalUni(feature);

            unsafe
            {
                LogicMethodThreeArgs(IS_SERVER_SEARCH_FEATURE_ENABLED,
                                     nodeDataHandle, f, new IntPtr(&r));
            }

            Marshal.FreeHGlobal(f);

            return r;
        }

        /// <summary>
        /// Three numbers come back through the locals i, c and s, where s is a 64-bit long for the
        /// size, and a string comes back through one pushed buffer; terms is freed last, after the
        /// pop.
        /// </summary>
        public static void GetReportPreviewValues(string terms, out int indexed,
                                                  out int count, out long size,
                                                  out string values)
        {
            IntPtr p = Marshal.StringToHGlobalUni(terms);
            int i, c; long s;

            unsafe
            {
                LogicMethodFiveArgs(GET_REPORT_PREVIEW_VALUES, p, new IntPtr(&i),
                                    new IntPtr(&c), new IntPtr(&s), PushUIWideString());
            }

            indexed = i;
            count = c;
            size = s;
            values = PopUIString();

            Marshal.FreeHGlobal(p);
        }

        /// <summary>
        /// Here the pop comes before FreeHGlobal, and either order works because the result buffer
        /// and the terms copy are separate allocations.
        /// </summary>
        public static void GetReportDocumentTypeValues(string terms, out string values)
        {
            IntPtr p = Marshal.StringToHGlobalUni(terms);
            LogicMethodTwoArgs(GET_REPORT_DOCTYPE_VALUES, p, PushUIWideString());
            values = PopUIString();
            Marshal.FreeHGlobal(p);
        }

        /// <summary>
        /// Starts a selection walk: the callee sets the iterator i, the item's table t and the item
        /// number n, each through a local because out parameters cannot be addressed directly. Pass
        /// the returned iter to GetNextSelection.
        /// </summary>
        public static int GetFirstSelection(out int iter, out IntPtr tab)
        {
            int n, i;
            IntPtr t;

            unsafe
            {
                LogicMethodThreeArgs(GET_FIRST_SELECTION,
                                     new IntPtr(&i), new IntPtr(&t), new IntPtr(&n));
            }

            iter = i;
            tab = t;

            return n;
        }

        public static IntPtr GetCurrentTab()
        {
            IntPtr t;

            unsafe
            {
                LogicMethodOneArg(GET_CURRENT_TAB, new IntPtr(&t));
            }

            return t;
        }

        // Get the next selected item.  The value of "tab" will be set as a
        // side effect; pass along "iter" from the most recent call.
        public static int GetNextSelection(ref int iter, out IntPtr tab)
        {
            int n;
            // Copied into a local so its address can be taken, and the updated value is written
            // back to iter after the call.
            int i = iter;
            IntPtr t;

            unsafe
            {
                LogicMethodThreeArgs(GET_NEXT_SELECTION,
                                     new IntPtr(&i), new IntPtr(&t), new IntPtr(&n));
            }

            iter = i;
            tab = t;

            return n;
        }

        public static bool IsFileTreeNodePathExternal(IntPtr nodeData)
        {
            bool r;

            unsafe
            {
                LogicMethodTwoArgs(IS_FILE_TREE_NODE_PATH_EXTERNAL, nodeData,
                                   new IntPtr(&r));
            }

            return r;
        }

        public static string GetHiddenExternalDrives()
        {
            LogicMethodOneArg(GET_HIDDEN_EXTERNAL_DRIVES,
                              PushUIWideString());
            return PopUIString();
        }

        /// <summary>
        /// tag is only borrowed for the call and freed as soon as it returns.
        /// </summary>
        public static void LoadTagSearch(string tag)
        {
            IntPtr t = Marshal.StringToHGlobalUni(tag);
            LogicMethodOneArg(LOAD_TAG_SEARCH, t);
            Marshal.FreeHGlobal(t);
        }

        /// <summary>
        /// dbPath is freed after the call, while the returned pointer is of the kind that
        /// FreeLotusDatabasePointer takes.
        /// </summary>
        public static IntPtr GetLotusDatabasePointer(string dbFilePath)
        {
      	    IntPtr dbPath = Marshal.StringToHGlobalUni(dbFilePath);
	        IntPtr dbPtr;
            unsafe
            {    
                LogicMethodTwoArgs(GET_LOTUS_DATABASE_POINTER, dbPath,
                                   new IntPtr(&dbPtr));
            }
	        Marshal.FreeHGlobal(dbPath);
            return dbPtr;
        }

        public static void FreeLotusDatabasePointer(IntPtr dbPtr)
        {
            LogicMethodOneArg(FREE_LOTUS_DATABASE_POINTER, dbPtr);
        }

        public static bool CurrentSearchIsPluginSearch()
        {
            bool r;
            unsafe
            {
                LogicMethodOneArg(CURRENT_SEARCH_IS_PLUGIN_SEARCH,
                                  new IntPtr(&r));
            }
            return r;
        }

        public static bool CurrentSearchIsLocalAllDB()
        {
            bool r;
            unsafe
            {
                LogicMethodOneArg(CURRENT_SEARCH_IS_LOCAL_ALLDB,
                                  new IntPtr(&r));
            }

            return r;
        }

        public static bool CurrentSearchIsSimulatingServerSearch()
        {
            bool r;
            unsafe
            {
                LogicMethodOneArg(CURRENT_SEARCH_IS_SIMULATING_SERVER_SEARCH,
                                  new IntPtr(&r));
            }

            return r;
        }

        public static uint GetTabSourceID(IntPtr tab)
        {
            uint id;
            unsafe
            {
                LogicMethodTwoArgs(GET_TAB_SOURCE_ID, tab, new IntPtr(&id));
            }
            return id;
        }

        /// <summary>
        /// Same shape as BeginDBItemIteration with field added before the outputs: total comes
        /// through n and the iteration handle through p.
        /// </summary>
        public static IntPtr BeginNonemptyFieldItemIteration(int dbID, int field, out int total)
        {
            IntPtr p;
            int n;
            unsafe
            {
                LogicMethodFourArgs(BEGIN_NONEMPTY_FIELD_ITEM_ITERATION, (IntPtr)dbID,
                                    (IntPtr)field, new IntPtr(&n), new IntPtr(&p));
            }
            total = n;
            return p;
        }

        public static int GetKeyboardRepeatRate()
        {
            int r;
            unsafe
            {
                LogicMethodOneArg(GET_KEYBOARD_REPEAT_RATE, new IntPtr(&r));
            }
            return r;
        }

        public static bool KeyDownEventsAreQueued()
        {
            bool r;
            unsafe
            {
                LogicMethodOneArg(KEYDOWN_EVENTS_ARE_QUEUED, new IntPtr(&r));
            }
            return r;
        }

        /// <summary>
        /// Paired with ReleaseDBAccessLock; this side keeps no count or owner, so each acquire has
        /// to be matched by the caller's own release.
        /// </summary>
        public static void AcquireDBAccessLock()
        {
            LogicMethodNoArgs(ACQUIRE_DB_ACCESS_LOCK);
        }

        public static void ReleaseDBAccessLock()
        {
            LogicMethodNoArgs(RELEASE_DB_ACCESS_LOCK);
        }

        public static int GetListPaneItemnumValue(int i)
        {
            int r;
            unsafe
            {
                LogicMethodTwoArgs(GET_LIST_PANE_ITEMNUM_VALUE, (IntPtr)i,
                                   new IntPtr(&r));
            }
            return r;
        }

        public static bool ItemnumIsCached(int itemNum)
        {
            bool cached;

            unsafe
            {
                LogicMethodTwoArgs(ITEMNUM_IS_CACHED, (IntPtr)itemNum,
                                   new IntPtr(&cached));
            }

            return cached;
        }

        public static void PrepareForHighlighting()
        {
            LogicMethodNoArgs(PREPARE_FOR_HIGHLIGHTING);
        }

        public static void HandlePossibleDragDrop()
        {
            LogicMethodNoArgs(HANDLE_POSSIBLE_DRAG_DROP);
        }

        public static bool ListPaneItemIsSelected(int i)
        {
            bool r;
            unsafe
            {
                LogicMethodTwoArgs(LIST_PANE_ITEM_IS_SELECTED, (IntPtr)i,
                                   new IntPtr(&r));
            }
            return r;
        }

        public static void ListPaneScrollHelper(IntPtr itemList)
        {
            LogicMethodOneArg(LIST_PANE_SCROLL_HELPER, itemList);
        }

        public static void DestroyBrowserSearchHelper(IntPtr helper)
        {
            LogicMethodOneArg(DESTROY_BROWSER_SEARCH_HELPER, helper);
        }

        public static void EnsureListpaneItemnumsArrayLength(int length)
        {
            LogicMethodOneArg(ENSURE_LISTPANE_ITEMNUMS_ARRAY_LENGTH,
                              (IntPtr)length);
        }

        public static void SetListpaneItemnum(int i, int value)
        {
            LogicMethodTwoArgs(SET_LISTPANE_ITEMNUM, (IntPtr)i, (IntPtr)value);
        }

        public static void ListpanePerformCurrentSearchAgain()
        {
            LogicMethodNoArgs(LISTPANE_PERFORM_CURRENT_SEARCH_AGAIN);
        }

        /// <summary>
        /// Returns a handle that FreeDataSourceItemNum and the Get and Set DataSourceItemNum
        /// methods all take as their first argument.
        /// </summary>
        public static IntPtr CreateDataSourceItemNum()
        {
            IntPtr r;
            unsafe
            {
                LogicMethodOneArg(CREATE_DATA_SOURCE_ITEM_NUM, new IntPtr(&r));
            }
            return r;
        }

        public static void FreeDataSourceItemNum(IntPtr itemNum)
        {
            LogicMethodOneArg(FREE_DATA_SOURCE_ITEM_NUM, itemNum);
        }

        public static int GetDataSourceItemNumValue(IntPtr itemNum)
        {
            int r;
            unsafe
            {
                LogicMethodTwoArgs(GET_DATA_SOURCE_ITEM_NUM_VALUE,
                                   itemNum, new IntPtr(&r));
            }
            return r;
        }

        public static void SetDataSourceItemNumValue(IntPtr itemNum, int value)
        {
            LogicMethodTwoArgs(SET_DATA_SOURCE_ITEM_NUM_VALUE, itemNum,
                               (IntPtr)value);
        }

        /// <summary>
        /// Sends both value and dataSource in one call, where SetDataSourceItemNumValue sends only
        /// value.
        /// </summary>
        public static void SetDataSourceItemNum(IntPtr itemNum, int value,
                                                IntPtr dataSource)
        {
            LogicMethodThreeArgs(SET_DATA_SOURCE_ITEM_NUM, itemNum,
                                 (IntPtr)value, dataSource);
        }

        public static IntPtr GetDataSourceItemNumDataSource(IntPtr itemNum)
        {
            IntPtr r;
            unsafe
            {
                LogicMethodTwoArgs(GET_DATA_SOURCE_ITEM_NUM_DATA_SOURCE,
                                   itemNum, new IntPtr(&r));
            }
            return r;
        }

        public static IntPtr PerformCurrentSearch()
        {
            IntPtr r;
            unsafe
            {
                LogicMethodOneArg(PERFORM_CURRENT_SEARCH, new IntPtr(&r));
            }
            return r;
        }

        /// <summary>
        /// Fills in updateFlags 0 and rowIndex int.MaxValue; for example,
        /// SetListPaneSelectedRange(true, 2, 5, list) sends the same six arguments as the full
        /// overload called with (true, 2, 5, list, 0, int.MaxValue).
        /// </summary>
        public static void SetListPaneSelectedRange(bool clearFirst, int firstRow,
                                                    int lastRow, IntPtr itemList)
        {
            SetListPaneSelectedRange(clearFirst, firstRow, lastRow, itemList,
                                     0,
                                     int.MaxValue);
        }

        public static void SetListPaneSelectedRange(bool clearFirst, int firstRow, int lastRow,
                                                    IntPtr itemList, int updateFlags,
                                                    int rowIndex)
        {
            LogicMethodSixArgs(SET_LIST_PANE_SELECTED_RANGE,
                               IntPtrFromBool(clearFirst), (IntPtr)firstRow,
                               (IntPtr)lastRow, itemList, (IntPtr)updateFlags,
                               (IntPtr)rowIndex);
        }

        public static int GetListPaneRow(int itemNum, IntPtr itemList)
        {
            int r;
            unsafe
            {
                LogicMethodThreeArgs(GET_LIST_PANE_ROW, (IntPtr)itemNum,
                                     itemList, new IntPtr(&r));
            }
            return r;
        }

        public static int GetItemListCount(IntPtr itemList)
        {
            int n;
            unsafe
            {
                LogicMethodTwoArgs(GET_ITEM_LIST_COUNT, itemList, new IntPtr(&n));
            }
            return n;
        }

        public static void SelectListPaneRow(int index, IntPtr itemList, bool clear,
                                             int updateFlags, int rowIndex,
                                             bool userMotivated)
        {
            // Unlike SetListPaneSelectedRange, this takes a single index and uses the sixth slot
            // for userMotivated instead of a row range.
            LogicMethodSixArgs(SELECT_LIST_PANE_ROW, (IntPtr)index, itemList,
                               IntPtrFromBool(clear), (IntPtr)updateFlags,
                               (IntPtr)rowIndex, IntPtrFromBool(userMotivated));
        }

        /// <summary>
        /// A zero handle returns false without reaching the native side, which is why rval starts
        /// out false.
        /// </summary>
        public static bool NodeDataSearchIsFactorySearch(IntPtr data)
        {
            bool rval = false;
            if (!IntPtr.Zero.Equals(data))
            {
                unsafe
                {
                    LogicMethodTwoArgs(NODE_DATA_SEARCH_IS_FACTORY_SEARCH, data,
                                       new IntPtr(&rval));
                }
            }
            return rval;
        }
    }
}
