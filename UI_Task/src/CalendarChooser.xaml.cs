/*
 * Wraps a calendar control in a window that reports the selected date as text, can clear that
 * selection, can set which date the calendar shows, and hides itself rather than closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UI_Task
{
    /// <summary>
    /// Interaction logic for CalendarChooser.xaml
    /// </summary>
    public partial class CalendarChooser : Window
    {
        public string SelectedDate
        {
            // Returns an empty string when nothing is selected, so callers never receive null.
            get { return (myCal.SelectedDate != null ? myCal.SelectedDate.ToString() : ""); }
        }

        public CalendarChooser()
        {
            InitializeComponent();
        }

        public void ClearDateSelection()
        {
            // Clearing the dependency property's local value leaves the calendar with no
            // selection.
            myCal.ClearValue(Calendar.SelectedDateProperty);
        }

        public void DisplayDate(DateTime date)
        {
            // Sets the calendar's visible month without selecting any date.
            myCal.DisplayDate = DateTime.Parse(date.ToString());
        }

        /// <summary>
        /// Hide keeps the window object alive so it can be shown again later.
        /// </summary>
        private void HideChooserAnyway(object sender, EventArgs e)
        {
            Hide();
        }
    }
}
