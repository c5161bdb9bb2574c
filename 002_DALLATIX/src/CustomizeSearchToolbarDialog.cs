/*
 * Lets the user choose and order the commands on the main window's search toolbar. On load, the
 * selected list is filled from the X1Button children now on the toolbar. The available list gets
 * every menu command not already there. The add, remove and move logic is shared from
 * CustomizeDialog. A changed flag records whether any edit button was clicked, and OK rebuilds the
 * toolbar only when it was set.
 */
namespace DALLATIX
{
    public class CustomizeSearchToolbarDialog : CustomizeDialog
    {
        /// <summary>
        /// Starts false in the constructor, is set by HandleSelectedChange and is read only in
        /// HandleOkButtonClick.
        /// </summary>
        bool changed;

        public CustomizeSearchToolbarDialog()
        {
            Title = ToLogic.GetTranslatedText("CustomizeSearchToolbarDialog.Title");
            changed = false;
            Loaded += new System.Windows.RoutedEventHandler(HandleLoaded);
        }

        void HandleLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Collections.Generic.List<X1RoutedCommand> contained =
                new System.Collections.Generic.List<X1RoutedCommand>();

            // Children that are not X1Button are skipped, so they never appear in either list.
            foreach (object con in App.MainForm.searchToolbar.Children)
            {
                if (con is X1Button)
                {
                    X1Button button = con as X1Button;
                    selectedListBox.Items.Add(SearchToolbarListItem.Create(
                        button.X1Command, this));
                    contained.Add(button.X1Command);
                }
            }

            foreach (X1RoutedCommand command in Commands.MenuCommands)
                if (!contained.Contains(command))
                    availableListBox.Items.Add(SearchToolbarListItem.Create(
                        command, this));

            // Any add, remove or move marks the dialog as changed. A double-click raises the add or
            // remove button's Click, so it sets the flag too.
            moveUpButton.Click += new System.Windows.RoutedEventHandler(HandleSelectedChange);
            moveDownButton.Click += new System.Windows.RoutedEventHandler(HandleSelectedChange);
            removeButton.Click += new System.Windows.RoutedEventHandler(HandleSelectedChange);
            addButton.Click += new System.Windows.RoutedEventHandler(HandleSelectedChange);

            UpdateButtons();
        }

        void HandleSelectedChange(object sender, System.Windows.RoutedEventArgs e)
        {
            changed = true;
        }

        // The OK button was clicked: rebuild the search toolbar from the selected commands

        protected override void HandleOkButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // When nothing was edited, the toolbar is left untouched and the dialog still closes
            // with a true result.
            if (changed)
            {
                App.MainForm.searchToolbar.BeginCustomize();
                foreach (SearchToolbarListItem item in selectedListBox.Items)
                {
                    // Buttons are added in the selected list's top-to-bottom order, which becomes
                    // the toolbar order.
                    App.MainForm.searchToolbar.Children.Add(new X1Button(item.Command));
                }
                App.MainForm.searchToolbar.EndCustomize();
            }

            DialogResult = true;
        }

        protected override int GetItemIndex (CustomizeListItem item)
        {
            SearchToolbarListItem searchItem = item as SearchToolbarListItem;

            // Gives the removed item's position in MenuCommands so the base class can put it back
            // near its old place; IndexOf yields -1 for a command not in that list, which the base
            // class treats as append.
            return Commands.MenuCommands.IndexOf(searchItem.Command);
        }
    }
}
