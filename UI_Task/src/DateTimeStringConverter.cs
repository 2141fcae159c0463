/*
 * Formats a due date as month/day text, adding the year only when it differs from the current one,
 * and parses that text back into a date.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace UI_Task
{
    public class DateTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            DateTime dt = value == null ? DateTime.Today : (DateTime)value;
            // For example, March 7 of the current year gives "3/7"; the same day in any other year
            // gives "3/7/" followed by that year.
            return dt.Month + "/" + dt.Day + (dt.Year == DateTime.Today.Year ? string.Empty : "/" + dt.Year);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null) return DateTime.Today;
            string[] tempString = ((string)value).Split('/');
            int year = DateTime.Today.Year;
            // With two parts the current year is kept; with three, the third part is taken as the
            // year.
            if (tempString.Length == 3)
            {
                year = int.Parse(tempString[2]);
            }
            return new DateTime(year, int.Parse(tempString[0]), int.Parse(tempString[1]));
        }
    }
}
