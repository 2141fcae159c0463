/*
 * Shows a day's appointments as a vertically scrollable list on a canvas, one row per entry, with
 * a "Double Click to Add" prompt in the row after the last entry. SetAppointments wraps each
 * IAppointment in a ListViewEntry, sorts the entries, gives each a row offset and calls Paint.
 * Paint rebuilds the whole canvas and then sets OffsetX and OffsetY to position every element.
 * Dragging and the mouse wheel change OffsetY within the scroll bounds that Paint and ChangeHeight
 * compute. The selected entry is held here; changing it repaints the highlight and passes the
 * appointment to the owning panel, whose methods the context menu items call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using seltaRenInterface.Data;
using seltaRenInterface;

namespace UI_Appointment
{
    public partial class ListView : UserControl
    {
        /// <summary>
        /// Panel that receives every callback from this list: recovery-timer resets, the add and
        /// edit windows, removal and the restore button.
        /// </summary>
        private AppointmentPanel owner;
        public AppointmentPanel Owner 
        {
            get { return this.owner; }
        }
        /// <summary>
        /// Kept sorted by ListViewEntryCompare; the entry at index i sits at row offset i *
        /// ENTRY_HEIGHT.
        /// </summary>
        private List<ListViewEntry> appointments;

        /// <summary>
        /// One menu instance is shared by every entry that gets a context menu, so its click
        /// handlers act on the current selection rather than on a particular entry.
        /// </summary>
        private ContextMenu appointmentContextMenu;
        private MenuItem appointmentMenuEditItem;
        private MenuItem appointmentMenuDeleteItem;
        private MenuItem appointmentMenuMove2TaskItem;

        private int offsetX;
        public int OffsetX
        {
            get { return this.offsetX; }
            set
            {
                // No clamping here; callers compare against the scroll bounds themselves. Moving
                // the pointer with the button held may leave the value outside them until release.
                offsetX = value;
                OffsetChanged();
            }
        }
        private int offsetY;
        public int OffsetY
        {
            get { return this.offsetY; }
            set
            {
                offsetY = value;
                // Reaches OffsetChanged, which needs separateLines and addApptTextBlock, so this
                // must not be set before the first Paint.
                OffsetChanged();
            }
        }

        private ListViewEntry selectedAppointment;
        public ListViewEntry SelectedAppointment
        {
            get { return this.selectedAppointment; }
            set
            {
                // PaintSelection and the owner update both read this field, so it has to be
                // assigned first.
                selectedAppointment = value;
                SelectedAppointmentChanged();
                // Clears the pressed state, so later pointer moves do not scroll the list until
                // the next button press.
                isLeftButtonDown = false;
            }
        }

        public IAppointment SelectedIAppointment 
        {
            get
            {
                if (selectedAppointment == null)
                {
                    return null;
                }
                return selectedAppointment.appointment;
            }
        }

        /// <summary>
        /// Dotted row separators. Paint makes 20 more than there are entries, so the lines continue
        /// through the empty area below the last row.
        /// </summary>
        private Rectangle[] separateLines;
        private TextBlock addApptTextBlock;

        /// <summary>
        /// Scroll bounds for OffsetY, recomputed by Paint and ChangeHeight.
        /// </summary>
        private int minOffsetY;
        private int maxOffsetY;

        /// <summary>
        /// Set by MouseMove while the button is held. On release it decides between snapping back
        /// into bounds and clearing the selection.
        /// </summary>
        private bool isDragged;
        /// <summary>
        /// Last pointer position seen during a drag; each move scrolls by the distance from this
        /// point.
        /// </summary>
        private Point dragPos;
        private bool isLeftButtonDown;

        public ListView(AppointmentPanel owner)
        {
            InitializeComponent();

            this.owner = owner;
            appointments = new List<ListViewEntry>();

            offsetX = 0;
            offsetY = 0;

            // Sets the shared widths, such as SeparateLineWidth, before the first Paint.
            ListViewConstants.ChangeWidth(ListViewConstants.CANVAS_WIDTH);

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
            appointmentMenuMove2TaskItem.Header = "Move2Task";
            appointmentMenuMove2TaskItem.Click += new RoutedEventHandler(appointmentMove2TaskItem_Click);
            appointmentContextMenu.Items.Add(appointmentMenuMove2TaskItem);
        }

        public void Paint()
        {
            // backgroundRectangle and outlineRectangle come from the XAML. Re-adding the
            // background first and the outline last keeps them behind and in front of all other
            // children, because canvas children draw in the order they were added.
            listViewCanvas.Children.Clear();
            listViewCanvas.Children.Add(backgroundRectangle);

            // Twenty extra lines cover the space below the entries. Their positions begin three
            // rows above the first entry, so lines also show when a drag pulls the list past its
            // top.
            separateLines = new Rectangle[appointments.Count + 20];
            for (int i = 0; i < separateLines.Length; i++)
            {
                separateLines[i] = new Rectangle();
                separateLines[i].Width = ListViewConstants.SeparateLineWidth;
                separateLines[i].Height = 1;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Brushes.Gray.Color;
                brush.Opacity = 0.7;
                separateLines[i].Stroke = brush;
                separateLines[i].Fill = brush;
                // A dash of 1 followed by a gap of 2 makes the separator dotted.
                separateLines[i].StrokeDashArray.Add(1);
                separateLines[i].StrokeDashArray.Add(2);
                listViewCanvas.Children.Add(separateLines[i]);
            }

            for (int i = 0; i < appointments.Count; i++)
            {
                appointments[i].Paint(listViewCanvas);
                // add context menu only if appointment's account is "default"
                if (appointments[i].appointment.Account == "default")  
                {
                    appointments[i].AddContextMenu(appointmentContextMenu);
                }
            }

            // Placed by OffsetChanged in the row right after the last entry. That is the band in
            // which a double-click opens the add window.
            addApptTextBlock = new TextBlock();
            addApptTextBlock.Width = 190;
            addApptTextBlock.Height = 50;
            addApptTextBlock.FontSize = 15;
            addApptTextBlock.Text = "Double Click to Add";
            addApptTextBlock.Foreground = Brushes.LightGray;
            listViewCanvas.Children.Add(addApptTextBlock);

            listViewCanvas.Children.Add(outlineRectangle);

            minOffsetY = 0;
            // The "+ 1" counts the prompt row. With an entry height of 40 and a height of 200,
            // five entries give 6 * 40 - 200 = 40. An empty list or a short list goes below zero
            // and is floored to 0, so it cannot scroll.
            maxOffsetY = (appointments.Count + 1) * ListViewConstants.ENTRY_HEIGHT - (int)this.Height;
            if (maxOffsetY < 0) { maxOffsetY = 0; }

            // Setting through the properties positions every element. This needs separateLines and
            // addApptTextBlock, which exist only after the steps above.
            OffsetX = 0;
            OffsetY = 0;
        }

        /// <summary>
        /// Discards the old entries. Sorting must come before the row offsets are assigned, because
        /// each offset comes from the entry's sorted index.
        /// </summary>
        public void SetAppointments(List<IAppointment> appointments)
        {
            this.appointments.Clear();
            for (int i = 0; i < appointments.Count; i++)
            {
                this.appointments.Add(new ListViewEntry(this, appointments[i]));
            }
            this.appointments.Sort(ListViewEntryCompare);

            for (int i = 0; i < appointments.Count; i++)
            {
                this.appointments[i].appointmentOffsetY = i * ListViewConstants.ENTRY_HEIGHT;
            }

            Paint();
        }

        /// <summary>
        /// Orders null entries first, then by earlier start time. Entries with equal starts are
        /// ordered by duration, and the negation puts the longer one first: two appointments at
        /// 9:00 lasting 2 h and 30 min list the 2 h one first.
        /// </summary>
        private int ListViewEntryCompare(ListViewEntry entry1, ListViewEntry entry2)
        {
            if (entry1 == null)
            {
                if (entry2 == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }

            if (entry2 == null)
            {
                return 1;
            }

            int compareResult;
            compareResult = entry1.appointment.StartTime.CompareTo(entry2.appointment.StartTime);
            if (compareResult == 0)
            {
                TimeSpan duration1 = entry1.appointment.EndTime.Subtract(entry1.appointment.StartTime);
                TimeSpan duration2 = entry2.appointment.EndTime.Subtract(entry2.appointment.StartTime);
                compareResult = -duration1.CompareTo(duration2);
            }

            return compareResult;
        }

        /// <summary>
        /// Matches entries by IAppointment reference and not by field values, then colours the
        /// match light blue and all others white.
        /// </summary>
        private void PaintSelection()
        {
            for (int i = 0; i < appointments.Count; i++)
            {
                if (appointments[i].appointment == SelectedIAppointment)
                {
                    appointments[i].backgroundRectangle.Fill = Brushes.LightSkyBlue;
                    appointments[i].backgroundRectangle.Stroke = Brushes.LightSkyBlue;
                }
                else
                {
                    appointments[i].backgroundRectangle.Fill = Brushes.White;
                    appointments[i].backgroundRectangle.Stroke = Brushes.White;
                }
            }
        }

        /// <summary>
        /// The owner receives null when nothing is selected, so its edit window can show nothing.
        /// </summary>
        private void SelectedAppointmentChanged()
        {
            PaintSelection();

            if (selectedAppointment == null)
            {
                owner.UpdateApptEditWindow(null);
            }
            else
            {
                owner.UpdateApptEditWindow(selectedAppointment.appointment);
            }
        }

        /// <summary>
        /// Separator i goes to (i - 3) * ENTRY_HEIGHT - offsetY, so separator 3 sits at the top of
        /// the first row. The prompt sits 10 px below the top of the row after the last entry. Each
        /// entry positions itself through ChangeOffset.
        /// </summary>
        private void OffsetChanged()
        {
            for (int i = 0; i < separateLines.Length; i++)
            {
                Canvas.SetTop(separateLines[i], -offsetY + (i - 3) * ListViewConstants.ENTRY_HEIGHT);
                Canvas.SetLeft(separateLines[i], -offsetX);
            }

            Canvas.SetTop(addApptTextBlock, -offsetY + appointments.Count * ListViewConstants.ENTRY_HEIGHT + 10);
            Canvas.SetLeft(addApptTextBlock, -offsetX + (this.Width - 210) / 2 + 40);

            for (int i = 0; i < appointments.Count; i++)
            {
                appointments[i].ChangeOffset(offsetX, offsetY);
            }
        }

        /// <summary>
        /// A new height changes maxOffsetY. Clamping through the property moves the elements at
        /// once, so a list that has shrunk below the current offset snaps back into view.
        /// </summary>
        public void ChangeHeight(int height)
        {
            this.Height = height;

            minOffsetY = 0;
            maxOffsetY = (appointments.Count + 1) * ListViewConstants.ENTRY_HEIGHT - (int)this.Height;
            if (maxOffsetY < 0) { maxOffsetY = 0; }

            backgroundRectangle.Height = this.Height;
            outlineRectangle.Height = this.Height;

            if (OffsetY < minOffsetY)
            {
                OffsetY = minOffsetY;
            }
            else if (OffsetY > maxOffsetY)
            {
                OffsetY = maxOffsetY;
            }
        }

        /// <summary>
        /// Needs a prior Paint, because it resizes separateLines and moves addApptTextBlock.
        /// ListViewConstants is updated before the separators read SeparateLineWidth.
        /// </summary>
        public void ChangeWidth(int width)
        {
            this.Width = width;
            backgroundRectangle.Width = width;
            outlineRectangle.Width = width;

            ListViewConstants.ChangeWidth(width);

            for (int i = 0; i < separateLines.Length; i++)
            {
                separateLines[i].Width = ListViewConstants.SeparateLineWidth;
            }

            for (int i = 0; i < appointments.Count; i++)
            {
                appointments[i].ChangeWidth(width);
            }

            Canvas.SetLeft(addApptTextBlock, 40 + (width - 210) / 2);
        }

        /// <summary>
        /// Matches by reference. If the appointment is not in the list, the selection stays
        /// unchanged.
        /// </summary>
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
        /// Marking the event handled keeps it from being routed further.
        /// </summary>
        private void listViewCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            owner.ResetRecoveryTimer();
            e.Handled = true;

            if (e.ClickCount == 2)
            {
                Point point = e.GetPosition(listViewCanvas);
                // Only double-clicks inside the prompt row count, so double-clicking on an entry
                // or on empty space below the prompt adds nothing.
                if (point.Y >= -offsetY + appointments.Count * ListViewConstants.ENTRY_HEIGHT &&
                    point.Y <= -offsetY + (appointments.Count + 1) * ListViewConstants.ENTRY_HEIGHT)
                {
                    // The start is the owner's selected date and time, cut to the whole hour and
                    // moved one hour ahead unless it is 23:00, so the result stays on the same
                    // day. For example, 14:35 gives 15:00 and 23:10 gives 23:00.
                    DateTime startTime = new DateTime(
                           owner.SelectedDate.Year, owner.SelectedDate.Month, owner.SelectedDate.Day,
                           owner.SelectedDate.Hour, 0, 0);
                    if (startTime.Hour != 23)
                    {
                        startTime = startTime.AddHours(1);
                    }
                    owner.OpenApptAddWindow(startTime);
                }
            }
            else
            {
                // A single press only starts drag tracking. Whether it becomes a scroll or a
                // deselect is decided in MouseMove and MouseLeftButtonUp.
                isLeftButtonDown = true;
                isDragged = false;
                dragPos = e.GetPosition(listViewCanvas);
            }
        }

        private void listViewCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            owner.ResetRecoveryTimer();
            e.Handled = true;
            isLeftButtonDown = false;

            // After a drag, an offset pulled beyond the bounds snaps back. A click without
            // movement on the canvas clears the selection instead.
            if (isDragged)
            {
                if (OffsetY < minOffsetY)
                {
                    OffsetY = minOffsetY;
                }
                else if (OffsetY > maxOffsetY)
                {
                    OffsetY = maxOffsetY;
                }
            }
            else
            {
                SelectedAppointment = null;
            }
        }

        private void listViewCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            // Moves without a button press are ignored, apart from being marked handled.
            if (isLeftButtonDown)
            {
                owner.ResetRecoveryTimer();
                isDragged = true;
                Point newPoint = e.GetPosition(listViewCanvas);

                // Beyond the bounds the list follows the pointer at half speed, which gives a
                // rubber-band feel. Inside the bounds it follows 1:1. The cast comes before the
                // division, so a 1 px move outside the bounds scrolls by 0, and a 20 px downward
                // move scrolls by 10 instead of 20.
                if (OffsetY < minOffsetY || OffsetY > maxOffsetY)
                {
                    OffsetY -= (int)(newPoint.Y - dragPos.Y) / 2;
                }
                else
                {
                    OffsetY -= (int)(newPoint.Y - dragPos.Y);
                }

                // Scrolling is measured from the last move, not from the first press.
                dragPos = newPoint;
            }
        }

        /// <summary>
        /// Leaving the canvas ends the press without a button-up event, so the offset is clamped
        /// here instead.
        /// </summary>
        private void listViewCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            isLeftButtonDown = false;
            if (OffsetY < minOffsetY)
            {
                OffsetY = minOffsetY;
            }
            else if (OffsetY > maxOffsetY)
            {
                OffsetY = maxOffsetY;
            }
        }

        private void listViewCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            owner.ResetRecoveryTimer();
            e.Handled = true;

            // The offset is clamped right away, so wheel scrolling never overshoots. A standard
            // notch of 120 moves the list 24 px.
            OffsetY -= e.Delta / 5;
            if (OffsetY < minOffsetY)
            {
                OffsetY = minOffsetY;
            }
            else if (OffsetY > maxOffsetY)
            {
                OffsetY = maxOffsetY;
            }
        }

        private void appointmentMenuEditItem_Click(object sender, RoutedEventArgs e)
        {
            owner.ResetRecoveryTimer();
            // Acts on the current selection.
            owner.OpenApptEditWindow(selectedAppointment.appointment);
             
        }

        private void appointmentMenuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            owner.ResetRecoveryTimer();
            // The owner removes the appointment without receiving it here. Restore may become
            // possible afterwards, so the button is refreshed.
            owner.RemoveAppointment();
            
            owner.restore_button.IsEnabled = owner.GetLogicControl().IsRestoreAppointmentEnabled();

        }

        
        private void appointmentMove2TaskItem_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection there is nothing to convert, and the recovery timer is left
            // alone.
            if (selectedAppointment == null || (selectedAppointment.appointment == null))
            {
                return;
            }
            owner.ResetRecoveryTimer();
            // The appointment is held locally so its fields stay available for AddTask before the
            // owner removes it.
            IAppointment appointment = selectedAppointment.appointment;

            // add the task
            owner.GetLogicControl().AddTask(appointment.EndTime,
                                            seltaRenInterface.PriorityType.NORMAL,
                                            appointment.Title,
                                            appointment.Description,
                                            0,
                                            -1,
                                            appointment.Tag);

            // remove the appointment
            owner.RemoveAppointment();
            // The removal can make a restore available, as after a delete.
            owner.restore_button.IsEnabled = owner.GetLogicControl().IsRestoreAppointmentEnabled();
        }
    }
}
