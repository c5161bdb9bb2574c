/*
 * Sixteen event names numbered in declaration order, from STARTUP at 0 to PSA_EXECUTE at 15, so
 * inserting a member renumbers every member after it.
 */
namespace DALLATIX
{

    public enum PerfEvents
    {
        STARTUP,
        SHUTDOWN,
        NO_IDLE,
        SEARCH_TEXT_CHANGED,
        SEARCH_TREE_NODE_SELECTED,
        TAB_CLICK,
        LISTPANE_CLICK,
        BEGIN_LISTPANE_UPDATE,
        END_LISTPANE_UPDATE,
        REFRESH_LISTPANE,
        PREVIEW_FILE,
        BEGIN_HIGHLIGHTING,
        END_HIGHLIGHTING,
        BROWSER_EVENT,
        STELLENT_EVENT,
        PSA_EXECUTE,
    }

}
