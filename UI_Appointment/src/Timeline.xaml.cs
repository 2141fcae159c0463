using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Threading;
using seltaRenInterface.Data;
using seltaRenInterface;

namespace UI_Appointment
{
    /// <summary>
    /// Timeline class that is a part of the interface for living create, edit, and read appointments in Appointment panel.
    /// Period a day is divide to 24 hour and every hour is divide to 12 mini block. Timeline is confine by both end of time ruler.
    /// Only user created appointment can be edit by user, maintenance appointment can not edit by user.
    /// </summary>
    public partial class Timeline : UserControl
    {
        private AppointmentPanel owner;        // The Appointment panel control window.

        // Appointment UI sub-entry.
        private List<TimeLineEntry> appointments;
        private Rectangle timerulerRectangle;
        private Rectangle timerulerOuterRectangle, timerulerInnerRectangle, timerulerTimeFlowRectangle;
        private Line[] timerulerMarkLines;  // Time line mask.
        private Rectangle[] timeScaleLines; // Day view time image background.
        private TextBlock[] timerulerMarkTextBlocks;    // Time index.

        private ContextMenu appointmentContextMenu; // Provide function to edit and delete appointment by user.
        private MenuItem appointmentMenuEditItem;
        private MenuItem appointmentMenuDeleteItem;
        private MenuItem appointmentMenuMove2TaskItem; // change appointment to task and remove from appointment calendar.

        // Offset in relation to start position.
        private int offsetX;
        private int offsetY;

        private enum PointType { UpperEdge, LowerEdge, InnerPart, OuterPart } // Used to check the mouse when the cursor is editing.

        /// <summary> Returns the Appointment panel control window. </summary>
        /// <value> Appointment panel control window. Read-only property </value>
        public AppointmentPanel Owner
        {
            get { return owner; }
        }

        /// <summary>
        /// Get or set the offset of X.
        /// </summary>
        /// <value> The offset of X of the calendar day view.</value>
        public int OffsetX
        {
            get { return offsetX; }
            set
            {
                offsetX = value;
                OffsetChanged();
            }
        }

        /// <summary>
        /// Get or set the offset of Y.
        /// </summary>
        /// <value> The offset of Y of the calendar day view.</value>
        public int OffsetY
        {
            get { return offsetY; }
            set
            {
                offsetY = value;
                OffsetChanged();
            }
        }

        // Corresponds to the appointment selected by the user.
        private TimeLineEntry selectedAppointment;

        /// <summary>
        /// Get or set the selected appointment.
        /// </summary>
        /// <value> The selected appointment to show in the interface.</value>
        public TimeLineEntry SelectedAppointment
        {
            get { return selectedAppointment; }
            set 
            {
                selectedAppointment = value;
                SelectedAppointmentChanged();
                // A selection change cancels any press in progress and assumes the pointer is on
                // the entry body until the next MouseMove finds the real part. Callers clearing
                // the selection set OuterPart afterwards.
                isLeftButtonDown = false;           // When selecting the appointment, set the current state of mouse to mouse unpressed.
                appointmentPointType = PointType.InnerPart;
            }
        }

        /// <summary> Returns the selected user appointment. Read-only property </summary>
        /// <value> The appointment which selected to show in the interface. Read-only property </value>
        public IAppointment SelectedIAppointment
        {
            get { return selectedAppointment != null ? selectedAppointment.appointment : null; }
        }
        private DispatcherTimer timeFlowTimer;  // Timer of the time-flow.

        // If the interface in the selection mode.
        private bool isInSelectionMode;

        /// <summary> Check or set whether the interface is in the selection mode. </summary>
        /// <value>
        ///   True means the interface is in the selection mode. False the interface is not in the selection mode.
        /// </value>
        public bool IsInSelectionMode
        {
            get { return isInSelectionMode; }
            set { isInSelectionMode = value; }
        }

        /// <summary>
        /// Initialize Timeline form object
        /// </summary>
        /// <param name="apptControl">A pointer to instance of AppointmentPanel</param>
        public Timeline(AppointmentPanel apptControl)
        {
            InitializeComponent();

            owner = apptControl;
            isInSelectionMode = false;

            // Initial UI setting.
            appointments = new List<TimeLineEntry>();
            offsetX = 0;
            offsetY = 0;
            // 200 matches the rectangle heights in the XAML.
            Height = TimelineConstants.DEFAULT_CANVAS_HEIGHT;
            minOffsetY = 0;
            // The ruler is 885 px tall and drawn 3 px from the top, so it ends at 888. The largest
            // offset leaves that end plus a 3 px margin at the bottom of the 200 px view: 888 -
            // 200 + 3 = 691.
            maxOffsetY = TimelineConstants.OUTER_RECT_BOTTOM_Y - TimelineConstants.DEFAULT_CANVAS_HEIGHT + 3;
            // 210 matches the rectangle width in the XAML. Width is set as well, since switching to
            // the list view hands it on before any ChangeWidth.
            Width = TimelineConstants.DEFAULT_CANVAS_WIDTH;
            TimelineConstants.ChangeWidth(TimelineConstants.DEFAULT_CANVAS_WIDTH);

            // Appointment UI sub-entry initial.
            appointmentContextMenu = new ContextMenu();
            appointmentMenuEditItem = new MenuItem();
            appointmentMenuEditItem.Header = "Edit";
            appointmentMenuEditItem.Click += new RoutedEventHandler(appointmentMenuEditItem_Click);
            appointmentContextMenu.Items.Add(appointmentMenuEditItem);

            appointmentMenuDeleteItem = new MenuItem();
            appointmentMenuDeleteItem.Header = "Delete";
            appointmentMenuDeleteItem.Click += new RoutedEventHandler(appointmentMenuDeleteItem_Click);
            appointmentContextMenu.Items.Add(appointmentMenuDeleteItem);

            appointmentMenuMove2TaskItem = new MenuItem();
            appointmentMenuMove2TaskItem.Header = "Move to task";
            appointmentMenuMove2TaskItem.Click += new RoutedEventHandler(appointmentMove2TaskItem_Click);
            appointmentContextMenu.Items.Add(appointmentMenuMove2TaskItem);

            timeToolTip = new ToolTip();
            timerulerToolTip = new ToolTip();

            timeFlowTimer = new DispatcherTimer();
            timeFlowTimer.Tick += new EventHandler(timeFlowTimer_Tick);
            // Every 10 seconds. DispatcherTimer ticks on the UI thread, so the handler may touch
            // the shapes directly.
            timeFlowTimer.Interval = new TimeSpan(0, 0, 10);
            timeFlowTimer.Start();
        }

