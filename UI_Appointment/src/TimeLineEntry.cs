/*
 * Draws one appointment on the day timeline as a rounded rectangle with a text block on top. It
 * uses 36 px per hour below a 13 px top margin. The width is split when appointments overlap:
 * overlapCount columns, with this entry in column overlapNumber. Paint creates both elements, so
 * ChangeWidth, ChangeOffset, AddContextMenu and GetEndTime can only run after it. GetStartTime and
 * GetEndTime turn pixel positions back into times, rounded down to five minutes. Double-clicking
 * opens the owner panel's edit window. Releasing the button with no pointer movement since the
 * press, or opening the context menu, makes this entry the timeline's selection.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using seltaRenInterface;
using seltaRenInterface.Data;
using Logic;

namespace UI_Appointment
{
    public class TimeLineEntry
    {
        public Timeline owner;
        public IAppointment appointment;

        public Rectangle appointmentRectangle;
        public TextBlock appointmentTextBlock;

        /// <summary>
        /// Top of the entry in canvas pixels before scrolling; Paint sets it and GetStartTime
        /// inverts it.
        /// </summary>
        public int appointmentOffsetY;

        /// <summary>
        /// The defaults of 1 and 0 give the entry the full width in the first column.
        /// </summary>
        public int overlapCount;
        public int overlapNumber;

        /// <summary>
        /// Set by any mouse move over the entry and cleared on each press. A button release after
        /// movement then neither selects nor marks the event handled.
        /// </summary>
        private bool isDragged;

        public TimeLineEntry(Timeline owner, IAppointment appointment)
        {
            this.owner = owner;
            this.appointment = appointment;
            this.overlapCount = 1;
            this.overlapNumber = 0;
        }

        public void ChangeWidth(int width)
        {
            // The width parameter is not read; everything comes from TimelineConstants. With
            // AppointmentRectWidth 150, overlapCount 3 and overlapNumber 2, the width is 50 and
            // the left edge is 60 + 50 * 2 = 160.
            appointmentRectangle.Width = TimelineConstants.AppointmentRectWidth / overlapCount;
            appointmentTextBlock.Width = TimelineConstants.AppointmentRectWidth / overlapCount - 10;

            // The text sits 5 px right of APPOINTMENT_RECT_LEFT_X, at 65.
            Canvas.SetLeft(appointmentRectangle, TimelineConstants.APPOINTMENT_RECT_LEFT_X + TimelineConstants.AppointmentRectWidth / overlapCount * overlapNumber);
            Canvas.SetLeft(appointmentTextBlock, 65 + TimelineConstants.AppointmentRectWidth / overlapCount * overlapNumber);
        }

        public void Paint(Canvas canvas)
        {
            int height;

            // Counts minutes from hour and minute only, so the date parts are ignored. An end of
            // 23:59 gets one more minute so the block reaches the end of the day. Blocks shorter
            // than 30 minutes are raised to 30 so they stay visible.
            height = (appointment.EndTime.Hour - appointment.StartTime.Hour) * 60 + appointment.EndTime.Minute - appointment.StartTime.Minute;
            if (appointment.EndTime.Hour == 23 && appointment.EndTime.Minute == 59)
            {
                height++;
            }
            if (height < 30) 
            {
                height = 30; 
            }

            appointmentRectangle = new Rectangle();
            appointmentRectangle.Width = TimelineConstants.AppointmentRectWidth / overlapCount;
            // 36 px per 60 minutes: 45 minutes give 27 px, and the 30-minute minimum gives 18 px.
            appointmentRectangle.Height = height * 36 / 60;
            appointmentRectangle.RadiusX = 5;
            appointmentRectangle.RadiusY = 5;
            appointmentRectangle.Stroke = Brushes.LightSteelBlue;
            appointmentRectangle.Fill = Brushes.LightSteelBlue;

            appointmentRectangle.MouseLeftButtonUp += new MouseButtonEventHandler(appointment_MouseLeftButtonUp);
            appointmentRectangle.MouseLeftButtonDown += new MouseButtonEventHandler(appointment_MouseLeftButtonDown);
            appointmentRectangle.MouseMove += new MouseEventHandler(appointment_MouseMove);

            canvas.Children.Add(appointmentRectangle);

            appointmentTextBlock = new TextBlock();
            appointmentTextBlock.Width = TimelineConstants.AppointmentRectWidth / overlapCount - 10;
            appointmentTextBlock.Height = appointmentRectangle.Height;
            appointmentTextBlock.TextWrapping = TextWrapping.Wrap;
            appointmentTextBlock.TextTrimming = TextTrimming.WordEllipsis;
            appointmentTextBlock.FontSize = 11;
            appointmentTextBlock.Text = string.Empty;
            // Non-default tags are prefixed with their mapped name in brackets.
            if (appointment.Tag != seltaRenConstant.DefaultTagID)
            {
                appointmentTextBlock.Text = "[" + LogicControlFactory.GetLogicControl().TagMapping[appointment.Tag] + "]";
            }
            if (appointment.Account == "default")
            {
                appointmentTextBlock.Text += "<my account>\n";
            }
            else if (appointment.Account == "public resource")
            {
                appointmentTextBlock.Text += "<resource>\n";
            }
            else
            {
                string accountName = appointment.Account;
                if (accountName != null && accountName.EndsWith("@gmail.com"))
                {
                    accountName = accountName.Substring(0, accountName.Length - "@gmail.com".Length);
                }
                appointmentTextBlock.Text += "<" + accountName + ">\n";
            }

            if (appointment.Title == "")
            {
                appointmentTextBlock.Text += "No title";
            }
            else
            {
                appointmentTextBlock.Text += appointment.Title;
            }

            appointmentTextBlock.MouseLeftButtonUp += new MouseButtonEventHandler(appointment_MouseLeftButtonUp);
            appointmentTextBlock.MouseLeftButtonDown += new MouseButtonEventHandler(appointment_MouseLeftButtonDown);
            appointmentTextBlock.MouseMove += new MouseEventHandler(appointment_MouseMove);

            canvas.Children.Add(appointmentTextBlock);

            // 13 px top margin plus 36 px per hour: a start at 9:30 gives 13 + 324 + 18 = 355.
            appointmentOffsetY = 13 + appointment.StartTime.Hour * 36 + (appointment.StartTime.Minute * 36 / 60);
        }

        public void ChangeOffset(int offsetX, int offsetY)
        {
            Canvas.SetLeft(appointmentRectangle, -offsetX + TimelineConstants.APPOINTMENT_RECT_LEFT_X + TimelineConstants.AppointmentRectWidth / overlapCount * overlapNumber);
            Canvas.SetTop(appointmentRectangle, -offsetY + appointmentOffsetY);
            // The text is indented 5 px inside its column, the same as in ChangeWidth.
            Canvas.SetLeft(appointmentTextBlock, -offsetX + TimelineConstants.APPOINTMENT_RECT_LEFT_X + 5 + TimelineConstants.AppointmentRectWidth / overlapCount * overlapNumber);
            Canvas.SetTop(appointmentTextBlock, -offsetY + appointmentOffsetY);
        }

        /// <summary>
        /// The opening handlers select this entry, so the shared menu's actions apply to the entry
        /// that was right-clicked.
        /// </summary>
        public void AddContextMenu(ContextMenu menu)
        {
            appointmentRectangle.ContextMenu = menu;
            appointmentTextBlock.ContextMenu = menu;
            appointmentRectangle.ContextMenuOpening += new ContextMenuEventHandler(appointment_ContextMenuOpening);
            appointmentTextBlock.ContextMenuOpening += new ContextMenuEventHandler(appointment_ContextMenuOpening);
        }

        public void GetStartTime(out int startHour, out int startMinute)
        {
            // Inverts the start offset and rounds the minute down to a multiple of five. Offset
            // 355 gives 342 * 60 / 36 = 570, that is 9:30. Offset 360 gives 578, so the hour is 9
            // and the minute is 38 - 3 = 35.
            int minute = (appointmentOffsetY - 13) * 60 / 36;
            startHour = minute / 60;
            startMinute = minute % 60 - minute % 5;
        }

        public void GetEndTime(out int endHour, out int endMinute)
        {
            // Uses the drawn height, so the 30-minute minimum applies: a 10-minute appointment
            // starting at 9:30 reports 10:00. Offset 355 plus height 18 gives 360 * 60 / 36 = 600,
            // that is 10:00.
            int minute = (appointmentOffsetY + (int)appointmentRectangle.Height - 13) * 60 / 36;
            endHour = minute / 60;
            endMinute = minute % 60 - minute % 5;
        }
        
        private void appointment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragged = false;

            if (e.ClickCount == 2)
            {
                owner.Owner.ResetRecoveryTimer();
                // Only a double-click claims the event. A single press is left for the handlers
                // further along its route.
                e.Handled = true;

                owner.Owner.OpenApptEditWindow(appointment);
            }
        }

        private void appointment_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragged)
            {
                return;
            }

            owner.Owner.ResetRecoveryTimer();
            e.Handled = true;

            owner.SelectedAppointment = this;
        }

        private void appointment_MouseMove(object sender, MouseEventArgs e)
        {
            isDragged = true;
        }

        /// <summary>
        /// Selecting here, before the menu shows, makes the menu items act on this entry.
        /// </summary>
        private void appointment_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            owner.Owner.ResetRecoveryTimer();
            owner.SelectedAppointment = this;
        }
    }
}
