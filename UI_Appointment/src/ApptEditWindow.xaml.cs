using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UI_CustomTag;
using seltaRenInterface;
using seltaRenInterface.Data;
using seltaRenInterface.Logic;
using Logic;

namespace UI_Appointment
{
    /// <summary>
    /// Interaction logic for ApptEditWindow.xaml
    /// The panel keeps one window open and hands it each new add or edit; the window switches its
    /// own mode and heading. Each use ends with exactly one of the owner's ApptAddOK, ApptEditOK,
    /// ApptAddCancel or ApptEditCancel.
    /// </summary>
    public partial class ApptEditWindow : Window
    {
        AppointmentPanel owner;//appointment panel to call
        ILogicControl logicControl;
        Window tagPool;

        /// <summary>
        /// True while adding, false while editing; an edit saves to the panel's selected
        /// appointment.
        /// </summary>
        private bool isAddMode;
        /// <summary>
        /// Set once OK has been reported to the owner, so closing reports no cancel.
        /// </summary>
        private bool isSaved;
        private bool isSelectingDate;
        /// <summary>
        /// The time box the timeline ruler fills while a time is picked, otherwise null.
        /// </summary>
        private TextBox selectingTimeBox;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="owner">appointment panel which must be set</param>
        public ApptEditWindow(AppointmentPanel owner)
        {
            InitializeComponent();
            this.owner = owner;
            logicControl = LogicControlFactory.GetLogicControl();
            logicControl.OnTagUpdate += ApptEditWindow_TagUpdate;
            TagsComboBoxInit();
            tagPool = UI_EditTagFactory.GetTagPool();
        }

