/*
 * Builds a tree of menus in which each node keeps an untranslated internal name and regenerates
 * its header from it with Utils.MakeMenuCaption. Submenus record their parent through AddSubMenu,
 * items record their owner, and Clear unhooks submenu parents before emptying the list.
 * Retranslate walks the tree to refresh headers, then points every style at the X1Menu key and
 * back to the MenuItem key so the styles are looked up again. Icons get a grayscale copy that
 * HandleIsEnabledChanged swaps in while the menu is disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DALLATIX {
    public class X1Menu : MenuItem {
        private string internalName;
        private SearchTreeNode treeNode;
        private Image iconImage;
        private BitmapSource icon;
        private BitmapSource disabledIcon;
        /// <summary>
        /// Set by AddSubMenu and cleared by Clear; stays null for a menu added to Items by other
        /// means.
        /// </summary>
        private X1Menu parent;
        private bool customized;

        public X1Menu(string name) {
            Header = Utils.MakeMenuCaption(name);
            internalName = name;
            customized = false;
            // Implicit styles are matched by the element's exact type, so this points the subclass
            // at the style keyed by typeof(MenuItem).
            SetResourceReference(StyleProperty, typeof(MenuItem));
            IsEnabledChanged += HandleIsEnabledChanged;
        }

        public void AddSeparator() {
            Separator separator = new Separator();
            Items.Add(separator);
        }

        public void AddSubMenu(X1Menu menu) {
            Items.Add(menu);
            menu.parent = this;
        }

        public X1Menu AddNewSubMenu(string name) {
            X1Menu menu = new X1Menu(name);
            AddSubMenu(menu);
            return menu;
        }

        public X1MenuItem AddNewItem(string name, string label) {
            X1MenuItem menuItem = new X1MenuItem(name, label, this);
            Items.Add(menuItem);
            return menuItem;
        }

        public X1MenuItem AddNewItem(string name) {
            string label = Utils.MakeMenuCaption(name);
            return AddNewItem(name, label);
        }

        public X1MenuItem AddNewItem(X1RoutedCommand cmd) {
            X1MenuItem menuItem = new X1MenuItem(cmd);
            menuItem.Owner = this;
            // BeginGroup puts a separator immediately before the item, so a group-starting command
            // added first still gets a leading separator.
            if (cmd.BeginGroup) {
                AddSeparator();
            }
            Items.Add(menuItem);
            return menuItem;
        }

        public void Retranslate() {
            Header = Utils.MakeMenuCaption(internalName);
            // These three menus get only their own header refreshed. Elsewhere, only X1Menu and
            // X1MenuItem children are refreshed, with submenus handled recursively.
            if (    internalName != "SearchesMenuButton"
                &&  internalName != "Actions1"
                &&  internalName != "LanguageMenuItem") {
                foreach (object o in Items) {
                    if (o is X1Menu) {
                        X1Menu xm = (X1Menu)o;
                        xm.Retranslate();
                    }
                    else if (o is X1MenuItem) {
                        X1MenuItem xmi = (X1MenuItem)o;
                        xmi.Header = Utils.MakeMenuCaption(xmi.InternalName);
                    }
                }
            }
            // Switching every style to the BELDAFEN type key and back forces the style lookup to
            // run again, so each item picks up restyled resources.
            ClearResourceReference();
            ResetResourceReference();
        }

        public void Rebuild() {
        }

        public void Clear() {
            // Only submenu parent links are reset; X1MenuItem owners still point at this menu
            // after removal.
            foreach (object o in Items) {
                if (o is X1Menu) {
                    (o as X1Menu).parent = null;
                }
            }
            Items.Clear();
        }

        public void ClearResourceReference() {
            // Nested menus are walked recursively; separators and other child types keep their
            // style.
            SetResourceReference(StyleProperty, typeof(X1Menu));
            foreach (object o in Items) {
                if (o is X1Menu) {
                    (o as X1Menu).ClearResourceReference();
                }
                else if (o is X1MenuItem) {
                    (o as X1MenuItem).ClearResourceReference();
                }
            }
        }

        public void ResetResourceReference() {
            SetResourceReference(StyleProperty, typeof(MenuItem));
            foreach (object o in Items) {
                if (o is X1Menu) {
                    (o as X1Menu).ResetResourceReference();
                }
                else if (o is X1MenuItem) {
                    (o as X1MenuItem).ResetResourceReference();
                }
            }
        }

        public bool ContainsCommand(X1RoutedCommand cmd) {
            foreach (object o in Items) {
                // Checks direct children only, not items inside submenus.
                if (o is X1MenuItem && (o as X1MenuItem).X1Command == cmd) {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsSubMenu(X1Menu subMenu) {
            foreach (object o in Items) {
                // Compares by internal name, so a different instance with the same name counts as
                // present; only direct children are checked.
                if (o is X1Menu && (o as X1Menu).internalName == subMenu.internalName) {
                    return true;
                }
            }
            return false;
        }

        public string InternalName {
            get { return internalName; }
            set { internalName = value; }
        }

        public BitmapSource IconBitmap {
            get { return icon; }
            set {
                if (iconImage == null) {
                    iconImage = new Image();
                    iconImage.Stretch = Stretch.None;
                }
                icon = value;
                if (icon != null) {
                    // Gray32Float has no alpha channel, so HandleIsEnabledChanged uses the
                    // original icon as an opacity mask to keep transparent areas transparent.
                    disabledIcon = new FormatConvertedBitmap(
                        icon, PixelFormats.Gray32Float, null, 0.0);
                }
                else {
                    disabledIcon = null;
                }
                iconImage.Source = icon;
                Icon = iconImage;
            }
        }

        public SearchTreeNode TreeNode {
            get { return treeNode; }
            set { treeNode = value; }
        }

        public string Caption {
            get { return this.Header.ToString(); }
            set { this.Header = value; }
        }

        public X1Menu ParentMenu {
            get { return parent; }
        }

        public bool Customized {
            get { return customized; }
            set { customized = value; }
        }

        public X1Menu Clone() {
            X1Menu clone = new X1Menu(internalName);
            // Copies only direct X1MenuItem children; submenus, separators, icons, TreeNode and
            // Customized are not carried over. Command items are re-added through AddNewItem(cmd),
            // so their BeginGroup separators come back. Plain items are rebuilt from their
            // internal name and current caption, with the clone as owner.
            foreach (object o in Items) {
                if (o is X1MenuItem) {
                    X1MenuItem item = o as X1MenuItem;
                    if (item.X1Command != null) {
                        clone.AddNewItem(item.X1Command);
                    }
                    else {
                        clone.AddNewItem(item.InternalName, item.Caption);
                    }
                }
            }
            return clone;
        }

        private void HandleIsEnabledChanged(
                object sender, DependencyPropertyChangedEventArgs e) {
            // When disabled, the grayscale copy shows at 35% opacity, masked by the colour icon's
            // alpha; enabling restores the original at full opacity.
            if (icon == null) return;
            bool isEnabled = (bool)e.NewValue;
            if (isEnabled) {
                iconImage.Source = icon;
                iconImage.Opacity = 1.0;
                iconImage.OpacityMask = null;
            }
            else {
                iconImage.Source = disabledIcon;
                iconImage.Opacity = 0.35;
                iconImage.OpacityMask = new ImageBrush(icon);
            }
        }
    }
}
