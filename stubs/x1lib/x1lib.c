/*
 * Stand-in for the native engine x1lib.dll that DALLATIX calls through ToLogic.cs (its ten
 * DllImports) and that calls back into FromLogic.cs. It is a plain stand-in: it holds no index
 * and runs no search, so searches find nothing. It answers what the program needs to start:
 * the API version, translated text (the key itself), the data and exe folders, the INI settings
 * (defaults, and values written since start, kept in memory), the paths of the files in its
 * resources folder, crash reports (the UI's crash query dialog asks the user for a description;
 * message, stack and description are printed to stderr, then the process ends), and the start-up
 * layout an engine with no search gives the main window: one empty column header panel, the
 * preview pane folded away, the status pane hidden, and an empty child window for the plug-in
 * views. Every code that hands it a result slot gets the empty string there; every other code
 * does nothing; every call returns 0.
 *
 * Build (the library must be 32-bit like DALLATIX.exe and sit beside it, with the resources
 * folder beside it):
 *   MSVC (x86):   cl /LD x1lib.c /link /DEF:x1lib.def
 *   MinGW (i686): i686-w64-mingw32-gcc -shared -Wall -o x1lib.dll x1lib.c -Wl,--kill-at
 *   Linux:  gcc -shared -fPIC -Wall -Werror -o libx1lib.so x1lib.c
 */
#ifdef _WIN32
#include <windows.h>
#include <direct.h>
#ifdef _MSC_VER
#pragma comment(lib, "user32")
#endif
#define X1EXPORT __declspec(dllexport)
#define X1CALL __stdcall /* the C# default (Winapi); no effect on 64-bit */
#define SEP '\\'
#else
#define _GNU_SOURCE
#include <dlfcn.h>
#include <sys/stat.h>
#define X1EXPORT __attribute__((visibility("default")))
#define X1CALL
#define SEP '/'
#endif
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define API_VERSION 118
#define PATH_LEN 1024

/* codes answered (ToLogic.cs) */
#define GET_RESOURCE_PATH 46
#define WRITE_INI_BOOL 139
#define READ_INI_BOOL 140
#define READ_INI_INTEGER 145
#define WRITE_INI_INTEGER 146
#define READ_INI_STRING 147
#define WRITE_INI_STRING 148
#define GET_TRANSLATED_TEXT 170
#define INIT_HEADERS 250
#define LOAD_UI_STATE 305
#define GET_DATA_PATH 354
#define GET_EXE_PATH 355
#define GET_REQUIRED_IMG_RES_PATH 360
#define GET_TAB_HEADER_PANEL 408
#define SET_TAB_HEADER_PANEL 409
#define INIT_COLUMN_HEADER_PANELS 412
#define HANDLE_CRASH 514
#define CREATE_PLUGIN_VIEW_PARENT_WINDOW 539

/* UI callbacks made (FromLogic.cs) */
#define SET_SPLITTER_ALIGNMENT 51 /* three args */
#define SHOW_STATUS_PANE 147 /* one arg */
#define ENSURE_HEADER_PANEL_VISIBLE 232 /* two args */
#define INIT_TABS_HEADER_PANEL 243 /* one arg */
#define SHOW_CRASH_QUERY_DIALOG 317 /* two args */
#define RESULTS_ONLY 0 /* ViewSplitMode.ResultsOnly */

/* Every code whose ToLogic wrapper passes result slots, with a bit per slot argument (bit 0 is
 * arg1). A slot the engine leaves alone gives back null or the string it held at an earlier
 * call, so these get the empty string. */
static const struct { int code, slots; } slotCodes[] = {
	{41, 0x06}, {46, 0x02}, {78, 0x02}, {91, 0x08}, {116, 0x02}, {118, 0x02}, {119, 0x02},
	{120, 0x04}, {121, 0x02}, {122, 0x01}, {134, 0x02}, {147, 0x08}, {156, 0x10}, {168, 0x01},
	{170, 0x02}, {173, 0x02}, {176, 0x04}, {201, 0x02}, {310, 0x04}, {316, 0x06}, {323, 0x02},
	{325, 0x02}, {329, 0x02}, {343, 0x04}, {354, 0x01}, {355, 0x01}, {360, 0x02}, {363, 0x01},
	{377, 0x02}, {379, 0x02}, {384, 0x02}, {481, 0x02}, {505, 0x04}, {509, 0x02}, {517, 0x06},
	{519, 0x02}, {521, 0x08}, {523, 0x02}, {525, 0x04}, {526, 0x2c}, {527, 0x0e}, {529, 0x04},
	{540, 0x01}, {541, 0x1f}, {548, 0x10}, {549, 0x0b}, {552, 0x04}, {561, 0x02}, {568, 0x18},
	{574, 0x02}, {589, 0x01}, {594, 0x18}, {599, 0x02}, {626, 0x06}, {628, 0x18}, {630, 0x04},
	{638, 0x03}, {645, 0x01}, {649, 0x10}, {650, 0x02}, {657, 0x0e}, {659, 0x02}, {661, 0x02},
	{662, 0x02}, {672, 0x04}, {673, 0x04}, {675, 0x04}, {676, 0x08}, {677, 0x01}, {679, 0x1c},
	{681, 0x0c}, {683, 0x08}, {689, 0x01}, {693, 0x1e}, {694, 0x02}, {699, 0x02}, {700, 0x10},
	{701, 0x02}, {705, 0x01}, {707, 0x04}, {716, 0x02}, {717, 0x01}, {718, 0x01}
};

