/*
 * Supplies WPF value converters that turn bound values into display resources: an int into a red
 * or blue brush, a status word into a coloured brush, and a log level into a relative image path.
 * All three work one way only, because each ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace X1ContentExport
{
   public class IntColorConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Unboxing needs a boxed int. Any value above zero gives red, and zero or negative gives
         // blue.
         int i = (int)value;
         if (i > 0)
            return Brushes.Red;
         else
            return Brushes.Blue;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         return null;
      }
   }

   public class StringColorConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Exact, case-sensitive matches on status words. Any other string, for example "started",
         // falls through to Cornsilk.
         if (value.Equals("Started"))
            return Brushes.Green;
         else if (value.Equals("Starting"))
            return Brushes.Yellow;
         else if (value.Equals("Suspended"))
            return Brushes.Yellow;
         else if (value.Equals("Stopped"))
            return Brushes.Red;
         else if (value.Equals("Created"))
            return Brushes.Blue;
         else if (value.Equals("Paused"))
            return Brushes.Blue;
         else if (value.Equals("Finished"))
            return Brushes.Blue;         
         else
            return Brushes.Cornsilk;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         return null;
      }
   }

   public class LogLevelConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Paths are relative to the Data folder. An unrecognised level maps to debug.jpg, which
         // is a different file from the debug_icon.png used for "DEBUG".
         string level = ((string)value);
         if (level.Equals("ERROR"))
            return "Data\\error.jpg";
         else if (level.Equals("WARN"))
            return "Data\\warning.jpg";
         else if (level.Equals("INFO"))
            return "Data\\info.jpg";
         else if (level.Equals("DEBUG"))
            return "Data\\debug_icon.png";
         else
            return "Data\\debug.jpg";
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         return null;
      }
   }
}
