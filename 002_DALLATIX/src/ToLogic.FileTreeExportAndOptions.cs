/*
 * Forwards requests from the user interface to a native logic layer, one static wrapper per
 * command, across the file tree, export and drag, sign-in and database browsing, feature and
 * upload flags, plugins, the options dialog, extra tabs and program updates. Each wrapper passes a
 * command code and up to six pointer-sized arguments to one of the LogicMethodNoArgs to
 * LogicMethodSixArgs helpers. Input strings go across as unmanaged copies that are freed once the
 * call returns. Output strings come back through buffers obtained from PushUIString or
 * PushUIWideString before the call and read with PopUIString after it. Numeric and boolean results
 * are read from the addresses of local variables the native side writes into.
 */
using System;


using System.Runtime.ConstrainedExecution;

using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;

namespace DALLATIX
{
	unsafe partial class ToLogic
    {
        /// <summary>
        /// The handle arrives as an int, so only 32 bits of it travel; the cast to IntPtr
        /// sign-extends on a 64-bit process, so a negative value is passed as a negative
        /// pointer-sized number.
        /// </summary>
        public static void ReleaseApplicationDC(int dc)
        {
            LogicMethodOneArg(RELEASE_APPLICATION_DC, (IntPtr)dc);
        }

        /// <summary>
        /// Only the path string is allocated and released here; the image value is handed on as it
        /// is, and nothing on this side frees it.
        /// </summary>
        public static void SaveThumbnailImageToJpegFileAndFree(nint image, string file)
        {
            // StringToHGlobalUni copies the path into unmanaged memory as null-terminated UTF-16,
            // so the native side gets a stable pointer the garbage collector will not move.
            IntPtr f = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(file);
            LogicMethodTwoArgs(SAVE_THUMBNAIL_IMAGE_TO_JPEG_FILE_AND_FREE, image, f);
            // The copy lives only for the length of the call; any pointer to it kept past this
            // line would point at freed memory.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(f);
        }

        public static void FileTreeOnFormCreate(out bool localIsReadOnly, out bool networkIsReadOnly, out bool generalIsReadOnly, out string market, out string external)
        {
            // C# does not allow taking the address of an out parameter without pinning it, so the
            // native side writes into these stack locals, which are then copied into the out
            // parameters.
            bool local, network, general;
            // Two output buffers are pushed before the call: the first goes to the fourth argument
            // and later becomes market, the second goes to the fifth and becomes external.
            IntPtr mktS = PushUIString();
            IntPtr extS = PushUIString();
            LogicMethodFiveArgs(FILE_TREE_ON_FORM_CREATE, (IntPtr)(&local), (IntPtr)(&network), (IntPtr)(&general), mktS, extS);
            localIsReadOnly = local;
            networkIsReadOnly = network;
            generalIsReadOnly = general;
            // The strings are popped in the reverse order of the pushes, so external is read
            // before market; a new buffer must keep this order or the returned strings swap.
            external = PopUIString();
            market = PopUIString();
        }

        public static bool FileTreeLazyFill(nint parentNodeHandle, nint nodeData)
        {
            bool large;
            // The native side writes a flag into large and the method returns it unchanged.
            LogicMethodThreeArgs(FILE_TREE_LAZY_FILL, parentNodeHandle, nodeData, (IntPtr)(&large));
            return large;
        }

        public static void ShowNetworkMarketingMessage()
        {
            LogicMethodNoArgs(SHOW_NETWORK_MARKETING_MESSAGE);
        }

        public static bool AddNetworkPathToFileTree(string path)
        {
            bool res;
            // If path is null, StringToHGlobalUni returns a zero pointer and the later FreeHGlobal
            // on it does nothing, so the native side receives a null string pointer.
            IntPtr p = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(path);
            LogicMethodTwoArgs(ADD_NETWORK_PATH_TO_FILE_TREE, p, (IntPtr)(&res));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
            return res;
        }

        /// <summary>
        /// Reads and writes hasChildren: its current value is copied into hc, the native side may
        /// overwrite it, and the result is copied back, while firstChildIsNil only goes in and the
        /// return value comes from c.
        /// </summary>
        public static bool FileTreeHandleNetworkExpand(nint nodeData, ref bool hasChildren, bool firstChildIsNil)
        {
            bool c;
            // A ref parameter can't be addressed directly without pinning, so the value is copied
            // into a local whose address can be taken.
            bool hc = hasChildren;
            LogicMethodFourArgs(FILE_TREE_HANDLE_NETWORK_EXPAND, nodeData, (IntPtr)(&hc), IntPtrFromBool(firstChildIsNil), (IntPtr)(&c));
            hasChildren = hc;
            return c;
        }

        public static bool IsFileTreeNodePathNetwork(nint nodeData)
        {
            bool c;
            LogicMethodTwoArgs(IS_FILE_TREE_NODE_PATH_NETWORK, nodeData, (IntPtr)(&c));
            return c;
        }

