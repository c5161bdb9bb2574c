/*
 * Declares the managed side of a native interface to x1lib.dll: an expected API version, a table
 * of integer call identifiers, P/Invoke stubs, and static slots for callback delegates. The
 * library exposes a small set of entry points that differ only in how many native-sized arguments
 * follow an integer identifier, and each returns an int. The reverse direction is set up by
 * RegisterUICallbacks, which receives nine delegates marshaled as unmanaged function pointers. The
 * static fields at the end match those nine parameters by type and position, so matching delegates
 * can stay referenced for as long as the type is loaded. Every member here is private, so only
 * code inside the partial class ToLogic can reach it.
 */
using System;
using System.Runtime.InteropServices;

namespace DALLATIX
{
	partial class ToLogic
	{
		// API version that the logic is expecting
		private const int API_VERSION = 118;

		///////////////////////////////////////////////////////////////
		// Calls to logic methods
		///////////////////////////////////////////////////////////////
		private const int STARTUP_LOGIC = 0;
		/// <summary>
		/// Each identifier is a private compile-time int, so every use is inlined as a literal
		/// wherever it appears in ToLogic, and only the number crosses into native code. Each
		/// number must match the one the library pairs with the same call. If a value here is
		/// renumbered without the same change in x1lib.dll, the code still compiles but sends the
		/// library a number it pairs with something else. Values rise in declaration order from 0
		/// to 750 and are not contiguous.
		/// </summary>
		private const int FORM_CREATE_INIT = 1;
		/// <summary>
		/// Keep new entries in ascending order. Because the table is sorted, a duplicate shows up
		/// as two neighbouring equal values, and a wrong neighbour stands out when someone reads
		/// it.
		/// </summary>
		private const int CLEANUP_LOGIC = 2;
		private const int SHUTDOWN_LOGIC = 3;
		private const int CLEANUP_COM_OBJECTS = 5;
		private const int INIT_DESKBAND_MESSAGE = 7;
		private const int CLOSE_PRELOAD_FORM = 12;
		private const int SET_STARTUP_MSG = 13;
		private const int PROCESS_WINDOWS_MESSAGE = 14;
		private const int UPDATE_TOOLBAR_BUTTONS = 15;
		private const int EXECUTE_ACTION_HANDLERS = 17;
		private const int HANDLE_SEARCH_TREE_DELETE_CLICK = 18;
		private const int SAVE_ACTION_BAR_CUSTOMIZATION = 19;
		private const int REPOPULATE_ACTION_BAR = 20;
		private const int TRANSLATE_GLOBALS = 21;
		private const int DISPLAY_ATTACHMENT = 23;
		private const int UPDATE_PREVIEW_PANE = 24;
		private const int CLEAR_LAST_ALLDB_TAB_NUM = 25;
		private const int SET_LANGUAGE_IS_CHANGING = 26;
		private const int SEARCH_HOME_PAGE_IS_SHOWING = 28;
		private const int SHOW_SEARCH_HOME_PAGES = 30;
		private const int RESET_SEARCH_HOME_PAGE_SHOWING = 31;
		private const int SAVE_LAST_PREVIEWED_SELECTION = 35;
		private const int UPDATE_PLUGIN_SCANNERS = 36;
		private const int STOP_ALL_PLUGIN_SCANNERS = 37;
		private const int WAIT_FOR_PLUGIN_SCANNERS_TO_STOP = 38;
		private const int HANDLE_PROGRESS_BAR_CLICK = 39;
		private const int SHOULD_PAINT_PROGRESS_BAR = 40;
		private const int REFRESH_PROGRESS_BAR_STATE = 41;
		private const int INIT_PSAS = 43;
		private const int FEATURE_IS_IN_TRIAL = 45;
		private const int GET_RESOURCE_PATH = 46;
		private const int INSTALL_LANGUAGES_IF_NECESSARY = 47;
		private const int HANDLE_FEDERATING_SEARCH_BUTTON_CLICK = 48;
		private const int HANDLE_FEDERATOR_PLUGIN_FAILURES = 49;
		private const int INIT_PLUGIN_MANAGER = 50;
		private const int SEARCH_NODE_HAS_TAB_NAME = 51;
		private const int RESIZE_ALL_PLUGIN_VIEWS = 52;
		private const int IS_PLUGIN_VIEW_CURRENTLY_VISIBLE = 53;
		private const int WAIT_FOR_LOTUS_PSA_OPERATIONS = 56;
		private const int CHOOSE_APPROPRIATE_SEARCHES = 60;
		private const int ADD_ORPHANED_SEARCHES = 61;
		private const int IS_EDISCOVERY_MODE = 62;
		private const int HANDLE_SEND_SEARCH_BY_EMAIL_BUTTON_CLICK = 63;
		private const int SEARCH_HAS_EDITABLE_SOURCE = 66;
		private const int INIT_SERVER_SEARCH_SET_MANAGER = 67;
		private const int HANDLE_REGISTER_BUTTON_CLICK = 68;
		private const int GET_SOURCE_ID_FOR_EDIT = 69;
		private const int VERIFY_CORRUPTION_PRONE_FILES = 71;
		private const int HANDLE_RELEASE_NOTES_BUTTON_CLICK = 72;
		private const int HANDLE_ABOUT_X1_BUTTON_CLICK = 73;
		private const int HANDLE_REPORT_A_BUG_BUTTON_CLICK = 74;
		private const int HANDLE_SUGGEST_A_FEATURE_BUTTON_CLICK = 75;
		private const int HANDLE_EMAIL_CUSTOMER_SERVICE_BUTTON_CLICK = 76;
		private const int HANDLE_HELP_BUTTON_CLICK = 77;
		private const int GET_NAMESPACES = 78;
		private const int HANDLE_ADD_TO_FAVORITES_BUTTON_CLICK = 79;
		private const int PLUGIN_EDIT_SOURCE = 80;
		private const int HANDLE_DESKBAND_STARTUP_PARAMS = 81;
		private const int HANDLE_OPEN_SEARCH_BUTTON_CLICK = 82;
		private const int IS_SELECT_SOURCE_FEATURE_ENABLED = 83;
		private const int HANDLE_FEDERATOR_SEARCH_BUTTON_CLICK = 84;
		private const int HANDLE_FEDERATOR_BACK_BUTTON_CLICK = 85;
		private const int HANDLE_FEDERATOR_FORWARD_BUTTON_CLICK = 86;
		private const int HANDLE_FEDERATOR_GET_ALL_BUTTON_CLICK = 87;
		private const int HANDLE_FEDERATOR_GET_MORE_BUTTON_CLICK = 88;
		private const int GET_SOURCE_SETTING = 91;
		private const int INITIALIZE_USAGE_COUNTERS = 93;
		private const int SET_SOURCE_SETTING = 95;
		private const int TERMINATE_TEXT_EXTRACTOR = 98;
		private const int ENABLE_GROUP_POLICY_TIMER = 99;
		private const int ENABLE_SCAN_PRIORITY_TIMER = 100;
		private const int REGISTER_WINDOW_MESSAGE = 102;
		private const int LOAD_FEDERATION_MANAGER = 103;
		private const int SAVE_FEDERATION_MANAGER = 104;
		private const int MAYBE_CREATE_SHUTDOWN_BLOCK_REASON = 105;
		private const int MAYBE_DESTROY_SHUTDOWN_BLOCK_REASON = 106;
		private const int MAYBE_MIGRATE_SOURCE_SETTINGS = 109;
		private const int HANDLE_FEDERATOR_STATUS_MESSAGE = 110;
		private const int CREATE_TESTS_DIALOG = 111;
		private const int HIDE_TESTS_DIALOG = 114;
		private const int GET_UTF8_TITLE_BAR_CAPTION = 116;
		private const int HANDLE_CLEAR_BUTTON_CLICK = 117;
		/// <summary>
		/// This shares the value 118 with API_VERSION. Nothing in this file links the two: one is a
		/// version number and the other a call identifier, so changing either one does not require
		/// changing the other.
		/// </summary>
		private const int BEGIN_STATUS_PANE_COMMAND_ENUM = 118;
		/// <summary>
		/// This is exactly one above the preceding identifier, and the next pair repeats that step
		/// (120 and 121). Both names in each pair are separate identifiers, not one identifier plus
		/// an argument.
		/// </summary>
		private const int GET_NEXT_STATUS_PANE_COMMAND = 119;
		private const int BEGIN_SOURCE_STATUS_ENUM = 120;
		private const int GET_NEXT_SOURCE_STATUS = 121;
		private const int GET_NO_RESULTS_MESSAGE = 122;
		private const int INIT_ANON_USAGE_STAT_LOG = 124;
		private const int START_ANON_USAGE_STAT_LOG_SESSION = 125;
		private const int START_ANON_USAGE_STAT_LOG_SEARCH_LOGGING = 126;
		private const int SHUT_DOWN_ANON_USAGE_STAT_LOG = 127;
		private const int LOG_PSA = 128;
		private const int LOG_SEARCH = 129;
		private const int IS_SOURCE_ENABLED = 130;
		private const int SAVED_SEARCH_CHANGED = 132;
		private const int GET_SOURCE_IDS = 134;
		private const int BUTTON_IS_PLUGIN_COLLECTION = 135;
		private const int HANDLE_SAVE_SEARCH_CLICK = 138;
		/// <summary>
		/// The read and write forms use separate identifiers rather than one identifier with a
		/// direction flag. Bool uses 139 and 140, and integer uses 145 and 146, in reversed name
		/// order. String uses 147 and 148. Swapping a pair compiles without complaint, so check the
		/// name against the number.
		/// </summary>
		private const int WRITE_INI_BOOL = 139;
		private const int READ_INI_BOOL = 140;
		private const int UPDATE_INI = 141;
		/// <summary>
		/// Note that this pair is declared read first, write second, while the bool pair above is
		/// declared write first. The ordering of names is not a reliable guide to which number is
		/// which.
		/// </summary>
		private const int READ_INI_INTEGER = 145;
		private const int WRITE_INI_INTEGER = 146;
		private const int READ_INI_STRING = 147;
		private const int WRITE_INI_STRING = 148;
		private const int SET_INI_DONT_UPDATE = 149;
		private const int DO_PERIODIC_SEARCH_UPDATE = 150;
		private const int CREATE_BROWSER_SEARCH_HELPER = 151;
		private const int BROWSER_SEARCH_FIND_POSITIONS = 152;
		private const int BROWSER_SEARCH_TERM_SHOULD_HIGHLIGHT = 153;
		private const int BROWSER_SEARCH_IS_FIRST_SUB_TERM = 154;
		private const int BROWSER_SEARCH_IS_LAST_SUB_TERM = 155;
		private const int BROWSER_SEARCH_GET_TERM = 156;
		private const int BROWSER_SEARCH_GET_RANGE = 157;
		private const int GET_HIGHLIGHT_COLOR = 158;
		private const int BANNER_SHOULD_BE_VISIBLE = 159;
		private const int BANNER_SHOULD_BE_ENABLED = 160;
		private const int UPDATE_SERVER_SEARCH_BUTTONS = 161;
		private const int HANDLE_COLUMN_CLICK = 163;
		private const int SET_SEARCH_CHANGED = 164;
		private const int HANDLE_YAHOO_SEARCH_BUTTON_CLICK = 165;
		private const int HANDLE_TELL_A_FRIEND_BUTTON_CLICK = 166;
		private const int HANDLE_RENAME_BUTTON_CLICK = 167;
		private const int GET_VERSION_STRING = 168;
		private const int SEARCH_CAN_FEDERATE = 169;
		private const int GET_TRANSLATED_TEXT = 170;
		private const int LOAD_TRANSLATIONS = 171;
		private const int GET_LANGUAGE_NAME_COUNT = 172;
		private const int GET_LANGUAGE_NAME = 173;
		private const int GET_ACTIVE_LANGUAGE = 174;
		private const int SET_ACTIVE_LANGUAGE = 175;
		private const int GET_TEXT_FOR_LANGUAGE = 176;
		private const int SET_ACTIVE_LANGUAGE_ID = 177;
		private const int START_RAW_TEXT_EVENT = 186;
		private const int FINISH_RAW_TEXT_EVENT = 187;
		private const int LOG_STARTUP_TIME = 193;
		private const int FORCE_UPLOADING_IF_BETA = 194;
		private const int SEND_LOG_IF_NECESSARY = 195;
		private const int LOG_CURRENT_INDEX_COUNTS = 200;
		private const int GET_PLUGIN_DESCRIPTION_FROM_NAME = 201;
		private const int END_LOG_SESSION = 204;
		private const int ADD_AND_SELECT_NEW_SEARCH_FOR_CREATE = 207;
		private const int GET_BUTTON_TAG_FROM_ID = 209;
		private const int MAYBE_CLEAR_SELECTION_ON_TAB_CHANGE = 210;
		private const int COMMON_TAB_CHANGE_CALLS = 211;
		private const int DETECT_REGIONAL_SETTINGS_CHANGE = 213;
		private const int LOAD_LAST_SEARCH_SELECTION_INFO = 216;
		private const int BACKUP_SEARCH_STATES = 218;
		private const int CLEAR_CURRENT_SEARCH_SELECTION_INFO = 221;
		private const int HANDLE_SEARCH_MENU_BUTTON_CLICK = 222;
		private const int SAVE_CURRENT_SEARCH_SELECTION_INFO = 223;
		private const int SAVE_CURRENT_SEARCH_LAYOUT = 225;
		private const int CACHE_SEARCH_STATE_FOR_NODE = 226;
		private const int LOAD_SEARCH = 227;
		private const int CLEAR_CURRENT_SEARCH_TREE_SELECTION = 228;
		private const int SHOULD_CARRY_OVER = 229;
		private const int SEND_CRASH_SERVICE_EVENT = 231;
		private const int REGISTER_UI_WITH_SERVICE = 232;
		private const int UNREGISTER_UI_WITH_SERVICE = 233;
		private const int DELETE_SERVER_FOLDER_NODE_WITH_LOCATION = 236;
		private const int CREATE_HOT_KEY_LIST = 238;
		private const int FREE_HOT_KEY_LIST = 239;
		private const int SAVE_HOT_KEY_LIST = 240;
		private const int LOAD_HOT_KEY_LIST = 241;
		private const int SET_DEFAULT_HOT_KEYS = 242;
		private const int HANDLE_HOT_KEY = 243;
		private const int GET_NEXT_TAB_COLUMN_HEADER = 246;
		private const int ENSURE_LOADED = 249;
		private const int INIT_HEADERS = 250;
		private const int CURRENT_TAB_IS_EMAIL = 254;
		private const int CLEAR_IMPOSED_SEARCHES = 256;
		private const int FREE_TABS = 257;
		private const int GET_COLUMN_SORT_INFO = 258;
		private const int SETUP_COLUMN_HEADER_RANGE_DROP_DOWNS = 259;
		private const int CREATE_LIST_PANE_LOGIC = 260;
		private const int SETUP_LIST_PANE_SIZE = 261;
		private const int BLOCK_SERVER_SEARCH_PERFORM = 262;
		private const int SET_LIST_PANE_COLUMN_HEADERS_INFO = 266;
		private const int SET_DEFAULT_LIST_PANE_SORT_SPEC = 267;
		private const int SHOULD_FOCUS_FILE_VIEWER = 271;
		private const int LIST_PANE_SELECT_ALL = 275;
		private const int PREPARE_LIST_PANE_ITEM_FOR_DRAG = 276;
		private const int PREPARE_LIST_PANE_ITEMS_FOR_DRAG = 277;
		private const int GET_LIST_PANE_SELECTED_COUNT = 278;
		private const int HANDLE_LIST_PANE_WM_RBUTTON_UP = 291;
		private const int HANDLE_LIST_PANE_WM_LBUTTON_UP = 292;
		private const int HANDLE_LIST_PANE_WM_LBUTTON_DOWN = 293;
		private const int HANDLE_LIST_PANE_WM_RBUTTON_DOWN = 294;
		private const int GET_LIST_PANE_SORT_INFO_INDEX_BY_FIELD = 296;
		private const int GET_LIST_PANE_SORT_SPEC_DIRECTION = 297;
		private const int GET_LIST_PANE_SORT_SPEC_NUM_SORT_LEVELS = 298;
		private const int SHOULD_HIGHLIGHT_RESULTS = 299;
		private const int SET_SHOULD_HIGHLIGHT_RESULTS = 300;
		private const int SHOULD_AUTO_SCROLL = 301;
		private const int SHOULD_MINIMIZE_TO_SYSTRAY = 302;
		private const int SAVE_UI_STATE = 304;
		private const int LOAD_UI_STATE = 305;
		private const int CUR_TAB_COL_INDEX_TO_FIELD_INDEX = 306;
		private const int CUR_TAB_COLUMN_IS_RIGHT_SMALL = 307;
		private const int CUR_TAB_COLUMN_IS_RIGHT_ALIGNED = 308;
		private const int GET_FIELD_STRINGS_TO_PAINT = 310;
		private const int PREPARE_LIST_PANE_POSITIONS = 311;
		private const int GET_LIST_PANE_HIGHLIGHT_TERM_COLOR = 313;
		private const int GET_LIST_PANE_HIGHLIGHT_POSITIONS_COUNT = 314;
		private const int GET_LIST_PANE_HIGHLIGHT_POSITIONS_INFO = 315;
		private const int ROW_ICON_HELPER = 316;
		private const int SET_NODE_DATA_STATUS_PANE_HEIGHT = 318;
		private const int GET_NODE_DATA_STATUS_PANE_HEIGHT = 319;
		private const int GET_SEARCHES_TREE_SELECTED_NODE_DATA = 320;
		private const int SET_NODE_DATA_STATUS_PANE_MODE = 321;
		private const int GET_NODE_DATA_SEARCH_UTF8_DESCRIPTION = 323;
		private const int FIND_NODE_DATA_SEARCH_COLUMN = 324;
		private const int NODE_DATA_CONSTRUCT_FAVORITES_DISPLAY_NAME = 325;
		private const int GET_NODE_DATA_ICON_INDEX = 326;
		private const int GET_NODE_DATA_IMAGE_INDEX = 327;
		private const int GET_NODE_DATA_HOT_KEY_STRING = 329;
		private const int ORGANIZE_SEARCHES = 330;
		private const int NODE_DATA_SEARCH_IS_FACTORY_SEARCH = 331;
		private const int MAYBE_RETAIN_INDEX_MINIMIZED_FROM_STATE_INI = 334;
		private const int MAYBE_RETAIN_STORE_EMAIL_BODIES_FROM_STATE_INI = 335;
		private const int HANDLE_POWER_BROADCAST = 336;
		private const int IS_ADMIN_INSTALL = 340;
		private const int IS_YAHOO_EDITION = 341;
		private const int IS_VIRGILIO_EDITION = 342;
		/// <summary>
		/// This is defined through IS_VIRGILIO_EDITION rather than as a literal. Both names
		/// therefore always carry 342 and produce the same identifier, and this one follows any
		/// renumbering of the constant it refers to. It is the only constant in the table whose
		/// value repeats another entry's.
		/// </summary>
		private const int IS_CYLARA_EDITION = IS_VIRGILIO_EDITION;
		private const int GET_STRING_FROM_REG = 343;
		private const int SAVE_STRING_IN_REG = 344;
		private const int SET_MAIN_WINDOW_HANDLE_IN_REGISTRY = 347;
		private const int SET_APPLICATION_WINDOW_HANDLE_IN_REGISTRY = 348;
		private const int HANDLE_OPEN_SAVED_SEARCH_MESSAGE = 349;
		private const int INIT_PRODUCT_STRINGS = 352;
		private const int IS_TRIAL_MODE = 353;
		private const int GET_DATA_PATH = 354;
		private const int GET_EXE_PATH = 355;
		private const int REMOVE_SOURCE_SETTINGS = 359;
		private const int GET_REQUIRED_IMG_RES_PATH = 360;
		private const int IS_PAID_MODE = 361;
		private const int GET_ADD_SERVER_SRC_INDEX = 362;
		private const int GET_PRODUCT_NAME = 363;
		private const int SET_LOAD_AT_STARTUP = 364;
		private const int SET_X1_IS_CLOSING = 370;
		private const int IS_FIRST_RUN = 371;
		private const int BROWSE_IN_NEW_WINDOW = 374;
		private const int GENERATE_ERROR_HTML = 377;
		private const int SEND_QUIT_TO_X1_SERVICE = 378;
		private const int GET_MP3_TAGS = 379;
		private const int CAN_USE_STELLENT = 381;
		private const int BUTTON_CAPTION_ENCODE = 384;
		private const int UPDATE_HEADER_PANEL_VISIBILITY = 386;
		private const int RESET_LAST_SELECTED_ITEM_NUM = 387;
		private const int CREATE_HEADER_OBJECT = 389;
		private const int SETUP_SEARCH_TERMS = 391;
		private const int KILL_X1_SYSTRAY = 392;
		private const int SIGNAL_X1_SYSTRAY = 393;
		private const int CREATE_X1_IS_CLOSING_MUTEX = 394;
		private const int DESTROY_X1_IS_CLOSING_MUTEX = 395;
		private const int HANDLE_SAVED_SEARCH_EXECUTE = 397;
		/// <summary>
		/// The PARAM_ constants sit in the same ascending number sequence as the call identifiers:
		/// 399, 401 to 403, and later 536. No call identifier reuses those values, so the two kinds
		/// share one number space and cannot collide.
		/// </summary>
		private const int PARAM_OPEN_SAVED_SEARCH = 399;
		private const int PARAM_DESKBAND_HELP = 401;
		private const int PARAM_DESKBAND_SEARCH = 402;
		private const int PARAM_ADMIN_MODE = 403;
		private const int GET_CUR_TAB_HEADER_PANEL = 407;
		private const int GET_TAB_HEADER_PANEL = 408;
		private const int SET_TAB_HEADER_PANEL = 409;
		private const int SET_TAB_HEADER_PAINT_BOX = 411;
		private const int INIT_COLUMN_HEADER_PANELS = 412;
		private const int SHOULD_START_MINIMIZED = 415;
		private const int MAYBE_RUN_UNIT_TESTS = 416;
		private const int PREPARE_FOR_NORMAL_RUN = 417;
		private const int INIT_FILE_POSITIONS = 423;
		private const int PREPARE_FILE_POSITIONS = 424;
		private const int GET_FILE_HIGHLIGHT_POSITIONS_COUNT = 425;
		private const int GET_FILE_HIGHLIGHT_POSITIONS_INFO = 426;
		private const int GET_FILE_HIGHLIGHT_TERMS_COUNT = 427;
		private const int GET_FILE_HIGHLIGHT_TERM_COLOR = 428;
		private const int RELEASE_FILE_POSITIONS = 429;
		private const int FIX_LOADING_SERVER_NODES = 430;
		private const int IS_FOLDER_NODE = 431;
		private const int IS_SERVER_FOLDER_NODE = 432;
		private const int IS_SERVER_STATUS_NODE = 433;
		private const int IS_NON_LOCAL_SERVER_SEARCH_NODE = 434;
		private const int IS_SEARCH_NODE = 435;
		private const int IS_IN_FAVORITES = 436;
		private const int HANDLE_SEARCHES_MENU_SERVER_FOLDER_POPUP = 437;
		private const int SET_IN_FAVORITES = 438;
		private const int CREATE_SAVED_SEARCHES_TREE = 439;
		private const int CREATE_FAVORITES_TREE = 440;
		private const int DESTROY_SAVED_SEARCHES_TREE = 441;
		private const int DESTROY_FAVORITES_TREE = 442;
		private const int SAVE_FAVORITES_TREE = 444;
		private const int SAVE_SEARCHES_TREE = 445;
		private const int FREE_ALL_AVAILABLE_LOCAL_SEARCHES = 446;
		private const int FREE_ALL_AVAILABLE_SERVER_SEARCHES = 447;
		private const int CLEAR_SEARCHES_SELECTION = 448;
		private const int CREATE_NEW_SEARCH_FOLDER = 449;
		private const int CURRENT_SEARCH_IS_READ_ONLY = 451;
		private const int SETUP_ALL_AVAILABLE_SEARCHES = 454;
		private const int SETUP_ALL_AVAILABLE_SERVER_SEARCHES = 455;
		private const int LOAD_SAVED_SEARCHES_TREE = 456;
		private const int LOAD_FAVORITES_TREE = 457;
		private const int ADD_NODE_TO_FAVORITES = 458;
		private const int CANCEL_PENDING_SELECTION = 461;
		private const int SORT_SEARCHES_TREE = 462;
		private const int SORT_FAVORITES_TREE = 463;
		private const int FIND_FAVORITES_NODE = 464;
		private const int SET_FAVORITES_SELECTION = 465;
		private const int DO_LANGUAGE_CHANGE = 467;
		private const int SET_NODE_DATA_CARRY_OVER = 468;
		private const int CLEAR_CACHED_SEARCH_TERMS = 469;
		private const int SEND_EXTERNAL_UPDATE_FAVORITES_MESSAGE = 470;
		private const int CAN_FOCUS_NODE = 473;
		private const int SELECTION_EVENTS_DISABLED = 475;
		private const int SET_MOVE_FOCUS_TO_MAIN_SEARCH_AFTER_NEXT_SEL = 477;
		private const int SET_CARRY_OVER_NEXT_SELECTION = 478;
		private const int GET_NODE_HINT_TEXT = 481;
		private const int MAYBE_RENAME_SEARCH_NODE = 483;
		private const int CORRECT_TREE_SELECTION = 487;
		private const int HANDLE_TREE_NODE_EXPANDED = 489;
		private const int HANDLE_TREE_NODE_COLLAPSED = 490;
		private const int DO_UPDATE_VISIBLE_SEARCH = 491;
		private const int IS_READ_ONLY_SEARCH_NODE = 494;
		private const int DURING_IDLE = 500;
		private const int CRASH_NOW = 502;
		private const int GET_TEMP_FILE = 505;
		private const int CUR_TAB_HAS_ROW_ICONS = 506;
		private const int GET_SEARCH_DESCRIPTION = 509;
		private const int SET_SEARCH_DESCRIPTION = 510;
		private const int SHOW_TASKBAR_ICON = 511;
		private const int IS_NETWORK_DISABLED = 513;
		private const int HANDLE_CRASH = 514;
		private const int IS_LOGGING_STYLE_ANON_USAGE = 515;
		private const int SAVE_INT_IN_REG = 516;
		private const int GET_SELECTED_NODE_ASD_INFO = 517;
		private const int SET_SELECTED_NODE_ASD_INFO = 518;
		private const int GET_NEXT_AVAILABLE_SEARCH_NAME = 519;
		private const int CREATE_NEW_SEARCH_AS = 520;
		private const int SET_ADD_SERVER_SRC_INDEX = 521;
		private const int CREATE_ADD_SERVER_LOGIC = 522;
		private const int GET_NEXT_FEDERATOR_PLUGIN_STRING = 523;
		private const int DESTROY_ADD_SERVER_LOGIC = 524;
		private const int SETUP_ADD_SERVER_NAMES_VALUES = 525;
		private const int GET_NEXT_CUSTOM_NAME_VALUE = 526;
		private const int GET_ADD_SERVER_BASIC_FIELDS = 527;
		private const int SET_ADD_SERVER_LOGIC_STATUS = 528;
		private const int VALIDATE_ADD_SERVER_URL = 529;
		private const int SET_ADD_SERVER_FIELDS = 530;
		private const int IS_VALID_SOURCE_NAME = 531;
		private const int ADD_SERVER_APPLY = 532;
		private const int CANCEL_ADD_SERVER_PENDING_REQUEST = 533;
		private const int HANDLE_ADD_SERVER_STATUS_DONE = 534;
		private const int MAYBE_SHOW_TRIAL_EXPIRED = 535;
		private const int PARAM_MS_SEARCH = 536;
		private const int SET_ADD_SERVER_FOLDER_NODE = 537;
		private const int CREATE_PLUGIN_VIEW_PARENT_WINDOW = 539;
		private const int GET_REGISTERED_PRODUCT_FEATURE_NAME = 540;
		private const int GET_HELP_ABOUT_STRINGS = 541;
		private const int PARSE_REGISTRATION = 542;
		private const int MAKE_REG_CODE_CHANGE_OFFICIAL = 543;
		private const int MAYBE_REDESC_SEARCH_NODE = 544;
		private const int FORCE_FULL_LIST_PANE_UPDATE = 545;
		private const int CREATE_FEDERATED_SEARCH = 546;
		/// <summary>
		/// This differs from the previous name by one letter but has its own value, 547 against
		/// 546. Picking the wrong one compiles cleanly and sends a different identifier.
		/// </summary>
		private const int CREATED_FEDERATED_SEARCH = 547;
		private const int GET_FEDERATION_SOURCE_INFO = 548;
		private const int GET_SELECTED_SEARCH_INFO = 549;
		private const int CANCEL_SAVED_SEARCH_WIZARD = 550;
		private const int BLOW_AWAY_CUR_SEARCH_STATE = 551;
		private const int INIT_SELECT_TREE = 552;
		private const int SAVE_FOLDERS_LISTS_VIA_CONDUIT = 553;
		private const int SELECT_TREE_LAZY_FILL = 554;
		private const int SELECT_TREE_NODE_EVENT = 555;
		private const int SELECT_TREE_ADD_FOLDERS = 556;
		private const int SELECT_TREE_REMOVE_FOLDERS = 557;
		private const int SELECT_TREE_CLOSE = 558;
		private const int SELECT_TREE_SELECT_DESELECT = 559;
		private const int SELECT_TREE_DISPOSE_NODE_DATA = 560;
		private const int SETUP_WHITE_LIST_TREE = 561;
		private const int SAVE_WHITE_LIST = 562;
		private const int SET_WHITE_LIST_NODE_ENABLED = 563;
		private const int CREATE_IMAGE_FOR_THUMBNAIL = 564;
		private const int GET_APPLICATION_DC = 565;
		private const int RELEASE_APPLICATION_DC = 566;
		private const int SAVE_THUMBNAIL_IMAGE_TO_JPEG_FILE_AND_FREE = 567;
		private const int FILE_TREE_ON_FORM_CREATE = 568;
		private const int FILE_TREE_LAZY_FILL = 569;
		private const int SHOW_NETWORK_MARKETING_MESSAGE = 570;
		private const int ADD_NETWORK_PATH_TO_FILE_TREE = 571;
		private const int FILE_TREE_HANDLE_NETWORK_EXPAND = 572;
		private const int IS_FILE_TREE_NODE_PATH_NETWORK = 573;
		private const int GET_FILE_TREE_NODE_PATH = 574;
		private const int SET_FILE_TREE_NODE_DIFFERENT = 575;
		private const int FILE_TREE_NODE_CHILDREN = 576;
		private const int FILE_TREE_RESET_NETWORK = 577;
		private const int FILE_TREE_INDEX_LIST_UPDATE = 578;
		private const int FILE_TREE_RELEASE_NODE_DATA = 579;
		private const int FILE_TREE_COMMIT_CHANGES = 580;
		private const int HANDLE_FILE_TREE_LAZY_FILE_TIMER = 581;
		private const int FILE_TREE_DELETE_NODE = 582;
		private const int FILE_TREE_ON_FORM_SHOW = 583;
		private const int EXPORT_XLS_LOGIC_ACTIVATE = 584;
		private const int EXPORT_TO_FILE = 585;
		private const int START_DRAG_EXPORT = 586;
		private const int CANCEL_DRAG_EXPORT = 587;
		private const int GET_LOTUS_AUTO_SIGN_IN_BOOL_FROM_ADMIN_INI = 588;
		private const int LOTUS_PASSWORD_CREATED = 589;
		private const int LOTUS_PASSWORD_CLOSED = 590;
		private const int START_LOTUS_BROWSE = 591;
		private const int CLEAN_UP_LOTUS_BROWSE = 592;
		private const int LOTUS_BROWSE_OPEN_DATABASE = 593;
		private const int LOTUS_BROWSE_DIRECTORY_FIND = 594;
		private const int INIT_LOTUS_FOLDER_CHOOSER_SELECT_TREE = 595;
		private const int VALIDATE_LOTUS_FOLDER = 596;
		private const int IS_NEW_LOTUS_FOLDER = 597;
		private const int IS_BETA_MODE = 598;
		private const int GET_FEATURE_STATE = 599;
		private const int SHOW_MARKETING_MESSAGE = 600;
		private const int GET_UPLOAD_CRASH = 601;
		private const int SET_UPLOAD_CRASH = 602;
		private const int GET_UPLOAD_USAGE = 603;
		private const int SET_UPLOAD_USAGE = 604;
		private const int INSTALL_PLUGIN = 606;
		private const int UNINSTALL_PLUGIN = 607;
		private const int OPTIONS_CREATE = 610;
		private const int OPTIONS_DESTROY = 611;
		private const int OPTIONS_BUTTON_CLICKED = 612;
		private const int OPTIONS_INIT_NODES = 613;
		private const int OPTIONS_SHOULD_REMOVE_NODE = 614;
		private const int OPTIONS_ADD_PLUGIN_SCANNER_NODES = 615;
		private const int OPTIONS_GET_INDEX_SETTINGS = 616;
		private const int OPTIONS_SET_INDEX_SETTING = 617;
		private const int OPTIONS_GET_INI_SETTINGS = 618;
		private const int OPTIONS_GET_GLOBAL_SETTINGS = 619;
		private const int OPTIONS_IS_HOT_KEY_IN_USE = 620;
		private const int OPTIONS_SETUP_PLUGIN_LIST = 621;
		private const int OPTIONS_GET_VERSION_CHECK = 622;
		private const int OPTIONS_SET_VERSION_CHECK = 623;
		private const int OPTIONS_CHECK_KVS = 624;
		private const int OPTIONS_CHECK_30_DAY_TRIAL = 625;
		private const int OPTIONS_GET_PLUGIN_SCANNER_INFO = 626;
		private const int OPTIONS_TREE_SELECTION_CHANGED = 628;
		private const int OPTIONS_CHECK_LICENSE_FEATURE = 629;
		private const int OPTIONS_GET_SECTION = 630;
		private const int OPTIONS_CHECK_REAL_TIME = 631;
		private const int OPTIONS_CHECK_GPO_SETTINGS = 632;
		private const int OPTIONS_LOAD_AT_STARTUP = 633;
		private const int OPTIONS_SET_UI_STUFF = 634;
		private const int OPTIONS_SAVE_SETTINGS = 635;
		private const int OPTIONS_HANDLE_PLUGIN_NODE = 636;
		private const int OPTIONS_CLEAR_INDEXES = 637;
		private const int OPTIONS_UPDATE_BUTTONS = 638;
		private const int OPTIONS_MANUAL_INDEX_BUTTON_CLICK = 639;
		private const int OPTIONS_SCAN_RADIO_CLICK = 640;
		private const int OPTIONS_SELECT_FOLDERS = 641;
		private const int OPTIONS_NEW_INTERVAL = 642;
		private const int OPTIONS_NEW_POSTPONE = 643;
		private const int OPTIONS_NEW_TIME = 644;
		private const int OPTIONS_GET_DATA_PATH = 645;
		private const int OPTIONS_SET_DATA_PATH = 646;
		private const int OPTIONS_SET_PROPERTY = 647;
		private const int OPTIONS_OFFLINE_VAULTS = 648;
		private const int OPTIONS_HOT_KEY_SEARCH = 649;
		private const int OPTIONS_HOT_KEY_SEARCH_NAME = 650;
		private const int OPTIONS_REQUEST_HOT_KEY = 651;
		private const int OPTIONS_CHECK_ADMIN = 652;
		private const int OPTIONS_LOTUS_PASSWORD = 653;
		private const int OPTIONS_SET_ADMIN_CHECK_STATE = 654;
		private const int OPTIONS_GET_ADMIN_CHECK_INDEX = 655;
		private const int OPTIONS_STORE_EMAIL_BODIES = 656;
		private const int OPTIONS_CHECK_PLUGIN = 657;
		private const int OPTIONS_SHOW_PLUGIN_PROPERTY_PAGE = 658;
		private const int OPTIONS_GET_PLUGIN_INFO = 659;
		private const int IS_DEBUG_BUILD = 660;
		private const int GET_NEXT_4TH_TAB = 661;
		private const int ADD_4TH_TAB = 662;
		private const int REMOVE_4TH_TAB = 663;
		private const int UPDATE_PROG_DOWNLOAD = 664;
		private const int UPDATE_PROG_CANCEL_CLICK = 665;
		private const int VIEW_THIS_FILE = 666;
		private const int DO_FOREGROUND_AND_ICONIC_CHECKS = 667;
		private const int SET_CPU_PRIORITY = 668;
		private const int REGISTER_PSA_HANDLER = 669;
		private const int GET_NEXT_PSA_ITEMNUM = 670;
		private const int STEP_PROGRESS_DIALOG = 671;
		private const int GET_FILE_ITEM_PATH = 672;
		private const int GET_FILE_ITEM_NAME = 673;
		private const int FILE_ITEM_IS_FOLDER = 674;
		private const int BROWSER_SEARCH_PREPARE = 675;
		private const int GET_FACETS = 676;
		private const int GET_DATE_RANGES = 677;
		private const int GET_COLUMN_SEARCH_RESULT_COUNT = 678;
		private const int PSEUDO_CONTACT_LOOKUP = 679;
		private const int PSEUDO_CONTACT_ACTION = 680;
		private const int GET_NEXT_SEARCH_FACET = 681;
		private const int COPY_SELECTED_ROWS_TO_CLIPBOARD = 682;
		private const int GET_FIELD_STRING = 683;
		private const int SET_FIELD_STRING = 684;
		private const int MAYBE_SHOW_LOTUS_SCANNER_PAUSED_MSG = 685;
		private const int RELEASE_ITEMLIST = 686;
		private const int RESET_ITEMNUM_ITERATOR = 687;
		private const int SET_PSA_HANDLER_OPTIONS = 688;
		private const int GET_GLOBAL_TAG_LIST = 689;
		private const int OPTIONS_GET_MORE_INDEX_SETTINGS = 690;
		private const int IS_REMOTE_DATA_SOURCE = 691;
		private const int FIND_COLUMN_BY_NAME = 692;
		private const int GET_SERVER_LOGIN_INFO = 693;
		private const int GET_HASHABLE_FIELD_STRINGS = 694;
		/// <summary>
		/// This is followed at the next number by its GET_NEXT_ counterpart, 695 and 696, in the
		/// same adjacent pattern as the status-pane pairs near 118.
		/// </summary>
		private const int BEGIN_DB_ITEM_ITERATION = 695;
		private const int GET_NEXT_DB_ITEM = 696;
		private const int ERASE_INDEX = 697;
		private const int SET_SCANNER_THREAD_ENABLED = 698;
		private const int GET_REPORT_TERMS = 699;
		private const int GET_REPORT_PREVIEW_VALUES = 700;
		private const int GET_REPORT_DOCTYPE_VALUES = 701;
		private const int GET_FIRST_SELECTION = 702;
		private const int GET_NEXT_SELECTION = 703;
		private const int IS_FILE_TREE_NODE_PATH_EXTERNAL = 704;
		private const int GET_HIDDEN_EXTERNAL_DRIVES = 705;
		private const int LOAD_TAG_SEARCH = 706;
		private const int GET_SEARCH_NODE_VALUE_BY_TAG_ID = 707;
		private const int GET_LOTUS_DATABASE_POINTER = 708;
		private const int FREE_LOTUS_DATABASE_POINTER = 709;
		private const int CURRENT_SEARCH_IS_PLUGIN_SEARCH = 710;
		private const int GET_TAB_SOURCE_ID = 711;
		private const int BEGIN_NONEMPTY_FIELD_ITEM_ITERATION = 712;
		private const int CURRENT_SEARCH_IS_LOCAL_ALLDB = 713;
		private const int CURRENT_SEARCH_IS_SIMULATING_SERVER_SEARCH = 714;
		private const int IS_SERVER_SEARCH_FEATURE_ENABLED = 715;
		private const int GET_CONNECTORS_FOR_SEARCH = 716;
		private const int GET_BASE_REG_NAME = 717;
		private const int GET_X1_EMAIL_SIGNATURE = 718;
		private const int SET_X1_EMAIL_SIGNATURE = 719;
		private const int GET_KEYBOARD_REPEAT_RATE = 720;
		private const int GET_CURRENT_TAB = 721;
		private const int IS_SINGLE_REMOTE_ITEM = 723;
		private const int GET_SINGLE_REMOTE_ITEMNUM = 724;
		private const int EXPORT_METADATA = 725;
		private const int KEYDOWN_EVENTS_ARE_QUEUED = 726;
		/// <summary>
		/// The acquire and release identifiers are adjacent, 727 and 728, and are separate values.
		/// Nothing in this file pairs the calls made with them.
		/// </summary>
		private const int ACQUIRE_DB_ACCESS_LOCK = 727;
		private const int RELEASE_DB_ACCESS_LOCK = 728;
		private const int GET_LIST_PANE_ITEMNUM_VALUE = 729;
		private const int ITEMNUM_IS_CACHED = 730;
		private const int PREPARE_FOR_HIGHLIGHTING = 731;
		private const int HANDLE_POSSIBLE_DRAG_DROP = 732;
		private const int LIST_PANE_ITEM_IS_SELECTED = 733;
		private const int LIST_PANE_SCROLL_HELPER = 734;
		private const int DESTROY_BROWSER_SEARCH_HELPER = 735;
		private const int ENSURE_LISTPANE_ITEMNUMS_ARRAY_LENGTH = 736;
		private const int SET_LISTPANE_ITEMNUM = 737;
		private const int LISTPANE_PERFORM_CURRENT_SEARCH_AGAIN = 738;
		private const int CREATE_DATA_SOURCE_ITEM_NUM = 739;
		private const int FREE_DATA_SOURCE_ITEM_NUM = 740;
		private const int GET_DATA_SOURCE_ITEM_NUM_VALUE = 741;
		private const int SET_DATA_SOURCE_ITEM_NUM_VALUE = 742;
		private const int SET_DATA_SOURCE_ITEM_NUM = 743;
		private const int GET_DATA_SOURCE_ITEM_NUM_DATA_SOURCE = 744;
		private const int PERFORM_CURRENT_SEARCH = 745;
		private const int SET_LIST_PANE_SELECTED_RANGE = 746;
		private const int GET_LIST_PANE_ROW = 747;
		private const int GET_ITEM_LIST_COUNT = 748;
		private const int SELECT_LIST_PANE_ROW = 749;
		/// <summary>
		/// 750 is the largest value in the table. Adding identifiers above it keeps the declaration
		/// order ascending, which keeps duplicates easy to spot.
		/// </summary>
		private const int DO_DISABLE_LOTUS_AUTO_SIGN_IN = 750;


