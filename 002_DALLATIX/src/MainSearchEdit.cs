using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace DALLATIX
{
    /// <summary>
    /// The single editable search box: keeps a history of recent terms, fixes quotes as text is
    /// typed, and postpones searches while earlier key events are still queued.
    /// </summary>
    public class MainSearchEdit : ComboBox
    {
        private const string HISTORY_FILE = "\\searchhistory.xml";
        private const int HISTORY_VERSION = 1;
        /// <summary>
        /// Both loading and saving stop at this many entries, and AddNewSearchTerm trims the list
        /// to it.
        /// </summary>
        private const int MAX_HISTORY_LENGTH = 15;
        private const int DEFAULT_WIDTH = 220;

        TextBox textBox;
        Boolean ignoreNextSetFocus;
        Boolean inSearchTextChanged;
        Boolean updatePostponed;

        public static MainSearchEdit mainSearchEdit;

        public MainSearchEdit()
            : base()
        {
            // The static mainSearchEdit reference allows only one instance per process; a second
            // construction throws.
            if (mainSearchEdit != null)
                throw new Exception("Attempt to create more than one main search edit");
            mainSearchEdit = this;

            // Initialize items from history file

            LoadHistory();

            // Set window style and size before getting HWND

            this.IsEditable = true;
            this.IsReadOnly = false;
            this.inSearchTextChanged = false;

            this.Margin = new Thickness(3, 3, 0, 4);
            this.Width = DEFAULT_WIDTH;

            this.IsTextSearchEnabled = false;

            this.SelectionChanged += new SelectionChangedEventHandler(HandleSelectionChanged);
            this.LostFocus += new RoutedEventHandler(HandleLostFocus);
            this.PreviewKeyDown += new KeyEventHandler(HandlePreviewKeyDown);
            this.KeyUp += new KeyEventHandler(HandleKeyUp);

            // Get associated combo and edit boxes

            this.Loaded += new RoutedEventHandler((object a, RoutedEventArgs b) =>
            {
                // Listen for paste commands and text changes

                textBox = (TextBox)Template.FindName("PART_EditableTextBox", this);
                if (textBox == null)
                    throw new Exception("Could not find main search text box");
                else
                {
                    // handledEventsToo is true because the text box marks Paste as handled itself;
                    // HandleCommandExecuted relies on seeing only handled pastes.
                    textBox.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(HandleCommandExecuted), true);
                    textBox.TextChanged += new TextChangedEventHandler(SearchTextChanged);
                }
            });
        }

        public void IgnoreNextSetFocus()
        {
            ignoreNextSetFocus = true;
        }

        public void SetFocus()
        {
            // Lets a caller suppress exactly one focus request; the flag is cleared either way.
            if (ignoreNextSetFocus == false)
                textBox.Focus();
            ignoreNextSetFocus = false;
        }

        private void HandleCommandExecuted(Object sender, RoutedEventArgs args)
        {
            if (args.Handled && ((ExecutedRoutedEventArgs)args).Command == ApplicationCommands.Paste)
            {
                App.MainForm.HandleSearchChanged();
                AddNewSearchTerm(textBox.Text);
            }
        }

        private void AddNewSearchTerm(string term)
        {
            // Every search is logged, including an empty one, before the empty term is rejected.
            AuditLog.NewSearch(term);

            if (term == "")
                return;

            // Adding something to the history causes a text change event, so we need
            // to remember the current contents before we do it

            string contents = textBox.Text;

            // Put the new term at the front of the history

            Items.Remove(term);
            // Removing first keeps each term once; e.g. history [b, a] plus "a" gives [a, b].
            this.Items.Insert(0, term);

            textBox.Text = contents;

            // Only one item is added per call, so dropping a single item at the limit keeps the
            // count at most 15.
            if (this.Items.Count > MAX_HISTORY_LENGTH)
                this.Items.RemoveAt(MAX_HISTORY_LENGTH);

            SaveHistory();
        }

        private void LoadHistory()
        {
            string historyFile = ToLogic.GetDataPath() + HISTORY_FILE;
            if (File.Exists(historyFile) == false)
                return;

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.CloseInput = true;
            XmlReader reader = XmlReader.Create(new StreamReader(historyFile), xmlSettings);

            // Cleared only after the file is found to exist.
            this.Items.Clear();

            try
            {
                while (true)
                {
                    reader.Read();
                    if (reader.EOF)
                        break;

                    if (reader.NodeType == XmlNodeType.Whitespace)
                        continue;
                    else if (reader.NodeType == XmlNodeType.EndElement)
                        break;
                    else if (reader.Name == "SearchHistory" && reader.IsStartElement())
                    {
                        string version = reader.GetAttribute("version");
                        // A different version stops reading and leaves the history empty.
                        if (version != HISTORY_VERSION.ToString())
                            break;
                    }
                    else if (reader.Name == "entry")
                        if (reader.IsStartElement())
                        {
                            string term = reader.GetAttribute("term");
                            this.Items.Add(term);
                            if (this.Items.Count >= MAX_HISTORY_LENGTH)
                                break;
                        }
                }
            }
            catch (Exception ex)
            {
            }

            finally
            {
                reader.Close();
            }
        }

        private void SaveHistory()
        {
            int n = 0;
            string historyFile = ToLogic.GetDataPath() + HISTORY_FILE;

            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.CloseOutput = true;
            xmlSettings.Indent = true;
            XmlWriter writer = XmlWriter.Create(new StreamWriter(historyFile), xmlSettings);

            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("SearchHistory");
                writer.WriteAttributeString("version", HISTORY_VERSION.ToString());

                foreach (Object o in this.Items)
                {
                    if (o is string)
                    {
                        writer.WriteStartElement("entry");
                        writer.WriteAttributeString("term", o as string);
                        writer.WriteEndElement();
                        n++;
                    }
                    // Entries that are not strings are skipped and do not count toward the limit.
                    if (n >= MAX_HISTORY_LENGTH)
                        break;
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            catch (Exception ex)
            {
            }
            finally
            {
                writer.Close();
            }
        }

        public void SetText(string text)
        {
            Text = text;
            // Clearing the selection stops the drop-down from replacing the text just set with a
            // history item.
            this.SelectedItem = null;
        }

        private void HandlePreviewKeyDown(Object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Tab)
            {
                App.MainForm.ResultsPane.SetFocusToListPane();
                args.Handled = true;
            }
        }

        private void SearchTextChanged(Object sender, TextChangedEventArgs args)
        {
            // Changing textBox.Text below raises TextChanged again; the flag makes that nested
            // call return at once.
            if (inSearchTextChanged)
                return; // Prevent recursion - not a good idea to call our own List()!

            inSearchTextChanged = true;
            try
            {
                string fixedText = textBox.Text;
                Utils.MaybeFixQuotes(ref fixedText);
                if (fixedText != textBox.Text)
                    textBox.Text = fixedText;

                PerfLog.LogEvent(PerfEvents.SEARCH_TEXT_CHANGED, "Search text changed: \"" + textBox.Text + "\"");

                // If no comms processing in progress, handle the change immediately.
                // Qt can only handle one comms request at a time, so the more of these we do discard the better the
                // chance something will actually get processed. (Important in odd situations like slow networks)

                if (ToLogic.KeyDownEventsAreQueued() == false)
                {
                    App.MainForm.SearchKeyPressed();
                    updatePostponed = false;
                }
                else
                    updatePostponed = true;
            }

            finally
            {
                inSearchTextChanged = false;
            }
        }

        /// <summary>
        /// Meant to be called regularly so a postponed search runs once queued key events have
        /// drained.
        /// </summary>
        public void Update()
        {
            if (updatePostponed && ToLogic.KeyDownEventsAreQueued() == false)
            {
                App.MainForm.SearchKeyPressed();
                updatePostponed = false;
            }
        }

        private void HandleKeyUp(Object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Return)
            {
                App.MainForm.HandleSearchChanged();
                AddNewSearchTerm(textBox.Text);
                if (App.MainForm.searchInterfaceMode != SearchInterfaceMode.STANDARD_REFINE)
                    ToLogic.HandleFederatorSearchButtonClick(); // Don't save refine search properties
            }
            else if (args.Key == Key.Escape)
            {
                App.MainForm.ClearMainSearchEdit();
            }
            else if (args.Key == Key.Down)
            {
                if (Utils.ShiftKeyIsDown())
                {
                    // Shift+Down only requests a focus move to the results list and skips the
                    // selection reset below.
                    App.MainForm.setFocusToListPane = true;
                    args.Handled = true;
                    return;
                }
            }

            // Up and Down are left alone so the user can still browse the drop-down history.
            if ((args.Key != Key.Down) && (args.Key != Key.Up) && (this.SelectedItem != null))
            {
                // If the user has played with the drop-down list, make sure we undo it.
                // In particular this includes the (probably incorrect) selection of an item that we
                // move on to the top of the stack.

                string oldText = textBox.Text;

                this.SelectedItem = null;

                // Setting self edit box to null makes cursor start. Put it back to where it was,
                // and don't move selection

                textBox.Text = oldText;
                // Puts the caret at the end with nothing selected, e.g. "abc" leaves the caret at
                // position 3.
                textBox.Select(oldText.Length, 0);
            }

            if (App.MainForm.searchInterfaceMode != SearchInterfaceMode.STANDARD_REFINE)
            {
                App.MainForm.ShowMustSearchHint(true, null);
                Background = App.MainForm.sarBrush;
            }
        }

        private void HandleLostFocus(Object sender, RoutedEventArgs args)
        {
            // Leaving the box records the current text in the history just as Enter does.
            AddNewSearchTerm(textBox.Text);
        }

        private void HandleSelectionChanged(Object sender, SelectionChangedEventArgs args)
        {
            if (args.AddedItems.Count > 0)
            {
                // The history holds only strings, so the added item can be cast directly.
                textBox.Text = (string)args.AddedItems[0];
                textBox.SelectAll();
                App.MainForm.HandleSearchChanged();
            }

            // Swallow with prejudice. We can set SelectedItem to null for no good reason (as in HandleKeyUp)
            // and any one of a number of events can result in this firing with nothing in SelectedItems

            args.Handled = true;
        }

        public Boolean HasFocus
        {
            get
            {
                return textBox.IsFocused;
            }
        }

        public bool UpdatePostponed
        {
            set { updatePostponed = value; }
        }
    }
}