        /// <summary>
        /// Uses the wide buffer variant, while some other wrappers use PushUIString; in both cases
        /// the result is read with PopUIString.
        /// </summary>
        public static string GetFileTreeNodePath(nint nodeData)
        {
            LogicMethodTwoArgs(GET_FILE_TREE_NODE_PATH, nodeData, PushUIWideString());
            return PopUIString();
        }

        public static bool SetFileTreeNodeDifferent(bool different, nint nodeData)
        {
            bool c;
            // The flag goes in first and the node data second, the reverse of the parameter order,
            // so callers must not rely on argument position when matching this to the native
            // command.
            LogicMethodThreeArgs(SET_FILE_TREE_NODE_DIFFERENT, IntPtrFromBool(different), nodeData, (IntPtr)(&c));
            return c;
        }

        public static int FileTreeNodeChildren(nint nodeData, bool reset)
        {
            int childCount;
            // When reset is true the native side is told to reset before counting; the count it
            // writes into childCount is returned as is.
            LogicMethodThreeArgs(FILE_TREE_NODE_CHILDREN, nodeData, IntPtrFromBool(reset), (IntPtr)(&childCount));
            return childCount;
        }

        public static void FileTreeResetNetwork(nint nodeHandle, nint nodeData)
        {
            LogicMethodTwoArgs(FILE_TREE_RESET_NETWORK, nodeHandle, nodeData);
        }

        public static void FileTreeIndexListUpdate(nint nodeData, bool resetChildren, int nodeLevel, bool isNodeInherited, int newState)
        {
            // nodeLevel and newState are widened to pointer size; negative values are
            // sign-extended, so they stay negative on the native side.
            LogicMethodFiveArgs(FILE_TREE_INDEX_LIST_UPDATE, nodeData, IntPtrFromBool(resetChildren), (IntPtr)nodeLevel, IntPtrFromBool(isNodeInherited), (IntPtr)newState);
        }

        public static void FileTreeReleaseNodeData(nint nodeData)
        {
            LogicMethodOneArg(FILE_TREE_RELEASE_NODE_DATA, nodeData);
        }

        public static void FileTreeCommitChanges(bool readOnly, uint i, bool ifilter1, bool ifilter2)
        {
            // The unsigned value is converted to IntPtr without change of its bits on a 64-bit
            // process, and the three flags go through IntPtrFromBool.
            LogicMethodFourArgs(FILE_TREE_COMMIT_CHANGES, IntPtrFromBool(readOnly), (IntPtr)i, IntPtrFromBool(ifilter1), IntPtrFromBool(ifilter2));
        }

        public static bool HandleFileTreeLazyFileTimer()
        {
            bool b;
            // The timer handler passes only an output location, so the returned flag is whatever
            // the native side writes there.
            LogicMethodOneArg(HANDLE_FILE_TREE_LAZY_FILE_TIMER, (IntPtr)(&b));
            return b;
        }

        public static void FileTreeDeleteNode(nint nodeHandle, int nodeLevel, string nodeText)
        {
            // The node text is copied as UTF-16 and released right after the call, alongside the
            // handle and the level passed by value.
            IntPtr text = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(nodeText);
            LogicMethodThreeArgs(FILE_TREE_DELETE_NODE, nodeHandle, (IntPtr)nodeLevel, text);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(text);
        }

        public static bool FileTreeOnFormShow(out uint maxContentScanSize, out int recycle, out bool ifilter1, out bool ifilter2)
        {
            bool B;
            uint M;
            int R;
            bool I1, I2;
            // The flag the method returns is passed as the fifth and last pointer, after the four
            // values that become out parameters, so the call's argument order does not match the
            // parameter list.
            LogicMethodFiveArgs(FILE_TREE_ON_FORM_SHOW, (IntPtr)(&M), (IntPtr)(&R), (IntPtr)(&I1), (IntPtr)(&I2), (IntPtr)(&B));
            maxContentScanSize = M;
            recycle = R;
            ifilter1 = I1;
            ifilter2 = I2;
            return B;
        }

        public static void ExportXLSLogicActivate(bool activateNotDeactivate)
        {
            // Activation and deactivation share one command code; the single flag picks which one.
            LogicMethodOneArg(EXPORT_XLS_LOGIC_ACTIVATE, IntPtrFromBool(activateNotDeactivate));
        }

        /// <summary>
        /// Builds two unmanaged UTF-16 strings, passes them with a packed flag word, a count and a
        /// result pointer, then releases both strings and returns the flag the native side wrote.
        /// </summary>
        public static bool ExportToFile(bool excelNotFile, string fileName, string delimiter, uint flagsVisibleSelectedAppendCount, int count)
        {
            bool ret;
            IntPtr fn = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(fileName);
            IntPtr del = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(delimiter);
            // The uint flag word is passed through as one pointer-sized value; this code does not
            // split it into separate flags.
            LogicMethodSixArgs(EXPORT_TO_FILE, IntPtrFromBool(excelNotFile), fn, del, (IntPtr)flagsVisibleSelectedAppendCount, (IntPtr)count, (IntPtr)(&ret));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(fn);
            // Both strings are freed only after the call returns, and in the same way whether or
            // not the export succeeded.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(del);
            return ret;
        }

