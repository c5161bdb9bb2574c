/*
 * Edits one search expression per source for one column of the selected node.
 * ShowAdvancedSearchDialog reads newline-separated source names and expressions from ToLogic, adds
 * them through AddTerms, and shows the dialog. HandleLoaded then builds a label and a text box for
 * each entry. On OK the text box contents are copied back into terms, and the caller joins them
 * into a list for ToLogic. It returns the first entry as the current expression. Entry i of
 * sources, terms and boxes always describes the same source.
 */
namespace DALLATIX
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AdvancedSearchDialog.xaml
    /// </summary>
    public partial class AdvancedSearchDialog : Window
    {
        public AdvancedSearchDialog()
        {
            InitializeComponent();

            Title = ToLogic.GetTranslatedText("TAdvancedSearchDialog.TAdvancedSearchDialog");
            dividerLabel.Content = ToLogic.GetTranslatedText("TAdvancedSearchDialog.DividerLabel");
            okButton.Content = ToLogic.GetTranslatedText("TAdvancedSearchDialog.OKButton");
            cancelButton.Content = ToLogic.GetTranslatedText("TAdvancedSearchDialog.CancelButton");

            sources = new List<string>();
            terms = new List<string>();
            boxes = new List<TextBox>();
        }

        /// <summary>
        /// Layout waits for Loaded, so the boxes are built only after ShowAdvancedSearchDialog has
        /// added every term.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);

            // set up the horizontal ordering of the buttons
            LayoutSources();
        }

        private void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Transfer the text to the terms list
            for (int i = 0; i < terms.Count; ++i)
            {
                // LayoutSources made exactly one box per entry, in the same order as terms, so
                // index i pairs each box with its term.
                terms[i] = boxes[i].Text;
            }
            DialogResult = true;
        }

        /// <summary>
        /// Go fetch the current node's Advanced Search Dialog expressions
        /// </summary>
        public static bool ShowAdvancedSearchDialog(
            int column, string editText,
            ref string expression,
            ref bool hasFederateExpressions)
        {
            AdvancedSearchDialog dlg = new AdvancedSearchDialog();

            string sourceList = "";
            string termList = "";
            // On failure the dialog is never shown, and the caller's ref arguments keep their
            // values.
            if (!ToLogic.GetSelectedNodeASDInfo(column, ref sourceList, ref termList))
                return false;

            // Populate names and expressions; they will always have the same length.
            string[] sourceNames = Utils.NewlineSplit(sourceList);
            string[] expressions = Utils.NewlineSplit(termList);

            // The edit text always goes in first with no source name, so it becomes entry 0 under
            // the translated "any source" label.
            dlg.AddTerms("", editText);
            for (int i = 0; i < sourceNames.Length; ++i)
            {
                dlg.AddTerms(sourceNames[i], expressions[i]);
            }

            if (Utils.X1ShowDialog(dlg))
            {
                expressions = new string[dlg.terms.Count];
                dlg.terms.CopyTo(expressions);
                // For example, terms ["foo", "a"] are sent as "foo\r\na\r\n", so every entry ends
                // with a line break, including the last. The expression is assigned only if
                // ToLogic accepts this list.
                if (ToLogic.SetSelectedNodeASDInfo(column, string.Join("\r\n", expressions) + "\r\n", ref hasFederateExpressions))
                {
                    expression = dlg.terms[0]; // First one is always "this version"
                    return true;
                }
            }

            return false;
        }

        private void AddTerms(string sourceName, string expression)
        {
            // An empty name is accepted only as the first entry. A later empty name is dropped
            // together with its expression, which keeps sources and terms the same length.
            if (sourceName == "")
            {
                if (sources.Count != 0)
                    return; // Can only have one "any source" term

                sourceName = ToLogic.GetTranslatedText("IDS_ANY_SOURCE");
            }

            sources.Add(sourceName);
            terms.Add(expression);
        }

        private void LayoutSources()
        {
            // Each entry takes two 20-unit rows, and one 20-unit gap follows the first entry. With
            // 3 entries the height is (3*2+1)*20 = 140, which matches the last box's top at 120
            // plus its row.
            scrollViewGrid.Height = (sources.Count * 2 + 1) * 20;
            TextBox firstBox = null;

            int y = 0;
            for (int i = 0; i < sources.Count; ++i)
            {
                if (i == 1)
                    y += 20; // Gap after "this version" term

                // Add a label for the source name
                Label label = new Label();
                this.scrollViewGrid.Children.Add(label);
                label.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                label.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                label.Margin = new Thickness(0, y, 4, 0);
                label.Content = sources[i] + ":";
                y += 20;

                // Add a text box for the expression
                TextBox textBox = new TextBox();
                this.scrollViewGrid.Children.Add(textBox);
                textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                textBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                textBox.Margin = new Thickness(0, y, 4, 0);
                textBox.Text = terms[i];
                y += 20;

                boxes.Add(textBox);
                // Putting the caret at the end means typing adds to the existing expression.
                textBox.CaretIndex = textBox.Text.Length;
                if (firstBox == null)
                    firstBox = textBox;
            }

            // Focus on the first box
            if (firstBox != null)
                firstBox.Focus();
        }

        List<string> sources;
        List<string> terms;
        List<TextBox> boxes;
    }
}
