/*
 * Connects the UI to a native logic engine and wraps its commands as typed .NET methods.
 * ConnectToDLL must run first: it checks the engine's API version and registers nine callback
 * delegates that point back into a FromLogic instance. Most other methods pass a command constant
 * and its arguments to one of the LogicMethod...Args calls, packing every argument as an IntPtr:
 * integers are widened, flags become 1 or 0, and strings are copied into unmanaged ANSI or UTF-16
 * buffers that are freed once the call returns. Results come back in one of two ways. Either the
 * engine writes through the address of a local taken in an unsafe method, or it fills a UIString
 * slot pushed before the call, which is popped afterwards as a .NET string. Results are read right
 * after each call returns, so these wrappers rely on the engine writing them before it returns.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DALLATIX
{
    internal partial class ToLogic
    {
        // start up the connection
        // must call this first
        public static bool ConnectToDLL(FromLogic fromLogic, out string error)
        {
            // The native side must report exactly API_VERSION. Any other value stops the connection
            // before any callback is registered, so a mismatched engine never receives pointers into
            // this UI.
            if (GetAPIVersion() != API_VERSION) // API mismatch
            {
                // On a mismatch no delegate is created or registered, so the p1 to p9 fields keep
                // whatever they held before.
                error = "API version mismatch";
                return false;
            }

            // Each delegate is stored in a static field rather than a local. Native code holds
            // only a function pointer, which does not keep the delegate alive. If the garbage
            // collector reclaimed a delegate, the engine would be left calling through a dangling
            // pointer. The nine delegates map the engine's string setter and its zero- to
            // seven-argument UI methods onto the matching FromLogic instance methods.
            p1 = new SetUIStringDelegate(fromLogic.SetUIString);
            p2 = new UIMethodNoArgsDelegate(fromLogic.UIMethodNoArgs);
            p3 = new UIMethodOneArgDelegate(fromLogic.UIMethodOneArg);
            p4 = new UIMethodTwoArgsDelegate(fromLogic.UIMethodTwoArgs);
            p5 = new UIMethodThreeArgsDelegate(fromLogic.UIMethodThreeArgs);
            p6 = new UIMethodFourArgsDelegate(fromLogic.UIMethodFourArgs);
            p7 = new UIMethodFiveArgsDelegate(fromLogic.UIMethodFiveArgs);
            p8 = new UIMethodSixArgsDelegate(fromLogic.UIMethodSixArgs);
            p9 = new UIMethodSevenArgsDelegate(fromLogic.UIMethodSevenArgs);

            // Registration happens only after all nine delegates exist, so the engine is never
            // handed an unset callback.
            RegisterUICallbacks(p1, p2, p3, p4, p5, p6, p7, p8, p9);

            // Success is reported as an empty string rather than null, so callers can read error
            // on either path.
            error = "";
            return true;
        }

        // set the id of the logic hwnd
        public static void SetLogicString(IntPtr handle, string s)
        {
            // Copies the text into an unmanaged ANSI buffer. For a null s, StringToHGlobalAnsi
            // returns IntPtr.Zero, and that zero is passed on unchanged.
            IntPtr pszString = Marshal.StringToHGlobalAnsi(s);

            // Overload resolution picks the SetLogicString that takes an IntPtr, not this method,
            // so there is no recursion.
            SetLogicString(handle, pszString);

            // The buffer is released as soon as the call returns, so the engine must copy the text
            // during the call if it needs it later.
            Marshal.FreeHGlobal(pszString);
        }

        // set the id of the logic hwnd
        public static void SetLogicWideString(IntPtr handle, string s)
        {
            // Same as SetLogicString except that the buffer holds UTF-16 text. Both variants reach
            // the same entry point with only a handle and a pointer, so nothing in the call itself
            // tells the engine which encoding it received.
            IntPtr pszString = Marshal.StringToHGlobalUni(s);

            SetLogicString(handle, pszString);

            Marshal.FreeHGlobal(pszString);
        }
        
        // useful for OUTSIDE strings
        private static IntPtr PushUIString()
        {
            // Pushes a new result slot with no encoding flag set and hands its handle to the
            // engine, which writes the answer into it. Each push here is matched by one
            // PopUIString after the engine call.
            return UIString.Push().Handle;
        }

        private static IntPtr PushUIUtf8String()
        {
            // The Utf8 flag is set before the handle is returned, so the slot is already marked
            // when the engine fills it. GetTitleBarCaption is the only caller in this file.
            UIString us = UIString.Push();
            us.Utf8 = true;
            return us.Handle;
        }

        private static IntPtr PushUIWideString()
        {
            // Used where the engine returns UTF-16 text: the status pane command enumeration, the
            // browser search term and prepared text, and the two progress bar strings.
            UIString us = UIString.Push();
            us.Unicode = true;
            return us.Handle;
        }

        private static string PopUIString()
        {
            // Removes a slot and returns its text. The wrappers call this once for every push,
            // after the engine call has returned.
            return UIString.Pop();
        }

        //Start up logic
        public static bool StartupLogic(string param1, string param2)
        {
            // Both parameters are copied as UTF-16 and stay allocated until the engine call
            // returns.
            IntPtr psz1 = Marshal.StringToHGlobalUni(param1);
            IntPtr psz2 = Marshal.StringToHGlobalUni(param2);
            // STARTUP_LOGIC takes a command selector first. Here the selector is 2, followed by
            // the two strings.
            LogicMethodThreeArgs(STARTUP_LOGIC, new IntPtr(2), psz1, psz2);
            Marshal.FreeHGlobal(psz1);
            Marshal.FreeHGlobal(psz2);

            // The result is always true: nothing the engine does is checked here.
            return true;
        }
        
        private static IntPtr IntPtrFromBool(bool flag)
        {
            // Booleans cross the boundary as a pointer-sized 1 or 0. For example, true becomes new
            // IntPtr(1) and false becomes new IntPtr(0).
            return new IntPtr(flag ? 1 : 0);
        }

        /// <summary>
        /// Like many methods below, this only forwards a command constant with no arguments; all of
        /// its effect happens in the engine.
        /// </summary>
        public static void FormCreateInit()
        {
            LogicMethodNoArgs(FORM_CREATE_INIT);
        }

        public static void Cleanup()
        {
            LogicMethodNoArgs(CLEANUP_LOGIC);
        }

        public static void Shutdown()
        {
            LogicMethodNoArgs(SHUTDOWN_LOGIC);
        }

        public static void CleanUpCOMObjectsForShutdown()
        {
            LogicMethodNoArgs(CLEANUP_COM_OBJECTS);
        }

        public static void InitDeskbandMessage()
        {
            LogicMethodNoArgs(INIT_DESKBAND_MESSAGE);
        }

        public static void ClosePreloadForm()
        {
            LogicMethodNoArgs(CLOSE_PRELOAD_FORM);
        }

        public static void SetStartupMsg(string msg)
        {
            // The message is copied as UTF-16 and lives only for the duration of the call.
            IntPtr psz = Marshal.StringToHGlobalUni(msg);
            LogicMethodOneArg(SET_STARTUP_MSG, psz);
            Marshal.FreeHGlobal(psz);
        }

        public static void SetX1EmailSignature(string sig)
        {
            // The signature is passed as UTF-16 and freed right after the engine returns.
            IntPtr psz = Marshal.StringToHGlobalUni(sig);
            LogicMethodOneArg(SET_X1_EMAIL_SIGNATURE, psz);
            Marshal.FreeHGlobal(psz);
        }

        public static void InitPluginManager()
        {
            LogicMethodNoArgs(INIT_PLUGIN_MANAGER);
        }

        public static unsafe bool SearchNodeHasTabName(IntPtr handle)
        {
            bool result;
            // The handle is passed through unchanged. The answer comes back through the address of
            // the local result, which the engine must fill before returning. A C# bool occupies
            // one byte, so the engine writes a single byte there.
            LogicMethodTwoArgs(SEARCH_NODE_HAS_TAB_NAME, handle, new IntPtr(&result));
            return result;
        }

        public static unsafe bool IsPluginViewCurrentlyVisible()
        {
            bool result;
            // This uses the same write-through-a-local pattern as SearchNodeHasTabName, but with
            // no input argument.
            LogicMethodOneArg(IS_PLUGIN_VIEW_CURRENTLY_VISIBLE, new IntPtr(&result));
            return result;
        }

        public static void ResizeAllPluginViews(int top, int left, int bottom, int right)
        {
            // The arguments go in the order top, left, bottom, right. Each int is widened to a
            // pointer-sized value, so negative coordinates keep their sign.
            LogicMethodFourArgs(RESIZE_ALL_PLUGIN_VIEWS, new IntPtr(top), new IntPtr(left), new IntPtr(bottom), new IntPtr(right));
        }

        public static void WaitForLotusPSAOperations()
        {
            LogicMethodNoArgs(WAIT_FOR_LOTUS_PSA_OPERATIONS);
        }

        public static void ChooseAppropriateSearches(bool startup)
        {
            // startup goes out as 1 or 0 through IntPtrFromBool.
            LogicMethodOneArg(CHOOSE_APPROPRIATE_SEARCHES, IntPtrFromBool(startup));
        }

        public static void AddOrphanedSearches()
        {
            LogicMethodNoArgs(ADD_ORPHANED_SEARCHES);
        }

        public static void InitServerSearchSetManager()
        {
            LogicMethodNoArgs(INIT_SERVER_SEARCH_SET_MANAGER);
        }

        public static unsafe bool HandleRegisterButtonClick()
        {
            bool result;
            // The engine reports its outcome through the bool local, which becomes the return
            // value.
            LogicMethodOneArg(HANDLE_REGISTER_BUTTON_CLICK, new IntPtr(&result));
            return result;
        }

        public static void VerifyCorruptionProneFiles()
        {
            LogicMethodNoArgs(VERIFY_CORRUPTION_PRONE_FILES);
        }

        public static void HandleReleaseNotesButtonClick()
        {
            LogicMethodNoArgs(HANDLE_RELEASE_NOTES_BUTTON_CLICK);
        }

        public static void HandleAboutX1ButtonClick()
        {
            LogicMethodNoArgs(HANDLE_ABOUT_X1_BUTTON_CLICK);
        }

        public static void HandleReportABugButtonClick()
        {
            LogicMethodNoArgs(HANDLE_REPORT_A_BUG_BUTTON_CLICK);
        }

        public static void HandleSuggestAFeatureButtonClick()
        {
            LogicMethodNoArgs(HANDLE_SUGGEST_A_FEATURE_BUTTON_CLICK);
        }

        public static void HandleEmailCustomerServiceButtonClick()
        {
            LogicMethodNoArgs(HANDLE_EMAIL_CUSTOMER_SERVICE_BUTTON_CLICK);
        }

        public static void HandleHelpButtonClick()
        {
            LogicMethodNoArgs(HANDLE_HELP_BUTTON_CLICK);
        }

        public static void HandleAddToFavoritesButtonClick()
        {
            LogicMethodNoArgs(HANDLE_ADD_TO_FAVORITES_BUTTON_CLICK);
        }

        public static void HandleDeskbandStartupParams()
        {
            LogicMethodNoArgs(HANDLE_DESKBAND_STARTUP_PARAMS);
        }

        public static void HandleOpenSearchButtonClick()
        {
            LogicMethodNoArgs(HANDLE_OPEN_SEARCH_BUTTON_CLICK);
        }

        public static void HandleFederatorSearchButtonClick()
        {
            LogicMethodNoArgs(HANDLE_FEDERATOR_SEARCH_BUTTON_CLICK);
        }

        public static void HandleFederatorBackButtonClick()
        {
            LogicMethodNoArgs(HANDLE_FEDERATOR_BACK_BUTTON_CLICK);
        }

        public static void HandleFederatorForwardButtonClick()
        {
            LogicMethodNoArgs(HANDLE_FEDERATOR_FORWARD_BUTTON_CLICK);
        }

        public static void HandleFederatorGetAllButtonClick()
        {
            LogicMethodNoArgs(HANDLE_FEDERATOR_GET_ALL_BUTTON_CLICK);
        }

        public static void HandleFederatorGetMoreButtonClick()
        {
            LogicMethodNoArgs(HANDLE_FEDERATOR_GET_MORE_BUTTON_CLICK);
        }

        public static void InitializeUsageCounters()
        {
            LogicMethodNoArgs(INITIALIZE_USAGE_COUNTERS);
        }

        public static void TerminateTextExtractor()
        {
            LogicMethodNoArgs(TERMINATE_TEXT_EXTRACTOR);
        }

        public static void EnableGroupPolicyTimer(bool enabled)
        {
            // enabled is sent as 1 or 0. The same flag pattern is used by the other timer switch
            // below.
            LogicMethodOneArg(ENABLE_GROUP_POLICY_TIMER, IntPtrFromBool(enabled));
        }

        public static void EnableScanPriorityTimer(bool enabled)
        {
            LogicMethodOneArg(ENABLE_SCAN_PRIORITY_TIMER, IntPtrFromBool(enabled));
        }

        public static void LoadFederationManager()
        {
            LogicMethodNoArgs(LOAD_FEDERATION_MANAGER);
        }

        public static void SaveFederationManager()
        {
            LogicMethodNoArgs(SAVE_FEDERATION_MANAGER);
        }

        public static void MaybeCreateShutdownBlockReason()
        {
            LogicMethodNoArgs(MAYBE_CREATE_SHUTDOWN_BLOCK_REASON);
        }

        public static void MaybeDestroyShutdownBlockReason()
        {
            LogicMethodNoArgs(MAYBE_DESTROY_SHUTDOWN_BLOCK_REASON);
        }

        public static void MaybeMigrateSourceSettings()
        {
            LogicMethodNoArgs(MAYBE_MIGRATE_SOURCE_SETTINGS);
        }

        public static void HandleFederatorStatusMessage(string msg, int source)
        {
            IntPtr psz;

            // An empty message is sent as a null pointer rather than an empty buffer. A null msg
            // takes the else branch, where StringToHGlobalAnsi also returns IntPtr.Zero, so both
            // cases reach the engine as zero.
            if (msg == "")
            {
                psz = IntPtr.Zero;
            }
            else
            {
                psz = Marshal.StringToHGlobalAnsi(msg);
            }

            // source is widened to a pointer-sized value and follows the message pointer.
            LogicMethodTwoArgs(HANDLE_FEDERATOR_STATUS_MESSAGE, psz, new IntPtr(source));
            // FreeHGlobal does nothing for IntPtr.Zero, so the empty-message path needs no
            // separate cleanup.
            Marshal.FreeHGlobal(psz);
        }

        public static void CreateTestsDialog()
        {
            LogicMethodNoArgs(CREATE_TESTS_DIALOG);
        }

        public static void HideTestsDialog(bool toggle)
        {
            LogicMethodOneArg(HIDE_TESTS_DIALOG, IntPtrFromBool(toggle));
        }

        public static string GetTitleBarCaption(string searchTabButtonCaption)
        {
            IntPtr psz = Marshal.StringToHGlobalUni(searchTabButtonCaption);
            // The caption goes out as UTF-16 while the result slot is marked UTF-8, so input and
            // output use different encodings.
            LogicMethodTwoArgs(GET_UTF8_TITLE_BAR_CAPTION, psz, PushUIUtf8String());
            Marshal.FreeHGlobal(psz);

            // Pops the slot that was pushed as the second argument above.
            return PopUIString();
        }

        public static void HandleClearButtonClick()
        {
            LogicMethodNoArgs(HANDLE_CLEAR_BUTTON_CLICK);
        }

        public static unsafe string BeginStatusPaneCommandEnum(out int iter)
        {
            int item;
            // The engine writes the first iterator value into item and the first command text into
            // the slot.
            LogicMethodTwoArgs(BEGIN_STATUS_PANE_COMMAND_ENUM, new IntPtr(&item), PushUIWideString());
            // The value is copied out of a local because the address of an out or ref parameter
            // cannot be taken with & outside a fixed statement. The same local-copy pattern is
            // used for the other out and ref values in this file.
            iter = item;
            return PopUIString();
        }

        public static unsafe string GetNextStatusPaneCommand(ref int iter)
        {
            // The caller's iterator is copied in, the engine updates it in place, and the new
            // value is copied back. Pass the value from BeginStatusPaneCommandEnum or from the
            // previous call.
            int item = iter;
            LogicMethodTwoArgs(GET_NEXT_STATUS_PANE_COMMAND, new IntPtr(&item), PushUIWideString());
            iter = item;
            return PopUIString();
        }

        public static unsafe string BeginSourceStatusEnum(out int iter, out int total)
        {
            int item, item2;
            // Two ints come back, an iterator in item and a total in item2. The text slot is
            // narrow, unlike the status pane enumeration, which uses wide slots.
            LogicMethodThreeArgs(BEGIN_SOURCE_STATUS_ENUM, new IntPtr(&item), new IntPtr(&item2), PushUIString());
            total = item2;
            iter = item;
            return PopUIString();
        }

        public static unsafe string GetNextSourceStatus(ref int iter)
        {
            int item = iter;
            // Works like GetNextStatusPaneCommand, but with a narrow text slot, matching
            // BeginSourceStatusEnum.
            LogicMethodTwoArgs(GET_NEXT_SOURCE_STATUS, new IntPtr(&item), PushUIString());
            iter = item;
            return PopUIString();
        }

        public static string GetNoResultsMessage()
        {
            // Only the result slot is passed. The pop that follows returns whatever text the
            // engine wrote.
            LogicMethodOneArg(GET_NO_RESULTS_MESSAGE, PushUIString());
            return PopUIString();
        }

        public static void InitAnonUsageStatLog()
        {
            LogicMethodNoArgs(INIT_ANON_USAGE_STAT_LOG);
        }

        public static void StartAnonUsageStatLogSession()
        {
            LogicMethodNoArgs(START_ANON_USAGE_STAT_LOG_SESSION);
        }

        public static void StartAnonUsageStatLogSearchLogging(string searchString)
        {
            // The search text is copied as UTF-16 and freed after the call.
            IntPtr psz = Marshal.StringToHGlobalUni(searchString);
            LogicMethodOneArg(START_ANON_USAGE_STAT_LOG_SEARCH_LOGGING, psz);
            Marshal.FreeHGlobal(psz);
        }

        public static void LogSearch(string searchString)
        {
            IntPtr psz = Marshal.StringToHGlobalUni(searchString);
            LogicMethodOneArg(LOG_SEARCH, psz);
            Marshal.FreeHGlobal(psz);
        }

        public static void LogPSA(string caption, string source)
        {
            IntPtr psz = Marshal.StringToHGlobalUni(caption);
            IntPtr psz2 = Marshal.StringToHGlobalUni(source);
            // Both strings stay allocated until the engine returns and are then freed.
            LogicMethodTwoArgs(LOG_PSA, psz, psz2);
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);
        }

        public static void ShutdownAnonUsageStatLog()
        {
            LogicMethodNoArgs(SHUT_DOWN_ANON_USAGE_STAT_LOG);
        }

        public static unsafe bool ButtonIsPluginCollection(IntPtr button)
        {
            bool result;
            // The button handle is passed through unchanged; the answer comes back in the bool
            // local.
            LogicMethodTwoArgs(BUTTON_IS_PLUGIN_COLLECTION, button, new IntPtr(&result));
            return result;
        }

        public static void HandleSaveSearchClick(bool checkFirst)
        {
            LogicMethodOneArg(HANDLE_SAVE_SEARCH_CLICK, IntPtrFromBool(checkFirst));
        }

        public static void WriteIniBool(string section, string name, bool value)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(section);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(name);
            // Section and key are ANSI buffers; the value goes out as 1 or 0.
            LogicMethodThreeArgs(WRITE_INI_BOOL, psz, psz2, IntPtrFromBool(value));
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);
        }

        public static unsafe bool ReadIniBool(string section, string name, bool defaultValue)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(section);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(name);
            bool result;
            // There are five arguments: section, key, the default as 1 or 0, a fixed false flag,
            // and the address of the result. The default travels with the request, so the engine
            // decides when it applies.
            LogicMethodFiveArgs(READ_INI_BOOL, psz, psz2, IntPtrFromBool(defaultValue), IntPtrFromBool(false), new IntPtr(&result));
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);

            return result;
        }

        public static void UpdateIni()
        {
            LogicMethodNoArgs(UPDATE_INI);
        }

        public static unsafe int ReadIniInteger(string section, string name, int defaultValue)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(section);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(name);
            int result;
            // The default integer goes by value, and the value read comes back through the address
            // of result.
            LogicMethodFourArgs(READ_INI_INTEGER, psz, psz2, new IntPtr(defaultValue), new IntPtr(&result));
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);

            return result;
        }

        public static void WriteIniInteger(string section, string name, int value)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(section);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(name);
            // The value is widened to a pointer-sized integer, so negative settings keep their
            // sign.
            LogicMethodThreeArgs(WRITE_INI_INTEGER, psz, psz2, new IntPtr(value));
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);
       }

        public static string ReadIniString(string section, string name, string defaultVal)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(section);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(name);
            IntPtr psz3 = Marshal.StringToHGlobalAnsi(defaultVal);
            // All three inputs, including the default, are ANSI buffers. The result comes back in
            // a narrow slot, which is popped only after the input buffers are freed.
            LogicMethodFourArgs(READ_INI_STRING, psz, psz2, psz3, PushUIString());
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);
            Marshal.FreeHGlobal(psz3);

            return PopUIString();
        }

        public static void WriteIniString(string section, string name, string value)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(section);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(name);
            IntPtr psz3 = Marshal.StringToHGlobalAnsi(value);
            LogicMethodThreeArgs(WRITE_INI_STRING, psz, psz2, psz3);
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);
            Marshal.FreeHGlobal(psz3);
        }

        public static void SetIniDontUpdate(bool dontUpdate)
        {
            LogicMethodOneArg(SET_INI_DONT_UPDATE, IntPtrFromBool(dontUpdate));
        }

        public static unsafe void DoPeriodicSearchUpdate(ref bool Done)
        {
            // Done goes out as a single byte holding 1 or 0 and is read back from that same byte,
            // unlike the bool results elsewhere.
            Byte b = (Byte)(Done ? 1 : 0);
            LogicMethodOneArg(DO_PERIODIC_SEARCH_UPDATE, new IntPtr(&b));
            // Only a byte equal to 1 turns back into true. For example, if the engine writes 2,
            // Done becomes false.
            Done = (b == 1) ? true : false;
        }

        public static unsafe IntPtr CreateBrowserSearchHelper()
        {
            IntPtr result;
            // The engine writes an opaque helper handle into result. That handle is the first
            // argument of the BrowserSearch methods below.
            LogicMethodOneArg(CREATE_BROWSER_SEARCH_HELPER, new IntPtr(&result));
            return result;
        }

        public static unsafe bool BrowserSearchFindPositions(IntPtr helper, string text, out int termCount)
        {
            bool result;
            int item;
            IntPtr psz = Marshal.StringToHGlobalUni(text);
            // The engine reports the term count through item and success through result. termCount
            // is assigned even when the result is false.
            LogicMethodFourArgs(BROWSER_SEARCH_FIND_POSITIONS, helper, psz, new IntPtr(&item), new IntPtr(&result));
            Marshal.FreeHGlobal(psz);

            termCount = item;
            return result;
        }

        public static unsafe bool BrowserSearchTermShouldHighlight(IntPtr helper, int index, out int posCount, out int color)
        {
            bool result;
            int item;
            int item2;
            // index is passed by value. The position count and colour come back through two int
            // locals, and the bool result becomes the return value.
            LogicMethodFiveArgs(BROWSER_SEARCH_TERM_SHOULD_HIGHLIGHT, helper, new IntPtr(index), new IntPtr(&item), new IntPtr(&item2), new IntPtr(&result));

            posCount = item;
            color = item2;

            return result;
        }

        public static unsafe bool BrowserSearchIsFirstSubTerm(IntPtr helper, int term, int position)
        {
            bool result;
            // term and position go by value; only the answer travels back, through the bool local.
            LogicMethodFourArgs(BROWSER_SEARCH_IS_FIRST_SUB_TERM, helper, new IntPtr(term), new IntPtr(position), new IntPtr(&result));        
            return result;
        }

        public static unsafe bool BrowserSearchIsLastSubTerm(IntPtr helper, int term, int position)
        {
            bool result;
            LogicMethodFourArgs(BROWSER_SEARCH_IS_LAST_SUB_TERM, helper, new IntPtr(term), new IntPtr(position), new IntPtr(&result));        
            return result;
        }

        public static unsafe string BrowserSearchGetTerm(IntPtr helper, int index, int position, out int startPos)
        {
            int item;
            // The start offset comes back through item and the term text through a wide slot.
            // startPos is assigned before the text is popped.
            LogicMethodFiveArgs(BROWSER_SEARCH_GET_TERM, helper, new IntPtr(index), new IntPtr(position), new IntPtr(&item), PushUIWideString());
            startPos = item;
            return PopUIString();
        }

        public static string BrowserSearchPrepare(IntPtr helper, string s)
        {
            IntPtr psz = Marshal.StringToHGlobalUni(s);
            // Input and output are both UTF-16. The input buffer is freed before the pop, because
            // the result is read from the slot, not from that buffer.
            LogicMethodThreeArgs(BROWSER_SEARCH_PREPARE, helper, psz, PushUIWideString());
            Marshal.FreeHGlobal(psz);
            
            return PopUIString();
        }

        public static unsafe int BrowserSearchGetRange(IntPtr helper, int index, int position, int lastStartPos)
        {
            int result;
            // All three integers go by value. The returned int is whatever the engine writes
            // through result.
            LogicMethodFiveArgs(BROWSER_SEARCH_GET_RANGE, helper, new IntPtr(index), new IntPtr(position), new IntPtr(lastStartPos), new IntPtr(&result));        
            return result;
        }

        public static unsafe bool BannerShouldBeVisible()
        {
            bool result;
            // This and BannerShouldBeEnabled follow the same pattern and differ only in the
            // command constant.
            LogicMethodOneArg(BANNER_SHOULD_BE_VISIBLE, new IntPtr(&result));
            return result;
        }

        public static unsafe bool BannerShouldBeEnabled()
        {
            bool result;
            LogicMethodOneArg(BANNER_SHOULD_BE_ENABLED, new IntPtr(&result));
            return result;
        }

        public static void UpdateServerSearchButtons()
        {
            LogicMethodNoArgs(UPDATE_SERVER_SEARCH_BUTTONS);
        }

        public static void HandleColumnClick(int column, bool shiftDown, bool shouldForceAlign, bool forceAscending)
        {    
            // The column number goes by value, followed by three flags, each sent as 1 or 0.
            LogicMethodFourArgs(HANDLE_COLUMN_CLICK, new IntPtr(column), IntPtrFromBool(shiftDown), IntPtrFromBool(shouldForceAlign), IntPtrFromBool(forceAscending));        
        }

        public static void SetSearchChanged(bool searchChanged)
        {
            LogicMethodOneArg(SET_SEARCH_CHANGED, IntPtrFromBool(searchChanged));
        }

        public static void HandleYahooSearchClick()
        {
            LogicMethodNoArgs(HANDLE_YAHOO_SEARCH_BUTTON_CLICK);
        }

        public static void HandleTellAFriendButtonClick()
        {
            LogicMethodNoArgs(HANDLE_TELL_A_FRIEND_BUTTON_CLICK);
        }

        public static void HandleRenameButtonClick(bool isSearchesTree)
        {
            LogicMethodOneArg(HANDLE_RENAME_BUTTON_CLICK, IntPtrFromBool(isSearchesTree));
        }

        public static unsafe bool IsEDiscoveryMode()
        {
            bool result;
            LogicMethodOneArg(IS_EDISCOVERY_MODE, new IntPtr(&result));
            return result;
        }

        public static void HandleSendSearchByEmailButtonClick()
        {
            LogicMethodNoArgs(HANDLE_SEND_SEARCH_BY_EMAIL_BUTTON_CLICK);
        }

        public static unsafe bool SearchHasEditableSource(IntPtr nodeData)
        {
            // nodeData is passed through unchanged, and the answer comes back in the bool local.
            bool result;
            LogicMethodTwoArgs(SEARCH_HAS_EDITABLE_SOURCE, nodeData, new IntPtr(&result));
            return result;
        }

        public static void ProcessWindowsMessage(int msg, IntPtr wparam, IntPtr lparam)
        {
            // The message code is widened from int to IntPtr; wparam and lparam are forwarded as
            // they are.
            LogicMethodThreeArgs(PROCESS_WINDOWS_MESSAGE, new IntPtr(msg), wparam, lparam);
        }

        public static void UpdateToolbarButtons()
        {
            LogicMethodNoArgs(UPDATE_TOOLBAR_BUTTONS);
        }

        public static void ExecuteActionHandlers(int actionType, string buttonName, string buttonCaption)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(buttonName);
            IntPtr psz2 = Marshal.StringToHGlobalAnsi(buttonCaption);
            // actionType goes first as a plain integer, followed by the two ANSI strings, which
            // are freed after the call.
            LogicMethodThreeArgs(EXECUTE_ACTION_HANDLERS, new IntPtr(actionType), psz, psz2);
            Marshal.FreeHGlobal(psz);
            Marshal.FreeHGlobal(psz2);
        }

        public static void HandleSearchTreeDeleteClick()
        {
            LogicMethodNoArgs(HANDLE_SEARCH_TREE_DELETE_CLICK);
        }

        public static void SaveActionBarCustomization(IntPtr handle, bool delete)
        {
            // The handle is passed unchanged; delete goes out as 1 or 0.
            LogicMethodTwoArgs(SAVE_ACTION_BAR_CUSTOMIZATION, handle, IntPtrFromBool(delete));
        }

        public static void RepopulateActionBar()
        {
            LogicMethodNoArgs(REPOPULATE_ACTION_BAR);
        }

        public static void TranslateGlobals()
        {
            LogicMethodNoArgs(TRANSLATE_GLOBALS);
        }

        public static void DisplayAttachment(int itemNum, bool launch, bool print)
        {
            // itemNum goes by value and the two flags go as 1 or 0.
            LogicMethodThreeArgs(DISPLAY_ATTACHMENT, new IntPtr(itemNum), IntPtrFromBool(launch), IntPtrFromBool(print));
        }

        public static void UpdatePreviewPane(bool forceHighlight, bool forceUpdate)
        {
            // The two flags are sent in the order forceHighlight, forceUpdate.
            LogicMethodTwoArgs(UPDATE_PREVIEW_PANE, IntPtrFromBool(forceHighlight), IntPtrFromBool(forceUpdate));
        }

        public static void ClearLastAllDbTabNum()
        {
            LogicMethodNoArgs(CLEAR_LAST_ALLDB_TAB_NUM);
        }

        public static void SetLanguageIsChanging(bool changing)
        {
            LogicMethodOneArg(SET_LANGUAGE_IS_CHANGING, IntPtrFromBool(changing));
        }

        public static unsafe bool SearchHomePageIsShowing()
        {
            bool result;
            LogicMethodOneArg(SEARCH_HOME_PAGE_IS_SHOWING, new IntPtr(&result));
            return result;
        }

        public static void ShowSearchHomePages(bool show)
        {
            LogicMethodOneArg(SHOW_SEARCH_HOME_PAGES, IntPtrFromBool(show));
        }

        public static void ResetSearchHomePageShowing()
        {
            LogicMethodNoArgs(RESET_SEARCH_HOME_PAGE_SHOWING);
        }

        public static void SaveLastPreviewedSelection()
        {
            LogicMethodNoArgs(SAVE_LAST_PREVIEWED_SELECTION);
        }

        public static void UpdatePluginScanners()
        {
            LogicMethodNoArgs(UPDATE_PLUGIN_SCANNERS);
        }

        public static void StopAllPluginScanners()
        {
            LogicMethodNoArgs(STOP_ALL_PLUGIN_SCANNERS);
        }

        public static void WaitForPluginScannersToStop()
        {
            LogicMethodNoArgs(WAIT_FOR_PLUGIN_SCANNERS_TO_STOP);
        }

        public static void HandleProgressBarClick()
        {
            LogicMethodNoArgs(HANDLE_PROGRESS_BAR_CLICK);
        }

        public static unsafe bool ShouldPaintProgessBar(out int progress)
        {
            bool result;
            int item;
            // The progress value is written to item and the paint decision to result. progress is
            // set whether or not the result is true.
            LogicMethodTwoArgs(SHOULD_PAINT_PROGRESS_BAR, new IntPtr(&item), new IntPtr(&result));
            progress = item;
            return result;
        }

        public static unsafe bool RefreshProgressBarState(out bool statusActive, out string statusHint, out string statusCaption)
        {
            bool result;
            bool flag;
            // C# evaluates arguments left to right, so the hint slot is pushed before the caption
            // slot.
            LogicMethodFourArgs(REFRESH_PROGRESS_BAR_STATE, new IntPtr(&flag), PushUIWideString(), PushUIWideString(), new IntPtr(&result));
            // The caption is popped first because its slot was pushed last. Reversing these two
            // pops would swap the hint and the caption.
            statusCaption = PopUIString();
            statusHint = PopUIString();
            statusActive = flag;
            return result;
        }

        public static void InitPSAs()
        {
            LogicMethodNoArgs(INIT_PSAS);
        }

        public static unsafe bool FeatureIsInTrial(string feature)
        {
            bool result;
            IntPtr psz = Marshal.StringToHGlobalAnsi(feature);
            // feature is passed as ANSI. The answer is read after the buffer is freed, since it
            // lives in the local.
            LogicMethodTwoArgs(FEATURE_IS_IN_TRIAL, psz, new IntPtr(&result));
            Marshal.FreeHGlobal(psz);
            return result;
        }

        public static unsafe bool GetResourcePath(string fileName, out string filePath)
        {
            bool result;
            IntPtr psz = Marshal.StringToHGlobalAnsi(fileName);
            // The path comes back in a narrow slot and the success flag through result. filePath
            // is popped and assigned even when the result is false.
            LogicMethodThreeArgs(GET_RESOURCE_PATH, psz, PushUIString(), new IntPtr(&result));
            Marshal.FreeHGlobal(psz);
            filePath = PopUIString();
            return result;
        }

        public static void InstallLanguagesIfNecessary()
        {
            LogicMethodNoArgs(INSTALL_LANGUAGES_IF_NECESSARY);
        }

        public static void HandleFederatingSearchButtonClick()
        {
            LogicMethodNoArgs(HANDLE_FEDERATING_SEARCH_BUTTON_CLICK);
        }

        public static void HandleFederatorPluginFailures()
        {
            LogicMethodNoArgs(HANDLE_FEDERATOR_PLUGIN_FAILURES);
        }

        public static string GetVersionString()
        {
            // Only a result slot is passed, and the version text is popped from it.
            LogicMethodOneArg(GET_VERSION_STRING, PushUIString());
            return PopUIString();
        }

        public static unsafe bool SearchCanFederate(IntPtr nodeData)
        {
            bool result;
            LogicMethodTwoArgs(SEARCH_CAN_FEDERATE, nodeData, new IntPtr(&result));
            return result;
        }

        public static string GetTranslatedText(string id)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(id);
            // The text id is ANSI, and the translation comes back through a narrow slot.
            LogicMethodTwoArgs(GET_TRANSLATED_TEXT, psz, PushUIString());
            Marshal.FreeHGlobal(psz);
            return PopUIString();
        }

        public static void LoadTranslations()
        {
            LogicMethodNoArgs(LOAD_TRANSLATIONS);
        }

        public static unsafe int GetLanguageNameCount()
        {
            int result;
            // The count is written into the int local and returned.
            LogicMethodOneArg(GET_LANGUAGE_NAME_COUNT, new IntPtr(&result));
            return result;
        }

        public static string GetLanguageName(int index)
        {
            // index goes by value; nothing here checks it against GetLanguageNameCount.
            LogicMethodTwoArgs(GET_LANGUAGE_NAME, new IntPtr(index), PushUIString());
            return PopUIString();
        }

        public static unsafe int GetActiveLanguage()
        {
            int result;
            LogicMethodOneArg(GET_ACTIVE_LANGUAGE, new IntPtr(&result));
            return result;
        }

        public static void SetActiveLanguage(int langIndex)
        {
            // The language is chosen by index here, whereas SetActiveLanguageID below takes an
            // ANSI id.
            LogicMethodOneArg(SET_ACTIVE_LANGUAGE, new IntPtr(langIndex));
        }

        public static string GetTextForLanguage(string id, int index)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(id);
            // Works like GetTranslatedText, but also passes a language index by value between the
            // id and the result slot.
            LogicMethodThreeArgs(GET_TEXT_FOR_LANGUAGE, psz, new IntPtr(index), PushUIString());
            Marshal.FreeHGlobal(psz);
            return PopUIString();
        }

        public static void SetActiveLanguageID(string langId)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(langId);
            // The id is freed right after the engine returns.
            LogicMethodOneArg(SET_ACTIVE_LANGUAGE_ID, psz);
            Marshal.FreeHGlobal(psz);
        }

        public static void StartRawTextEvent()
        {
            LogicMethodNoArgs(START_RAW_TEXT_EVENT);
        }

        public static void FinishRawTextEvent()
        {
            LogicMethodNoArgs(FINISH_RAW_TEXT_EVENT);
        }

        public static void LogStartupTime(string id, bool final)
        {
            IntPtr psz = Marshal.StringToHGlobalAnsi(id);
            // final goes out as 1 or 0 after the ANSI id, and the id buffer is freed once the call
            // returns.
            LogicMethodTwoArgs(LOG_STARTUP_TIME, psz, IntPtrFromBool(final));
            Marshal.FreeHGlobal(psz);
        }

        public static void ForceUploadingIfBeta()
        {
            LogicMethodNoArgs(FORCE_UPLOADING_IF_BETA);
        }
    }
}
