using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    /// <summary>
    /// Chooses which menus the menu bar shows and in what order, as CustomizeMenuDialog does for
    /// the items of one menu. It has no XAML of its own: the layout is CustomizeDialog's.
    /// </summary>
    public class CustomizeMenuBarDialog : CustomizeDialog
    {
        private Menu menuBar;
        private bool changed;

        public CustomizeMenuBarDialog(Menu menuBar)
        {
            // The caption of the menu item that opens the dialog.
            Title = Utils.MakeButtonCaption("CustomizeMenuBarButton");
            this.menuBar = menuBar;
            this.changed = false;

            this.Loaded += HandleLoaded;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            foreach (object obj in menuBar.Items)
            {
                if (obj is X1Menu)
                    selectedListBox.Items.Add(CreateItem(obj as X1Menu));
            }

            // The available list holds the other menus, in their default order.
            foreach (X1Menu menu in Menus.AllMenus)
            {
                if (menuBar.Items.Contains(menu) == false)
                    availableListBox.Items.Add(CreateItem(menu));
            }

            moveUpButton.Click += HandleSelectedChange;
            moveDownButton.Click += HandleSelectedChange;
            removeButton.Click += HandleSelectedChange;
            addButton.Click += HandleSelectedChange;
            UpdateButtons();
        }

        /// <summary>
        /// A row captioned as CustomizeMenuDialog captions a menu; the menu rides on the row's Tag.
        /// </summary>
        private CustomizeListItem CreateItem(X1Menu menu)
        {
            string caption = ToLogic.GetTranslatedText("TDesktopMainForm." + menu.InternalName).Replace("&", "");
            CustomizeListItem item = new CustomizeListItem(caption, null, true, this);
            item.Tag = menu;
            return item;
        }

        private void HandleSelectedChange(object sender, RoutedEventArgs e)
        {
            changed = true;
        }

        protected override void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (changed == true)
            {
                // The same menu objects are put back on the bar in the chosen order; SaveMenus
                // writes that order to the Menubar element of menus.xml.
                menuBar.Items.Clear();
                foreach (CustomizeListItem item in selectedListBox.Items)
                {
                    menuBar.Items.Add(item.Tag);
                }
                Menus.SaveMenus();
            }

            DialogResult = true;
        }

        /// <summary>
        /// A menu taken off the bar goes back to its place in Menus.AllMenus order; -1 appends.
        /// </summary>
        protected override int GetItemIndex(CustomizeListItem item)
        {
            int itemIndex = Menus.AllMenus.IndexOf(item.Tag as X1Menu);

            for (int i = 0; i < availableListBox.Items.Count; i++)
            {
                CustomizeListItem currentItem = availableListBox.Items[i] as CustomizeListItem;
                if (Menus.AllMenus.IndexOf(currentItem.Tag as X1Menu) >= itemIndex)
                {
                    return i; //Insert before the current item
                }
            }
            return -1;
        }
    }
}