        /// <summary>
        /// Call when the width or height has changed to paint UI again.
        /// </summary>
        public void Paint()
        {
            // Clear the timeline.
            timelineCanvas.Children.Clear();
            timelineBackgroundRectangle.Height = Height;
            timelineCanvas.Children.Add(timelineBackgroundRectangle);

            // Create the outer rectangle for the time ruler.
            timerulerOuterRectangle = new Rectangle();
            timerulerOuterRectangle.Width = TimelineConstants.OUTER_RECT_WIDTH;
            timerulerOuterRectangle.Height = TimelineConstants.OUTER_RECT_HEIGHT;
            timerulerOuterRectangle.RadiusX = 8;
            timerulerOuterRectangle.RadiusY = 8;
            timerulerOuterRectangle.Stroke = Brushes.Gainsboro;
            timerulerOuterRectangle.Fill = Brushes.Gainsboro;
            timerulerOuterRectangle.MouseLeftButtonDown += new MouseButtonEventHandler(timeruler_MouseLeftButtonDown);
            timerulerOuterRectangle.MouseLeftButtonUp += new MouseButtonEventHandler(timeruler_MouseLeftButtonUp);
            timelineCanvas.Children.Add(timerulerOuterRectangle);

            // Create the inner rectangle for the time ruler.
            timerulerInnerRectangle = new Rectangle();
            timerulerInnerRectangle.Width = TimelineConstants.INNER_RECT_WIDTH;
            timerulerInnerRectangle.Height = TimelineConstants.INNER_RECT_HEIGHT;
            timerulerInnerRectangle.RadiusX = 5;
            timerulerInnerRectangle.RadiusY = 5;
            timerulerInnerRectangle.Stroke = Brushes.LightBlue;
            timerulerInnerRectangle.Fill = Brushes.LightBlue;
            timerulerInnerRectangle.MouseLeftButtonDown += new MouseButtonEventHandler(timeruler_MouseLeftButtonDown);
            timerulerInnerRectangle.MouseLeftButtonUp += new MouseButtonEventHandler(timeruler_MouseLeftButtonUp);
            timelineCanvas.Children.Add(timerulerInnerRectangle);

            // Create the time-flow rectangle that show the current time on the time ruler.
            timerulerTimeFlowRectangle = new Rectangle();
            timerulerTimeFlowRectangle.Width = 12;
            timerulerTimeFlowRectangle.Height = 5;
            timerulerTimeFlowRectangle.RadiusX = 5;
            timerulerTimeFlowRectangle.RadiusY = 5;
            timerulerTimeFlowRectangle.Stroke = Brushes.DeepSkyBlue;
            timerulerTimeFlowRectangle.Fill = Brushes.DeepSkyBlue;
            timerulerTimeFlowRectangle.MouseLeftButtonDown += new MouseButtonEventHandler(timeruler_MouseLeftButtonDown);
            timerulerTimeFlowRectangle.MouseLeftButtonUp += new MouseButtonEventHandler(timeruler_MouseLeftButtonUp);
            timelineCanvas.Children.Add(timerulerTimeFlowRectangle);

            // Create the 145 time mask for every TimelineConstants.BETWEEN_MARKLINE_HEIGHT.
            // Example: 0:00, 0:10, ..., 0:50, 1:00, ..., 23:50
            timerulerMarkLines = new Line[TimelineConstants.MARKLINES_ONE_DAY];
            // 145 = 24 * 6 + 1 marks, one per 10 minutes including 24:00. Every sixth (the hour)
            // is longest and thicker, and the half-hour mark is medium.
            for (int i = 0; i < TimelineConstants.MARKLINES_ONE_DAY; i++)
            {
                Line line = new Line();
                line.Stroke = Brushes.Black;
                line.X1 = 0;
                line.Y1 = 0;
                switch (i % 6)
                {
                    case 0:
                        line.StrokeThickness = 1.5;
                        line.X2 = TimelineConstants.MARKLINE_HOUR_WIDTH;
                        break;
                    case 3:
                        line.X2 = TimelineConstants.MARKLINE_HALFHOUR_WIDTH;
                        break;
                    default:
                        line.X2 = TimelineConstants.MARKLINE_TENMINUTES_WIDTH;
                        break;
                }
                line.Y2 = 0;
                line.MouseLeftButtonDown += new MouseButtonEventHandler(timeruler_MouseLeftButtonDown);
                line.MouseLeftButtonUp += new MouseButtonEventHandler(timeruler_MouseLeftButtonUp);
                timelineCanvas.Children.Add(line);
                timerulerMarkLines[i] = line;
            }

            // The day view time image background has total 49 rectangle.
            SolidColorBrush grayTone = new SolidColorBrush();
            grayTone.Color = Brushes.Gray.Color;
            grayTone.Opacity = 0.4;
            timeScaleLines = new Rectangle[49];
            // 49 = 24 * 2 + 1 lines, one per half hour. Even indices (hours) are solid and odd
            // ones (half hours) dashed.
            for (int i = 0; i < 49; i++)
            {
                if (i % 2 == 0) // Create solid rectangle every other two rectangle.
                {
                    timeScaleLines[i] = new Rectangle();
                    timeScaleLines[i].Width = TimelineConstants.ScaleLineWidth;
                    timeScaleLines[i].Height = 1;
                    timeScaleLines[i].Stroke = grayTone;
                    timeScaleLines[i].Fill = grayTone;
                }
                else            // Create dashed rectangle every other two rectangle.
                {
                    timeScaleLines[i] = new Rectangle();
                    timeScaleLines[i].Width = TimelineConstants.ScaleLineWidth;
                    timeScaleLines[i].Height = 1;
                    timeScaleLines[i].StrokeDashArray.Add(1);
                    timeScaleLines[i].StrokeDashArray.Add(3);
                    timeScaleLines[i].Stroke = grayTone;
                    timeScaleLines[i].Fill = grayTone;
                }
                timelineCanvas.Children.Add(timeScaleLines[i]);
            }
            
            // Create the 25 time index to the left of the time ruler. 0-24 index.
            timerulerMarkTextBlocks = new TextBlock[TimelineConstants.MARKTEXTS_ONE_DAY];
            for (int i = 0; i < TimelineConstants.MARKTEXTS_ONE_DAY; i++)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.FontSize = 10;
                textBlock.Text = i.ToString();
                textBlock.MouseLeftButtonDown += new MouseButtonEventHandler(timeruler_MouseLeftButtonDown);
                textBlock.MouseLeftButtonUp += new MouseButtonEventHandler(timeruler_MouseLeftButtonUp);
                timelineCanvas.Children.Add(textBlock);
                timerulerMarkTextBlocks[i] = textBlock;
            }

            // Organize the positions of overlapping appointments. limit 30 mins.
            TimeSpan overlapLimit = new TimeSpan(0, 30, 0);
            // The grouping below walks the list in start order, so it relies on SetAppointments
            // having sorted it before calling Paint.
            int overlapStartIndex = 0;
            DateTime nextOverlapStartTime;
            
            // Check if there is any overlapping.
            while (overlapStartIndex < appointments.Count)
            {
                 int startIndex = overlapStartIndex;

                 // Check  appointment time could auto set next overlap start time.
                 if (appointments[overlapStartIndex].appointment.StartTime.Minute < 30)
                     nextOverlapStartTime = new DateTime(appointments[overlapStartIndex].appointment.StartTime.Year, appointments[overlapStartIndex].appointment.StartTime.Month, appointments[overlapStartIndex].appointment.StartTime.Day, appointments[overlapStartIndex].appointment.StartTime.Hour, 30, 0);
                 else
                     nextOverlapStartTime = new DateTime(appointments[overlapStartIndex].appointment.StartTime.Year, appointments[overlapStartIndex].appointment.StartTime.Month, appointments[overlapStartIndex].appointment.StartTime.Day, appointments[overlapStartIndex].appointment.StartTime.Hour, 0, 0).AddHours(1);

                // Collect the run of sorted entries whose start is earlier than
                // nextOverlapStartTime by at most 30 minutes. The entry at overlapStartIndex
                // always qualifies, since the boundary is the next :30 or :00 after its own start,
                // so the outer loop always advances. Example: starts 9:10, 9:20, 9:25 and 9:40
                // make a group of three ending at 9:30; 9:40 then opens a new group ending at
                // 10:00.
                while (overlapStartIndex < appointments.Count &&
                    nextOverlapStartTime.CompareTo(appointments[overlapStartIndex].appointment.StartTime) > 0 &&
                    nextOverlapStartTime.Subtract(appointments[overlapStartIndex].appointment.StartTime).CompareTo(overlapLimit) <= 0)
                {
                    overlapStartIndex++;
                }

                int endIndex = overlapStartIndex;

                // Rearrange the appointment that overlap.
                for (int i = startIndex; i < endIndex; i++)
                {
                    // Every member of a group gets the same overlapCount and a distinct
                    // overlapNumber from 0 in start order. In the example above that is 3 with 0,
                    // 1 and 2. A lone entry gets 1 and 0.
                    appointments[i].overlapCount = endIndex - startIndex;
                    appointments[i].overlapNumber = i - startIndex;
                }
            }

