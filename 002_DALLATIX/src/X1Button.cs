/*
 * A toolbar-styled button showing an optional icon and a caption side by side. When disabled, the
 * icon becomes a grayscale copy at 35% opacity, masked by the original so transparency is kept.
 * Constructors chain from a command, to a name and icon name, to a name and bitmap. Buttons start
 * disabled unless built from a command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DALLATIX {
	public class X1Button: Button {
		public X1Button(string name, BitmapImage icon) {
			Style = (Style)FindResource(ToolBar.ButtonStyleKey);
			Name = name;
			SnapsToDevicePixels = true;

			stack = new StackPanel();
			stack.Orientation = Orientation.Horizontal;
			stack.Margin = new Thickness(2, 0, 2, 0);
			Content = stack;
			if (icon != null) {
				Icon = icon;
			}

			label = new TextBlock();
			if (icon == null) {
				// Lowers an icon-less caption. The Icon setter resets this margin to 0 if an icon
				// is added later.
				label.Margin = new Thickness(0, 0, 0, 3);
			}
			label.VerticalAlignment = VerticalAlignment.Top;
			if (name != "") {
				label.Text = Utils.MakeButtonCaption(name);
			}
			stack.Children.Add(label);
			IsEnabledChanged += new DependencyPropertyChangedEventHandler(HandleIsEnabledChanged);
			// Changing from the default true fires HandleIsEnabledChanged, so any icon starts in
			// its disabled look.
			IsEnabled = false;
		}

		public X1Button(string name, string iconName)
			: this(name, iconName == "" ? null : new BitmapImage(new Uri("pack://application:,,,/Icons/" + iconName + ".ico"))) {
		}

		public X1Button(X1RoutedCommand cmd)
			: this(cmd.Name, cmd.IconName) {
			x1Command = cmd;
			Command = cmd;
			// The tooltip is built from the caption computed by the chained constructor.
			ToolTip = X1RoutedCommand.GenerateToolTip(cmd, Caption);
			IsEnabled = true;
		}
		
		public void Retranslate() {
			if (Name != "") {
				label.Text = Utils.MakeButtonCaption(Name);
			}
		}

		private void HandleIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (icon != null) {
				bool enabled = (bool)e.NewValue;
				if (enabled) {
					image.Source = icon;
					image.Opacity = 1.0;
					image.OpacityMask = null;
				} else {
					image.Source = disabledIcon;
					image.Opacity = 0.35;
					// The grayscale format has no alpha channel, so the original icon is used as a
					// mask to keep transparent pixels transparent.
					image.OpacityMask = new ImageBrush(icon);
				}
			}
		}

		public string Caption {
			get { return label.Text; }
			set { label.Text = value; }
		}

		public BitmapSource Icon {
			get { return icon; }
			set {
				if (image == null) {
					image = new Image();
					image.Margin = new Thickness(0, 0, 3, 0);
					image.Stretch = Stretch.None;
					stack.Children.Insert(0, image);
				}
				icon = value;
				image.Source = icon;
				disabledIcon = new FormatConvertedBitmap(icon, PixelFormats.Gray32Float, null, 0.0);
				// Flipping twice raises IsEnabledChanged twice, ending at the original value with
				// the image redrawn for the new icon.
				IsEnabled = !IsEnabled;
				IsEnabled = !IsEnabled;
				// Icon is assigned in the first constructor before label exists, so label may
				// still be null here.
				if (label != null) {
					label.Margin = new Thickness(0);
				}
			}
		}

		public X1RoutedCommand X1Command { get { return x1Command; } }

		private X1RoutedCommand x1Command;

		private TextBlock label;
		private StackPanel stack;
		private Image image;
		private BitmapSource icon;
		FormatConvertedBitmap disabledIcon;
	}
}
