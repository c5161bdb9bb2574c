/*
 * Edits a single-line annotation that callers read and write through Annotation. Tabs and line
 * breaks become spaces in three cases: on OK, on Return, and after each paste the text box
 * handles. After a paste, the caret also shifts back by however much the text got shorter.
 */
namespace DALLATIX
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AnnotateDialog.xaml
    /// </summary>
    public partial class AnnotateDialog : Window
    {
        public AnnotateDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("AnnotateDialog.Title");
            descriptionLabel.Content = ToLogic.GetTranslatedText("AnnotateDialog.Description");
            okButton.Content = ToLogic.GetTranslatedText("AnnotateDialog.OKButton");
            cancelButton.Content = ToLogic.GetTranslatedText("AnnotateDialog.CancelButton");

            // Hook paste, to allow cursor repositioning after stripping control characters
            annotationText.AddHandler(
                System.Windows.Input.CommandManager.ExecutedEvent,
                new RoutedEventHandler(CommandExecuted),
                true);
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            AcceptAnnotation();
        }

        private void AcceptAnnotation()
        {
            StripControlCharacters();
            DialogResult = true;
        }

        public string Annotation
        {
            get
            {
                return annotationText.Text;
            }
            set
            {
                annotationText.Text = value;
            }
        }

        private void HandleAnnotationTextPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return never enters the text as a newline. It accepts the dialog instead, and
            // marking it handled stops the key from going further.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                AcceptAnnotation();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The handler is registered with handledEventsToo set, so it still runs after the text box
        /// has handled the command. It acts only on a Paste that the text box has already marked
        /// handled.
        /// </summary>
        private void CommandExecuted(object sender, RoutedEventArgs e)
        {
            if (((e as System.Windows.Input.ExecutedRoutedEventArgs).Command == System.Windows.Input.ApplicationCommands.Paste) &&
                e.Handled)
            {
                // Cursor needs to be adjusted if contents were modified
                int originalLength = annotationText.Text.Length;
                int originalPos = annotationText.CaretIndex;
                if (StripControlCharacters())
                {
                    // For example, the text has 10 characters and the caret is at 6 after pasting
                    // "x\r\ny". The CRLF becomes one space, the length drops to 9, and the caret
                    // moves to 6 + 9 - 10 = 5. Tabs turn into one space each, so they never move
                    // the caret.
                    annotationText.CaretIndex = originalPos + annotationText.Text.Length - originalLength;
                }
            }
        }

        private bool StripControlCharacters()
        {
            bool foundControlChars = false;
            string s = annotationText.Text;
            if (s.IndexOf('\t') >= 0)
            {
                s = s.Replace('\t', ' ');
                foundControlChars = true;
            }
            if (s.IndexOf('\r') >= 0 || s.IndexOf('\n') >= 0)
            {
                // CRLF pairs are replaced first so each pair becomes one space. Replacing the
                // single characters first would turn "a\r\nb" into "a  b" instead of "a b".
                s = s.Replace("\r\n", " ");
                s = s.Replace('\r', ' ');
                s = s.Replace('\n', ' ');
                foundControlChars = true;
            }

            if (foundControlChars)
            {
                annotationText.Text = s;
            }
            // This is true only when the text was rewritten, and CommandExecuted relies on it to
            // decide whether the caret needs moving.
            return foundControlChars;
        }
    }
}
