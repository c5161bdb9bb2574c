/*
 * Keeps a text box and a scroll bar in step as one unsigned value. The scroll bar holds the value
 * and runs inverted, so lower scroll positions mean higher values. Typed text is parsed and
 * clamped to the scroll bar's range. Scrolling writes the value back into the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for RangeTextBox.xaml
	/// </summary>
	public partial class RangeTextBox : UserControl
	{
		bool validating;

		public RangeTextBox()
		{
			InitializeComponent();
			
			validating = false;
		}

		private void Validate()
		{
			// The Value setter writes the text box, which raises TextChanged and calls back here;
			// this flag stops that nested call.
			if (validating)
				return;
			validating = true;
			try
			{
				uint newValue = uint.Parse(textBox.Text);
				if (newValue < MinValue)
					newValue = MinValue;
				else
				if (newValue > MaxValue)
					newValue = MaxValue;

				Value = newValue;
			}
			catch
			{
				// Text that isn't a valid uint, such as empty text, letters or a number too large,
				// is replaced by the current scroll bar value.
				Value = ScrollBarValue;
			}
			finally
			{
				validating = false;
			}
		}

		private uint ScrollBarValue
		{
			get
			{
				// Mirrors the position within the range: with Min 0 and Max 100, a scroll bar at
				// 30 gives 70.
				return MinValue + MaxValue - (uint)scrollBar.Value;
			}

			set
			{
				scrollBar.Value = MinValue + MaxValue - value;
			}
		}

		private void HandleTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			Validate();
		}

		private void HandleScrollBarScroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
		{
			Value = ScrollBarValue;
		}

		public uint Value
		{
			get
			{
				return ScrollBarValue;
			}

			set
			{
				if(ScrollBarValue != value)
					ScrollBarValue = value;
				string s = value.ToString();
				if(textBox.Text != s)
					textBox.Text = s;
			}
		}

		public uint MinValue
		{
			get
			{
				return (uint)scrollBar.Minimum;
			}

			set
			{
				scrollBar.Minimum = value;
				// Re-clamps the current text to the new range.
				Validate();
			}
		}

		public uint MaxValue
		{
			get
			{
				return (uint)scrollBar.Maximum;
			}

			set
			{
				scrollBar.Maximum = value;
				Validate();
			}
		}

		public uint Increment
		{
			get
			{
				return (uint)scrollBar.SmallChange;
			}

			set
			{
				scrollBar.SmallChange = value;
			}
		}

		public System.Windows.Controls.TextBox TextBox
		{
			get { return textBox; }
		}
	}
}
