using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;
using System.Drawing;

using WPopMenu = System.Windows.Controls.ContextMenu;
using WEventArgs = System.Windows.RoutedEventArgs;
using WEventHandler = System.Windows.RoutedEventHandler;

using mshtml;

namespace DALLATIX
{
    public class HTMLViewer : WebBrowserHost
    {
        BrowserClientSite browserClientSite;
        string oldStatusText = null;
        WPopMenu menu;

        public HTMLViewer()
        {
            browser.StatusTextChanged += new EventHandler(HandleStatusTextChanged);
            browser.Navigating += new WebBrowserNavigatingEventHandler(HandleNavigating);
            browserClientSite = new BrowserClientSite(this);
        }

        public void Navigate(string url, bool notUsingForEmail)
        {
#if !__REMOVE_OLD_PREVIEWER__
            App.MainForm.previewPane.SetFileViewerVisible(false);
#endif
            PerfLog.LogEvent(PerfEvents.BROWSER_EVENT, "Navigate: " + url);
            try
            {
                StopHighlighting();
                browser.Stop();
                if (notUsingForEmail)
                {
                    Secure = false;
                    AllowDownloads = true;
                }
                else
                {
                    Secure = true;
                    AllowDownloads = App.MainForm.AllowEmailImages;
                }
                AllowScripts = true;
                browser.Navigate(url);
            }
            catch
            {}
        }

        public void SafeNavigate(string url)
        {
#if !__REMOVE_OLD_PREVIEWER__
            App.MainForm.previewPane.SetFileViewerVisible(false);
#endif
            PerfLog.LogEvent(PerfEvents.BROWSER_EVENT, "SafeNavigate: " + url);
            try
            {
                StopHighlighting();
                browser.Stop();
                AllowScripts = false;
                Secure=true;
                AllowDownloads = App.MainForm.AllowEmailImages;
                browser.Navigate(url);
            }
            catch
            {}
        }

        public WebBrowser Browser
        {
            get { return browser; }
        }
        
        public bool AllowDownloads
        {
            get { return browserClientSite.AllowDownloads; }
            set { browserClientSite.AllowDownloads = value; }
        }
        
        public bool Secure
        {
            get { return browserClientSite.Secure; }
            set { browserClientSite.Secure = value; }
        }
        
        public bool AllowScripts
        {
            get { return browserClientSite.AllowScripts; }
            set { browserClientSite.AllowScripts = value; }
        }

        private void HandleStatusTextChanged(object sender, EventArgs args)
        {
            if (browser.Document == null)
                return;

            string newStatusText = browser.StatusText.ToUpper();

            if (newStatusText == oldStatusText)
                return;

            oldStatusText = newStatusText;

            string s;

            if (newStatusText == "GETSOURCELIST")
            {
                IntPtr nd = App.MainForm.GetSelectedNodeData();

                string desc = ToLogic.GetNodeDataSearchUTF8Description(nd);
                Utils.SetFAYT(browser.Document);
                object[] scriptArgs = {desc};

                browser.Document.InvokeScript("X1SetSearchDescription", scriptArgs);
                scriptArgs[0] = ToLogic.ReadIniString("General", "JSDontShowAgain", "");
                browser.Document.InvokeScript("X1SetDontShowAgain", scriptArgs);

                int enumState;
                int num;

                s = ToLogic.BeginSourceStatusEnum(out enumState, out num);
                scriptArgs[0] = num;
                browser.Document.InvokeScript("X1SetSourceCount", scriptArgs);

                while (s != "")
                {
                    scriptArgs = Utils.ParseJavascriptArgs(s);

                    browser.Document.InvokeScript("X1SetSource", scriptArgs);
                    s = ToLogic.GetNextSourceStatus(ref enumState);
                }
            }
            else if (newStatusText.Contains("OPEN:"))
            {
                int num = GetItemNum(newStatusText);
                if (num != -1)
                    ToLogic.DisplayAttachment(num, true, false);
                browser.Document.InvokeScript("X1ClearStatusText");
            }
            else if (newStatusText.Contains("DONTSHOWAGAIN:"))
            {
                string[] sep = {"DONTSHOWAGAIN:"};
                string[] params_ = newStatusText.Split(sep, StringSplitOptions.None);
                if (params_.Length >= 2)
                    ToLogic.WriteIniString("General", "JSDontShowAgain", params_[1]);

                ToLogic.ShowSearchHomePages(false);
            }
            else if (newStatusText.Contains("DRAGGING:"))
            {
                int num = GetItemNum(newStatusText);
                if (num > -1)
                {
                    ArrayList list = new ArrayList();
                    list.Add(num);
                    foreach(int item in list)
                        ToLogic.PrepareListPaneItemForDrag(item);

                    ToLogic.PrepareListPaneItemsForDrag();
                }
            }
            else if (newStatusText.Contains("DONEDRAGGING"))
            {
                oldStatusText = newStatusText;
            }
        }

