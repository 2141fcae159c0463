/*
 * Three WPF binding converters turn appointment values into display text: the title and location
 * converters swap an empty string for a placeholder label and swap it back when the binding writes
 * to the source, and the due-time converter renders a TimeSpan as one coarse unit of time.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace UI_Appointment
{
    /// <summary>
    /// if string is empty, return no title, as it is hard to code in xaml
    /// </summary>
    public class TitleStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value becomes null here and is passed through unchanged,
            // because only the exact empty string is replaced.
            String result = value as String;
            if (result == "")
            {
                return "No title";
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = value as String;
            // Reverses Convert, so a placeholder shown in the UI is stored as an empty string
            // rather than as the literal label.
            if (result == "No title")
            {
                return "";
            }
            return result;
        }
    }

    /// <summary>
    /// same as title
    /// </summary>
    public class LocationStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = value as String;
            if (result == "")
            {
                return "No location";
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = value as String;
            if (result == "No location")
            {
                return "";
            }
            return result;
        }
    }

    /// <summary>
    /// convert appointment time to string
    /// </summary>
    public class DueTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String result = "";
            // Unboxing means the bound value must be a TimeSpan; any other type makes this cast
            // throw.
            TimeSpan span = (TimeSpan)value;
            // A negative span means the start time has passed; it is negated so the same unit
            // choice can be reused, and the text is then labelled as overdue.
            if (span.CompareTo(new TimeSpan(0, 0, 0)) < 0)
            {
                span = new TimeSpan(0, 0, 0).Subtract(span);
                // Only the largest non-zero unit is shown and smaller units are dropped: minus 150
                // minutes becomes 2:30, Hours is 2, giving "2 hours over due".
                if (span.Days != 0)
                {
                    result += span.Days.ToString() + " days";
                }
                else if (span.Hours != 0)
                {
                    result += span.Hours.ToString() + " hours";
                }
                else
                {
                   result += span.Minutes.ToString() + " minutes";
                }

                result += " over due";
            }
            else
            {
                // A zero span falls through to the minutes branch and shows "0 minutes".
                if (span.Days != 0)
                {
                    result += span.Days.ToString() + " days";
                }
                else if (span.Hours != 0)
                {
                    result += span.Hours.ToString() + " hours";
                }
                else
                {
                    result += span.Minutes.ToString() + " minutes";
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any edited text maps back to a zero span.
            return new TimeSpan(0, 0, 0);
        }
    }

}