		// Method stub declarations
		///////////////////////////////////////////////////////////////////////
		[DllImport( "x1lib.dll" )]
		static extern int GetAPIVersion();

		/// <summary>
		/// Every stub here uses the default DllImport settings: the platform default calling
		/// convention, no SetLastError capture, and no explicit entry-point name, so the export is
		/// looked up by the method's own name. The library is loaded on the first call to any stub.
		/// A missing DLL raises DllNotFoundException at that call. A missing export raises
		/// EntryPointNotFoundException only when its stub is first called.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern void RegisterUICallbacks( [MarshalAs( UnmanagedType.FunctionPtr )] SetUIStringDelegate p1,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodNoArgsDelegate p2,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodOneArgDelegate p3,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodTwoArgsDelegate p4,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodThreeArgsDelegate p5,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodFourArgsDelegate p6,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodFiveArgsDelegate p7,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodSixArgsDelegate p8,
												[MarshalAs( UnmanagedType.FunctionPtr )] UIMethodSevenArgsDelegate p9);

		/// <summary>
		/// Both arguments are native-sized integers passed unchanged, so no string marshaling or
		/// character-set conversion happens at this boundary, and any encoding is up to the caller.
		/// Whatever memory p addresses must stay valid and unmoved until the library is finished
		/// with it.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern void SetLogicString( nint handle, nint p );

