// Stand-in for the WinForms wrapper of the document viewer ActiveX (namespace AxOUTSIDEXLib): a
// plain control that keeps its property values and holds the viewed file's text in memory.
// ViewFile reads the file (itself, or through the Open/Read/Close events for spec type 13) and
// raises FileChange; raw text, annotations, selection, search and scrolling work on that text.
// Nothing is rendered or printed. Write, Seek, Tell, GetInfo, RawTextEvent and ViewThisFile are
// never raised: the file is read once from start to end, and plain text holds no links to follow.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using OUTSIDEXLib;

namespace AxOUTSIDEXLib
{
    public delegate void _Doixctrl_OpenEventHandler(object sender, _Doixctrl_OpenEvent e);
    public delegate void _Doixctrl_CloseEventHandler(object sender, _Doixctrl_CloseEvent e);
    public delegate void _Doixctrl_ReadEventHandler(object sender, _Doixctrl_ReadEvent e);
    public delegate void _Doixctrl_WriteEventHandler(object sender, _Doixctrl_WriteEvent e);
    public delegate void _Doixctrl_SeekEventHandler(object sender, _Doixctrl_SeekEvent e);
    public delegate void _Doixctrl_TellEventHandler(object sender, _Doixctrl_TellEvent e);
    public delegate void _Doixctrl_GetInfoEventHandler(object sender, _Doixctrl_GetInfoEvent e);
    public delegate void _Doixctrl_FileChangeEventHandler(object sender, _Doixctrl_FileChangeEvent e);
    public delegate void _Doixctrl_RawTextEventEventHandler(object sender, _Doixctrl_RawTextEventEvent e);
    public delegate void _Doixctrl_KeydownEventHandler(object sender, _Doixctrl_KeydownEvent e);
    public delegate void _Doixctrl_ViewThisFileEventHandler(object sender, _Doixctrl_ViewThisFileEvent e);

    // pResult starts as -1 (unknown error), so an IO event nobody answers fails.
    public class _Doixctrl_OpenEvent { public object fileSpec; public object pvarFile; public int pResult = -1; public _Doixctrl_OpenEvent(object fileSpec) { this.fileSpec = fileSpec; } }
    public class _Doixctrl_CloseEvent { public int pResult = -1; }
    public class _Doixctrl_ReadEvent { public int size; public int pCount; public object pData; public int pResult = -1; public _Doixctrl_ReadEvent(int size) { this.size = size; } }
    public class _Doixctrl_WriteEvent { public int pResult = -1; }
    public class _Doixctrl_SeekEvent { public int from; public int offset; public int pResult = -1; }
    public class _Doixctrl_TellEvent { public int pOffset; public int pResult = -1; }
    public class _Doixctrl_GetInfoEvent { public int infoId; public object pInfo; public int pResult = -1; }
    public class _Doixctrl_GenSecondEvent { public string fileName; public object fileSpec; public int specType; public object pvarData; public int pResult = -1; }
    public class _Doixctrl_FileChangeEvent { public int bOpen; public _Doixctrl_FileChangeEvent(int bOpen) { this.bOpen = bOpen; } }
    public class _Doixctrl_RawTextEventEvent { public int offset; public _Doixctrl_RawTextEventEvent(int offset) { this.offset = offset; } }
    public class _Doixctrl_KeydownEvent { public int lVKey; public _Doixctrl_KeydownEvent(int lVKey) { this.lVKey = lVKey; } }
    public class _Doixctrl_ViewThisFileEvent { public object fileSpec; public short iReturn; }

    public class Axoixctrl : Control, ISupportInitialize
    {
        const int SpecTypeRedirect = 13;
        const int ChunkSize = 4096;

        string file;
        string docText = "";
        readonly List<(int tag, short style, int start, int end)> annotations = new List<(int, short, int, int)>();
        readonly Dictionary<int, uint> hiliteColors = new Dictionary<int, uint>();
        int anchor, end, top, left;
        string searchText;

