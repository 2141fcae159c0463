using seltaRenInterface;
using System;
using System.Globalization;
using System.Windows.Data;

namespace UI_Task
{
    /// <summary>
    /// Maps a priority to the PriorityComboBox index, whose items run Low, Normal, High: Low is 0,
    /// None is 1 and High is 2. Null and any other value also give 1.
    /// </summary>
    public class PriorityIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null) return 1;
            switch ((PriorityType)value)
            {
                case PriorityType.High:
                    return 2;
                case PriorityType.Low:
                    return 0;
                case PriorityType.None:
                    return 1;
                default:
                    return 1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null) return PriorityType.None;
            // Index 1 and any unknown index, such as -1 when nothing is selected, turn into None.
            switch ((int)value)
            {
                case 0:
                    return PriorityType.Low;
                case 1:
                    return PriorityType.None;
                case 2:
                    return PriorityType.High;
                default:
                    return PriorityType.None;
            }
        }
    }
}
