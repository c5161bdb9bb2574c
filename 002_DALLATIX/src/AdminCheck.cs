/*
 * Manages image markers placed beside controls on pages, keeping a pending list and a list of
 * every marker, both static and shared by all instances. Add puts a marker in both lists, and
 * Adjust then inserts each pending marker into its control's parent Grid. Adjust asks
 * OptionsDialog.dlg whether each marker applies, and the accepted ones become shown and leave the
 * pending list. Update then makes every shown marker follow its control's visibility, or hides it
 * when the page does not allow markers. Clear empties both lists without detaching images already
 * inserted into a Grid.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DALLATIX
{
    class AdminCheck : Image
    {
        public const string NamePrefix = "AdminCheck";
        static int nextAdminCheckId = 0;
        IntPtr id;
        Page page;
        FrameworkElement control;
        bool added;
        bool shown;
        static List<AdminCheck> list;
        static List<AdminCheck> all;
        public AdminCheck(Page p, FrameworkElement c)
        {
            // Pre-increment makes the first id 1, and each new marker gets the next integer,
            // stored as an IntPtr and exposed through Id.
            id = (IntPtr)(++nextAdminCheckId);
            page = p;
            control = c;
            added = false;
            shown = false;
            this.Visibility = Visibility.Hidden;
        }
        public static void Clear()
        {
            if (list != null)
            {
                list.Clear();
            }
            if (all != null)
            {
                all.Clear();
            }
        }
        public static void Add(AdminCheck img)
        {
            if (list == null)
            {
                list = new List<AdminCheck>();
            }
            list.Add(img);
            if (all == null)
            {
                all = new List<AdminCheck>();
            }
            all.Add(img);
        }
        public static void Adjust()
        {
            if (list == null)
            {
                return;
            }
            bool show = false;
            // Walks backwards so that RemoveAt(i) on an accepted marker does not shift the items
            // still to be visited.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                AdminCheck check = list[i];
                // The added flag keeps a marker that stays pending across several Adjust calls
                // from being inserted into the Grid twice.
                if (!check.added)
                {
                    check.added = true;
                    Object o = check.control.Parent;
                    if (o is Grid)
                    {
                        ((Grid)o).Children.Add(check);
                    }
                    else
                    {
                        // Any parent other than a Grid throws, and added is already true for that
                        // marker at this point.
                        throw new Exception("Unsupported admin check image parent");
                    }
                }
                // A marker the dialog rejects stays pending and hidden, so a later Adjust call
                // asks about it again.
                if (OptionsDialog.dlg.AdjustAdminCheck(check, check.page, check.control))
                {
                    show = true;
                    check.shown = true;
                    check.Visibility = Visibility.Visible;
                    list.RemoveAt(i);
                }
            }
            if (show)
            {
                // Update runs only when at least one marker became visible during this pass.
                Update();
            }
        }
        public static void Update()
        {
            OptionsDialog.dlg.LoadOptionsVisibiltyChecksForCurrentNode();
            if (all == null)
            {
                return;
            }
            foreach (AdminCheck check in all)
            {
                if (check.shown)
                {
                    if (OptionsDialog.dlg.AllowAdminChecksForPage(check.page))
                    {
                        // A shown marker copies its control's current visibility, so it disappears
                        // whenever the control itself is hidden or collapsed.
                        check.Visibility = check.control.Visibility;
                    }
                    else
                    {
                        check.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        public IntPtr Id { get { return id; } }
    }
}
