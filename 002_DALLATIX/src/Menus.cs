/*
 * Builds the main menu bar from seven fixed top-level menus and two reusable submenu templates,
 * taking a saved layout from menus.xml in the data folder when one exists. Initialize creates
 * every menu and registers it in allMenus, then lets LoadMenus fill the bar order and the contents
 * of any menu the file describes. LoadMenu marks each such menu Customized, and only menus still
 * uncustomized get the built-in default items. SaveMenus writes the current bar order and
 * customized menus back in the same format. The Searches menu is rebuilt from the searches tree
 * every time it opens.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace DALLATIX
{
    class Menus
    {
        private const string MENU_FILE = "\\menus.xml";
        private const int MENU_VERSION = 1;

        /// <summary>
        /// Static so the default builders, the XML loader and the event handlers can all reach the
        /// same menu instances without passing them around.
        /// </summary>
        private static X1Menu fileMenu;
        private static X1Menu editMenu;
        private static X1Menu searchesMenu;
        private static X1Menu viewMenu;
        private static X1Menu toolsMenu;
        private static X1Menu actionsMenu;
        private static X1Menu helpMenu;

        /// <summary>
        /// Templates only: every menu that shows one gets a Clone, so the same submenu can appear
        /// in several menus.
        /// </summary>
        private static X1Menu openSubMenu;
        private static X1Menu previewPaneSubMenu;

        /// <summary>
        /// allMenus is the name lookup used by LoadMenus and LoadMenuBar, so a menu missing from it
        /// can never be restored from the file.
        /// </summary>
        private static List<X1Menu> allMenus;
        private static List<X1Menu> allSubMenus;

        public static void Initialize(Menu menuBar)
        {
            // Order matters here: the submenu templates must exist before LoadMenu clones them,
            // and allMenus must be filled before LoadMenus matches names against it.
            allMenus = new List<X1Menu>();
            allSubMenus = new List<X1Menu>();

            // Submenus

            openSubMenu = new X1Menu("FileOpenSubButton");
            CreateDefaultOpenSubMenu();
            allSubMenus.Add(openSubMenu);

            previewPaneSubMenu = new X1Menu("dxBarSubItem4");
            CreateDefaultPreviewPaneSubMenu();
            allSubMenus.Add(previewPaneSubMenu);

            // Menus

            fileMenu = new X1Menu("File1");
            allMenus.Add(fileMenu);

            editMenu = new X1Menu("Edit1");
            allMenus.Add(editMenu);

            searchesMenu = new X1Menu("SearchesMenuButton");
            allMenus.Add(searchesMenu);

            viewMenu = new X1Menu("View1");
            allMenus.Add(viewMenu);

            toolsMenu = new X1Menu("Tools1");
            toolsMenu.SubmenuOpened += new RoutedEventHandler(HandleToolsMenuOpened);
            allMenus.Add(toolsMenu);

            actionsMenu = new X1Menu("Actions1");
            allMenus.Add(actionsMenu);

            helpMenu = new X1Menu("Help1");
            allMenus.Add(helpMenu);

            // Load menu structure from XML

            LoadMenus(menuBar);

            // Customized is set only by LoadMenu, so a menu found in the file keeps its saved
            // items and skips the defaults. The actions menu has no default builder in this class.
            if (fileMenu.Customized == false)
                CreateFileMenu();

            if (editMenu.Customized == false)
                CreateEditMenu();

            // Always run, whatever was loaded, because the Searches menu gets its real items only
            // when it opens.
            CreateSearchesMenu();

            if (viewMenu.Customized == false)
                CreateViewMenu();

            if (toolsMenu.Customized == false)
                CreateToolsMenu();

            if (helpMenu.Customized == false)
                CreateHelpMenu();

            // The bar is still empty only if the file had no "main" Menubar section or named no
            // known menus, in which case the default order is used.
            if (menuBar.Items.Count == 0)
            {
                menuBar.Items.Add(fileMenu);
                menuBar.Items.Add(editMenu);
                menuBar.Items.Add(searchesMenu);
                menuBar.Items.Add(viewMenu);
                menuBar.Items.Add(toolsMenu);
                menuBar.Items.Add(actionsMenu);
                menuBar.Items.Add(helpMenu);
            }

            // In admin mode the Searches and Actions menus get only the customize-menu-bar entry
            // (barOnly true), so their items can't be edited through this dialog.
            if (ToLogic.ParamAdminMode())
            {
                AddCustomizeRightClickMenu(fileMenu, false);
                AddCustomizeRightClickMenu(editMenu, false);
                AddCustomizeRightClickMenu(searchesMenu, true);
                AddCustomizeRightClickMenu(viewMenu, false);
                AddCustomizeRightClickMenu(toolsMenu, false);
                AddCustomizeRightClickMenu(actionsMenu, true);
                AddCustomizeRightClickMenu(helpMenu, false);
            }
        }

        public static void Retranslate()
        {
            // Null until Initialize runs. Only top-level menus are retranslated here; the submenu
            // templates in allSubMenus are not.
            if (allMenus != null)
                foreach (X1Menu menu in allMenus)
                {
                    menu.Retranslate();
                }
        }

        private static void AddCustomizeRightClickMenu(X1Menu menu, bool barOnly)
        {
            menu.ContextMenu = new System.Windows.Controls.ContextMenu();
            if (barOnly == false)
            {
                X1MenuItem mi = new X1MenuItem("CustomizeMenuButton");
                // The caption's "%s" becomes the menu's caption with its access-key underscores
                // removed, so a caption such as "_Edit" gives "Edit".
                mi.Caption = mi.Caption.Replace("%s", menu.Caption.Replace("_", ""));
                // Data carries the target menu so HandleCustomizeClick knows which menu the dialog
                // should edit.
                mi.Data = menu;
                mi.Click += new RoutedEventHandler(HandleCustomizeClick);
                menu.ContextMenu.Items.Add(mi);
            }
            X1MenuItem miBar = new X1MenuItem("CustomizeMenuBarButton");
            miBar.Click += new RoutedEventHandler(App.MainForm.HandleCustomizeMenuBarClick); 
            menu.ContextMenu.Items.Add(miBar);
        }

        private static void HandleCustomizeClick(Object sender, RoutedEventArgs args)
        {
            // Safe only for items built by AddCustomizeRightClickMenu, where Data always holds an
            // X1Menu.
            X1Menu menu = (sender as X1MenuItem).Data as X1Menu;
            CustomizeMenuDialog cmd = new CustomizeMenuDialog(menu);
            Utils.X1ShowDialog(cmd);
        }

        private static void CreateDefaultOpenSubMenu()
        {
            openSubMenu.AddNewItem(Commands.OpenSelectedItems);
            openSubMenu.AddNewItem(Commands.OpenSearch);
        }

        private static void CreateDefaultPreviewPaneSubMenu()
        {
            previewPaneSubMenu.AddNewItem(Commands.ShowPreviewRight);
            previewPaneSubMenu.AddNewItem(Commands.ShowPreviewBottom);
            previewPaneSubMenu.AddNewItem(Commands.HidePreviewPane);
        }

        private static void CreateFileMenu()
        {
            fileMenu.AddNewItem(Commands.SaveSearch);
            fileMenu.AddNewItem(Commands.SaveSearchAs);
            // A clone so this menu's copy is separate from the template and from any other menu's
            // copy.
            fileMenu.AddSubMenu(openSubMenu.Clone());
            fileMenu.AddNewItem(Commands.Export);
            fileMenu.AddNewItem(Commands.Exit);
        }

        private static void CreateEditMenu()
        {
            editMenu.AddNewItem(Commands.Cut);
            editMenu.AddNewItem(Commands.Copy);
            editMenu.AddNewItem(Commands.Paste);
            editMenu.AddNewItem(Commands.Clear);
            editMenu.AddNewItem(Commands.SelectAll);
        }

        private static void CreateViewMenu()
        {
            viewMenu.AddNewItem(Commands.ShowSearchesPane);
            viewMenu.AddNewItem(Commands.ShowStatusPane);
            viewMenu.AddNewItem(Commands.ShowRefineSearch);
            viewMenu.AddSubMenu(previewPaneSubMenu.Clone());
            viewMenu.AddNewItem(Commands.ShowStatusBar);
        }

        private static void CreateToolsMenu()
        {
            toolsMenu.AddNewItem(Commands.HighlightSearchTerms);
            toolsMenu.Items.Add(new Separator());
            toolsMenu.AddNewItem(Commands.Federate);
            toolsMenu.AddNewItem(Commands.ShowColumnChooser);
            toolsMenu.AddNewItem(Commands.SelectSources);
            // Optional commands are left out when null; search sessions also need the
            // "fSearchLogging" feature to report "fsEnabled".
            if (Commands.RestoreTags != null)
                toolsMenu.AddNewItem(Commands.RestoreTags);
            if (ToLogic.GetFeatureState("fSearchLogging") == "fsEnabled" && Commands.ShowSearchSessions != null)
                toolsMenu.AddNewItem(Commands.ShowSearchSessions);
            toolsMenu.AddNewItem(Commands.ShowOptions);
        }

        private static void CreateHelpMenu()
        {
            helpMenu.AddNewItem(Commands.Help);
            helpMenu.AddNewItem(Commands.ReportBug);
            helpMenu.AddNewItem(Commands.GetSupport);
            helpMenu.AddNewItem(Commands.SuggestFeature);
            helpMenu.AddNewItem(Commands.TellAFriend);
            helpMenu.AddNewItem(Commands.Register);
            helpMenu.AddNewItem(Commands.ViewReleaseNotes);
            helpMenu.AddNewItem(Commands.CheckForUpdates);
            helpMenu.AddNewItem(Commands.DeskbarHelp);
            helpMenu.AddNewItem(Commands.About);
        }

        private static void CreateSearchesMenu()
        {
            searchesMenu.SubmenuOpened += new RoutedEventHandler(HandleSearchesMenuOpened);
            // The placeholder gives the menu one child so it opens as a submenu and raises
            // SubmenuOpened, where HandleSearchesMenuOpened clears it and adds the real entries.
            searchesMenu.AddNewItem("dummy");
        }

        // --- Loading and saving menu settings

        private static void LoadMenu(X1Menu menu, XmlReader reader)
        {
            // Expects the reader on a Menu start element and reads its children until the closing
            // tag or any element that is neither Item nor Submenu. Item names that match no
            // X1RoutedCommand in the main form's bindings, and Submenu names other than the two
            // templates, are dropped. Exceptions are swallowed.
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
                    else if (reader.Name == "Item")
                    {
                        string itemName = reader.GetAttribute("name");

                        foreach (CommandBinding cb in App.MainForm.CommandBindings)
                        {
                            if (cb.Command is X1RoutedCommand)
                            {
                                X1RoutedCommand command = cb.Command as X1RoutedCommand;
                                if (command.Name == itemName)
                                {
                                    menu.AddNewItem(command);
                                    break;
                                }
                            }
                        }
                    }
                    else if (reader.Name == "Submenu")
                    {
                        string submenuName = reader.GetAttribute("name");

                        switch (submenuName)
                        {
                            case "FileOpenSubButton":
                                menu.AddSubMenu(openSubMenu.Clone());
                                break;

                            case "dxBarSubItem4":
                                menu.AddSubMenu(previewPaneSubMenu.Clone());
                                break;
                        }

                    }
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            // Set even when nothing loaded, so an empty saved menu stays empty instead of getting
            // the defaults.
            menu.Customized = true;
        }

        private static void LoadMenus(Menu menuBar)
        {
            string menuFile = ToLogic.GetDataPath() + MENU_FILE;
            // No file leaves every menu uncustomized, so Initialize builds the full default
            // layout.
            if (File.Exists(menuFile) == false)
                return;

            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.CloseInput = true;
            XmlReader reader = XmlReader.Create(new StreamReader(menuFile), xmlSettings);

            try
            {
                while (true)
                {
                    reader.Read();
                    if (reader.EOF)
                        break;

                    if (reader.NodeType == XmlNodeType.Whitespace)
                        continue;
                    else if (reader.Name == "Menus" && reader.IsStartElement())
                    {
                        string version = reader.GetAttribute("version");
                        // A version mismatch abandons the whole file; the finally block still
                        // closes the reader.
                        if (version != MENU_VERSION.ToString())
                            return;
                    }
                    else if (reader.Name == "Menubar" && reader.IsStartElement())
                    {
                        string menubarName = reader.GetAttribute("name");
                        // Lowercase "menu" elements inside the bar section list bar order, while
                        // capitalized "Menu" elements hold a menu's items; only the "main" bar is
                        // read.
                        if (menubarName == "main")
                            LoadMenuBar(menuBar, reader);
                    }
                    else if (reader.Name == "Menu")
                    {
                        if (reader.IsStartElement())
                        {
                            string menuName = reader.GetAttribute("name");
                            // A Menu element whose name matches no registered menu is not entered,
                            // and its children are read past by this loop.
                            foreach (X1Menu menu in allMenus)
                                if (menuName == menu.InternalName)
                                {
                                    LoadMenu(menu, reader);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            finally{
                reader.Close();
            }
        }

        /// <summary>
        /// Appends menus to the bar in file order until the Menubar closing tag; unknown names and
        /// repeated names are skipped, so each menu appears at most once.
        /// </summary>
        private static void LoadMenuBar(Menu menuBar, XmlReader reader)
        {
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
                    else if (reader.Name == "menu")
                    {
                        string name = reader.GetAttribute("name");
                        foreach (X1Menu menu in allMenus)
                            if (menu.InternalName == name)
                            {
                                if (menuBar.Items.Contains(menu))
                                    break;
                                menuBar.Items.Add(menu);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Produces, for example, a Menus element with version 1 holding a Menubar named "main"
        /// with one menu element per bar entry, followed by a Menu element for each customized
        /// menu. Uncustomized menus are not written, so they get the defaults again on the next
        /// load.
        /// </summary>
        public static void SaveMenus()
        {
            string menuFile = ToLogic.GetDataPath() + MENU_FILE;

            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.CloseOutput = true;
            xmlSettings.Indent = true;
            XmlWriter writer = XmlWriter.Create(new StreamWriter(menuFile), xmlSettings);

            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Menus");
                writer.WriteAttributeString("version", MENU_VERSION.ToString());

                writer.WriteStartElement("Menubar");
                writer.WriteAttributeString("name", "main");
                // The bar order is read from the main form's live menu, so any reordering done
                // there is what gets saved.
                foreach (X1Menu menu in App.MainForm.mainMenu.Items)
                {
                    writer.WriteStartElement("menu");
                    writer.WriteAttributeString("name", menu.InternalName);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                foreach (X1Menu menu in allMenus)
                    if (menu.Customized)
                        SaveMenu(menu, writer);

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

        /// <summary>
        /// Writes the same element names LoadMenu reads: Item by command name and Submenu by
        /// internal name.
        /// </summary>
        private static void SaveMenu(X1Menu menu, XmlWriter writer)
        {
            writer.WriteStartElement("Menu");
            writer.WriteAttributeString("name", menu.InternalName);

            foreach (object mi in menu.Items)
            {
                if (mi is X1MenuItem)
                {
                    X1MenuItem x1mi = mi as X1MenuItem;

                    // Items without an X1Command, and separators (which are neither X1MenuItem nor
                    // X1Menu), are not saved, so a saved Tools menu loses its separator.
                    if (x1mi.X1Command != null) // Ignore any item out of our control
                    {
                        writer.WriteStartElement("Item");
                        writer.WriteAttributeString("name", x1mi.X1Command.Name);
                        writer.WriteEndElement();
                    }
                }
                else if (mi is X1Menu)
                {
                    X1Menu submenu = mi as X1Menu;
                    writer.WriteStartElement("Submenu");
                    writer.WriteAttributeString("name", submenu.InternalName);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        // --- Populating searches menu

        private static void SetIconSize(Image icon)
        {
            // Forces every searches-menu icon to 16 by 16, keeping its aspect ratio.
            icon.Stretch = Stretch.Uniform;
            icon.Width = 16;
            icon.Height = 16;
        }

        /// <summary>
        /// Walks node and all of its later siblings. Server-status nodes are skipped. A node with
        /// no children, or whose first child is guided navigation, becomes a clickable item; any
        /// other node becomes a submenu filled by recursing into its children. For example, a
        /// folder with two searches yields a submenu holding two items.
        /// </summary>
        private static void PopulateSearchesTreeMenu(X1Menu menu, SearchTreeNode node)
        {
            while (node != null)
            {
                SearchTreeNode child = (SearchTreeNode)node.GetFirstChild();

                if (node.IsServerStatus == false)
                {
                    if (child == null || child.IsGuidedNav == true)
                    {
                        X1MenuItem mi = menu.AddNewItem(node.Caption, node.Caption);
                        mi.IconBitmap = node.IconImage;
                        SetIconSize((Image)mi.Icon);
                        // The tree node is stored so the click handler can pass its Data to
                        // ToLogic.
                        mi.TreeNode = node;
                        mi.Click += new RoutedEventHandler(HandleSearchesMenuButtonClick);
                    }
                    else
                    {
                        X1Menu m = menu.AddNewSubMenu(node.Caption);
                        m.TreeNode = node;
                        m.IconBitmap = (BitmapImage)node.IconImage;
                        SetIconSize((Image)m.Icon);
                        PopulateSearchesTreeMenu(m, child);
                    }
                }

                node = (SearchTreeNode)node.GetNextSibling();
            }
        }

        private static void HandleSearchesMenuButtonClick(Object sender, RoutedEventArgs args)
        {
            if (sender is X1MenuItem)
            {
                X1MenuItem mi = (X1MenuItem)sender;
                if (mi.TreeNode != null)
                    ToLogic.HandleSearchMenuButtonClick(mi.TreeNode.Data);
            }
        }

        private static void HandleSearchesMenuOpened(Object sender, RoutedEventArgs args)
        {
            // SubmenuOpened bubbles up from nested submenus, so sender equals Source only when the
            // Searches menu itself opens. The menu is rebuilt from the tree on each open so it
            // shows the current searches.
            if (sender == args.Source) // Top level menu
            {
                searchesMenu.Clear();

                SearchTreeNode allRootNodes = (SearchTreeNode)App.MainForm.AllSearchesTree.RootNode.GetFirstChild();
                PopulateSearchesTreeMenu(searchesMenu, allRootNodes);
            }
            else if (args.Source is X1Menu)
            {
                X1Menu m = (X1Menu)args.Source;
                // Opening a nested server folder tells ToLogic the folder's caption.
                if (m.TreeNode.IsServerFolder)
                    ToLogic.HandleSearchesMenuServerFolderPopup(m.TreeNode.Caption);
            }
        }

        private static void HandleToolsMenuOpened(Object sender, RoutedEventArgs args)
        {
            // Refreshes the server search buttons each time the Tools menu opens.
            ToLogic.UpdateServerSearchButtons();
        }

        /// <summary>
        /// Exposed so other code, such as the customize dialogs, can work with the same menu
        /// instances that Initialize built.
        /// </summary>
        public static List<X1Menu> AllMenus
        {
            get { return allMenus; }
        }

        public static List<X1Menu> AllSubMenus
        {
            get { return allSubMenus; }
        }

        public static X1Menu ActionsMenu
        {
            get { return actionsMenu; }
        }
    }
}