        public static bool ExportMetadata(string folderName, string delimiter)
        {
            bool ret;
            IntPtr fol = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(folderName);
            IntPtr del = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(delimiter);
            // Same pattern as ExportToFile with a folder instead of a file: two UTF-16 inputs, one
            // result flag written by the native side.
            LogicMethodThreeArgs(EXPORT_METADATA, fol, del, (IntPtr)(&ret));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(fol);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(del);
            return ret;
        }

        public static void PrepareListPaneItemForDrag(int itemNum)
        {
            // Passes a single list item number, while PrepareListPaneItemsForDrag takes no
            // argument and leaves the choice of items to the native side.
            LogicMethodOneArg(PREPARE_LIST_PANE_ITEM_FOR_DRAG, (IntPtr)itemNum);
        }

        public static void PrepareListPaneItemsForDrag()
        {
            LogicMethodNoArgs(PREPARE_LIST_PANE_ITEMS_FOR_DRAG);
        }

        public static void StartDragExport()
        {
            LogicMethodNoArgs(START_DRAG_EXPORT);
        }

        public static void CancelDragExport()
        {
            LogicMethodNoArgs(CANCEL_DRAG_EXPORT);
        }

        public static bool GetLotusAutoSignInBoolFromAdminIni()
        {
            bool ret;
            // The flag read from the admin settings is written by the native side into ret.
            LogicMethodOneArg(GET_LOTUS_AUTO_SIGN_IN_BOOL_FROM_ADMIN_INI, (IntPtr)(&ret));
            return ret;
        }

        public static void LotusPasswordCreated(out string password, out bool autoSignIn)
        {
            bool AutosignIn;
            // The output buffer is pushed inline as the first argument, so it has to be popped
            // after the call, which the next line does before reading the flag.
            LogicMethodTwoArgs(LOTUS_PASSWORD_CREATED, PushUIString(), (IntPtr)(&AutosignIn));
            // Same PopUIString as elsewhere, named with its namespace and class.
            password = DALLATIX.ToLogic.PopUIString();
            autoSignIn = AutosignIn;
        }

        public static bool LotusPasswordClosed(bool okNotCancel, string password, bool autoSignIn)
        {
            bool success;
            // The password travels as an unmanaged UTF-16 copy freed right after the call,
            // together with the OK or Cancel flag and the auto sign-in flag.
            IntPtr pw = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(password);
            LogicMethodFourArgs(LOTUS_PASSWORD_CLOSED, IntPtrFromBool(okNotCancel), pw, IntPtrFromBool(autoSignIn), (IntPtr)(&success));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pw);
            return success;
        }

        public static void StartLotusBrowse()
        {
            LogicMethodNoArgs(START_LOTUS_BROWSE);
        }

        public static void CleanUpLotusBrowse()
        {
            LogicMethodNoArgs(CLEAN_UP_LOTUS_BROWSE);
        }

