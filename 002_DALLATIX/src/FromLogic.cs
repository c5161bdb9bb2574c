/*
 * Dispatches numbered UI callbacks onto the main form, search trees, list pane, column headers,
 * toolbars and dialogs. Each callback arrives as an integer id plus one to seven pointer-sized
 * arguments. There is one public method per argument count, and each switches on the id, decoding
 * every argument by that id's convention: nonzero as true, a cast to int, a pointer to an ANSI or
 * UTF-16 string, or an address to write a result into. Results go back as a 0/1 byte, an Int32, an
 * IntPtr, or a string handed to ToLogic. Any exception, including one for an id with no case, is
 * passed to App.DumpExceptionInfoAndDie.
 */
using System;

namespace DALLATIX {

	/// <summary>
	/// Holds no fields, only constants and methods. Each case reaches its target through static
	/// entry points such as App.MainForm, ListPane.listPane, the dialog classes and the FromHandle
	/// lookups, so any instance dispatches the same way.
	/// </summary>
	public class FromLogic {

		/// <summary>
		/// Callback ids, whose values must match the ids the caller sends. An id is recognised only
		/// by a dispatcher whose switch lists it, and the dispatcher is chosen by argument count.
		/// The same id sent to another dispatcher falls to that dispatcher's default branch and
		/// throws. So does any number without a constant and a case; the sequence has gaps, for
		/// example 4, 5 and 7 to 11.
		/// </summary>
		private const int DISPLAY_ERROR_MSG = 0;
		private const int CREATE_THUMBNAIL = 1;
		private const int SET_SEARCHES_PANE_VISIBLE = 2;
		private const int SET_FOCUS_TO_LIST_PANE = 3;
		private const int GET_MAIN_WINDOW_HANDLE = 6;

		private const int CLEAR_FILE_VIEWER_IF_HELD_OPEN = 12;
		private const int VIEW_FILE = 13;
		private const int SET_FILE_VIEWER_VISIBLE = 14;
		private const int PRINT_FILE_VIEWER = 15;
		private const int PRINT_EMAIL_BROWSER = 16;
		private const int GET_MAIN_SEARCH_TEXT = 17;
		private const int SET_MAIN_SEARCH_TEXT = 18;
		private const int UPDATE_RIGHT_PANE = 19;
		private const int POST_FEDERATOR_STATUS_MESSAGE = 20;
		private const int ADJUST_CONTROL_LOCATIONS = 21;
		private const int GET_CURRENT_VIEW_SPLIT_MODE = 22;
		private const int GET_CURRENT_SEARCH_MAIN_SPLITTER_COLLAPSED = 23;
		private const int GET_MAIN_FORM_DIMENSIONS = 26;
		private const int FREE_HEADER_PANEL = 27;
		private const int UPDATE_SEARCH_TAB_HINTS = 28;
		private const int MOVE_FOCUS_TO_MAIN_SEARCH_COMBO = 29;
		private const int IS_MAIN_SEARCH_COMBO_REFINING = 30;
		private const int IS_COLUMN_HEADER_REFINING = 31;
		private const int PREVIEW_PANE_IS_VISIBLE = 38;
		private const int SET_ALLOW_EMAIL_IMAGES = 39;

		private const int GET_NEXT_SEARCH_TREE_SEARCH_NODE_DATA = 41;
		private const int X1_MESSAGE_DLG = 42;
		private const int HANDLE_FEDERATOR_STATUS_MESSAGE = 43;
		private const int ENABLE_LIST_PANE_PANEL_ALIGN = 44;
		private const int REMEMBER_LIST_PANE_DIMENSIONS = 45;
		private const int GET_REMEMBERED_LIST_PANE_WIDTH = 46;
		private const int GET_LIST_PANE_PANEL_WIDTH = 47;
		private const int GET_REMEMBERED_LIST_PANE_HEIGHT = 48;
		private const int UPDATE_LIST_PANE_MENU = 49;

		private const int GET_LIST_PANE_PANEL_HEIGHT = 50;
		private const int SET_SPLITTER_ALIGNMENT = 51;
		private const int SET_ASD_IMAGE = 52;
		private const int UPDATE_TITLE_BAR = 53;
		private const int IS_MAIN_SPLITTER_COLLAPSED = 54;
		private const int TOGGLE_SPLITTER = 55;
		private const int GET_VIEW_PANE_PANEL_WIDTH = 56;
		private const int GET_SELECTED_NODE_DATA = 57;
		private const int GET_SELECTED_SEARCH_BAR_TAB_DATA = 58;

		private const int ITEM_IS_MENU = 59;
		private const int GET_BUTTON_TAG = 60;
		private const int BUTTON_HAS_MENU = 61;
		private const int BUTTON_IS_VISIBLE_FOR_USER = 62;
		private const int GET_ITEM_TAG_BY_NAME = 63;
		private const int GET_BUTTON_TAG_BY_NAME = 64;
		private const int GET_NEXT_MENU_SUB_ITEM_TAG = 65;
		private const int BUTTON_IS_IN_ACTIONS_BAR = 66;
		private const int ADD_BUTTON_TO_ACTIONS_BAR1 = 67;

		private const int ADD_BUTTON_TO_ACTIONS_BAR2 = 68;
		private const int ADD_BUTTON_TO_ACTIONS_BAR3 = 69;
		private const int MODIFY_ACTIONS_BAR_BUTTON = 70;
		private const int ACTIONS_BAR_LOADED = 71;
		private const int ACTIONS_BAR_CONTAINS_TAG = 72;
		private const int GET_ACTIONS_BAR_BUTTON_BY_NAME = 73;
		private const int GET_ACTIONS_BAR_MENU_BY_NAME = 74;
		private const int LOCK_ACTIONS_BAR_UPDATE = 75;
		private const int CLEAR_ACTIONS_BAR = 76;
		private const int TRANSLATE_ACTIONS_BAR = 77;

		private const int ADJUST_TOOLBAR_BUTTON_NAMES = 78;
		private const int SHOW_SELECT_SOURCE_DIALOG = 79;
		private const int SET_TOOLBAR_IS_LOADING = 80;
		private const int UPDATE_ACTIONS_AND_RIGHT_CLICK_MENUS = 81;
		private const int CREATE_NEW_PSA_BUTTON = 82;
		private const int CREATE_NEW_PSA_MENU_BUTTON = 83;
		private const int GET_NEW_BUTTON_CATEGORY = 84;
		private const int REMOVE_BUTTON_CATEGORY = 85;
		private const int GET_BUTTON_NAME = 86;
		private const int GET_BUTTON_CAPTION = 87;

		private const int GET_BUTTON_MENU = 88;
		private const int SET_BUTTON_VISIBLE = 89;
		private const int SET_BUTTON_ENABLED = 90;
		private const int SET_MENU_ENABLED = 91;
		private const int DESTROY_BUTTON = 92;
		private const int ADD_BUTTON_TO_MENU = 93;
		private const int GET_VIEW_PANE_WINDOW_HANDLE = 94;
		private const int GET_NEXT_MENU_VISIBLE_BUTTON = 95;
		private const int GET_NEXT_BUTTON_MENU_BUTTON = 96;
		private const int BEGIN_SEARCHES_TREE_UPDATE = 97;

		private const int END_SEARCHES_TREE_UPDATE = 98;
		private const int CREATE_SEARCH_TAB_TOOLBAR_TAB = 99;
		private const int CHECK_SEARCH_TABS_FOR_UPDATES = 100;
		private const int ENABLE_VIEW_PANE_PANEL_DRAWING = 101;
		private const int GET_NEXT_SEARCH_BAR_BUTTON = 102;
		private const int GET_SEARCH_BAR_BUTTON_DATA = 103;
		private const int SET_SEARCH_BAR_SELECTED_BUTTON = 104;
		private const int POST_MAIN_SEARCH_FOCUS_MESSAGE = 105;
		private const int EDIT_CURRENT_SAVED_SEARCH_TREE_SELECTION = 106;
		private const int MAKE_SAVED_SEARCHES_TREE_ACTIVE_CONTROL = 107;

		private const int CLEAR_ALL_SEARCH_SELECTIONS = 108;
		private const int GET_ITEM_LINK_NAME = 110;
		private const int GET_ITEM_LINK_BEGIN_GROUP = 111;
		private const int GET_ITEM_LINK_USER_DEFINE = 112;
		private const int GET_ITEM_LINK_USER_CAPTION = 113;
		private const int GET_ITEM_LINK_VISIBLE = 114;
		private const int GET_ITEM_LINK_INDEX = 115;
		private const int GET_NEXT_ACTIONS_BAR_LINK = 116;
		private const int NAVIGATE_EMAIL_BROWSER = 117;
		private const int CLEAR_EMAIL_BROWSER = 118;

		private const int CLEAR_FILE_VIEWER = 119;
		private const int STOP_BROWSER_SEARCH = 120;
		private const int ENABLE_UPDATE_RIGHT_PANE_TIMER = 121;
		private const int SET_STATUS_BAR_TEXT = 122;
		private const int EMAIL_BROWSER_VISIBLE = 123;
		private const int SET_EMAIL_BROWSER_VISIBLE = 124;
		private const int GET_EMAIL_BROWSER_BOUNDS_RECT = 127;
		private const int SET_EMAIL_BROWSER_SECURE = 131;
		private const int CHECK_ALLOW_EMAIL_IMAGES = 132;
		private const int UPDATE_EMAIL_BROWSER = 134;
		private const int UPDATE_RIGHT_PANE_FOCUS = 135;
		private const int ACTIVE_CONTROL_IS_SEARCHES_TREE = 136;
		private const int SET_CAN_MINIMIZE_TO_TRAY_ON_CLOSE = 137;
		private const int UPDATE_REMOTE_SEARCHES_NODES = 139;
		private const int SET_ASD_IMAGE_VISIBLE = 141;
		private const int CLEAR_SEARCH_TAB_CURRENT_SELECTION_TERMS = 142;
		private const int SET_SEARCH_INTERFACE_SEARCHED = 143;
		private const int RESET_SEARCH_BOX_COLORS = 144;
		private const int GET_SEARCH_INTERFACE_MODE = 145;
		private const int UPDATE_FEDERATOR_BUTTONS = 146;
		private const int SHOW_STATUS_PANE = 147;
		private const int IS_FEDERATOR_SEARCH_BUTTON_ENABLED = 148;
		private const int POST_AUTO_SEARCH_MESSAGE = 149;
		private const int SET_SELECT_SOURCE_BUTTON_STATE = 150;

		private const int SETUP_PREVIEW_PANE_HEADERS = 154;
		private const int HIDE_ALL_PREVIEW_HEADER_CONTROLS = 155;
		private const int CLEAR_SEARCH_BAR_SELECTION = 156;
		private const int ENABLE_SAVE_SEARCH_BUTTON = 157;
		private const int SEARCH_BAR_IS_VISIBLE = 158;
		private const int SIMULATE_SEARCH_BAR_BUTTON_CLICK = 159;
		private const int REFRESH_LIST_PANE_CONTROL = 160;

		private const int GET_LIST_PANE_CLIENT_WIDTH = 164;
		private const int GET_LIST_PANE_CLIENT_HEIGHT = 165;
		private const int HANDLE_SELECTION_CHANGE = 166;
		private const int ENSURE_LIST_PANE_ROW_BITMAP_CANVAS_BRUSH_COLOR = 168;
		private const int UPDATE_LIST_PANE_SCROLLBAR = 174;

		private const int SET_LIST_PANE_ROW_BITMAP_HEIGHT = 181;
		private const int BRING_X1_TO_FOREGROUND = 183;
		private const int IS_STELLENT_FILE = 184;
		private const int HANDLE_ADD_FEDERATOR_SOURCE = 185;
		private const int IS_SEARCH_INTERFACE_SEARCHED = 187;
		private const int GET_COLUMN_EDIT_TEXT = 188;
		private const int SET_COLUMN_EDIT_TEXT = 189;
		private const int ON_CHANGE_TAB = 190;

		private const int GET_LABEL_LEFT = 191;
		private const int SET_LABEL_LEFT = 192;
		private const int GET_LABEL_TOP = 193;
		private const int GET_LABEL_WIDTH = 194;
		private const int GET_LABEL_HEIGHT = 195;
		private const int GET_LABEL_VISIBLE = 196;
		private const int SET_LABEL_VISIBLE = 197;
		private const int GET_LABEL_TAG = 198;
		private const int SET_LABEL_CAPTION = 199;
		private const int SET_LABEL_PROPERTIES = 200;

		private const int SHOW_HEADER_PANEL = 201;
		private const int HIDE_HEADER_PANEL = 202;
		private const int GET_HEADER_PANELS_ROW = 203;
		private const int GET_HEADER_PANELS_COL = 204;
		private const int GET_HEADER_PANEL_VISIBLE_PANELS = 205;
		private const int GET_HEADER_PANEL_INTERNAL_ID = 207;
		private const int SET_HEADER_PANEL_INTERNAL_ID = 208;
		private const int SET_HEADER_PANEL_ID = 209;
		private const int SET_HEADER_PANEL_TEXT = 211;
		private const int GET_HEADER_PANEL_VISIBLE = 212;
		private const int GET_HEADER_PANEL_HANDLE = 213;
		private const int GET_HEADER_PANEL_NUM_ROWS = 214;
		private const int GET_HEADER_PANEL_ROW_LENGTH = 215;

		private const int GET_MOVEABLE_PANEL = 216;
		private const int SET_MOVEABLE_PANEL = 217;
		private const int GET_MOVEABLE_PANEL_HANDLE = 218;
		private const int GET_MOVEABLE_PANEL_ID = 219;
		private const int GET_MOVEABLE_PANEL_LEFT = 220;
		private const int GET_MOVEABLE_PANEL_WIDTH = 221;
		private const int GET_MOVEABLE_PANEL_HEIGHT = 222;
		private const int GET_MOVEABLE_PANEL_LENGTH = 223;
		private const int SET_MOVEABLE_PANEL_LENGTH = 224;
		private const int SET_INVISIBLE_PANEL_LENGTH = 225;

		private const int SET_MOVEABLE_PANEL_LEFT = 226;
		private const int SET_MOVEABLE_PANEL_WIDTH = 227;
		private const int SET_MOVEABLE_PANEL_VISIBLE = 228;
		private const int FIX_MOVEABLE_PANEL_TOP = 229;
		private const int SET_HEADER_PANEL_HEIGHT = 231;
		private const int ENSURE_HEADER_PANEL_VISIBLE = 232;
		private const int SET_COLUMN_HEADER_ASD_IMAGE = 233;
		private const int UPDATE_COLUMN_HEADER_EDIT_WIDTH = 234;
		private const int TAKE_LABEL = 235;

