using seltaRenInterface;
using System;
using System.Globalization;
using System.Windows.Data;

namespace UI_Task
{
    /// <summary>
    /// Maps a priority to the PriorityComboBox index, whose items run Low, Normal, High: Low is 0,
    /// Normal is 1 and High is 2. Null and any other value also give 1.
    /// </summary>
    public class PriorityIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null) return 1;
            switch ((PriorityType)value)
            {
                case PriorityType.HIGH:
                    return 2;
                case PriorityType.LOW:
                    return 0;
                case PriorityType.NORMAL:
                    return 1;
                default:
                    return 1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null) return PriorityType.NORMAL;
            // Index 1 and any unknown index, such as -1 when nothing is selected, turn into Normal.
            switch ((int)value)
            {
                case 0:
                    return PriorityType.LOW;
                case 1:
                    return PriorityType.NORMAL;
                case 2:
                    return PriorityType.HIGH;
                default:
                    return PriorityType.NORMAL;
            }
        }
    }
}
