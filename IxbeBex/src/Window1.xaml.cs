/*
 * Builds the main window as a vertical stack of a task panel, an appointment panel and a notepad,
 * separated by drag thumbs, and keeps the window's size and position in step as those thumbs are
 * dragged. The thumb handlers resize a panel and never set the window height themselves. The stack
 * panel's SizeChanged handler then copies the new height plus margins onto the window, and it
 * takes height back from the tallest section when the window passes MaxHeight. The horizontal drag
 * handlers set width through the appointment panel. The last width is read from the logic layer's
 * metadata at construction and written back on closing. Minimizing hides the window behind a tray
 * icon; clicking the icon, its Open item or any activation brings the window back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

using System.Runtime.InteropServices;
using System.Windows.Interop;
using UI_Task;
using UI_Appointment;
using UI_Notepad;
using LiferInterface;
using Logic;

using System.Windows.Forms;

using UI_Sync;

namespace IxbeBex
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Win32 calls used in Window_Loaded to read and rewrite the window style bits, which WPF
        /// does not expose.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private const int GWL_STYLE = -16; // GWL_STYLE is an index value
        private const int WS_MAXIMIZEBOX = 0x00010000; // Maximize box style bit

        private TaskPanel taskPanel;
        private AppointmentPanel appPanel;
        private Notepad notepad;
        private NotifyIcon mNotifyIcon;
        /// <summary>
        /// Window state that is reapplied whenever the window returns from the tray or is
        /// activated.
        /// </summary>
        private System.Windows.WindowState mStoredWindowState = System.Windows.WindowState.Normal;

        public Window1()
        {
            InitializeComponent();            

            // Create the on-top thumb.
            Thumb onTopThumb = new Thumb();
            onTopThumb.Style = Resources["HorizontalThumbStyle"] as Style;
            onTopThumb.DragDelta += new DragDeltaEventHandler(onTopThumbDragDelta);
            // Children are added in display order from top to bottom: thumb, task panel, thumb,
            // appointment panel, thumb, notepad, thumb. Each drag handler resizes the sections
            // next to its own thumb.
            mainWindowStackPanel.Children.Add(onTopThumb);


            // Create the TaskPanel.
            taskPanel = new TaskPanel();
            taskPanel.Name = "TaskPanel";
            mainWindowStackPanel.Children.Add(taskPanel);
            // ResourceDictionary.Add throws if the key already exists, so a second Window1 in the
            // same application would fail here.
            App.Current.Resources.Add("TaskPanel", taskPanel);


            // Create the upper thumb that merges with the lower thumb to form the middle thumb.
            Thumb upperThumb = new Thumb();
            upperThumb.Style = Resources["HorizontalThumbStyle"] as Style;
            upperThumb.DragDelta += new DragDeltaEventHandler(onUpperThumbDragDelta);
            mainWindowStackPanel.Children.Add(upperThumb);
            
            // Create the AppointmentPanel.
            appPanel = new AppointmentPanel();
            mainWindowStackPanel.Children.Add(appPanel);


            // Create the lower thumb that merges with the upper thumb to form the middle thumb.
            Thumb lowerThumb = new Thumb();
            lowerThumb.Style = Resources["HorizontalThumbStyle"] as Style;
            lowerThumb.DragDelta += new DragDeltaEventHandler(onLowerThumbDragDelta);
            mainWindowStackPanel.Children.Add(lowerThumb);
            
            // Create the Notepad.
            notepad = new Notepad();
            mainWindowStackPanel.Children.Add(notepad);


            // Create the on-bottom thumb.
            Thumb onBottomThumb = new Thumb();
            onBottomThumb.Style = Resources["HorizontalThumbStyle"] as Style;
            onBottomThumb.DragDelta += new DragDeltaEventHandler(onBottomThumbDragDelta);
            mainWindowStackPanel.Children.Add(onBottomThumb);

            // Restore the saved width.
            String initialWidth = LogicControlFactory.GetLogicControl().GetMetaData("Window Width");
            // An empty value means no width has been saved yet, so the width from XAML stays.
            if(!initialWidth.Equals(string.Empty))
            {
                this.Width = Double.Parse(initialWidth);
                // The appointment panel fills the window width minus the stack panel's left and
                // right margins, the same sum the horizontal drag handlers keep in step.
                appPanel.ChangeWidth((int)(this.Width - mainWindowStackPanel.Margin.Left - mainWindowStackPanel.Margin.Right));
            }


            // Subscribed only after the saved width is applied; from here on every change in panel
            // height resizes the window through this handler.
            mainWindowStackPanel.SizeChanged += new SizeChangedEventHandler(OnMainWindowStackPanelSizeChanged);
            
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            // The height may use the whole maximized primary screen height, but the width may use
            // at most a third of the screen width; the drag handlers clamp against these limits.
            this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth / 3.0;

            mNotifyIcon = new NotifyIcon();
            mNotifyIcon.BalloonTipText = "FOCUS.Lifer has been minimized.\nClick the tray icon to show.";
            mNotifyIcon.BalloonTipTitle = "IxbeBex";
            mNotifyIcon.Text = "IxbeBex";
            // The icon file is looked up beside the program, whatever the working directory.
            mNotifyIcon.Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blue.ico"));
            mNotifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.mNotifyIcon_MouseClick);
            System.Windows.Forms.MenuItem[] children = new System.Windows.Forms.MenuItem[2];
            children[0] = new System.Windows.Forms.MenuItem();
            children[0].Text = "Open";
            children[0].Click += new EventHandler(mNotifyIcon_OpenClick);
            children[1] = new System.Windows.Forms.MenuItem();
            children[1].Text = "Exit";
            children[1].Click += new EventHandler(mNotifyIcon_ExitClick);
            mNotifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(children);
        }

        private void MouseLeftDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window with the mouse while the left button stays down, so it
            // must be called from a left-button-down handler.
            DragMove();
        }

        System.Windows.Input.Cursor cursorBeforeResize;

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is opened in code rather than by right-click, so its target and placement
            // are set first to drop it below the button.
            InfoButton.ContextMenu.PlacementTarget = InfoButton;
            InfoButton.ContextMenu.Placement = PlacementMode.Bottom;

            System.Windows.Controls.ContextMenuService.SetPlacement(InfoButton, PlacementMode.Bottom);
            InfoButton.ContextMenu.IsOpen = true;
        }

        private void MinButton_Click(object sender, RoutedEventArgs e) // To tray instead of minimize
        {
            // Minimizes and hides the window so it leaves the taskbar, then shows the tray icon
            // with its balloon; the tray handlers and OnActivated reverse this.
            this.WindowState = System.Windows.WindowState.Minimized;
            this.Hide();
            if (mNotifyIcon != null)
            {
                mNotifyIcon.Visible = true;
                mNotifyIcon.ShowBalloonTip(30);
            }
        }

        private void ShutDown(object sender, RoutedEventArgs e) // Exit item of the "i" button menu.
        {
            mNotifyIcon.Visible = false;
            System.Windows.Application.Current.Shutdown();
        }

        // Show about dialog.
        private void ShowAboutDialog(object sender, RoutedEventArgs e)
        {
            Window dialog = new AboutDialog();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        // Sync To Server.
        private void SyncToServer(object sender, RoutedEventArgs e)
        {
            Window dialog = new UI_Sync.SyncDialog(-1);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        // Sync From Server.
        private void SyncFromServer(object sender, RoutedEventArgs e)
        {
            Window dialog = new UI_Sync.SyncDialog(1);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        // Keep it always on top.
        private void AlwaysOnTopButton_Click(object sender, RoutedEventArgs e)
        {
            if (AlwaysOnTopButton.IsChecked)
            {
                Topmost = true;
                return;
            }
            Topmost = false;
        }

        // Main window location changed.
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            appPanel.MainWindowLocationChanged();
        }

        // Show options dialog
        private void OpenOptions(object sender, RoutedEventArgs e)
        {
            OptionDialog dialog = new OptionDialog();
            dialog.ShowDialog();
        }
        
        // Show window when the tray icon is left-click.
        private void mNotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                mNotifyIcon.Visible = false;
                this.Show();
                // Right-clicks are ignored here, because the right button opens the icon's context
                // menu instead.
                WindowState = mStoredWindowState;
            }
        }

        // Show window when "Open" from tray icon is clicked.
        private void mNotifyIcon_OpenClick(object sender, System.EventArgs e)
        {
            mNotifyIcon.Visible = false;
            Show();
            WindowState = mStoredWindowState;
        }

        // Exit application when tray menu "Exit" is clicked.
        private void mNotifyIcon_ExitClick(object sender, System.EventArgs e)
        {
            mNotifyIcon.Visible = false;
            System.Windows.Application.Current.Shutdown();
        }



        // The thumb on top of the TaskPanel.
        private void onTopThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Moves of under one pixel are swallowed so that small jitters cause no resize; every
            // other drag handler starts with the same guard.
            if (Math.Abs(e.VerticalChange) < 1)
            {
                e.Handled = true;
                return;
            }

            if (e.VerticalChange < 0)
            {
                // Dragging up grows the task panel and raises Top by the same amount, so the
                // bottom edge stays put. The growth is capped at the room left under MaxHeight.
                // Example: Height 700, MaxHeight 750 and change -80 give Math.Max(-50, -80) = -50,
                // so the panel gains 50 and Top rises 50.
                double deltaHeight = Math.Max(this.Height - this.MaxHeight, e.VerticalChange);
                taskPanel.Height -= deltaHeight;
                this.Top += deltaHeight;
            }
            else
            {
                // Dragging down takes height from the first section still above its floor, in this
                // order: the task panel (MinHeight), the appointment panel (123), then the
                // notepad. deltaHeight records how much was actually removed.
                double deltaHeight = 0;
                if (taskPanel.Height > taskPanel.MinHeight)
                {
                    deltaHeight = taskPanel.Height;
                    taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height - e.VerticalChange);
                    deltaHeight -= taskPanel.Height;
                }
                else if (appPanel.Height > 123)
                {
                    deltaHeight = appPanel.Height;
                    // Example: an appointment height of 150 with a change of 40 asks for
                    // Math.Max(123, 110) = 123, a cut of 27 rather than 40.
                    appPanel.ChangeHeight(Math.Max(123, (int)(appPanel.Height - e.VerticalChange)));
                    deltaHeight -= appPanel.Height;
                }
                else
                {
                    deltaHeight = notepad.ActualHeight;
                    // SetHeight's return value is taken as the notepad's resulting height, so
                    // deltaHeight is what the notepad really gave up, which may be less than was
                    // asked.
                    deltaHeight -= notepad.SetHeight(notepad.ActualHeight - e.VerticalChange);
                }

                // Moving Top down by the removed height keeps the bottom edge fixed while the
                // window shrinks through the SizeChanged handler.
                this.Top += deltaHeight;
            }
        
            e.Handled = true;
        }

        // The thumb that merges with the thumb below the AppointmentPanel.
        private void onUpperThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Math.Abs(e.VerticalChange) < 1)
            {
                e.Handled = true;
                return;
            }

            // Through this thumb the task and appointment panels trade height, and their sum
            // totalHeight stays the same while the appointment panel can give height up.
            double totalHeight = appPanel.Height + taskPanel.Height;

            if (e.VerticalChange > 0)
            {
                if (appPanel.Height > 123)
                {
                    appPanel.ChangeHeight(Math.Max(123, (int)(appPanel.Height - e.VerticalChange)));
                    // Example: appointment 200, task 150 and change 30 give an appointment height
                    // of 170 and a task height of 350 - 170 = 180.
                    taskPanel.Height = totalHeight - appPanel.Height;
                }
                else
                {
                    double desiredHeight = notepad.ActualHeight - e.VerticalChange;
                    // With the appointment panel at 123, the task panel grows by the whole change
                    // and the notepad is asked to give that height up. The drag stops only if the
                    // notepad cannot shrink that far and the window would also reach MaxHeight.
                    if (desiredHeight < notepad.SetHeight(desiredHeight) && Height + e.VerticalChange >= MaxHeight)
                    {
                        e.Handled = true;
                        return;
                    }
                    taskPanel.Height += e.VerticalChange;
                }
            }
            else
            {
                // Dragging up shrinks the task panel to no less than MinHeight and hands the freed
                // height to the appointment panel, so their sum stays the same.
                taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height + e.VerticalChange);
                appPanel.ChangeHeight((int)(totalHeight - taskPanel.Height));
            }

            e.Handled = true;
        }

        // The thumb that merges with the thumb above the AppointmentPanel.
        private void onLowerThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Math.Abs(e.VerticalChange) < 1)
            {
                e.Handled = true;
                return;
            }

            // Here the appointment panel and the notepad trade height. newAppHeight is the
            // appointment height moved by the drag, and desiredHeight is the notepad height moved
            // the other way.
            double totalHeight = appPanel.Height + notepad.ActualHeight;

            int newAppHeight = (int)(appPanel.Height + e.VerticalChange);
            double desiredHeight = notepad.ActualHeight - e.VerticalChange;
            if (e.VerticalChange > 0)
            {
                // Shrink notepad.
                if (desiredHeight >= notepad.SetHeight(desiredHeight))
                {
                    appPanel.ChangeHeight((int)(totalHeight - desiredHeight));
                }
                // Expand main window.
                else if (Height + e.VerticalChange < this.MaxHeight)
                {
                    // The notepad stopped above desiredHeight; the appointment panel still grows
                    // and enlarges the window, but only while the window stays under MaxHeight.
                    appPanel.ChangeHeight(newAppHeight);
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (appPanel.Height > 123)
                {
                    // Example: appointment 140, notepad 200 and change -30 give an appointment
                    // height of Math.Max(123, 110) = 123 and a notepad height of 340 - 123 = 217.
                    appPanel.ChangeHeight(Math.Max(123, newAppHeight));
                    notepad.SetHeight(totalHeight - appPanel.Height);
                }
                else
                {
                    // Once the appointment panel is at 123, the height comes from the task panel.
                    // The notepad grows only if the task panel is still above MinHeight after
                    // shrinking.
                    taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height + e.VerticalChange);

                    if (taskPanel.Height > taskPanel.MinHeight)
                    {
                        notepad.SetHeight(desiredHeight);
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            e.Handled = true;
        }
        
        // The thumb below notepad.
        private void onBottomThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Math.Abs(e.VerticalChange) < 1)
            {
                e.Handled = true;
                return;
            }

            // newHeight is the notepad height the drag asks for; comparing it with SetHeight's
            // return value shows whether the notepad took all of it.
            double newHeight = notepad.ActualHeight + e.VerticalChange;

            if (e.VerticalChange > 0)
            {
                // Dragging down enlarges the window, so nothing changes once that would reach
                // MaxHeight.
                if (Height + e.VerticalChange < this.MaxHeight)
                {
                    if (newHeight > notepad.SetHeight(newHeight))
                    {
                        // The notepad stopped below newHeight, so the appointment panel grows by
                        // the change instead.
                        appPanel.ChangeHeight((int)(appPanel.Height + e.VerticalChange));
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // If the notepad stopped above newHeight, the change is taken from the appointment
                // panel down to 123, then from the task panel down to MinHeight; otherwise the
                // notepad alone absorbed it.
                if (newHeight < notepad.SetHeight(newHeight))
                {
                    if (appPanel.Height > 123)
                    {
                        appPanel.ChangeHeight(Math.Max(123, (int)(appPanel.Height + e.VerticalChange)));
                    }
                    else
                    {
                        taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height + e.VerticalChange);
                    }
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }

            e.Handled = true;
        }

        private void OnLeftThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Math.Abs(e.HorizontalChange) < 1)
            {
                e.Handled = true;
                return;
            }

            double horizontalChange = e.HorizontalChange;

            if (horizontalChange < 0)
            {
                // Dragging left widens the window toward the left, capped so that Width stays
                // within MaxWidth; the panel width never drops below MIN_WIDTH.
                horizontalChange = Math.Max(Width - MaxWidth, horizontalChange);
            }

            appPanel.ChangeWidth(Math.Max(AppointmentPanel.MIN_WIDTH, (int)(appPanel.Width - horizontalChange)));
            // deltaWidth is how much the window must grow to fit the new panel width plus margins;
            // moving Left by the same amount keeps the right edge fixed. Example: Width 400,
            // MaxWidth 426 and change -50 give Math.Max(-26, -50) = -26, so the panel grows 26 and
            // Left moves 26 to the left.
            double deltaWidth = appPanel.Width + mainWindowStackPanel.Margin.Left + mainWindowStackPanel.Margin.Right - this.Width;
            this.Width += deltaWidth;
            this.Left -= deltaWidth;

            e.Handled = true;
        }
        private void OnRightThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (Math.Abs(e.HorizontalChange) < 1)
            {
                e.Handled = true;
                return;
            }

            double horizontalChange = e.HorizontalChange;

            if (horizontalChange > 0)
            {
                // Dragging right is capped at MaxWidth - Width; Left is left alone, so the window
                // changes size at its right edge.
                horizontalChange = Math.Min(horizontalChange, MaxWidth - Width);
            }

            appPanel.ChangeWidth(Math.Max(AppointmentPanel.MIN_WIDTH, (int)(appPanel.Width + horizontalChange)));
            this.Width = appPanel.Width + mainWindowStackPanel.Margin.Left + mainWindowStackPanel.Margin.Right;

            e.Handled = true;
        }
        
        private void OnMainWindowStackPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            StackPanel panel = sender as StackPanel;

            // The window height always follows the stack panel plus its vertical margins; this is
            // how panel changes made by the thumb handlers reach the window.
            this.Height = e.NewSize.Height + panel.Margin.Top + panel.Margin.Bottom;

            // Any overflow past MaxHeight is taken from the tallest section: the notepad if it is
            // taller than both others, else the task panel if it is taller than the appointment
            // panel, else the appointment panel. Example: Height 1040 and MaxHeight 1000 take 40
            // from that section.
            if (Height > MaxHeight)
            {
                if (notepad.ActualHeight > appPanel.Height && notepad.ActualHeight > taskPanel.Height)
                {
                    notepad.SetHeight(notepad.ActualHeight + MaxHeight - Height);
                }
                else if (taskPanel.Height > appPanel.Height)
                {
                    taskPanel.Height += MaxHeight - Height;
                }
                else
                {
                    appPanel.ChangeHeight((int)(appPanel.Height + MaxHeight - Height));
                }
            }
        }

        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Get this window's handle
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Remove the maximize box from the window style
            int windowStyle = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing WS_MAXIMIZEBOX removes the maximize button. It runs on Loaded because the
            // interop handle is only available once the window has been created.
            windowStyle = windowStyle & ~WS_MAXIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, windowStyle);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            appPanel.MainWindowClosing();
            // Saved as text under the same key that the constructor reads back on the next start.
            LogicControlFactory.GetLogicControl().SetMetaData("Window Width", Width.ToString());
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Every activation hides the tray icon, shows the window and reapplies
            // mStoredWindowState, so bringing the window to the front also ends the tray state.
            mNotifyIcon.Visible = false;
            this.Show();
            WindowState = mStoredWindowState;
        }
    }
}