            // Create the appointment on the timeline.
            for (int i = 0; i < appointments.Count; i++)
            {
                appointments[i].Paint(timelineCanvas);

                // Set appointment context menu to all user appointment.
                if (appointments[i].appointment.Account == "default")
                    appointments[i].AddContextMenu(appointmentContextMenu);
            }

            // Create a rectangle for the time ruler.
            timerulerRectangle = new Rectangle();
            timerulerRectangle.Width = 62;
            timerulerRectangle.Height = TimelineConstants.OUTER_RECT_HEIGHT;
            timerulerRectangle.RadiusX = 8;
            timerulerRectangle.RadiusY = 8;
            timerulerRectangle.Stroke = Brushes.Transparent;
            timerulerRectangle.Fill = Brushes.Transparent;
            timerulerRectangle.MouseLeftButtonDown += new MouseButtonEventHandler(timeruler_MouseLeftButtonDown);
            timerulerRectangle.MouseLeftButtonUp += new MouseButtonEventHandler(timeruler_MouseLeftButtonUp);
            timerulerRectangle.MouseMove += new MouseEventHandler(timeruler_MouseMove);
            timerulerRectangle.MouseLeave += new MouseEventHandler(timeruler_MouseLeave);
            timerulerRectangle.ToolTip = timerulerToolTip;
            timelineCanvas.Children.Add(timerulerRectangle);

            // Outline reset height .
            timelineOutlineRectangle.Height = Height;
            timelineCanvas.Children.Add(timelineOutlineRectangle);
        }

        /// <summary>
        /// Set the appointments to be the content of the Timeline.
        /// </summary>
        /// <param name="appointments">The daily appointment that user had been set.</param>
        public void SetAppointments(List<IAppointment> appointments)
        {
            this.appointments.Clear();
            for (int i = 0; i < appointments.Count; i++)
            {
                this.appointments.Add(new TimeLineEntry(this, appointments[i]));
            }
            // Sort the appointments list.
            this.appointments.Sort(TimeLineEntryCompare);

            // The list is sorted before Paint, whose overlap grouping needs start order. Paint
            // creates fresh shapes without positions, so with keepOffset the old offset is applied
            // again. Otherwise AutoAdjustOffset sets OffsetY, which positions everything.
            // AutoAdjustTimeFlow must come before AutoAdjustOffset, which reads the marker height.
            Paint();

            if (keepOffset)
            {
                OffsetChanged();
            }
            PaintSelection();       // Paint the selection.
            AutoAdjustTimeFlow();
            if (!keepOffset)
            {
                AutoAdjustOffset();
            }
            // keepOffset holds for one refresh only.
            keepOffset = false;
        }

        /// <summary>
        /// Compare two TimeLineEntry in the order of the start time.
        /// </summary>
        /// <param name="entry1">One TimeLineEntry.</param>
        /// <param name="entry2">Another TimeLineEntry.</param>
        /// <returns>0 when the two entries are equal, -1 when the first one is less than the second one, 1 when the first one is greater than the second one</returns>
        private int TimeLineEntryCompare(TimeLineEntry entry1, TimeLineEntry entry2)
        {
            if (entry1 == null)
            {
                if (entry2 == null)
                    return 0;
                return -1;
            }
            if (entry2 == null)
                return 1;
            // Earlier start sorts first. For equal starts the span comparison is negated, so the
            // longer entry comes first: 9:00 to 11:00 before 9:00 to 9:30.
            int result = entry1.appointment.StartTime.CompareTo(entry2.appointment.StartTime);
            if (result == 0)
            {
                TimeSpan entry1Span = entry1.appointment.EndTime.Subtract(entry1.appointment.StartTime);
                TimeSpan entry2Span = entry2.appointment.EndTime.Subtract(entry2.appointment.StartTime);
                result = -entry1Span.CompareTo(entry2Span);
            }
            return result;
        }

        /// <summary>
        /// Draw the appointment that is selected to have different color than other appointment.
        /// </summary>
        private void PaintSelection()
        {
            // Clear the timeline.
            timelineCanvas.Children.Clear();
            // Re-initial.
            timelineCanvas.Children.Add(timelineBackgroundRectangle);
            // Re-adds the shapes made by Paint in the same z-order. Paint must have run first,
            // since it creates these arrays.
            timelineCanvas.Children.Add(timerulerOuterRectangle);
            timelineCanvas.Children.Add(timerulerInnerRectangle);
            timelineCanvas.Children.Add(timerulerTimeFlowRectangle);
            for (int i = 0; i < TimelineConstants.MARKLINES_ONE_DAY; i++)
            {
                timelineCanvas.Children.Add(timerulerMarkLines[i]);
            }
            for (int i = 0; i < 49; i++)
            {
                timelineCanvas.Children.Add(timeScaleLines[i]);
            }
            for (int i = 0; i < TimelineConstants.MARKTEXTS_ONE_DAY; i++)
            {
                timelineCanvas.Children.Add(timerulerMarkTextBlocks[i]);
            }

            // Create the appointment on the timeline.
            for (int i = 0; i < appointments.Count; i++)
            {
                // If the appointment is not selected.
                if (appointments[i].appointment != SelectedIAppointment)
                {
                    SolidColorBrush blueTone = new SolidColorBrush();
                    blueTone.Color = Brushes.LightBlue.Color;
                    blueTone.Opacity = 0.8;
                    appointments[i].appointmentRectangle.Fill = blueTone;
                    appointments[i].appointmentRectangle.Stroke = Brushes.Gray;
                    timelineCanvas.Children.Add(appointments[i].appointmentRectangle);
                    timelineCanvas.Children.Add(appointments[i].appointmentTextBlock);
                }
            }
            // Unselected entries are added first and the selected one last, so it draws on top of
            // any overlap.
            for (int i = 0; i < appointments.Count; i++)
            {
                // If the appointment is selected.
                if (appointments[i].appointment == SelectedIAppointment)
                {
                    // Entries are rebuilt on every SetAppointments, so the selection is matched by
                    // its IAppointment reference and re-pointed at the new entry.
                    selectedAppointment = appointments[i];
                    SolidColorBrush purpleTone = new SolidColorBrush();
                    purpleTone.Color = Brushes.MediumPurple.Color;
                    purpleTone.Opacity = 1.0;
                    appointments[i].appointmentRectangle.Fill = purpleTone;
                    appointments[i].appointmentRectangle.Stroke = Brushes.Black;
                    timelineCanvas.Children.Add(appointments[i].appointmentRectangle);
                    timelineCanvas.Children.Add(appointments[i].appointmentTextBlock);
                    break;
                }
            }
            // The transparent ruler rectangle goes above all ruler parts so it receives the hover
            // events for the time tooltip. The outline comes last so it draws over everything.
            timelineCanvas.Children.Add(timerulerRectangle);        // Draw the rectangle for the time ruler.
            timelineCanvas.Children.Add(timelineOutlineRectangle);  // Draw the timeline border.
        }

