/*
 * Lets the user choose and order the buttons and menus on the main window's actions toolbar, and
 * saves that choice. On load, the selected list mirrors the toolbar's current PSAButton and
 * PSAMenu items. The available list holds every other top-level button and every other menu. Add,
 * remove and move edit only the two lists, while two PSAItem lists record what was added or moved
 * and what was deleted. OK refills the toolbar from the selected list, saves a customization entry
 * for each recorded item and refreshes the toolbar buttons; cancel leaves the toolbar as it was.
 * CustomizeListItem builds the icon-and-caption row shown in the lists, and ButtonListItem ties
 * such a row to its PSAItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for CustomizeToolbarDialog.xaml
	/// </summary>
	public partial class CustomizeToolbarDialog : Window
	{
        /// <summary>
        /// Items added to the selected list or moved inside it, each saved as not deleted on OK.
        /// The list is created in HandleLoaded, so edit handlers depend on loading having run
        /// first.
        /// </summary>
        List<PSAItem>       addedOrMoved;
        /// <summary>
        /// Items removed from the selected list, each saved as deleted on OK. Adding an item back
        /// takes it out of this list again.
        /// </summary>
        List<PSAItem>       deleted;

        public CustomizeToolbarDialog ()
        {
            InitializeComponent ();

            Title = ToLogic.GetTranslatedText("CustomizeToolbarDialog.Title");
            okButton.Content = ToLogic.GetTranslatedText("CustomizeToolbarDialog.OkButton");
            cancelButton.Content = ToLogic.GetTranslatedText("CustomizeToolbarDialog.CancelButton");
            availableLabel.Content = ToLogic.GetTranslatedText("CustomizeToolbarDialog.Available");
            selectedLabel.Content = ToLogic.GetTranslatedText("CustomizeToolbarDialog.Selected");
            moveUpButton.Content = ToLogic.GetTranslatedText("CustomizeToolbarDialog.MoveUpButton");
            moveDownButton.Content = ToLogic.GetTranslatedText("CustomizeToolbarDialog.MoveDownButton");
            addButton.Content = ">>";
            removeButton.Content = "<<";

            selectedListBox.Background = App.MainForm.controlBrush;
            availableListBox.Background = App.MainForm.controlBrush;
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);

            addedOrMoved = new List<PSAItem>();
            deleted = new List<PSAItem>();

            // Fill the NEW list with buttons/menus that are currently in the toolbar

            PSAToolbar toolbar = App.MainForm.actionsToolbar;

            // Toolbar items that are neither PSAButton nor PSAMenu are not listed, and so are not
            // added back by OK.
            foreach (PSAItem item in toolbar.Items)
            {
                if (item is PSAButton)
                {
                    PSAButton psabutton = item as PSAButton;
                    selectedListBox.Items.Add(new ButtonListItem(
                        psabutton.Caption, psabutton.Icon, psabutton, this));
                }
                else if (item is PSAMenu)
                {
                    PSAMenu psamenu = item as PSAMenu;
                    selectedListBox.Items.Add(new ButtonListItem(
                        psamenu.Caption, psamenu.Icon, psamenu, this));
                }
            }
            
            // Fill the AVAILABLE list with buttons/menus that aren't currently in the toolbar

            foreach (PSAButton button in Actions.AllButtons)
            {
                // Buttons with a ParentMenu belong to a menu and are not offered on their own.
                if (!toolbar.Items.Contains(button) && button.ParentMenu == null)
                {
                    // Buttons are listed before menus, each group in its Actions order, which is
                    // the order HandleRemoveButtonClick relies on when it reinserts items.
                    availableListBox.Items.Add(new ButtonListItem(
                        button.Caption, button.Icon, button, this));
                }
            }

            foreach (PSAMenu menu in Actions.AllMenus)
            {
                if (!toolbar.Items.Contains(menu))
                {
                    availableListBox.Items.Add(new ButtonListItem(
                        menu.Caption, menu.Icon, menu, this));
                }
            }

            UpdateButtons();
        }

        // The OK button was clicked: rebuild the toolbar and save the customization

        void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            PSAToolbar toolbar = App.MainForm.actionsToolbar;

            // The toolbar is refilled in the selected list's order. Locked stays set through the
            // rebuild and all saves and is released just before closing.
            toolbar.Clear();
            toolbar.Locked = true;
            
            foreach (ButtonListItem item in selectedListBox.Items)
            {
                if (item.PSA is PSAButton)
                    toolbar.AddButton(item.PSA.Handle);
                else
                    toolbar.AddMenu(item.PSA as PSAMenu);
            }
            
            // Each recorded item is saved with a deleted flag: false for added or moved, true for
            // removed.
            foreach (PSAItem psa in addedOrMoved)
                ToLogic.SaveActionBarCustomization(psa.Handle, false);

            foreach (PSAItem psa in deleted)
                ToLogic.SaveActionBarCustomization(psa.Handle, true);

            // Runs only after the rebuild and all customization saves are done.
            ToLogic.UpdateToolbarButtons();

            toolbar.Locked = false;
            DialogResult = true;
        }

		// The CANCEL button was clicked: close the dialog window

		void HandleCancelButtonClick (object sender, RoutedEventArgs e)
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

            ButtonListItem item = (ButtonListItem)availableListBox.SelectedItem;
            if (item == null)
                return;

            availableListBox.Items.Remove(item);
            // Same placement as the base dialog: the added item goes to the top of the selected
            // list and is selected there.
            selectedListBox.Items.Insert(0, item);
            selectedListBox.Focus();
            selectedListBox.ScrollIntoView(item);
            selectedListBox.SelectedItem = item;

            // The item counts as added; if it was removed earlier in this session, its pending
            // delete is cancelled.
            addedOrMoved.Add(item.PSA);
            deleted.Remove(item.PSA);
        }

        void HandleRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            ButtonListItem item = (ButtonListItem)selectedListBox.SelectedItem;
            if (item == null)
                return;

            selectedListBox.Items.Remove(item);

            // Find where to insert the item in the available list: the list is sorted to allow this
            // All PSAButtons are in the order of AllButtons, all PSAMenus in the order of AllMenus,
            // and all PSAButtons come before all PSAMenus

            int  sortKey = 0;

            // Sort key example: with 5 entries in AllButtons, the button at index 3 gets key 3 and
            // the menu at index 2 in AllMenus gets key 5 + 2 = 7, so every button sorts before
            // every menu.
            if (item.PSA is PSAButton)
            {
                sortKey = Actions.AllButtons.IndexOf(item.PSA as PSAButton);
            }
            else
            {
                sortKey = Actions.AllButtons.Count + Actions.AllMenus.IndexOf(item.PSA as PSAMenu);
            }

            // Positionate before the first of the available buttons with bigger or equal position

            for (int i = 0; i < availableListBox.Items.Count; i++)
            {
                PSAItem    otherItem = ((ButtonListItem)availableListBox.Items[i]).PSA;
                int        otherSortKey;

                if (otherItem is PSAButton)
                {
                    otherSortKey = Actions.AllButtons.IndexOf(otherItem as PSAButton);
                }
                else
                {
                    otherSortKey = Actions.AllButtons.Count + Actions.AllMenus.IndexOf(otherItem as PSAMenu);
                }

                // The item goes before the first available item whose key is equal or larger. With
                // available keys 1, 4, 8 and a key of 7, it lands before 8 at position 2.
                if (otherSortKey >= sortKey)
                {
                    availableListBox.Items.Insert(i, item);
                    break;
                }
            }

            // Positionate at the end of the available buttons

            if (!availableListBox.Items.Contains(item))
            {
                availableListBox.Items.Add(item);
            }

            // The item becomes a pending delete and is no longer a pending addition or move.
            addedOrMoved.Remove(item.PSA);
            deleted.Add(item.PSA);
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
            ButtonListItem item = (ButtonListItem)selectedListBox.SelectedItem;
            if (item == null)
                return;

            // Uses the same index arithmetic as the base dialog: the target is computed before
            // removal, and the move buttons are disabled at either end, which keeps it in range.
            int index = selectedListBox.Items.IndexOf(item) + delta;
            selectedListBox.Items.Remove(item);
            selectedListBox.Items.Insert(index, item);
            selectedListBox.SelectedItem = item;
            selectedListBox.ScrollIntoView(item);
            selectedListBox.Focus();
            UpdateButtons();

            // A moved item is recorded only once, however many times it moves.
            if (!addedOrMoved.Contains(item.PSA))
                addedOrMoved.Add(item.PSA);
        }

        void UpdateButtons()
        {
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
                // Remove stays disabled while only one item is selected, so the remove button
                // cannot empty the toolbar.
                removeButton.IsEnabled = selectedListBox.SelectedItem != null && selectedListBox.Items.Count > 1;
                moveUpButton.IsEnabled = selectedListBox.SelectedItem != null && selectedListBox.SelectedIndex > 0;
                moveDownButton.IsEnabled = selectedListBox.SelectedItem != null && 
                    selectedListBox.SelectedIndex < selectedListBox.Items.Count - 1;
            }
            else
            {
                addButton.IsEnabled = false;
                removeButton.IsEnabled = false;
                moveUpButton.IsEnabled = false;
                moveDownButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The sender only picks the direction; both handlers act on the current selection of their
        /// list.
        /// </summary>
        public void HandleDoubleClick(object sender, System.Windows.Input.MouseEventArgs args)
        {
            if (availableListBox.Items.Contains(sender))
                HandleAddButtonClick(sender, args);
            else if(selectedListBox.Items.Contains(sender))
                HandleRemoveButtonClick(sender, args);
        }
	}

    /// <summary>
    /// A list row with a 20-pixel icon cell on a gradient and a star-width caption cell; for menus,
    /// a third 10-pixel column holds a small triangle. Passing a dialog wires the row's
    /// double-click to that dialog's HandleDoubleClick, while null leaves it unwired.
    /// </summary>
    public class CustomizeListItem : ListBoxItem
    {
        /// <summary>
        /// Shared by every row and created on the first construction.
        /// </summary>
        static LinearGradientBrush  iconBrush;

        public CustomizeListItem (string caption, BitmapSource iconBitmap, bool isMenu, 
                CustomizeDialog dlg)
        {
            if (dlg != null)
            {
                MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(dlg.HandleDoubleClick);
            }

            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            // A null FocusVisualStyle suppresses the dotted focus rectangle on the row.
            FocusVisualStyle = null;

            Grid grid = new Grid();
            ColumnDefinition col = new ColumnDefinition();
            col.Width = new GridLength(20);
            grid.ColumnDefinitions.Add(col);
            col = new ColumnDefinition();
            col.Width = new GridLength(1, GridUnitType.Star);
            grid.ColumnDefinitions.Add(col);
            // The negative margin pulls the content slightly left and up inside the row.
            grid.Margin = new System.Windows.Thickness(-2, -1, 0, 0);
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            Content = grid;

            // Grid for icon

            Grid iconGrid = new Grid();
            iconGrid.Height = 22;
            iconGrid.Width = 20;

            if (iconBrush == null)
                iconBrush = new LinearGradientBrush(Theme.Office11ToolbarsColor1, 
                    Theme.Office11ToolbarsColor2, 0);

            iconGrid.Background = iconBrush;
            Grid.SetColumn(iconGrid, 0);
            grid.Children.Add(iconGrid);

            // The picture

            Image image = new Image ();
            // Stretch None draws the icon at its natural size; a null bitmap leaves the cell
            // showing only the gradient.
            image.Stretch = System.Windows.Media.Stretch.None;
            image.Source = iconBitmap;
            iconGrid.Children.Add (image);

            // Text block

            TextBlock textBlock = new TextBlock();
            textBlock.Margin = new System.Windows.Thickness(6, 4, 0, 0);
            textBlock.Text = caption;
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);

            // Triangle

            if (isMenu)
            {
                Polygon triangle = new Polygon();
                triangle.SnapsToDevicePixels = true;
                triangle.Stroke = Brushes.Black;
                triangle.Fill = Brushes.Black;
                triangle.StrokeThickness = 1;

                triangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                triangle.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // The three points form a triangle 2.5 wide and 4 high, pointing right.
                var p1 = new System.Windows.Point(0, 0);
                var p2 = new System.Windows.Point(2.5, 2);
                var p3 = new System.Windows.Point(0, 4);

                var triangleGeomPoints = new PointCollection();
                triangleGeomPoints.Add(p1);
                triangleGeomPoints.Add(p2);
                triangleGeomPoints.Add(p3);
                triangle.Points = triangleGeomPoints;

                col = new ColumnDefinition();
                col.Width = new GridLength(10);
                grid.ColumnDefinitions.Add(col);
                Grid.SetColumn(triangle, 2);
                grid.Children.Add(triangle);
            }
        }
    }

    class ButtonListItem : CustomizeListItem
    {
        PSAItem item;

        public ButtonListItem(string caption, BitmapSource iconBitmap, PSAItem item, 
                CustomizeToolbarDialog dlg) : base(caption, iconBitmap, item is PSAMenu, null)
        {        
            this.item = item;

            MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(dlg.HandleDoubleClick);
        }

        public PSAItem PSA
        {
            get
            {
                return item;
            }
        }
    }
}
