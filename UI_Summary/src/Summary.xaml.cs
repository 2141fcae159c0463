/*
 * Lets the user pick a date range, an item type and a set of tags, then hands them to the logic
 * control's Summary call and closes. The constructor gets the logic control from the factory and
 * copies its TagMapping into the static tagList and tagID. It then builds one checkbox per tag, so
 * list position i links the checkbox, the tag name and the tag key. Dates travel as month/day/year
 * text through DateToString and DateFromString, used by both the text boxes and the pop-up
 * calendars. The save handler either parses the typed dates or computes a quick preset range. It
 * then widens the range to whole days and gathers the keys of the checked tags by index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using seltaRenInterface.Logic;
using Logic;

namespace UI_Summary
{
    public partial class Summary : Window
    {
        #region These are the exist tags
        /// <summary>
        /// Tag names in the order TagMapping enumerates them; entry i is also the text of listBox1
        /// item i. Being static, it is rebuilt by every new Summary window.
        /// </summary>
        public static List<string> tagList;
        /// <summary>
        /// Maps a list index to that tag's key in TagMapping; for example, if the second pair is
        /// (7, "Work"), then tagList[1] is "Work" and tagID[1] is 7.
        /// </summary>
        public static Dictionary<int, int> tagID;
        #endregion

        public static ILogicControl MyLogicControl { get; set; }

        private void SummaryHandler(Object sender, TaskUpdateEvent e)
        {
        }

        #region Constructor and initializier of the summary window
        public Summary()
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Must run before the tag loop below, which reads TagMapping from this instance.
            MyLogicControl = LogicControlFactory.GetLogicControl();

            tagList = new List<string>();
            tagID = new Dictionary<int, int>();
            foreach (KeyValuePair<int, String> pair in MyLogicControl.TagMapping)
            {
                // The key is added before the name, so tagList.Count is still the index the name
                // is about to take; swapping these two lines would shift every key by one.
                tagID.Add(tagList.Count, pair.Key);
                tagList.Add(pair.Value);
            }
            // Relies on tagList being filled already, since it creates one checkbox per entry.
            Summary_init_UI();
        }

        /// <summary>
        /// Initialize the UI components based on current time and data from the database. 
        /// </summary>
        private void Summary_init_UI()
        {
            //Init the selecting date region
            setDateRadioButton(0);
            // Both ends of the explicit range start out as today.
            DateTime now = DateTime.Now;
            startDateTextBox.Text = DateToString(now);
            endDateTextBox.Text = DateToString(now);

            //Init tagList
            for (Int32 i = 0; i < tagList.Count; i++)
            {
                // Checkboxes are added in tagList order; saveButton_Click depends on this when it
                // pairs listBox1.Items[i] with tagID[i].
                CheckBox box = new CheckBox();
                box.Content = tagList[i];
                box.IsChecked = true;
                listBox1.Items.Add(box);
            }

        }
        #endregion

        #region Unused UI handlers

        private void button1_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Handlers of UI controls

        private void selectStartDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // A date pick closes the pop-up; the null check below is needed because the show path
            // in selectStartDateButton_Click clears SelectedDate.
            selectStartDateCalendar.Visibility = System.Windows.Visibility.Hidden;
            if (selectStartDateCalendar.SelectedDate != null)
                startDateTextBox.Text = DateToString(selectStartDateCalendar.SelectedDate.Value);
        }

        private void selectEndDateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // Same flow as the start calendar: hide on pick, and copy the date only when one is
            // selected.
            selectEndDateCalendar.Visibility = System.Windows.Visibility.Hidden;
            if (selectEndDateCalendar.SelectedDate != null)
                endDateTextBox.Text = DateToString(selectEndDateCalendar.SelectedDate.Value);
        }

        private void selectStartDateButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            switch (selectStartDateCalendar.Visibility)
            {
                case System.Windows.Visibility.Hidden:
                    {
                        // Clearing the selection means a later click on any date, even the one
                        // chosen before, counts as a change and fills the text box.
                        selectStartDateCalendar.SelectedDate = null;
                        DateTime date;
                        String errorMsg;
                        // If the text does not parse, the calendar opens at whatever DisplayDate
                        // it already had, and the error message is ignored here.
                        if (DateFromString(startDateTextBox.Text, out date, out errorMsg))
                        {
                            selectStartDateCalendar.DisplayDate = date;
                        }
                        selectStartDateCalendar.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                case System.Windows.Visibility.Visible:
                    {
                        // A second click on the button closes the open calendar without changing
                        // the text.
                        selectStartDateCalendar.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }
                default: break;
            }
        }

        private void selectEndDateButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            switch (selectEndDateCalendar.Visibility)
            {
                case System.Windows.Visibility.Hidden:
                    {
                        // Mirrors the start-date button for the end date.
                        selectEndDateCalendar.SelectedDate = null;
                        DateTime date;
                        String errorMsg;
                        if (DateFromString(endDateTextBox.Text, out date, out errorMsg))
                        {
                            selectEndDateCalendar.DisplayDate = date;
                        }
                        selectEndDateCalendar.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                case System.Windows.Visibility.Visible:
                    {
                        selectEndDateCalendar.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    }
                default: break;
            }
        }

        private void radioButton1_Checked(Object sender, RoutedEventArgs e)
        {
            // Both radio handlers go through setDateRadioButton, so the radio pair and the enabled
            // controls always change together.
            setDateRadioButton(0);
        }

        private void radioButton2_Checked(Object sender, RoutedEventArgs e)
        {
            setDateRadioButton(1);
        }

        private void buttonTagAll_Click(Object sender, RoutedEventArgs e)
        {
            // The cast holds because listBox1 only receives the CheckBoxes made in
            // Summary_init_UI.
            for (Int32 i = 0; i < listBox1.Items.Count; i++)
            {
                CheckBox box = (CheckBox)listBox1.Items[i];
                box.IsChecked = true;
            }
        }

        private void buttonTagNone_Click(Object sender, RoutedEventArgs e)
        {
            for (Int32 i = 0; i < listBox1.Items.Count; i++)
            {
                CheckBox box = (CheckBox)listBox1.Items[i];
                box.IsChecked = false;
            }
        }
        #endregion

        #region  Date coversion methods
        /// <summary>
        /// Returns a string reprenting the date, use the dash "/".
        /// </summary>
        /// <param name="date">The date time type</param>
        /// <returns></returns>
        public static String DateToString(DateTime date)
        {
            // The month is not padded and the day is padded to two digits; month 3, day 5 gives
            // "3/05/" followed by the full year.
            String str = "";
            str += date.Month.ToString(); str += "/";
            if (date.Day < 10)
                str += "0";
            str += date.Day.ToString(); str += "/";
            str += date.Year.ToString();
            return str;
        }

        /// <summary>
        /// Parses "month/day/year" by locating the slashes. It returns false with a message rather
        /// than throwing, and on failure date is left as the current time.
        /// </summary>
        public static Boolean DateFromString(String dateString, out DateTime date, out String errorMsg)
        {
            // An out parameter must be assigned on every path, so failures hand back DateTime.Now.
            date = DateTime.Now;
            try
            {
                Int32[] dash = new Int32[2];
                Int32 count = 0;
                // Only two slash positions fit; a third slash throws IndexOutOfRangeException,
                // which lands in the catch as "Only numbers are acceptable."
                for (Int32 i = 0; i < dateString.Length; i++)
                {
                    if (dateString[i] == '/')
                    {
                        dash[count] = i;
                        count++;
                    }
                }
                // With fewer than two slashes the unset positions stay 0. For "5/6", the day
                // length is 0 - 1 - 1 = -2, so Substring throws ArgumentOutOfRangeException ("This
                // date doesn't exist."). With no slash, Parse("") throws FormatException.
                String monthString = dateString.Substring(0, dash[0]);
                Int32 month = Int32.Parse(monthString);

                String dayString = dateString.Substring(dash[0] + 1, dash[1] - dash[0] - 1);
                Int32 day = Int32.Parse(dayString);

                String yearString = dateString.Substring(dash[1] + 1, dateString.Length - dash[1] - 1);
                Int32 year = Int32.Parse(yearString);

                // Years up to and including 1900 are rejected here, before any DateTime is built.
                if (year <= 1900)
                {
                    errorMsg = "Years before 1900 are not supported.";
                    return false;
                }
                // An impossible day or month, such as month 13 or day 30 in February, makes the
                // constructor throw ArgumentOutOfRangeException.
                date = new DateTime(year, month, day);
                errorMsg = "";
                return true;
            }
            catch (Exception e)
            {
                // ArgumentOutOfRangeException derives from ArgumentException. Format, overflow,
                // index and null-reference failures fall to the else branch.
                if (e is ArgumentOutOfRangeException || e is ArgumentException)
                    errorMsg = "This date doesn't exist.";
                else
                    errorMsg = "Only numbers are acceptable.";
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 0 enables the explicit date controls and disables the quick-time combos, 1 does the
        /// reverse, and any other value changes nothing.
        /// </summary>
        private void setDateRadioButton(Int32 i)
        {
            if (i == 0)
            {
                radioButton1.IsChecked = true;
                radioButton2.IsChecked = false;
                startDateTextBox.IsEnabled = true;
                selectStartDateButton.IsEnabled = true;
                endDateTextBox.IsEnabled = true;
                selectEndDateButton.IsEnabled = true;
                selectStartDateCalendar.IsEnabled = true;
                selectEndDateCalendar.IsEnabled = true;
                quickTimeFirstComboBox.IsEnabled = false;
                quickTimeSecondComboBox.IsEnabled = false;
            }
            else if (i == 1)
            {
                radioButton1.IsChecked = false;
                radioButton2.IsChecked = true;
                startDateTextBox.IsEnabled = false;
                selectStartDateButton.IsEnabled = false;
                endDateTextBox.IsEnabled = false;
                selectEndDateButton.IsEnabled = false;
                selectStartDateCalendar.IsEnabled = false;
                selectEndDateCalendar.IsEnabled = false;
                quickTimeFirstComboBox.IsEnabled = true;
                quickTimeSecondComboBox.IsEnabled = true;
            }

        }

        private void rectangle1_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            #region Parse time information

            DateTime startDate, endDate;
            String errorMsg;
            // IsChecked is a nullable bool, so it is compared to true; any state other than
            // checked takes the quick-time branch.
            if (radioButton1.IsChecked == true)
            {
                // The start date is validated first, and a failure returns before the end date is
                // checked. Red text and a tooltip carry the message, and a later success resets
                // both.
                Boolean flag = DateFromString(startDateTextBox.Text, out startDate, out errorMsg);
                if (!flag)
                {
                    startDateTextBox.Foreground = Brushes.Red;
                    ToolTip toolTip = new ToolTip();
                    toolTip.Content = errorMsg;
                    startDateTextBox.ToolTip = toolTip;
                    return;
                }
                else
                {
                    startDateTextBox.Foreground = Brushes.Black;
                    startDateTextBox.ToolTip = null;
                }
                flag = DateFromString(endDateTextBox.Text, out endDate, out errorMsg);
                if (!flag)
                {
                    endDateTextBox.Foreground = Brushes.Red;
                    ToolTip toolTip = new ToolTip();
                    toolTip.Content = errorMsg;
                    endDateTextBox.ToolTip = toolTip;
                    return;
                }
                else
                {
                    endDateTextBox.Foreground = Brushes.Black;
                    endDateTextBox.ToolTip = null;
                }
            }
            // Quick time duration
            else
            {
                // Quick presets for the current period end now. Weeks start on Sunday because
                // DayOfWeek counts Sunday as 0.
                if (quickTimeFirstComboBox.SelectedIndex == 0) // the current day/week/month/year
                {
                    switch (quickTimeSecondComboBox.SelectedIndex)
                    {
                        case 0:
                            startDate = DateTime.Now;
                            break;
                        case 1:
                            DayOfWeek first = DateTime.Now.DayOfWeek;
                            // On a Wednesday the offset is 3, so the start is three days back, on
                            // Sunday.
                            int offset = (int)first;
                            startDate = DateTime.Now.AddDays(-offset);
                            break;
                        case 2:
                            startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            break;
                        case 3:
                            startDate = new DateTime(DateTime.Now.Year, 1, 1);
                            break;
                        default:
                            startDate = DateTime.Now;
                            break;
                    }
                    endDate = DateTime.Now;
                }
                else // the previous day/week/month/year
                {
                    switch (quickTimeSecondComboBox.SelectedIndex)
                    {
                        case 0:
                            startDate = DateTime.Now.AddDays(-1);
                            endDate = DateTime.Now.AddDays(-1);
                            break;
                        case 1:
                            DayOfWeek first = DateTime.Now.DayOfWeek;
                            // On a Wednesday (3), the start is 10 days back (the previous Sunday)
                            // and the end is 4 days back (the previous Saturday).
                            int offset1 = (int)first + 1;
                            int offset2 = (int)first + 7;
                            startDate = DateTime.Now.AddDays(-offset2);
                            endDate = DateTime.Now.AddDays(-offset1);
                            break;
                        case 2:
                            // AddMonths rolls January back to December of the prior year. The end
                            // is the day before the first of the current month, so month lengths
                            // need no table.
                            DateTime dt1 = DateTime.Now.AddMonths(-1);
                            DateTime dt2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                            startDate = new DateTime(dt1.Year, dt1.Month, 1);
                            endDate = dt2.AddDays(-1);
                            break;
                        case 3:
                            // The previous calendar year runs from its January 1 to the day before
                            // the current January 1.
                            DateTime dt3 = new DateTime(DateTime.Now.Year, 1, 1);
                            startDate = new DateTime(DateTime.Now.Year - 1, 1, 1);
                            endDate = dt3.AddDays(-1);
                            break;
                        default:
                            startDate = DateTime.Now;
                            endDate = DateTime.Now;
                            break;
                    }
                }
            }
            // start time is the beginning of that day
            // end time is the end of that day
            DateTime scanStartDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
            // The end is moved to 23:59:59 so the whole last day is inside the range.
            DateTime scanEndDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
            // Parsed or preset endDate falls on its own day, so a single-day range compares equal
            // and passes; only a start day after the end day is refused.
            if (scanStartDate.CompareTo(endDate) > 0)
            {
                MessageBox.Show("Duration Error!");
                return;
            }
            #endregion

            #region tasks or applications
            Boolean ifTask = true, ifApt = true;
            // Index 1 turns off the second flag and index 2 the first; index 0, no selection (-1)
            // or any other index keeps both on.
            switch (typeComboBox.SelectedIndex)
            {
                case 0: break;
                case 1: ifApt = false;
                    break;
                case 2: ifTask = false;
                    break;
                default:
                    break;
            }
            #endregion

            #region selected tags
            // Builds a text description of the query; the checked tag names are appended after
            // "Tags:", each ending in ";".
            String res = "ifTask = " + ifTask + ";\nifApt=" + ifApt + "\nstartDateTime = " + scanStartDate + ";\nendDateTime=" + scanEndDate;

            res += "\nTags:";
            List<int> selectedTagsID = new List<int>();
            // The loop is bounded by tagList.Count and indexes listBox1 directly, which holds only
            // while the list box has exactly one checkbox per tag, in tagList order.
            for (Int32 i = 0; i < tagList.Count; i++)
            {
                CheckBox box = (CheckBox)listBox1.Items[i];
                if (box.IsChecked == true)
                {
                    String tagText = (String)box.Content;
                    selectedTagsID.Add(tagID[i]);
                    res = res + tagText + ";";
                }
            }

            #endregion

            #region logic control 

            // The window closes before the logic call runs. The same key list is passed in both
            // tag positions, and the first argument is null.
            this.Close();
            MyLogicControl.Summary(null, scanStartDate, scanEndDate, ifApt, selectedTagsID, ifTask, selectedTagsID);
            #endregion
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling the logic control, so nothing is summarised.
            this.Close();
        }

        private void MouseLeftButtonMove(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down, which the MouseButtonEventArgs
            // handler signature is meant to supply.
            this.DragMove();
        }
    }
}
