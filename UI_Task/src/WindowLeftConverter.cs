using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UI_Task
{
    /// <summary>
    /// Binds the edit window's Left to the main window's Left. The parameter is the edit window,
    /// owned by the main window. Same rule as the end of its slide: to the left of the main
    /// window when it would run past the primary screen's right edge, else to its right.
    /// </summary>
    public class WindowLeftConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            Window editWindow = parameter as Window;
            Window mw = editWindow.Owner;
            double left = (double)value;
            if (left + mw.ActualWidth + editWindow.Width > SystemParameters.PrimaryScreenWidth)
                return left - editWindow.Width;
            return left + mw.ActualWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