		private const int GIVE_LABEL = 236;
		private const int IS_VISIBLE_PANEL = 237;
		private const int FIX_HEADER_WIDTHS = 238;
		private const int ADD_HEADER_PANEL = 239;
		private const int CREATE_COLUMN_HEADER_PANEL = 240;
		private const int INIT_COLUMN_HEADER_PANEL = 241;
		private const int SET_COLUMN_HEADER_EDIT_VISIBLE = 242;
		private const int INIT_TABS_HEADER_PANEL = 243;
		private const int SETUP_COLUMN_HEADER_RANGE_DROP_DOWN = 244;
		private const int TRY_TO_FORCE_X1_TO_FOREGROUND = 245;

		private const int GET_TREE_ROOT_NODE = 246;
		private const int BEGIN_TREE_NODE_ENUM = 247;
		private const int GET_NEXT_TREE_NODE = 248;
		private const int BEGIN_TREE_ITEM_ENUM = 249;
		private const int GET_NEXT_TREE_ITEM = 250;
		private const int BEGIN_TREE_NODE_CHILD_ENUM = 251;
		private const int GET_NEXT_TREE_NODE_CHILD = 252;
		private const int GET_NODE_TYPE = 253;
		private const int GET_NODE_PROPERTY = 254;
		private const int SET_NODE_PROPERTY = 255;

		private const int GET_TREE_NODE_DATA = 256;
		private const int SET_TREE_NODE_DATA = 257;
		private const int MAKE_TREE_NODE_VISIBLE = 258;
		private const int COLLAPSE_TREE_NODE = 259;
		private const int GET_TREE_ITEM_COUNT = 260;
		private const int GET_TREE_NODE_PARENT = 261;
		private const int IS_TREE_NODE_EXPANDED = 262;
		private const int REFRESH_TREE_NODE_OWNER = 264;
		private const int GET_TREE_NODE_LEVEL = 265;

		private const int CLEAR_TREE_HANDLERS = 266;
		private const int ADD_X1_ICON_TO_ICON_LISTS = 267;
		private const int UPDATE_COLUMN_WIDTH = 268;
		private const int ADD_TREE_NODE_CHILD = 269;
		private const int SET_NODE_INDICES = 270;
		private const int GET_NODE_FIRST_CHILD = 271;
		private const int GET_NODE_NEXT_CHILD = 272;
		private const int GET_NODE_CHILD_COUNT = 273;
		private const int GET_TREE_NODE_NEXT_SIBLING = 274;
		private const int HANDLE_NODE_DROP = 275;

		private const int CLEAR_TREE_BUTTON_STATE = 276;
		private const int BEGIN_TREE_NODE_ITEM_ENUM = 277;
		private const int GET_NEXT_TREE_NODE_ITEM = 278;
		private const int GET_TREE_NODE_ABSOLUTE_INDEX = 279;
		private const int DELETE_TREE_NODE = 281;
		private const int DELETE_TREE_NODE_CHILDREN = 282;
		private const int MOVE_TREE_NODE = 283;
		private const int CLEAR_OLD_SELECTION = 284;
		private const int GET_PENDING_SELECTION_CHANGE_OLD_NODE = 285;

		private const int REFRESH_TREE = 288;
		private const int GET_TREE_FOCUSED_NODE = 289;
		private const int SET_NODE_PROPERTY_TEXT = 291;
		private const int GET_NODE_PROPERTY_TEXT = 292;
		private const int BEGIN_TREE_UPDATE = 293;
		private const int END_TREE_UPDATE = 294;
		private const int CLEAR_TREE_NODES = 295;
		private const int GET_NODE_IMAGE_INDEX = 296;

		private const int SET_NODE_IMAGE_INDEX = 297;
		private const int EXPAND_TREE_NODE = 298;
		private const int GET_TREE_SELECTION = 299;
		private const int SET_TREE_FOCUSED_NODE = 300;
		private const int CANCEL_PENDING_SELECTION_WITH_CALLBACK = 301;
		private const int SET_ACTIVE_LANGUAGE_UI = 302;
		private const int CLEAR_TREE_SELECTION = 304;
		private const int GET_PENDING_SELECTION_CHANGE_NEW_NODE = 305;
		private const int FREE_COLUMN_HEADER = 306;

		private const int GET_MAIN_FORM_MONITOR_HANDLE = 307;
		private const int GET_APPLICATION_ICON_HANDLE = 308;
		private const int HANDLE_APPLICATION_MESSAGE = 309;

		private const int SET_SEARCH_INTERFACE_MODE = 310;
		private const int CLOSE_APPLICATION = 311;
		private const int MINIMIZE_APPLICATION = 312;
		private const int MAXIMIZE_APPLICATION = 313;
		private const int RESTORE_APPLICATION = 314;
		private const int GET_MAINFORM_CHARSET = 315;
		private const int RESTORE_FROM_TRAY = 316;
		private const int SHOW_CRASH_QUERY_DIALOG = 317;
		private const int ASK_USER_TO_UPLOAD_LOGS = 318;

		private const int SET_ADD_SERVER_UI_STATUS = 322;

		private const int SHOW_PLUGIN_VIEW_HOST_WINDOW = 323;
		private const int SHOW_HELP_ABOUT = 324;
		private const int SHOW_SAVED_SEARCH_WIZARD = 325;
		private const int SHOW_SELECT_TREE_FORM = 326;
		private const int SELECT_TREE_INITED = 328;
		private const int SETUP_SELECT_TREE_FOR_OUTLOOK = 329;

		private const int SETUP_SELECT_TREE_FOR_LOTUS = 330;
		private const int GET_SELECT_TREE_NODE_COUNT = 331;
		private const int GET_SELECT_TREE_NODE = 332;
		private const int ADD_SELECT_TREE_OBJECT = 333;
		private const int GET_SELECT_TREE_NODE_STATE_INDEX = 334;
		private const int SET_SELECT_TREE_NODE_STATE_INDEX = 335;
		private const int SET_SELECT_TREE_NODE_HAS_CHILDREN = 336;
		private const int GET_SELECT_TREE_STORE_NODE = 337;
		private const int GET_WHITE_LIST_NODE_PARENT = 339;

		private const int GET_OR_ADD_WHITE_LIST_PARENT_NODE = 340;
		private const int SETUP_WHITE_LIST_CHILD_NODE = 341;
		private const int SHOW_FILE_TREE_FORM = 342;
		private const int ADD_FILE_TREE_OBJECT = 343;
		private const int SET_FILE_TREE_NODE_STATE = 344;
		private const int GET_FILE_TREE_NODE_DATA = 345;
		private const int SET_FILE_TREE_NODE_HAS_CHILDREN = 346;
		private const int SHOW_OPEN_DIALOG = 347;
		private const int SHOW_SAVE_DIALOG = 348;
		private const int WAIT_FOR_EXCEL_MSG = 349;

		private const int EXPORT_XLS_CANCELED = 350;
		private const int SET_EXPORT_XLS_PROGRESS_BAR_MAX = 351;
		private const int STEP_EXPORT_XLS_PROGRESS_BAR = 352;
		private const int X1_SHOW_AGAIN_DIALOG = 353;
		private const int CREATE_DRAG_PROGRESS_FORM = 354;
		private const int DESTROY_DRAG_PROGRESS_FORM = 355;
		private const int SHOW_DRAG_PROGRESS_FORM = 356;
		private const int SET_DRAG_EXPORT_PROGRESS_VAL = 357;
		private const int INC_DRAG_EXPORT_PROGRESS_MAX = 358;
		private const int RESET_DRAG_EXPORT = 359;

		private const int DRAG_PROGRESS_IS_VISIBLE = 360;
		private const int DRAG_PROGRESS_CANCELED = 361;
		private const int MAYBE_SET_DRAG_PROGRESS_OK = 362;
		private const int SHOW_LOTUS_PASSWORD_FORM = 363;
		private const int SHOW_LOTUS_BROWSE_DIALOG = 364;
		private const int SET_LOTUS_BROWSE_SERVERS = 365;
		private const int SHOW_LOTUS_FOLDER_CHOOSER = 366;
		private const int ADD_LOTUS_FOLDER_CHOOSER_OBJECT = 367;
		private const int SHOW_OPTIONS_BOX = 368;
		private const int REFRESH_OPTIONS_DIALOG = 369;

		private const int OPTIONS_ADD_NODE = 370;
		private const int OPTIONS_ADD_PLUGIN = 371;
		private const int OPTIONS_SET_PAGE = 372;
		private const int OPTIONS_UPDATE_POSTPONE_CONTROLS = 373;
		private const int OPTIONS_SHOW_CONTROL = 374;
		private const int OPTIONS_SET_CHECKED = 375;
		private const int SET_FOREGROUND_MODALS = 376;
		private const int GET_TOPMOST_MODAL = 377;
		private const int IS_ANY_MODAL_UP = 378;
		private const int SET_PROGRESS_POSITION = 379;

		private const int HIDE_UPDATE_PROG_DIALOG = 380;
		private const int GET_TTREE_NODE_LEVEL = 381;
		private const int GET_TTREE_NODE_PARENT = 382;
		private const int PLUGIN_SCANNER_REMOVED = 383;
		private const int RUN_PSA_HANDLER = 384;
		private const int GET_PSA_APPLICABILITY = 385;
		private const int UPDATE_GUIDED_NAV_SEARCH = 386;
		private const int SHOW_TWO_BUTTON_DIALOG = 387;
		private const int SHOW_LOTUS_EXPORT_TO_NSF_DIALOG = 388;
		private const int SAFE_NAVIGATE_HTML_BROWSER = 389;

		private const int UPDATE_EDISCOVERY_LINKS = 390;
		private const int RESET_LIST_PANE = 392;
		private const int TIMER_LOG = 393;
		private const int SET_EXPORT_METADATA_PROGRESS_BAR_MAX = 394;
		private const int EXPORT_METADATA_CANCELED = 395;
		private const int STEP_EXPORT_METADATA_PROGRESS_BAR = 396;
		private const int GET_LISTPANE_FIRST_VISIBLE_ROW = 397;
		private const int SET_LISTPANE_FIRST_VISIBLE_ROW = 398;
		private const int GET_LISTPANE_TOTAL_ROW_COUNT = 399;

		private const int SET_LISTPANE_TOTAL_ROW_COUNT = 400;
		private const int GET_LISTPANE_SHOWN_ROW_COUNT = 401;
		private const int SET_LISTPANE_SHOWN_ROW_COUNT = 402;
		private const int GET_LISTPANE_SCROLL_POS = 403;
		private const int SET_LISTPANE_SCROLL_POS = 404;
		private const int FIX_LISTPANE_SCROLL = 405;
		private const int ALL_LISTPANE_ITEMS_NEED_PAINTING = 406;
		private const int INVALIDATE_LISTPANE_ROW = 407;
		private const int REDRAW_SELECTED_LISTPANE_ITEMS = 408;
		private const int MAYBE_SET_LISTPANE_ROW_WIDTH = 409;

		private const int GET_LISTPANE_ROW_HEIGHT = 410;
		private const int GET_LISTPANE_ITEM_FROM_Y = 411;
		private const int SCROLL_LIST_PANE = 413;
		private const int LOG_PERFORMANCE_EVENT = 414;
		private const int LISTPANE_FORCE_FULL_PAINT = 417;
		private const int GET_LISTPANE_ITEM_NUMS = 418;
		private const int GET_ITEM_NUM_VALUE = 419;

		private const int SET_ITEM_NUM_VALUE = 420;
		private const int SET_ITEM_NUM = 421;
		private const int GET_ITEM_NUM_DATA_SOURCE = 422;
		private const int LIST_PANE_SELECT_FIRST = 423;
		private const int GET_ITEM_NUM_OBJECT = 424;
		private const int UPDATE_SHIFT_ANCHOR = 425;
		private const int DELETE_NODE_FROM_FAVORITES = 426;
		private const int REBUILD_HEADER_PANEL = 427;

		/// <summary>
		/// Copies a caller-supplied buffer into a UIString. The first argument is a GCHandle
		/// converted to an IntPtr, and its target must be a UIString. p and length are passed
		/// unchanged to SetString, which decides how the buffer is read.
		/// </summary>
		public void SetUIString( IntPtr handle, IntPtr p, int length ) {
			// GCHandle.FromIntPtr throws for a zero handle, and the cast throws if the target is
			// another type. Unlike the UIMethod dispatchers, this method has no try/catch, so
			// those exceptions propagate to its caller.
			UIString x = (UIString)System.Runtime.InteropServices.GCHandle.FromIntPtr( handle ).Target;
			x.SetString( p, length );
		}

		/// <summary>
		/// Treats any nonzero pointer value as true and only zero as false, so 1 and 2 both give
		/// true. Every boolean argument in the dispatchers below goes through this, so a caller may
		/// pass any nonzero value for true.
		/// </summary>
		private bool BoolFromIntPtr( IntPtr p ) {
			return !IntPtr.Zero.Equals( p );
		}