		/// <summary>
		/// This passes only the identifier and returns the library's int as is. Because
		/// SetLastError is not requested, Marshal.GetLastWin32Error does not reliably reflect an
		/// error from this call.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodNoArgs( int id );

		/// <summary>
		/// nint is 32 bits in a 32-bit process and 64 bits in a 64-bit one, so an argument can
		/// carry a pointer or handle at full width. The int return is 32 bits on both, so a 64-bit
		/// pointer cannot fit in the return value.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodOneArg( int id, nint arg1 );

		/// <summary>
		/// Arguments go by value in declaration order. The identifier comes first in every variant,
		/// and the variants differ only in how many nint parameters follow, from none up to six.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodTwoArgs( int id, nint arg1, nint arg2 );

		/// <summary>
		/// Values narrower than a pointer must be widened to nint before the call, for example
		/// (nint)1. A negative int sign-extends, so -1 becomes all bits set at either width. A bool
		/// has no implicit conversion to nint and needs an explicit mapping such as b ? 1 : 0.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodThreeArgs( int id, nint arg1, nint arg2, nint arg3 );

		/// <summary>
		/// Passing the address of managed memory requires pinning it, with a fixed block or
		/// GCHandle.Alloc with GCHandleType.Pinned, for the length of the call. If the library
		/// keeps the address, it must stay pinned for as long as the library holds it, or a
		/// collection may move the object out from under it.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodFourArgs( int id, nint arg1, nint arg2, nint arg3, nint arg4 );