        public static bool LotusBrowseOpenDatabase(string pServer, string pDbName)
        {
            bool s;
            IntPtr ps = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(pServer);
            IntPtr pd = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(pDbName);
            // Server and database name both go across as UTF-16 strings; the success flag written
            // into s is the only result.
            LogicMethodThreeArgs(LOTUS_BROWSE_OPEN_DATABASE, ps, pd, (IntPtr)(&s));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ps);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pd);
            return s;
        }

        /// <summary>
        /// Sends two input strings and receives a flag, two strings and a success value; the input
        /// copies are freed before the output buffers are read.
        /// </summary>
        public static bool LotusBrowseDirectoryFind(string server, string path, out bool eType, out string eFileName, out string eFileInfo)
        {
            IntPtr s = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(server);
            IntPtr p = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(path);
            bool b;
            // fn is pushed before fi, so fi is popped first below and becomes eFileInfo, and fn
            // becomes eFileName.
            IntPtr fn = PushUIWideString();
            IntPtr fi = PushUIWideString();
            bool success;
            // The flag written into b is returned as eType, and the value written into success
            // becomes the return value.
            LogicMethodSixArgs(LOTUS_BROWSE_DIRECTORY_FIND, s, p, (IntPtr)(&b), fn, fi, (IntPtr)(&success));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(s);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
            eType = b;
            eFileInfo = PopUIString();
            eFileName = PopUIString();
            return success;
        }

        public static void InitLotusFolderChooserSelectTree(nint db)
        {
            LogicMethodOneArg(INIT_LOTUS_FOLDER_CHOOSER_SELECT_TREE, db);
        }

        /// <summary>
        /// Three strings go in as UTF-16 copies and two values come back: a pointer-sized value
        /// copied into d and a flag returned by the method; d is passed on as it is and not read
        /// here.
        /// </summary>
        public static bool ValidateLotusFolder(nint NotesDatabase, string folder, string parent1, string parent2, out nint d)
        {
            bool a;
            IntPtr fs = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(folder);
            IntPtr p1 = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(parent1);
            IntPtr p2 = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(parent2);
            IntPtr pD;
            // pD is a local because the address of the out parameter d can't be taken directly; it
            // is copied into d once the three input copies are freed.
            LogicMethodSixArgs(VALIDATE_LOTUS_FOLDER, NotesDatabase, fs, p1, p2, (IntPtr)(&pD), (IntPtr)(&a));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(fs);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p1);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p2);
            d = pD;
            return a;
        }

        public static bool IsNewLotusFolder(nint d)
        {
            bool it;
            // Takes an opaque pointer-sized value and returns the flag the native side writes for
            // it.
            LogicMethodTwoArgs(IS_NEW_LOTUS_FOLDER, d, (IntPtr)(&it));
            return it;
        }

        public static bool IsBetaMode()
        {
            bool b;
            LogicMethodOneArg(IS_BETA_MODE, (IntPtr)(&b));
            return b;
        }

        public static string GetFeatureState(string f)
        {
            // Unlike most wrappers here, the feature name is copied as ANSI rather than UTF-16, so
            // characters outside the current code page may not arrive unchanged.
            IntPtr fa = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(f);
            LogicMethodTwoArgs(GET_FEATURE_STATE, fa, PushUIString());
            System.Runtime.InteropServices.Marshal.FreeHGlobal(fa);
            // The input copy is freed before the pop; the returned string comes from the buffer
            // pushed inline as the second argument.
            return PopUIString();
        }

        public static void ShowMarketingMessage(string f)
        {
            // Same ANSI copy as GetFeatureState, freed as soon as the call returns.
            IntPtr fa = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(f);
            LogicMethodOneArg(SHOW_MARKETING_MESSAGE, fa);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(fa);
        }

        public static bool GetUploadCrash(out bool isReadOnly)
        {
            bool u, r;
            // The read-only flag is written through the first pointer and the setting through the
            // second, so r becomes isReadOnly and u is returned.
            LogicMethodTwoArgs(GET_UPLOAD_CRASH, (IntPtr)(&r), (IntPtr)(&u));
            isReadOnly = r;
            return u;
        }

        public static void SetUploadCrash(bool state)
        {
            LogicMethodOneArg(SET_UPLOAD_CRASH, IntPtrFromBool(state));
        }

        public static bool GetUploadUsage(out bool isReadOnly)
        {
            bool u, r;
            // Same layout as GetUploadCrash: first pointer for the read-only flag, second for the
            // returned value.
            LogicMethodTwoArgs(GET_UPLOAD_USAGE, (IntPtr)(&r), (IntPtr)(&u));
            isReadOnly = r;
            return u;
        }

        public static void SetUploadUsage(bool state)
        {
            LogicMethodOneArg(SET_UPLOAD_USAGE, IntPtrFromBool(state));
        }

        public static bool InstallPlugin(string fileName)
        {
            bool success;
            IntPtr f = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(fileName);
            // The file name is copied as UTF-16 and freed after the call; the success flag is the
            // only result, and UninstallPlugin below follows the same pattern.
            LogicMethodTwoArgs(INSTALL_PLUGIN, f, (IntPtr)(&success));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(f);
            return success;
        }

        public static bool UninstallPlugin(string fileName)
        {
            bool success;
            IntPtr f = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(fileName);
            LogicMethodTwoArgs(UNINSTALL_PLUGIN, f, (IntPtr)(&success));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(f);
            return success;
        }

        public static void OptionsCreate()
        {
            // Commands without arguments or results, such as this one and those that follow, only
            // forward the command code.
            LogicMethodNoArgs(OPTIONS_CREATE);
        }

        public static void OptionsDestroy()
        {
            LogicMethodNoArgs(OPTIONS_DESTROY);
        }

        public static void OptionsButtonClicked()
        {
            LogicMethodNoArgs(OPTIONS_BUTTON_CLICKED);
        }

        public static void OptionsInitNodes()
        {
            LogicMethodNoArgs(OPTIONS_INIT_NODES);
        }

        public static bool OptionsShouldRemoveNode(int i)
        {
            bool r;
            // The node index is widened to pointer size, and the flag written into r says whether
            // the node goes.
            LogicMethodTwoArgs(OPTIONS_SHOULD_REMOVE_NODE, (IntPtr)i, (IntPtr)(&r));
            return r;
        }

        public static void OptionsAddPluginScannerNodes(nint parent)
        {
            // The parent node value is passed through unchanged for the native side to add nodes
            // under.
            LogicMethodOneArg(OPTIONS_ADD_PLUGIN_SCANNER_NODES, parent);
        }

        public static void OptionsGetIndexSettings(
            out bool o_FromScannerIndexMinimized,
            out bool o_FromScannerIndexBattery,
            out bool o_FromScannerStoreEmailBodies,
            out int X1Obj_Server_ServerIgnoreAccents,
            out int X1Obj_Server_ServerNGram,
            out int X1Obj_Server_ServerSortLang)
        {
            bool i1, i2, i3;
            int j, k, l;
            // Six output pointers in parameter order: three flags followed by three integers, each
            // copied into the out parameter in the same position.
            LogicMethodSixArgs(OPTIONS_GET_INDEX_SETTINGS, (IntPtr)(&i1), (IntPtr)(&i2), (IntPtr)(&i3), (IntPtr)(&j), (IntPtr)(&k), (IntPtr)(&l));
            o_FromScannerIndexMinimized = i1;
            o_FromScannerIndexBattery = i2;
            o_FromScannerStoreEmailBodies = i3;
            X1Obj_Server_ServerIgnoreAccents = j;
            X1Obj_Server_ServerNGram = k;
            X1Obj_Server_ServerSortLang = l;
        }

        public static void OptionsSetIndexSetting(int i, int value)
        {
            // Both the setting index and its value are passed by value; the setting names are not
            // known to this side.
            LogicMethodTwoArgs(OPTIONS_SET_INDEX_SETTING, (IntPtr)i, (IntPtr)value);
        }

        public static void OptionsGetIniSettings(
            out bool AllowEmailImages,
            out bool ShowTestsDialog,
            out bool Allow4th,
            out bool AllowLanguageChange)
        {
            bool i, t, l, a;
            // Each local maps to the out parameter in the same argument position, whatever its
            // letter: i to AllowEmailImages, t to ShowTestsDialog, l to Allow4th, a to
            // AllowLanguageChange.
            LogicMethodFourArgs(OPTIONS_GET_INI_SETTINGS, (IntPtr)(&i), (IntPtr)(&t), (IntPtr)(&l), (IntPtr)(&a));
            AllowEmailImages = i;
            ShowTestsDialog = t;
            Allow4th = l;
            AllowLanguageChange = a;
        }

        public static void OptionsGetGlobalSettings(
            out bool memoryMinimize,
            out int memoryMinutes,
            out bool AutoPlayMediaFiles,
            out bool CarryOverSearchTerms,
            out int CarryOverClickType)
        {
            bool m, ap, s;
            int mm, t;
            // Flags and integers are mixed in argument order, so each pointer has to match the
            // local type the native side writes for that position.
            LogicMethodFiveArgs(OPTIONS_GET_GLOBAL_SETTINGS, (IntPtr)(&m), (IntPtr)(&mm), (IntPtr)(&ap), (IntPtr)(&s), (IntPtr)(&t));
            memoryMinimize = m;
            memoryMinutes = mm;
            AutoPlayMediaFiles = ap;
            CarryOverSearchTerms = s;
            CarryOverClickType = t;
        }

        public static int OptionsIsHotKeyInUse(int hotKey)
        {
            int r;
            // Returns an int the native side writes into r, not a bool, so callers can tell apart
            // more than two outcomes.
            LogicMethodTwoArgs(OPTIONS_IS_HOT_KEY_IN_USE, (IntPtr)hotKey, (IntPtr)(&r));
            return r;
        }

        public static void OptionsSetupPluginList(string pluginNameW)
        {
            IntPtr i = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(pluginNameW);
            LogicMethodOneArg(OPTIONS_SETUP_PLUGIN_LIST, i);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(i);
        }

        public static bool OptionsGetVersionCheck(int method)
        {
            bool s;
            // The method number selects what the native side checks; the flag written into s is
            // returned.
            LogicMethodTwoArgs(OPTIONS_GET_VERSION_CHECK, (IntPtr)method, (IntPtr)(&s));
            return s;
        }

        public static void OptionsSetVersionCheck(bool b)
        {
            LogicMethodOneArg(OPTIONS_SET_VERSION_CHECK, IntPtrFromBool(b));
        }

        public static void OptionsCheckKVS(out bool isEnabled, out bool isChecked)
        {
            bool a, b;
            // The first pointer becomes isEnabled and the second isChecked.
            LogicMethodTwoArgs(OPTIONS_CHECK_KVS, (IntPtr)(&a), (IntPtr)(&b));
            isEnabled = a;
            isChecked = b;
        }

        public static void OptionsCheck30DayTrial(out bool isExpired, out bool inTrial, out bool showBanner)
        {
            bool a, b, c;
            // Three flags in fixed order: expired, in trial, show banner.
            LogicMethodThreeArgs(OPTIONS_CHECK_30_DAY_TRIAL, (IntPtr)(&a), (IntPtr)(&b), (IntPtr)(&c));
            isExpired = a;
            inTrial = b;
            showBanner = c;
        }

        public static bool OptionsGetPluginScannerInfo(int pageNum, out string pluginName, out string sourceName)
        {
            // Two buffers are pushed: n for the plugin name and f for the source name; the pops
            // below come in reverse, so sourceName is read first.
            IntPtr n = PushUIWideString();
            IntPtr f = PushUIWideString();
            bool success;
            LogicMethodFourArgs(OPTIONS_GET_PLUGIN_SCANNER_INFO, (IntPtr)pageNum, n, f, (IntPtr)(&success));
            sourceName = PopUIString();
            pluginName = PopUIString();
            return success;
        }

        /// <summary>
        /// Sends the node value and two UTF-16 texts, receives two strings and a flag; the two
        /// input copies are freed only after both output strings have been popped.
        /// </summary>
        public static bool OptionsTreeSelectionChanged(nint nodeData, string nodeTextW, string parentNodeTextW, out string bannerDesc, out string selectCaption)
        {
            bool notSel;
            IntPtr n = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(nodeTextW);
            IntPtr p = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(parentNodeTextW);
            IntPtr b = PushUIWideString();
            IntPtr s = PushUIWideString();
            LogicMethodSixArgs(OPTIONS_TREE_SELECTION_CHANGED, nodeData, n, p, b, s, (IntPtr)(&notSel));
            // s was pushed last, so it is popped first into selectCaption, then b into bannerDesc.
            selectCaption = PopUIString();
            bannerDesc = PopUIString();
            System.Runtime.InteropServices.Marshal.FreeHGlobal(n);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
            return notSel;
        }

        public static bool OptionsCheckLicenseFeature(string s)
        {
            bool b;
            // License feature names are passed as ANSI, like GetFeatureState, not as UTF-16.
            IntPtr f = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
            LogicMethodTwoArgs(OPTIONS_CHECK_LICENSE_FEATURE, f, (IntPtr)(&b));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(f);
            return b;
        }

        public static string OptionsGetSection(int nodesIdx, out int page)
        {
            int p;
            // The output buffer is pushed inline as the third argument, after the index and the
            // page pointer, and is popped once page has been copied out.
            LogicMethodThreeArgs(OPTIONS_GET_SECTION, (IntPtr)nodesIdx, (IntPtr)(&p), ToLogic.PushUIString());
            page = p;
            return ToLogic.PopUIString();
        }

        public static int OptionsCheckRealTime()
        {
            int b;
            // Returns an int written by the native side, and OptionsCheckGPOSettings below returns
            // a uint, so neither is a plain flag.
            LogicMethodOneArg(OPTIONS_CHECK_REAL_TIME, (IntPtr)(&b));
            return b;
        }

        public static uint OptionsCheckGPOSettings()
        {
            uint b;
            LogicMethodOneArg(OPTIONS_CHECK_GPO_SETTINGS, (IntPtr)(&b));
            return b;
        }

        public static void OptionsLoadAtStartup(bool systray, bool load)
        {
            LogicMethodTwoArgs(OPTIONS_LOAD_AT_STARTUP, IntPtrFromBool(systray), IntPtrFromBool(load));
        }

        public static void OptionsSetUIStuff(bool AutoPlayMediaFiles, bool AutoScroll, bool HighlightResults, bool CarryOverSearchTerms, int CarryOverClickType)
        {
            // Four flags and one integer are passed by value in parameter order; the integer is
            // the last argument.
            LogicMethodFiveArgs(OPTIONS_SET_UI_STUFF, IntPtrFromBool(AutoPlayMediaFiles), IntPtrFromBool(AutoScroll), IntPtrFromBool(HighlightResults), IntPtrFromBool(CarryOverSearchTerms), (IntPtr)CarryOverClickType);
        }

        public static void OptionsSaveSettings(bool minimize, bool battery, bool memoryMinimize, int memoryMinutes)
        {
            LogicMethodFourArgs(OPTIONS_SAVE_SETTINGS, IntPtrFromBool(minimize), IntPtrFromBool(battery), IntPtrFromBool(memoryMinimize), (IntPtr)memoryMinutes);
        }

        /// <summary>
        /// Sends two flags and one UTF-16 text and receives three integers; the text copy is freed
        /// only after the three results have been copied out.
        /// </summary>
        public static void OptionsHandlePluginNode(
            bool sel,
            bool val4,
            string text3W,
            out int isEnabled,
            out int isChecked,
            out int isVal4)
        {
            int e, c, v;
            IntPtr t = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(text3W);
            LogicMethodSixArgs(OPTIONS_HANDLE_PLUGIN_NODE, IntPtrFromBool(sel), IntPtrFromBool(val4), t, (IntPtr)(&e), (IntPtr)(&c), (IntPtr)(&v));
            isEnabled = e;
            isChecked = c;
            isVal4 = v;
            System.Runtime.InteropServices.Marshal.FreeHGlobal(t);
        }

        public static bool OptionsClearIndexes(bool pluginOnly)
        {
            bool r;
            // pluginOnly narrows the clear when true; the flag written into r is returned.
            LogicMethodTwoArgs(OPTIONS_CLEAR_INDEXES, IntPtrFromBool(pluginOnly), (IntPtr)(&r));
            return r;
        }

        /// <summary>
        /// Two output buffers are pushed, then an int, a double, another int and the uint result
        /// are read back through pointers; the double travels by address because its eight bytes
        /// can't be passed as a pointer-sized integer on a 32-bit process.
        /// </summary>
        public static uint OptionsUpdateButtons(out string lastIndexCaption, out string nextIndexCaption, out int intervalOut, out double dailyTimeOut, out int itemIndex)
        {
            int i, ii;
            double d;
            uint result;
            IntPtr l = PushUIWideString();
            IntPtr n = PushUIWideString();
            LogicMethodSixArgs(OPTIONS_UPDATE_BUTTONS, l, n, (IntPtr)(&i), (IntPtr)(&d), (IntPtr)(&ii), (IntPtr)(&result));
            intervalOut = i;
            dailyTimeOut = d;
            itemIndex = ii;
            // n was pushed after l, so nextIndexCaption is popped before lastIndexCaption.
            nextIndexCaption = PopUIString();
            lastIndexCaption = PopUIString();
            return result;
        }

        public static bool OptionsManualIndexButtonClick()
        {
            bool b;
            LogicMethodOneArg(OPTIONS_MANUAL_INDEX_BUTTON_CLICK, (IntPtr)(&b));
            return b;
        }

        public static uint OptionsScanRadioClick(bool isManual, bool isInterval)
        {
            uint s;
            // The two flags go in by value and the uint written into s is returned.
            LogicMethodThreeArgs(OPTIONS_SCAN_RADIO_CLICK, IntPtrFromBool(isManual), IntPtrFromBool(isInterval), (IntPtr)(&s));
            return s;
        }

        public static void OptionsSelectFolders(bool showWhiteList)
        {
            // One flag picks which folder list the native side shows.
            LogicMethodOneArg(OPTIONS_SELECT_FOLDERS, IntPtrFromBool(showWhiteList));
        }

        public static bool OptionsNewInterval(int NewValue)
        {
            bool s;
            LogicMethodTwoArgs(OPTIONS_NEW_INTERVAL, (IntPtr)NewValue, (IntPtr)(&s));
            return s;
        }

        public static bool OptionsNewPostpone(int s, bool never, bool delay, bool always)
        {
            bool result;
            // The integer comes first, then three flags, then the result pointer.
            LogicMethodFiveArgs(OPTIONS_NEW_POSTPONE, (IntPtr)s, IntPtrFromBool(never), IntPtrFromBool(delay), IntPtrFromBool(always), (IntPtr)(&result));
            return result;
        }

        public static bool OptionsNewTime(double newTime)
        {
            bool result;
            // The address of the parameter itself is passed; newTime is a local copy on this
            // method's stack, so the pointer stays valid for the whole call.
            LogicMethodTwoArgs(OPTIONS_NEW_TIME, (IntPtr)(&newTime), (IntPtr)(&result));
            return result;
        }

        public static string OptionsGetDataPath()
        {
            // The wide buffer is pushed inline as the only argument and popped for the return
            // value.
            LogicMethodOneArg(OPTIONS_GET_DATA_PATH, PushUIWideString());
            return PopUIString();
        }

        public static bool OptionsSetDataPath(string dir)
        {
            bool ret;
            // The directory is copied as UTF-16 and freed after the call; the flag written into
            // ret tells whether the path was accepted.
            IntPtr d = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(dir);
            LogicMethodTwoArgs(OPTIONS_SET_DATA_PATH, d, (IntPtr)(&ret));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(d);
            return ret;
        }

        public static void OptionsSetProperty(int i, bool b)
        {
            LogicMethodTwoArgs(OPTIONS_SET_PROPERTY, (IntPtr)i, IntPtrFromBool(b));
        }

        public static bool OptionsOfflineVaults(bool b)
        {
            bool s;
            // The flag goes in by value, and the flag the native side writes into s comes back.
            LogicMethodTwoArgs(OPTIONS_OFFLINE_VAULTS, IntPtrFromBool(b), (IntPtr)(&s));
            return s;
        }

        public static void OptionsHotKeySearch(nint data, nint prevData, out int hotKey1Out, out int hotKey2Out, out string capOut)
        {
            int h1, h2;
            // The buffer is pushed inline as the last argument and popped only after both hot key
            // values are copied out.
            LogicMethodFiveArgs(OPTIONS_HOT_KEY_SEARCH, data, prevData, (IntPtr)(&h1), (IntPtr)(&h2), PushUIWideString());
            hotKey1Out = h1;
            hotKey2Out = h2;
            capOut = PopUIString();
        }

        public static string OptionsHotKeySearchName(nint data)
        {
            // Takes a pointer-sized value and reads the name back from a wide buffer pushed
            // inline.
            LogicMethodTwoArgs(OPTIONS_HOT_KEY_SEARCH_NAME, data, PushUIWideString());
            return PopUIString();
        }

        public static void OptionsRequestHotKey(int hotKey, nint data)
        {
            // The hot key code goes in as an integer together with the data value; no result comes
            // back.
            LogicMethodTwoArgs(OPTIONS_REQUEST_HOT_KEY, (IntPtr)hotKey, data);
        }

        public static bool OptionsCheckAdmin()
        {
            bool b;
            LogicMethodOneArg(OPTIONS_CHECK_ADMIN, (IntPtr)(&b));
            return b;
        }

        public static bool OptionsLotusPassword()
        {
            bool b;
            LogicMethodOneArg(OPTIONS_LOTUS_PASSWORD, (IntPtr)(&b));
            return b;
        }

        public static void OptionsSetAdminCheckState(int nodesIdx, nint check, ref int state)
        {
            int s = state;
            // state goes both ways: its value is copied into s, the native side may overwrite it,
            // and the new value is written back.
            LogicMethodThreeArgs(OPTIONS_SET_ADMIN_CHECK_STATE, (IntPtr)nodesIdx, check, (IntPtr)(&s));
            state = s;
        }

        public static int OptionsGetAdminCheckIndex(int nodesIdx, nint check, out int state)
        {
            int i, s;
            // The state pointer goes before the index pointer, so s becomes state and i the return
            // value.
            LogicMethodFourArgs(OPTIONS_GET_ADMIN_CHECK_INDEX, (IntPtr)nodesIdx, check, (IntPtr)(&s), (IntPtr)(&i));
            state = s;
            return i;
        }

        public static void OptionsStoreEmailBodies(bool b)
        {
            LogicMethodOneArg(OPTIONS_STORE_EMAIL_BODIES, IntPtrFromBool(b));
        }

        /// <summary>
        /// Three wide buffers are pushed in the order n, d, v and popped in reverse, with a flag
        /// copied into b and the success value returned.
        /// </summary>
        public static bool OptionsCheckPlugin(int index, out string n, out string d, out string v, out bool b)
        {
            IntPtr px = PushUIWideString();
            IntPtr py = PushUIWideString();
            IntPtr pz = PushUIWideString();
            bool ps;
            bool ret;
            // ps receives the flag handed back as b, and ret the value the method returns.
            LogicMethodSixArgs(OPTIONS_CHECK_PLUGIN, (IntPtr)index, px, py, pz, (IntPtr)(&ps), (IntPtr)(&ret));
            v = PopUIString();
            d = PopUIString();
            n = PopUIString();
            b = ps;
            return ret;
        }

        public static void OptionsShowPluginPropertyPage(int index)
        {
            LogicMethodOneArg(OPTIONS_SHOW_PLUGIN_PROPERTY_PAGE, (IntPtr)index);
        }

        public static string OptionsGetPluginInfo(int index)
        {
            // The plugin index selects the entry and a wide buffer pushed inline receives its
            // text.
            LogicMethodTwoArgs(OPTIONS_GET_PLUGIN_INFO, (IntPtr)index, PushUIWideString());
            return PopUIString();
        }

        public static bool IsDebugBuild()
        {
            bool b;
            LogicMethodOneArg(IS_DEBUG_BUILD, (IntPtr)(&b));
            return b;
        }

        /// <summary>
        /// i is copied in and whatever the native side leaves in j is written back, so the caller
        /// sees any change to the index; a caption, a pointer-sized value and a flag also come
        /// back.
        /// </summary>
        public static bool GetNext4thTab(ref int i, out string cap, out nint data)
        {
            bool v;
            int j = i;
            IntPtr dataA;
            // The caption buffer is pushed inline as the second argument and popped after the
            // call, before data is copied out.
            LogicMethodFourArgs(GET_NEXT_4TH_TAB, (IntPtr)(&j), PushUIWideString(), (IntPtr)(&dataA), (IntPtr)(&v));
            i = j;
            cap = PopUIString();
            data = dataA;
            return v;
        }

        public static void Add4thTab(string fn, out string cap, out nint data)
        {
            // The file name copy is freed before the caption is popped; the pointer-sized value
            // written into dataA is returned as data.
            IntPtr ff = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(fn);
            IntPtr dataA;
            LogicMethodThreeArgs(ADD_4TH_TAB, ff, PushUIWideString(), (IntPtr)(&dataA));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ff);
            cap = PopUIString();
            data = dataA;
        }

        public static void Remove4thTab(nint data)
        {
            // Takes the same kind of pointer-sized value that Add4thTab and GetNext4thTab hand
            // back.
            LogicMethodOneArg(REMOVE_4TH_TAB, data);
        }

        public static void UpdateProgDownload()
        {
            // Both update commands, this one and the cancel below it, take no arguments and return
            // nothing.
            LogicMethodNoArgs(UPDATE_PROG_DOWNLOAD);
        }

        public static void UpdateProgCancelClick()
        {
            LogicMethodNoArgs(UPDATE_PROG_CANCEL_CLICK);
        }

	}
}