typedef void (X1CALL *SetUIStringFn)(intptr_t handle, intptr_t p, int length);
typedef int (X1CALL *UIMethod1)(int id, intptr_t a1);
typedef int (X1CALL *UIMethod2)(int id, intptr_t a1, intptr_t a2);
typedef int (X1CALL *UIMethod3)(int id, intptr_t a1, intptr_t a2, intptr_t a3);
typedef void (X1CALL *UICallback)(void); /* the other UIMethods: kept, never called */

static SetUIStringFn setUIString;
static UIMethod1 uiMethod1;
static UIMethod2 uiMethod2;
static UIMethod3 uiMethod3;
static UICallback uiMethods[5];

/* The one search tab's column header panel (the UI's handle). */
static intptr_t tabHeaderPanel;

/* The user's description of a crash; its address is the handle the UI answers on. */
static char crashDescription[4096];

/* ---- answers into UI string slots ---- */

/* An ANSI or UTF-8 slot. */
static void answer(intptr_t slot, const char *s)
{
	if (setUIString)
		setUIString(slot, (intptr_t)s, (int)strlen(s));
}

/* A UTF-16 slot; s is in the narrow encoding of the system's file APIs. */
static void answerWide(intptr_t slot, const char *s)
{
	uint16_t w[PATH_LEN + 1];
	int n = 0;
#ifdef _WIN32
	n = MultiByteToWideChar(CP_ACP, 0, s, -1, (wchar_t *)w, PATH_LEN) - 1;
	if (n < 0)
		n = 0;
#else
	const unsigned char *u = (const unsigned char *)s;
	while (*u && n < PATH_LEN - 1) { /* UTF-8 to UTF-16 */
		unsigned c = *u++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= more ? 0x3F >> more : 0xFF;
		for (; more > 0 && (*u & 0xC0) == 0x80; more--)
			c = (c << 6) | (*u++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			w[n++] = (uint16_t)(0xD800 | (c >> 10));
			w[n++] = (uint16_t)(0xDC00 | (c & 0x3FF));
		} else
			w[n++] = (uint16_t)c;
	}
#endif
	w[n] = 0;
	if (setUIString)
		setUIString(slot, (intptr_t)w, n * 2);
}

/* The empty string, read right by every slot kind (two zero bytes, length 0). */
static void answerEmpty(intptr_t slot)
{
	static const uint16_t none = 0;
	if (setUIString)
		setUIString(slot, (intptr_t)&none, 0);
}

/* ---- folders ---- */

static char libDir[PATH_LEN];  /* the folder this library is in */
static char dataDir[PATH_LEN];

static const char *LibDir(void)
{
	char *end;
	if (libDir[0])
		return libDir;
#ifdef _WIN32
	{
		HMODULE self = NULL;
		GetModuleHandleExA(GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS |
						   GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, (LPCSTR)libDir, &self);
		GetModuleFileNameA(self, libDir, PATH_LEN);
	}
	end = strrchr(libDir, '\\');
#else
	{
		Dl_info info;
		char *real = dladdr(libDir, &info) ? realpath(info.dli_fname, NULL) : NULL;
		snprintf(libDir, PATH_LEN, "%s", real ? real : ".");
		free(real);
	}
	end = strrchr(libDir, '/');
#endif
	if (end)
		*end = 0;
	return libDir;
}

/* X1LIB_DATA_PATH if set, else BELDAFEN under the user's application data (Windows) or
 * .beldafen under the home folder; made when missing. */
static const char *DataDir(void)
{
	const char *env = getenv("X1LIB_DATA_PATH");
	if (dataDir[0])
		return dataDir;
	if (env && *env)
		snprintf(dataDir, PATH_LEN, "%s", env);
#ifdef _WIN32
	else
		snprintf(dataDir, PATH_LEN, "%s\\BELDAFEN", getenv("APPDATA") ? getenv("APPDATA") : ".");
	_mkdir(dataDir);
#else
	else
		snprintf(dataDir, PATH_LEN, "%s/.beldafen", getenv("HOME") ? getenv("HOME") : ".");
	mkdir(dataDir, 0700);
#endif
	return dataDir;
}