		/// <summary>
		/// Handles ids that need no arguments by calling straight into the UI. The only value it
		/// returns is 0, so the return value does not distinguish success from failure. A failure
		/// instead ends in App.DumpExceptionInfoAndDie.
		/// </summary>
		public int UIMethodNoArgs( int id ) {
			try {
				switch( id ) {
				case SET_FOCUS_TO_LIST_PANE:
					App.MainForm.ListPane.Focus();
					break;
				case PRINT_FILE_VIEWER:
					App.MainForm.fileViewer.Print();
					break;
				case PRINT_EMAIL_BROWSER:
					// Email printing goes through the preview pane's HTML viewer, a separate
					// object from the file viewer printed by PRINT_FILE_VIEWER.
					App.MainForm.previewPane.HTMLViewer.Print();
					break;
				case CLEAR_FILE_VIEWER_IF_HELD_OPEN:
					App.MainForm.fileViewer.ClearIfHeldOpen();
					break;
				case ADJUST_CONTROL_LOCATIONS:
					App.MainForm.AdjustControlLocations();
					break;
				case MOVE_FOCUS_TO_MAIN_SEARCH_COMBO:
					// Uses SetFocus here, whereas POST_MAIN_SEARCH_FOCUS_MESSAGE further down
					// calls Focus on the same edit. The two ids reach the edit by different calls.
					MainSearchEdit.mainSearchEdit.SetFocus();
					break;
				case UPDATE_TITLE_BAR:
					App.MainForm.UpdateTitleBar();
					break;
				case CLEAR_ACTIONS_BAR:
					App.MainForm.actionsToolbar.Clear();
					break;
				case UPDATE_ACTIONS_AND_RIGHT_CLICK_MENUS:
					App.MainForm.UpdateActionsAndRightClickMenus();
					break;
				case CHECK_SEARCH_TABS_FOR_UPDATES:
					App.MainForm.CheckSearchTabsForUpdates();
					break;
				case CLEAR_ALL_SEARCH_SELECTIONS:
					App.MainForm.ClearAllSearchSelections();
					break;
				case CLEAR_EMAIL_BROWSER:
					App.MainForm.ClearEmailBrowser();
					break;
				case CLEAR_FILE_VIEWER:
					App.MainForm.fileViewer.ShowFile( "" );
					break;
				case STOP_BROWSER_SEARCH:
					App.MainForm.previewPane.HTMLViewer.StopHighlighting();
					break;
				case UPDATE_RIGHT_PANE_FOCUS:
					App.MainForm.UpdatePreviewPaneFocus();
					break;
				case UPDATE_REMOTE_SEARCHES_NODES:
					App.MainForm.UpdateRemoteSearchesNodes();
					break;
				case RESET_SEARCH_BOX_COLORS:
					App.MainForm.ResetSearchBoxColors();
					break;
				case POST_AUTO_SEARCH_MESSAGE:
					App.MainForm.PostAutoSearchMessage();
					break;
				case HIDE_ALL_PREVIEW_HEADER_CONTROLS:
					App.MainForm.previewPane.HideAllHeaderControls();
					break;
				case CLEAR_SEARCH_BAR_SELECTION:
					App.MainForm.searchTabs.SetSelectedToolbarTab( null, false );
					break;
				case REFRESH_LIST_PANE_CONTROL:
					App.MainForm.ListPane.Refresh();
					break;
				// BRING_X1_TO_FOREGROUND and RESTORE_FROM_TRAY both end in RestoreFromTray, so
				// either id produces the same call.
				case BRING_X1_TO_FOREGROUND:
					App.MainForm.RestoreFromTray();
					break;
				case ON_CHANGE_TAB:
					App.MainForm.OnChangeTab();
					break;
				case FIX_HEADER_WIDTHS:
					// A static call: FixHeaderWidths is not tied to one panel handle, unlike the
					// per-panel ColumnHeaderPanel ids in the other dispatchers, which take a
					// handle.
					ColumnHeaderPanel.FixHeaderWidths();
					break;
				case MINIMIZE_APPLICATION:
					// These three ids set the WPF WindowState directly instead of going through a
					// MainForm helper.
					App.MainForm.WindowState = System.Windows.WindowState.Minimized;
					break;
				case MAXIMIZE_APPLICATION:
					App.MainForm.WindowState = System.Windows.WindowState.Maximized;
					break;
				case RESTORE_APPLICATION:
					App.MainForm.WindowState = System.Windows.WindowState.Normal;
					break;
				case RESTORE_FROM_TRAY:
					App.MainForm.RestoreFromTray();
					break;
				case SHOW_PLUGIN_VIEW_HOST_WINDOW:
					App.MainForm.previewPane.ShowPluginViewHostWindow();
					break;
				case SELECT_TREE_INITED:
					// The folder selection dialog is driven entirely through static methods. Ids
					// such as SHOW_SELECT_TREE_FORM, GET_SELECT_TREE_NODE and
					// ADD_SELECT_TREE_OBJECT in the other dispatchers work with the same class.
					FolderSelectionDialog.SelectTreeInited();
					break;
				case SETUP_SELECT_TREE_FOR_LOTUS:
					FolderSelectionDialog.SetupSelectTreeForLotus();
					break;
				// Recognised but does nothing. Listing it keeps it out of the default branch,
				// which would otherwise throw.
				case TRY_TO_FORCE_X1_TO_FOREGROUND:
					break;
				case STEP_EXPORT_XLS_PROGRESS_BAR:
					// Export progress is stepped one call at a time. The maximum is set separately
					// by SET_EXPORT_XLS_PROGRESS_BAR_MAX or SET_EXPORT_METADATA_PROGRESS_BAR_MAX
					// in the one-argument dispatcher.
					ExportResultsDialog.StepExportXLSProgressBar();
					break;
				case STEP_EXPORT_METADATA_PROGRESS_BAR:
					ContentExportClientDialog.StepExportMetadataProgressBar();
					break;
				case CREATE_DRAG_PROGRESS_FORM:
					// The drag progress form is created, shown and destroyed by separate ids, and
					// its value is set by SET_DRAG_EXPORT_PROGRESS_VAL. DRAG_PROGRESS_IS_VISIBLE
					// and DRAG_PROGRESS_CANCELED query the same form.
					DragExportDialog.CreateDragProgressForm();
					break;
				case DESTROY_DRAG_PROGRESS_FORM:
					DragExportDialog.DestroyDragProgressForm();
					break;
				case SHOW_DRAG_PROGRESS_FORM:
					DragExportDialog.ShowDragProgressForm();
					break;
				case INC_DRAG_EXPORT_PROGRESS_MAX:
					DragExportDialog.IncDragExportProgressMax();
					break;
				case MAYBE_SET_DRAG_PROGRESS_OK:
					DragExportDialog.MaybeSetDragProgressOk();
					break;
				case RESET_DRAG_EXPORT:
					DragExportDialog.ResetDragExport();
					break;
				case REFRESH_OPTIONS_DIALOG:
					OptionsDialog.RefreshOptionsDialog();
					break;
				// Another id accepted without action, for the same reason as
				// TRY_TO_FORCE_X1_TO_FOREGROUND above.
				case SET_FOREGROUND_MODALS:
					break;
				case UPDATE_GUIDED_NAV_SEARCH:
					SearchTree.UpdateGuidedNavSearch();
					break;
				case RESET_LIST_PANE:
					App.MainForm.ListPane.ResetCellGrid();
					break;
				// RESET_LIST_PANE above reaches the pane through App.MainForm.ListPane, while this
				// id and the ones after it use the static ListPane.listPane field.
				case FIX_LISTPANE_SCROLL:
					ListPane.listPane.FixScroll();
					break;
				case ALL_LISTPANE_ITEMS_NEED_PAINTING:
					ListPane.listPane.AllItemsNeedPainting();
					break;
				case REDRAW_SELECTED_LISTPANE_ITEMS:
					ListPane.listPane.RedrawSelectedItems();
					break;
				case LISTPANE_FORCE_FULL_PAINT:
					ListPane.listPane.ForceFullPaint();
					break;
				case UPDATE_SHIFT_ANCHOR:
					ListPane.listPane.UpdateShiftAnchor();
					break;
				case POST_MAIN_SEARCH_FOCUS_MESSAGE:
					MainSearchEdit.mainSearchEdit.Focus();
					break;
				// Ids accepted and ignored. Grouping them before default means a caller sending
				// them gets a normal 0 return instead of the unimplemented-callback exception.
				case UPDATE_SEARCH_TAB_HINTS:
				case UPDATE_LIST_PANE_MENU:
				case TOGGLE_SPLITTER:
				case TRANSLATE_ACTIONS_BAR:
				case ADJUST_TOOLBAR_BUTTON_NAMES:
				case BEGIN_SEARCHES_TREE_UPDATE:
				case HANDLE_APPLICATION_MESSAGE:
					break;
				// Any other id lands here and throws, so it ends up in the catch below. That
				// includes a valid id sent to the wrong dispatcher for its argument count.
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				// Every exception raised while handling the id, whether from the called UI code or
				// from the default branch, is handed to App.DumpExceptionInfoAndDie instead of
				// being rethrown to the caller.
				App.DumpExceptionInfoAndDie( x );
			}
			// Reached after a handled id, or if App.DumpExceptionInfoAndDie returns. In both cases
			// the caller sees 0.
			return 0;
		}

		/// <summary>
		/// Handles ids with a single argument. Depending on the id, arg1 is a flag read by
		/// BoolFromIntPtr, a value cast to int, a pointer to a string, a handle looked up by a
		/// FromHandle method, or the address where one result is written. Nothing here checks which
		/// form was passed, so the caller must use the form the id expects.
		/// </summary>
		public int UIMethodOneArg( int id, IntPtr arg1 ) {
			try {
				switch( id ) {
				case SET_SEARCHES_PANE_VISIBLE:
					App.MainForm.ShowSearchesPane( BoolFromIntPtr( arg1 ) );
					break;
				case GET_MAIN_WINDOW_HANDLE:
					// Writes a pointer-sized value, so arg1 must point to storage of IntPtr size.
					// The handle comes from the current process's MainWindowHandle, which is zero
					// when the process has no main window.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1, System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle );
					break;
				case SET_FILE_VIEWER_VISIBLE:
					App.MainForm.previewPane.SetFileViewerVisible( BoolFromIntPtr( arg1 ) );
					break;
				case GET_MAIN_SEARCH_TEXT:
					// The text goes back through ToLogic.SetLogicWideString, with arg1 as the
					// destination, rather than being written with Marshal here.
					ToLogic.SetLogicWideString( arg1, App.MainForm.MainSearchText );
					break;
				case SET_MAIN_SEARCH_TEXT:
					// Reads arg1 as a null-terminated UTF-16 string. Marshal.PtrToStringUni
					// returns null for a zero pointer, so in that case MainSearchText is set to
					// null.
					App.MainForm.MainSearchText = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 );
					break;
				case GET_CURRENT_VIEW_SPLIT_MODE:
					// The split mode enum is written as a 4-byte integer, so arg1 must point to at
					// least 4 bytes.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, (int)App.MainForm.ResultsAndPreviewGrid.ViewSplitMode );
					break;
				case GET_CURRENT_SEARCH_MAIN_SPLITTER_COLLAPSED:
					// Boolean results across these dispatchers are written as a single byte, 1 for
					// true and 0 for false, so the receiving storage is one byte wide.
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, App.MainForm.currentSearchMainSplitterCollapsed ? (byte)1 : (byte)0 );
					break;
				case FREE_HEADER_PANEL: {
						// A zero handle is skipped rather than passed to FromHandle. This id with
						// 0 returns 0 without calling Free.
						if( IntPtr.Zero.Equals( arg1 ) ) {
							break;
						}
						ColumnHeaderPanel.FromHandle( arg1 ).Free();
					}
					break;
				case IS_MAIN_SEARCH_COMBO_REFINING:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, App.MainForm.IsMainSearchComboRefining() ? (byte)1 : (byte)0 );
					break;
				case PREVIEW_PANE_IS_VISIBLE:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, App.MainForm.PreviewPaneIsVisible() ? (byte)1 : (byte)0 );
					break;
				case SET_ALLOW_EMAIL_IMAGES:
					// Only stores the flag on the form. CHECK_ALLOW_EMAIL_IMAGES in the
					// two-argument dispatcher is what copies it into the HTML viewer.
					App.MainForm.AllowEmailImages = BoolFromIntPtr( arg1 );
					break;
				case EMAIL_BROWSER_VISIBLE:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1,
							App.MainForm.previewPane.HTMLViewerIsVisible() ? (byte)1 : (byte)0 );
					break;
				case GET_REMEMBERED_LIST_PANE_WIDTH:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, App.MainForm.ResultsAndPreviewGrid.RememberedListPaneWidth );
					break;
				case GET_LIST_PANE_PANEL_WIDTH:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, App.MainForm.ListPaneWidth );
					break;
				case GET_REMEMBERED_LIST_PANE_HEIGHT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, App.MainForm.ResultsAndPreviewGrid.RememberedListPaneHeight );
					break;
				case GET_LIST_PANE_PANEL_HEIGHT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
						App.MainForm.ListPaneHeight );
					break;
				case SET_ASD_IMAGE:
					App.MainForm.searchToolbar.SetASDImage( BoolFromIntPtr( arg1 ) );
					break;
				case IS_MAIN_SPLITTER_COLLAPSED:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, App.MainForm.IsMainSplitterCollapsed() ? (byte)1 : (byte)0 );
					break;
				case GET_VIEW_PANE_PANEL_WIDTH:
					// Writes the constant 500 regardless of the current layout; no pane is
					// measured.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, 500 );
					break;
				case GET_SELECTED_NODE_DATA:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1, App.MainForm.GetSelectedNodeData() );
					break;
				case GET_SELECTED_SEARCH_BAR_TAB_DATA:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1, App.MainForm.GetSelectedSearchTabData() );
					break;
				case ADD_BUTTON_TO_ACTIONS_BAR3:
					// This overload of AddButton receives the raw pointer.
					// ADD_BUTTON_TO_ACTIONS_BAR1 and ADD_BUTTON_TO_ACTIONS_BAR2 pass decoded
					// strings and flags instead.
					App.MainForm.actionsToolbar.AddButton( arg1 );
					break;
				case LOCK_ACTIONS_BAR_UPDATE:
					// Any nonzero arg1 locks the actions bar and zero unlocks it. The value is
					// stored in the toolbar's Locked property.
					App.MainForm.actionsToolbar.Locked = BoolFromIntPtr( arg1 );
					break;
				case DESTROY_BUTTON:
					Actions.DestroyButton( arg1 );
					break;
				case GET_VIEW_PANE_WINDOW_HANDLE:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1, App.MainForm.previewPane.PluginViewHostHandle );
					break;
				case ENABLE_SAVE_SEARCH_BUTTON:
					Commands.SaveSearch.Enabled = BoolFromIntPtr( arg1 );
					break;
				case END_SEARCHES_TREE_UPDATE:
					// Only a nonzero arg1 triggers the call; with zero this id does nothing. The
					// call passes a zero node handle and false to ToLogic.AddNodeToFavorites.
					if( BoolFromIntPtr( arg1 ) ) {
						ToLogic.AddNodeToFavorites( IntPtr.Zero, false );
					}
					break;
				case SET_SEARCH_BAR_SELECTED_BUTTON:
					App.MainForm.searchTabs.SetSelectedTab( arg1 );
					break;
				case EDIT_CURRENT_SAVED_SEARCH_TREE_SELECTION:
					App.MainForm.AllSearchesTree.EditCurrentSelection();
					break;
				case MAKE_SAVED_SEARCHES_TREE_ACTIVE_CONTROL:
					SearchTree.MakeActiveControl( BoolFromIntPtr( arg1 ) );
					break;
				case ENABLE_UPDATE_RIGHT_PANE_TIMER:
					App.MainForm.previewPane.EnableUpdateTimer( BoolFromIntPtr( arg1 ) );
					break;
				case ACTIVE_CONTROL_IS_SEARCHES_TREE:
					// Reports whether the searches tree has keyboard focus, read from its
					// IsFocused property at the moment of the call.
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, App.MainForm.AllSearchesTree.IsFocused ? (byte)1 : (byte)0 );
					break;
				case SET_CAN_MINIMIZE_TO_TRAY_ON_CLOSE:
					App.MainForm.canMinimizeToTrayOnClose = BoolFromIntPtr( arg1 );
					break;
				case SET_ASD_IMAGE_VISIBLE:
					App.MainForm.searchToolbar.SetASDImageVisible( BoolFromIntPtr( arg1 ) );
					break;
				case CLEAR_SEARCH_TAB_CURRENT_SELECTION_TERMS:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1,
						App.MainForm.ClearSearchTabCurrentSelectionSearchTerms() ? (byte)1 : (byte)0 );
					break;
				case SET_SEARCH_INTERFACE_SEARCHED:
					// The flag stored here is what IS_SEARCH_INTERFACE_SEARCHED reads back as a
					// byte.
					App.MainForm.searchInterfaceSearched = BoolFromIntPtr( arg1 );
					break;
				case GET_SEARCH_INTERFACE_MODE:
					// The mode enum is written as an Int32. SET_SEARCH_INTERFACE_MODE in this
					// dispatcher stores it back from arg1, cast through int.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, (int)App.MainForm.searchInterfaceMode );
					break;
				case SHOW_STATUS_PANE:
					App.MainForm.ResultsPane.ShowStatusPane( BoolFromIntPtr( arg1 ) );
					break;
				case IS_FEDERATOR_SEARCH_BUTTON_ENABLED:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, Commands.FederatorSearch.Enabled ? (byte)1 : (byte)0 );
					break;
				case SEARCH_BAR_IS_VISIBLE:
					// Always writes 1; the answer does not depend on any control state.
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, 1 );
					break;
				case SIMULATE_SEARCH_BAR_BUTTON_CLICK:
					// Here arg1 is a search tab handle resolved through SearchTab.FromHandle.
					// SET_SEARCH_BAR_SELECTED_BUTTON above instead passes the raw pointer to
					// SetSelectedTab.
					App.MainForm.searchTabs.SetSelectedTab( SearchTab.FromHandle( arg1 ), false );
					break;
				case GET_LIST_PANE_CLIENT_WIDTH:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, ListPane.GetListPaneClientWidth() );
					break;
				case GET_LIST_PANE_CLIENT_HEIGHT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, App.MainForm.ResultsPane.GetListPaneClientHeight() );
					break;
				case HANDLE_SELECTION_CHANGE:
					App.MainForm.HandleSelectionChange( BoolFromIntPtr( arg1 ) );
					break;
				case IS_SEARCH_INTERFACE_SEARCHED:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, App.MainForm.searchInterfaceSearched ? (byte)1 : (byte)0 );
					break;
				case UPDATE_COLUMN_HEADER_EDIT_WIDTH:
					ColumnHeader.FromHandle( arg1 ).UpdateEditWidth();
					break;
				case CREATE_COLUMN_HEADER_PANEL: {
						// A new ColumnHeader is created and only its Handle is returned. Later ids
						// refer to it by that handle through ColumnHeader.FromHandle, and
						// FREE_COLUMN_HEADER calls Free on it.
						ColumnHeader ch = new ColumnHeader();
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1,
						ch.Handle );
					}
					break;
				case INIT_TABS_HEADER_PANEL:
					// arg1 carries a number in the pointer value itself, not an address, and is
					// cast to int.
					ColumnHeaderPanel.InitPanel( (int)arg1 );
					break;
				case MAKE_TREE_NODE_VISIBLE:
					SearchTreeNode.FromHandle( arg1 ).MakeVisible();
					break;
				case DELETE_TREE_NODE:
					SearchTreeNode.FromHandle( arg1 ).Delete();
					break;
				case DELETE_TREE_NODE_CHILDREN:
					SearchTreeNode.FromHandle( arg1 ).DeleteChildren();
					break;
				case CLEAR_OLD_SELECTION:
					SearchTree.ClearOldSelection( BoolFromIntPtr( arg1 ) );
					break;
				case CLEAR_TREE_NODES:
					// Here arg1 is a tree handle, not a node handle; all items of that tree are
					// cleared.
					SearchTree.FromHandle( arg1 ).Items.Clear();
					break;
				case CANCEL_PENDING_SELECTION_WITH_CALLBACK:
					// A nonzero argument selects the favorites tree and zero the all-searches
					// tree. Both trees receive the same call.
					if( BoolFromIntPtr( arg1 ) ) {
						App.MainForm.FavoritesTree.CancelPendingSelectionWithCallback();
					} else {
						App.MainForm.AllSearchesTree.CancelPendingSelectionWithCallback();
					}
					break;
				case SET_ACTIVE_LANGUAGE_UI:
					// The language string is read as ANSI. TranslateDynamicContent runs after
					// SetActiveLanguageUI, so the translation happens once the new language is
					// already set.
					App.MainForm.SetActiveLanguageUI( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ), false );
					App.MainForm.TranslateDynamicContent( false );
					break;
				case CLEAR_TREE_SELECTION:
					SearchTree.FromHandle( arg1 ).ClearSelection();
					break;
				case FREE_COLUMN_HEADER:
					ColumnHeader.FromHandle( arg1 ).Free();
					break;
				case GET_MAIN_FORM_MONITOR_HANDLE:
					// Both this id and GET_APPLICATION_ICON_HANDLE write a 4-byte zero instead of
					// querying any handle.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, 0 );
					break;
				case GET_APPLICATION_ICON_HANDLE:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, 0 );
					break;
				case SET_SEARCH_INTERFACE_MODE:
					// The integer is cast to SearchInterfaceMode without a range check. C# enum
					// casts accept any int, so an unknown value is stored as is.
					App.MainForm.searchInterfaceMode = (SearchInterfaceMode)(int)arg1;
					break;
				case CLOSE_APPLICATION: {
						// A nonzero arg1 calls App.Kill; zero calls Close on the main form
						// instead.
						if( BoolFromIntPtr( arg1 ) ) {
							App.Kill();
						} else {
							App.MainForm.Close();
						}
					}
					break;
				case ASK_USER_TO_UPLOAD_LOGS:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1, UploadNagDialog.AskUserToUploadLogs() ? (byte)1 : (byte)0 );
					break;
				case GET_SELECT_TREE_NODE_COUNT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, FolderSelectionDialog.GetSelectTreeNodeCount() );
					break;
				case SET_EXPORT_XLS_PROGRESS_BAR_MAX:
					ExportResultsDialog.SetExportXLSProgressBarMax( (int)arg1 );
					// The maximum arrives as the pointer value itself, cast to int.
					break;
				case SET_EXPORT_METADATA_PROGRESS_BAR_MAX:
					ContentExportClientDialog.SetExportMetadataProgressBarMax( (int)arg1 );
					break;
				case DRAG_PROGRESS_IS_VISIBLE: {
						// The query result is taken before writing, so if the query throws, the
						// byte at arg1 is left untouched.
						bool v = DragExportDialog.DragProgressIsVisible();
						System.Runtime.InteropServices.Marshal.WriteByte( arg1,
							v ? (byte)1 : (byte)0 );
					}
					break;
				case DRAG_PROGRESS_CANCELED: {
						bool b2 = DragExportDialog.DragProgressCanceled();
						System.Runtime.InteropServices.Marshal.WriteByte( arg1,
							b2 ? (byte)1 : (byte)0 );
					}
					break;
				case SHOW_LOTUS_PASSWORD_FORM: {
						bool v = LotusPasswordDialog.ShowLotusPasswordForm();
						System.Runtime.InteropServices.Marshal.WriteByte( arg1,
							v ? (byte)1 : (byte)0 );
					}
					break;
				case SET_LOTUS_BROWSE_SERVERS:
					LotusBrowseDialog.SetLotusBrowseServers( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ) );
					break;
				case OPTIONS_SET_PAGE:
					OptionsDialog.OptionsSetPage( (int)arg1 );
					break;
				case GET_TOPMOST_MODAL: {
						IntPtr window = IntPtr.Zero;
						// Finds the topmost modal window's native handle. It falls back to the
						// process main window when there is no modal, when WindowInteropHelper
						// throws, or when it yields zero.
						System.Windows.Window topModal = Utils.GetTopmostModal();
						if( topModal != null ) {
							try {
								window = new System.Windows.Interop.WindowInteropHelper( topModal ).Handle;
							}
							catch {
								window = IntPtr.Zero;
							}
						}

						if( window == IntPtr.Zero ) {
							window = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
						}
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1, window );
					}
					break;
				case IS_ANY_MODAL_UP:
					System.Runtime.InteropServices.Marshal.WriteByte( arg1,
						Utils.IsAnyModalUp() ? (byte)1 : (byte)0 );
					break;
				case HIDE_UPDATE_PROG_DIALOG:
					UpgradeProgressDialog.HideUpdateProgDialog( BoolFromIntPtr( arg1 ) );
					break;
				case PLUGIN_SCANNER_REMOVED:
					OptionsDialog.PluginScannerRemoved( arg1 );
					break;
				case SAFE_NAVIGATE_HTML_BROWSER:
					// This id passes only the UTF-16 address string. NAVIGATE_EMAIL_BROWSER in the
					// two-argument dispatcher calls Navigate with an extra flag.
					App.MainForm.previewPane.HTMLViewer.SafeNavigate( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ) );
					break;
				case UPDATE_EDISCOVERY_LINKS:
					Utils.UpdateEDiscoveryLinks( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ) );
					break;
				case TIMER_LOG:
					// The log text is read as ANSI, unlike LOG_PERFORMANCE_EVENT, whose text is
					// UTF-16.
					Timer.Log( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) );
					break;
				case GET_LISTPANE_FIRST_VISIBLE_ROW:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
						ListPane.listPane.FirstVisibleRow );
					break;
				case SET_LISTPANE_FIRST_VISIBLE_ROW:
					// Setters in this group take the new value directly in arg1, cast to int. The
					// matching getters treat arg1 as an address to write into, so the same
					// argument position means different things per id.
					ListPane.listPane.FirstVisibleRow = (int)arg1;
					break;
				case GET_LISTPANE_TOTAL_ROW_COUNT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
						ListPane.listPane.TotalRowCount );
					break;
				case SET_LISTPANE_TOTAL_ROW_COUNT:
					ListPane.listPane.TotalRowCount = (int)arg1;
					break;
				case GET_LISTPANE_SHOWN_ROW_COUNT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
						ListPane.listPane.ShownRowCount );
					break;
				case SET_LISTPANE_SHOWN_ROW_COUNT:
					ListPane.listPane.ShownRowCount = (int)arg1;
					break;
				case GET_LISTPANE_SCROLL_POS:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
						ListPane.listPane.ScrollPos );
					break;
				case SET_LISTPANE_SCROLL_POS:
					ListPane.listPane.ScrollPos = (int)arg1;
					break;
				case INVALIDATE_LISTPANE_ROW:
					ListPane.listPane.InvalidateRow( (int)arg1 );
					break;
				case MAYBE_SET_LISTPANE_ROW_WIDTH:
					ListPane.listPane.SetRowWidth( (int)arg1 );
					break;
				case GET_LISTPANE_ROW_HEIGHT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
						ListPane.listPane.RowHeight );
					break;
				case LIST_PANE_SELECT_FIRST:
					ListPane.listPane.SelectFirst( arg1 );
					break;
				case DELETE_NODE_FROM_FAVORITES: {
						// The node handle is resolved first, and the resulting node, not the
						// handle, is given to the favorites tree.
						SearchTreeNode atn = SearchTreeNode.FromHandle( arg1 );
						App.MainForm.FavoritesTree.DeleteFromFavorites( atn );
					}
					break;
				case REBUILD_HEADER_PANEL:
					ColumnHeaderPanel.FromHandle( arg1 ).Rebuild();
					break;
				// Ids accepted and ignored by this dispatcher. Keeping them here returns 0 instead
				// of throwing from default.
				case ENABLE_LIST_PANE_PANEL_ALIGN:
				case ACTIONS_BAR_LOADED:
				case SET_TOOLBAR_IS_LOADING:
				case REMOVE_BUTTON_CATEGORY:
				case ENABLE_VIEW_PANE_PANEL_DRAWING:
				case SET_EMAIL_BROWSER_VISIBLE:
				case SET_LIST_PANE_ROW_BITMAP_HEIGHT:
				case REFRESH_TREE_NODE_OWNER:
				case CLEAR_TREE_HANDLERS:
				case UPDATE_COLUMN_WIDTH:
				case CLEAR_TREE_BUTTON_STATE:
				case REFRESH_TREE:
				case BEGIN_TREE_UPDATE:
				case END_TREE_UPDATE:
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}

		/// <summary>
		/// Handles two-argument ids. The usual pattern is arg1 as input (handle, string, number or
		/// flag) and arg2 as the output address. Some ids use both as inputs, for example
		/// UPDATE_RIGHT_PANE and SET_SELECT_SOURCE_BUTTON_STATE, and GIVE_LABEL reads only arg2.
		/// </summary>
		public int UIMethodTwoArgs( int id, IntPtr arg1, IntPtr arg2 ) {
			try {
				switch( id ) {
				case DISPLAY_ERROR_MSG:
					App.MainForm.DisplayErrorMsg( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
						BoolFromIntPtr( arg2 ) );
					break;
				case UPDATE_RIGHT_PANE:
					App.MainForm.UpdateRightPane( BoolFromIntPtr( arg1 ), BoolFromIntPtr( arg2 ) );
					break;
				case IS_COLUMN_HEADER_REFINING:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2, ColumnHeader.FromHandle( arg1 ).Refining ? (byte)1 : (byte)0 );
					break;
				case GET_NEXT_SEARCH_TREE_SEARCH_NODE_DATA: {
						// Enumeration step: the caller keeps a cursor as an Int32 at arg1. The
						// cursor is read and passed by reference to GetNextSearchNodeData. The
						// node data is written to arg2, then the updated cursor is written back to
						// arg1. Repeated calls with the same cell therefore walk the nodes; a
						// caller starting at 0 receives the data for that position and whatever
						// index the tree left behind.
						int index = System.Runtime.InteropServices.Marshal.ReadInt32( arg1 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							App.MainForm.AllSearchesTree.GetNextSearchNodeData( ref index ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
							index );
					}
					break;
				case ITEM_IS_MENU:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						Actions.ItemIsMenu( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case GET_BUTTON_TAG:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						PSAButton.FromHandle( arg1 ).Tag );
					break;
				case BUTTON_HAS_MENU:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						PSAMenu.FromHandle( arg1 ) != null ? (byte)1 : (byte)0 );
					break;
				case BUTTON_IS_VISIBLE_FOR_USER:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						Actions.ButtonIsVisibleForUser( arg1 ) ? (byte)1 : (byte)0 );
					break;
				case GET_ITEM_TAG_BY_NAME:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						Actions.GetButtonTagByName( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) );
					break;
				case GET_BUTTON_TAG_BY_NAME:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						Actions.GetButtonTagByName( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) );
					break;
				case BUTTON_IS_IN_ACTIONS_BAR:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						App.MainForm.actionsToolbar.ContainsButton( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case ADD_BUTTON_TO_ACTIONS_BAR1:
					App.MainForm.actionsToolbar.AddButton( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
					BoolFromIntPtr( arg2 ) );
					break;
				case ACTIONS_BAR_CONTAINS_TAG:
					// arg1 here is a tag number cast to int, not a string pointer as in the
					// name-based lookups above.
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						App.MainForm.actionsToolbar.ContainsTag( (int)arg1 ) ? (byte)1 : (byte)0 );
					break;
				case GET_ACTIONS_BAR_BUTTON_BY_NAME:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						Actions.GetButtonHandleByName( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) );
					break;
				case GET_ACTIONS_BAR_MENU_BY_NAME:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						Actions.GetMenuButtonHandleByName( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) );
					break;
				case GET_NEW_BUTTON_CATEGORY:
					// Always reports category 1; no lookup is done.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, 1 );
					break;
				case GET_BUTTON_NAME:
					ToLogic.SetLogicString( arg2,
						PSAButton.FromHandle( arg1 ).Name );
					break;
				case GET_BUTTON_CAPTION: {
						PSAButton btn = PSAButton.FromHandle( arg1 );
						String s = btn.Caption;
						ToLogic.SetLogicString( arg2,
						 s );
					}
					break;
				case GET_BUTTON_MENU: {
						PSAMenu btn = PSAMenu.FromHandle( arg1 );
						// When arg1 resolves to a menu, the same handle is returned as the menu
						// handle. Otherwise zero is written, so a caller can test the result
						// against 0.
						if( btn != null ) {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
								arg1 );
						} else {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
								IntPtr.Zero );
						}
					}
					break;
				case SET_BUTTON_VISIBLE:
					Actions.SetButtonVisible( arg1, BoolFromIntPtr( arg2 ) );
					break;
				case SET_BUTTON_ENABLED:
					Actions.SetButtonEnabled( arg1, BoolFromIntPtr( arg2 ) );
					break;
				case SET_MENU_ENABLED:
					Actions.SetButtonEnabled( arg1, BoolFromIntPtr( arg2 ) );
					break;
				case ADD_BUTTON_TO_MENU:
					Actions.AddButtonToMenu( arg1, arg2 );
					break;
				case CREATE_SEARCH_TAB_TOOLBAR_TAB:
					// arg1 is a tree node handle resolved to a node, and arg2 is an int passed
					// alongside it to CreateTab.
					App.MainForm.searchTabs.CreateTab( SearchTreeNode.FromHandle( arg1 ), (int)arg2 );
					break;
				case GET_NEXT_SEARCH_BAR_BUTTON: {
						// Same cursor protocol as GET_NEXT_SEARCH_TREE_SEARCH_NODE_DATA. The Int32
						// at arg1 is read, advanced by GetNextSearchTab, and written back after
						// the tab pointer lands in arg2.
						int index = System.Runtime.InteropServices.Marshal.ReadInt32( arg1 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							App.MainForm.searchTabs.GetNextSearchTab( ref index ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
							index );
					}
					break;
				case GET_SEARCH_BAR_BUTTON_DATA:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						SearchTab.FromHandle( arg1 ).Data );
					break;
				case GET_ITEM_LINK_NAME:
					ToLogic.SetLogicString( arg2,
						Actions.GetItemName( arg1 ) );
					break;
				case GET_ITEM_LINK_BEGIN_GROUP:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						Actions.GetItemBeginGroup( arg1 ) ? (byte)1 : (byte)0 );
					break;
				case GET_ITEM_LINK_USER_DEFINE:
					// Fixed answers: the user-define flag is always reported as 0, and two cases
					// below, visibility is always reported as 1, without consulting the item.
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						0 );
					break;
				case GET_ITEM_LINK_USER_CAPTION:
					ToLogic.SetLogicString( arg2,
						Actions.GetItemUserCaption( arg1 ) );
					break;
				case GET_ITEM_LINK_VISIBLE:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						1 );
					break;
				case GET_ITEM_LINK_INDEX:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						App.MainForm.actionsToolbar.GetItemIndex( arg1 ) );
					break;
				case GET_NEXT_ACTIONS_BAR_LINK: {
						int index = System.Runtime.InteropServices.Marshal.ReadInt32( arg1 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							App.MainForm.actionsToolbar.GetNextItem( ref index ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg1,
							index );
					}
					break;
				case NAVIGATE_EMAIL_BROWSER:
					App.MainForm.previewPane.HTMLViewer.Navigate( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ),
						BoolFromIntPtr( arg2 ) );
					break;
				case SET_STATUS_BAR_TEXT:
					// arg1 is the integer argument and arg2 the ANSI text.
					App.MainForm.SetStatusBarText( (int)arg1, System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg2 ) );
					break;
				case SET_EMAIL_BROWSER_SECURE:
					App.MainForm.previewPane.HTMLViewer.Secure = BoolFromIntPtr( arg1 );
					break;
				case CHECK_ALLOW_EMAIL_IMAGES:
					// No argument is read. The browser's AllowDownloads is copied from the form's
					// AllowEmailImages, which SET_ALLOW_EMAIL_IMAGES sets, so that id must run
					// first for this one to pick up a new value.
					App.MainForm.previewPane.HTMLViewer.AllowDownloads = App.MainForm.AllowEmailImages;
					break;
				case UPDATE_EMAIL_BROWSER: {
						String name = System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 );
						App.MainForm.previewPane.HTMLViewer.UpdateBrowser( name, BoolFromIntPtr( arg2 ) );
					}
					break;
				case SET_SELECT_SOURCE_BUTTON_STATE:
					// Both arguments are flags: arg1 sets visibility and arg2 enablement of the
					// select-sources command.
					Commands.SelectSources.IsVisible = BoolFromIntPtr( arg1 );
					Commands.SelectSources.Enabled = BoolFromIntPtr( arg2 );
					break;
				case SETUP_PREVIEW_PANE_HEADERS:
					App.MainForm.previewPane.SetupHeaders( BoolFromIntPtr( arg1 ), (int)arg2 );
					break;
				case UPDATE_LIST_PANE_SCROLLBAR:
					App.MainForm.ListPane.UpdateScrollBar( BoolFromIntPtr( arg1 ), BoolFromIntPtr( arg2 ) );
					break;
				case IS_STELLENT_FILE:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2, StellentViewer.IsStellentFile(
						System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case GET_COLUMN_EDIT_TEXT: {
						ColumnHeader x = ColumnHeader.FromHandle( arg1 );
						// Column edit text is exchanged as UTF-16 in both directions. It is
						// returned through SetLogicWideString here and read with PtrToStringUni by
						// SET_COLUMN_EDIT_TEXT.
						ToLogic.SetLogicWideString( arg2,
							x.EditText );
					}
					break;
				case SET_COLUMN_EDIT_TEXT: {
						ColumnHeader x = ColumnHeader.FromHandle( arg1 );
						x.EditText = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
					}
					break;
				case GET_LABEL_LEFT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, PreviewPaneLabel.FromHandle( arg1 ).Left );
					break;
				case SET_LABEL_LEFT:
					// Setter: arg2 is the new left position as an int, not an address as in
					// GET_LABEL_LEFT.
					PreviewPaneLabel.FromHandle( arg1 ).Left = (int)arg2;
					break;
				case GET_LABEL_TOP:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, PreviewPaneLabel.FromHandle( arg1 ).Top );
					break;
				case GET_LABEL_WIDTH:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, PreviewPaneLabel.FromHandle( arg1 ).Width );
					break;
				case GET_LABEL_HEIGHT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, PreviewPaneLabel.FromHandle( arg1 ).Height );
					break;
				case GET_LABEL_VISIBLE:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2, PreviewPaneLabel.FromHandle( arg1 ).Visible ? (byte)1 : (byte)0 );
					break;
				case SET_LABEL_VISIBLE:
					PreviewPaneLabel.FromHandle( arg1 ).Visible = BoolFromIntPtr( arg2 );
					break;
				case GET_LABEL_TAG:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, PreviewPaneLabel.FromHandle( arg1 ).Tag );
					break;
				case SET_LABEL_CAPTION: {
						// A zero label handle is ignored, and in that case the caption text in
						// arg2 is not read at all.
						if( IntPtr.Zero.Equals( arg1 ) ) {
							break;
						}
						PreviewPaneLabel.FromHandle( arg1 ).Caption = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
					}
					break;
				case GET_HEADER_PANEL_VISIBLE_PANELS: {
						ColumnHeaderPanel chp = ColumnHeaderPanel.FromHandle( arg1 );
						// The visible headers come back as a string from GetVisibleHeaders and are
						// returned through the narrow SetLogicString.
						ToLogic.SetLogicString( arg2, chp.GetVisibleHeaders() );
					}
					break;
				case GET_HEADER_PANEL_INTERNAL_ID:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						ColumnHeader.FromHandle( arg1 ).InternalID );
					break;
				case SET_HEADER_PANEL_INTERNAL_ID: {
						ColumnHeader x = ColumnHeader.FromHandle( arg1 );
						// A null lookup result is skipped. Ids that use a FromHandle result
						// without such a check send a NullReferenceException into the catch
						// instead.
						if( x == null ) {
							break;
						}
						x.InternalID = (int)arg2;
					}
					break;
				case SET_HEADER_PANEL_ID: {
						ColumnHeader x = ColumnHeader.FromHandle( arg1 );
						if( x == null ) {
							break;
						}
						x.ID = (int)arg2;
					}
					break;
				case SET_HEADER_PANEL_TEXT:
					ColumnHeader.FromHandle( arg1 ).Text = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
					break;
				case GET_HEADER_PANEL_VISIBLE: {
						bool visible = ColumnHeader.FromHandle( arg1 ).PanelVisible;
						System.Runtime.InteropServices.Marshal.WriteByte( arg2,
							visible ? (byte)1 : (byte)0 );
					}
					break;
				case GET_HEADER_PANEL_HANDLE: {
						IntPtr h = ColumnHeader.FromHandle( arg1 ).Handle;
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							h );
					}
					break;
				case GET_HEADER_PANEL_NUM_ROWS:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						ColumnHeaderPanel.FromHandle( arg1 ).RowCount );
					break;
				case SET_INVISIBLE_PANEL_LENGTH:
					ColumnHeaderPanel.FromHandle( arg1 ).SetInvisibleLength( (int)arg2 );
					break;
				case SET_MOVEABLE_PANEL_LEFT:
					ColumnHeader.FromHandle( arg1 ).Left = (int)arg2;
					break;
				case SET_MOVEABLE_PANEL_WIDTH:
					// ColumnWidth, not Width, is what this id sets and what
					// GET_MOVEABLE_PANEL_WIDTH reads back.
					ColumnHeader.FromHandle( arg1 ).ColumnWidth = (int)arg2;
					break;
				case FIX_MOVEABLE_PANEL_TOP: {
						ColumnHeader x = ColumnHeader.FromHandle( arg1 );
						// The top edge is the row number times the panel height. For example, arg2
						// = 2 with PanelHeight 20 gives Top = 40, and row 0 always gives 0.
						x.Top = (int)arg2 * x.PanelHeight;
					}
					break;
				case SET_HEADER_PANEL_HEIGHT:
					ColumnHeaderPanel.FromHandle( arg1 ).Height = (int)arg2;
					break;
				case ENSURE_HEADER_PANEL_VISIBLE:
					// Visibility is set to the flag in arg2, so this id also hides the panel when
					// arg2 is zero.
					ColumnHeaderPanel.FromHandle( arg1 ).Visible = BoolFromIntPtr( arg2 );
					break;
				case SET_COLUMN_HEADER_ASD_IMAGE:
					ColumnHeader.FromHandle( arg1 ).SetASDImage( BoolFromIntPtr( arg2 ) );
					break;
				case TAKE_LABEL:
					// arg1 is the input flag and arg2 receives the label pointer from TakeLabel.
					// GIVE_LABEL below reads the label from arg2 and ignores arg1.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						App.MainForm.previewPane.TakeLabel( BoolFromIntPtr( arg1 ) ) );
					break;
				case GIVE_LABEL:
					App.MainForm.previewPane.GiveLabel( arg2 );
					break;
				case SET_COLUMN_HEADER_EDIT_VISIBLE: {
						ColumnHeader ch = ColumnHeader.FromHandle( arg1 );
						if( ch == null ) {
							break;
						}
						ch.SetEditVisible( BoolFromIntPtr( arg2 ) );
					}
					break;
				case GET_TREE_ROOT_NODE:
					// The tree's RootNode is cast to SearchTreeNode to get its handle. If RootNode
					// is some other node type, the cast throws into the catch.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						((SearchTreeNode)SearchTree.FromHandle( arg1 ).RootNode).Handle );
					break;
				case GET_NODE_TYPE:
					ToLogic.SetLogicWideString( arg2, SearchTreeNode.FromHandle( arg1 ).NodeType );
					break;
				case GET_TREE_NODE_DATA: {
						// A zero node handle writes a zero data pointer instead of looking up a
						// node, so the caller gets 0 back for a missing node.
						if( IntPtr.Zero.Equals( arg1 ) ) {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
								IntPtr.Zero );
							break;
						}
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							SearchTreeNode.FromHandle( arg1 ).Data );
					}
					break;
				case SET_TREE_NODE_DATA:
					// Stores the raw pointer as the node's Data; GET_TREE_NODE_DATA returns the
					// same value later.
					SearchTreeNode.FromHandle( arg1 ).Data = arg2;
					break;
				case COLLAPSE_TREE_NODE:
					SearchTreeNode.FromHandle( arg1 ).Collapse( BoolFromIntPtr( arg2 ) );
					break;
				case GET_TREE_ITEM_COUNT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						SearchTree.FromHandle( arg1 ).Items.Count );
					break;
				case GET_TREE_NODE_PARENT:
				case GET_TTREE_NODE_PARENT: {
						// Both parent ids share one path through X1TreeViewNode.NodeFromHandle,
						// the base node lookup, so they work for any node that lookup resolves. A
						// null ParentNode is reported as 0.
						X1TreeViewNode tvn = X1TreeViewNode.NodeFromHandle( arg1 ).ParentNode;
						if( tvn != null ) {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							tvn.Handle );
						} else {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							IntPtr.Zero );
						}
					}
					break;
				case IS_TREE_NODE_EXPANDED:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						SearchTreeNode.FromHandle( arg1 ).IsExpanded ? (byte)1 : (byte)0 );
					break;
				case GET_TREE_NODE_LEVEL:
				case GET_TTREE_NODE_LEVEL:
					// The level comes from the same base lookup, shared by both level ids.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						X1TreeViewNode.NodeFromHandle( arg1 ).Level );
					break;
				case ADD_X1_ICON_TO_ICON_LISTS:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						X1TreeView.AddIconToIconListsFromLogic( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ) ) );
					break;
				case ADD_TREE_NODE_CHILD:
					// AddChild creates the node, and only its handle is returned in arg2.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						SearchTreeNode.FromHandle( arg1 ).AddChild().Handle );
					break;
				case GET_NODE_FIRST_CHILD: {
						SearchTreeNode tn = (SearchTreeNode)SearchTreeNode.FromHandle( arg1 ).GetFirstChild();
						if( tn != null ) {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
								tn.Handle );
						} else {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							IntPtr.Zero );
						}
					}
					break;
				case GET_NODE_CHILD_COUNT:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						SearchTreeNode.FromHandle( arg1 ).NumChildren );
					break;
				case GET_TREE_NODE_NEXT_SIBLING: {
						SearchTreeNode tn = (SearchTreeNode)SearchTreeNode.FromHandle( arg1 ).GetNextSibling();
						// A missing sibling is reported as zero. Walking from GET_NODE_FIRST_CHILD
						// by repeated sibling calls therefore ends when 0 comes back.
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2, tn == null ? IntPtr.Zero : tn.Handle );
					}
					break;
				case HANDLE_NODE_DROP:
					// arg1 is a flag and arg2 is passed through unchanged. This is a static call,
					// not tied to one node.
					SearchTreeNode.HandleNodeDrop( BoolFromIntPtr( arg1 ), arg2 );
					break;
				case GET_TREE_NODE_ABSOLUTE_INDEX:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						SearchTreeNode.FromHandle( arg1 ).AbsoluteIndex );
					break;
				case MOVE_TREE_NODE:
					// Both arguments are node handles: the node from arg1 is moved to the node
					// from arg2.
					SearchTreeNode.FromHandle( arg1 ).MoveTo( SearchTreeNode.FromHandle( arg2 ) );
					break;
				case GET_PENDING_SELECTION_CHANGE_OLD_NODE:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						SearchTree.GetPendingSelectionChangeOldNode( BoolFromIntPtr( arg1 ) ) );
					break;
				case GET_TREE_FOCUSED_NODE: {
						// GET_TREE_FOCUSED_NODE and GET_TREE_SELECTION below both read
						// SelectedNode, and both write 0 when nothing is selected.
						SearchTreeNode tn = (SearchTreeNode)SearchTree.FromHandle( arg1 ).SelectedNode;
						if( tn != null ) {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
								tn.Handle );
						} else {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							IntPtr.Zero );
						}
					}
					break;
				case SET_NODE_PROPERTY_TEXT:
					SearchTreeNode.FromHandle( arg1 ).PropertyText = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
					break;
				case GET_NODE_PROPERTY_TEXT:
					ToLogic.SetLogicWideString( arg2, SearchTreeNode.FromHandle( arg1 ).PropertyText );
					break;
				case GET_NODE_IMAGE_INDEX:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						SearchTreeNode.FromHandle( arg1 ).ImageIndex );
					break;
				case SET_NODE_IMAGE_INDEX:
					SearchTreeNode.FromHandle( arg1 ).ImageIndex = (int)arg2;
					break;
				case EXPAND_TREE_NODE:
					SearchTreeNode.FromHandle( arg1 ).Expand( BoolFromIntPtr( arg2 ) );
					break;
				case GET_TREE_SELECTION: {
						SearchTreeNode tn = (SearchTreeNode)SearchTree.FromHandle( arg1 ).SelectedNode;
						if( tn == null ) {
							System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
								IntPtr.Zero);
							break;
						}
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
							tn.Handle );
					}
					break;
				case SET_TREE_FOCUSED_NODE:
					SearchTree.FromHandle( arg1 ).SetFocusedNode( SearchTreeNode.FromHandle( arg2 ) );
					break;
				case GET_PENDING_SELECTION_CHANGE_NEW_NODE:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						SearchTree.GetPendingSelectionChangeNewNode( BoolFromIntPtr( arg1 ) ) );
					break;
				case SHOW_CRASH_QUERY_DIALOG: {
						// The crash query text is ANSI, and the dialog's string answer is returned
						// through SetLogicString to arg2.
						String r = CrashQueryDialog.ShowCrashQueryDialog( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ) );
						ToLogic.SetLogicString( arg2, r );
					}
					break;
				case SHOW_SELECT_SOURCE_DIALOG:
					SelectSourceDialog.ShowSelectSourceDialog( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
						BoolFromIntPtr( arg2 ) );
					break;
				case HANDLE_ADD_FEDERATOR_SOURCE:
					// arg1 is narrowed to int and then to uint; arg2 is passed through as a raw
					// pointer.
					SelectSourceDialog.HandleAddFederatorSource( (uint)(int)arg1, arg2 );
					break;
				case GET_SELECT_TREE_NODE_STATE_INDEX:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						FolderSelectionDialog.GetSelectTreeNodeStateIndex( arg1 ) );
					break;
				case SET_SELECT_TREE_NODE_STATE_INDEX:
					FolderSelectionDialog.SetSelectTreeNodeStateIndex( arg1, (int)arg2 );
					break;
				case SET_SELECT_TREE_NODE_HAS_CHILDREN:
					FolderSelectionDialog.SetSelectTreeNodeHasChildren( arg1, BoolFromIntPtr( arg2 ) );
					break;
				case SHOW_FILE_TREE_FORM:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						FileScannerOptionsDialog.ShowFileTreeForm( BoolFromIntPtr( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case GET_FILE_TREE_NODE_DATA:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						FileScannerOptionsDialog.GetFileTreeNodeData( arg1 ) );
					break;
				case SET_FILE_TREE_NODE_HAS_CHILDREN:
					FileScannerOptionsDialog.SetFileTreeNodeHasChildren( arg1, BoolFromIntPtr( arg2 ) );
					break;
				case WAIT_FOR_EXCEL_MSG:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						ExportResultsDialog.WaitForExcelMsg( BoolFromIntPtr( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case EXPORT_XLS_CANCELED:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						ExportResultsDialog.ExportXLSCanceled( BoolFromIntPtr( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case EXPORT_METADATA_CANCELED:
					System.Runtime.InteropServices.Marshal.WriteByte( arg2,
						ContentExportClientDialog.ExportMetadataCanceled( BoolFromIntPtr( arg1 ) ) ? (byte)1 : (byte)0 );
					break;
				case SET_DRAG_EXPORT_PROGRESS_VAL:
					// The value in arg1 is an int and arg2 is a flag; nothing is returned.
					DragExportDialog.SetDragExportProgressVal( (int)arg1, BoolFromIntPtr( arg2 ) );
					break;
				case SHOW_OPTIONS_BOX:
					OptionsDialog.ShowOptionsBox( (int)arg1, BoolFromIntPtr( arg2 ) );
					break;
				case OPTIONS_SHOW_CONTROL:
					// arg1 is an int, and arg2 is passed to OptionsShowControl as a raw pointer.
					OptionsDialog.OptionsShowControl( (int)arg1, arg2 );
					break;
				case OPTIONS_SET_CHECKED:
					OptionsDialog.OptionsSetChecked( (int)arg1, BoolFromIntPtr( arg2 ) );
					break;
				case SET_PROGRESS_POSITION:
					// Only an arg1 of exactly 1 moves the upgrade progress bar, to the position in
					// arg2. Any other value of arg1 is accepted and ignored.
					if( (int)arg1 == 1 ) {
						UpgradeProgressDialog.SetUpdateProgProgress( (int)arg2 );
					}
					break;
				case GET_LISTPANE_ITEM_FROM_Y:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						ListPane.listPane.GetItemFromY( (int)arg1 ) );
					break;
				case SCROLL_LIST_PANE:
					// arg1 is an int position, and arg2 goes through unchanged as a pointer.
					ListPane.listPane.ScrollTo( (int)arg1, arg2 );
					break;
				case LOG_PERFORMANCE_EVENT:
					// arg1 is cast through int to PerfEvents; like other enum casts, this accepts
					// values that name no member.
					PerfLog.LogEvent( (PerfEvents)(int)arg1, System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ) );
					break;
				case GET_ITEM_NUM_VALUE:
					// Item-number objects are looked up by handle. Value is read here and set by
					// SET_ITEM_NUM_VALUE, while SET_ITEM_NUM in the three-argument dispatcher sets
					// an int and a pointer together.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
						DataSourceItemNum.FromHandle( arg1 ).Value );
					break;
				case SET_ITEM_NUM_VALUE:
					DataSourceItemNum.FromHandle( arg1 ).Value = (int)arg2;
					break;
				case GET_ITEM_NUM_DATA_SOURCE:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						DataSourceItemNum.FromHandle( arg1 ).DataSource );
					break;
				case GET_ITEM_NUM_OBJECT:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2,
						DataSourceItemNum.FromHandle( arg1 ).Object );
					break;
				case REMEMBER_LIST_PANE_DIMENSIONS:
				// Accepted without action, so these ids return 0 rather than throwing.
				case SET_MOVEABLE_PANEL_VISIBLE:
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}

		/// <summary>
		/// Handles three-argument ids. In most cases arg1 identifies the object or input, arg2 is
		/// either a second input or an in/out cursor, and arg3 receives the result.
		/// CREATE_THUMBNAIL and SETUP_SELECT_TREE_FOR_OUTLOOK use all three as inputs.
		/// </summary>
		public int UIMethodThreeArgs( int id, IntPtr arg1, IntPtr arg2, 
			IntPtr arg3 ) {
			try {
				switch( id ) {
				case CREATE_THUMBNAIL: {
						// Both file paths are UTF-16 strings and arg3 is a flag; nothing is
						// written back to the caller.
						String fileIn = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 );
						String fileOut = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
						bool encrypted = BoolFromIntPtr( arg3 );
						App.MainForm.fileViewer.CreateThumbnail( fileIn, fileOut, encrypted );
					}
					break;
				case POST_FEDERATOR_STATUS_MESSAGE: {
						// A zero text pointer becomes an empty string here, so
						// FederatorStatus.Post does not receive null for the text. Ids that pass
						// Marshal.PtrToStringAnsi results straight through do not do this.
						string s = arg2.Equals( IntPtr.Zero ) ? "" :
							System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg2 );
						FederatorStatus.Post( (int)arg1, s, BoolFromIntPtr( arg3 ) );
					}
					break;
				case HANDLE_FEDERATOR_STATUS_MESSAGE:
					SelectSourceDialog.HandleFederatorStatusMessage( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ),
						(int)arg2, BoolFromIntPtr( arg3 ) );
					break;
				case SET_SPLITTER_ALIGNMENT:
					// Three inputs: arg1 is cast to ViewSplitMode, and arg2 and arg3 are ints. The
					// final false is fixed by this id.
					App.MainForm.ResultsAndPreviewGrid.SetSplitterAlignment( (ViewSplitMode)(int)arg1, (int)arg2, (int)arg3, false );
					break;
				case GET_NEXT_MENU_SUB_ITEM_TAG: {
						// Here the cursor is kept at arg2, not arg1 as in the two-argument
						// enumerators. The menu name is the ANSI string at arg1, the tag goes to
						// arg3, and the updated cursor is written back to arg2.
						int index = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg3,
							Actions.GetNextMenuSubItemTag( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ), ref index ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							index );
					}
					break;
				case GET_NEXT_MENU_VISIBLE_BUTTON:
				case GET_NEXT_BUTTON_MENU_BUTTON: {
						// Both ids share this path and give identical results. arg1 is the menu
						// pointer handed to GetNextMenuButton, and arg2 is the cursor cell.
						int index = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3,
							Actions.GetNextMenuButton( arg1, ref index ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							index );
					}
					break;
				case HIDE_HEADER_PANEL: {
						ColumnHeaderPanel chp = ColumnHeaderPanel.FromHandle( arg1 );
						System.Runtime.InteropServices.Marshal.WriteByte( arg3,
							chp.HideHeader( (int)arg2 ) ? (byte)1 : (byte)0 );
					}
					break;
				case GET_HEADER_PANELS_ROW:
					// arg2 is an int input, and the row result goes to arg3. GET_HEADER_PANELS_COL
					// works the same way for the column.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg3,
						ColumnHeaderPanel.FromHandle( arg1 ).GetHeaderRow( (int)arg2 ) );
					break;
				case GET_HEADER_PANELS_COL: {
						System.Runtime.InteropServices.Marshal.WriteInt32( arg3,
							ColumnHeaderPanel.FromHandle( arg1 ).GetHeaderColumn( (int)arg2 ) );
					}
					break;
				case GET_HEADER_PANEL_ROW_LENGTH:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg3,
						ColumnHeaderPanel.FromHandle( arg1 ).RowLength( (int)arg2 ) );
					break;
				case GET_MOVEABLE_PANEL_LENGTH:
					System.Runtime.InteropServices.Marshal.WriteInt32( arg3,
						ColumnHeaderPanel.FromHandle( arg1 ).GetNumHeaders( (int)arg2 ) );
					break;
				case SET_MOVEABLE_PANEL_LENGTH:
					// Two int inputs, arg2 and arg3, and no output.
					ColumnHeaderPanel.FromHandle( arg1 ).SetVisibleRowLength( (int)arg2, (int)arg3 );
					break;
				case IS_VISIBLE_PANEL:
					// Both arg1 and arg2 are handles, a panel and a header. The byte in arg3 says
					// whether the panel reports that header as visible.
					System.Runtime.InteropServices.Marshal.WriteByte( arg3,
						ColumnHeaderPanel.FromHandle( arg1 ).IsVisibleHeader( ColumnHeader.FromHandle( arg2 ) ) ? (byte)1 : (byte)0 );
					break;
				case BEGIN_TREE_ITEM_ENUM: {
						// Begins an enumeration: BeginTreeItemEnum returns a pointer, written to
						// arg3, and the item count, written to arg2. GET_NEXT_TREE_ITEM then takes
						// a cursor at arg2, as the other enumerators do.
						SearchTree tv = SearchTree.FromHandle( arg1 );
						int count;
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3,
							tv.BeginTreeItemEnum( out count ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							count );
					}
					break;
				case GET_NEXT_TREE_ITEM: {
						SearchTree tv = SearchTree.FromHandle( arg1 );
						int i = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						// The cursor is read from arg2, advanced by GetNextTreeItem, and written
						// back after the item pointer is stored in arg3.
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3,
							tv.GetNextTreeItem( ref i ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							i );
					}
					break;
				case GET_NODE_PROPERTY:
					// The property name is ANSI, while the value returned through
					// SetLogicWideString is wide. SET_NODE_PROPERTY likewise reads the name as
					// ANSI and the value as UTF-16.
					ToLogic.SetLogicWideString( arg3,
						SearchTreeNode.FromHandle( arg1 ).GetProperty( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg2 ) ) );
					break;
				case SET_NODE_PROPERTY: {
						SearchTreeNode tn = SearchTreeNode.FromHandle( arg1 );
						String s = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg3 );
						tn.SetProperty( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg2 ), s );
					}
					break;
				case SET_NODE_INDICES: {
						SearchTreeNode tn = SearchTreeNode.FromHandle( arg1 );
						tn.ImageIndex = (int)arg2;
					}
					break;
				case GET_NODE_NEXT_CHILD: {
						// The next child is found as the next sibling of the node in arg2. It is
						// written to arg3, or 0 when there is none.
						SearchTreeNode tn = (SearchTreeNode)SearchTreeNode.FromHandle( arg2 ).GetNextSibling();
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3,
							tn == null ? IntPtr.Zero : tn.Handle );
					}
					break;
				case BEGIN_TREE_NODE_ITEM_ENUM: {
						SearchTreeNode tn = SearchTreeNode.FromHandle( arg1 );
						int count;
						// Same begin/next pattern as BEGIN_TREE_ITEM_ENUM, but over one node's
						// children, with the second BeginChildEnum argument fixed to false. The
						// four-argument BEGIN_TREE_NODE_CHILD_ENUM takes that flag from the
						// caller.
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3,
							tn.BeginChildEnum( out count, false ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							count );
					}
					break;
				case GET_NEXT_TREE_NODE_ITEM: {
						SearchTreeNode tn = SearchTreeNode.FromHandle( arg1 );
						int i = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3,
							tn.GetNextChild( ref i, false ) );

						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							i );
					}
					break;
				case SET_ADD_SERVER_UI_STATUS: {
						// The status integer in arg2 is cast to AddEditSourceStatus, and the
						// dialog's boolean answer goes back as one byte in arg3.
						bool r = AddEditSourceDialog.FromHandle( arg1 ).SetStatusFromLogic( (AddEditSourceStatus)(int)arg2 );
						System.Runtime.InteropServices.Marshal.WriteByte( arg3, r ? (byte)1 : (byte)0 );
					}
					break;
				case SHOW_SAVED_SEARCH_WIZARD:
					// arg1 points to a 64-bit integer, read with ReadInt64, rather than carrying a
					// value in the pointer itself. arg2 and arg3 are ANSI strings.
					SavedSearchWizardDialog.ShowSavedSearchWizard( System.Runtime.InteropServices.Marshal.ReadInt64( arg1 ),
						System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg2 ), System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg3 ) );
					break;
				case SHOW_SELECT_TREE_FORM: {
						// arg1 is narrowed through int to uint, and arg2 is an int. The form's
						// boolean result goes to arg3.
						bool b = FolderSelectionDialog.ShowSelectTreeForm( (uint)(int)arg1, (int)arg2 );
						System.Runtime.InteropServices.Marshal.WriteByte( arg3, b ? (byte)1 : (byte)0 );
					}
					break;
				case SETUP_SELECT_TREE_FOR_OUTLOOK:
					// All three arguments are flags; nothing is returned.
					FolderSelectionDialog.SetupSelectTreeForOutlook( BoolFromIntPtr( arg1 ), BoolFromIntPtr( arg2 ), BoolFromIntPtr( arg3 ) );
					break;
				case GET_SELECT_TREE_STORE_NODE: {
						IntPtr store;
						IntPtr storeNodeParentData;
						FolderSelectionDialog.GetSelectTreeStoreNode( arg1, out store, out storeNodeParentData );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2, store );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3, storeNodeParentData );
					}
					break;
				case GET_WHITE_LIST_NODE_PARENT: {
						IntPtr parentNodeHandle;
						string parentNodeText;
						// arg1 is an int input. The parent handle goes to arg2, and its text goes
						// through SetLogicWideString to arg3.
						WhiteListDialog.GetWhiteListNodeParent( (int)arg1, out parentNodeHandle, out parentNodeText );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2, parentNodeHandle );
						ToLogic.SetLogicWideString( arg3, parentNodeText );
					}
					break;
				case SET_FILE_TREE_NODE_STATE:
					// Takes a node pointer, an int state and a flag; nothing is returned.
					FileScannerOptionsDialog.SetFileTreeNodeState( arg1, (int)arg2, BoolFromIntPtr( arg3 ) );
					break;
				case GET_PSA_APPLICABILITY: {
						PSAHandler a = PSAHandler.FromHandle( arg1 );
						// arg2 is passed to Applicability as a raw pointer, and the resulting
						// string is returned wide in arg3.
						string s = a.Applicability( arg2 );
						ToLogic.SetLogicWideString( arg3, s );
					}
					break;
				case SET_ITEM_NUM:
					// The int in arg2 and the pointer in arg3 are set on the item-number object
					// found from arg1.
					DataSourceItemNum.FromHandle( arg1 ).SetItemNum( (int)arg2, arg3 );
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}

		/// <summary>
		/// Handles four-argument ids. Most take inputs in arg1 to arg3 and return one value in
		/// arg4. GET_MAIN_FORM_DIMENSIONS and GET_EMAIL_BROWSER_BOUNDS_RECT write all four
		/// arguments, and the enumerators keep their count or cursor in arg2.
		/// </summary>
		public int UIMethodFourArgs( int id, IntPtr arg1, IntPtr arg2,
			IntPtr arg3, IntPtr arg4 ) {
			try {
				switch( id ) {
				case GET_MAIN_FORM_DIMENSIONS:
					// Each coordinate is cast to int, which drops any fractional part; a Left of
					// 100.7 would be reported as 100.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, (int)App.MainForm.Left );
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, (int)App.MainForm.Top );
					System.Runtime.InteropServices.Marshal.WriteInt32( arg3, (int)App.MainForm.Width );
					System.Runtime.InteropServices.Marshal.WriteInt32( arg4, (int)App.MainForm.Height );
					break;
				case X1_MESSAGE_DLG: {
						String m = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 );
						String t = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
						// Flags are narrowed through int to uint, and the dialog's integer result
						// goes to arg4.
						uint f = (uint)(int)arg3;
						int r = Utils.X1MessageDlg( m, t, f );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4, r );
					}
					break;
				case CREATE_NEW_PSA_MENU_BUTTON:
					// The first and third arguments are ANSI strings and the second is an int. The
					// new menu button's handle goes to arg4.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
						Actions.NewPluginMenuButton( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ), (int)arg2,
						System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg3 ) ).Handle );
					break;
				case GET_EMAIL_BROWSER_BOUNDS_RECT:
					// The rectangle is reported with zeros in arg1 and arg2, then ViewHeight in
					// arg3 and ViewWidth in arg4, and the caller receives the values in that
					// order.
					System.Runtime.InteropServices.Marshal.WriteInt32( arg1, 0 );
					System.Runtime.InteropServices.Marshal.WriteInt32( arg2, 0 );
					System.Runtime.InteropServices.Marshal.WriteInt32( arg3, App.MainForm.previewPane.ViewHeight );
					System.Runtime.InteropServices.Marshal.WriteInt32( arg4, App.MainForm.previewPane.ViewWidth );
					break;
				case UPDATE_FEDERATOR_BUTTONS:
					// One int and three flags, in that order.
					App.MainForm.UpdateFederatorButtons( (int)arg1, BoolFromIntPtr( arg2 ), BoolFromIntPtr( arg3 ), BoolFromIntPtr( arg4 ) );
					break;
				case SHOW_HEADER_PANEL:
					// Three ints follow the panel handle; nothing is returned.
					ColumnHeaderPanel.FromHandle( arg1 ).ShowHeader( (int)arg2, (int)arg3, (int)arg4 );
					break;
				case GET_MOVEABLE_PANEL: {
						// Row and column come in arg2 and arg3, and the header handle is written
						// to arg4. GET_MOVEABLE_PANEL_HANDLE below does the same.
						ColumnHeader ch = ColumnHeaderPanel.FromHandle( arg1 ).GetHeader( (int)arg2, (int)arg3 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4, ch.Handle );
					}
					break;
				case SET_MOVEABLE_PANEL:
					// The header handle to store is the last argument, arg4, after the row and
					// column in arg2 and arg3.
					ColumnHeaderPanel.FromHandle( arg1 ).SetHeader( ColumnHeader.FromHandle( arg4 ), (int)arg2, (int)arg3 );
					break;
				case GET_MOVEABLE_PANEL_HANDLE: {
						ColumnHeader header = ColumnHeaderPanel.FromHandle( arg1 ).GetHeader( (int)arg2, (int)arg3 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
							header.Handle );
					}
					break;
				case GET_MOVEABLE_PANEL_ID: {
						ColumnHeader header = ColumnHeaderPanel.FromHandle( arg1 ).GetHeader( (int)arg2, (int)arg3 );
						// An empty slot reports the ID -1, which callers can tell apart from real
						// IDs as long as no header uses -1.
						if( header == null ) {
							System.Runtime.InteropServices.Marshal.WriteInt32( arg4,
								-1 );
							break;
						}
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4,
							header.ID );
					}
					break;
				case GET_MOVEABLE_PANEL_LEFT: {
						ColumnHeader x = ColumnHeaderPanel.FromHandle( arg1 ).GetHeader( (int)arg2, (int)arg3 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4,
							x.Left );
					}
					break;
				case GET_MOVEABLE_PANEL_WIDTH: {
						ColumnHeader x = ColumnHeaderPanel.FromHandle( arg1 ).GetHeader( (int)arg2, (int)arg3 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4,
							x.ColumnWidth );
					}
					break;
				case GET_MOVEABLE_PANEL_HEIGHT: {
						ColumnHeader x = ColumnHeaderPanel.FromHandle( arg1 ).GetHeader( (int)arg2, (int)arg3 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4,
							x.PanelHeight );
					}
					break;
				case ADD_HEADER_PANEL: {
						// pos stays 0 when either handle does not resolve, so 0 is also what the
						// caller sees for an add that did not happen.
						int pos = 0;

						ColumnHeaderPanel chp = ColumnHeaderPanel.FromHandle( arg1 );

						if( chp != null ) {
							ColumnHeader ch2 = ColumnHeader.FromHandle( arg2 );

							if( ch2 != null ) {
								pos = chp.AddHeader( ch2, BoolFromIntPtr( arg3 ) );
							}
						}
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4, pos );
					}
					break;
				case INIT_COLUMN_HEADER_PANEL: {
						ColumnHeader ch2 = ColumnHeader.FromHandle( arg1 );
						// A header handle that does not resolve is skipped, and nothing is written
						// back for this id either way.
						if( ch2 == null ) {
							break;
						}

						ch2.Init( arg2, System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg3 ), BoolFromIntPtr( arg4 ) );
					}
					break;
				case SETUP_COLUMN_HEADER_RANGE_DROP_DOWN: {
						// A flag and an ANSI string configure the drop-down, and the boolean
						// result is written to arg4.
						bool r = ColumnHeader.FromHandle( arg1 ).SetupRangeDropDown( BoolFromIntPtr( arg2 ), System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg3 ) );
						System.Runtime.InteropServices.Marshal.WriteByte( arg4,
							r ? (byte)1 : (byte)0 );
					}
					break;
				case BEGIN_TREE_NODE_ENUM: {
						SearchTree tv = SearchTree.FromHandle( arg1 );
						int count;
						// arg3 is a flag, forwarded here to BeginTreeNodeEnum and in
						// GET_NEXT_TREE_NODE to GetNextTreeNode. The count goes to arg2 and the
						// enumeration pointer to arg4.
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
							tv.BeginTreeNodeEnum( out count, BoolFromIntPtr( arg3 ) ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							count );
					}
					break;
				case GET_NEXT_TREE_NODE: {
						SearchTree tv = SearchTree.FromHandle( arg1 );
						// The cursor in arg2 is read, advanced by GetNextTreeNode, and written
						// back after the node pointer lands in arg4.
						int i = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
							tv.GetNextTreeNode( ref i, BoolFromIntPtr( arg3 ) ) );

						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							i );
					}
					break;
				case BEGIN_TREE_NODE_CHILD_ENUM: {
						SearchTreeNode tn = SearchTreeNode.FromHandle( arg1 );
						int count;
						// Unlike BEGIN_TREE_NODE_ITEM_ENUM, the flag passed to BeginChildEnum
						// comes from arg3.
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
							tn.BeginChildEnum( out count, BoolFromIntPtr( arg3 ) ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							count );
					}
					break;
				case GET_NEXT_TREE_NODE_CHILD: {
						SearchTreeNode tn = SearchTreeNode.FromHandle( arg1 );
						int i = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
						tn.GetNextChild( ref i, BoolFromIntPtr( arg3 ) ) );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2,
							i );
					}
					break;
				case GET_SELECT_TREE_NODE: {
						IntPtr node;
						IntPtr data;
						int state;
						// arg1 is the int input, followed by three outputs: the node pointer in
						// arg2, the data pointer in arg3 and the Int32 state in arg4.
						FolderSelectionDialog.GetSelectTreeNode( (int)arg1, out node, out data, out state );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2, node );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3, data );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4, state );
					}
					break;
				case GET_OR_ADD_WHITE_LIST_PARENT_NODE: {
						// Both counters are in/out: they are read from arg1 and arg2, updated by
						// the dialog by reference, and written back. The caller's counters then
						// reflect whatever the dialog changed, and the returned parent handle goes
						// to arg4.
						int itemCount = System.Runtime.InteropServices.Marshal.ReadInt32( arg1 );
						int checkCount = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );

						IntPtr parent = WhiteListDialog.GetOrAddWhiteListParentNode( ref itemCount, ref checkCount,
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg3 ) );

						System.Runtime.InteropServices.Marshal.WriteInt32( arg1, itemCount );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2, checkCount );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4, parent );
					}
					break;
				case ADD_FILE_TREE_OBJECT:
					// AddFileTreeObject and OptionsAddNode below share a shape: pointer, UTF-16
					// text, pointer, with the created pointer written to arg4.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
						FileScannerOptionsDialog.AddFileTreeObject( arg1, System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), arg3 ) );
					break;
				case OPTIONS_ADD_NODE:
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4,
						OptionsDialog.OptionsAddNode( arg1, System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), arg3 ) );
					break;
				case OPTIONS_UPDATE_POSTPONE_CONTROLS:
					// Three flags, then an int.
					OptionsDialog.OptionsUpdatePostponeControls( BoolFromIntPtr( arg1 ), BoolFromIntPtr( arg2 ), 
						BoolFromIntPtr( arg3 ), (int)arg4 );
					break;
				case RUN_PSA_HANDLER: {
						PSAHandler h = PSAHandler.FromHandle( arg1 );
						// arg2 is an int, arg3 a raw pointer and arg4 a UTF-16 string; nothing is
						// written back.
						h.Run( (int)arg2, arg3, System.Runtime.InteropServices.Marshal.PtrToStringUni( arg4 ) );
					}
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}

		/// <summary>
		/// Handles five-argument ids, which are mostly dialogs. Inputs come first and results,
		/// including the accepted or chosen byte, come last. SHOW_LOTUS_EXPORT_TO_NSF_DIALOG is the
		/// exception: its input is arg5 and its outputs are arg1 to arg4.
		/// </summary>
		public int UIMethodFiveArgs( int id, IntPtr arg1, IntPtr arg2, 
			IntPtr arg3, IntPtr arg4, IntPtr arg5 ) {
			try {
				switch( id ) {
				case VIEW_FILE: {
						// This four-argument form of ShowFile is a separate call from the
						// single-argument ShowFile used by CLEAR_FILE_VIEWER.
						bool b = App.MainForm.fileViewer.ShowFile( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ), 
							BoolFromIntPtr( arg2 ), BoolFromIntPtr( arg3 ), BoolFromIntPtr( arg4 ) );
						System.Runtime.InteropServices.Marshal.WriteByte( arg5, b ? (byte)1 : (byte)0 );
					}
					break;
				case SHOW_HELP_ABOUT:
					// Mixed encodings: arg1 and arg3 are ANSI, arg2 is UTF-16, arg4 is a flag and
					// arg5 is an int.
					HelpAboutDialog.ShowTheDialog( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
						System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg3 ),
						BoolFromIntPtr( arg4 ), (int)arg5 );
					break;
				case ADD_SELECT_TREE_OBJECT:
					// arg1 is a flag, arg2 and arg4 are raw pointers and arg3 is a UTF-16 string.
					// The new object pointer goes to arg5.
					System.Runtime.InteropServices.Marshal.WriteIntPtr( arg5, FolderSelectionDialog.AddSelectTreeObject( BoolFromIntPtr( arg1 ), 
						arg2, System.Runtime.InteropServices.Marshal.PtrToStringUni( arg3 ), arg4 ) );
					break;
				case SHOW_SAVE_DIALOG: {
						string fn;
						int filterIndex;
						// The file name and filter index are written back whether or not the
						// dialog was accepted. The byte in arg5 tells the caller which case it
						// was.
						bool b1 = Utils.ShowSaveDialog( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ), System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ),
							out fn, out filterIndex );
						ToLogic.SetLogicWideString( arg3, fn );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg4, filterIndex );
						System.Runtime.InteropServices.Marshal.WriteByte( arg5, b1 ? (byte)1 : (byte)0 );
					}
					break;
				case SHOW_LOTUS_FOLDER_CHOOSER: {
						string fn;
						bool copyEmail;
						bool newFolder;
						// The final true is fixed by this id. Outputs: the folder name, wide, to
						// arg2, then the copy-email, new-folder and chosen flags as bytes in arg3,
						// arg4 and arg5.
						bool chosen = LotusChooseDialog.ShowLotusFolderChooser( arg1, out fn, out copyEmail, out newFolder, true );
						ToLogic.SetLogicWideString( arg2, fn );
						System.Runtime.InteropServices.Marshal.WriteByte( arg3, copyEmail ? (byte)1 : (byte)0 );
						System.Runtime.InteropServices.Marshal.WriteByte( arg4, newFolder ? (byte)1 : (byte)0 );
						System.Runtime.InteropServices.Marshal.WriteByte( arg5, chosen ? (byte)1 : (byte)0 );
					}
					break;
				case ADD_LOTUS_FOLDER_CHOOSER_OBJECT: {
						uint flags;
						// arg4 is a flags word. Positions 1 to 4 are decoded with
						// Utils.ParseBoolFromBitmask into the four booleans in the order shown, so
						// the caller must set them in that order.
						flags = (uint)(int)arg4;
						bool child = Utils.ParseBoolFromBitmask( flags, 1 );
						bool isInboxOrJunk = Utils.ParseBoolFromBitmask( flags, 2 );
						bool isRealEmailFolder = Utils.ParseBoolFromBitmask( flags, 3 );
						bool isCustomFolder = Utils.ParseBoolFromBitmask( flags, 4 );
						IntPtr r = LotusChooseDialog.AddLotusFolderChooserObject( arg1, 
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), arg3, child, isInboxOrJunk, isRealEmailFolder, isCustomFolder );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg5, r );
					}
					break;
				case OPTIONS_ADD_PLUGIN:
					// Two UTF-16 strings interleaved with three flags; nothing is returned.
					OptionsDialog.OptionsAddPlugin( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ), 
						BoolFromIntPtr( arg2 ), BoolFromIntPtr( arg3 ), System.Runtime.InteropServices.Marshal.PtrToStringUni( arg4 ), 
						BoolFromIntPtr( arg5 ) );
					break;
				case SHOW_TWO_BUTTON_DIALOG: {
						String s1 = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 );
						String s2 = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 );
						String s3 = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg3 );
						String s4 = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg4 );
						// All four texts are UTF-16, and the dialog's integer result goes to arg5.
						int n = TwoButtonDialog.ShowTwoButtonDialog( s1, s2, s3, s4 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg5, n );
					}
					break;
				case SHOW_LOTUS_EXPORT_TO_NSF_DIALOG: {
					// Outputs are written whether or not the dialog was accepted; the accepted
					// byte lands in arg4.
					String lotusDataDir = System.Runtime.InteropServices.Marshal.PtrToStringUni( arg5 );
					string nsfPath;
					string nsfFolder;
					bool createNewFolder;

					bool accepted = ExportToNSFOptionsDialog.ShowExportToNSFOptionsDialog( out nsfPath, out nsfFolder, out createNewFolder, lotusDataDir );
					ToLogic.SetLogicWideString( arg1, nsfPath );
					ToLogic.SetLogicWideString( arg2, nsfFolder );
					System.Runtime.InteropServices.Marshal.WriteByte( arg3, createNewFolder ? (byte)1 : (byte)0 );
					System.Runtime.InteropServices.Marshal.WriteByte( arg4, accepted ? (byte)1 : (byte)0 );
					}
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}

		/// <summary>
		/// Handles six-argument ids. Adding and modifying actions-bar buttons share one argument
		/// layout: ANSI name, int, flag, ANSI string, flag, int.
		/// </summary>
		public int UIMethodSixArgs( int id, IntPtr arg1, IntPtr arg2,
			IntPtr arg3, IntPtr arg4, IntPtr arg5, IntPtr arg6 ) {
			try {
				switch( id ) {
				case ADD_BUTTON_TO_ACTIONS_BAR2:
					App.MainForm.actionsToolbar.AddButton( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
						(int)arg2, BoolFromIntPtr( arg3 ), System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg4 ), BoolFromIntPtr( arg5 ),
						(int)arg6 );
					break;
				case MODIFY_ACTIONS_BAR_BUTTON:
					// Same layout as ADD_BUTTON_TO_ACTIONS_BAR2, passed to ModifyButton instead of
					// AddButton.
					App.MainForm.actionsToolbar.ModifyButton( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
						(int)arg2, BoolFromIntPtr( arg3 ), System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg4 ), BoolFromIntPtr( arg5 ),
						(int)arg6 );
					break;
				case CREATE_NEW_PSA_BUTTON: {
						PSAButton b = Actions.NewPluginPSAButton( System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg1 ),
							System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg2 ), (int)arg3, System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg4 ), 
							System.Runtime.InteropServices.Marshal.PtrToStringAnsi( arg5 ) );
						// Only the new button's handle is returned. Later ids such as
						// GET_BUTTON_NAME and GET_BUTTON_CAPTION find it again through
						// PSAButton.FromHandle.
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg6, b.Handle );
					}
					break;
				case SET_LABEL_PROPERTIES: {
						PreviewPaneLabel p1 = PreviewPaneLabel.FromHandle( arg1 );
						PreviewPaneLabel p2 = PreviewPaneLabel.FromHandle( arg2 );

						// Positions two labels as a pair. Each gets its own left, from arg3 and
						// arg5, but both share the top in arg4 and the tag in arg6.
						p1.Left = (int)arg3;
						p1.Top = (int)arg4;
						p2.Left = (int)arg5;
						p2.Top = (int)arg4;
						p1.Tag = p2.Tag = (int)arg6;
					}
					break;
				case X1_SHOW_AGAIN_DIALOG: {
						bool dontShowAgain;
						int r = CheckBoxMessageDialog.ShowCheckBoxMessageDialog( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ),
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), (uint)(int)arg3,
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg4 ), out dontShowAgain );
						// The dialog reports "don't show again" and this inverts it, so the byte
						// in arg5 is 1 when the box was left unchecked. The dialog's result goes
						// to arg6.
						bool showAgain = !dontShowAgain;
						System.Runtime.InteropServices.Marshal.WriteByte( arg5, showAgain ? (byte)1 : (byte)0 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg6, r );
					}
					break;
				case SHOW_LOTUS_BROWSE_DIALOG: {
						string server;
						string path;
						// Inputs are arg1, arg2 and the flag in arg5. Outputs are the server and
						// path in arg3 and arg4 and the result byte in arg6.
						bool b = LotusBrowseDialog.ShowLotusBrowseDialog( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ),
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), out server, out path, BoolFromIntPtr( arg5 ) );
						ToLogic.SetLogicWideString( arg3, server );
						ToLogic.SetLogicWideString( arg4, path );
						System.Runtime.InteropServices.Marshal.WriteByte( arg6, b ? (byte)1 : (byte)0 );
					}
					break;
				case GET_LISTPANE_ITEM_NUMS: {
						IntPtr n1, n2, n3, n4, n5, n6;
						// Six pointers are fetched in one call and written in order to arg1
						// through arg6, so every argument is an output here.
						ListPane.listPane.GetItemNums( out n1, out n2, out n3, out n4, out n5, out n6 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg1, n1 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg2, n2 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg3, n3 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg4, n4 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg5, n5 );
						System.Runtime.InteropServices.Marshal.WriteIntPtr( arg6, n6 );
					}
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}

		/// <summary>
		/// Handles the two seven-argument ids; any other id throws as in the other dispatchers.
		/// </summary>
		public int UIMethodSevenArgs( int id, IntPtr arg1, IntPtr arg2, 
			IntPtr arg3, IntPtr arg4, IntPtr arg5, IntPtr arg6, IntPtr arg7 ) {
			try {
				switch( id ) {
				case SETUP_WHITE_LIST_CHILD_NODE: {
						// Same in/out counter convention as GET_OR_ADD_WHITE_LIST_PARENT_NODE:
						// counts are read from arg1 and arg2, updated by reference, and written
						// back after the call.
						int itemCount = System.Runtime.InteropServices.Marshal.ReadInt32( arg1 );
						int checkCount = System.Runtime.InteropServices.Marshal.ReadInt32( arg2 );
						// arg3 and arg7 go through as raw pointers, arg4 and arg5 are UTF-16
						// strings and arg6 is a flag.
						WhiteListDialog.SetupWhiteListChildNode( ref itemCount, ref checkCount, arg3, System.Runtime.InteropServices.Marshal.PtrToStringUni( arg4 ),
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg5 ), BoolFromIntPtr( arg6 ), arg7 );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg1, itemCount );
						System.Runtime.InteropServices.Marshal.WriteInt32( arg2, checkCount );
					}
					break;
				case SHOW_OPEN_DIALOG: {
						string s;
						// Four UTF-16 strings and a flag are inputs; only arg6 and arg7 are
						// outputs.
						bool b3 = Utils.ShowOpenDialog( System.Runtime.InteropServices.Marshal.PtrToStringUni( arg1 ),
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg2 ), System.Runtime.InteropServices.Marshal.PtrToStringUni( arg3 ),
							System.Runtime.InteropServices.Marshal.PtrToStringUni( arg4 ), BoolFromIntPtr( arg5 ), out s );
						// The chosen file text is returned wide in arg6 and is written regardless
						// of the result flag in arg7.
						ToLogic.SetLogicWideString( arg6, s );
						System.Runtime.InteropServices.Marshal.WriteByte( arg7, b3 ? (byte)1 : (byte)0 );
					}
					break;
				default:
					throw new Exception( "Unimplemented ToUI callback: " + id );
				}
			}
			catch( Exception x ) {
				App.DumpExceptionInfoAndDie( x );
			}
			return 0;
		}
	}
}
