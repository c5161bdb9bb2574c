/*
 * Supplies the shared behaviour of the customize dialogs: an available and a selected list of
 * CustomizeListItem, with add, remove, move up and move down buttons. The buttons are enabled
 * according to which list has focus and what it has selected. Subclasses fill the lists and
 * implement HandleOkButtonClick to apply the result. They may also override GetItemIndex to
 * control where a removed item returns. SearchToolbarListItem is the item type for the search
 * toolbar dialog and pairs a caption and icon with the command it stands for.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows;
using System;
using Microsoft.Win32;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for CustomizeDialog.xaml
    /// </summary>
    public abstract partial class CustomizeDialog : Window
    {
        /// <summary>
        /// Each subclass decides what OK applies; cancel needs no override because it only sets
        /// DialogResult.
        /// </summary>
        protected abstract void HandleOkButtonClick(object sender, RoutedEventArgs e);

        public CustomizeDialog()
        {
            InitializeComponent();

            okButton.Content = ToLogic.GetTranslatedText("CustomizeDialog.OkButton");
            cancelButton.Content = ToLogic.GetTranslatedText("CustomizeDialog.CancelButton");
            availableLabel.Content = ToLogic.GetTranslatedText("CustomizeDialog.Available");
            selectedLabel.Content = ToLogic.GetTranslatedText("CustomizeDialog.Selected");
            moveUpButton.Content = ToLogic.GetTranslatedText("CustomizeDialog.MoveUpButton");
            moveDownButton.Content = ToLogic.GetTranslatedText("CustomizeDialog.MoveDownButton");
            addButton.Content = ">>";
            removeButton.Content = "<<";

            // Both lists take the main window's control brush so they match its background.
            selectedListBox.Background = App.MainForm.controlBrush;
            availableListBox.Background = App.MainForm.controlBrush;
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        void HandleCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void HandleSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateButtons();
        }

        void HandleFocusChanged(object sender, RoutedEventArgs e)
        {
            UpdateButtons();
        }

        void HandleAddButtonClick(object sender, RoutedEventArgs e)
        {
            // Move the selected item in the available list to the first place in the selected list

            CustomizeListItem item = (CustomizeListItem)availableListBox.SelectedItem;
            if (item == null)
                return;

            availableListBox.Items.Remove(item);
            // A newly added item goes to the top of the selected list, and focusing that list
            // makes UpdateButtons treat it as the active side.
            selectedListBox.Items.Insert(0, item);
            selectedListBox.Focus();
            selectedListBox.ScrollIntoView(item);
            selectedListBox.SelectedItem = item;
        }

        protected virtual int GetItemIndex (CustomizeListItem item)
        {
            // The default of -1 means a removed item always goes to the end of the available list.
            return -1;
        }

        void HandleRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            CustomizeListItem item = (CustomizeListItem)selectedListBox.SelectedItem;
            if (item == null)
                return;

            selectedListBox.Items.Remove(item);

            int index = GetItemIndex(item);
            // An index past the end also falls back to appending, for example 7 when only 5 items
            // are available, since Insert accepts only indexes up to the item count.
            if (index == -1 || index >= availableListBox.Items.Count)
                availableListBox.Items.Add(item);
            else
                availableListBox.Items.Insert(index, item);
        }

        void HandleMoveUpButtonClick(object sender, RoutedEventArgs e)
        {
            MoveSelectedButton(-1);
        }

        void HandleMoveDownButtonClick(object sender, RoutedEventArgs e)
        {
            MoveSelectedButton(1);
        }

        void MoveSelectedButton(int delta)
        {
            CustomizeListItem item = (CustomizeListItem)selectedListBox.SelectedItem;
            if (item == null)
                return;

            // The target index is taken before removal. Moving down from index 2 gives 3; after
            // removal the former item 3 shifts to 2, so inserting at 3 puts the moved item just
            // after it. UpdateButtons disables moving past either end, which keeps the index in
            // range.
            int index = selectedListBox.Items.IndexOf(item) + delta;
            selectedListBox.Items.Remove(item);
            selectedListBox.Items.Insert(index, item);
            selectedListBox.SelectedItem = item;
            selectedListBox.ScrollIntoView(item);
            selectedListBox.Focus();
            UpdateButtons();
        }

        protected void UpdateButtons()
        {
            // Focus may rest on the list box itself or on one of its items, so both are checked.
            // The casts hold because every item is a ListBoxItem subclass.
            if (availableListBox.IsFocused || 
                (availableListBox.SelectedItem != null && 
                       ((ListBoxItem)availableListBox.SelectedItem).IsFocused))
            {
                addButton.IsEnabled = availableListBox.SelectedItem != null;
                removeButton.IsEnabled = false;
                moveUpButton.IsEnabled = false;
                moveDownButton.IsEnabled = false;
            }
            else if (selectedListBox.IsFocused ||
                (selectedListBox.SelectedItem != null && 
                       ((ListBoxItem)selectedListBox.SelectedItem).IsFocused))
            {
                addButton.IsEnabled = false;
                removeButton.IsEnabled = selectedListBox.SelectedItem != null;
                // Move up needs an item below the top, and move down needs one above the bottom.
                moveUpButton.IsEnabled = selectedListBox.SelectedItem != null && selectedListBox.SelectedIndex > 0;
                moveDownButton.IsEnabled = selectedListBox.SelectedItem != null  
                    && selectedListBox.SelectedIndex < selectedListBox.Items.Count - 1;
            }
            else
            {
                addButton.IsEnabled = false;
                removeButton.IsEnabled = false;
                moveUpButton.IsEnabled = false;
                moveDownButton.IsEnabled = false;
            }
        }

        public void HandleDoubleClick (object sender, System.Windows.Input.MouseEventArgs args)
        {
            // The sender is the double-clicked item. Raising Click rather than calling a handler
            // runs every Click subscriber, so subclass handlers such as the search toolbar
            // dialog's change tracking also run.
            if (availableListBox.Items.Contains(sender))
                addButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            else if(selectedListBox.Items.Contains(sender))
                removeButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }

    class SearchToolbarListItem : CustomizeListItem
    {
        X1RoutedCommand command;

        public static SearchToolbarListItem Create(X1RoutedCommand command, CustomizeSearchToolbarDialog dlg)
        {
            string caption;

            // Ampersands are stripped from the translated caption so they do not show as text.
            caption = ToLogic.GetTranslatedText("TDesktopMainForm." + command.Name).Replace("&", "");
            // An empty IconName gives no icon; otherwise the icon is loaded as an application
            // resource from the Icons folder.
            BitmapSource iconBitmap = command.IconName == "" ? null :
                new BitmapImage (new Uri("pack://application:,,,/Icons/" + command.IconName + ".ico"));

            SearchToolbarListItem item = new SearchToolbarListItem (caption, 
                iconBitmap, false, dlg);  
            // Set after construction because the base constructor takes no command.
            item.command = command;   
            
            return item;
        }
        
        SearchToolbarListItem (string caption, BitmapSource icon, bool isMenu, CustomizeDialog dlg) : 
            base (caption, icon, isMenu, dlg)
        {
        }

        public X1RoutedCommand Command
        {
            get
            {
                return command;
            }
        }
	}
}