        public event _Doixctrl_OpenEventHandler Open;
        public event _Doixctrl_CloseEventHandler Close;
        public event _Doixctrl_ReadEventHandler Read;
        public event _Doixctrl_WriteEventHandler Write;
        public event _Doixctrl_SeekEventHandler Seek;
        public event _Doixctrl_TellEventHandler Tell;
        public event _Doixctrl_GetInfoEventHandler GetInfo;
        public event _Doixctrl_FileChangeEventHandler FileChange;
        public event EventHandler ReadAheadDone;
        public event EventHandler Error;
        public event _Doixctrl_RawTextEventEventHandler RawTextEvent;
        public event _Doixctrl_KeydownEventHandler KeydownEvent;
        public event _Doixctrl_ViewThisFileEventHandler ViewThisFile;

        public int SystemUnicode { get; set; }
        public int BMPPrintBorder { get; set; }
        public int VECFitMode { get; set; }
        public int VECPrintBorder { get; set; }
        public int ErrorShowMsg { get; set; }
        public int ToClipboard { get; set; }
        public int FallbackFormat { get; set; }
        public int HScrollbar { get; set; }
        public short BMPFitMode { get; set; }
        public short BMPRotation { get; set; }
        public short WPDisplayMode { get; set; }
        public short WPFitMode { get; set; }
        public int WPWrapToWindow { get; set; }
        public int SSDraftMode { get; set; }
        public object AnnotationStartPos { get; private set; }
        public int AnnotationDataType { get; private set; }
        public object SelectionAnchor { set { anchor = Count(value); } }
        public object SelectionEnd { set { end = Count(value); } }
        public int RawTextOffset { get; private set; }
        public string RawTextString { get; private set; }

        public void BeginInit() { }
        public void EndInit() { }

