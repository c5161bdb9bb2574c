/*
 * Hosts an ActiveX document-viewer control inside WPF and wires it to the rest of the application.
 * The constructor creates the control, two dispatcher timers and an IORedirect that feeds file
 * bytes to the control, then loads display settings from the ini file and binds Select All and
 * Copy. ViewFile picks a fallback text format from the extension or the system ANSI code page,
 * then shows a file either directly or through the IORedirect, bracketing first views with the
 * redirector's initial-view window. When the redirector cuts a read short, it starts
 * fixInterruptedTimer, whose tick re-views the same path. Search-term highlights are rebuilt on
 * file open by RawTextEvent, navigated with plus and minus keys, and jumped to after read-ahead.
 */
using System;
using System.Windows.Forms.Integration;
using AxOUTSIDEXLib;
using System.Windows.Input;
using System.Windows.Controls;

namespace DALLATIX {
    public class StellentViewer : WindowsFormsHost {

        /// <summary>
        /// Acts as the catch-all: any file not claimed by the media, fast-image or browser viewers
        /// comes here, provided this viewer may be used.
        /// </summary>
        public static bool IsStellentFile( string fn ) {
            if( ToLogic.CanUseStellent() &&
                !FileViewer.IsMediaFile( fn ) && 
                !FileViewer.IsFastImage( fn ) && !FileViewer.IsWebBrowserFile( fn ) ) {
                return true;
            }
            return false;
        }

