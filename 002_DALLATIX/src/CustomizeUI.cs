/*
 * Backs the dialog that lets a user rearrange one menu's entries. On load, the selected list is
 * filled from the menu and the available list from every known command and submenu the menu lacks.
 * Any button click marks the dialog as changed. OK then rebuilds the menu from the selected list,
 * but only if something changed. GetItemIndex gives returned items a fixed slot in the available
 * list.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DALLATIX
{
    /// <summary>
    /// Relies on selectedListBox, availableListBox and the move, add and remove buttons that
    /// CustomizeDialog provides.
    /// </summary>
    public class CustomizeMenuDialog : CustomizeDialog
    {
        /// <summary>
        /// Menu being edited; it stays untouched until OK is pressed with changes pending.
        /// </summary>
        private X1Menu menu;
        private bool changed;

        public CustomizeMenuDialog(X1Menu menu)
        {
            // The title text holds a %s placeholder, which becomes the menu caption with its
            // underscore access-key markers removed.
            Title = ToLogic.GetTranslatedText("CustomizeMenuDialog.Title").Replace("%s", menu.Caption.Replace("_", ""));
            this.menu = menu;
            this.changed = false;

            // The lists are filled in Loaded rather than here, because the list boxes and buttons
            // must exist first.
            this.Loaded += HandleLoaded;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            X1MenuItem item;
            // Only menu items that carry a command, and nested submenus, are shown; any other
            // entry in menu.Items is skipped.
            foreach (object obj in menu.Items)
            {
                if (obj is X1MenuItem)
                {
                    item = obj as X1MenuItem;
                    if (item.X1Command != null)
                    {
                        selectedListBox.Items.Add(MenuListItem.Create(item.X1Command, this));
                    }
                }
                else if(obj is X1Menu)
                {
                    selectedListBox.Items.Add(MenuListItem.Create(obj as X1Menu, this));
                }
            }

            //Fill the available box with the rest
            foreach (X1RoutedCommand command in Commands.MenuCommands)
            {
                if (menu.ContainsCommand(command) == false)
                {
                    availableListBox.Items.Add(MenuListItem.Create(command, this));
                }
            }

            foreach (X1Menu subMenu in Menus.AllSubMenus)
            {
                if (menu.ContainsSubMenu(subMenu) == false)
                {
                    availableListBox.Items.Add(MenuListItem.Create(subMenu, this));
                }
            }

            // These handlers only set the changed flag; the moving of entries between lists is
            // done outside this class.
            moveUpButton.Click += HandleSelectedChange;
            moveDownButton.Click += HandleSelectedChange;
            removeButton.Click += HandleSelectedChange;
            addButton.Click += HandleSelectedChange;
            UpdateButtons();
        }

        private void HandleSelectedChange(object sender, RoutedEventArgs e)
        {
            changed = true;
        }

        protected override void HandleOkButtonClick(object sender, RoutedEventArgs e)
        {
            // With no button clicks, OK leaves the menu and the saved menus untouched.
            if (changed == true)
            {
                // The menu is cleared and rebuilt in the order of the selected list, so list order
                // becomes menu order.
                menu.Clear();
                foreach (MenuListItem item in selectedListBox.Items)
                {
                    if (item.Command != null)
                    {
                        menu.AddNewItem(item.Command);
                    }
                    else if (item.Menu != null)
                    {
                        // The submenu is cloned before it is added, so the menu gets its own copy
                        // and does not share the object from Menus.AllSubMenus.
                        menu.AddSubMenu(item.Menu.Clone());
                    }
                }
                menu.Customized = true;
                Menus.SaveMenus();
            }

            DialogResult = true;
        }

        /// <summary>
        /// Returns the position in the available list where a removed item goes back in. Each item
        /// gets a sort key: a command's key is its index in MenuCommands, and a submenu's key is
        /// MenuCommands.Count plus its index in AllSubMenus, so all submenus sort after all
        /// commands. For example, with 10 commands a submenu at index 2 has key 12. The first
        /// available entry whose key is at least the item's key gives the insert position. The
        /// method returns -1 when every entry sorts before the item.
        /// </summary>
        protected override int GetItemIndex(CustomizeListItem item)
        {
            MenuListItem menuItem = item as MenuListItem;
            int itemIndex;
            if (menuItem.Command != null)
            {
                itemIndex = Commands.MenuCommands.IndexOf(menuItem.Command);
            }
            else
            {
                itemIndex = Commands.MenuCommands.Count + Menus.AllSubMenus.IndexOf(menuItem.Menu);
            }

            for (int i = 0; i < availableListBox.Items.Count; i++)
            {
                MenuListItem currentItem = availableListBox.Items[i] as MenuListItem;
                int currentIndex;
                if (currentItem.Command != null)
                {
                    currentIndex = Commands.MenuCommands.IndexOf(currentItem.Command);
                }
                else
                {
                    currentIndex = Commands.MenuCommands.Count + Menus.AllSubMenus.IndexOf(currentItem.Menu);
                }

                if (currentIndex >= itemIndex)
                {
                    return i; //Insert before the current item
                }
            }
            return -1;
        }

    }

    /// <summary>
    /// Wraps exactly one command or one submenu for display; whichever is not set stays null, and
    /// the dialog code uses that to tell the two apart.
    /// </summary>
    internal class MenuListItem : CustomizeListItem
    {

        X1RoutedCommand command;
        X1Menu menu;

        private MenuListItem(string caption, BitmapSource icon, bool isMenu, CustomizeDialog dlg)
            : base(caption, icon, isMenu, dlg)
        {
        }

        public static MenuListItem Create(X1RoutedCommand command, CustomizeMenuDialog dlg)
        {
            // Captions come from translated text keyed by the command name, with '&' access-key
            // markers removed.
            string caption = ToLogic.GetTranslatedText("TDesktopMainForm." + (command.Name)).Replace("&", "");
            // An empty IconName gives no icon; otherwise the .ico is loaded from the application's
            // Icons resource folder.
            BitmapSource icon = command.IconName == "" ? null : new BitmapImage(new Uri("pack://application:,,,/Icons/" + command.IconName + ".ico"));
            MenuListItem item = new MenuListItem(caption, icon, false, dlg);
            item.command = command;
            return item;
        }

        public static MenuListItem Create(X1Menu menu, CustomizeMenuDialog dlg)
        {
            string caption = ToLogic.GetTranslatedText("TDesktopMainForm." + menu.InternalName).Replace("&", "");
            // Submenu entries are built with no icon and with the isMenu flag set.
            MenuListItem item = new MenuListItem(caption, null, true, dlg);
            item.menu = menu;
            return item;
        }

        //Properties

        public X1RoutedCommand Command { get { return command; } }
        public X1Menu Menu { get { return menu; } }

    }

}
