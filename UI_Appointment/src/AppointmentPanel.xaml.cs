/*
 * Hosts the calendar and a switchable day view (timeline or list) for appointments, passes user
 * actions to the shared logic control, and keeps the add/edit and alert pop-up windows in step
 * with the main window. The constructor reads the saved display mode, expansion flags and height
 * from the logic control's metadata, and MainWindowClosing writes them back under the same keys.
 * Assigning SelectedDate reloads the visible view from GetAppointmentsByDay, while logic-side
 * update events are queued onto the dispatcher and repaint the calendar and the visible view. The
 * calendar, timeline and edit window call the public Start/Stop/Selected methods to run date and
 * time picking, and the edit window reports OK or Cancel so the panel can clear its open flag and
 * restart the recovery timer. Two dispatcher timers run throughout: one returns the selection to
 * the current date, and one checks each minute for appointments whose alert lead time has been
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using seltaRenInterface.Logic;
using seltaRenInterface.Data;
using seltaRenInterface;
using UI_Task;

namespace UI_Appointment
{
    /// <summary>
    /// Interaction logic for AppointmentPanel.xaml
    /// </summary>
    public partial class AppointmentPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken from the factory in the constructor, which subscribes to its update events; every
        /// read and write of appointment data and metadata in this panel goes through it.
        /// </summary>
        private ILogicControl logicControl;

        /// <summary>
        /// Built in the constructor with this panel passed in. The timeline and listView both stay
        /// alive for the panel's lifetime, but only the one matching apptDispMode sits at index 1
        /// of appointmentStackPanel.
        /// </summary>
        private Calendar calendar;
        private Timeline timeline;
        private ListView listView;

        /// <summary>
        /// Set to true only when OpenApptAddWindow or OpenApptEditWindow shows a newly built
        /// window, and back to false by the OK and Cancel callbacks. While true, the open methods
        /// reuse apptEditWindow and ResetRecoveryTimer leaves the stopped timer alone.
        /// </summary>
        private bool isApptEditWindowOpen;
        /// <summary>
        /// Stays assigned after the window closes. DateSelected, TimeSelected and the select-change
        /// forwarders call into it directly, so they need a window created by one of the open
        /// methods first.
        /// </summary>
        private ApptEditWindow apptEditWindow;

        /// <summary>
        /// Lets child controls and pop-up windows reach the same logic instance this panel uses.
        /// </summary>
        public ILogicControl GetLogicControl()
        {
            return this.logicControl;
        }

        public ApptEditWindow ApptEditWindow
        {
            get { return this.apptEditWindow; }
        }

        private DateTime selectedDate;
        /// <summary>
        /// Assigning reselects the day in the calendar, reloads the visible view's appointments for
        /// that day and refreshes the calendar title. The calendar and view fields must therefore
        /// already be constructed, and apptDispMode must already be set.
        /// </summary>
        public DateTime SelectedDate
        {
            set
            {
                this.selectedDate = value;
                this.SelectedDateChanged();
                this.calendar.UpdateTitle();
            }
            get
            {
                return selectedDate;
            }
        }

        private bool isExpand;
        /// <summary>
        /// Plain flag; the resizing that goes with it is done in OnExpandButtonClicked and in the
        /// constructor.
        /// </summary>
        public bool IsExpand
        {
            set
            {
                this.isExpand = value;
            }
            get
            {
                return this.isExpand;
            }
        }
        /// <summary>
        /// Write-only switch. Assigning false disables the restore button and tells the logic layer
        /// to delete all restored appointments; assigning true has no effect.
        /// </summary>
        public bool isRestoreCleared
        {
            set
            {
                if (value == false)
                {
                    this.restore_button.IsEnabled = value;
                    this.logicControl.DeleteAllRestoredAppointments();
                }
            }
        }

        /// <summary>
        /// Height of appointmentStackPanel saved just before the panel collapses to its 24-pixel
        /// strip. It is restored on expand and added to the calendar height when the panel height
        /// is saved on close.
        /// </summary>
        private double OldHeight;

        private DateTime today;
        /// <summary>
        /// Assigning has the calendar redraw its today marker through SetToday.
        /// </summary>
        public DateTime Today
        {
            set
            {
                this.today = value;
                this.TodayChanged();
            }
            get
            {
                return today;
            }
        }

        /// <summary>
        /// Order matters here. The children are built before SelectedDate is assigned, and
        /// apptDispMode is set before that assignment, because SelectedDateChanged loads
        /// appointments into whichever view the mode names.
        /// </summary>
        public AppointmentPanel()
        {
            InitializeComponent();

            this.logicControl = Logic.LogicControlFactory.GetLogicControl();
            this.logicControl.OnUIUpdate += new EventHandler<seltaRenInterface.Logic.UIUpdateEvent>(this.appointmentPanel_OnUIUpdate_Handler);
            this.logicControl.OnTagUpdate += new EventHandler<TagUpdateEvent>(this.appointmentPanel_OnTagUpdate);
            this.calendar = new Calendar(this);

            this.calendar.Paint();

            this.timeline = new Timeline(this);
            this.timeline.Paint();

            this.listView = new ListView(this);

            // The calendar goes first in its panel. The chosen day view goes into index 1 of
            // appointmentStackPanel, the same slot the view switch handlers later remove from and
            // insert into.
            this.calendarStackPanel.Children.Insert(0, this.calendar);

            // Only the exact string "List View" selects the list; a missing or different value
            // falls back to the timeline. The switch button's template shows the icon of the view
            // that is not currently displayed.
            string apptDispMode = logicControl.GetMetaData("Appointment Display Mode");
            if (apptDispMode == "List View")
            {
                this.appointmentStackPanel.Children.Insert(1, this.listView);
                this.apptDispMode = ApptDispMode.ListView;
                changeViewButton.Template = (ControlTemplate)this.Resources["timelineTemplate"];
            }
            else
            {
                this.appointmentStackPanel.Children.Insert(1, this.timeline);
                this.apptDispMode = ApptDispMode.TimeLine;
                changeViewButton.Template = (ControlTemplate)this.Resources["listviewTemplate"];
            }

            // Both are taken from the clock at construction; assigning SelectedDate loads today's
            // appointments into the chosen view.
            this.SelectedDate = DateTime.Now;
            this.Today = DateTime.Now;
            this.calendar.UpdateTitle();

            // bool.TryParse sets its out value to false on failure, so the ternary is what makes a
            // missing or unreadable flag default to true.
            bool tempIsExpand = true;
            this.calendar.IsExpanded = bool.TryParse(logicControl.GetMetaData("Is Calendar Expanded"), out tempIsExpand) ? tempIsExpand : true;
            this.IsExpand = bool.TryParse(logicControl.GetMetaData("Appointment Panel Expanded"), out tempIsExpand) ? tempIsExpand : true;
            // A saved height goes through ChangeHeight after truncation to int, so "412.7" becomes
            // 412. When no height is stored, nothing is changed here. Any exception from parsing
            // or resizing falls back to a panel height of 375.
            string height = logicControl.GetMetaData("Appointment Panel Height");
            if (height != null)
            {
                try
                {
                    ChangeHeight((int)double.Parse(height));

                    // Only the timeline has its offset adjusted after the restored resize.
                    if (this.apptDispMode == ApptDispMode.TimeLine)
                    {
                        timeline.AutoAdjustOffset();
                    }
                }
                catch (Exception)
                {
                    this.Height = 375;
                }
            }

            // Fixed calendar section height used in the height sums that follow.
            this.calendarStackPanel.Height = 150;

            // A calendar saved as collapsed is restored by first marking it expanded and adding
            // FULL_CALENDAR_HEIGHT to the panel height, so Collapse is called from the expanded
            // state.
            if (this.calendar.IsExpanded == false)
            {
                this.calendar.IsExpanded = true;
                this.Height += AppointmentConstants.FULL_CALENDAR_HEIGHT;
                this.calendar.Collapse();
            }
            // The appointment section takes the rest of the panel height. When the panel was saved
            // collapsed, that full height goes into OldHeight and only the 24-pixel strip stays
            // visible.
            this.appointmentStackPanel.Height = this.Height - this.calendarStackPanel.Height;
            if (this.IsExpand == false)
            {
                this.taskLabel.ToolTip = "Expand appointment panel";
                this.OldHeight = this.appointmentStackPanel.Height;
                this.appointmentStackPanel.Height = 24;
                this.bt_expand.Template = (ControlTemplate)this.Resources["downTemplate"];
            }
            else
            {
                this.taskLabel.ToolTip = "Collapse appointment panel";
                this.bt_expand.Template = (ControlTemplate)this.Resources["upTemplate"];
            }
            // The panel height is rebuilt from the two sections so it matches whichever
            // appointment section state was chosen above.
            this.Height = this.calendarStackPanel.Height + this.appointmentStackPanel.Height;

            this.isApptEditWindowOpen = false;
            this.isAlertWindowOpen = false;

            // Ticks every minute while running and resets SelectedDate to the current date.
            // ResetRecoveryTimer restarts the countdown, and the edit window open methods stop the
            // timer until OK or Cancel restarts it.
            this.recoveryTimer = new DispatcherTimer();
            this.recoveryTimer.Tick += new EventHandler(recoveryTimer_Tick);
            this.recoveryTimer.Interval = new TimeSpan(0, 1, 0);
            this.recoveryTimer.Start();

            // Alerts depend on one tick per clock minute, so each tick sets the next one to the
            // start of the following minute and late ticks do not add up.
            this.alertCheckTimer = new DispatcherTimer();
            this.alertCheckTimer.Tick += new EventHandler(alertCheckTimer_Tick);
            this.alertCheckTimer.Interval = new TimeSpan(0, 1, 0);
            this.alertCheckTimer.Start();

            // Restore button availability comes from the logic layer and is refreshed after each
            // delete and each restore.
            this.restore_button.IsEnabled = logicControl.IsRestoreAppointmentEnabled();
        }

        /// <summary>
        /// Minimum heights used by GetMinHeightThreshold and ChangeHeight. MIN_WIDTH is the width
        /// at which the bottom buttons sit at their base positions in ChangeWidth.
        /// </summary>
        public const int MIN_EXPAND_HEIGHT = 249;
        public const int MIN_COLLAPSE_HEIGHT = 124;
        public const int MIN_TIMELINE_HEIGHT = 75;
        public const int MIN_WIDTH = 210;

        private DispatcherTimer recoveryTimer;
        private DispatcherTimer alertCheckTimer;

        /// <summary>
        /// Reloads only the view currently shown; the hidden view is reloaded when a view switch
        /// calls this again.
        /// </summary>
        private void SelectedDateChanged()
        {
            this.calendar.SetSelection(this.selectedDate);

            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.SetAppointments(this.logicControl.GetAppointmentsByDay(this.selectedDate));
                    break;
                case ApptDispMode.ListView:
                    this.listView.SetAppointments(this.logicControl.GetAppointmentsByDay(this.selectedDate));
                    break;
                default:
                    break;
            }
        }

        private void TodayChanged()
        {
            this.calendar.SetToday();
        }

        /// <summary>
        /// Puts the calendar into date-picking mode and disables the visible day view so it takes
        /// no input meanwhile; StopSelectDate undoes both steps.
        /// </summary>
        public void StartSelectDate()
        {
            this.calendar.IsInSelectionMode = true;
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.IsEnabled = false;
                    break;
                case ApptDispMode.ListView:
                    this.listView.IsEnabled = false;
                    break;
                default:
                    break;
            }
        }

        public void StopSelectDate()
        {
            this.calendar.IsInSelectionMode = false;
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.IsEnabled = true;
                    break;
                case ApptDispMode.ListView:
                    this.listView.IsEnabled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Time picking uses the timeline's selection mode and disables the calendar and the list
        /// view, whichever view is shown.
        /// </summary>
        public void StartSelectTime()
        {
            this.timeline.IsInSelectionMode = true;
            this.calendar.IsEnabled = false;
            this.listView.IsEnabled = false;
        }

        public void StopSelectTime()
        {
            this.timeline.IsInSelectionMode = false;
            this.calendar.IsEnabled = true;
            this.listView.IsEnabled = true;
        }

        /// <summary>
        /// Forwards the finished date pick to the edit window and re-enables the visible view; the
        /// calendar's selection mode is not changed here.
        /// </summary>
        public void DateSelected()
        {
            this.apptEditWindow.DateSelected();
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.IsEnabled = true;
                    break;
                case ApptDispMode.ListView:
                    this.listView.IsEnabled = true;
                    break;
                default:
                    break;
            }
        }

        public void DateSelectChanged(DateTime date)
        {
            this.apptEditWindow.DateSelectChanged(date);
        }

        /// <summary>
        /// Forwards the finished time pick and re-enables the two controls StartSelectTime
        /// disabled.
        /// </summary>
        public void TimeSelected()
        {
            this.apptEditWindow.TimeSelected();
            this.calendar.IsEnabled = true;
            this.listView.IsEnabled = true;
        }

        public void TimeSelectChange(DateTime time)
        {
            this.apptEditWindow.TimeSelectChanged(time);
        }

        /// <summary>
        /// Stop followed by Start restarts the DispatcherTimer's full one-minute countdown, which
        /// pushes back the jump to today. This is skipped while the edit window is open, because
        /// the timer stays stopped then.
        /// </summary>
        public void ResetRecoveryTimer()
        {
            if (this.isApptEditWindowOpen == false)
            {
                this.recoveryTimer.Stop();
                this.recoveryTimer.Start();
            }
        }

        public DayState GetDayState(DateTime date)
        {
            return this.logicControl.GetDayState(date);
        }

        public string GetDueDateToolTip(DateTime date)
        {
            return this.logicControl.GetDueDateToolTip(date);
        }

        /// <summary>
        /// Validating a new appointment depends only on the start and end times passed to the logic
        /// layer.
        /// </summary>
        public bool IsAddAppointmentValid(DateTime startTime, DateTime endTime, RepeatType repeatType, out string message)
        {
            return this.logicControl.IsAppointmentValid(startTime, endTime, out message);
        }

        /// <summary>
        /// An edit is checked against the appointment selected in the visible view, so
        /// SelectedIAppointment must not be null. The default branch returns false with a null
        /// message.
        /// </summary>
        public bool IsEditAppointmentValid(DateTime startTime, DateTime endTime, RepeatType repeatType, out string message)
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    return this.logicControl.IsEditAppointmentValid(this.timeline.SelectedIAppointment.ID, startTime, endTime, out message);
                case ApptDispMode.ListView:
                    return this.logicControl.IsEditAppointmentValid(this.listView.SelectedIAppointment.ID, startTime, endTime, out message);
                default:
                    message = null;
                    return false;
            }
        }

        /// <summary>
        /// The argument order differs from the logic layer's AddAppointment, which takes the times
        /// first, then title, description and location.
        /// </summary>
        public void AddAppointment(string title, DateTime startTime, DateTime endTime, string location, RepeatType repeatType, WarningType alertType, string description, int tag)
        {
            this.logicControl.AddAppointment(startTime, endTime, title, description, location, repeatType, alertType, tag);
        }

        /// <summary>
        /// Applies the edit to whichever appointment is selected in the visible view when this
        /// runs, not to one remembered from when the window opened.
        /// </summary>
        public void EditAppointment(string title, DateTime startTime, DateTime endTime, string location, RepeatType repeatType, WarningType alertType, string description, int tag)
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.logicControl.EditAppointment(this.timeline.SelectedIAppointment.ID, startTime, endTime, title, description, location, repeatType, alertType, tag);
                    break;
                case ApptDispMode.ListView:
                    this.logicControl.EditAppointment(this.listView.SelectedIAppointment.ID, startTime, endTime, title, description, location, repeatType, alertType, tag);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removal happens only when an appointment is selected and its account is "default", after
        /// which the selection is cleared; otherwise nothing changes.
        /// </summary>
        public void RemoveAppointment()
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    if (this.timeline.SelectedIAppointment != null && timeline.SelectedAppointment.appointment.Account == "default")
                    {
                        this.logicControl.RemoveAppointment(this.timeline.SelectedIAppointment.ID);
                        this.timeline.SelectedAppointment = null;
                    }
                    break;
                case ApptDispMode.ListView:
                    if (this.listView.SelectedIAppointment != null && listView.SelectedAppointment.appointment.Account == "default")
                    {
                        this.logicControl.RemoveAppointment(this.listView.SelectedIAppointment.ID);
                        this.listView.SelectedAppointment = null;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// OK and Cancel callbacks from the edit window. Each one marks the window closed and
        /// restarts the recovery timer that was stopped when the window opened.
        /// </summary>
        public void ApptAddOK(string title, DateTime startTime, DateTime endTime, string location, RepeatType repeatType, WarningType alertType, string description, int tag)
        {
            this.AddAppointment(title, startTime, endTime, location, repeatType, alertType, description, tag);
            this.isApptEditWindowOpen = false;
            this.recoveryTimer.Start();
        }

        public void ApptEditOK(string title, DateTime startTime, DateTime endTime, string location, RepeatType repeatType, WarningType alertType, string description, int tag)
        {
            this.EditAppointment(title, startTime, endTime, location, repeatType, alertType, description, tag);
            this.isApptEditWindowOpen = false;
            this.recoveryTimer.Start();
        }

        public void ApptAddCancel()
        {
            this.isApptEditWindowOpen = false;
            this.recoveryTimer.Start();
        }

        public void ApptEditCancel()
        {
            this.isApptEditWindowOpen = false;
            this.recoveryTimer.Start();
        }

        /// <summary>
        /// Stops the recovery timer for as long as the window is open. An already open window is
        /// reused and only refilled for the new date; position, slide animation and time-button
        /// state are set up only when a new window is shown.
        /// </summary>
        public void OpenApptAddWindow(DateTime apptDateTime)
        {
            this.recoveryTimer.Stop();

            if (this.isApptEditWindowOpen == false)
            {
                this.apptEditWindow = new ApptEditWindow(this);
            }
            this.apptEditWindow.AddModeUpdate(apptDateTime);

            if (this.isApptEditWindowOpen == false)
            {
                Window mainWindow = Application.Current.MainWindow;
                TaskPanel taskPanel = TaskPanel.GetFirstFrameworkElementChildInVisualTreeByName(Application.Current.MainWindow, "TaskPanel") as TaskPanel;

                // Places the window below the main window's top by the task panel's height.
                this.apptEditWindow.Top = mainWindow.Top + taskPanel.Height;
                this.apptEditWindow.TitleBlock.Text = "Add Appointment";

                double startAnimationValue = 0.0, stopAnimationValue = 0;
                // The window slides out to the side that fits on the primary screen and ends 10
                // pixels over the main window's edge. For example, with main Left 1000,
                // ActualWidth 300, window Width 400 and a 1920 screen, the sum 1700 fits, so the
                // window slides right from max(1000, 900) = 1000 to 1290. With Left 1500 the sum
                // would reach 2200, so it slides left from min(1500, 1400) = 1400 to 1110.
                if (mainWindow.Left + mainWindow.ActualWidth + this.apptEditWindow.Width > SystemParameters.PrimaryScreenWidth)
                {
                    startAnimationValue = Math.Min(mainWindow.Left, mainWindow.Left + mainWindow.ActualWidth - apptEditWindow.Width);
                    stopAnimationValue = mainWindow.Left - this.apptEditWindow.Width + 10;
                }
                else
                {
                    startAnimationValue = Math.Max(mainWindow.Left, mainWindow.Left + mainWindow.ActualWidth - apptEditWindow.Width);
                    stopAnimationValue = mainWindow.Left + mainWindow.ActualWidth - 10;
                }

                // The main window is made topmost during the slide, so the new window starts
                // behind it at its overlapping start position; the previous Topmost state comes
                // back when the animation completes.
                bool previousMainWindowTopmostState = mainWindow.Topmost;
                mainWindow.Topmost = true;
                this.apptEditWindow.Left = startAnimationValue;
                this.apptEditWindow.Show();
                DoubleAnimation animation = new DoubleAnimation(startAnimationValue, stopAnimationValue, new System.Windows.Duration(TimeSpan.FromSeconds(0.5)));
                // On completion the final Left is set as a local value and the animation is
                // removed. Otherwise the default HoldEnd fill would keep controlling Left and
                // override later moves such as those in MainWindowLocationChanged.
                animation.Completed += (object sender, EventArgs args) =>
                {
                    mainWindow.Topmost = previousMainWindowTopmostState;
                    this.apptEditWindow.Owner = mainWindow;
                    this.apptEditWindow.Left = stopAnimationValue;
                    this.apptEditWindow.BeginAnimation(Window.LeftProperty, null);
                };
                this.apptEditWindow.BeginAnimation(Window.LeftProperty, animation);

                // Time selection buttons rely on the timeline's selection mode, so they are
                // enabled only in timeline mode.
                this.isApptEditWindowOpen = true;

                switch (this.apptDispMode)
                {
                    case ApptDispMode.TimeLine:
                        this.apptEditWindow.selectStartTimeButton.IsEnabled = true;
                        this.apptEditWindow.selectEndTimeButton.IsEnabled = true;
                        break;
                    case ApptDispMode.ListView:
                        this.apptEditWindow.selectStartTimeButton.IsEnabled = false;
                        this.apptEditWindow.selectEndTimeButton.IsEnabled = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Same flow as OpenApptAddWindow, except that the window is filled from the appointment,
        /// and appointments from any account other than "default" get the save button disabled.
        /// </summary>
        public void OpenApptEditWindow(seltaRenInterface.Data.IAppointment appt)
        {
            this.recoveryTimer.Stop();
            if (this.isApptEditWindowOpen == false)
            {
                this.apptEditWindow = new ApptEditWindow(this);
            }

			if (appt.Account != "default")
			{
				this.apptEditWindow.saveButton.IsEnabled = false;
			}

            this.apptEditWindow.EditModeUpdate(appt);

            if (this.isApptEditWindowOpen == false)
            {
                Window mainWindow = Application.Current.MainWindow;
                TaskPanel taskPanel = TaskPanel.GetFirstFrameworkElementChildInVisualTreeByName(Application.Current.MainWindow, "TaskPanel") as TaskPanel;

                this.apptEditWindow.Top = mainWindow.Top + taskPanel.Height;
                this.apptEditWindow.TitleBlock.Text = "Edit Appointment";

                double startAnimationValue = 0, stopAnimationValue = 0;
                if (mainWindow.Left + mainWindow.ActualWidth + this.apptEditWindow.Width > SystemParameters.PrimaryScreenWidth)
                {
                    startAnimationValue = Math.Min(mainWindow.Left, mainWindow.Left + mainWindow.ActualWidth - apptEditWindow.Width);
                    stopAnimationValue = mainWindow.Left - this.apptEditWindow.Width + 10;
                }
                else
                {
                    startAnimationValue = Math.Max(mainWindow.Left, mainWindow.Left + mainWindow.ActualWidth - apptEditWindow.Width);
                    stopAnimationValue = mainWindow.Left + mainWindow.ActualWidth - 10;
                }

                bool previousMainWindowTopmostState = mainWindow.Topmost;
                mainWindow.Topmost = true;
                this.apptEditWindow.Left = startAnimationValue;
                this.apptEditWindow.Show();
                // With FillBehavior.Stop the animation releases Left when it ends, and Left falls
                // back to the local value assigned right after. Topmost is restored and Owner is
                // set immediately rather than at the end of the slide.
                this.apptEditWindow.BeginAnimation(Window.LeftProperty, new DoubleAnimation(startAnimationValue, stopAnimationValue, new System.Windows.Duration(TimeSpan.FromSeconds(0.5)), FillBehavior.Stop));
                this.apptEditWindow.Left = stopAnimationValue;
                mainWindow.Topmost = previousMainWindowTopmostState;
                this.apptEditWindow.Owner = mainWindow;

                this.isApptEditWindowOpen = true;

                switch (this.apptDispMode)
                {
                    case ApptDispMode.TimeLine:
                        this.apptEditWindow.selectStartTimeButton.IsEnabled = true;
                        this.apptEditWindow.selectEndTimeButton.IsEnabled = true;
                        break;
                    case ApptDispMode.ListView:
                        this.apptEditWindow.selectStartTimeButton.IsEnabled = false;
                        this.apptEditWindow.selectEndTimeButton.IsEnabled = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the edit window is open; otherwise refills it in add mode without
        /// moving it.
        /// </summary>
        public void UpdateApptAddWindow(DateTime apptDateTime)
        {
            if (this.isApptEditWindowOpen == false)
            {
                return;
            }

            this.apptEditWindow.AddModeUpdate(apptDateTime);
        }

        /// <summary>
        /// Does nothing unless the edit window is open; otherwise refills it with the given
        /// appointment without moving it.
        /// </summary>
        public void UpdateApptEditWindow(seltaRenInterface.Data.IAppointment appt)
        {
            if (this.isApptEditWindowOpen == false)
            {
                return;
            }
            this.apptEditWindow.EditModeUpdate(appt);
        }

        /// <summary>
        /// Keeps an open edit window docked while the main window moves, using the same side rule
        /// and final offsets as the slide animation but without animating.
        /// </summary>
        public void MainWindowLocationChanged()
        {
            if (this.isApptEditWindowOpen == false)
            {
                return;
            }
            Window mainWindow = Application.Current.MainWindow;
            TaskPanel taskPanel = TaskPanel.GetFirstFrameworkElementChildInVisualTreeByName(Application.Current.MainWindow, "TaskPanel") as TaskPanel;
            this.apptEditWindow.Top = mainWindow.Top + taskPanel.Height;
            if (mainWindow.Left + mainWindow.ActualWidth + this.apptEditWindow.Width > SystemParameters.PrimaryScreenWidth)
            {
                this.apptEditWindow.Left = mainWindow.Left - this.apptEditWindow.Width + 10;
            }
            else
            {
                this.apptEditWindow.Left = mainWindow.Left + mainWindow.ActualWidth - 10;
            }
        }

        /// <summary>
        /// Writes back the metadata keys the constructor reads; the height string is later read
        /// with double.Parse.
        /// </summary>
        public void MainWindowClosing()
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.logicControl.SetMetaData("Appointment Display Mode", "Time Line");
                    break;
                case ApptDispMode.ListView:
                    this.logicControl.SetMetaData("Appointment Display Mode", "List View");
                    break;
            }
            
            this.logicControl.SetMetaData("Is Calendar Expanded", this.calendar.IsExpanded.ToString());
            this.logicControl.SetMetaData("Appointment Panel Expanded", this.IsExpand.ToString());
            // A collapsed panel saves its calendar height plus OldHeight, which is its expanded
            // height. The next start then restores the full size before collapsing again.
            if (this.IsExpand == true)
            {
                this.logicControl.SetMetaData("Appointment Panel Height", this.Height.ToString());
            }
            else
            {
                this.logicControl.SetMetaData("Appointment Panel Height", (this.calendarStackPanel.Height + this.OldHeight).ToString());
            }
        }

        /// <summary>
        /// Minimum total panel height for the current calendar state: 124 when the calendar is
        /// collapsed, 249 when it is expanded.
        /// </summary>
        public int GetMinHeightThreshold()
        {
            if (this.calendar.IsExpanded == false)
            {
                return MIN_COLLAPSE_HEIGHT;
            }
            else
            {
                return MIN_EXPAND_HEIGHT;
            }
        }

        /// <summary>
        /// The space left for the day view is the requested height minus 49 pixels, and also minus
        /// FULL_CALENDAR_HEIGHT when the calendar is expanded, floored at MIN_TIMELINE_HEIGHT. For
        /// example, a collapsed calendar at 124 gives exactly 75. At 100 the view still gets 75,
        /// while the panel itself is set to 100.
        /// </summary>
        public void ChangeHeight(int height)
        {
            int timeLineHeight = 0;
            if (this.calendar.IsExpanded == true)
            {
                timeLineHeight = height - AppointmentConstants.FULL_CALENDAR_HEIGHT - 25 - 24;
            }
            else
            {
                timeLineHeight = height - 25 - 24;
            }
            this.Height = height;
            this.appointmentStackPanel.Height = this.Height - this.calendarStackPanel.Height;

            if (timeLineHeight < MIN_TIMELINE_HEIGHT)
            {
                timeLineHeight = MIN_TIMELINE_HEIGHT;
            }
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.ChangeHeight(timeLineHeight);
                    break;
                case ApptDispMode.ListView:
                    this.listView.ChangeHeight(timeLineHeight);
                    break;
                default:
                    break;
            }

            // Re-applies the open edit window's top offset after the resize.
            if (this.isApptEditWindowOpen == true)
            {
                Window mainWindow = Application.Current.MainWindow;
                TaskPanel taskPanel = TaskPanel.GetFirstFrameworkElementChildInVisualTreeByName(Application.Current.MainWindow, "TaskPanel") as TaskPanel;

                this.apptEditWindow.Top = mainWindow.Top + taskPanel.Height;
            }
        }

        /// <summary>
        /// The bottom buttons keep their 22-pixel spacing and shift right by the width beyond
        /// MIN_WIDTH. For example, width 260 adds 50, putting changeView at 169, add at 191, delete
        /// at 213 and restore at 235.
        /// </summary>
        public void ChangeWidth(int width)
        {
            this.calendar.ChangeWidth(width);
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.ChangeWidth(width);
                    break;
                case ApptDispMode.ListView:
                    this.listView.ChangeWidth(width);
                    break;
                default:
                    break;
            }
            this.buttonCanvas.Width = width;
            this.rectangle1.Width = width;
            Canvas.SetLeft(this.addButton, 141 + (width - MIN_WIDTH));
            Canvas.SetLeft(this.deleteButton, 163 + (width - MIN_WIDTH));
            Canvas.SetLeft(this.restore_button, 185 + (width - MIN_WIDTH));
            Canvas.SetLeft(this.changeViewButton, 119 + (width - MIN_WIDTH));

            this.Width = width;
        }

        /// <summary>
        /// Each tick sends the selection back to the current date, which also reloads that day's
        /// appointments.
        /// </summary>
        private void recoveryTimer_Tick(object sender, EventArgs e)
        {
            this.SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Timing example: a tick at 10:04:07 sets the next interval to 53 seconds, landing near
        /// 10:05:00; a tick at exactly :00 keeps a 60-second interval.
        /// </summary>
        private void alertCheckTimer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            this.alertCheckTimer.Interval = new TimeSpan(0, 0, 60 - now.Second);

            // Seconds are dropped so that every difference is a whole number of minutes and can be
            // compared exactly with the lead times.
            DateTime nowWithoutSecs = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            List<AlertAppointment> apptList = new List<AlertAppointment>();
            List<IAppointment> todayApptList = this.logicControl.GetAppointmentsByDay(nowWithoutSecs);

            TimeSpan zero = new TimeSpan(0, 0, 0);
            TimeSpan fiveMin = new TimeSpan(0, 5, 0);
            TimeSpan tenMin = new TimeSpan(0, 10, 0);
            TimeSpan thirtyMin = new TimeSpan(0, 30, 0);
            AlertAppointment aAppt = null;
            for (int i = 0; i < todayApptList.Count; i++)
            {
                if (todayApptList[i].Warning != WarningType.NONE)
                {
                    // Only the hour and minute of StartTime are used, placed on the current date.
                    // An alert fires only on the tick where the gap equals the chosen lead
                    // exactly: a 14:30 appointment with TEN_MINUTES matches at 14:20 only, and a
                    // minute with no tick adds no alert for it.
                    DateTime apptDateTime = new DateTime(nowWithoutSecs.Year, nowWithoutSecs.Month, nowWithoutSecs.Day, todayApptList[i].StartTime.Hour, todayApptList[i].StartTime.Minute, 0);
                    TimeSpan difference = apptDateTime.Subtract(nowWithoutSecs);
                    if (difference.CompareTo(zero) >= 0)
                    {
                        switch (todayApptList[i].Warning)
                        {
                            case WarningType.FIVE_MINUTES:
                                if (difference.CompareTo(fiveMin) == 0)
                                {
                                    aAppt = new AlertAppointment(todayApptList[i], fiveMin.Subtract(zero));
                                    apptList.Add(aAppt);
                                }
                                break;
                            case WarningType.TEN_MINUTES:
                                if (difference.CompareTo(tenMin) == 0)
                                {
                                    aAppt = new AlertAppointment(todayApptList[i], tenMin.Subtract(zero));
                                    apptList.Add(aAppt);
                                }
                                break;
                            case WarningType.HALF_HOUR:
                                if (difference.CompareTo(thirtyMin) == 0)
                                {
                                    aAppt = new AlertAppointment(todayApptList[i], thirtyMin.Subtract(zero));
                                    apptList.Add(aAppt);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Refreshes the due times shown in an already open alert window.
            this.UpdateAlertDueTime();

            // From 23:29 on, the next day is checked as well, since its first half hour falls
            // within the longest lead. For example, at 23:50 a next-day 00:00 appointment with
            // TEN_MINUTES has a 10-minute gap and is alerted; at 23:30 one with HALF_HOUR matches.
            if (nowWithoutSecs.Hour == 23 && nowWithoutSecs.Minute >= 29)
            {
                DateTime tomorrow = nowWithoutSecs.AddDays(1);
                List<IAppointment> tomorrowApptList = this.logicControl.GetAppointmentsByDay(tomorrow);
                for (int i = 0; i < tomorrowApptList.Count; i++)
                {
                    if (tomorrowApptList[i].Warning != WarningType.NONE)
                    {
                        DateTime apptDateTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, tomorrowApptList[i].StartTime.Hour, tomorrowApptList[i].StartTime.Minute, 0);
                        TimeSpan difference = apptDateTime.Subtract(nowWithoutSecs);
                        if (difference.CompareTo(zero) >= 0)
                        {
                            switch (tomorrowApptList[i].Warning)
                            {
                                case WarningType.FIVE_MINUTES:
                                    if (difference.CompareTo(fiveMin) == 0)
                                    {
                                        aAppt = new AlertAppointment(tomorrowApptList[i], fiveMin.Subtract(zero));
                                        apptList.Add(aAppt);
                                    }
                                    break;
                                case WarningType.TEN_MINUTES:
                                    if (difference.CompareTo(tenMin) == 0)
                                    {
                                        aAppt = new AlertAppointment(tomorrowApptList[i], tenMin.Subtract(zero));
                                        apptList.Add(aAppt);
                                    }
                                    break;
                                case WarningType.HALF_HOUR:
                                    if (difference.CompareTo(thirtyMin) == 0)
                                    {
                                        aAppt = new AlertAppointment(tomorrowApptList[i], thirtyMin.Subtract(zero));
                                        apptList.Add(aAppt);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                this.UpdateAlertDueTime();
            }
            // The alert window is opened or brought forward only when at least one alert matched
            // on this tick.
            if (apptList.Count != 0)
            {
                this.OpenAlertWindow(apptList);
            }
        }

        /// <summary>
        /// Sets the template to the icon of the view being left, which is now the one to switch
        /// back to, then delegates to the matching switch handler.
        /// </summary>
        private void changeViewButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.changeViewButton.Template = (ControlTemplate)this.Resources["timelineTemplate"];
                    this.listViewButton_Click(sender, e);
                    break;
                case ApptDispMode.ListView:
                    this.changeViewButton.Template = (ControlTemplate)this.Resources["listviewTemplate"];
                    this.timeLineButton_Click(sender, e);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs only while the timeline is shown. The mode is set before SelectedDateChanged so the
        /// list is the view reloaded. The list then takes the timeline's size and selected
        /// appointment, and the time-pick buttons on an existing edit window are disabled.
        /// </summary>
        private void listViewButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    break;
                default:
                    return;
            }

            this.apptDispMode = ApptDispMode.ListView;
            this.appointmentStackPanel.Children.Remove(this.timeline);
            this.appointmentStackPanel.Children.Insert(1, this.listView);
            this.listView.Paint();
            this.SelectedDateChanged();
            this.listView.ChangeHeight((int)this.timeline.Height);
            this.listView.ChangeWidth((int)this.timeline.Width);
            this.listView.ChangeSelectedAppointment(this.timeline.SelectedIAppointment);

            if (this.apptEditWindow != null)
            {
                this.apptEditWindow.selectStartTimeButton.IsEnabled = false;
                this.apptEditWindow.selectEndTimeButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs only while the list is shown. It mirrors listViewButton_Click: the timeline is
        /// inserted, repainted and reloaded, takes the list's size and selection, and re-enables
        /// the time-pick buttons on an existing edit window.
        /// </summary>
        private void timeLineButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this.apptDispMode)
            {
                case ApptDispMode.ListView:
                    break;
                default:
                    return;
            }

            this.apptDispMode = ApptDispMode.TimeLine;
            this.appointmentStackPanel.Children.Remove(this.listView);
            this.appointmentStackPanel.Children.Insert(1, this.timeline);
            this.timeline.Paint();
            this.SelectedDateChanged();
            this.timeline.ChangeHeight((int)this.listView.Height);
            this.timeline.ChangeWidth((int)this.listView.Width);
            this.timeline.ChangeSelectedAppointment(this.listView.SelectedIAppointment);

            if (this.apptEditWindow != null)
            {
                this.apptEditWindow.selectStartTimeButton.IsEnabled = true;
                this.apptEditWindow.selectEndTimeButton.IsEnabled = true;
            }
        }

        private void OnExpandLabelClicked(object sender, RoutedEventArgs e)
        {
            this.OnExpandButtonClicked(sender, e);
        }

        /// <summary>
        /// Collapsing stores the appointment section height in OldHeight and shrinks the section to
        /// a 24-pixel strip; expanding restores OldHeight. In both cases the panel height is
        /// recomputed from the two sections.
        /// </summary>
        private void OnExpandButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.IsExpand)
            {
                this.IsExpand = false;
                this.taskLabel.ToolTip = "Expand appointment panel";
                this.bt_expand.Template = (ControlTemplate)this.Resources["downTemplate"];
                this.OldHeight = this.appointmentStackPanel.Height;
                this.appointmentStackPanel.Height = 24;
                this.Height = this.calendarStackPanel.Height + this.appointmentStackPanel.Height;
            }
            else
            {
                this.IsExpand = true;
                this.taskLabel.ToolTip = "Collapse appointment panel";
                this.bt_expand.Template = (ControlTemplate)this.Resources["upTemplate"];
                this.appointmentStackPanel.Height = this.OldHeight;
                this.Height = this.calendarStackPanel.Height + this.appointmentStackPanel.Height;
            }
        }

        /// <summary>
        /// The default start time on today's date is the next whole hour, so 14:37 gives 15:00.
        /// During the 23:00 hour it stays at 23:00 so the date does not roll over. Any other
        /// selected day starts at 00:00. Setting Handled stops the click from routing further.
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            this.ResetRecoveryTimer();
            e.Handled = true;

            DateTime apptDT;
            if (this.selectedDate.Year == DateTime.Now.Year && this.selectedDate.Month == DateTime.Now.Month && this.selectedDate.Day == DateTime.Now.Day)
            {
                apptDT = new DateTime(this.selectedDate.Year, this.selectedDate.Month, this.selectedDate.Day, DateTime.Now.Hour, 0, 0);
                if (apptDT.Hour != 23)
                {
                    apptDT = apptDT.AddHours(1);
                }
            }
            else
            {
                apptDT = new DateTime(this.selectedDate.Year, this.selectedDate.Month, this.selectedDate.Day, 0, 0, 0);
            }

            this.OpenApptAddWindow(apptDT);
        }

        /// <summary>
        /// Logic events are queued onto this control's dispatcher with BeginInvoke, so the refresh
        /// runs on the UI thread after the raising code returns.
        /// </summary>
        private void appointmentPanel_OnUIUpdate_Handler(object sender, UIUpdateEvent e)
        {
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                this.appointmentPanel_OnUIUpdate();
            }));
        }

        /// <summary>
        /// Repaints the timeline even when the list is shown, then runs the same refresh as a UI
        /// update.
        /// </summary>
        private void appointmentPanel_OnTagUpdate(object sender, TagUpdateEvent e)
        {
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                this.timeline.Paint();
                this.appointmentPanel_OnUIUpdate();
            }));
        }

        /// <summary>
        /// The calendar is repainted, and then its selection and today marker are set again. The
        /// visible view reloads the selected day, and an open alert window is told about that
        /// view's selected appointment, which may be null.
        /// </summary>
        private void appointmentPanel_OnUIUpdate()
        {
            this.calendar.Paint();
            this.calendar.SetSelection(this.selectedDate);
            this.calendar.SetToday();
            switch (this.apptDispMode)
            {
                case ApptDispMode.TimeLine:
                    this.timeline.SetAppointments(this.logicControl.GetAppointmentsByDay(this.selectedDate));
                    if (isAlertWindowOpen == true)
                    {
                        this.alertWindow.AppointmentChanged(this.timeline.SelectedIAppointment);
                    }
                    break;
                case ApptDispMode.ListView:
                    this.listView.SetAppointments(this.logicControl.GetAppointmentsByDay(this.selectedDate));
                    if (isAlertWindowOpen == true)
                    {
                        this.alertWindow.AppointmentChanged(this.listView.SelectedIAppointment);
                    }
                    break;
                default:
                    break;
            }
        }

        private enum ApptDispMode { TimeLine, ListView };
        /// <summary>
        /// Set in the constructor from metadata and changed only by the two view switch handlers;
        /// most methods branch on it to reach the visible view.
        /// </summary>
        private ApptDispMode apptDispMode;

        /// <summary>
        /// Set when OpenAlertWindow shows a window and cleared by AlertWindowClose; after it is
        /// cleared, the next alert creates a new window.
        /// </summary>
        private bool isAlertWindowOpen;
        private AlertWindow alertWindow;

        /// <summary>
        /// Creates and shows the alert window only when none is open, setting its owner after Show.
        /// Every call then activates the window and appends the new alerts.
        /// </summary>
        private void OpenAlertWindow(List<AlertAppointment> apptList)
        {
            if (this.isAlertWindowOpen == false)
            {
                Window mainWindow = Application.Current.MainWindow;
                this.alertWindow = new AlertWindow(this);
                this.alertWindow.Show();
                this.alertWindow.Owner = mainWindow;

                this.isAlertWindowOpen = true;
            }

            this.alertWindow.Activate();
            this.alertWindow.AddAlert(apptList);
        }

        /// <summary>
        /// Tells an open alert window to refresh its due times; does nothing when no alert window
        /// is open.
        /// </summary>
        private void UpdateAlertDueTime()
        {
            if (this.isAlertWindowOpen == false)
            {
                return;
            }
            this.alertWindow.UpdateDueTime();
        }

        /// <summary>
        /// Called when the alert window closes, so that OpenAlertWindow builds a fresh window next
        /// time.
        /// </summary>
        public void AlertWindowClose()
        {
            this.isAlertWindowOpen = false;
        }

        /// <summary>
        /// Moves the calendar to the first day of the appointment's month and selects its day,
        /// which reloads the visible view. It then selects the appointment in that view and opens
        /// it for editing.
        /// </summary>
        public void OpenAppointment(seltaRenInterface.Data.IAppointment appt)
        {
            this.calendar.SelectedMonth = new DateTime(appt.StartTime.Year, appt.StartTime.Month, 1);
            this.SelectedDate = appt.StartTime;
			switch (this.apptDispMode)
			{
				case ApptDispMode.TimeLine:
					this.timeline.ChangeSelectedAppointment(appt);
					break;
				case ApptDispMode.ListView:
					this.listView.ChangeSelectedAppointment(appt);
					break;
			}
            this.OpenApptEditWindow(appt);
        }

        /// <summary>
        /// Restarts the recovery countdown, removes the selected appointment if its account allows
        /// it, and refreshes whether restore is available.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.ResetRecoveryTimer();
            this.RemoveAppointment();
            restore_button.IsEnabled = logicControl.IsRestoreAppointmentEnabled();
        }

        /// <summary>
        /// Asks the logic layer to restore its last appointment; the button stays enabled only
        /// while the logic layer still reports that restoring is possible.
        /// </summary>
        private void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            logicControl.RestoreLastAppointment();
            restore_button.IsEnabled = logicControl.IsRestoreAppointmentEnabled();
        }
    }
}