        public StellentViewer() {
            PerfLog.LogEvent( PerfEvents.STELLENT_EVENT, "Creating Stellent viewer..." );
            stellent = new AxOUTSIDEXLib.Axoixctrl();

            this.Child = stellent;
            ( (System.ComponentModel.ISupportInitialize)( stellent ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( stellent ) ).EndInit();

            // The retry timer starts disabled. Only IORedirect starts it, through
            // StartFixInterruptedTimer, and its tick stops it once the redisplay conditions hold.
            fixInterruptedTimer = new System.Windows.Threading.DispatcherTimer();
            fixInterruptedTimer.IsEnabled = false;
            fixInterruptedTimer.Interval = TimeSpan.FromMilliseconds( RETRY_VIEW_INTERVAL );
            fixInterruptedTimer.Tick += new EventHandler( this.HandleFixInterruptedTimer );

            // Buffering is allowed for this primary redirector; its constructor subscribes to the
            // control's file I/O events.
            ioRedirect = new IORedirect( this, true );
            // Runs once per start: the tick handler stops it before jumping to the first
            // highlight.
            autoscrollTimer = new System.Windows.Threading.DispatcherTimer();
            autoscrollTimer.IsEnabled = false;
            autoscrollTimer.Interval = TimeSpan.FromMilliseconds( AUTOSCROLL_INTERVAL );
            autoscrollTimer.Tick += new EventHandler( this.HandleAutoscrollTimer );

            stellent.SystemUnicode = 1;
            stellent.BMPPrintBorder = 0;
            stellent.VECFitMode = SCCVW_FITMODE_WINDOWWIDTH;
            stellent.VECPrintBorder = 0;

            stellent.FileChange += new AxOUTSIDEXLib._Doixctrl_FileChangeEventHandler( this.FileChange );
            stellent.ReadAheadDone += new EventHandler( this.ReadAheadDone );
            stellent.Error += new EventHandler( this.Error );
            stellent.RawTextEvent += new AxOUTSIDEXLib._Doixctrl_RawTextEventEventHandler( this.RawTextEvent );
            stellent.KeydownEvent += new AxOUTSIDEXLib._Doixctrl_KeydownEventHandler( this.KeydownEvent );
            stellent.ViewThisFile += new AxOUTSIDEXLib._Doixctrl_ViewThisFileEventHandler( this.ViewThisFile );

            stellent.ErrorShowMsg = 0;
            stellent.ToClipboard |= 65536;

            // This runs in the tunnelling preview phase; setting Handled stops the key from
            // reaching later handlers.
            this.PreviewKeyDown += HandlePreviewKeyDown;
            LoadSettings();

            var cb = new CommandBinding( ApplicationCommands.SelectAll );
            cb.CanExecute += HandleSelectAllCanExecute;
            cb.Executed += HandleSelectAllExecuted;
            this.CommandBindings.Add( cb );

            cb = new CommandBinding( ApplicationCommands.Copy );
            cb.CanExecute += HandleCopyCanExecute;
            cb.Executed += HandleCopyExecuted;
            this.CommandBindings.Add( cb );

            PerfLog.LogEvent( PerfEvents.STELLENT_EVENT, "Stellent viewer created" );
        }

        /// <summary>
        /// Arrow, paging, Home and End keys become scroll calls, with Left and Right reusing the
        /// line-up and line-down codes on the horizontal bar. Home scrolls to position 0 and End
        /// passes a large position value. Tab sets a focus flag on the main form instead of moving
        /// focus.
        /// </summary>
        private void HandlePreviewKeyDown( object sender, KeyEventArgs args ) {
            switch( args.Key ) {
                case Key.Tab:
                    App.MainForm.setFocusToFavoritesTree = true;
                    args.Handled = true;
                    break;

                case Key.Up:
                    stellent.VScroll( SCCSB_LINEUP, 0 );
                    args.Handled = true;
                    break;
                case Key.Left:
                    stellent.HScroll( SCCSB_LINEUP, 0 );
                    args.Handled = true;
                    break;
                case Key.Down:
                    stellent.VScroll( SCCSB_LINEDOWN, 0 );
                    args.Handled = true;
                    break;
                case Key.Right:
                    stellent.HScroll( SCCSB_LINEDOWN, 0 );
                    args.Handled = true;
                    break;
                case Key.Prior:
                    stellent.VScroll( SCCSB_PAGEUP, 0 );
                    args.Handled = true;
                    break;
                case Key.Next:
                    stellent.VScroll( SCCSB_PAGEDOWN, 0 );
                    args.Handled = true;
                    break;
                case Key.Home:
                    stellent.VScroll( SCCSB_POSITION, 0 );
                    args.Handled = true;
                    break;
                case Key.End:
                    stellent.VScroll( SCCSB_POSITION, 100000000 );
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// False when there is no redirector or the file was buffered; true only while the
        /// redirector streams from an open file.
        /// </summary>
        public bool IsHeldOpen() {
            return ioRedirect != null && ioRedirect.IsHeldOpen();
        }

        public void Clear() {
            stellent.Clear();
        }

        public void SetFocus() {
            this.Focus();
            stellent.Focus();
        }

        public void Print() {
            stellent.PrintOI( 1, 2, 0, 0 );
        }

        /// <summary>
        /// Returns true only when the control's ViewFile returns 1; any exception is swallowed and
        /// reported as false. The .xml and .dl_ extensions force their fallback format and also
        /// pass it as an override. Other extensions leave the override at 0 and choose the fallback
        /// from the ANSI code page, with 4005 as the default.
        /// </summary>
        public bool ViewFile( string path, bool encrypted, bool isRedisplayAfterInterrupt ) {
            stellent.Clear();
            currentFilePath = path;

            short fallbackFormatOverride;
            string ext = Utils.SafeGetExtension( path ).ToLowerInvariant();
            if( ext == ".xml" ) {
                stellent.FallbackFormat = 4005;
                fallbackFormatOverride = 4005;
            } else if( ext == ".dl_" ) {
                stellent.FallbackFormat = 4006;
                fallbackFormatOverride = 4006;
            } else {
                fallbackFormatOverride = 0;
                uint cp = Win32.GetACP();
                switch( cp ) {
                    case 932: // Japanese
                        stellent.FallbackFormat = 4009; // Shift-JIS
                        break;
                    case 949: // Korean
                        stellent.FallbackFormat = 4083; // Hangul (EUC)
                        break;
                    case 936: // Simplified Chinese
                        stellent.FallbackFormat = 4068; // GB
                        break;
                    case 950: // Traditional Chinese
                        stellent.FallbackFormat = 4069; // Big5
                        break;
                    default:
                        stellent.FallbackFormat = 4005;
                        break;
                }
            }

            var success = false;
            try {
                // Unencrypted zip files, or a viewer without a redirector, are opened by path.
                // Everything else goes through the IORedirect handlers, with Encrypted set first
                // so HandleOpen and HandleRead invert bytes as needed.
                if( ioRedirect == null || ( ext == ".zip" && !encrypted ) ) {
                    success = ( stellent.ViewFile( false, path, 4, fallbackFormatOverride, false, String.Empty, false, null ) == 1 );
                } else {
                    ioRedirect.Encrypted = encrypted;
                    // A redisplay after an interrupt skips the initial-view window, so HandleRead
                    // cannot cut it short by timeout.
                    if( !isRedisplayAfterInterrupt ) {
                        ioRedirect.StartInitialView();
                    }
                    success = ( stellent.ViewFile( false, path, 13, fallbackFormatOverride, false, String.Empty, false, null ) == 1 );
                    if( !isRedisplayAfterInterrupt ) {
                        ioRedirect.EndInitialView();
                    }
                }

                // The horizontal scrollbar is switched off and back on, ending enabled.
                stellent.HScrollbar = 0;
                stellent.HScrollbar = 1;
            } catch {
                if( ioRedirect != null ) {
                    ioRedirect.EndInitialView();
                }
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Reads the same six keys that SaveSettings writes, so the settings round-trip; the third
        /// argument is the default handed to ReadIniInteger.
        /// </summary>
        private void LoadSettings() {
            stellent.BMPFitMode = (short)ToLogic.ReadIniInteger( "Stellent", "BmpFitMode", SCCVW_FITMODE_ORIGINAL );
            stellent.BMPRotation = (short)ToLogic.ReadIniInteger( "Stellent", "BmpRotation", 0 );
            stellent.WPDisplayMode = (short)ToLogic.ReadIniInteger( "Stellent", "WPDisplayMode", SCCVW_WPMODE_PREVIEW );
            stellent.WPFitMode = (short)ToLogic.ReadIniInteger( "Stellent", "WPFitMode", SCCVW_FITMODE_WINDOW );
            stellent.WPWrapToWindow = ToLogic.ReadIniInteger( "Stellent", "WPWrapToWindow", 1 );
            stellent.SSDraftMode = ToLogic.ReadIniInteger( "Stellent", "SSDraftMode", 1 );
        }

        public void SaveSettings() {
            ToLogic.WriteIniInteger( "Stellent", "BmpFitMode", stellent.BMPFitMode );
            ToLogic.WriteIniInteger( "Stellent", "BmpRotation", stellent.BMPRotation );
            ToLogic.WriteIniInteger( "Stellent", "WPDisplayMode", stellent.WPDisplayMode );
            ToLogic.WriteIniInteger( "Stellent", "WPFitMode", stellent.WPFitMode );
            ToLogic.WriteIniInteger( "Stellent", "WPWrapToWindow", stellent.WPWrapToWindow );
            ToLogic.WriteIniInteger( "Stellent", "SSDraftMode", stellent.SSDraftMode );
        }

        /// <summary>
        /// Loads the file into this same control, so it replaces whatever was shown. If
        /// InitDrawPage returns 0, nothing is drawn or saved. Otherwise the page is drawn through
        /// the application DC into a 200-unit image, the DC is released, drawing is deinitialised,
        /// and the bitmap is saved as JPEG and freed.
        /// </summary>
        public void CreateThumbnail( string fileIn, string fileOut, bool encrypted ) {
            ViewFile( fileIn, encrypted, false );

            if( stellent.InitDrawPage() == 0 ) {
                return;
            }

            int xSize;
            var hBitmap = ToLogic.CreateImageForThumbnail( 200, out xSize );

            var hdc = ToLogic.GetApplicationDC();
            stellent.DrawPageEx( 0, 0,
                             0, 0,
                             200, 200,
                             1000, 1000,
                             120,
                             xSize, hdc,
                             0 );
            ToLogic.ReleaseApplicationDC( hdc );
            stellent.DeinitDrawPage();

            ToLogic.SaveThumbnailImageToJpegFileAndFree( hBitmap, fileOut );
        }

        /// <summary>
        /// Japanese, Korean and Simplified Chinese UI cultures turn off highlighting and highlight
        /// navigation; every other LCID allows them.
        /// </summary>
        private bool IsCurrentLocaleHighlightable() {
            switch( System.Threading.Thread.CurrentThread.CurrentCulture.LCID ) {
                case 1041: // Japanese
                    return false;
                case 1042: // Korean
                    return false;
                case 2052: // Simplified Chinese
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Clears annotations tagged 1 to 65535, then rebuilds them with a simulated event and
        /// jumps to the first highlight. RawTextEvent numbers its highlights from tag 1 upward.
        /// </summary>
        public void ReHighlight() {
            if( !IsCurrentLocaleHighlightable() ) {
                return;
            }
            stellent.ClearAnnotations( 1, 65535 );
            RawTextEvent( stellent, new _Doixctrl_RawTextEventEvent( 0 ) );

            GotoFirstHighlight();
        }

        /// <summary>
        /// Called by IORedirect when it interrupts a read.
        /// </summary>
        public void StartFixInterruptedTimer() {
            fixInterruptedTimer.Start();
        }

        #region Private Variables

        private AxOUTSIDEXLib.Axoixctrl stellent;
        private IORedirect ioRedirect;
        private string currentFilePath;
        private System.Windows.Threading.DispatcherTimer fixInterruptedTimer;
        private System.Windows.Threading.DispatcherTimer autoscrollTimer;

        #endregion

        #region Private Members

        /// <summary>
        /// Ticks every RETRY_VIEW_INTERVAL until the control is visible, the redirector is
        /// interrupted and no input is pending; until then the timer keeps ticking. At that point
        /// it redisplays the current path, unless the preview pane's update timer is running, and
        /// stops. The redisplay passes isRedisplayAfterInterrupt, and the resulting HandleOpen
        /// clears Interrupted.
        /// </summary>
        private void HandleFixInterruptedTimer( Object Sender, EventArgs args ) {
            if( stellent.Visible && ioRedirect.Interrupted && !UserInputPending() ) {
                if( !App.MainForm.previewPane.IsUpdateTimerEnabled() ) {
                    ViewFile( currentFilePath, ioRedirect.Encrypted, true );
                }
                fixInterruptedTimer.Stop();
            }
        }

        private void HandleAutoscrollTimer( object sender, EventArgs args ) {
            autoscrollTimer.Stop();
            GotoFirstHighlight();
        }

        /// <summary>
        /// Direction 3 equals SCCVW_FINDNEXT minus 1, the same conversion GotoHighlight applies.
        /// The first annotation found is shown and the selection is collapsed to its start. If it
        /// is not a highlight, GotoHighlight moves on to the next one. Exceptions from the control
        /// are ignored.
        /// </summary>
        private void GotoFirstHighlight() {
            if( !IsCurrentLocaleHighlightable() ) {
                return;
            }
            try {
                if( stellent.FindAnnotation( 3, 0, 0, 0 ) == 0 ) {
                    return;
                }
                stellent.DisplayPosition( stellent.AnnotationStartPos, 2 );
                stellent.SelectionAnchor = stellent.AnnotationStartPos;
                stellent.SelectionEnd = stellent.AnnotationStartPos;
                bool isHighlight = stellent.AnnotationDataType == 0;
                if( !isHighlight ) {
                    GotoHighlight( SCCVW_FINDNEXT );
                }
            } catch { }
        }

        /// <summary>
        /// Searches from the current selection in the given direction, skipping annotations whose
        /// data type is not 0. For each highlight it shows it and collapses the selection to its
        /// start. If that selection equals where the search began, the caret was already on this
        /// highlight, so the search continues past it. The loop ends when a different highlight is
        /// selected or FindAnnotation returns 0.
        /// </summary>
        private void GotoHighlight( int dir ) {
            if( !IsCurrentLocaleHighlightable() ) {
                return;

            }
            OUTSIDEXLib.OixPos origPos, selectEndPos, searchPos, newSelectionPos;
            try {
                origPos = new OUTSIDEXLib.OixPosClass();
                selectEndPos = new OUTSIDEXLib.OixPosClass();
                searchPos = new OUTSIDEXLib.OixPosClass();
                newSelectionPos = new OUTSIDEXLib.OixPosClass();
            } catch {
                return;
            }

            // origPos keeps the starting selection for the comparison below, while searchPos is a
            // separate copy that advances.
            stellent.SetPositionToSelection( origPos, selectEndPos );
            stellent.CopyPosition( searchPos, origPos );
            for( ; ; ) {
                // dir - 1 maps SCCVW_FINDNEXT 4 to 3 and SCCVW_FINDPREV 3 to 2.
                if( stellent.FindAnnotation( (short)( dir - 1 ), 0, 0, searchPos ) == 0 ) {
                    break;
                }
                bool isHighlight = stellent.AnnotationDataType == 0;
                if( !isHighlight ) {
                    stellent.CopyPosition( searchPos, stellent.AnnotationStartPos );
                    continue;
                }
                stellent.DisplayPosition( stellent.AnnotationStartPos, 2 );
                // The selection is placed by character count, converting the annotation start into
                // selectEndPos.
                int actualCount = stellent.GetActualCount( stellent.AnnotationStartPos );
                stellent.SetActualCount( selectEndPos, actualCount );
                stellent.SelectionAnchor = selectEndPos;
                stellent.SelectionEnd = selectEndPos;
                stellent.SetPositionToSelection( newSelectionPos, selectEndPos );
                if( stellent.ComparePositions( origPos, newSelectionPos ) != 0 ) {
                    break;
                }
                stellent.CopyPosition( searchPos, stellent.AnnotationStartPos );
            }
        }

        /// <summary>
        /// Only opens (nonzero bOpen) trigger highlighting. RawTextEvent ignores its argument and
        /// always walks the text from offset 0.
        /// </summary>
        private void FileChange( object sender, _Doixctrl_FileChangeEvent args ) {
            if( args.bOpen != 0 ) {
                // simulate a raw text event with no data
                RawTextEvent( stellent, new _Doixctrl_RawTextEventEvent(0) );
            }
        }

        /// <summary>
        /// Read-ahead completion starts the autoscroll timer rather than jumping at once, so
        /// GotoFirstHighlight runs AUTOSCROLL_INTERVAL later.
        /// </summary>
        private void ReadAheadDone( object sender, EventArgs args ) {
            if( ToLogic.ShouldAutoScroll() ) {
                autoscrollTimer.Start();
            }
        }

        private void Error( object sender, EventArgs args ) {
        }

        /// <summary>
        /// Gated by locale, preview-pane visibility, the highlight setting, a successful
        /// InitFilePositions and a non-zip current path. ReleaseFilePositions runs in finally on
        /// every exit, including early returns before InitFilePositions, while FinishRawTextEvent
        /// runs only after every term is processed. Six highlight styles are set up: five from
        /// colour indexes 0 to 4 and one from -1.
        /// </summary>
        private void RawTextEvent( object sender, _Doixctrl_RawTextEventEvent args ) {
            if( !IsCurrentLocaleHighlightable() ) {
                return;
            }

            try {
                if( !App.MainForm.PreviewPaneIsVisible() ) {
                    return;
                }
                ToLogic.StartRawTextEvent();
                if( !ToLogic.ShouldHighlightResults() ) {
                    return;
                }
                if( !ToLogic.InitFilePositions() ) {
                    return;
                }
                if( Utils.SafeGetExtension( currentFilePath ).ToLower() == ".zip" ) {
                    return;
                }

                stellent.HiliteStyle( 1, 3, 0, Utils.GetHighlightColorBGR( 0 ), 0 );
                stellent.HiliteStyle( 2, 3, 0, Utils.GetHighlightColorBGR( 1 ), 0 );
                stellent.HiliteStyle( 3, 3, 0, Utils.GetHighlightColorBGR( 2 ), 0 );
                stellent.HiliteStyle( 4, 3, 0, Utils.GetHighlightColorBGR( 3 ), 0 );
                stellent.HiliteStyle( 5, 3, 0, Utils.GetHighlightColorBGR( 4 ), 0 );
                stellent.HiliteStyle( 6, 3, 0, Utils.GetHighlightColorBGR( -1 ), 0 );

                object pos1, pos2, firstHighlightPos;
                try {
                    pos1 = new OUTSIDEXLib.OixPosClass();
                    pos2 = new OUTSIDEXLib.OixPosClass();
                    firstHighlightPos = new OUTSIDEXLib.OixPosClass();
                } catch {
                    return;
                }

                // Tags count up across all terms, so each annotation gets a distinct tag; the
                // first annotation's start is copied to firstHighlightPos.
                int tag = 1;
                int termCount = ToLogic.GetFileHighlightTermsCount();
                for( int term = 0; term < termCount; ++term ) {
                    int color = ToLogic.GetFileHighlightTermColor( term );
                    // Terms with a negative colour are not highlighted.
                    if( color < 0 ) {
                        continue;
                    }

                    // position is the absolute offset of the current raw-text chunk. Text is
                    // fetched chunk by chunk until GetRawText returns 0 or throws.
                    int position = 0;
                    int hasText;
                    try {
                        hasText = stellent.GetRawText( position );
                    } catch {
                        hasText = 0;
                    }

                    char previousChar = ' ';
                    while( hasText != 0 ) {
                        // Stop if the control reports a chunk before the offset already consumed,
                        // since the computed counts would no longer match its text.
                        if( stellent.RawTextOffset < position ) {
                            return;
                        }
                        if( UserInputPending() ) {
                            return;
                        }

                        string text, rawText;
                        try {
                            rawText = text = stellent.RawTextString;
                        } catch {
                            return;
                        }
                        // Nulls become spaces only in the copy used for matching. Length is
                        // unchanged, so offsets still match the control's counts.
                        rawText = rawText.Replace( (char)0, ' ' );

                        int rawTextLength = rawText.Length;
                        if( rawTextLength == 0 ) {
                            return;
                        }

                        ToLogic.PrepareFilePositions( rawText );
                        int startIndex = 0;
                        int positionsCount = ToLogic.GetFileHighlightPositionsCount( term );
                        for( int i = 0; i < positionsCount; ++i ) {
                            int matchIndex;
                            int matchLength;
                            bool isStartPos, isEndPos;
                            ToLogic.GetFileHighlightPositionsInfo( term, i, out matchIndex, out matchLength, out isStartPos, out isEndPos );
                            // matchIndex is 1-based, so rawText[matchIndex - 2] is the character
                            // before the match. At index 1, the last character of the previous
                            // chunk stands in, starting as a space. A match preceded by a letter
                            // or digit, or with matchIndex below 1, is skipped.
                            if( ( matchIndex > 1 && !char.IsLetterOrDigit( rawText[matchIndex - 2] ) ) || ( matchIndex == 1 && !char.IsLetterOrDigit( previousChar ) ) ) {
                                if( isStartPos ) {
                                    startIndex = matchIndex;
                                }
                                // A highlight can span several positions: isStartPos records where
                                // it begins and isEndPos closes it. Example: with position 1000, a
                                // single-part match at matchIndex 5 of length 3 gives counts 1004
                                // and 1007.
                                if( isEndPos ) {
                                    stellent.SetActualCount( pos1, startIndex + position - 1 );
                                    stellent.SetActualCount( pos2, matchIndex + matchLength + position - 1 );
                                    stellent.AddAnnotationHilite( tag, (short)color, 0, 0, 0, 0, pos1, pos2 );
                                    if( tag == 1 ) {
                                        stellent.CopyPosition( firstHighlightPos, pos1 );
                                    }

                                    ++tag;
                                }
                            }
                        }

                        // previousChar carries the chunk's last character into the next chunk's
                        // word-boundary check.
                        position += rawTextLength;
                        if( rawTextLength <= text.Length ) {
                            previousChar = text[rawTextLength - 1];
                        }
                        try {
                            hasText = stellent.GetRawText( position );
                        } catch {
                            hasText = 0;
                        }
                    }
                }

                ToLogic.FinishRawTextEvent();
            }
            finally {
                ToLogic.ReleaseFilePositions();
            }
        }

        /// <summary>
        /// Keys arrive as virtual-key codes. Codes 107 and 187 step to the next highlight, and 109
        /// and 189 to the previous one. Code 70 with Ctrl opens search, 114 repeats it, and 9 sets
        /// the favourites-tree focus flag, as Tab does in HandlePreviewKeyDown.
        /// </summary>
        private void KeydownEvent( object sender, _Doixctrl_KeydownEvent args ) {
            if( args.lVKey == 107 || args.lVKey == 187 ) { // plus (keypad, main)
                GotoHighlight( SCCVW_FINDNEXT );
            } else if( args.lVKey == 109 || args.lVKey == 189 ) { // minus (keypad, main)
                GotoHighlight( SCCVW_FINDPREV );
            } else if( args.lVKey == 70 && Utils.CtrlKeyIsDown() ) { // ctrl-F
                stellent.Search( 1,
                                 " ",
                                 2,
                                 4,
                                 1 );
            } else if( args.lVKey == 114 ) { // F3 -- search again
                stellent.SearchNext( 0 );
            } else if( args.lVKey == 9 ) {
                App.MainForm.setFocusToFavoritesTree = true;
            }
        }

        private void ViewThisFile( object sender, _Doixctrl_ViewThisFileEvent args ) {
            // Forwards the control's request to ToLogic.ViewThisFile and returns 1 when it returns
            // true, otherwise 0.
            args.iReturn = (short)( ToLogic.ViewThisFile( (string)args.fileSpec ) ? 1 : 0 );
        }

        /// <summary>
        /// Returns false in every case, so input never interrupts reads or highlighting; only
        /// IORedirect's initial-view timeout can interrupt a view.
        /// </summary>
        public bool UserInputPending() {
            return false;
        }

        /// <summary>
        /// Select All and Copy are always enabled and forwarded to the control.
        /// </summary>
        private void HandleSelectAllCanExecute( object sender, CanExecuteRoutedEventArgs args ) {
            args.CanExecute = true;
        }

        private void HandleSelectAllExecuted( object sender, ExecutedRoutedEventArgs args ) {
            stellent.SelectAll();
        }

        private void HandleCopyCanExecute( object sender, CanExecuteRoutedEventArgs args ) {
            args.CanExecute = true;
        }

        private void HandleCopyExecuted( object sender, ExecutedRoutedEventArgs args ) {
            stellent.CopyToClip();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Exposed so IORedirect can subscribe to the control's file I/O events.
        /// </summary>
        public AxOUTSIDEXLib.Axoixctrl StellentControl {
            get { return stellent; }
        }

        #endregion

        #region Private Constants

        /// <summary>
        /// Scroll codes passed to VScroll and HScroll.
        /// </summary>
        private const int SCCSB_TOP = 1;
        private const int SCCSB_BOTTOM = 2;
        private const int SCCSB_LINEUP = 3;
        private const int SCCSB_LINEDOWN = 4;
        private const int SCCSB_PAGEUP = 5;
        private const int SCCSB_PAGEDOWN = 6;
        private const int SCCSB_POSITION = 7;

        /// <summary>
        /// Timer intervals in milliseconds.
        /// </summary>
        private const int AUTOSCROLL_INTERVAL = 100;
        private const int RETRY_VIEW_INTERVAL = 1000;
        /// <summary>
        /// Direction codes; GotoHighlight subtracts 1 before calling FindAnnotation.
        /// </summary>
        private const int SCCVW_FINDPREV = 3;
        private const int SCCVW_FINDNEXT = 4;
        /// <summary>
        /// Fit-mode and display-mode values used by the constructor and as LoadSettings defaults.
        /// </summary>
        private const int SCCVW_FITMODE_ORIGINAL = 1;
        private const int SCCVW_FITMODE_WINDOW = 2;
        private const int SCCVW_FITMODE_WINDOWWIDTH = 4;
        private const int SCCVW_WPMODE_PREVIEW = 3;

        #endregion
    }
}