		/// <summary>
		/// Arguments the library does not read still have to be supplied. Passing 0, which is
		/// nint.Zero, is the neutral choice when an identifier needs fewer slots than the chosen
		/// variant has.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodFiveArgs( int id, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5 );

		/// <summary>
		/// Six trailing arguments is the widest form in this direction. An identifier that needs
		/// more values has to receive them through memory that one argument points at.
		/// </summary>
		[DllImport( "x1lib.dll" )]
		static extern int LogicMethodSixArgs( int id, nint arg1, nint arg2, nint arg3, nint arg4, nint arg5, nint arg6 );

		/// <summary>
		/// These are static, so each reference lives as long as the type and is shared by every
		/// ToLogic instance rather than held per object. Assigning a new delegate to a field drops
		/// the old reference. Once the old delegate is collected, a pointer the library still kept
		/// from it must no longer be called.
		/// </summary>
		static SetUIStringDelegate p1;
		/// <summary>
		/// This has the same type as the second RegisterUICallbacks parameter. Keeping a delegate
		/// here rather than in a local is what keeps a function pointer made from it valid after
		/// registration returns.
		/// </summary>
		static UIMethodNoArgsDelegate p2;
		static UIMethodOneArgDelegate p3;
		static UIMethodTwoArgsDelegate p4;
		/// <summary>
		/// This matches the fifth registration parameter, three arguments. The types differ by
		/// arity, so the compiler rejects a delegate put in the wrong slot. Registering the same
		/// field's value keeps the pointer the library holds tied to a live object.
		/// </summary>
		static UIMethodThreeArgsDelegate p5;
		static UIMethodFourArgsDelegate p6;
		static UIMethodFiveArgsDelegate p7;
		static UIMethodSixArgsDelegate p8;
		/// <summary>
		/// This matches the ninth and last registration parameter. Together the nine fields cover
		/// every delegate RegisterUICallbacks accepts, so none of the pointers handed to the
		/// library has to depend on a short-lived reference.
		/// </summary>
		static UIMethodSevenArgsDelegate p9;

	}
}
