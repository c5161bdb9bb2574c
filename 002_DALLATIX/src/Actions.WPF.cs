/*
 * Builds the action buttons and dropdown menus of a WPF toolbar and its menus, keeps track of
 * them, and routes their clicks to shared logic. A PSAButton wraps either a standalone toolbar
 * button or an entry inside a PSAMenu, and copies its enabled state to optional actions-menu and
 * context-menu entries. Actions holds static lists of every button, menu and icon, so Initialize
 * must run before any lookup, plugin factory or handle helper walks them. Outside callers reach
 * items through IntPtr handles resolved by PSAItem.FromHandle. Toolbar, menu, command and
 * actions-menu clicks all end in HandleButtonClick, which logs where the click came from and runs
 * the action handlers for the button's tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DALLATIX
{
    public class PSAButton : PSAItem
    {
        /// <summary>
        /// Returns the item only when the handle resolves to a PSAButton, so a PSAMenu handle or an
        /// unknown handle gives null.
        /// </summary>
        public static PSAButton FromHandle(IntPtr handle)
        {
            PSAItem p = PSAItem.FromHandle(handle);
            if (p != null && p is PSAButton)
                return p as PSAButton;
            else
                return null;
        }

        #region private members

        // a button can either be a stand-alone toolbar button or a dropdown menu item
        // never both
        X1Button button;
        /// <summary>
        /// Set when the button lives in a PSAMenu. Caption, IsEnabled, Icon and Control read button
        /// when it is set and fall back to this field otherwise, so one of the two must be
        /// non-null.
        /// </summary>
        X1MenuItem menuItem;
        /// <summary>
        /// These extra entries, and the one below, only follow IsEnabled changes; Caption changes
        /// reach the live control alone.
        /// </summary>
        X1MenuItem actionsMenuItem;
        X1MenuItem contextMenuItem;
        PSAMenu parentMenu;

        /// <summary>
        /// May be null. It builds the tooltip, and HandleCommandExecuted matches it by reference to
        /// find which button a routed command belongs to.
        /// </summary>
        X1RoutedCommand command;

        #endregion

        /// <summary>
        /// A non-null menu makes the button an entry of that menu; otherwise it becomes a toolbar
        /// button. Either way it starts disabled. A non-negative ID is mapped to a tag through
        /// ToLogic, and a negative ID stores -1.
        /// </summary>
        public PSAButton(int ID, String name, BitmapImage icon, PSAMenu menu, X1RoutedCommand cmd)
            : base(name)
        {
            this.command = cmd;
            if (menu != null)
            {
                menuItem = menu.X1Menu.AddNewItem(name);
                menuItem.Click += new RoutedEventHandler(HandleButtonClick);
                if (icon != null)
                    menuItem.IconBitmap = icon;
                menuItem.ToolTip = X1RoutedCommand.GenerateToolTip(command, menuItem.Caption);
                parentMenu = menu;
                // AddButton calls ConvertToMenuItem, which does nothing here because button is
                // still null. So this call only appends the button to the menu's list.
                menu.AddButton(this);
            }
            else
            {
                button = new X1Button(name, icon);
                button.Click += new RoutedEventHandler(HandleButtonClick);
                button.ToolTip = X1RoutedCommand.GenerateToolTip(command, button.Caption);
            }
            // The IsEnabled setter writes whichever control was just created, so this step has to
            // come after one of them exists.
            this.IsEnabled = false;
            if (ID >= 0)
                this.Tag = ToLogic.GetButtonTagFromID(ID);
            else
                this.Tag = -1; // new PSA buttons created by plugins
        }

        /// <summary>
        /// Moves a toolbar button into the given menu. It makes a new entry from the button's name
        /// and caption, copies its icon, rebuilds the tooltip, drops the X1Button reference and
        /// disables the result. On a button that is already a menu entry it does nothing, so it
        /// never adds a second entry.
        /// </summary>
        public void ConvertToMenuItem(PSAMenu menu)
        {
            if (button != null)
            {
                menuItem = menu.X1Menu.AddNewItem(Name, button.Caption);
                menuItem.Click += new RoutedEventHandler(HandleButtonClick);
                menuItem.IconBitmap = button.Icon;
                menuItem.ToolTip = X1RoutedCommand.GenerateToolTip(command, menuItem.Caption);
                parentMenu = menu;
                button = null;
                // Because button was cleared first, this disables the new menu entry, plus any
                // actions-menu and context-menu copies.
                IsEnabled = false;
            }
        }

        /// <summary>
        /// This is where every route ends: direct clicks, routed commands and actions-menu clicks.
        /// Disabled buttons stop here. The source is labelled as follows: null args gives the
        /// delete-key label; a menu entry whose parent is a ContextMenu gives "Context Menu"; any
        /// other menu entry gives "Menu"; an X1Button gives "Toolbar"; and any other source, such
        /// as a command raised elsewhere, gives "Shortcut Key".
        /// </summary>
        public void HandleButtonClick(Object sender, RoutedEventArgs args)
        {
            if (!IsEnabled)
                return;

            string location = "";
            if (args == null)
            {
                // assume from keystroke
                location = "delete key";
            }
            else if (args.OriginalSource is X1MenuItem)
            {
                X1MenuItem menuItem = args.OriginalSource as X1MenuItem;
                if (menuItem.Parent != null && menuItem.Parent is ContextMenu)
                    location = "Context Menu";
                else
                    location = "Menu";
            }
            else if (args.OriginalSource is X1Button)
            {
                location = "Toolbar";
            }
            else
            {
                location = "Shortcut Key";
            }
            
            ToLogic.LogPSA(Caption, location);
            // Removes WPF access-key underscores for the performance log, so "_Reply" is logged as
            // "Reply". The unstripped Caption is what goes to LogPSA above.
            string caption = Caption.Replace("_", "");
            PerfLog.LogEvent(PerfEvents.PSA_EXECUTE, "PSA Invoke: " + caption);

            // new PSA buttons created by plugins have no command ID and no corresponding button tag
            // so we allow them to execute their handlers, but pass an unregistered tag
            if (Tag < 0)
                ToLogic.ExecuteActionHandlers(ToLogic.GetButtonTagFromID(0), Name, caption);
            else
                ToLogic.ExecuteActionHandlers(Tag, Name, caption);
        }

        /// <summary>
        /// Adds a second entry for this button to another menu. Its Click goes to
        /// Actions.HandleMenuClick, which finds the button again by the entry's InternalName, so
        /// the entry is created with the button's Name. It starts disabled and only picks up the
        /// real state at the next IsEnabled assignment.
        /// </summary>
        public void AddToActionsMenu(X1Menu actionsMenu)
        {
            X1MenuItem menuItem = actionsMenu.AddNewItem(Name, Caption);
            menuItem.EnsureInputGestureText(command);
            menuItem.Click += new RoutedEventHandler(Actions.HandleMenuClick);
            menuItem.IconBitmap = Icon;
            menuItem.IsEnabled = false;
            ActionsMenuItem = menuItem;
        }

        #region internal properties

        /// <summary>
        /// GetNextMenuButton and GetNextMenuSubItemTag compare this reference with a menu's items
        /// to map each entry back to its button.
        /// </summary>
        public X1MenuItem Menu
        {
            get { return menuItem; }
            set { menuItem = value; }
        }

        public PSAMenu ParentMenu
        {
            get { return parentMenu; }
            set { parentMenu = value; }
        }

        public X1RoutedCommand Command
        {
            get { return command; }
            set { command = value; }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Reads and writes the toolbar button when there is one, otherwise the menu entry; the
        /// actions-menu copy keeps the caption it had when it was created.
        /// </summary>
        public String Caption
        {
            get { return (button != null) ? button.Caption : menuItem.Caption; }
            set
            {
                if (button != null)
                    button.Caption = value;
                else
                    menuItem.Caption = value;
            }
        }

        /// <summary>
        /// Reads state only from the live control. Writing also updates the actions-menu and
        /// context-menu copies when they exist, so all views stay in step.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return (button != null) ? button.IsEnabled : menuItem.IsEnabled;
            }
            set
            {
                if (button != null)
                    button.IsEnabled = value;
                else
                    menuItem.IsEnabled = value;
                if (actionsMenuItem != null)
                    actionsMenuItem.IsEnabled = value;
                if (contextMenuItem != null)
                    contextMenuItem.IsEnabled = value;
            }
        }

        public X1Button Button { get { return button; } }

        /// <summary>
        /// HandleCommandExecuted compares this value by reference with toolbar items and with menu
        /// buttons' controls.
        /// </summary>
        public Control Control { get { return (button != null) ? (Control)button : (Control)menuItem; } }

        public X1MenuItem ActionsMenuItem
        {
            get { return actionsMenuItem; }
            set { actionsMenuItem = value; }
        }

        public X1MenuItem ContextMenuItem
        {
            get { return contextMenuItem; }
            set { contextMenuItem = value; }
        }

        /// <summary>
        /// Taken from whichever control is live; AddToActionsMenu copies it into the new entry.
        /// </summary>
        public BitmapSource Icon
        {
            get 
            {
                if (button != null)
                    return button.Icon;
                else
                    return menuItem.IconBitmap;
            }
        }

        #endregion
    }

    public class PSAMenu : PSAItem
    {
        /// <summary>
        /// The `as` cast also makes any non-menu item give null, not only an unknown handle.
        /// </summary>
        public static PSAMenu FromHandle(IntPtr handle)
        {
            PSAItem p = PSAItem.FromHandle(handle);
            if (p != null)
                return p as PSAMenu;
            else
                return null;
        }

        #region private members

        // PSA menus are toplevel dropdown buttons on both the toolbar and the menu
        // they contain items which can invoke actions
        X1Menu x1Menu;
        /// <summary>
        /// A plain WPF Menu whose only item is x1Menu. This wrapper is what AddToToolbar places on
        /// a toolbar and what HandleCommandExecuted looks for among the action bar's items.
        /// </summary>
        Menu menu;
        /// <summary>
        /// Filled only through AddButton, in call order.
        /// </summary>
        List<PSAButton> buttons;
        /// <summary>
        /// This and listPaneMenu are optional copies that only receive the enabled state written
        /// through IsEnabled.
        /// </summary>
        X1Menu actionsMenu;
        X1Menu listPaneMenu;

        #endregion

        /// <summary>
        /// Unlike buttons, a menu starts enabled. With a null background the wrapper Menu paints
        /// nothing behind the dropdown.
        /// </summary>
        public PSAMenu(String name, BitmapImage icon)
            : base(name)
        {
            x1Menu = new X1Menu(name);
            x1Menu.IsEnabled = true;
            if (icon != null)
            {
                x1Menu.IconBitmap = icon;
            }

            menu = new Menu();
            menu.Background = null;
            menu.Items.Add(x1Menu);
            buttons = new List<PSAButton>();
        }

        /// <summary>
        /// Returns true only when the wrapper was added; a second call on the same toolbar changes
        /// nothing and returns false.
        /// </summary>
        public bool AddToToolbar(ToolBar toolbar)
        {
            if (!toolbar.Items.Contains(menu))
            {
                toolbar.Items.Add(menu);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A toolbar button is first turned into an entry of this menu, then recorded. Passing the
        /// same button twice appends it to Buttons twice, while ConvertToMenuItem still makes only
        /// one entry.
        /// </summary>
        public void AddButton(PSAButton button)
        {
            button.ConvertToMenuItem(this);
            buttons.Add(button);
        }

        #region public properties

        public List<PSAButton> Buttons { get { return buttons; } }

        public Menu Menu { get { return menu; } }
        public X1Menu X1Menu { get { return x1Menu; } }

        public X1Menu ActionsMenu
        {
            get { return actionsMenu; }
            set { actionsMenu = value; }
        }

        public X1Menu ListPaneMenu
        {
            get { return listPaneMenu; }
            set { listPaneMenu = value; }
        }

        public String Caption
        {
            get { return x1Menu.Caption; }
        }

        public BitmapSource Icon
        {
            get { return x1Menu.IconBitmap; }
        }

        /// <summary>
        /// Writing updates the dropdown, its wrapper Menu and any copies; reading reports only the
        /// dropdown.
        /// </summary>
        public override bool IsEnabled
        {
            get
            {
                return x1Menu.IsEnabled; 
            }
            set
            {
                x1Menu.IsEnabled = value;
                menu.IsEnabled = value;
                if (ActionsMenu != null)
                    ActionsMenu.IsEnabled = value;
                if (ListPaneMenu != null)
                    ListPaneMenu.IsEnabled = value;
            }
        }

        #endregion
    }

    public class Actions
    {
        #region private members

        /// <summary>
        /// These three lists are created in Initialize. Every lookup below walks them, and only
        /// Retranslate checks them for null.
        /// </summary>
        static List<PSAButton> allButtons;
        static List<PSAMenu> allMenus;
        static List<BitmapImage> icons;

        /// <summary>
        /// Any out-of-range index gives null, so the item has no icon. The -1 passed by
        /// NewPluginMenuButton is one such case.
        /// </summary>
        private static BitmapImage GetIcon(int iconIndex)
        {
            if (iconIndex >= 0 && iconIndex < icons.Count)
            {
                return icons[iconIndex];
            }
            return null;
        }

        /// <summary>
        /// This overload and the three below create a button and register it in allButtons. The
        /// shorter forms pass no command, and NewMenuButton places the button inside a parent
        /// PSAMenu.
        /// </summary>
        private static PSAButton NewButton(int ID, String name, int iconIndex)
        {
            PSAButton button = new PSAButton(ID, name, GetIcon(iconIndex), null, null);
            allButtons.Add(button);
            return button;
        }

        private static PSAButton NewButton(int ID, String name, int iconIndex, X1RoutedCommand cmd)
        {
            PSAButton button = new PSAButton(ID, name, GetIcon(iconIndex), null, cmd);
            allButtons.Add(button);
            return button;
        }

        private static PSAButton NewMenuButton(int ID, String name, int iconIndex, PSAMenu parent)
        {
            PSAButton button = new PSAButton(ID, name, GetIcon(iconIndex), parent, null);
            allButtons.Add(button);
            return button;
        }

        private static PSAButton NewMenuButton(int ID, String name, int iconIndex, PSAMenu parent, X1RoutedCommand cmd)
        {
            PSAButton button = new PSAButton(ID, name, GetIcon(iconIndex), parent, cmd);
            allButtons.Add(button);
            return button;
        }

        /// <summary>
        /// Every menu made here gets tag 0, which GetButtonTagByName returns for any menu name.
        /// </summary>
        private static PSAMenu NewSubMenu(String name, int iconIndex)
        {
            PSAMenu menu = new PSAMenu(name, GetIcon(iconIndex));
            menu.Tag = 0;
            allMenus.Add(menu);
            return menu;
        }

        #endregion

        #region public constant PSA Buttons

        /// <summary>
        /// Assigned by Initialize, so each of these fields and the menu fields below is null until
        /// it runs.
        /// </summary>
        public static PSAButton OpenItemButton;
        public static PSAButton SendFileButton;
        public static PSAButton PrintButton;
        public static PSAButton AddToZipButton;
        public static PSAButton DeleteButton;
        public static PSAButton ReplyButton;
        public static PSAButton ReplyToAllButton;
        public static PSAButton ForwardButton;
        public static PSAButton ViewFolderButton;
        public static PSAButton MoveToFolderButton;
        public static PSAButton CopyToFolderButton;
        public static PSAButton CopyToPSTButton;
        public static PSAButton CopyToNSFButton;
        public static PSAButton OpenAttachmentsButton;
        public static PSAButton GoToAttachmentsButton;
        public static PSAButton NewEmailButton;
        public static PSAButton MarkReadButton;
        public static PSAButton MarkUnreadButton;
        public static PSAButton NewContactButton;
        public static PSAButton NewContactEmailButton;
        public static PSAButton SendContactIMButton;
        public static PSAButton OpenAttachmentItemButton;
        public static PSAButton GoToItemButton;
        public static PSAButton MoveItemToFolderButton;
        public static PSAButton NewAppointmentButton;
        public static PSAButton NewMeetingButton;
        public static PSAButton AcceptMeetingButton;
        public static PSAButton TentativeMeetingButton;
        public static PSAButton DeclineMeetingButton;
        public static PSAButton ProposeNewTimeButton;
        public static PSAButton CancelMeetingButton;
        public static PSAButton ForwardAppointmentButton;
        public static PSAButton NewTaskButton;
        public static PSAButton NewTaskRequestButton;
        public static PSAButton AcceptTaskButton;
        public static PSAButton DeclineTaskButton;
        public static PSAButton TaskSendStatusReportButton;
        public static PSAButton AssignTaskButton;
        public static PSAButton MarkCompleteButton;
        public static PSAButton FilePropertiesButton;
        public static PSAButton CopyFilesToFolderButton;
        public static PSAButton ScheduleMeetingButton;
        public static PSAButton AnnotateButton;

        public static PSAMenu CalendarNewMenu;
        public static PSAMenu CalendarRespondMenu;
        public static PSAMenu TaskNewMenu;
        public static PSAMenu TaskRespondMenu;
        public static PSAMenu CopyToMenu;

        #endregion

        #region public methods

        /// <summary>
        /// A plugin button always has ID -1, which gives tag -1, and no menu, so Button is non-null
        /// and can be set directly. The caption and plain-text tooltip replace the ones the
        /// constructor built. An icon is loaded only when the path is non-empty and the file
        /// exists. Lookups return the first match in list order, so a plugin name that repeats a
        /// built-in name is never found.
        /// </summary>
        public static PSAButton NewPluginPSAButton(string caption, string enabledImage, int category, string tooltip, string name)
        {
            PSAButton button = new PSAButton(-1, name, null, null, null);
            button.Caption = caption;
            button.Button.ToolTip = tooltip;

            // NB! MSI-only ATTACH plugin code depends on the enabledImage parameter being a local file path, which should be
            // located in the plugin installation folder.

            if ((enabledImage != "") && File.Exists(enabledImage))
            {
                button.Button.Icon = IconHelper.LoadTransparentBitmap(enabledImage);
            }

            allButtons.Add(button);
            return button;
        }

        /// <summary>
        /// Like built-in menus, it gets tag 0; the -1 icon index leaves it without an icon. The
        /// caption is set after construction, replacing the name.
        /// </summary>
        public static PSAMenu NewPluginMenuButton(string caption, int category, string name)
        {
            PSAMenu subMenu = NewSubMenu(name, -1);
            subMenu.X1Menu.Caption = caption;
            return subMenu;
        }

        /// <summary>
        /// Loads the icon from the application's packed Icons resources and freezes it, so the
        /// image is read-only and can be shared. The return value is its position in icons: the
        /// first call returns 0, the next 1, and so on.
        /// </summary>
        private static int LoadIcon(String name)
        {
            BitmapImage image = new BitmapImage(new Uri(@"pack://application:,,,/Icons/" + name + ".ico"));
            image.Freeze();
            icons.Add(image);
            return icons.Count - 1;
        }

        // called by main form the first time it's created
        // create one of every button here, so the XML can be loaded later and use them as needed
        public static void Initialize()
        {
            // The locals below hold list positions, so they only make sense against this new list.
            // Calling Initialize again replaces every list and field, and items from the earlier
            // call are no longer found by any lookup.
            icons = new List<BitmapImage>();
            int OPEN_ICON = LoadIcon("Open");
            int NEW_ICON = LoadIcon("New");
            int SEND_ICON = LoadIcon("SendFile");
            int PRINT_ICON = LoadIcon("Print");
            int ZIP_ICON = LoadIcon("AddToZip");
            int DELETE_ICON = LoadIcon("Delete");
            int REPLY_ICON = LoadIcon("Reply");
            int REPLY_ALL_ICON = LoadIcon("ReplyToAll");
            int FORWARD_ICON = LoadIcon("Forward");
            int OPEN_FOLDER_ICON = LoadIcon("ViewFolder");
            int MOVE_ICON = LoadIcon("MoveToFolder");
            int OPEN_ATTACH_ICON = LoadIcon("OpenAttachments");
            int SAVE_ATTACH_ICON = LoadIcon("GoToAttachments");
            int MARK_READ_ICON = LoadIcon("MarkRead");
            int MARK_UNREAD_ICON = LoadIcon("MarkUnread");
            int NEW_CONTACT_ICON = LoadIcon("NewContact");
            int SEND_EMAIL_ICON = LoadIcon("NewContactEmail");
            int OPEN_EMBEDDED_ICON = LoadIcon("OpenAttachmentItem");
            int SAVE_EMBEDDED_ICON = LoadIcon("GoToItem");
            int NEW_APPT_ICON = LoadIcon("NewAppointment");
            int FORWARD_APPT_ICON = LoadIcon("ForwardAppointment");
            int NEW_TASK_ICON = LoadIcon("NewTask");
            int ASSIGN_TASK_ICON = LoadIcon("AssignTask");
            int MARK_COMPLETE_ICON = LoadIcon("MarkComplete");
            int TASK_RESPOND_ICON = LoadIcon("TaskRespond");
            int PROPERTIES_ICON = LoadIcon("Properties");
            int ANNOTATE_ICON = LoadIcon("Rename");

            // Must exist before the first NewButton call, which appends to these lists.
            allButtons = new List<PSAButton>();
            allMenus = new List<PSAMenu>();

            // one toplevel button is always present
            OpenItemButton = NewButton(ButtonIDs.OPEN_ITEM, "OpenItemButton", OPEN_ICON, Commands.Open);

            // top-level toolbar buttons
            SendFileButton = NewButton(ButtonIDs.SEND_BY_EMAIL, "SendFileButton", SEND_ICON);
            // Buttons passed a shared Commands value can all receive that command;
            // HandleCommandExecuted picks whichever one is currently on the action bar.
            PrintButton = NewButton(ButtonIDs.PRINT_ITEM, "PrintButton", PRINT_ICON, Commands.Print);
            AddToZipButton = NewButton(ButtonIDs.ADD_TO_ZIP, "AddToZipButton", ZIP_ICON);
            DeleteButton = NewButton(ButtonIDs.DELETE_ITEM, "DeleteButton", DELETE_ICON);

            // straightmail
            ReplyButton = NewButton(ButtonIDs.REPLY_TO, "ReplyButton", REPLY_ICON, Commands.Reply);
            ReplyToAllButton = NewButton(ButtonIDs.REPLY_TO_ALL, "ReplyToAllButton", REPLY_ALL_ICON, Commands.ReplyToAll);
            ForwardButton = NewButton(ButtonIDs.FORWARD_ITEM, "ForwardButton", FORWARD_ICON, Commands.Forward);
            ViewFolderButton = NewButton(ButtonIDs.VIEW_FOLDER, "ViewFolderButton", OPEN_FOLDER_ICON, Commands.ViewFolder);
            MoveToFolderButton = NewButton(ButtonIDs.MOVE_ITEM, "MoveToFolderButton", MOVE_ICON, Commands.MoveToFolder);

            CopyToMenu = NewSubMenu("CopyToSubItem", REPLY_ALL_ICON);
            // Entries are added to the dropdown in call order, so walking CopyToMenu with
            // GetNextMenuButton gives Folder, then PST, then NSF.
            CopyToFolderButton = NewMenuButton(ButtonIDs.COPY_ITEM, "CopyToFolderButton", REPLY_ALL_ICON, CopyToMenu);
            CopyToPSTButton = NewMenuButton(ButtonIDs.COPY_TO_PST, "CopyToPSTButton", REPLY_ALL_ICON, CopyToMenu);
            CopyToNSFButton = NewMenuButton(ButtonIDs.COPY_TO_NSF, "CopyToNSFButton", REPLY_ALL_ICON, CopyToMenu);
            CopyToFolderButton.ParentMenu = CopyToMenu;
            CopyToPSTButton.ParentMenu = CopyToMenu;
            CopyToNSFButton.ParentMenu = CopyToMenu;

            OpenAttachmentsButton = NewButton(ButtonIDs.OPEN_ATTACH, "OpenAttachmentsButton", OPEN_ATTACH_ICON);
            GoToAttachmentsButton = NewButton(ButtonIDs.GO_TO_ATTACH, "GoToAttachmentsButton", SAVE_ATTACH_ICON);


            // straightmail toplevel buttons
            ScheduleMeetingButton = NewButton(ButtonIDs.SCHEDULE_MEETING, "ScheduleMeetingButton", NEW_APPT_ICON, Commands.ScheduleMeeting);
            AnnotateButton = NewButton(ButtonIDs.ANNOTATE, "AnnotateButton", ANNOTATE_ICON, Commands.Annotate);

            // message
            NewEmailButton = NewButton(ButtonIDs.NEW_EMAIL, "NewEmailButton", NEW_ICON, Commands.NewItem);
            MarkReadButton = NewButton(ButtonIDs.MARK_AS_READ, "MarkReadButton", MARK_READ_ICON, Commands.MarkRead);
            MarkUnreadButton = NewButton(ButtonIDs.MARK_AS_UNREAD, "MarkUnreadButton", MARK_UNREAD_ICON, Commands.MarkUnread);

            NewContactButton = NewButton(ButtonIDs.NEW_CONTACT, "NewContactButton", NEW_CONTACT_ICON, Commands.NewItem);
            NewContactEmailButton = NewButton(ButtonIDs.EMAIL_CONTACT, "NewContactEmailButton", SEND_EMAIL_ICON);
            SendContactIMButton = NewButton(ButtonIDs.IM_CONTACT, "SendContactIMButton", SEND_EMAIL_ICON);

            OpenAttachmentItemButton = NewButton(ButtonIDs.OPEN_ATTACH_ITEM, "OpenAttachmentItemButton", OPEN_EMBEDDED_ICON);
            GoToItemButton = NewButton(ButtonIDs.GO_TO_ATTACH_ITEM, "GoToItemButton", SAVE_EMBEDDED_ICON);
            MoveItemToFolderButton = NewButton(ButtonIDs.MOVE_ATTACH_ITEM, "MoveItemToFolderButton", MOVE_ICON);

            // calendar new menu
            CalendarNewMenu = NewSubMenu("CalendarNewSubItem", NEW_APPT_ICON);
            // NewItem is also the command of NewEmailButton, NewContactButton and NewTaskButton.
            NewAppointmentButton = NewMenuButton(ButtonIDs.NEW_APPOINTMENT, "NewAppointmentButton", NEW_APPT_ICON, CalendarNewMenu, Commands.NewItem);
            NewMeetingButton = NewMenuButton(ButtonIDs.NEW_MEETING, "NewMeetingButton", NEW_APPT_ICON, CalendarNewMenu, Commands.NewMeeting);

            // calendar respond menu
            CalendarRespondMenu = NewSubMenu("CalendarRespondSubItem", REPLY_ICON);
            AcceptMeetingButton = NewMenuButton(ButtonIDs.ACCEPT_MEETING, "AcceptMeetingButton", MARK_READ_ICON, CalendarRespondMenu);
            TentativeMeetingButton = NewMenuButton(ButtonIDs.TENTATIVE_MEETING, "TentativeMeetingButton", MARK_UNREAD_ICON, CalendarRespondMenu);
            DeclineMeetingButton = NewMenuButton(ButtonIDs.DECLINE_MEETING, "DeclineMeetingButton", DELETE_ICON, CalendarRespondMenu);
            ProposeNewTimeButton = NewMenuButton(ButtonIDs.PROPOSE_NEW_TIME, "ProposeNewTimeButton", MARK_UNREAD_ICON, CalendarRespondMenu);
            CancelMeetingButton = NewMenuButton(ButtonIDs.CANCEL_MEETING, "CancelMeetingButton", DELETE_ICON, CalendarRespondMenu);
            // Made with NewButton, so it is a toolbar button, not an entry of CalendarRespondMenu.
            ForwardAppointmentButton = NewButton(ButtonIDs.FORWARD_MEETING, "ForwardAppointmentButton", FORWARD_APPT_ICON);

            // task new menu
            TaskNewMenu = NewSubMenu("TaskNewSubItem", NEW_TASK_ICON);
            NewTaskButton = NewMenuButton(ButtonIDs.NEW_TASK, "NewTaskButton", NEW_TASK_ICON, TaskNewMenu, Commands.NewItem);
            NewTaskRequestButton = NewMenuButton(ButtonIDs.NEW_TASK_REQUEST, "NewTaskRequestButton", NEW_TASK_ICON, TaskNewMenu, Commands.NewTaskRequest);

            // task respond menu
            TaskRespondMenu = NewSubMenu("TaskRespondSubItem", TASK_RESPOND_ICON);
            AcceptTaskButton = NewMenuButton(ButtonIDs.ACCEPT_TASK, "AcceptTaskButton", MARK_READ_ICON, TaskRespondMenu);
            DeclineTaskButton = NewMenuButton(ButtonIDs.DECLINE_TASK, "DeclineTaskButton", DELETE_ICON, TaskRespondMenu);

            TaskSendStatusReportButton = NewButton(ButtonIDs.STATUS_REPORT, "TaskSendStatusReportButton", MARK_UNREAD_ICON);
            AssignTaskButton = NewButton(ButtonIDs.ASSIGN_TASK, "AssignTaskButton", ASSIGN_TASK_ICON);
            MarkCompleteButton = NewButton(ButtonIDs.MARK_TASK_COMPLETE, "MarkCompleteButton", MARK_COMPLETE_ICON, Commands.MarkComplete);

            // context menu
            FilePropertiesButton = NewButton(ButtonIDs.FILE_PROPERTIES, "FilePropertiesButton", PROPERTIES_ICON);
            CopyFilesToFolderButton = NewButton(ButtonIDs.COPY_FILES_TO_FOLDER, "CopyFilesToFolderButton", OPEN_ICON);
        }

        /// <summary>
        /// Only buttons whose live control is an X1Button are retranslated one by one; menus are
        /// retranslated through their X1Menu. The null checks let this run before Initialize.
        /// </summary>
        public static void Retranslate()
        {
            if (allButtons != null)
            {
                foreach (PSAButton button in allButtons)
                {
                    if (button.Control is X1Button)
                        (button.Control as X1Button).Retranslate();                
                }
            }
            if (allMenus != null)
            {
                foreach (PSAMenu menu in allMenus)
                {
                    menu.X1Menu.Retranslate();
                }
            }
        }

        /// <summary>
        /// A button matching the command only fires if it is currently on the preview pane's action
        /// bar, either directly as an X1Button or as an entry of a PSAMenu whose wrapper Menu is
        /// there. If not, the search goes on to the next button with the same command. For example,
        /// with NewItem shared by four buttons, the first visible one handles it. Returns true once
        /// one fires, and false if none does, so the caller can handle the command itself.
        /// </summary>
        public static bool HandleCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // find the button with the given command
            X1RoutedCommand cmd = (X1RoutedCommand)e.Command;

            foreach (PSAButton button in allButtons)
            {
                if (button.Command == cmd)
                {
                    // operating from the menu?
                    foreach (object item in App.MainForm.previewPane.ActionsBar.Items)
                    {
                        if (item is Menu)
                        {
                            foreach (PSAMenu menu in allMenus)
                            {
                                if (menu.Menu == item)
                                {
                                    foreach (PSAButton mbutton in menu.Buttons)
                                    {
                                        // Checks that the matched button is one of this menu's
                                        // entries by comparing live controls by reference.
                                        if (mbutton.Control == button.Control)
                                        {
                                            button.HandleButtonClick(sender, e);
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (item is X1Button)
                        {
                            X1Button tbButton = item as X1Button;
                            if (tbButton == button.Control)
                            {
                                button.HandleButtonClick(sender, e);
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The entry's InternalName has to equal a button Name, which AddToActionsMenu arranges.
        /// The button itself is passed as sender.
        /// </summary>
        public static void HandleMenuClick(Object sender, RoutedEventArgs args)
        {
            X1MenuItem x1MI = (X1MenuItem)sender;
            PSAButton button = GetButtonByName(x1MI.InternalName);
            button.HandleButtonClick(button, args);
        }

        /// <summary>
        /// IntPtr.Zero means no button has that name; the menu version below works the same way.
        /// </summary>
        public static IntPtr GetButtonHandleByName(String name)
        {
            PSAButton button = GetButtonByName(name);
            if (button == null)
                return IntPtr.Zero;
            return button.Handle;
        }

        public static IntPtr GetMenuButtonHandleByName(String name)
        {
            PSAMenu menu = GetMenuByName(name);
            if (menu == null)
                return IntPtr.Zero;
            return menu.Handle;
        }

        /// <summary>
        /// Walks a menu's entries one per call: start with iter at 0 and pass it back each time.
        /// Zero is returned when the handle is not a menu or the items run out. It is also returned
        /// for an entry that matches no button, but iter still advances, so Zero does not always
        /// mean the end. Every item is assumed to be an X1MenuItem.
        /// </summary>
        public static IntPtr GetNextMenuButton(IntPtr handle, ref int iter)
        {
            PSAMenu menu = PSAMenu.FromHandle(handle);
            if (menu == null || iter >= menu.X1Menu.Items.Count)
                return IntPtr.Zero;

            X1MenuItem item = (X1MenuItem)menu.X1Menu.Items[iter++];
            foreach (PSAButton button in allButtons)
            {
                if (button.Menu != null && button.Menu == item)
                    return button.Handle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Linear search that returns the first button with that Name, or null.
        /// </summary>
        public static PSAButton GetButtonByName(String name)
        {
            foreach (PSAButton psaButton in allButtons)
            {
                if (psaButton.Name == name)
                    return psaButton;
            }
            return null;
        }

        /// <summary>
        /// Matches on the dropdown's InternalName, not on PSAItem.Name.
        /// </summary>
        public static PSAMenu GetMenuByName(String name)
        {
            foreach (PSAMenu psaMenu in allMenus)
            {
                if (psaMenu.X1Menu.InternalName == name)
                    return psaMenu;
            }
            return null;
        }

        /// <summary>
        /// Buttons are searched before menus. -1 means no match, the same value a plugin button's
        /// tag holds, so the two cases look alike here.
        /// </summary>
        public static int GetButtonTagByName(String name)
        {
            PSAButton psaButton = GetButtonByName(name);
            if (psaButton != null)
                return psaButton.Tag;

            PSAMenu psaMenu = GetMenuByName(name);
            if (psaMenu != null)
                return psaMenu.Tag;

            return -1;
        }

        /// <summary>
        /// Does nothing unless the first handle is a button and the second a menu.
        /// </summary>
        public static void AddButtonToMenu(IntPtr buttonHandle, IntPtr menuHandle)
        {
            PSAButton button = PSAButton.FromHandle(buttonHandle);
            PSAMenu menu = PSAMenu.FromHandle(menuHandle);
            if (button != null && menu != null)
                menu.AddButton(button);
        }

        /// <summary>
        /// Tries the handle as a button first, then as a menu; an unknown handle is ignored.
        /// </summary>
        public static void SetButtonEnabled(IntPtr handle, bool enabled)
        {
            PSAButton button = PSAButton.FromHandle(handle);
            if (button != null)
                button.IsEnabled = enabled;
            else
            {
                PSAMenu menu = PSAMenu.FromHandle(handle);
                if (menu != null)
                    menu.IsEnabled = enabled;
            }
        }

        public static bool ItemIsMenu(string name)
        {
            return GetMenuByName(name) != null;
        }

        /// <summary>
        /// Same walk as GetNextMenuButton, but by menu name and returning the entry's tag. -1 marks
        /// both the end and an entry with no button.
        /// </summary>
        public static int GetNextMenuSubItemTag(String name, ref int iter)
        {
            PSAMenu psaMenu = GetMenuByName(name);
            if (psaMenu == null || iter >= psaMenu.X1Menu.Items.Count)
                return -1;

            X1MenuItem item = (X1MenuItem)psaMenu.X1Menu.Items[iter++];
            foreach (PSAButton psaButton in allButtons)
            {
                if (psaButton.Menu != null && psaButton.Menu == item)
                    return psaButton.Tag;
            }
            return -1;
        }

        /// <summary>
        /// A button inside a menu counts as visible when its parent PSAMenu is on the actions
        /// toolbar; any other item is checked directly. This checks actionsToolbar, while
        /// HandleCommandExecuted checks the preview pane's action bar.
        /// </summary>
        public static bool ButtonIsVisibleForUser(IntPtr handle)
        {
            PSAItem psaItem = PSAItem.FromHandle(handle);
            if (psaItem != null)
            {
                // if the item is a toolbar item, return its visibility
                if (psaItem is PSAButton && (psaItem as PSAButton).ParentMenu != null)
                {
                    return App.MainForm.actionsToolbar.Items.Contains((psaItem as PSAButton).ParentMenu);
                }
                else
                    return App.MainForm.actionsToolbar.Items.Contains(psaItem);
            }
            return false;
        }

        // actually frees memory for the passed button handle, which removes it from the toolset list
        public static void DestroyButton(IntPtr handle)
        {
            // The item is removed from the registry before Destroy, so no later name lookup
            // returns it.
            PSAItem psaItem = PSAItem.FromHandle(handle);
            if (psaItem != null)
            {
                if (psaItem is PSAButton)
                {
                    // remove references to button
                    allButtons.Remove(psaItem as PSAButton);
                }
                else if (psaItem is PSAMenu)
                {
                    // remove references to button
                    allMenus.Remove(psaItem as PSAMenu);
                }
                psaItem.Destroy();
            }
        }

        /// <summary>
        /// Unknown handles are ignored; known ones are passed on to the actions toolbar unchanged.
        /// </summary>
        public static void SetButtonVisible(IntPtr handle, bool visible)
        {
            PSAItem psaItem = PSAItem.FromHandle(handle);
            if (psaItem == null)
                return;

            if (visible)
            {
                App.MainForm.actionsToolbar.AddButton(handle);
            }
            else
            {
                App.MainForm.actionsToolbar.RemoveButton(handle);
            }

        }

        /// <summary>
        /// An empty string stands for an unknown handle, as in GetItemUserCaption below.
        /// </summary>
        public static String GetItemName(IntPtr handle)
        {
            PSAItem psaItem = PSAItem.FromHandle(handle);
            if (psaItem != null)
                return psaItem.Name;
            return "";
        }

        /// <summary>
        /// False both for an unknown handle and for an item that does not begin a group.
        /// </summary>
        public static bool GetItemBeginGroup(IntPtr handle)
        {
            PSAItem psaItem = PSAItem.FromHandle(handle);
            return psaItem != null && psaItem.BeginGroup;
        }

        /// <summary>
        /// Returns the button's live caption or the menu's dropdown caption, and an empty string
        /// when the handle is neither.
        /// </summary>
        public static String GetItemUserCaption(IntPtr handle)
        {
            PSAButton psaButton = PSAButton.FromHandle(handle);
            if (psaButton != null)
                return psaButton.Caption;

            PSAMenu psaMenu = PSAMenu.FromHandle(handle);
            if (psaMenu != null)
                return psaMenu.Caption;
            return "";
        }

        #endregion

        #region public properties

        /// <summary>
        /// Hands out the registry lists themselves, so changes made by callers change what every
        /// lookup here sees.
        /// </summary>
        public static List<PSAButton> AllButtons { get { return allButtons; } }

        public static List<PSAMenu> AllMenus { get { return allMenus; } }

        #endregion
    }
}
