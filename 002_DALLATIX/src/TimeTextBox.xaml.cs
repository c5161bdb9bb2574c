/*
 * A time-of-day editor that stores seconds since midnight in an inverted scroll bar and shows them
 * as " h:mm:ss AM". The Seconds setter is the one path that writes both controls. Typing runs
 * Validate, which parses the text back, while scrolling reads the scroll bar and writes through
 * Seconds. The caret position picks the edited field, which sets the scroll step and the selection
 * kept after updates. Flags stop the text and selection events from re-entering.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DALLATIX
{
	/// <summary>
	/// Interaction logic for TimeTextBox.xaml
	/// </summary>
	public partial class TimeTextBox : UserControl
	{
		/// <summary>
		/// Valid values run 0 to 86399, which is also the scroll bar's range.
		/// </summary>
		const uint secondsPerDay = 24 * 60 * 60;

		/// <summary>
		/// Guards Validate against recursion, since setting the text raises TextChanged again.
		/// </summary>
		bool validating;

		/// <summary>
		/// Set while Seconds rewrites the text, so the resulting SelectionChanged keeps the current
		/// field.
		/// </summary>
		bool selecting;

		int selectedField;

		/// <summary>
		/// Set by a key press so updates place the caret after the field instead of selecting it,
		/// letting typing continue.
		/// </summary>
		bool manualInputMode;

		public TimeTextBox()
		{
			InitializeComponent();

			validating = false;
			selecting = false;
			selectedField = 0;
			manualInputMode = false;

			scrollBar.Maximum = secondsPerDay - 1;

			SelectHours();
			
			Seconds = 0;
		}

		void Validate()
		{
			if (validating)
			{
				return;
			}

			validating = true;

			try
			{
				uint value = StringToSeconds(textBox.Text);
				
				if (value < 0)
				{
					value = 0;
				}
				else if (value >= secondsPerDay)
				{
					value = secondsPerDay - 1;
				}

				Seconds = value;
			}
			catch
			{
				// Invalid value in textbox, return values from scroll bar

				Seconds = ScrollBarValue;
			}
			finally
			{
				validating = false;
			}
		}

		uint ScrollBarValue
		{
			get
			{
				// Inverted mapping: scrollBar.Value 0 means 86399 seconds, so scrolling up raises
				// the time.
				return secondsPerDay - 1 - (uint)scrollBar.Value;
			}

			set
			{
				scrollBar.Value = secondsPerDay - 1 - value;
			}
		}

		private void HandleTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			Validate();
		}

		private void HandleTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			manualInputMode = true;
		}

		private void HandleTextBoxSelectionChanged(object sender, RoutedEventArgs e)
		{
			if (selecting)
			{
				return;
			}

			manualInputMode = false;

			int caretIndex = textBox.CaretIndex;

			// Fixed layout: characters 0-2 are hours, 3-5 minutes, 6-8 seconds, 9 onward AM/PM.
			if (caretIndex >= 9)
			{
				SelectAMPM();
			}
			else if (caretIndex >= 6)
			{
				SelectSeconds();
			}
			else if (caretIndex >= 3)
			{
				SelectMinutes();
			}
			else
			{
				SelectHours();
			}
		}

		private void HandleScrollBarScroll(object sender, ScrollEventArgs e)
		{
			if (selectedField == 3)
			{
				// If the scroll leaves the half of the day unchanged, the time is restored from
				// the text, which also resets the scroll bar.
				bool isScrollBarPM = ScrollBarValue >= secondsPerDay / 2;
				bool isTextBoxPM = textBox.Text.Substring(9,2) == "PM";

				if (isScrollBarPM == isTextBoxPM)
				{
					Validate();
					return;
				}
			}

			Seconds = ScrollBarValue;
		}

		public uint Seconds
		{
			get
			{
				return ScrollBarValue;
			}

			set
			{
				if (ScrollBarValue != value)
				{
					ScrollBarValue = value;
				}

				// Update text

				string text = SecondsToString(value);

				if (textBox.Text != text)
				{
					selecting = true;

					try
					{
						textBox.Text = text;

						if (manualInputMode)
						{
							// selectedField * 3 is the field's first character; +2 lands just past
							// its two digits.
							textBox.CaretIndex = selectedField * 3 + 2;
						}
						else
						{
							textBox.Select(selectedField * 3, 2);
						}
					}
					finally
					{
						selecting = false;
					}
				}


			}
		}

		public double Time
		{
			get
			{
				return (double)Seconds / (double)(secondsPerDay);
			}

			set
			{
				// Only the fraction of a day counts: 1.25 gives 0.25 × 86400 = 21600 seconds,
				// shown as " 6:00:00 AM".
				Seconds = (uint)Math.Round((value - Math.Truncate(value)) * ((double)secondsPerDay), MidpointRounding.ToEven);
			}
		}

		string SecondsToString(uint seconds)
		{
			seconds %= secondsPerDay;

			bool isPM = seconds >= secondsPerDay / 2;

			uint hours = (seconds / (60 * 60));
			uint minutes = ((seconds / 60) % 60);
			seconds %= 60;

			// Am/Pm

			string am_pm;

			if (isPM)
			{
				am_pm = "PM";
				// Example: 49530 seconds is 13:45:30, so PM with hours 1, giving " 1:45:30 PM".
				hours -= 12;
			}
			else
			{
				am_pm = "AM";
			}

			// Hours

			if (hours == 0)
			{
				// Midnight and noon both display as 12.
				hours = 12;
			}

			string hoursString = hours.ToString();

			if (hours < 10)
			{
				hoursString = ' ' + hoursString;
			}

			// Minutes

			string minutesString = minutes.ToString();

			if (minutes < 10)
			{
				minutesString = '0' + minutesString;
			}

			// Seconds

			string secondsString = seconds.ToString();

			if (seconds < 10)
			{
				secondsString = '0' + secondsString;
			}

			return hoursString + ':' + minutesString + ':' + secondsString + ' ' + am_pm;
		}

		uint StringToSeconds(string s)
		{
			// Hours

			int index = s.IndexOf(':');

			if (index < 0)
			{
				ThrowInvalidTimeFormat();
			}

			// % 100 keeps the last two digits of typed text, e.g. 123 becomes 23.
			uint hours = uint.Parse(s.Substring(0, index).Trim()) % 100;

			s = s.Substring(index + 1, s.Length - index - 1);

			// Minutes

			index = s.IndexOf(':');

			if (index < 0)
			{
				ThrowInvalidTimeFormat();
			}

			uint minutes = uint.Parse(s.Substring(0, index).Trim()) % 100;

			s = s.Substring(index + 1, s.Length - index - 1);

			// Seconds

			index = s.IndexOf(' ');

			if (index < 0)
			{
				ThrowInvalidTimeFormat();
			}

			uint newSeconds = uint.Parse(s.Substring(0, index).Trim()) % 100;

			s = s.Substring(index + 1, s.Length - index - 1);

			// AM/PM

			bool isPM = s.Trim() == "PM";

			// Out-of-range fields keep only their last digit, e.g. 23 hours becomes 3.
			if (hours > 12)
			{
				hours %= 10;
			}

			if (minutes > 59)
			{
				minutes %= 10;
			}

			if (newSeconds > 59)
			{
				newSeconds %= 10;
			}

			// 12-hour to 24-hour: 12 AM is 0, 12 PM is 12, 3 PM is 15.
			if (hours == 12)
			{
				hours = 0;
			}

			if (isPM)
			{
				hours += 12;
			}

			return hours * 60 * 60 + minutes * 60 + newSeconds;
		}

		void ThrowInvalidTimeFormat()
		{
			throw new Exception("Invalid time format");
		}

		void SelectHours()
		{
			selectedField = 0;
			scrollBar.SmallChange = 60 * 60;
		}

		void SelectMinutes()
		{
			selectedField = 1;
			scrollBar.SmallChange = 60;
		}

		void SelectSeconds()
		{
			selectedField = 2;
			scrollBar.SmallChange = 1;
		}

		void SelectAMPM()
		{
			selectedField = 3;
			scrollBar.SmallChange = secondsPerDay / 2;
		}

		public TextBox TextBox
		{
			get
			{
				return textBox;
			}
		}
	}
}
