/*
 * Shows one appointment as four WPF elements on a shared canvas: a rounded white background, a
 * start-end time label, the title, and a gray line naming the tag and account. Paint creates the
 * elements and must run before ChangeWidth, ChangeOffset or AddContextMenu, which all use the
 * fields it fills. Sizes come from the static widths in ListViewConstants, and positions come from
 * appointmentOffsetY minus the scroll offset passed to ChangeOffset. All four elements share the
 * same mouse handlers, so a click on any part selects the entry through the owning list, a double
 * click opens the edit window, and movement between press and release cancels the selection.
 */
using System;
using seltaRenInterface.Data;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;
using seltaRenInterface;

namespace UI_Appointment
{
    public class ListViewEntry
    {
        public ListView owner;
        /// <summary>
        /// Set by any MouseMove over the entry and cleared on button press, so at release it tells
        /// whether the pointer moved since the press.
        /// </summary>
        bool isDragged;

        public IAppointment appointment;
        public Rectangle backgroundRectangle;
        public TextBlock timeTextBlock;
        public TextBlock titleTextBlock;
        public TextBlock locationTextBlock;
        /// <summary>
        /// Vertical position of this entry inside the list content before scrolling; ChangeOffset
        /// adds it to each element's fixed top offset.
        /// </summary>
        public int appointmentOffsetY;

        public ListViewEntry(ListView owner, IAppointment appointment)
        {
            this.owner = owner;
            this.appointment = appointment;
        }

        /// <summary>
        /// paint the entry on the canvas
        /// </summary>
        /// <param name="canvas">canvas to paint the entry</param>
        public void Paint(Canvas canvas)
        {
            backgroundRectangle = new Rectangle();
            // After ListViewConstants.ChangeWidth(210) this is 65 + 135 = 200; placed at left 5 by
            // ChangeOffset, the rectangle ends at x 205, the title's right edge.
            backgroundRectangle.Width = ListViewConstants.TIME_TEXT_WIDTH + ListViewConstants.TitleTextWidth;
            // Starting at the title's top of 3, the rectangle spans 3 to 33, inside the 36 pixels
            // between entries.
            backgroundRectangle.Height = 30;
            backgroundRectangle.RadiusX = 3;
            backgroundRectangle.RadiusY = 3;
            backgroundRectangle.Fill = Brushes.White;
            backgroundRectangle.Stroke = Brushes.White;
            // Every element gets the same three handlers, so the entry behaves as one clickable
            // area whichever part is hit.
            backgroundRectangle.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonDown);
            backgroundRectangle.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonUp);
            backgroundRectangle.MouseMove += new System.Windows.Input.MouseEventHandler(entry_MouseMove);
            canvas.Children.Add(backgroundRectangle);

