/*
 * Groups a bookmark string, an mshtml text range, a color and a bold flag.
 */
namespace DALLATIX
{
    class DocumentBookmark
    {
        public string bm;
        public mshtml.IHTMLTxtRange textRange;
        public int oldColor;
        public bool wasBold;
    }
}
