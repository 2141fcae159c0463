/*
 * Picks the text brush for a task from two bound values, its priority and its done flag. Done
 * tasks are light gray. Otherwise high priority gets a red shade, low priority a green shade and
 * normal priority black.
 */
using seltaRenInterface;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace UI_Task
{
    public class PriorityBrushConverter : IMultiValueConverter
    {
        /// <summary>
        /// These brushes are static and shared by every instance of the converter.
        /// </summary>
        private static SolidColorBrush UnselectedLowPriorityBrush = new SolidColorBrush(Color.FromArgb(0xff, 0x10, 0xa0, 0x00));
        private static SolidColorBrush SelectedLowPriorityBrush = Brushes.White;
        private static SolidColorBrush UnselectedNormalPriorityBrush = Brushes.Black;
        private static SolidColorBrush SelectedNormalPriorityBrush = Brushes.White;
        private static SolidColorBrush UnselectedHighPriorityBrush = new SolidColorBrush(Color.FromArgb(0xff, 0xa0, 0x10, 0x00));
        private static SolidColorBrush SelectedHighPriorityBrush = Brushes.White;
        private static SolidColorBrush IsDoneBrush = Brushes.LightGray;
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // values must hold the PriorityType first and the done flag second; any other types
            // throw at these casts.
            PriorityType priority = (PriorityType)values[0];
            bool isDone = (bool)values[1];

            // The done state overrides priority, whatever the priority is.
            if (isDone)
            {
                return IsDoneBrush;
            }

            bool isSelected = false;

            // Any value other than HIGH or LOW falls through to the default case.
            switch (priority)
            {
                case PriorityType.HIGH:
                    return isSelected ? SelectedHighPriorityBrush : UnselectedHighPriorityBrush;
                case PriorityType.LOW:
                    return isSelected ? SelectedLowPriorityBrush : UnselectedLowPriorityBrush;
                // Normal priority gets the normal brush.
                default:
                    return isSelected ? SelectedNormalPriorityBrush : UnselectedNormalPriorityBrush;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
