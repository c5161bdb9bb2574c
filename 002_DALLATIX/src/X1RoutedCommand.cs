/*
 * Extends a WPF routed UI command with UI state: enabled flag, icon name, caption, tooltip,
 * checkable and checked flags, visibility and a group-start flag. Setting IsChecked or IsVisible
 * raises the matching event. GenerateToolTip builds tooltip text from a caption and the command's
 * key gesture.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace DALLATIX
{
    public class X1RoutedCommand : RoutedUICommand
    {
        private Object tag;
        private bool enabled;
        private string icon;
        private string caption;
        private string tooltip;
        private bool isCheckable;
        private bool isChecked;
        private bool isVisible;
        private bool beginGroup;

        /// <summary>
        /// Public delegate fields rather than events. Each is raised after every write to IsChecked
        /// or IsVisible, even when the value does not change.
        /// </summary>
        public EventHandler IsCheckedChanged = null;
        public EventHandler IsVisibleChanged = null;

        /// <summary>
        /// The name is used as both the command name and its text, with Commands as the owner type.
        /// A new command starts disabled and visible, with empty caption and tooltip.
        /// </summary>
        public X1RoutedCommand(string name, InputGestureCollection collection, Object tagObject, string iconName, bool isCheckable, bool beginGroup) :
            base(name, name, typeof(Commands), collection)
        {
            this.tag = tagObject;
            this.icon = iconName;
            this.isCheckable = isCheckable;
            this.beginGroup = beginGroup;
            this.isVisible = true;
            this.enabled = false;
            this.caption = "";
            this.tooltip = "";
        }

        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public static string GenerateToolTip(X1RoutedCommand cmd, string caption)
        {
            // Removes access-key underscores and ellipses from the caption. A non-empty tooltip on
            // the command takes its place. The gesture text is then appended: a caption of
            // "_Open..." with gesture text G becomes "Open (G)".
            caption = caption.Replace("_", "").Replace("...", "");
            if (cmd != null)
            {
                if (cmd.ToolTip != "")
                {
                    caption = cmd.ToolTip;
                }

                // A temporary MenuItem bound to the command produces WPF's display text for the
                // command's input gesture.
                MenuItem mi = new MenuItem();
                mi.Command = cmd;
                String gestureText = mi.InputGestureText;
                if (gestureText != "")
                {
                    return caption + " (" + gestureText + ")";
                }
            }
            return caption;
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        public String IconName
        {
            get
            {
                return this.icon;
            }
        }
        
        public string ToolTip
        {
            get
            {
                return this.tooltip;
            }
            set
            {
                this.tooltip = value;
            }
        }

        public bool IsCheckable
        {
            get
            {
                return this.isCheckable;
            }
            set
            {
                this.isCheckable = value;
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                if (this.IsCheckedChanged != null)
                {
                    this.IsCheckedChanged(this, new EventArgs());
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                this.isVisible = value;
                if (this.IsVisibleChanged != null)
                {
                    this.IsVisibleChanged(this, new EventArgs());
                }
            }
        }

        public bool BeginGroup
        {
            get
            {
                return this.beginGroup;
            }
        }

        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                this.caption = value;
            }
        }
    }
}