/* <library folder>/resources/<sub><name>; the name's backslashes become this system's
 * separator. Returns whether the file is there. */
static int ResourcePath(char *path, const char *sub, const char *name)
{
	FILE *f;
	char *p;
	snprintf(path, PATH_LEN, "%s%cresources%c%s%s", LibDir(), SEP, SEP, sub, name ? name : "");
	for (p = path; *p; p++)
		if (*p == '\\' || *p == '/')
			*p = SEP;
	f = fopen(path, "rb");
	if (f)
		fclose(f);
	return f != NULL;
}

/* ---- INI settings, in memory ---- */

struct IniValue {
	struct IniValue *next;
	char *section, *name, *value;
};
static struct IniValue *iniValues;

static char *Copy(const char *s)
{
	char *c = malloc(strlen(s) + 1);
	return c ? strcpy(c, s) : NULL;
}

/* INI names ignore case. */
static int Same(const char *a, const char *b)
{
	while (*a && tolower((unsigned char)*a) == tolower((unsigned char)*b))
		a++, b++;
	return tolower((unsigned char)*a) == tolower((unsigned char)*b);
}

static struct IniValue *FindIni(intptr_t section, intptr_t name)
{
	struct IniValue *v;
	for (v = iniValues; v; v = v->next)
		if (Same(v->section, section ? (const char *)section : "") &&
			Same(v->name, name ? (const char *)name : ""))
			return v;
	return NULL;
}

static void WriteIni(intptr_t section, intptr_t name, const char *value)
{
	struct IniValue *v = FindIni(section, name);
	char *c = Copy(value);
	if (!c)
		return;
	if (!v) {
		v = calloc(1, sizeof *v);
		if (!v || !(v->section = Copy(section ? (const char *)section : "")) ||
			!(v->name = Copy(name ? (const char *)name : ""))) {
			free(c);
			return; /* out of memory: the value is not kept */
		}
		v->next = iniValues;
		iniValues = v;
	}
	free(v->value);
	v->value = c;
}

/* ---- the logic calls ---- */

static int Logic(int id, intptr_t *a)
{
	char path[PATH_LEN];
	struct IniValue *v;
	size_t i;
	int bit;

	switch (id) {
	case GET_TRANSLATED_TEXT: /* a1 key, a2 slot: no translations, so the key itself */
		answer(a[1], a[0] ? (const char *)a[0] : "");
		return 0;
	case GET_DATA_PATH: /* a1 UTF-16 slot */
		answerWide(a[0], DataDir());
		return 0;
	case GET_EXE_PATH: /* the library sits beside DALLATIX.exe */
		answerWide(a[0], LibDir());
		return 0;
	case GET_RESOURCE_PATH: /* a1 name, a2 slot, a3 bool*: found */
		*(unsigned char *)a[2] = (unsigned char)ResourcePath(path, "", (const char *)a[0]);
		answer(a[1], path);
		return 0;
	case GET_REQUIRED_IMG_RES_PATH: /* a1 name, a2 slot */
		ResourcePath(path, "images\\", (const char *)a[0]);
		answer(a[1], path);
		return 0;
	case READ_INI_BOOL: /* a1 section, a2 name, a3 default, a5 bool* */
		v = FindIni(a[0], a[1]);
		*(unsigned char *)a[4] = v ? atoi(v->value) != 0 : a[2] != 0;
		return 0;
	case READ_INI_INTEGER: /* a1 section, a2 name, a3 default, a4 int* */
		v = FindIni(a[0], a[1]);
		*(int *)a[3] = v ? atoi(v->value) : (int)a[2];
		return 0;
	case READ_INI_STRING: /* a1 section, a2 name, a3 default, a4 slot */
		v = FindIni(a[0], a[1]);
		answer(a[3], v ? v->value : a[2] ? (const char *)a[2] : "");
		return 0;
	case WRITE_INI_BOOL: /* a1 section, a2 name, a3 value */
		WriteIni(a[0], a[1], a[2] ? "1" : "0");
		return 0;
	case WRITE_INI_INTEGER:
		snprintf(path, sizeof path, "%d", (int)a[2]);
		WriteIni(a[0], a[1], path);
		return 0;
	case WRITE_INI_STRING:
		WriteIni(a[0], a[1], a[2] ? (const char *)a[2] : "");
		return 0;
	case INIT_HEADERS: /* the list needs a visible header panel before it is first sized */
		uiMethod1(INIT_TABS_HEADER_PANEL, 0);
		return 0;
	case GET_TAB_HEADER_PANEL: /* a1 tab, a2 IntPtr* */
		*(intptr_t *)a[1] = tabHeaderPanel;
		return 0;
	case SET_TAB_HEADER_PANEL: /* a1 tab, a2 panel */
		tabHeaderPanel = a[1];
		return 0;
	case INIT_COLUMN_HEADER_PANELS: /* a1 tab; the panel has no columns */
		uiMethod2(ENSURE_HEADER_PANEL_VISIBLE, tabHeaderPanel, 1);
		return 0;
	case LOAD_UI_STATE: /* no saved layout: the results alone, no sizes */
		uiMethod3(SET_SPLITTER_ALIGNMENT, RESULTS_ONLY, -1, -1);
		uiMethod1(SHOW_STATUS_PANE, 0);
		return 0;
	case CREATE_PLUGIN_VIEW_PARENT_WINDOW: /* a1 parent window, a2 HWND*: WPF's HwndHost needs one */
#ifdef _WIN32
		*(HWND *)a[1] = CreateWindowExA(0, "STATIC", "", WS_CHILD | WS_VISIBLE, 0, 0, 0, 0,
										(HWND)a[0], NULL, GetModuleHandleA(NULL), NULL);
#endif
		return 0;
	case HANDLE_CRASH: /* a1 message, a2 stack; the UI asks the user what happened */
		uiMethod2(SHOW_CRASH_QUERY_DIALOG, a[0], (intptr_t)crashDescription);
		fprintf(stderr, "%s\n%s\n%s\n", a[0] ? (const char *)a[0] : "", a[1] ? (const char *)a[1] : "",
				crashDescription);
		fflush(stderr);
		exit(1);
	}

	for (i = 0; i < sizeof slotCodes / sizeof slotCodes[0]; i++)
		if (slotCodes[i].code == id)
			for (bit = 0; bit < 6; bit++)
				if (slotCodes[i].slots & (1 << bit))
					answerEmpty(a[bit]);
	return 0;
}

