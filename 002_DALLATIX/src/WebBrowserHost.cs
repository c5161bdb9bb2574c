/*
 * Hosts a WinForms WebBrowser inside WPF and highlights search positions in each page it loads.
 * Every navigation stops highlighting. When a document completes, StartHighlighting gets a native
 * search helper from ToLogic and creates one HTMLHighlighter per position it finds. Idle must then
 * be called repeatedly to advance those highlighters, and once all of them finish it releases the
 * helper. The highlighters and the Plus/Minus key handler share one HTMLBookmarkInfo, so keys move
 * between the positions the highlighters record. HTMLFileViewer lets popups open and starts
 * highlighting directly on document completion.
 */
namespace DALLATIX
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;

    using System.Runtime.InteropServices;

    using mshtml;

    /// <summary>
    /// This class provides a hosting environment for a WinForms web browser
    /// in WPF.
    /// </summary>
    public class WebBrowserHost : WindowsFormsHost
    {
        protected WebBrowser browser;

        /// <summary>
        /// This native search helper handle is created in StartHighlighting and released only in
        /// StopHighlighting. IntPtr.Zero means no helper is held.
        /// </summary>
        private IntPtr helper;
        /// <summary>
        /// Null means highlighting is inactive, and Idle then returns at once.
        /// </summary>
        private List<HTMLHighlighter> htmlHighlighters;
        /// <summary>
        /// This document is scrolled to the current bookmark only once, because Idle clears it
        /// after the first scroll.
        /// </summary>
        private IHTMLDocument2 htmlScrollDoc = null;

        private HTMLBookmarkInfo htmlBookmarks;

        /// <summary>
        /// Holds the time of the last accepted browser key press. HandlePreviewKeyDown uses it to
        /// ignore presses that come within 100 ms.
        /// </summary>
        private DateTime lastPreviewKeyDownTime = DateTime.Now;

        // Internet Explorer feature control values, used to turn off navigation sounds
        private const int FEATURE_DISABLE_NAVIGATION_SOUNDS = 21;
        private const int SET_FEATURE_ON_THREAD = 0x00000001;
        private const int SET_FEATURE_ON_PROCESS = 0x00000002;
        private const int SET_FEATURE_IN_REGISTRY = 0x00000004;
        private const int SET_FEATURE_ON_THREAD_LOCALMACHINE = 0x00000008;
        private const int SET_FEATURE_ON_THREAD_INTRANET = 0x00000010;
        private const int SET_FEATURE_ON_THREAD_TRUSTED = 0x00000020;
        private const int SET_FEATURE_ON_THREAD_INTERNET = 0x00000040;
        private const int SET_FEATURE_ON_THREAD_RESTRICTED = 0x00000080;

        /// <summary>
        /// With this signature the HRESULT comes back as an int instead of being thrown, and the
        /// constructor ignores it.
        /// </summary>
        [DllImport("urlmon.dll"), PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(
            int FeatureEntry,
            [MarshalAs(UnmanagedType.U4)] int dwFlags,
            bool fEnable);

        public WebBrowserHost()
        {
            browser = new WebBrowser();
            browser.Navigated += new WebBrowserNavigatedEventHandler(HandleNavigated);
            browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(HandleDocumentCompleted);
            // The WinForms browser becomes the hosted child, so WPF layout, keys and focus reach
            // it through this host.
            Child = browser;

            PreviewKeyDown += HandleKeyDown;

            lastPreviewKeyDownTime = DateTime.Now;
            browser.PreviewKeyDown += new PreviewKeyDownEventHandler(HandlePreviewKeyDown);

            KeyUp += HandleKeyUp;

            helper = IntPtr.Zero;
            htmlHighlighters = null;
            htmlScrollDoc = null;
            htmlBookmarks = new HTMLBookmarkInfo();

            // Hook up Select All and Copy commands. WebBrowser handles these natively after activation of its surface area.
            CommandBinding cb = new CommandBinding(ApplicationCommands.SelectAll);
            cb.CanExecute += HandleSelectAllCanExecute;
            cb.Executed += HandleSelectAllExecuted;
            CommandBindings.Add(cb);

                cb = new CommandBinding(ApplicationCommands.Copy);
            cb.CanExecute += HandleCopyCanExecute;
            cb.Executed += HandleCopyExecuted;
            CommandBindings.Add(cb);

            // SET_FEATURE_ON_PROCESS applies the setting to every browser in the process. Each new
            // host sets the same flag again.
            CoInternetSetFeatureEnabled(FEATURE_DISABLE_NAVIGATION_SOUNDS, SET_FEATURE_ON_PROCESS, true);
        }

        private void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            if ((args.Key == Key.Tab))
            {
                App.MainForm.setFocusToFavoritesTree = true;
                args.Handled = true;
            }
        }

        private void HandleKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            if (args.Key == Key.Escape)
            {
                App.MainForm.setFocusToMainSearchEdit = true;
                args.Handled = true;
            }
        }

        public void Navigate(string url)
        {
            StopHighlighting();
            try
            {
                // Navigation errors are swallowed. Highlighting was already stopped, so a failed
                // navigation leaves no highlighters behind.
                browser.Navigate(url);
            }
            catch
            {
            }
        }

        public void Clear()
        {
            StopHighlighting();
            browser.Navigate("about:blank");
        }

        public void Stop()
        {
            browser.Stop();
        }

        public void Print()
        {
            browser.ShowPrintDialog();
        }

        protected void SetupBrowserEvents()
        {
        }

        /// <summary>
        /// In the HTML viewer, the Plus and Minus keys step through position-markers.
        /// </summary>
        private void HandlePreviewKeyDown(object Sender, PreviewKeyDownEventArgs args)
        {
            DateTime pressTime = DateTime.Now;
            // For example, a press accepted at 0 ms blocks a press at 60 ms, which does not move
            // the timestamp. A press at 120 ms is accepted.
            if (pressTime - lastPreviewKeyDownTime < TimeSpan.FromMilliseconds(100.0))
                return;

            lastPreviewKeyDownTime = pressTime;

            if ((args.KeyValue == 107) || (args.KeyValue == 187)) // Plus key
            {
                // With 3 bookmarks, CurBookmark steps 0, 1, 2 and then stays at 2. With none,
                // Count - 1 is -1 and nothing moves.
                if (htmlBookmarks.CurBookmark < htmlBookmarks.Count - 1)
                {
                    ++htmlBookmarks.CurBookmark;
                    IHTMLDocument2 doc = (IHTMLDocument2)(browser.Document.DomDocument);
                    htmlBookmarks.ScrollToDocumentBookmark(doc);

                    htmlBookmarks.LastBookmark = htmlBookmarks.CurBookmark;
                }
            }
            else if ((args.KeyValue == 109) || (args.KeyValue == 189)) // Minus key
            {
                if (htmlBookmarks.CurBookmark > 0)
                {
                    --htmlBookmarks.CurBookmark;
                    IHTMLDocument2 doc = (IHTMLDocument2)(browser.Document.DomDocument);
                    htmlBookmarks.ScrollToDocumentBookmark(doc);

                    htmlBookmarks.LastBookmark = htmlBookmarks.CurBookmark;
                }
            }
            else if ((args.KeyValue == 9))  // Tab key
            {
                // Tab is not marked handled here, unlike in HandleKeyDown.
                App.MainForm.setFocusToFavoritesTree = true;
            }
        }

        private void HandleNavigated(object sender, WebBrowserNavigatedEventArgs args)
        {
            // Highlighters for the old page stop as soon as a new navigation lands, before
            // DocumentCompleted starts new ones for the new document.
            StopHighlighting();
            SetupBrowserEvents();
        }

        protected virtual void HandleDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs args)
        {
                // Lowercasing makes both the about:blank check and the emailbody.html match
                // case-insensitive.
                string urlStr = args.Url.ToString().ToLowerInvariant();

            // Focus is updated even for about:blank, which then returns before any highlighting
            // starts.
            App.MainForm.UpdatePreviewPaneFocus();
            if (urlStr == "about:blank")
                return;

            // Special handling for email headers & email bodies, about whether to display the images or not
            if (urlStr.IndexOf("emailbody.html") >= 0)
            {
                // It's an email header's or body's HTML file. See if we're allowed to show images or not.
                App.MainForm.AllowEmailImages = ToLogic.ReadIniBool("General", "AllowEmailImages", false);
            }
            else
            {
                App.MainForm.AllowEmailImages = true;
            }

            StartHighlighting((IHTMLDocument2)(browser.Document.DomDocument));
        }

        protected void StartHighlighting(IHTMLDocument2 document)
        {
            // Stopping first destroys any earlier helper, so its handle is released before helper
            // is overwritten.
            StopHighlighting();

            // Don't highlight things if the home page is currently showing.
            if (ToLogic.SearchHomePageIsShowing())
                return;

            htmlHighlighters = new List<HTMLHighlighter>();
            helper = ToLogic.CreateBrowserSearchHelper();
            int count;
            // If this fails, htmlHighlighters is left as an empty list and helper stays live. The
            // next Idle finds nothing unfinished and calls StopHighlighting, which destroys the
            // helper.
            if (!ToLogic.BrowserSearchFindPositions(helper, "", out count))
                return;

            bool highlight = ToLogic.ShouldHighlightResults();

            for (int i = 0; i < count; ++i)
                htmlHighlighters.Add(new HTMLHighlighter(helper, i, document, htmlBookmarks, true, highlight));

            if (ToLogic.ShouldAutoScroll())
            {
                htmlScrollDoc = document;
            }
            else
            {
                htmlScrollDoc = null;
            }
        }

        public void StopHighlighting()
        {
            if (helper != IntPtr.Zero)
            {
                ToLogic.DestroyBrowserSearchHelper(helper);
                helper = IntPtr.Zero;
            }
            htmlHighlighters = null;
            htmlScrollDoc = null;
        }

        /// <summary>
        /// Done is only ever cleared here. The caller sets it to true beforehand and learns whether
        /// any highlighter still has work.
        /// </summary>
        public void Idle(ref bool Done)
        {
            if (htmlHighlighters == null)
                    return;

            bool allDone = true;
            bool allHeldOpen = true;
            foreach (HTMLHighlighter h in htmlHighlighters)
            {
                bool heldOpen;
                if (!h.Idle(out heldOpen))
                {
                    allDone = false;
                    // allHeldOpen takes only unfinished highlighters into account. If every
                    // highlighter is done, allDone handles that case first.
                    allHeldOpen = allHeldOpen && heldOpen;
                    Done = false;
                }
                // The scroll waits until a bookmark index is set (CurBookmark >= 0). Clearing
                // htmlScrollDoc afterwards makes it happen once per document.
                if (htmlScrollDoc != null && htmlBookmarks.CurBookmark >= 0)
                {
                    htmlBookmarks.ScrollToDocumentBookmark(htmlScrollDoc);
                    htmlScrollDoc = null;
                }
            }
            if (allDone)
            {
                StopHighlighting();
                return;
            }
            // For example, A is done while B and C are unfinished and both held open. Then allDone
            // is false, allHeldOpen is true, and all three highlighters, A included, get
            // AllowDocumentStep.
            if (allHeldOpen)
            {
                foreach (HTMLHighlighter h in htmlHighlighters)
                {
                    h.AllowDocumentStep();
                }
            }
        }

        public void SetFocus()
        {
            Focus();
            browser.Focus();
            if (browser.Document != null)
                browser.Document.Focus();
        }

        public string CurrentURL
        {
            get
            {
                // This returns "" when there is no URL. FileViewer.DisplayInBrowser compares
                // against this value to skip navigating to the page already shown.
                if (browser.Url != null)
                    return browser.Url.ToString();
                else
                    return "";
            }
        }

        public bool Visible
        {
            get
            {
                return browser.Visible;
            }
            set
            {
                browser.Visible = value;
            }
        }

        // Event responders
        void HandleSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Select All and Copy always stay enabled. The Executed handlers check for a null
            // document instead.
            args.CanExecute = true;
        }
        void HandleSelectAllExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            if (browser.Document != null)
                browser.Document.ExecCommand("SelectAll", true, null);
        }

        void HandleCopyCanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = true;
        }
        void HandleCopyExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            if (browser.Document != null)
                browser.Document.ExecCommand("Copy", true, null);
        }
    }

    /// <summary>
    /// A version of WebBrowserHost that handles popup windows and sets up event
    /// handlers to make the popups work. This class is suitable for displaying
    /// viewable files.
    /// </summary>
    public class HTMLFileViewer : WebBrowserHost
    {
        public HTMLFileViewer()
        {
            browser.NewWindow += HandleNewWindow;
        }

        private void HandleNewWindow(object sender, System.ComponentModel.CancelEventArgs args)
        {
            // Leaving Cancel false lets the browser open the popup window.
            args.Cancel = false;
        }
        /// <summary>
        /// This override replaces the base handler entirely. There is no focus update and no
        /// AllowEmailImages setting, and about:blank is not skipped before highlighting starts.
        /// </summary>
        protected override void HandleDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs args)
        {
            StartHighlighting((IHTMLDocument2)(browser.Document.DomDocument));
        }
    }
}