        // Returns 1 when the file was read, else raises Error and returns 0.
        public int ViewFile(bool option1, string fileSpec, int specType, short fallbackFormat, bool option2, string option3, bool option4, object data)
        {
            Clear();
            byte[] bytes;
            try
            {
                bytes = specType == SpecTypeRedirect ? ReadThroughEvents(fileSpec) : File.ReadAllBytes(fileSpec);
            }
            catch (Exception)
            {
                bytes = null;
            }
            if (bytes == null)
            {
                Error?.Invoke(this, EventArgs.Empty);
                return 0;
            }
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.Default, true))
                docText = reader.ReadToEnd();
            file = fileSpec;
            FileChange?.Invoke(this, new _Doixctrl_FileChangeEvent(1));
            ReadAheadDone?.Invoke(this, EventArgs.Empty);
            return 1;
        }

        byte[] ReadThroughEvents(string fileSpec)
        {
            var open = new _Doixctrl_OpenEvent(fileSpec);
            Open?.Invoke(this, open);
            if (open.pResult != 0)
                return null;
            var data = new MemoryStream();
            _Doixctrl_ReadEvent read;
            do
            {
                read = new _Doixctrl_ReadEvent(ChunkSize);
                Read?.Invoke(this, read);
                if (read.pResult == 0 && read.pCount > 0)
                    data.Write((byte[])read.pData, 0, read.pCount);
            } while (read.pResult == 0 && read.pCount > 0);
            Close?.Invoke(this, new _Doixctrl_CloseEvent());
            return read.pResult == 0 ? data.ToArray() : null;
        }

        public void Clear()
        {
            bool wasOpen = file != null;
            file = null;
            docText = "";
            annotations.Clear();
            anchor = end = top = left = 0;
            if (wasOpen)
                FileChange?.Invoke(this, new _Doixctrl_FileChangeEvent(0));
        }

        // Nothing is rendered: printing and page drawing have nothing to put out.
        public void PrintOI(int a, int b, int c, int d) { }
        public int InitDrawPage() { return file != null ? 1 : 0; }
        public void DrawPageEx(int a, int b, int c, int d, int e, int f, int g, int h, int i, int j, int hdc, int k) { }
        public void DeinitDrawPage() { }

        // Scroll codes: 1 top, 2 bottom, 3 line up, 4 line down, 5 page up, 6 page down, 7 to position.
        public void VScroll(int code, int position) { top = Scroll(top, code, position, docText.Count(c => c == '\n')); }
        public void HScroll(int code, int position) { left = Scroll(left, code, position, docText.Split('\n').Max(l => l.Length)); }

        int Scroll(int at, int code, int position, int max)
        {
            int page = Math.Max(1, ClientSize.Height / Font.Height);
            switch (code)
            {
                case 1: at = 0; break;
                case 2: at = max; break;
                case 3: at--; break;
                case 4: at++; break;
                case 5: at -= page; break;
                case 6: at += page; break;
                case 7: at = position; break;
            }
            return Math.Max(0, Math.Min(at, max));
        }

        // Returns 1 and sets RawTextOffset/RawTextString to the chunk of text at position, or 0 past the end.
        public int GetRawText(int position)
        {
            if (position < 0 || position >= docText.Length)
                return 0;
            RawTextOffset = position;
            RawTextString = docText.Substring(position, Math.Min(ChunkSize, docText.Length - position));
            return 1;
        }

        public void HiliteStyle(int style, int a, int b, uint color, int c) { hiliteColors[style] = color; }

        public void AddAnnotationHilite(int tag, short style, int a, int b, int c, int d, object start, object end)
        {
            annotations.Add((tag, style, Count(start), Count(end)));
        }

        public void ClearAnnotations(int firstTag, int lastTag)
        {
            annotations.RemoveAll(a => a.tag >= firstTag && a.tag <= lastTag);
        }

        // Direction 2 finds the nearest annotation starting before from, any other the nearest one
        // starting after it; with no position in from, the last or first of all. All annotations
        // here are highlights, data type 0.
        public int FindAnnotation(short direction, int a, int b, object from)
        {
            bool back = direction == 2;
            var pos = from as OixPosClass;
            int found = -1;
            foreach (var annotation in annotations)
            {
                int start = annotation.start;
                if (pos != null && (back ? start >= pos.count : start <= pos.count))
                    continue;
                if (found < 0 || (back ? start > found : start < found))
                    found = start;
            }
            if (found < 0)
                return 0;
            AnnotationStartPos = new OixPosClass { count = found };
            AnnotationDataType = 0;
            return 1;
        }

        static int Count(object position) { return ((OixPosClass)position).count; }

        public void CopyPosition(object to, object from) { ((OixPosClass)to).count = Count(from); }
        public int ComparePositions(object first, object second) { return Count(first).CompareTo(Count(second)); }
        public int GetActualCount(object position) { return Count(position); }
        public void SetActualCount(object position, int count) { ((OixPosClass)position).count = count; }
        public void DisplayPosition(object position, int how) { top = LineOf(Count(position)); }

        int LineOf(int count) { return docText.Take(count).Count(c => c == '\n'); }

        public void SetPositionToSelection(object anchorPos, object endPos)
        {
            ((OixPosClass)anchorPos).count = anchor;
            ((OixPosClass)endPos).count = end;
        }

        public void SelectAll()
        {
            anchor = 0;
            end = docText.Length;
        }

        public void CopyToClip()
        {
            if (end != anchor)
                Clipboard.SetText(docText.Substring(Math.Min(anchor, end), Math.Abs(end - anchor)));
        }

        public void Search(int a, string text, int b, int c, int d)
        {
            searchText = text;
            SearchNext(0);
        }

        // Selects the next match of the search text after the selection and shows its line.
        public void SearchNext(int a)
        {
            if (string.IsNullOrEmpty(searchText))
                return;
            int at = docText.IndexOf(searchText, Math.Min(end, docText.Length), StringComparison.CurrentCultureIgnoreCase);
            if (at < 0)
                return;
            anchor = at;
            end = at + searchText.Length;
            top = LineOf(at);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            KeydownEvent?.Invoke(this, new _Doixctrl_KeydownEvent((int)e.KeyCode));
            base.OnKeyDown(e);
        }
    }
}