/* ---- the ten exports ---- */

X1EXPORT int X1CALL GetAPIVersion(void)
{
	return API_VERSION;
}

X1EXPORT void X1CALL RegisterUICallbacks(SetUIStringFn p1, UICallback p2, UIMethod1 p3,
	UIMethod2 p4, UIMethod3 p5, UICallback p6, UICallback p7, UICallback p8, UICallback p9)
{
	setUIString = p1;
	uiMethods[0] = p2;
	uiMethod1 = p3;
	uiMethod2 = p4;
	uiMethod3 = p5;
	uiMethods[1] = p6;
	uiMethods[2] = p7;
	uiMethods[3] = p8;
	uiMethods[4] = p9;
}

/* The UI's answer to a string the engine asked for: the crash description. The UI frees p
 * when this returns, so it is copied. */
X1EXPORT void X1CALL SetLogicString(intptr_t handle, intptr_t p)
{
	if (handle == (intptr_t)crashDescription && p)
		snprintf(crashDescription, sizeof crashDescription, "%s", (const char *)p);
}

X1EXPORT int X1CALL LogicMethodNoArgs(int id)
{
	intptr_t a[6] = {0};
	return Logic(id, a);
}

X1EXPORT int X1CALL LogicMethodOneArg(int id, intptr_t a1)
{
	intptr_t a[6] = {a1};
	return Logic(id, a);
}

X1EXPORT int X1CALL LogicMethodTwoArgs(int id, intptr_t a1, intptr_t a2)
{
	intptr_t a[6] = {a1, a2};
	return Logic(id, a);
}

X1EXPORT int X1CALL LogicMethodThreeArgs(int id, intptr_t a1, intptr_t a2, intptr_t a3)
{
	intptr_t a[6] = {a1, a2, a3};
	return Logic(id, a);
}

X1EXPORT int X1CALL LogicMethodFourArgs(int id, intptr_t a1, intptr_t a2, intptr_t a3, intptr_t a4)
{
	intptr_t a[6] = {a1, a2, a3, a4};
	return Logic(id, a);
}

X1EXPORT int X1CALL LogicMethodFiveArgs(int id, intptr_t a1, intptr_t a2, intptr_t a3, intptr_t a4,
	intptr_t a5)
{
	intptr_t a[6] = {a1, a2, a3, a4, a5};
	return Logic(id, a);
}

X1EXPORT int X1CALL LogicMethodSixArgs(int id, intptr_t a1, intptr_t a2, intptr_t a3, intptr_t a4,
	intptr_t a5, intptr_t a6)
{
	intptr_t a[6] = {a1, a2, a3, a4, a5, a6};
	return Logic(id, a);
}