        private int GetItemNum(string s)
        {
            string[] sep = {"ATTACHX"};
            string[] params_ = s.Split(sep, StringSplitOptions.None);
            if (params_.Length < 2)
                return -1;
            else
                return Int32.Parse(params_[1]);
        }

        private void HandleNavigating(object sender, WebBrowserNavigatingEventArgs args)
        {
            string url = args.Url.ToString().ToLowerInvariant();
            if (url == "javascript:void(0)")
            {
                args.Cancel = true;
                return;
            }

            PerfLog.LogEvent(PerfEvents.BROWSER_EVENT, "HandleNavigating: " + url);

            if (url.IndexOf("emailbody.html") >= 0)
                App.MainForm.AllowEmailImages = ToLogic.ReadIniBool("General", "AllowEmailImages", false);
            else
                App.MainForm.AllowEmailImages = true;
            
            if (ToLogic.CurrentTabIsEmail())
            {
                if (url != "about:blank" && url.IndexOf("res:") != 0 &&
                    url.IndexOf("file:") != 0 &&
                    !File.Exists(url) &&
                    url.IndexOf("javascript:") != 0 &&
                    url.IndexOf("mailto:") != 0)
                {
                    args.Cancel = true;
                    ToLogic.BrowseInNewWindow(args.Url.ToString());
                }
            }
        }
        
        public void UpdateBrowser(string html, bool justHighlight)
        {
            IHTMLDocument2 doc = (browser.Document == null) ? null : (IHTMLDocument2)browser.Document.DomDocument;
            if (doc == null)
            {
                Navigate("about:blank");
                ToLogic.ResetSearchHomePageShowing();
                doc = (browser.Document == null) ? null : (IHTMLDocument2)browser.Document.DomDocument;
                justHighlight = false;
            }
            if (doc != null)
            {
                if (! justHighlight)
                {
                    try
                    {
                        browser.Document.Write(html);
                    }
                    catch
                    {}
                    SetupBrowserEvents();
                }
                StartHighlighting(doc);
            }
        }
        
        bool AreAllEmpty(string[] list)
        {
            for (int i=0; i<list.Length; ++i)
            {
                if (list[i] != "")
                    return false;
            }
            return true;
        }

        bool AreAllDummy(string[] list)
        {
            for (int i=0; i<list.Length; ++i)
            {
                if (list[i] != "None")
                    return false;
            }
            return true;
        }
        
        private void GetDocumentAtPoint(ref IHTMLDocument2 doc, ref Point p)
        {
            IHTMLFramesCollection2 frames = doc.frames;
            if (frames == null)
                return;

            for (int i = 0; i < frames.length; ++i)
            {
                try
                {
                    object v = (object)i;
                    IHTMLWindow2 frame = (IHTMLWindow2)frames.item(ref v);
                    if (frame == null)
                        continue;

                    IHTMLEventObj ev = frame.@event;
                    if (ev == null)
                        continue;

                    int x = ev.x;
                    int y = ev.y;

                    IHTMLDocument2 doc2 = frame.document;
                    if (doc2 != null)
                    {
                        doc = doc2;
                        p.X = x;
                        p.Y = y;
                        GetDocumentAtPoint(ref doc, ref p);    // recursive following selection into all levels deep
                    }
                    break;
                }
                catch
                {}
            }
        }
        