        /// <summary>
        /// Call when the selected appointment is changed.
        /// </summary>
        private void SelectedAppointmentChanged()
        {
            PaintSelection();
            if (selectedAppointment == null)
            {
                owner.UpdateApptEditWindow(null);
                return;
            }
            owner.UpdateApptEditWindow(selectedAppointment.appointment);
        }

        /// <summary>
        /// Call when the offset is changed.
        /// </summary>
        private void OffsetChanged()
        {
            // Change the position of the time ruler, time-flow rectangle, time mask rectangles, time description and appointments.
            Canvas.SetLeft(timerulerOuterRectangle, -offsetX);
            Canvas.SetTop(timerulerOuterRectangle, -offsetY + TimelineConstants.OUTER_RECT_TOP_Y);
            Canvas.SetLeft(timerulerRectangle, -offsetX);
            Canvas.SetTop(timerulerRectangle, -offsetY + TimelineConstants.OUTER_RECT_TOP_Y);

            Canvas.SetLeft(timerulerInnerRectangle, -offsetX + TimelineConstants.INNER_RECT_LEFT_X);
            Canvas.SetTop(timerulerInnerRectangle, -offsetY + TimelineConstants.INNER_RECT_TOP_Y);

            Canvas.SetLeft(timerulerTimeFlowRectangle, -offsetX + TimelineConstants.INNER_RECT_LEFT_X);
            Canvas.SetTop(timerulerTimeFlowRectangle, -offsetY + TimelineConstants.INNER_RECT_TOP_Y);

            for (int i = 0; i < timerulerMarkLines.Length; i++)
            {
                Canvas.SetLeft(timerulerMarkLines[i], -offsetX + TimelineConstants.MARKLINE_LEFT_X);
                Canvas.SetTop(timerulerMarkLines[i], -offsetY + TimelineConstants.MARKLINE_TOP_Y + i * TimelineConstants.BETWEEN_MARKLINE_HEIGHT);
            }

            for (int i = 0; i < timeScaleLines.Length; i++)
            {
                Canvas.SetLeft(timeScaleLines[i], -offsetX + TimelineConstants.SCALELINE_LEFT_X);
                Canvas.SetTop(timeScaleLines[i], -offsetY + TimelineConstants.MARKLINE_TOP_Y + i * TimelineConstants.BETWEEN_MARKLINE_HEIGHT * 3);
            }
            
            for (int i = 0; i < timerulerMarkTextBlocks.Length; i++)
            {
                Canvas.SetLeft(timerulerMarkTextBlocks[i], -offsetX + TimelineConstants.MARKTEXT_LEFT_X);
                // Labels sit 7 px above their hour mark (6 against 13) so the text centres on it.
                Canvas.SetTop(timerulerMarkTextBlocks[i], -offsetY + TimelineConstants.MARKTEXT_TOP_Y + i * TimelineConstants.BETWEEN_MARKLINE_HEIGHT * 6);
            }

            for (int i = 0; i < appointments.Count; i++)
            {
                appointments[i].ChangeOffset(offsetX, offsetY);
            }
        }

        private bool keepOffset;    // If keep the offset.

        public void AutoAdjustOffset()
        {
            // The time-flow rectangle height also stores the day state set by AutoAdjustTimeFlow:
            // 0 for a future date, 875 for a past one, anything else for today. AutoAdjustOffset
            // must therefore run after AutoAdjustTimeFlow. On a past or future day the view
            // scrolls to the hour of the earliest start. Hour h lies h * 6 minor steps below the
            // 0:00 mark, so its mark lands 13 px from the top.
            if ((int)timerulerTimeFlowRectangle.Height == 0) // Find the first appointment to adjust vertical offset.
            {
                IAppointment appointment = null;
                for (int i = 0; i < appointments.Count; i++)
                {
                    if (appointment == null)
                        appointment = appointments[i].appointment;
                    else if (appointment.StartTime.CompareTo(appointments[i].appointment.StartTime) > 0)
                        appointment = appointments[i].appointment;
                }
                // With no entries, scroll to the bottom limit.
                if (appointment == null)
                {
                    OffsetY = maxOffsetY;
                    return;
                }
                OffsetY = appointment.StartTime.Hour * TimelineConstants.BETWEEN_MARKLINE_HEIGHT * 6;

                // Late hours would scroll past the end of the ruler, so cap at maxOffsetY.
                if (OffsetY > maxOffsetY)
                {
                    OffsetY = maxOffsetY;
                    return;
                }
            }
            else if ((int)timerulerTimeFlowRectangle.Height == TimelineConstants.INNER_RECT_HEIGHT)
            {
                IAppointment appointment = null;
                for (int i = 0; i < appointments.Count; i++)
                {
                    if (appointment == null)
                        appointment = appointments[i].appointment;
                    else if (appointment.StartTime.CompareTo(appointments[i].appointment.StartTime) > 0)
                        appointment = appointments[i].appointment;
                }
                if (appointment == null)
                {
                    OffsetY = maxOffsetY;
                    return;
                }
                OffsetY = appointment.StartTime.Hour * TimelineConstants.BETWEEN_MARKLINE_HEIGHT * 6;

                if (OffsetY > maxOffsetY)
                {
                    OffsetY = maxOffsetY;
                    return;
                }
            }
            else
            {
                // Today: the marker's lower end is at 8 + flow height - OffsetY on screen. This
                // offset puts it X - 2 px from the top, where X is two hours of ruler
                // (MARKLINE_HEIGHT_ONE_DAY / HoursAday is pixels per hour) at the default 200 px
                // height, growing in proportion to Height.
                OffsetY = (int)timerulerTimeFlowRectangle.Height - 13 + 8 - (int)(2 * Height / 200 * TimelineConstants.MARKLINE_HEIGHT_ONE_DAY / TimelineConstants.HoursAday) + 15; // Based on start height calculation.
                if (OffsetY < minOffsetY)
                {
                    OffsetY = minOffsetY;
                    return;
                }
                else if (OffsetY > maxOffsetY)
                {
                    OffsetY = maxOffsetY;
                }
            }
        }

        /// <summary>
        /// Auto adjust the time-flow on the time ruler to display the current time.
        /// </summary>
        private void AutoAdjustTimeFlow()
        {
            if (owner.SelectedDate.Year == System.DateTime.Now.Year && owner.SelectedDate.Month == System.DateTime.Now.Month && owner.SelectedDate.Day == System.DateTime.Now.Day)
            {
                // The 5 px base covers the gap between the inner rectangle top (8) and the 0:00
                // mark (13), so the marker's lower end meets the current hour and minute on the
                // ruler.
                timerulerTimeFlowRectangle.Height = 5 + System.DateTime.Now.Hour * TimelineConstants.MARKLINE_HEIGHT_ONE_DAY / TimelineConstants.HoursAday + System.DateTime.Now.Minute * TimelineConstants.MARKLINE_HEIGHT_ONE_DAY / TimelineConstants.HoursAday / 60;
            }
            else
            {
                // SelectedDate is compared with the full current time. Any other day earlier than
                // now fills the inner rectangle (875), and a later one leaves it empty;
                // AutoAdjustOffset tests for exactly these two heights.
                if (owner.SelectedDate.CompareTo(System.DateTime.Now) < 0)          // the past.
                    timerulerTimeFlowRectangle.Height = TimelineConstants.INNER_RECT_HEIGHT;
                else                                                                // the future.
                    timerulerTimeFlowRectangle.Height = 00;
            }
        }

