// Stand-in for the IE document object model interop (namespace mshtml): the interfaces and structs
// DALLATIX names, with only the members it calls. Plain interfaces, implemented by nothing here; on
// Windows the real mshtml interop assembly replaces this one, since the code casts
// WebBrowser.Document.DomDocument to them.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLFramesCollection2 frames { get; }
        IHTMLElement body { get; }
        string readyState { get; }
        IHTMLSelectionObject selection { get; }
        IHTMLWindow2 parentWindow { get; }
    }

    public interface IHTMLFramesCollection2
    {
        int length { get; }
        object item(ref object pvarIndex);
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
        IHTMLEventObj @event { get; }
        string status { set; }
        object execScript(string code, string language);
    }

    public interface IHTMLEventObj
    {
        int x { get; }
        int y { get; }
    }

    public interface IHTMLSelectionObject
    {
        object createRange();
    }

    public interface IHTMLElement
    {
    }

    public interface IHTMLBodyElement
    {
        IHTMLTxtRange createTextRange();
    }

    public interface IHTMLTxtRange
    {
        string text { get; }
        int moveStart(string unit, int count);
        int moveEnd(string unit, int count);
        void setEndPoint(string how, IHTMLTxtRange sourceRange);
        int compareEndPoints(string how, IHTMLTxtRange sourceRange);
        bool execCommand(string cmdID, bool showUI, object value);
        object queryCommandValue(string cmdID);
        string getBookmark();
        void scrollIntoView(bool fStart);
        void moveToPoint(int x, int y);
        void select();
    }

    // POINT and RECT as Windows defines them (LONG fields).
    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