        // returns true if menu was shown (CustomContact found).  Otherwise,
        // return false so the default menu can be shown instead.
        public bool ShowCustomMenu(int x, int y)
        {
            Point pt = new Point(x, y);
            pt = browser.PointToClient(pt);
            IHTMLDocument2 doc = (IHTMLDocument2)browser.Document.DomDocument;
            GetDocumentAtPoint(ref doc, ref pt);
            
            IHTMLSelectionObject sel = doc.selection;
            IHTMLTxtRange range = (IHTMLTxtRange)sel.createRange();
            string origText = range.text;
            if (origText == null)
                origText = "";
            
            if (origText == "")
                range.moveToPoint(pt.X, pt.Y);

            // maximize selection to the right
            while(range.moveEnd("character", 1) == 1)
            {
                if (Utils.ContainsInvalidEmailChar(range.text))
                {
                    range.moveEnd("character", -1);
                    break;
                }
            }
            
            // maximize selection to the left
            while(range.moveStart("character", -1) == -1)
            {
                if (Utils.ContainsInvalidEmailChar(range.text))
                {
                    range.moveStart("character", 1);
                    break;
                }
            }
            
            // it is possible we don't even have an email address selected, no problem
            string text = range.text;
            if (text == null)
                text = "";
            if (!Utils.IsEmailAddress(text))
                text = origText;
            
            string names, emails, okeys;
            uint flags = ToLogic.PseudoContactLookUp(origText, text,
                                                     out names, out emails, out okeys);
            if ((flags & (uint) PseudoContactLookUpFlags.foundName) != 0)
            {
                if ((flags & (uint) PseudoContactLookUpFlags.highlightText) != 0)
                    range.select();
                
                menu = new WPopMenu();

                string[] categories = {
                    "EE_SEND_EMAIL",
                    "EE_SCHEDULE_TIME",
                    "EE_ADD_TO_CONTACTS"
                };

                string[] nameslist  = Utils.NewlineSplit(names);
                string[] emailslist = Utils.NewlineSplit(emails);
                string[] okeyslist  = Utils.NewlineSplit(okeys);
                
                // put all emails as one item if caller says so, or if there's one email
                bool allOneCommands = (((flags & (uint) PseudoContactLookUpFlags.collapseSingleItemDisplay) != 0) ||
                                       (nameslist.Length == 1));
                
                for (int i=0; i<categories.Length; ++i)
                {
                    string id = categories[i];
                    
                    X1MenuItem cat = null;
                    if (allOneCommands)
                    {
                        // special handling for "ADD TO CONTACTS"
                        if (id == "EE_ADD_TO_CONTACTS" && !AreAllEmpty(okeyslist))
                        {
                            if (((flags & (uint) PseudoContactLookUpFlags.editExisting) != 0) &&
                                !AreAllDummy(okeyslist))
                            {
                                id = "EE_EDIT_CONTACT";
                            }
                            else
                                id = "";
                        }
                            
                        if (id != "")
                        {
                            cat = new X1MenuItem(id);
                            string[] args = {id, names, emails};
                            cat.Data = args;
                            cat.Click += new WEventHandler(HandleMenuItemClick);
                        }
                    }
                    else
                    {
                        // one command per email
                        for (int j=0; j<nameslist.Length; ++j)
                        {
                            if (id == "EE_ADD_TO_CONTACTS" && okeyslist[j] != "")
                                continue;

                            if (cat == null)
                                cat = new X1MenuItem(id);

                            string name = nameslist[j];
                            string email = emailslist[j];
                            string entry = ((name == "") ? email : (name + " [" + email + "]"));
                                                        
                            entry = entry.Replace("_", "__");       // enforce underscores display
                                
                            X1MenuItem item = new X1MenuItem(entry);
                            string[] args = {id, name, email};
                            item.Data = args;
                            item.Click += new WEventHandler(HandleMenuItemClick);
                            
                            cat.Items.Add(item);
                        }
                    }
                    
                    if (cat != null)
                        menu.Items.Add(cat);
                }
                
                menu.IsOpen = true;
                
                return true;
            }
            return false;
        }

        private static void HandleMenuItemClick(object sender, WEventArgs args)
        {
            X1MenuItem s = (X1MenuItem) sender;
            string[] dataargs = (string[]) s.Data;
            string cmd = dataargs[0];
            string name  = dataargs[1];
            string email = dataargs[2];

            int actionCode = 0;
            if (cmd == "EE_SEND_EMAIL")
            {
                actionCode = (int) PseudoContactAction.SendEmail;
            }
            else if (cmd == "EE_SCHEDULE_TIME")
            {
                actionCode = (int) PseudoContactAction.ScheduleTime;
            }
            else if (cmd == "EE_ADD_TO_CONTACTS")
            {
                actionCode = (int) PseudoContactAction.AddToContacts;
            }
            else if (cmd == "EE_EDIT_CONTACT")
            {
                actionCode = (int) PseudoContactAction.EditContact;
            }
            ToLogic.PseudoContactAction(actionCode, name, email);
        }
    }
}