            timeTextBlock = new TextBlock();
            timeTextBlock.Width = ListViewConstants.TIME_TEXT_WIDTH;
            timeTextBlock.Height = ListViewConstants.TIME_TEXT_HEIGHT;
            timeTextBlock.FontSize = ListViewConstants.TIME_TEXT_FONT_SIZE;
            timeTextBlock.Text = this.TimeToString(appointment.StartTime, appointment.EndTime);
            timeTextBlock.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonDown);
            timeTextBlock.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonUp);
            timeTextBlock.MouseMove += new System.Windows.Input.MouseEventHandler(entry_MouseMove);
            canvas.Children.Add(timeTextBlock);

            titleTextBlock = new TextBlock();
            titleTextBlock.Width = ListViewConstants.TitleTextWidth;
            titleTextBlock.Height = ListViewConstants.TITLE_TEXT_HEIGHT;
            titleTextBlock.FontSize = ListViewConstants.TITLE_TEXT_FONT_SIZE;
            titleTextBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
            titleTextBlock.TextTrimming = System.Windows.TextTrimming.WordEllipsis;
            // Only the exact empty string gets the placeholder, matching TitleStringConverter; a
            // null title is assigned as it is.
            if (appointment.Title == "")
            {
                titleTextBlock.Text = "No title";
            }
            else
            {
                titleTextBlock.Text = appointment.Title;
            }

            titleTextBlock.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonDown);
            titleTextBlock.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonUp);
            titleTextBlock.MouseMove += new System.Windows.Input.MouseEventHandler(entry_MouseMove);
            canvas.Children.Add(titleTextBlock);

            locationTextBlock = new TextBlock();
            locationTextBlock.Width = ListViewConstants.LocationTextWidth; ;
            locationTextBlock.Height = ListViewConstants.LOCATION_TEXT_HEIGHT;
            locationTextBlock.FontSize = ListViewConstants.LOCATION_TEXT_FONT_SIZE;
            locationTextBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
            locationTextBlock.TextTrimming = System.Windows.TextTrimming.WordEllipsis;
            locationTextBlock.Foreground = Brushes.Gray;
            // The gray line is built only from tag and account; the tag's display name comes from
            // the logic layer's TagMapping and is shown in brackets.
            if (appointment.Tag != seltaRenConstant.DefaultTagID)
            {
                locationTextBlock.Text = "[" + Logic.LogicControlFactory.GetLogicControl().TagMapping[appointment.Tag] + "]";
            }
            // Two special account values get fixed labels; any other account is shown in angle
            // brackets.
            if (appointment.Account == "default")
            {
                locationTextBlock.Text += "<my account>";
            }
            else if (appointment.Account == "public resource")
            {
                locationTextBlock.Text += "<resource>";
            }
            else
            {
                string account = appointment.Account;
                if (account != null && account.EndsWith("@gmail.com"))
                {
                    account = account.Substring(0, account.Length - "@gmail.com".Length);
                }
                locationTextBlock.Text += "<" + account + ">";
            }
            locationTextBlock.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonDown);
            locationTextBlock.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(entry_MouseLeftButtonUp);
            locationTextBlock.MouseMove += new System.Windows.Input.MouseEventHandler(entry_MouseMove);
            canvas.Children.Add(locationTextBlock);
        }

        /// <summary>
        /// while the view is changed, set the width for each entry
        /// </summary>
        /// <param name="width">new width</param>
        public void ChangeWidth(int width)
        {
            // Reads the widths already stored by ListViewConstants.ChangeWidth, which must run
            // first; only widths change here, and positions stay as ChangeOffset last set them.
            this.backgroundRectangle.Width = ListViewConstants.TIME_TEXT_WIDTH + ListViewConstants.TitleTextWidth;
            this.titleTextBlock.Width = ListViewConstants.TitleTextWidth;
            this.locationTextBlock.Width = ListViewConstants.LocationTextWidth;

        }

        /// <summary>
        /// while the view is moved, update the location
        /// </summary>
        /// <param name="offsetX">offset in x coordinate</param>
        /// <param name="offsetY">offset in y coordinate</param>
        public void ChangeOffset(int offsetX, int offsetY)
        {
            // Each element's top is the entry's position plus its fixed offset minus the scroll
            // offset; e.g. appointmentOffsetY 72 and offsetY 20 put the title at 72 + 3 - 20 = 55.
            Canvas.SetTop(this.backgroundRectangle, -offsetY + appointmentOffsetY + ListViewConstants.TITLE_TEXT_TOP_Y);
            // The background starts 3 pixels left of the time text, at x 5 before horizontal
            // scrolling.
            Canvas.SetLeft(this.backgroundRectangle, -offsetX + ListViewConstants.TIME_TEXT_LEFT_X - 3);

            Canvas.SetTop(this.timeTextBlock, -offsetY + appointmentOffsetY + ListViewConstants.TIME_TEXT_TOP_Y);
            Canvas.SetLeft(this.timeTextBlock, -offsetX + ListViewConstants.TIME_TEXT_LEFT_X);

            Canvas.SetTop(this.titleTextBlock, -offsetY + appointmentOffsetY + ListViewConstants.TITLE_TEXT_TOP_Y);
            Canvas.SetLeft(this.titleTextBlock, -offsetX + ListViewConstants.TITLE_TEXT_LEFT_X);

            Canvas.SetTop(this.locationTextBlock, -offsetY + appointmentOffsetY + ListViewConstants.LOCATION_TEXT_TOP_Y);
            Canvas.SetLeft(this.locationTextBlock, -offsetX + ListViewConstants.LOCATION_TEXT_LEFT_X);
        }

        /// <summary>
        /// add context menu for each entry
        /// </summary>
        /// <param name="menu">context menu</param>
        public void AddContextMenu(ContextMenu menu)
        {
            // One menu instance is shared by all four elements, so right-clicking any part of the
            // entry opens it.
            backgroundRectangle.ContextMenu = menu;
            timeTextBlock.ContextMenu = menu;
            titleTextBlock.ContextMenu = menu;
            locationTextBlock.ContextMenu = menu;

            // The opening handler makes this entry the list's selected appointment before the menu
            // shows.
            backgroundRectangle.ContextMenuOpening += appointment_ContextMenuOpening;
            timeTextBlock.ContextMenuOpening += appointment_ContextMenuOpening;
            titleTextBlock.ContextMenuOpening += appointment_ContextMenuOpening;
            locationTextBlock.ContextMenuOpening += appointment_ContextMenuOpening;
        }

        /// <summary>
        /// convert DateTime to string
        /// </summary>
        /// <param name="startTime">starttime of appointment</param>
        /// <param name="endTime">endtime of appointment</param>
        /// <returns>string</returns>
        private String TimeToString(DateTime startTime, DateTime endTime)
        {
            // Builds zero-padded 24-hour "HH:mm-HH:mm" text and ignores the dates, e.g. 9:05 to
            // 14:30 gives "09:05-14:30".
            string result = "";
            if (startTime.Hour < 10)
            {
                result += "0";
            }
            result += startTime.Hour.ToString();
            result += ":";
            if (startTime.Minute < 10)
            {
                result += "0";
            }
            result += startTime.Minute.ToString();
            result += "-";
            if (endTime.Hour < 10)
            {
                result += "0";
            }
            result += endTime.Hour.ToString();
            result += ":";
            if (endTime.Minute < 10)
            {
                result += "0";
            }
            result += endTime.Minute.ToString();
            return result;
        }

        private void entry_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.isDragged = false;
            // A double click opens the edit window and marks the event handled; the recovery timer
            // is reset first, as in every user-action handler here.
            if (e.ClickCount == 2)
            {
                owner.Owner.ResetRecoveryTimer();
                e.Handled = true;
                owner.Owner.OpenApptEditWindow(this.appointment);
            }

        }

        private void entry_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any movement since the press suppresses selection, so dragging across an entry does
            // not change the selected appointment.
            if (this.isDragged)
            {
                return;
            }
            owner.Owner.ResetRecoveryTimer();
            e.Handled = true;

            // Assigning SelectedAppointment on the owning list is how a single click selects;
            // marking the event handled stops further routing of it.
            this.owner.SelectedAppointment = this;
        }

        private void entry_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Fires for hovering as well as dragging, but the next press clears the flag, so only
            // movement after a press counts.
            isDragged = true;
        }

        private void appointment_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Right-clicking selects the entry without a left click first.
            owner.Owner.ResetRecoveryTimer();
            this.owner.SelectedAppointment = this;
        }
    }
}
