/*
 * Code-behind for the main window, which stacks a task panel above an appointment panel, with drag
 * thumbs between and around them to resize both the panels and the window. The constructor builds
 * that stack, restores the saved width and topmost setting through the logic control's metadata,
 * and sets up a tray icon. Minimizing hides the window behind the tray icon, and clicking the tray
 * icon restores it. The drag handlers keep the panel sizes and the window's Top, Left, Width and
 * Height consistent within MaxHeight and MaxWidth. Menu and button handlers open modal dialogs,
 * and closing the window saves the width.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Logic;
using UI_Task;
using UI_Appointment;
using UI_CustomTag;
using UI_Filter;
using UI_Sync;
using UI_Summary;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace seltaRen
{
	public partial class Window1 : Window
	{
		private TaskPanel taskPanel;
		private AppointmentPanel appPanel;
		private UI_EditTag tagPool;
		private Filter accountFilter;
		private Forms.NotifyIcon mNotifyIcon;
		private WindowState mStoredWindowState;
		/// <summary>
		/// Style index and maximize-box bit that Window_Loaded uses to remove the maximize button.
		/// </summary>
		private const int GWL_STYLE = -16;
		private const int WS_MAXIMIZEBOX = 0x10000;
		
		/// <summary>
		/// Native calls that read and write the window's style word through its handle.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int SetWindowLong(
			IntPtr hWnd, int nIndex, int dwNewLong);
		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		
		public Window1()
		{
			this.InitializeComponent();
			// Whenever the stack's content size changes, the window height is recomputed to fit
			// it.
			this.mainWindowStackPanel.SizeChanged += new SizeChangedEventHandler(this.OnMainWindowStackPanelSizeChanged);
			
			// These limits (full maximized screen height, a third of its width) are the bounds
			// that every drag handler clamps against.
			this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
			this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth / 3;
			
			
			// Children go in stack order: top thumb, task panel, middle thumb, appointment panel,
			// bottom thumb. Each thumb resizes the panels next to it.
			Thumb topThumb = new Thumb();
			topThumb.Style = this.Resources["HorizontalThumbStyle"] as Style;
			topThumb.DragDelta += new DragDeltaEventHandler(this.onTopThumbDragDelta);
			this.mainWindowStackPanel.Children.Add(topThumb);
			this.taskPanel = new TaskPanel();
			this.taskPanel.Name = "TaskPanel";
			this.mainWindowStackPanel.Children.Add(this.taskPanel);
			// Makes the task panel reachable from elsewhere under the key "TaskPanel".
			// ResourceDictionary.Add throws if the key already exists.
			App.Current.Resources.Add("TaskPanel", this.taskPanel);
			
			Thumb UpperThumb = new Thumb();
			UpperThumb.Style = this.Resources["HorizontalThumbStyle"] as Style;
			UpperThumb.DragDelta += new DragDeltaEventHandler(this.onUpperThumbDragDelta);
			this.mainWindowStackPanel.Children.Add(UpperThumb);
			this.appPanel = new AppointmentPanel();
			this.mainWindowStackPanel.Children.Add(this.appPanel);
			
			Thumb bottomThumb = new Thumb();
			bottomThumb.Style = this.Resources["HorizontalThumbStyle"] as Style;
			bottomThumb.DragDelta += new DragDeltaEventHandler(this.onBottomThumbDragDelta);
			this.mainWindowStackPanel.Children.Add(bottomThumb);
			
			this.tagPool = UI_EditTagFactory.GetTagPool();
			
			String savedWidth = LogicControlFactory.GetLogicControl().GetMetaData(
					"Window Width");
			// An empty value means no width was saved, so the width from the markup is kept.
			if (!savedWidth.Equals(string.Empty))
			{
				Width = double.Parse(savedWidth);
				// The appointment panel fills the window width minus the stack panel's side
				// margins, the same relation the side thumbs keep.
				appPanel.ChangeWidth((int)(Width - 
				                           mainWindowStackPanel.Margin.Left - mainWindowStackPanel.Margin.Right));
			}
			
			
			this.mNotifyIcon = new Forms.NotifyIcon();
			
			//balloon tip setup
			mNotifyIcon.BalloonTipText = "seltaRen has been minimized.\nClick the tray icon to show.";
			mNotifyIcon.BalloonTipTitle = "seltaRen";
			mNotifyIcon.Text = "seltaRen";
			mNotifyIcon.Icon = (Drawing.Icon)Properties.Resources.ResourceManager.GetObject("blue");
			
			//balloon event binding
			mNotifyIcon.MouseClick += new Forms.MouseEventHandler(mNotifyIcon_MouseClick);
			
			Forms.MenuItem[] menuItemsArray = new Forms.MenuItem[] {
				new Forms.MenuItem {
					Text = "Open",
				},
				new Forms.MenuItem { 
					Text = "Exit"
				},
			};
			menuItemsArray[0].Click += new EventHandler(mNotifyIcon_OpenClick);
			menuItemsArray[1].Click += new EventHandler(mNotifyIcon_ExitClick);
			mNotifyIcon.ContextMenu = new Forms.ContextMenu(menuItemsArray);
			
			String topMost = LogicControlFactory.GetLogicControl().GetMetaData("If TopMost");
			
			// The comparison ignores case, so the "True"/"False" text written by
			// MenuItem_Top_Click is read back. A missing or any other value gives a window that is
			// not topmost.
			if (!String.IsNullOrEmpty(topMost) && 
			    string.Compare(topMost, "True", (true))==0)
			{
				Topmost = true;
			} else {
				Topmost = false;
			}
			// Keeps the menu check mark in step with the restored setting.
			topMenuItem.IsChecked = Topmost;
		}

		private void MouseLeftDownEventHandler(object sender, MouseButtonEventArgs e)
		{
			// Lets the user move the window by dragging the element this handler is attached to.
			this.DragMove();
		}
		
		private void SyncButton_Click(object sender, RoutedEventArgs e)
		{
			this.SyncButton.ContextMenu.PlacementTarget = SyncButton;
			this.SyncButton.ContextMenu.Placement = PlacementMode.Bottom;
			ContextMenuService.SetPlacement(SyncButton, PlacementMode.Bottom);
			this.SyncButton.ContextMenu.IsOpen = true;
		}
		
		private void SettingButton_Click(object sender, RoutedEventArgs e)
		{
			this.SettingButton.ContextMenu.PlacementTarget = SettingButton;
			this.SettingButton.ContextMenu.Placement = PlacementMode.Bottom;
			ContextMenuService.SetPlacement(SyncButton, PlacementMode.Bottom);
			this.SettingButton.ContextMenu.IsOpen = true;
		}
		
		private void MinButton_Click(object sender, RoutedEventArgs e)
		{
			// Minimizing also hides the window and shows the tray icon with its balloon tip. The
			// tray icon restores the window later.
			this.WindowState = WindowState.Minimized;
			Hide();
			if (mNotifyIcon != null)
			{
				mNotifyIcon.Visible = true;
				mNotifyIcon.ShowBalloonTip(30);
			}
		}

		private void ShutDown(object sender, RoutedEventArgs e)
		{
			// The tray icon is hidden before shutdown so it does not stay in the notification
			// area.
			mNotifyIcon.Visible = false;
			Application.Current.Shutdown();
		}
		
		private void ShowAboutDialog(object sender, RoutedEventArgs e)
		{
			Window aboutWindow = new AboutDialog();
			aboutWindow.Owner = this;
			aboutWindow.ShowDialog();
		}
		
		private void SyncToServer(object sender, RoutedEventArgs e)
		{
			SyncDialog syncWindow = new SyncDialog(-1);
			syncWindow.Owner = this;
			syncWindow.ShowDialog();
			// Both panels' isRestoreCleared flags are reset only when the dialog reports
			// IsCorrect. A cancelled or failed dialog leaves them unchanged.
			if (syncWindow.IsCorrect)
			{
				appPanel.isRestoreCleared = false;
				taskPanel.isRestoreCleared = false;
			}
		}
		
		private void SyncFromServer(object sender, RoutedEventArgs e)
		{
			SyncDialog syncWindow = new SyncDialog(1);
			syncWindow.Owner = this;
			syncWindow.ShowDialog();
			if (syncWindow.IsCorrect)
			{
				appPanel.isRestoreCleared = false;
				taskPanel.isRestoreCleared = false;
			}
		}
		
		private void Share(object sender, RoutedEventArgs e)
		{
			ShareDialog shareWindow = new ShareDialog();
			shareWindow.Owner = this;
			shareWindow.ShowDialog();
			if (shareWindow.IsCorrect)
			{
				appPanel.isRestoreCleared = false;
				taskPanel.isRestoreCleared = false;
			}
		}
		
		private void GetEventsFrom(object sender, RoutedEventArgs e)
		{
			Window eventsWindow = new GetEventsDialog();
			eventsWindow.Owner = this;
			eventsWindow.ShowDialog();
		}
		
		private void ConfigProxy(object sender, RoutedEventArgs e)
		{
			Window proxyWindow = new SetProxyDialog();
			proxyWindow.Owner = this;
			proxyWindow.ShowDialog();
		}
		
		private void Window_LocationChanged(object sender, EventArgs e)
		{
			// The appointment panel is told each time the window moves.
			appPanel.MainWindowLocationChanged();
		}
		
		private void OpenOptions(object sender, RoutedEventArgs e) {
			// Unlike the other dialogs, this one gets no Owner.
			Window options = new OptionDialog();
			options.ShowDialog();
		}
		
		void mNotifyIcon_MouseClick(Object sender, Forms.MouseEventArgs e)
		{
			// A right click is left to the NotifyIcon, which shows its context menu.
			if (e.Button == Forms.MouseButtons.Left)
			{
				mNotifyIcon.Visible = false;
				Show();
				this.WindowState = mStoredWindowState;
			}
		}
		
		private void mNotifyIcon_OpenClick(object sender, EventArgs e)
		{
			mNotifyIcon.Visible = false;
			Show();
			this.WindowState = mStoredWindowState;
		}
		
		private void mNotifyIcon_ExitClick(object sender, EventArgs e)
		{
			mNotifyIcon.Visible = false;
			Application.Current.Shutdown();
		}
		
		private void onTopThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			//avoid too many redraw
			if (Math.Abs(e.VerticalChange) < 1)
			{
				e.Handled = true;
				return;
			}
			
			if (e.VerticalChange < 0)
			{
				// If neither panel is expanded, dragging up does nothing.
				if (taskPanel.IsExpand || appPanel.IsExpand) {
					//we cannot make the window bigger than the fixed MaxHeight
					double availableGrowHeight = Math.Max(Height - MaxHeight, e.VerticalChange);
					
					if (taskPanel.IsExpand) {
						taskPanel.Height = taskPanel.Height - availableGrowHeight;
					} else if (appPanel.IsExpand) {
						appPanel.ChangeHeight((int)(appPanel.Height - availableGrowHeight));
					}
					Top += availableGrowHeight;
				}
			} else {
				double availableShrinkHeight = 0;
				//start shrink from task panel
				if (taskPanel.Height > taskPanel.MinHeight)
				{
					// With task height 200, MinHeight 150 and a change of 80, the panel becomes
					// 150 and availableShrinkHeight is 50, so Top moves down 50 rather than 80.
					availableShrinkHeight = taskPanel.Height;
					taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height - e.VerticalChange);
					availableShrinkHeight -= taskPanel.Height;
				}
				else if (appPanel.Height > appPanel.GetMinHeightThreshold())
				{
					availableShrinkHeight = appPanel.Height;
					appPanel.ChangeHeight(Math.Max(appPanel.GetMinHeightThreshold(), (int)(appPanel.Height - e.VerticalChange)));
					availableShrinkHeight -= appPanel.Height;
				}
				Top += availableShrinkHeight;
			}
			
			e.Handled = true;
		}
		
		private void onUpperThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			//avoid too many redraw
			if (Math.Abs(e.VerticalChange) < 1 || !taskPanel.IsExpand)
			{
				e.Handled = true;
				return;
			}
			
			// When both panels are expanded, their combined height stays fixed. With app 300, task
			// 200 and a drag of +40, app becomes 260 and task becomes 240.
			double totalHeight = appPanel.Height + taskPanel.Height;
			if (e.VerticalChange > 0)
			{
				if (appPanel.IsExpand)
				{
					appPanel.ChangeHeight(Math.Max(appPanel.GetMinHeightThreshold(), (int)(appPanel.Height - e.VerticalChange)));
					taskPanel.Height = totalHeight - appPanel.Height;
				} else {
					// With the appointment panel collapsed, the task panel simply grows, and the
					// window grows with it through the size-changed handler.
					taskPanel.Height += e.VerticalChange;
				}
			} else {
				// The task panel shrinks no lower than MinHeight, and an expanded appointment
				// panel takes up whatever height is freed.
				taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height + e.VerticalChange);
				if (appPanel.IsExpand)
				{
					appPanel.ChangeHeight((int)(totalHeight - taskPanel.Height));
				}
			}
			e.Handled = true;
		}
		
		private void onBottomThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			//avoid too many redraw
			if (Math.Abs(e.VerticalChange) < 1)
			{
				e.Handled = true;
				return;
			}
			
			if (e.VerticalChange > 0)
			{
				// The bottom thumb grows the expanded panel (appointment first) only while the
				// result stays under MaxHeight. A move that would reach the limit is ignored
				// entirely.
				if (Height + e.VerticalChange < MaxHeight)
				{
					if (appPanel.IsExpand)
					{
						appPanel.ChangeHeight((int)(appPanel.Height + e.VerticalChange));
					} else if (taskPanel.IsExpand) {
						taskPanel.Height += e.VerticalChange;
					}
				}
			} else {
				// When shrinking, an appointment panel above its threshold shrinks if it is
				// expanded. Otherwise the expanded task panel shrinks, bounded by its MinHeight.
				if (appPanel.Height > appPanel.GetMinHeightThreshold())
				{
					if (appPanel.IsExpand)
					{
						appPanel.ChangeHeight(Math.Max(appPanel.GetMinHeightThreshold(), (int)(appPanel.Height + e.VerticalChange)));
					} else if (taskPanel.IsExpand) {
						taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height + e.VerticalChange);
					}
				}
				else if (taskPanel.IsExpand)
				{
					taskPanel.Height = Math.Max(taskPanel.MinHeight, taskPanel.Height + e.VerticalChange);
				}
			}
			
			e.Handled = true;
		}

		/// <summary>
		/// Dragging left (negative) widens the window. Left shifts by the width change so the right
		/// edge stays fixed. With Width 300, MaxWidth 400 and a drag of -150, horizontalChange is
		/// clamped to -100, the window becomes 400 wide and Left moves 100 left.
		/// </summary>
		private void OnLeftThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			//avoid too many redraw
			if (Math.Abs(e.HorizontalChange) < 1)
			{
				e.Handled = true;
				return;
			}
				
			double horizontalChange = e.HorizontalChange;
			if (horizontalChange < 0) {
				//we cannot make the window too wide than the MaxWidth
				horizontalChange = Math.Max(Width - MaxWidth, horizontalChange);
			}
			appPanel.ChangeWidth(Math.Max(AppointmentPanel.MIN_WIDTH, (int)(appPanel.Width - horizontalChange)));
			// The width change is measured from the panel's width after clamping. A panel stuck at
			// MIN_WIDTH therefore moves neither the window edge nor Left.
			double widthDiff = appPanel.Width + mainWindowStackPanel.Margin.Left + mainWindowStackPanel.Margin.Right - Width;
			Width += widthDiff;
			this.Left -= widthDiff;
			e.Handled = true;
		}
		
		private void OnRightThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			//avoid too many redraw
			if (Math.Abs(e.HorizontalChange) < 1)
			{
				e.Handled = true;
				return;
			}
				
			double horizontalChange = e.HorizontalChange;
			if (horizontalChange > 0) {
				//we cannot make the window too wide than the MaxWidth
				horizontalChange = Math.Min(horizontalChange, MaxWidth - Width);
			}
			appPanel.ChangeWidth(Math.Max(AppointmentPanel.MIN_WIDTH, (int)(appPanel.Width + horizontalChange)));
			// Width is rebuilt from the panel width plus margins, so the MIN_WIDTH clamp on the
			// panel also limits the window.
			Width = appPanel.Width + mainWindowStackPanel.Margin.Left + mainWindowStackPanel.Margin.Right;
			e.Handled = true;
		}
		
		private void OnMainWindowStackPanelSizeChanged(object sender, SizeChangedEventArgs e) {
			StackPanel panel = sender as StackPanel;
			// The window height tracks the stack content plus its vertical margins. If that goes
			// over MaxHeight, the taller panel gives up the excess. With MaxHeight 800, Height
			// 850, task 400 and app 300, the task panel drops to 350.
			Height = e.NewSize.Height + panel.Margin.Top + panel.Margin.Bottom;
			if (Height > MaxHeight) {
				if (taskPanel.Height > appPanel.Height) {
					taskPanel.Height = taskPanel.Height + MaxHeight - Height;
				} else {
					appPanel.ChangeHeight((int)(appPanel.Height + MaxHeight - Height));
				}
			}
		}
		
		protected void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Get this window's handle
			IntPtr hwnd = new WindowInteropHelper(this).Handle;

			// Remove the maximize box from the window style.
			int windowStyle = GetWindowLong(hwnd, GWL_STYLE);
			// Clearing this bit removes the maximize button, leaving the drag thumbs as the only
			// way to resize.
			windowStyle &= ~WS_MAXIMIZEBOX;
			SetWindowLong(hwnd, GWL_STYLE, windowStyle);
		}
		
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The appointment panel is notified first, then the width is saved as text for the
			// constructor to parse on the next start.
			appPanel.MainWindowClosing();
			LogicControlFactory.GetLogicControl().SetMetaData("Window Width", Width.ToString());
		}
		
		/// <summary>
		/// Called when the window is activated.
		/// </summary>
		/// <param name="e">Contains arguments for the event.</param>
		/// This method is defined by Window class, and we override it to do the extra
		/// operations
		protected override void OnActivated(EventArgs e)
		{
			// On every activation the tray icon is hidden and the window is shown again in the
			// stored state.
			base.OnActivated(e);
			mNotifyIcon.Visible = false;
			Show();
			this.WindowState = mStoredWindowState;
		}
		private void SumButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Hover highlight: a white border on enter, cleared on leave.
			SumButton.BorderBrush = Brushes.White;
		}
		
		private void SumButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			SumButton.BorderBrush = Brushes.Transparent;
		}
		private void SumButton_Click(object sender, RoutedEventArgs e)
		{
			Window sumWindow = new UI_Summary.Summary();
			sumWindow.Owner = this;
			sumWindow.Margin = new Thickness(1, 2, 3, 4);
			// The summary inherits Topmost so it is not hidden behind a topmost main window.
			sumWindow.Topmost = Topmost;
			sumWindow.ShowDialog();
		}
		private void TagButton_Click(object sender, RoutedEventArgs e)
		{
			// The tag window is one shared instance from the factory. It is hidden and shown again
			// with the current Topmost setting.
			tagPool.Hide();
			tagPool.Topmost = Topmost;
			tagPool.Show();
		}
		private void FilterButton_Click(object sender, RoutedEventArgs e)
		{
			// A new Filter window is created on each click, replacing the previous one in the
			// field.
			accountFilter = new Filter();
			accountFilter.Owner = this;
			accountFilter.Margin = new Thickness(1, 2, 3, 4);
			accountFilter.ShowDialog();
		}
		private void MenuItem_Top_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			// Topmost follows the item's check state, which is stored as "True" or "False" for the
			// constructor to read back.
			Topmost = mi.IsChecked;
			LogicControlFactory.GetLogicControl().SetMetaData("If TopMost", mi.IsChecked.ToString());
			LogicControlFactory.GetLogicControl().GetMetaData("If TopMost");
		}
		private void TitleButton_Click(object sender, RoutedEventArgs e)
		{
			Window titleWindow = new TitleWindow();
			titleWindow.Owner = this;
			titleWindow.ShowDialog();
		}
	}
}
