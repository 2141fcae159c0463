using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UI_Task
{
    /// <summary>
    /// Binds the edit window's Top to the main window's Top. The parameter is the edit window,
    /// owned by the main window; it stays level with the task panel, where it opened.
    /// </summary>
    public class WindowTopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            Window mw = (parameter as Window).Owner;
            FrameworkElement taskPanel = TaskPanel.GetFirstFrameworkElementChildInVisualTreeByName(mw, "TaskPanel");
            return (double)value + taskPanel.TranslatePoint(TaskPanel.pointZero, mw).Y;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