        /// <summary>
        /// Compute the time of the selected date that corresponds to a position on the time ruler.
        /// </summary>
        /// <param name="clickPos">The position on the timeline canvas.</param>
        /// <returns>The time at the given position, in steps of five minutes.</returns>
        private DateTime TimeFromRulerClick(Point clickPos)
        {
            // Converts a canvas y to a time in five-minute steps. The scroll-adjusted y minus the
            // 0:00 mark at 13, times 2 over BETWEEN_MARKLINE_HEIGHT, counts half minor steps of 5
            // minutes each. Example: 57 minor steps below the mark give 114 steps, which is 9
            // hours and 6 steps, so 9:30.
            int scrollY = offsetY + (int)clickPos.Y;
            int lineHour = (scrollY - 13) * 2 / TimelineConstants.BETWEEN_MARKLINE_HEIGHT,
                lineHrHour,
                lineMin;
            lineHrHour = lineHour / 12;
            lineMin = lineHour % 12 * 5;

            // A point below the 24:00 mark clamps to 23:59, since DateTime rejects hour 24.
            if (lineHrHour >= TimelineConstants.HoursAday)
            {
                lineHrHour = TimelineConstants.HoursAday - 1;
                lineMin = 59;
            }

            // Integer division and remainder truncate toward zero. A point above the 0:00 mark
            // therefore gives hour 0 with a negative minute, or a negative hour, and both paths
            // end at 0:00 after the next check.
            if (lineMin < 0)
            {
                lineHrHour--;
                lineMin -= 60;
            }

            if (lineHrHour < 0)
            {
                lineHrHour = 0;
                lineMin = 0;
            }

            return new DateTime(owner.SelectedDate.Year, owner.SelectedDate.Month,
                owner.SelectedDate.Day, lineHrHour, lineMin, 0);
        }

        /// <summary>
        /// Call when the user dragging the appointment and the appointment is modified.
        /// </summary>
        private void AppointmentMouseEdit()
        {
            int durationHr, durationMin, startHr, startMin, endHr, endMin;
            switch (appointmentPointType)
            {
                case PointType.UpperEdge:
                    // Resize the appointment and update the UI.
                    selectedAppointment.GetStartTime(out startHr, out startMin);
                    selectedAppointment.GetEndTime(out endHr, out endMin);
                    // Only the start moves here. The end is read back unchanged but still clamped
                    // so the DateTime below stays valid.
                    if (startMin < 0)
                    {
                        startHr--; startMin += 60;
                    }
                    if (startHr < 0)
                    {
                        startHr = 0; startMin = 0;
                    }
                    if (endHr >= 24)
                    {
                        endHr = 23;
                        endMin = 59;
                    }

                    // Both times use the entry's original date, so a drag never moves an entry to
                    // another day.
                    DateTime newStartTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, startHr, startMin, 0);
                    DateTime newEndTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, endHr, endMin, 0);
                   
                    // Set before the edit so that a SetAppointments caused by it keeps the current
                    // scroll position instead of re-centring. SetAppointments clears the flag
                    // after one refresh.
                    keepOffset = true;
                    owner.EditAppointment(selectedAppointment.appointment.Title, newStartTime, newEndTime, selectedAppointment.appointment.Location, selectedAppointment.appointment.Repeat,
                        selectedAppointment.appointment.Warning, selectedAppointment.appointment.Description, selectedAppointment.appointment.Tag);
                    owner.UpdateApptEditWindow(selectedAppointment.appointment);
                    break;
                case PointType.LowerEdge:
                    // Resize the appointment and update the UI.
                    selectedAppointment.GetStartTime(out startHr, out startMin);
                    selectedAppointment.GetEndTime(out endHr, out endMin);
                    if (endMin < 0)
                    {
                        endHr--; endMin += 60;
                    }
                    if (endHr >= 24)
                    {
                        endHr = 23;
                        endMin = 59;
                    }

