/*
 * Finds search-term matches in an MSHTML document and its frames, highlights them one small step
 * per call, and keeps bookmarks so the changes can be undone or scrolled to. HTMLHighlighter is a
 * state machine driven by repeated Idle calls. Each call runs one handler, and that handler sets
 * the next state. For each document it reads the text in chunks through a single text range and
 * lets ToLogic find the term positions. It then moves the range until its normalized text equals
 * the term, and colors it. HTMLBookmarkInfo keeps the colored ranges sorted by start, so Reset can
 * restore them and ScrollToDocumentBookmark can bring one into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using mshtml;

namespace DALLATIX
{
    /// <summary>
    /// Each instance makes one pass. The state leaves DONE only in the constructor or in
    /// DocumentStep, so once the pass is DONE every later Idle call just returns true; a new pass
    /// needs a new instance.
    /// </summary>
    public class HTMLHighlighter
    {
        /// <summary>
        /// Each value except DONE names the handler Idle runs for it. DONE falls to the default
        /// branch, where Idle reports completion.
        /// </summary>
        private enum HighlightState
        {
            DOCUMENTSTART,
            DOCUMENTGETTEXT,
            DOCUMENTGETTEXTEND,
            DOCUMENTSTEP,
            TERMSTART,
            TERMSTEP,
            POSITIONSTART,
            POSITIONSTEP,
            POSITIONCHECKFIRST,
            FINDPOSITIONFIRST,
            POSITIONCHECKLAST,
            FINDPOSITIONLAST,
            HIGHLIGHT,
            DONE
        }

        /// <summary>
        /// Number of characters the range end is pushed per chunk while reading a document. A move
        /// shorter than this means the end of the document was reached.
        /// </summary>
        const int HH_MAX_GET_TEXT = 50000;
        /// <summary>
        /// Size of the window read ahead of a match's start when looking for the term's text.
        /// </summary>
        const int HH_MAX_FIND_TEXT = 2000;

        /// <summary>
        /// Passed unchanged to every ToLogic call in this class.
        /// </summary>
        private IntPtr helper;   // helper object outside COM
        /// <summary>
        /// Handler to run on the next Idle. Handlers assign it before doing any work, so an
        /// exception caught inside a handler still leaves a defined next state.
        /// </summary>
        private HighlightState state;

        private IHTMLDocument2 parentDoc;
        private HTMLBookmarkInfo bookmarkInfo;
        private bool highlightResults;

        IHTMLDocument2 currDoc;
        IHTMLFramesCollection2 frames;
        /// <summary>
        /// Counts frames already examined. It goes one past frames.length once the parent document
        /// has also been taken, which is how DocumentStep knows the pass is over.
        /// </summary>
        private int frameIndex;
        
        private IHTMLBodyElement body;
        /// <summary>
        /// One range reused and re-positioned by every state. Highlight copies it before storing,
        /// because it keeps moving afterwards.
        /// </summary>
        private IHTMLTxtRange range;
        /// <summary>
        /// Whole text of the current document after BrowserSearchPrepare and LineBreaksToSpaces.
        /// </summary>
        private string text;
        
        private int termIndex;
        private int termColor;
        /// <summary>
        /// Set to 1 in the constructor and never changed, so TermStart always goes on to
        /// POSITIONSTART.
        /// </summary>
        private int termCount;
        
        private int posIndex;
        private int posCount;

        /// <summary>
        /// Start position ToLogic gave for the current match. Character moves on the range are
        /// offset from it by skipedChars.
        /// </summary>
        private int lastStartPos;            
        /// <summary>
        /// Term text for the current position, compared against the normalized range text.
        /// </summary>
        private string targetText;
        /// <summary>
        /// False until FindPositionLast has chosen a direction for adjust on its first call. After
        /// that the direction stays fixed for that match.
        /// </summary>
        private bool dirChange;
        /// <summary>
        /// Signed step for range moves. In the first-position search it holds the offset of the
        /// term inside the read window.
        /// </summary>
        private int adjust;
        /// <summary>
        /// Running offset between positions in text and character moves on the range. It adds up
        /// over all matches of a term and is reset in PositionStart.
        /// </summary>
        private int skipedChars;
        
        /// <summary>
        /// While true, Idle at DOCUMENTSTEP only reports readyForNextDocument and does not advance.
        /// </summary>
        private bool waitDocumentStep;

        public HTMLHighlighter(IntPtr _helper, int _termIndex, IHTMLDocument2 doc, HTMLBookmarkInfo info, bool reset, bool highlight)
        {
            helper = _helper;
            termIndex = _termIndex;
            termCount = 1;
            waitDocumentStep = true;
            parentDoc = doc;
            bookmarkInfo = info;
            highlightResults = highlight;
            
            // Reset must run before Clear. Reset walks the stored ranges to restore their colors,
            // and Clear discards them.
            if (reset && bookmarkInfo != null)
                bookmarkInfo.Reset();

            if (bookmarkInfo != null)
                bookmarkInfo.Clear();
            
            // StopHighlighting sets state to DONE and reads bookmarkInfo when present; state
            // becomes DOCUMENTSTART below only when a document is present.
            StopHighlighting();
            // With no document the instance stays DONE, so the first Idle call returns true.
            if (parentDoc == null)
                return;

            if (bookmarkInfo != null)
            {
                // -1 means no bookmark yet. Add sets both to 0 on the first entry, and
                // StopHighlighting sets CurBookmark to 0 if none were added.
                bookmarkInfo.CurBookmark = -1;
                bookmarkInfo.LastBookmark = -1;
            }

            // Frames are handled before the parent document. With two frames, frameIndex goes 1,
            // 2, then 3 when the parent is taken, and DocumentStep stops at 3.
            frames = parentDoc.frames;
            frameIndex = 0;
            state = HighlightState.DOCUMENTSTART;

            PerfLog.LogEvent(PerfEvents.BEGIN_HIGHLIGHTING, "Begin HTML highlighting");
        }

        #region State Machine Helpers
            
        /// <summary>
        /// A null text becomes empty. A COM failure ends the whole pass but still returns prepared
        /// empty text. Every range read passes through ToLogic.BrowserSearchPrepare, so text and
        /// targetText comparisons use its output.
        /// </summary>
        private string GetRangeText()
        {
            string s;
            try
            {
                s = range.text;
                if (s == null)
                    s = "";
            }
            catch
            {
                StopHighlighting();
                s = "";
            }
            return ToLogic.BrowserSearchPrepare(helper, s);
        }
            
        /// <summary>
        /// Returns the number of characters the start moved. A call taking over one second ends the
        /// pass and returns -1, which callers treat as abort.
        /// </summary>
        private int MoveRangeStartToMax()
        {
            DateTime start = DateTime.Now;
            int result = range.moveStart("character", HH_MAX_GET_TEXT);
            if (DateTime.Now - start > TimeSpan.FromSeconds(1))
            {
                StopHighlighting();
                result = -1;
            }
            return result;
        }
            
        /// <summary>
        /// Same as MoveRangeStartToMax, but for the end: it returns the number of characters moved,
        /// or -1 after a call slower than one second has stopped the pass.
        /// </summary>
        private int MoveRangeEndToMax()
        {
            DateTime start = DateTime.Now;
            int result = range.moveEnd("character", HH_MAX_GET_TEXT);
            if (DateTime.Now - start > TimeSpan.FromSeconds(1))
            {
                StopHighlighting();
                result = -1;
            }
            return result;
        }

        #endregion State Machine Helpers
        
        #region State Machine Implementation
            
        /// <summary>
        /// Calling it again only repeats the DONE state and the log event.
        /// </summary>
        private void StopHighlighting()
        {
            if (bookmarkInfo != null && !bookmarkInfo.HasBookmarks())
                bookmarkInfo.CurBookmark = 0;
            
            state = HighlightState.DONE;
            PerfLog.LogEvent(PerfEvents.END_HIGHLIGHTING, "End HTML highlighting");
        }

        /// <summary>
        /// Takes the next frame at or after frameIndex whose document can be read; frames that
        /// throw are skipped. When the frames run out it takes the parent document. It then reads
        /// the first chunk. For example, 120000 characters give chunks of 50000, 50000 and 20000,
        /// and the short one leads to DOCUMENTGETTEXTEND.
        /// </summary>
        private void DocumentStart()
        {
            currDoc = null;

            if (frames != null && frames.length > 0 && frameIndex < frames.length)
            {
                IHTMLWindow2 frame = null;
                while (currDoc == null && frameIndex < frames.length)
                {
                    try
                    {
                        object v = frameIndex;
                        frame = (IHTMLWindow2)frames.item(ref v);                        
                    }
                    catch
                    {
                        frame = null;
                    }
                    if (frame != null)
                    {
                        try
                        {
                            currDoc = frame.document;
                        }
                        catch
                        {}
                    }
                    ++frameIndex;
                }
            }

            if (currDoc == null)
            {
                currDoc = parentDoc;
                // Pushing frameIndex past frames.length marks the parent document as taken.
                ++frameIndex;
            }

            // Set to DOCUMENTSTEP first, so every early return below moves on to the next document.
            state = HighlightState.DOCUMENTSTEP;

            IHTMLElement el = currDoc.body;
            if (el == null)
                return;

            if (!(el is IHTMLBodyElement))
                return;

            if ((body = (IHTMLBodyElement)el) == null) 
                return;

            if ((range = body.createTextRange()) == null) 
                return;
            
            // move range from 0,0 to end
            range.moveStart("TextEdit", -1);
            // Collapsing the end onto the start leaves an empty range at the document start. The
            // first moveEnd then selects exactly the first chunk.
            range.setEndPoint("EndToStart", range);
            int n = MoveRangeEndToMax();
            if (n == -1) 
                return;
                
            text = GetRangeText();
            
            // A move shorter than HH_MAX_GET_TEXT means the whole document is already in text.
            if (n != HH_MAX_GET_TEXT)
            {
                state = HighlightState.DOCUMENTGETTEXTEND;
                return;
            }
            
            state = HighlightState.DOCUMENTGETTEXT;
        }
        
        private void DocumentStep()
        {
            // Uses <= because frameIndex only exceeds frames.length after the parent document was
            // taken. With no frames, the pass stops after the parent document.
            if (frames != null && frames.length > 0 && frameIndex <= frames.length)
            {
                state = HighlightState.DOCUMENTSTART;
                return;
            }
            StopHighlighting();
        }

        /// <summary>
        /// Turns each run of CR, LF and space characters into one space, so "a\r\n b" becomes "a
        /// b". Tabs and other whitespace are left as they are.
        /// </summary>
        private string LineBreaksToSpaces(string rangeText)
        {
            StringBuilder sb = new StringBuilder(rangeText.Length);
            bool lastSpace = false;
            for (int i=0; i<rangeText.Length; ++i)
            {
                if (rangeText[i] != '\r' &&
                    rangeText[i] != '\n' &&
                    rangeText[i] != ' ')
                {
                    lastSpace = false;
                    sb.Append(rangeText[i]);
                }
                else if (!lastSpace)
                {
                    lastSpace = true;
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Reaches POSITIONSTART only while termCount is positive; otherwise it falls back to
        /// DOCUMENTSTEP.
        /// </summary>
        private void TermStart()
        {
            state = HighlightState.DOCUMENTSTEP;
            if (termCount <= 0)
                return;
            
            termColor = 0;
            state = HighlightState.POSITIONSTART;
        }
        
        /// <summary>
        /// Moves the range forward by one chunk and appends that chunk to text. It stays in this
        /// state until a short move shows the end.
        /// </summary>
        private void DocumentGetText()
        {           
            if (MoveRangeStartToMax() == -1)
                return;
            int n = MoveRangeEndToMax();
            if (n == -1) 
                return;                 

            string addedRangeText = GetRangeText();
            
            // moveStart returning -1 means there is a character before the chunk. If that
            // character is CR, a space is added so words on either side of the chunk boundary are
            // not joined.
            if (addedRangeText.Length > 0  &&
                addedRangeText[0] != ' ' &&
                addedRangeText[0] != '\r' &&
                range.moveStart("character", -1) == -1) //CHECK IF WE NEED TO ADD SPACE
            {
                string prev = GetRangeText();
                if (prev.Length > 0 && prev[0] == '\r')
                    text += ' ';    // newline handled here instead of LineBreaksToSpaces
                // Puts the start back so the range again begins at the new chunk.
                range.moveStart("character", 1);
            }
            
            text += addedRangeText;
            
            if (n != HH_MAX_GET_TEXT)
            {
                state = HighlightState.DOCUMENTGETTEXTEND;
                return;
            }
            
            state = HighlightState.DOCUMENTGETTEXT;
        }
        
        /// <summary>
        /// Only for termIndex 0 does ToLogic get the full text to find positions, and a false
        /// result ends the whole pass.
        /// </summary>
        private void DocumentGetTextEnd()
        {
            text = LineBreaksToSpaces(text);
            int foundPos;
            if ((termIndex == 0) && (!ToLogic.BrowserSearchFindPositions(helper, text, out foundPos)))
            { 
                StopHighlighting();
                return;
            }
            state = HighlightState.TERMSTART;
        }
        
        /// <summary>
        /// After a document's positions are done, the machine pauses at DOCUMENTSTEP until
        /// AllowDocumentStep is called again.
        /// </summary>
        private void TermStep()
        {
            waitDocumentStep = true;
            state = HighlightState.DOCUMENTSTEP;
        }
        
        /// <summary>
        /// Lets the next Idle call at DOCUMENTSTEP move to the next document. TermStep sets the
        /// wait again after each document.
        /// </summary>
        public void AllowDocumentStep()
        {
            waitDocumentStep = false;
        }
        
        private void PositionStart()
        {
            // Default exit: a term that should not be highlighted, or has no positions, skips
            // straight to TERMSTEP.
            state = HighlightState.TERMSTEP;

            if (!ToLogic.BrowserSearchTermShouldHighlight(helper, termIndex, out posCount, out termColor))
                return;
            if (posCount == 0)
                return;

            posIndex = 0;
            lastStartPos = 0;
            skipedChars = 0;
            
            state = HighlightState.POSITIONCHECKFIRST;
        }
        
        /// <summary>
        /// Moves to the next position of the term, or to TERMSTEP after the last one.
        /// </summary>
        private void PositionStep()
        {
            ++posIndex;
            if (posIndex < posCount)
            {
                state = HighlightState.POSITIONCHECKFIRST;
                return;
            }
            state = HighlightState.TERMSTEP;
        }
        
        /// <summary>
        /// Runs only for a position that begins a sub-term; other positions go straight to
        /// POSITIONCHECKLAST. The range is reset to the whole document and its start is placed near
        /// the match. Searching the window then gives: 0 means already aligned, above 0 goes to
        /// FINDPOSITIONFIRST, and -1 skips the position.
        /// </summary>
        private void PositionCheckFirst()
        {
            state = HighlightState.POSITIONCHECKLAST;
            try
            {
                bool b = ToLogic.BrowserSearchIsFirstSubTerm(helper, termIndex, posIndex);                
                if (b)
                {
                    range.moveStart("TextEdit", -1);
                    range.moveEnd("TextEdit", 1);

                    targetText = ToLogic.BrowserSearchGetTerm(helper, termIndex, posIndex, out lastStartPos);
                    // A position of 1 or less leaves the start at the document start. Otherwise
                    // the start moves lastStartPos + skipedChars - 1 characters, so 10 and 3 give
                    // 12.
                    if (lastStartPos > 1)
                        range.moveStart("character", lastStartPos + skipedChars - 1);

                    // the targetText might span more characters than the search text,
                    // so we have to keep requesting them until we get the whole thing
                    if (lastStartPos < text.Length - HH_MAX_FIND_TEXT)
                    {
                        range.setEndPoint("EndToStart", range);
                        range.moveEnd("character", HH_MAX_FIND_TEXT);
                    }

                    string tempText = LineBreaksToSpaces(GetRangeText());
                    tempText = tempText.Substring(0, Math.Min(tempText.Length, HH_MAX_FIND_TEXT));
                    
                    int match = tempText.IndexOf(targetText);                   
                    // A match at 4 sets adjust to 4 and adds 4 to skipedChars, so later matches of
                    // the term start that much further in.
                    if (match > 0)
                    {
                        adjust = match;
                        dirChange = false;
                        state = HighlightState.FINDPOSITIONFIRST;

                        skipedChars += adjust;
                        return;
                    }
                    else if (match < 0)
                            state = HighlightState.POSITIONSTEP;                    
                }
            }
            catch
            {}
        }
        
        /// <summary>
        /// Repeats, one shift per Idle call, until the range text begins with targetText or the
        /// range cannot move the full step. A range shorter than targetText throws in Substring,
        /// and the catch leaves POSITIONCHECKLAST.
        /// </summary>
        private void FindPositionFirst()
        {
            state = HighlightState.POSITIONCHECKLAST;
            try
            {
                string tempText = LineBreaksToSpaces(GetRangeText());
                bool atRight = (targetText == tempText.Substring(0, targetText.Length)); 
                if (!atRight)
                {
                    int movedChars = range.moveStart("character", adjust);
                    if (adjust > 0 || tempText.Length >= 1000)
                        range.moveEnd("character", adjust);
                    
                    if (movedChars != adjust)
                        atRight = true; //can't move more, stop to avoid infinite loop
                    else
                    {
                        tempText = LineBreaksToSpaces(GetRangeText());
                        adjust = tempText.IndexOf(targetText);
                        
                        // The new offset is added to skipedChars so later positions of this term
                        // account for it.
                        skipedChars += adjust;
                        
                        atRight = (adjust == 0);
                    }
                }
                if (! atRight)                    
                    state = HighlightState.FINDPOSITIONFIRST;
            }
            catch
            {}
        }
        
        /// <summary>
        /// Only the last sub-term of a position is highlighted; other positions go to POSITIONSTEP.
        /// The range is collapsed to its start and given ToLogic's length. It is then grown one
        /// character at a time until the prepared text is long enough or the document ends.
        /// </summary>
        private void PositionCheckLast()
        {
            state = HighlightState.POSITIONSTEP;
            adjust = 1;
            
            try
            {
                bool b = ToLogic.BrowserSearchIsLastSubTerm(helper, termIndex, posIndex);
                
                if (b)
                {
                    int rangeLength = ToLogic.BrowserSearchGetRange(helper, termIndex, posIndex, lastStartPos);
                    range.setEndPoint("EndToStart", range);
                    range.moveEnd("character", rangeLength);
                    
                    int moved;
                    while(GetRangeText().Length < rangeLength)
                    {
                        moved = range.moveEnd("character", 1);
                        if (moved != 1)
                            break;
                    } 
                    
                    string tempText = LineBreaksToSpaces(GetRangeText());
                    
                    if (targetText != tempText)
                    {
                        adjust = 1;
                        dirChange = false;
                        state = HighlightState.FINDPOSITIONLAST;                        
                    }
                    else
                        state = HighlightState.HIGHLIGHT;                        
                }                
            }
            catch
            {}
        }
       

        /// <summary>
        /// The first call picks the direction. It shrinks the end when the text and the target
        /// contain neither one the other, or when the text starts with the target but is longer.
        /// Otherwise it grows by one. Target "cat" with "cats" shrinks to "cat", and with "ca"
        /// grows to "cat". One step per call until equal, or until the end cannot move.
        /// </summary>
        private void FindPositionLast()
        {
            state = HighlightState.POSITIONSTEP;
            try
            {
                string tempText = LineBreaksToSpaces(GetRangeText());
                if (tempText.Length == 0)
                {
                    state = HighlightState.POSITIONSTEP;
                    return;
                }

                if (!dirChange)
                { 
                    bool redirect = 
                        ((tempText.IndexOf(targetText) < 0 && targetText.IndexOf(tempText) < 0) 
                            || 
                         (targetText != tempText && tempText.IndexOf(targetText) == 0));

                    if (redirect) 
                       adjust = -1;
                }

                dirChange = true;
                bool atLeftLoc = (targetText == tempText);
                
                if (!atLeftLoc)
                {
                    int movedChars = range.moveEnd("character", adjust);
                    if (movedChars != adjust)
                        atLeftLoc = true; // can't move more, stop, to avoid infinite loops

                    if (!atLeftLoc)
                        state = HighlightState.FINDPOSITIONLAST;
                }
                else
                    state = HighlightState.HIGHLIGHT;
            }
            catch
            {}
        }
        
        /// <summary>
        /// Reads the old back color before any change, so bookmarkInfo can restore it. Errors are
        /// ignored and the machine goes on to the next position.
        /// </summary>
        private void Highlight()
        {
            state = HighlightState.POSITIONSTEP;
            try
            {
                int oldColor = (int)range.queryCommandValue("BackColor");
                if (highlightResults)
                    range.execCommand("BackColor", false, Utils.GetHighlightColorBGR(termColor));
                
                // bookmark is a possible performance bottleneck, so only do it if necessary
                if (bookmarkInfo != null)
                {
                    // A separate range spanning exactly the match is stored, because range keeps
                    // moving for later positions.
                    IHTMLTxtRange rangeToStart = body.createTextRange();
                    rangeToStart.moveStart("TextEdit", -1);
                    rangeToStart.setEndPoint("StartToStart", range);
                    rangeToStart.setEndPoint("EndToEnd", range);
                    
                    bookmarkInfo.Add(
                        range.getBookmark(),
                        oldColor,
                        (bool)range.queryCommandValue("Bold"),
                        rangeToStart,
                        range);
                }
            }
            catch
            {}
        }
        
        #endregion State Machine Implementation
        
        /// <summary>
        /// Runs one handler per call and returns true only in DONE. readyForNextDocument is true
        /// while the machine waits at DOCUMENTSTEP for AllowDocumentStep.
        /// </summary>
        public bool Idle(out bool readyForNextDocument)
        {
            readyForNextDocument = false;
            switch(state)
            {
                case HighlightState.DOCUMENTSTART:
                    DocumentStart();
                    break;
                    
                case HighlightState.DOCUMENTGETTEXT:
                    DocumentGetText();
                    break;

                case HighlightState.DOCUMENTGETTEXTEND:
                    DocumentGetTextEnd();
                    break;
                    
                case HighlightState.DOCUMENTSTEP:
                    if (waitDocumentStep)
                        readyForNextDocument = true;
                    else
                        DocumentStep();
                    break;
                    
                case HighlightState.TERMSTART:
                    TermStart();
                    break;
                    
                case HighlightState.TERMSTEP:
                    TermStep();
                    break;
                    
                case HighlightState.POSITIONSTART:
                    PositionStart();
                    break;
                    
                case HighlightState.POSITIONSTEP:
                    PositionStep();
                    break;
                    
                case HighlightState.POSITIONCHECKFIRST:
                    PositionCheckFirst();
                    break;
                    
                case HighlightState.FINDPOSITIONFIRST:
                    FindPositionFirst();
                    break;
                    
                case HighlightState.POSITIONCHECKLAST:
                    PositionCheckLast();
                    break;
                        
                case HighlightState.FINDPOSITIONLAST:
                    FindPositionLast();
                    break;
                    
                case HighlightState.HIGHLIGHT:
                    Highlight();
                    break;
                    
                default:
                    return true;
            }
            return false;
        }
    };
    
    /// <summary>
    /// Highlighted ranges sorted by start position, plus the current and previous indices used by
    /// ScrollToDocumentBookmark.
    /// </summary>
    public class HTMLBookmarkInfo
    {
        private List<DocumentBookmark> info;
        private int curBookmark;
        private int lastBookmark;
        
        public HTMLBookmarkInfo()
        {
            info = new List<DocumentBookmark>();
        }
        
        public int Count
        {
            get { return info.Count; }
        }
        
        public int CurBookmark
        {
            get { return curBookmark; }
            set { curBookmark = value; }
        }
        
        public int LastBookmark
        {
            get { return lastBookmark; }
            set { lastBookmark = value; }
        }
        
        public bool HasBookmarks()
        {
            return info != null && info.Count > 0;
        }
        
        public void Clear()
        {
            if (info != null)
                info.Clear();
        }
                        
        /// <summary>
        /// Sets each stored range's back color back to the saved value, and issues Bold when its
        /// bold state differs from the saved one. Failures on an entry are ignored. The list itself
        /// is kept.
        /// </summary>
        public void Reset()
        {
            foreach (DocumentBookmark db in info)
            {
                if (db != null && db.textRange != null)
                {
                    try
                    {
                        db.textRange.execCommand("BackColor", false, db.oldColor.ToString());
                        if ((bool)db.textRange.queryCommandValue("Bold") != db.wasBold)
                            db.textRange.execCommand("Bold", false, "");
                    }
                    catch
                    {}
                }
            }
        }
        
        /// <summary>
        /// Walks from the end and inserts after the last entry whose start lies before the new
        /// range's start, or at the front if there is none. With starts 5, 20, 40, a new start at
        /// 30 lands at index 2. Only the first entry sets both indices to 0.
        /// </summary>
        public bool Add(string bm, int oldColor, bool wasBold, IHTMLTxtRange textRange, IHTMLTxtRange range)
        {           
            bool returnResult = false;
            DocumentBookmark newBm = new DocumentBookmark();
            newBm.bm = bm;
            newBm.oldColor = oldColor;
            newBm.wasBold = wasBold;
            newBm.textRange = textRange;
            
            if (info.Count == 0)
            {
                info.Add(newBm);                    
                curBookmark = 0;
                lastBookmark = 0;
                returnResult = true;
            }
            else
            {
                for (int i=info.Count - 1; i>=0 ; i--)
                {                   
                    DocumentBookmark curr = info[i];

                    try
                    {
                        if (curr.textRange != null 
                            && range.compareEndPoints("StartToStart", curr.textRange) > 0)
                        {    
                            info.Insert(i + 1, newBm);
                            returnResult = true;
                            break;
                        }
                    }
                    catch
                    {}
                        
                    if (i == 0)
                    {
                        info.Insert(i, newBm);
                        returnResult = true;
                    }
                }
            }
            return returnResult;
        }
                
        /// <summary>
        /// Does nothing unless the document's readyState is "complete" and CurBookmark is in range.
        /// Bold is issued on the previous entry, then the current one is scrolled into view and
        /// bolded when it is a different entry. The indices are not changed here.
        /// </summary>
        public void ScrollToDocumentBookmark(IHTMLDocument2 document)
        {
            if (info == null)
                return;
            
            int curIndex = curBookmark;
            int lastIndex = lastBookmark;
        
            if (curIndex >= info.Count || curIndex < 0)
                return;
            
            string s = document.readyState;
            if (s != "complete")
                return;
            
            if (lastIndex < info.Count && lastIndex >= 0)
            {
                DocumentBookmark last = info[lastIndex];
                if (last != null && last.textRange != null)
                    last.textRange.execCommand("Bold", false, 0);
            }

            DocumentBookmark current = info[curIndex];
            if (current != null && current.textRange != null)
            {
                try
                {
                    current.textRange.scrollIntoView(true);
                }
                catch
                {
                    return;
                }
            }
            
            if (lastIndex != curIndex)
                current.textRange.execCommand("Bold", false, 0);
        }
    };
}