        /// <summary>
        /// "HH:mm", as a list view entry shows its start.
        /// </summary>
        public static string TimeToString(DateTime time)
        {
            return time.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        void ApptEditWindow_TagUpdate(object sender, TagUpdateEvent e)
        {
            Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    TagsComboBoxInit();
                }));
        }

        /// <summary>
        /// Rebuilds the tag list from TagMapping, each item holding its key in Tag, and keeps the
        /// previous choice; a removed tag falls back to the default one.
        /// </summary>
        void TagsComboBoxInit()
        {
            int oldTag = SelectedTag();
            TagsComboBox.Items.Clear();
            ComboBoxItem newTag;
            foreach (int oneTag in logicControl.TagMapping.Keys)
            {
                newTag = new ComboBoxItem();
                newTag.Content = logicControl.TagMapping[oneTag];
                newTag.Tag = oneTag;
                TagsComboBox.Items.Add(newTag);
            }
            SelectTag(oldTag);
        }

        void SelectTag(int tag)
        {
            if (!logicControl.TagMapping.ContainsKey(tag))
                tag = seltaRenConstant.DefaultTagID;
            foreach (ComboBoxItem item in TagsComboBox.Items)
            {
                if ((int)item.Tag == tag)
                    TagsComboBox.SelectedItem = item;
            }
        }

        int SelectedTag()
        {
            ComboBoxItem item = TagsComboBox.SelectedItem as ComboBoxItem;
            return item != null ? (int)item.Tag : seltaRenConstant.DefaultTagID;
        }

        /// <summary>
        /// Turns the window into an add window for an appointment starting at start. The end is
        /// an hour later, but no later than 23:59 of the same day.
        /// </summary>
        public void AddModeUpdate(DateTime start)
        {
            DateTime end = start.AddHours(1);
            if (end.Date != start.Date)
                end = start.Date.AddMinutes(23 * 60 + 59);

            isAddMode = true;
            TitleBlock.Text = "Add Appointment";
            saveButton.IsEnabled = true;
            TitleBox.Text = string.Empty;
            LocationBox.Text = string.Empty;
            DescriptionBox.Text = string.Empty;
            DateBox.Text = start.ToShortDateString();
            StartTimeBox.Text = TimeToString(start);
            EndTimeBox.Text = TimeToString(end);
            // The items of both boxes follow the order of their enums.
            RepeatComboBox.SelectedIndex = (int)RepeatType.ONCE;
            WarningComboBox.SelectedIndex = (int)WarningType.NONE;
            SelectTag(seltaRenConstant.DefaultTagID);
        }

        /// <summary>
        /// Shows appt for editing. Only the local account's appointments can be saved. Null means
        /// the panel's selection was cleared: nothing is left to edit, so the window becomes an
        /// add window and keeps what its fields hold.
        /// </summary>
        public void EditModeUpdate(IAppointment appt)
        {
            if (appt == null)
            {
                isAddMode = true;
                TitleBlock.Text = "Add Appointment";
                saveButton.IsEnabled = true;
                return;
            }

            isAddMode = false;
            TitleBlock.Text = "Edit Appointment";
            saveButton.IsEnabled = appt.Account == seltaRenConstant.LocalAccount;
            TitleBox.Text = appt.Title;
            LocationBox.Text = appt.Location;
            DescriptionBox.Text = appt.Description;
            DateBox.Text = appt.StartTime.ToShortDateString();
            StartTimeBox.Text = TimeToString(appt.StartTime);
            EndTimeBox.Text = TimeToString(appt.EndTime);
            RepeatComboBox.SelectedIndex = (int)appt.Repeat;
            WarningComboBox.SelectedIndex = (int)appt.Warning;
            SelectTag(appt.Tag);
        }

        /// <summary>
        /// A double click on the calendar ended the date picking.
        /// </summary>
        public void DateSelected()
        {
            isSelectingDate = false;
        }

        public void DateSelectChanged(DateTime date)
        {
            DateBox.Text = date.ToShortDateString();
        }

        /// <summary>
        /// A double click on the timeline ruler ended the time picking.
        /// </summary>
        public void TimeSelected()
        {
            selectingTimeBox = null;
        }

        public void TimeSelectChanged(DateTime time)
        {
            selectingTimeBox.Text = TimeToString(time);
        }

        /// <summary>
        /// Starts picking the date on the calendar; a second click ends it.
        /// </summary>
        private void selectDateButton_Click(object sender, RoutedEventArgs e)
        {
            if (isSelectingDate)
            {
                owner.StopSelectDate();
                isSelectingDate = false;
            }
            else
            {
                owner.StartSelectDate();
                isSelectingDate = true;
            }
        }

        private void selectStartTimeButton_Click(object sender, RoutedEventArgs e)
        {
            SelectTime(StartTimeBox);
        }

        private void selectEndTimeButton_Click(object sender, RoutedEventArgs e)
        {
            SelectTime(EndTimeBox);
        }

        /// <summary>
        /// Starts picking the time of box on the timeline ruler. A second click on the same button
        /// ends it; the other button switches the picking to its own box.
        /// </summary>
        private void SelectTime(TextBox box)
        {
            if (selectingTimeBox == box)
            {
                owner.StopSelectTime();
                selectingTimeBox = null;
            }
            else
            {
                owner.StartSelectTime();
                selectingTimeBox = box;
            }
        }

        private void OnTagEditButtonClicked(object sender, RoutedEventArgs e)
        {
            tagPool.Hide();
            tagPool.Show();
        }

        /// <summary>
        /// The window stays open while the date or a time does not parse, or while the owner finds
        /// the appointment invalid; the reason is shown.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            DateTime date, startTime, endTime;
            if (!DateTime.TryParse(DateBox.Text, out date)
                || !DateTime.TryParseExact(StartTimeBox.Text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out startTime)
                || !DateTime.TryParseExact(EndTimeBox.Text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out endTime))
            {
                MessageBox.Show("Date or time invalid.");
                return;
            }
            startTime = date.Date.Add(startTime.TimeOfDay);
            endTime = date.Date.Add(endTime.TimeOfDay);
            RepeatType repeat = (RepeatType)RepeatComboBox.SelectedIndex;
            WarningType warning = (WarningType)WarningComboBox.SelectedIndex;

            string message;
            bool valid;
            if (isAddMode)
                valid = owner.IsAddAppointmentValid(startTime, endTime, repeat, out message);
            else
                valid = owner.IsEditAppointmentValid(startTime, endTime, repeat, out message);
            if (!valid)
            {
                MessageBox.Show(message);
                return;
            }

            isSaved = true;
            if (isAddMode)
                owner.ApptAddOK(TitleBox.Text, startTime, endTime, LocationBox.Text, repeat, warning, DescriptionBox.Text, SelectedTag());
            else
                owner.ApptEditOK(TitleBox.Text, startTime, endTime, LocationBox.Text, repeat, warning, DescriptionBox.Text, SelectedTag());
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MouseDownOnRect(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Runs however the window closes. A date or time still being picked is ended, and a use
        /// not ended by OK is reported as cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            logicControl.OnTagUpdate -= ApptEditWindow_TagUpdate;
            if (isSelectingDate)
                owner.StopSelectDate();
            if (selectingTimeBox != null)
                owner.StopSelectTime();

            if (isSaved)
                return;
            if (isAddMode)
                owner.ApptAddCancel();
            else
                owner.ApptEditCancel();
        }
    }
}
