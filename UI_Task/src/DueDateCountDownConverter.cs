using System;
using System.Globalization;
using System.Windows.Data;

namespace UI_Task
{
    /// <summary>
    /// Shows a due date as the days left from today: 0 on the day, negative once overdue.
    /// </summary>
    public class DueDateCountDownConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return ((DateTime)value).Date.Subtract(DateTime.Today).Days.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
