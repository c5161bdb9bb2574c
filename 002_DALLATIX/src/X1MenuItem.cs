/*
 * A WPF menu item that can mirror an X1RoutedCommand. The command constructor copies the command's
 * checkable state, caption and icon, and follows its checked and visibility change events. Every
 * constructor funnels into the three-argument one, which sets the header, the MenuItem style
 * reference and the enable handler. Icons load from packed application resources and get a
 * grayscale copy that is swapped in while the item is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DALLATIX {
    public class X1MenuItem : MenuItem {
        private X1Menu owner;
        private bool visible;
        private string name;
        private SearchTreeNode treeNode; // node in the tree displayed by a dialog
        private Image iconImage;
        private BitmapSource icon;
        private BitmapSource disabledIcon;
        private X1RoutedCommand x1Command;
        private object data;

        /// <summary>
        /// The header first comes from Utils.MakeMenuCaption(cmd.Name) and is replaced by
        /// cmd.Caption when that is not empty. The owner stays null until a caller sets it.
        /// </summary>
        public X1MenuItem(X1RoutedCommand cmd) : this(cmd.Name) {
            x1Command = cmd;
            Command = cmd;
            IsCheckable = cmd.IsCheckable;
            if (cmd.IsCheckable) {
                // Checked changes are followed only for checkable commands; visibility changes are
                // followed for every command.
                cmd.IsCheckedChanged += HandleCommandIsCheckedChanged;
                IsChecked = cmd.IsChecked;
            }
            if (cmd.IconName != "") {
                IconResource = cmd.IconName;
            }
            if (cmd.Caption != "") {
                Header = cmd.Caption;
            }
            cmd.IsVisibleChanged += HandleCommandIsVisibleChanged;
        }

        public X1MenuItem(string name) : this(name, Utils.MakeMenuCaption(name), null) {
        }

        public X1MenuItem(string name, string label, X1Menu owner) {
            visible = true;
            this.name = name;
            this.owner = owner;
            Header = label;
            // Implicit styles match the exact type, so this gives the subclass the style keyed by
            // typeof(MenuItem).
            SetResourceReference(StyleProperty, typeof(MenuItem));
            IsEnabledChanged += HandleIsEnabledChanged;
        }

        private void HandleCommandIsCheckedChanged(
                object sender, EventArgs args) {
            IsChecked = x1Command.IsChecked;
        }

        private void HandleCommandIsVisibleChanged(
                object sender, EventArgs args) {
            Visible = x1Command.IsVisible;
        }

        public void ClearResourceReference() {
            SetResourceReference(StyleProperty, typeof(X1MenuItem));
        }

        public void ResetResourceReference() {
            SetResourceReference(StyleProperty, typeof(MenuItem));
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

        public string IconResource {
            set {
                try {
                    IconBitmap = new BitmapImage(
                        new Uri(
                            "pack://application:,,,/Icons/" + value + ".ico"));
                    IconBitmap.Freeze();
                }
                catch { }
            }
        }

        public string InternalName {
            get { return name; }
        }

        public bool Visible {
            get { return visible; }
            // Stores the flag and asks the owner to rebuild only when the value changes; it does
            // not set Visibility itself.
            set {
                if (visible != value) {
                    visible = value;
                    if (owner != null) {
                        owner.Rebuild();
                    }
                }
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

        public X1RoutedCommand X1Command {
            get { return x1Command; }
        }

        public void EnsureInputGestureText(X1RoutedCommand cmd) {
            // For a RoutedCommand with a key gesture, MenuItem coerces an empty InputGestureText
            // to that gesture's text. Assigning the property to itself stores the derived text as
            // a local value, so it stays after Command is cleared again. Items that already have a
            // command are left alone.
            if (Command == null) {
                Command = cmd;
                InputGestureText = InputGestureText;
                Command = null;
            }
        }

        public X1Menu Owner {
            get { return owner; }
            set { owner = value; }
        }

        public object Data {
            get { return data; }
            set { data = value; }
        }

        private void HandleIsEnabledChanged(object sender,
                DependencyPropertyChangedEventArgs e) {
            // Same scheme as X1Menu: the grayscale copy at 35% opacity, masked by the colour icon
            // so that transparent pixels stay clear.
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