                    newStartTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, startHr, startMin, 0);
                    newEndTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, endHr, endMin, 0);

                    keepOffset = true;
                    owner.EditAppointment(selectedAppointment.appointment.Title, newStartTime, newEndTime, selectedAppointment.appointment.Location, selectedAppointment.appointment.Repeat,
                        selectedAppointment.appointment.Warning, selectedAppointment.appointment.Description, selectedAppointment.appointment.Tag);
                    owner.UpdateApptEditWindow(selectedAppointment.appointment);
                    break;
                case PointType.InnerPart:
                    // Change the start time denpending on the mouse drag action and update the UI.
                    
                    TimeSpan duration = selectedAppointment.appointment.EndTime.Subtract(selectedAppointment.appointment.StartTime);
                    durationHr = duration.Hours;
                    durationMin = duration.Minutes;
                    if (selectedAppointment.appointment.EndTime.Hour == 23)
                    {
                        if (selectedAppointment.appointment.EndTime.Minute == 59)
                        {
                            durationMin++;
                        }
                    }

                    selectedAppointment.GetStartTime(out startHr, out startMin);

                    endHr = startHr + durationHr;
                    endMin = startMin + durationMin;
                    // The pairs read from the entry and the sums above can leave minutes outside 0
                    // to 59. Borrow or carry one hour, since DateTime throws on out-of-range
                    // parts.
                    if (startMin < 0)
                    {
                        startHr--; startMin += 60;
                    }
                    if (endMin < 0)
                    {
                        endHr--; endMin += 60;
                    }
                    if (endMin > 59)
                    {
                        endHr++; endMin -= 60;
                    }
                    // Dragged above 0:00: pin the start at 0:00 and rebuild the end from the
                    // length.
                    if (startHr < 0)
                    {
                        startHr = 0; startMin = 0;
                        endHr = startHr + durationHr;
                        endMin = startMin + durationMin;
                        if (endMin < 0)
                        {
                            endHr--; endMin += 60;
                        }
                    }
                    // Dragged past the end of the day: pin the end at 23:59 and place the start
                    // one full length earlier, adding back the minute by which 23:59 falls short
                    // of midnight. With length 1 h 60 min: 23 - 1 = 22 and 59 - 60 + 1 = 0, so the
                    // start is 22:00.
                    if (endHr >= 24)
                    {
                        endHr = 23;
                        endMin = 59;
                        startHr = endHr - durationHr;
                        startMin = endMin - durationMin + 1;
                        if (startMin > 59)
                        {
                            startHr++; startMin -= 60;
                        }
                    }
                    // An entry longer than the day cannot fit either way, so it becomes the whole
                    // day, 0:00 to 23:59.
                    if (startHr < 0) // if the time is no suitable.
                    {
                        startHr = 0; startMin = 0; endHr = 23; endMin = 59;
                    }

                    newStartTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, startHr, startMin, 0);
                    newEndTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, endHr, endMin, 0);

                    keepOffset = true;
                    owner.EditAppointment(selectedAppointment.appointment.Title, newStartTime, newEndTime, selectedAppointment.appointment.Location, selectedAppointment.appointment.Repeat,
                        selectedAppointment.appointment.Warning, selectedAppointment.appointment.Description, selectedAppointment.appointment.Tag);
                    owner.UpdateApptEditWindow(selectedAppointment.appointment);
                    break;
            }
        }

        /// <summary>
        /// Call when the user dragging the appointment and the appointment is modified to update the tooltip on the timeline.
        /// </summary>
        private void UpdateAppointmentMouseEditToolTip()
        {
            // Mirrors AppointmentMouseEdit step for step so the tooltip shows the times that will
            // be saved on release; keep the two in sync. It writes only the tooltip and
            // keepOffset.
            int durationHr, durationMin, startHr, startMin, endHr, endMin;
            switch (appointmentPointType)
            {
                case PointType.UpperEdge:
                    // Change appointment responsively to the mouse drag action and update the tooltip.
                    
                    selectedAppointment.GetStartTime(out startHr, out startMin);
                    selectedAppointment.GetEndTime(out endHr, out endMin);
                    if (startMin < 0)
                    {
                        startHr--; startMin += 60;
                    }
                    if (startHr < 0)
                    {
                        startHr = 0; startMin = 0;
                    }
                    if (endHr >= 24)
                    {
                        endHr = 23;
                        endMin = 59;
                    }

                    DateTime newStartTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, startHr, startMin, 0);
                    DateTime newEndTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, endHr, endMin, 0);

                    keepOffset = true;
                    // The upper edge shows the new start only, the lower edge the new end, and the
                    // body both.
                    timeToolTip.Content = ApptEditWindow.TimeToString(newStartTime);
                    break;
                case PointType.LowerEdge:
                    selectedAppointment.GetStartTime(out startHr, out startMin);
                    selectedAppointment.GetEndTime(out endHr, out endMin);
                    if (endMin < 0)
                    {
                        endHr--; endMin += 60;
                    }
                    if (endHr >= 24)
                    {
                        endHr = 23;
                        endMin = 59;
                    }

                    newStartTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, startHr, startMin, 0);
                    newEndTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, endHr, endMin, 0);

                    keepOffset = true;
                    timeToolTip.Content = ApptEditWindow.TimeToString(newEndTime);
                    break;
                case PointType.InnerPart:
                    // Change the start time denpending on the mouse drag action and update the tooltip.

                    TimeSpan duration = selectedAppointment.appointment.EndTime.Subtract(selectedAppointment.appointment.StartTime);
                    durationHr = duration.Hours;
                    durationMin = duration.Minutes;
                    if (selectedAppointment.appointment.EndTime.Hour == 23)
                    {
                        if (selectedAppointment.appointment.EndTime.Minute == 59)
                        {
                            durationMin++;
                        }
                    }

                    selectedAppointment.GetStartTime(out startHr, out startMin);

                    endHr = startHr + durationHr;
                    endMin = startMin + durationMin;
                    if (startMin < 0)
                    {
                        startHr--; startMin += 60;
                    }
                    if (endMin < 0)
                    {
                        endHr--; endMin += 60;
                    }
                    if (endMin > 59)
                    {
                        endHr++; endMin -= 60;
                    }
                    if (startHr < 0)
                    {
                        startHr = 0; startMin = 0;
                        endHr = startHr + durationHr;
                        endMin = startMin + durationMin;
                        if (endMin < 0)
                        {
                            endHr--; endMin += 60;
                        }
                    }
                    if (endHr >= 24)
                    {
                        endHr = 23;
                        endMin = 59;
                        startHr = endHr - durationHr;
                        startMin = endMin - durationMin + 1;
                        if (startMin > 59)
                        {
                            startHr++; startMin -= 60;
                        }
                    }
                    if (startHr < 0) // if the time is no suitable.
                    {
                        startHr = 0; startMin = 0; endHr = 23; endMin = 59;
                    }

                    newStartTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, startHr, startMin, 0);
                    newEndTime = new DateTime(selectedAppointment.appointment.StartTime.Year, selectedAppointment.appointment.StartTime.Month, selectedAppointment.appointment.StartTime.Day, endHr, endMin, 0);

                    keepOffset = true;
                    timeToolTip.Content = ApptEditWindow.TimeToString(newStartTime) + " - " + ApptEditWindow.TimeToString(newEndTime);
                    break;
            }
        }

        /// <summary>
        /// Call when user want to change the height.
        /// </summary>
        /// <param name="height">The height in pixels.</param>
        public void ChangeHeight(int height)
        {
            Height = height;
            minOffsetY = 0;
            maxOffsetY = TimelineConstants.OUTER_RECT_BOTTOM_Y - height + 3;
            timelineBackgroundRectangle.Height = Height;
            timelineOutlineRectangle.Height = Height;
            // A height change moves the limits, so the current offset is brought back into range.
            if (OffsetY < minOffsetY)
            {
                OffsetY = minOffsetY;
                return;
            }
            else if (OffsetY > maxOffsetY)
            {
                OffsetY = maxOffsetY;
            }
        }

        /// <summary>
        /// Call when user want to change the width.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        public void ChangeWidth(int width)
        {
            Width = width;
            TimelineConstants.ChangeWidth(width);
            timelineBackgroundRectangle.Width = width;
            timelineOutlineRectangle.Width = width;
            // The dash style was set in Paint, so only the width changes here.
            for (int i = 0; i < 49; i++)
            {
                if (i % 2 == 0) // Change width for solid rectangle.
                    timeScaleLines[i].Width = TimelineConstants.ScaleLineWidth;
                else            // Change width for dashed rectangle.
                    timeScaleLines[i].Width = TimelineConstants.ScaleLineWidth;
            }
            
            for (int i = 0; i < appointments.Count; i++)
            {
                appointments[i].ChangeWidth(width);
            }
        }

        /// <summary>
        /// Change the appointment corresponding with the given appointment been selected.
        /// </summary>
        /// <param name="appointment">The given appointment.</param>
        public void ChangeSelectedAppointment(IAppointment appointment)
        {
            for (int i = 0; i < appointments.Count; i++)
            {
                if (appointments[i].appointment == appointment)
                {
                    SelectedAppointment = appointments[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Call periodically when the time flow timer is on.
        /// </summary>
        /// <param name="sender">The timer.</param>
        /// <param name="e">Event arguments that may carry useful information.</param>
        private void timeFlowTimer_Tick(object sender, EventArgs e)
        {
            AutoAdjustTimeFlow();            // Auto adjust the time-flow on the time ruler.
        }

        #region Timeline Canvas Event Handler
        
        private int minOffsetY;             // the minimun or maximum vertical offset of the timeline
        private int maxOffsetY;

        private PointType appointmentPointType;     // The position of the appointment that the mouse is at.
        
        private Point startPos;                     // The starting position of the mouse.
        private double appointmentHeight;           // The hight of the appointment at the starting point.
        private int appointmentOffsetY;             // The vertical offect of the appointment at the starting point.

        private bool isDragged;                     // If the mouse has been dragged.
        private Point dragPos;                      // Point at the last frame the mouse has been dragged.

        private ToolTip timeToolTip;                // Tool tip in the upper middle area of the timeline.
        
        private bool isLeftButtonDown;              // If the left button of mouse is down.
        
        /// <summary>
        /// Call when the user presses the left button of the mouse on the timeline canvas.
        /// </summary>
        /// <param name="sender">The timeline canvas.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timelineCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            owner.ResetRecoveryTimer();
            e.Handled = true;

            isLeftButtonDown = true;
            isDragged = false;
            dragPos = e.GetPosition(timelineCanvas);
            // appointmentPointType comes from the last MouseMove or from the SelectedAppointment
            // setter. Anything other than OuterPart means a press on the selected entry, so
            // selectedAppointment must be non-null here. Its height and offset are captured for the
            // drag calculations in MouseMove.
            if (appointmentPointType != PointType.OuterPart)    // The mouse is in the appointment and is trying to edit it.
            {
                startPos = e.GetPosition(timerulerOuterRectangle);
                appointmentHeight = selectedAppointment.appointmentRectangle.Height;
                appointmentOffsetY = selectedAppointment.appointmentOffsetY;
                // The time tooltip is attached only for the length of the drag and removed on
                // release.
                this.ToolTip = timeToolTip;
                timeToolTip.IsOpen = true;
                UpdateAppointmentMouseEditToolTip();
            }
        }

        private bool isTimerulerDoubleClick;        // If the mouse recently double clicked.

        /// <summary>
        /// Call when the user releases the left button of the mouse on the timeline canvas.
        /// </summary>
        /// <param name="sender">The timeline canvas.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timelineCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            owner.ResetRecoveryTimer();
            e.Handled = true;

            isLeftButtonDown = false;
            // A press and release with no move in between is a click. Any MouseMove with the
            // button down turns it into a drag.
            if (isDragged) // If the user is dragging.
            {
                AppointmentMouseEdit();
                timeToolTip.IsOpen = false;
                this.ToolTip = null;
                if (appointmentPointType == PointType.OuterPart)
                {
                    if (OffsetY < minOffsetY)
                    {
                        OffsetY = minOffsetY;
                        return;
                    }
                    else if (OffsetY > maxOffsetY)
                    {
                        OffsetY = maxOffsetY;
                        return;
                    }
                }
            }
            else // If the user clicked.
            {
                // The setter resets appointmentPointType to InnerPart, so it is set back to
                // OuterPart right after. Otherwise the next press would treat the null selection
                // as an entry to drag.
                SelectedAppointment = null;
                appointmentPointType = PointType.OuterPart;
                Point mousePos = e.GetPosition(timelineCanvas);
                // Compute for the appointment position.
                int halfHourIndex = (offsetY + (int)mousePos.Y - 13) / (TimelineConstants.BETWEEN_MARKLINE_HEIGHT * 3);
                // Compute for the clicked time.
                int clickMin, clickHr;
                if (halfHourIndex % 2 == 1)
                    clickMin = 30;
                else
                    clickMin = 0;
                clickHr = halfHourIndex / 2;
                // A click below the 24:00 mark takes the last half hour, since DateTime rejects hour 24.
                if (clickHr >= TimelineConstants.HoursAday)
                {
                    clickHr = TimelineConstants.HoursAday - 1;
                    clickMin = 30;
                }

                DateTime clickTime = new DateTime(owner.SelectedDate.Year, owner.SelectedDate.Month, owner.SelectedDate.Day, clickHr, clickMin, 0);

                // Create a new appointment.
                owner.OpenApptAddWindow(clickTime);
            }
        }

        /// <summary>
        /// Call when the mouse is moving on the timeline canvas.
        /// </summary>
        /// <param name="sender">The timeline canvas.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timelineCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            
            if (isLeftButtonDown) // Mouse left button is down.
            {
                owner.ResetRecoveryTimer();
                isDragged = true;
                Point currPos;
                int appointmentNewHeight;
                switch (appointmentPointType)
                {
                    case PointType.UpperEdge:
                        // Change the appointment from the starting point to the current point.
                        if (selectedAppointment.appointment.Account != "default") // can't edit default appointment
                            return;
                        currPos = e.GetPosition(timerulerOuterRectangle);
                        // Snapshot height minus the total drag since the press, rounded toward
                        // zero to a multiple of half a minor step (5 minutes). Both the int casts
                        // and % truncate toward zero, so upward and downward drags snap alike.
                        // Working from the press snapshot rather than the last move keeps the
                        // snapping from drifting.
                        appointmentNewHeight = (int)appointmentHeight - ((int)(currPos.Y - startPos.Y) - (int)(currPos.Y - startPos.Y) % (TimelineConstants.BETWEEN_MARKLINE_HEIGHT / 2));
                        // 18 px is the smallest height. When it applies the offset is not updated,
                        // so the top stays at its last position.
                        if (appointmentNewHeight < 18) // Can't smaller than block.
                        {
                            appointmentNewHeight = 18;
                            selectedAppointment.appointmentRectangle.Height = appointmentNewHeight;
                            selectedAppointment.appointmentTextBlock.Height = appointmentNewHeight;
                        }
                        else
                        {
                            selectedAppointment.appointmentRectangle.Height = appointmentNewHeight;
                            selectedAppointment.appointmentTextBlock.Height = appointmentNewHeight;
                            selectedAppointment.appointmentOffsetY = appointmentOffsetY + ((int)(currPos.Y - startPos.Y) - (int)(currPos.Y - startPos.Y) % (TimelineConstants.BETWEEN_MARKLINE_HEIGHT / 2));
                            selectedAppointment.ChangeOffset(offsetX, offsetY);
                        }
                        UpdateAppointmentMouseEditToolTip();
                        return;
                    case PointType.LowerEdge:
                        // Change the appointment from the starting point to the current point.
                        if (selectedAppointment.appointment.Account != "default") // can't edit default appointment
                            return;
                        currPos = e.GetPosition(timerulerOuterRectangle);
                        // Only the height changes; the top stays put, so only the end time follows
                        // the drag.
                        appointmentNewHeight = (int)appointmentHeight + ((int)(currPos.Y - startPos.Y) - (int)(currPos.Y - startPos.Y) % (TimelineConstants.BETWEEN_MARKLINE_HEIGHT / 2));
                        
                        if (appointmentNewHeight < 18)
                        {
                            appointmentNewHeight = 18;
                        }
                        selectedAppointment.appointmentRectangle.Height = appointmentNewHeight;
                        selectedAppointment.appointmentTextBlock.Height = appointmentNewHeight;
                        UpdateAppointmentMouseEditToolTip();
                        return;
                    case PointType.InnerPart:
                        // Change the appointment position from the starting point.
                        if (selectedAppointment.appointment.Account != "default") // can't edit default appointment
                            return;
                        currPos = e.GetPosition(timerulerOuterRectangle);
                       // Moves the whole entry by the snapped drag distance and keeps its height.
                       selectedAppointment.appointmentOffsetY = appointmentOffsetY + ((int)(currPos.Y - startPos.Y) - (int)(currPos.Y - startPos.Y) % (TimelineConstants.BETWEEN_MARKLINE_HEIGHT / 2));
                       selectedAppointment.ChangeOffset(offsetX, offsetY);
                       UpdateAppointmentMouseEditToolTip();
                       return;
                    default:
                        // Scroll the timeline from the dragging position.
                        currPos = e.GetPosition(timelineCanvas);
                        // Outside the scroll limits the view follows the pointer at half speed.
                        // The offset is pulled back into range on button release and on leaving
                        // the canvas.
                        if (OffsetY < minOffsetY || OffsetY > maxOffsetY)
                            OffsetY = OffsetY - (int)(currPos.Y  - dragPos.Y) / 2;
                        else
                            OffsetY = OffsetY - (int)(currPos.Y  - dragPos.Y);
                        // Scrolling is incremental, so the reference point moves with each event.
                        dragPos = currPos;
                        break;
                }
            }
            else
            {
                // Change the appointment pointer to corresponding position.
                if (selectedAppointment != null && (selectedAppointment.appointment.StartTime.Year == owner.SelectedDate.Year && selectedAppointment.appointment.StartTime.Month == owner.SelectedDate.Month && selectedAppointment.appointment.StartTime.Day == owner.SelectedDate.Day) == true)
                {
                    Point currPos = e.GetPosition(selectedAppointment.appointmentRectangle);
                    if (currPos.X < 0 || currPos.X > selectedAppointment.appointmentRectangle.Width)
                    {
                         this.Cursor = Cursors.Arrow;
                         appointmentPointType = PointType.OuterPart;
                         return;
                    }
                    // A 2 px band at each edge resizes. The upper edge is tested first, so it wins
                    // where the two bands overlap.
                    if (Math.Abs(currPos.Y) < 2)
                    {
                        this.Cursor = Cursors.SizeNS;
                        appointmentPointType = PointType.UpperEdge;
                        return;
                    }
                    if (Math.Abs(currPos.Y - selectedAppointment.appointmentRectangle.Height) < 2)
                    {
                        this.Cursor = Cursors.SizeNS;
                        appointmentPointType = PointType.LowerEdge;
                        return;
                    }
                    if (currPos.Y >= 0 && currPos.Y <= selectedAppointment.appointmentRectangle.Height && currPos.X >= 0 && currPos.X <= selectedAppointment.appointmentRectangle.Width)
                    {
                        this.Cursor = Cursors.Arrow;
                        appointmentPointType = PointType.InnerPart;
                        return;
                    }
                }
            }
            this.Cursor = Cursors.Arrow;
            appointmentPointType = PointType.OuterPart;
        }

        /// <summary>
        /// Call when the mouse is leaving the timeline canvas.
        /// </summary>
        /// <param name="sender">The timeline canvas.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timelineCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            isLeftButtonDown = false;
            // Leaving the canvas ends any drag: the entry's current position is saved and the view
            // is pulled back within its limits. With OuterPart the switch in AppointmentMouseEdit
            // has no matching case, so nothing is saved.
            AppointmentMouseEdit();
            if (OffsetY < minOffsetY)
            {
                OffsetY = minOffsetY;
            }
            else if (OffsetY > maxOffsetY)
            {
                OffsetY = maxOffsetY;
            }
            timeToolTip.IsOpen = false;
            timerulerToolTip.IsOpen = false;
        }

        /// <summary>
        /// Call when the mouse wheel has moved.
        /// </summary>
        /// <param name="sender">The timeline canvas.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timelineCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            owner.ResetRecoveryTimer();
            e.Handled = true;
            // A standard wheel notch of 120 scrolls 24 px, and wheel up (positive delta) moves
            // toward earlier hours.
            OffsetY = OffsetY - e.Delta / 5;
            if (OffsetY < minOffsetY)
            {
                OffsetY = minOffsetY;
                return;
            }
            else if (OffsetY > maxOffsetY)
            {
                OffsetY = maxOffsetY;
                return;
            }
        }


        /// <summary>
        /// Call when the user presses left button down on the time ruler.
        /// </summary>
        /// <param name="sender">The shapes on the time ruler.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timeruler_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isInSelectionMode == false)
            {
                // A double click on the ruler adds an entry at the five-minute time under the
                // pointer. Marking it handled stops the canvas handler from also running. The flag
                // lets the following button-up be marked handled too, so the canvas does not take
                // it as a click that opens a second add window.
                if (e.ClickCount == 2)  // Handle if mouse double-clicked.
                {
                    owner.ResetRecoveryTimer();
                    e.Handled = true;
                    isTimerulerDoubleClick = true;
                    owner.OpenApptAddWindow(TimeFromRulerClick(e.GetPosition(timelineCanvas)));
                }
            }
            else
            {
                // In selection mode a double click confirms the chosen time and leaves the mode.
                if (e.ClickCount == 2) // Handle if mouse double-clicked.
                {
                    owner.ResetRecoveryTimer();
                    e.Handled = true;
                    isTimerulerDoubleClick = true;
                    owner.TimeSelected();
                    isInSelectionMode = false;

                }
                
            }
        }

        /// <summary>
        /// Call when the user releases left button up on the time ruler.
        /// </summary>
        /// <param name="sender">The shapes on the time ruler.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timeruler_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            owner.ResetRecoveryTimer();
            // In selection mode every release on the ruler reports the time under the pointer, so
            // the chosen time follows single clicks.
            if (isInSelectionMode == true)
            {
                e.Handled = true;
                owner.TimeSelectChange(TimeFromRulerClick(e.GetPosition(timelineCanvas)));
                isLeftButtonDown = false;
            }
            else
            {
                if (isTimerulerDoubleClick == true)     // Handle if mouse left button up occured by double click.
                    e.Handled = true;
                isTimerulerDoubleClick = false; 
            }
        }

        private ToolTip timerulerToolTip;   // Tool tip on the right side of the time ruler.

        /// <summary>
        /// Call when the mouse is moving on the time ruler.
        /// </summary>
        /// <param name="sender">The shapes on the time ruler.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timeruler_MouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDown == false)
            {
                timerulerToolTip.IsOpen = true;
                timerulerToolTip.Content = ApptEditWindow.TimeToString(TimeFromRulerClick(e.GetPosition(timelineCanvas)));
            }
        }

        /// <summary>
        /// Call when the mouse leaves the time ruler.
        /// </summary>
        /// <param name="sender">The shapes on the time ruler.</param>
        /// <param name="e">Mouse event arguments that may carry useful information.</param>
        private void timeruler_MouseLeave(object sender, EventArgs e)
        {
            timerulerToolTip.IsOpen = false;
        }
        #endregion

        #region appointmentContextMenu Event Handler
        /// <summary>
        /// Call when appointment context menu item is been click
        /// </summary>
        /// <param name="sender">One of the item of the appointment context menu.</param>
        /// <param name="e">Event arguments that may carry useful information.</param>
        private void appointmentMenuEditItem_Click(object sender, RoutedEventArgs e)
        {
            owner.ResetRecoveryTimer();
            owner.OpenApptEditWindow(selectedAppointment.appointment);
        }

        /// <summary>
        /// Call when appointment context menu item that is move to task button is been click
        /// </summary>
        /// <param name="sender">move to task context menu item</param>
        /// <param name="e">Event arguments that may carry useful information.</param>
        private void appointmentMove2TaskItem_Click(object sender, RoutedEventArgs e)
        {
            if (selectedAppointment == null || selectedAppointment.appointment == null)
                return;

            owner.ResetRecoveryTimer();
            IAppointment app = selectedAppointment.appointment;

            // Add appointment to task list.
            this.owner.GetLogicControl().AddTask(app.EndTime, PriorityType.LOW, app.Title, app.Description,
                0, -1, app.Tag);

            owner.RemoveAppointment();
            // The removal can make a restore available, as after a delete.
            owner.restore_button.IsEnabled = owner.GetLogicControl().IsRestoreAppointmentEnabled();
        }

        /// <summary>
        /// Call when appointment context menu item that is delete button is been click
        /// </summary>
        /// <param name="sender">delete context menu item</param>
        /// <param name="e">Event arguments that may carry useful information.</param>
        private void appointmentMenuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            owner.ResetRecoveryTimer();
            owner.RemoveAppointment();

            // A delete can make a restore available, so the button state is read back from the
            // logic control.
            owner.restore_button.IsEnabled = owner.GetLogicControl().IsRestoreAppointmentEnabled();

            SelectedAppointment = null;
            // Set after the setter, which resets it to InnerPart.
            appointmentPointType = PointType.OuterPart;
        }
        #endregion
    }
}
