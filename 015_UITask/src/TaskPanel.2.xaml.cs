using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;

using LiferInterface;
using LiferInterface.Data;
using LiferInterface.Logic;

using Logic;

namespace UI_Task
{
    /// <summary>
    /// Interaction logic for TaskPanel.xaml
    /// </summary>
    public partial class TaskPanel : UserControl, INotifyPropertyChanged
    {
        public static readonly Point pointZero = new Point(0.0, 0.0);
        public static readonly double fontSize = 11.0;
        public static GlyphTypeface glyphTypeface;

        private TodoListViewModel todoList = null;
        private TreeViewItem selectedTreeViewItem = null;
        private TaskViewModel selectedTaskViewModel = null;

        private EditMoreWindow editMoreWindow = null;
        private CalendarChooser calendarChooser = null;
        private ScrollViewer treeViewScrollViewer = null;

        public static ILogicControl MyLogicControl { get; set; }

        private bool isDown = false;
        private Point dragStartPoint;
        private bool isDragging = false;
        private TreeViewItem originalElement;
        private TreeViewItemAdorner overlayElement;
        private int dropPosition;
        private TreeViewItem lastDragOverItem;
        private Cursor cursorBeforeDrag;

        public event PropertyChangedEventHandler PropertyChanged;
        private bool isDueDateCountDown = false;
        public bool IsDueDateCountDown
        {
            get
            {
                return isDueDateCountDown;
            }
            set
            {
                if (isDueDateCountDown != value)
                {
                    isDueDateCountDown = value;
                    OnPropertyChanged("IsDueDateCountDown");
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public TaskPanel()
        {
            this.InitializeComponent();

            MyLogicControl = LogicControlFactory.GetLogicControl();
            MyLogicControl.OnTaskUpdate += new EventHandler<TaskUpdateEvent>(TaskUpdateHandler);

            todoList = new TodoListViewModel(MyLogicControl.GetTaskRoot());
            // Restores the expansion state saved by onMainWindowClosing.
            todoList.SetExpandedTaskViewModels(MyLogicControl.GetMetaData("Expanded Tasks"));

            calendarChooser = this.Resources["MyCalendarChooser"] as CalendarChooser;
            this.DataContext = todoList;

            // Font
            Typeface face = new Typeface(new FontFamily("黑体"), FontStyles.Normal,
                FontWeights.Normal, FontStretches.Normal);

            // The constructor fails if the named font has no glyph typeface.
            if (!face.TryGetGlyphTypeface(out glyphTypeface))
                throw new InvalidOperationException("No GlyphTypeface found");

            double height;
            // Falls back to 160 when the stored height is missing or unparsable. It is stored with
            // the current culture in onMainWindowClosing and parsed here with the same.
            Height = double.TryParse(MyLogicControl.GetMetaData("TaskPanel Height"), out height) ? height : 160;
        }

        private void AddNewDefaultTask(TaskViewModel parentTask, int pos)
        {
            ITask newTask;
            // Top-level tasks default to today and Top priority; subtasks inherit the parent's due
            // date and priority.
            if(parentTask == todoList.RootTask)
                newTask = MyLogicControl.AddTask(DateTime.Today, PriorityType.Top, "No title", "No description", parentTask.ID, pos);
            else
                newTask = MyLogicControl.AddTask(parentTask.DueDate, parentTask.Priority, "No title", "No description", parentTask.ID, pos);
            todoList.AddTaskViewModel(parentTask, pos, newTask);
        }

        private void AddSubTask(TaskViewModel parentTask)
        {
            // New subtasks go before the first done child, so undone children stay ahead of done
            // ones. An empty list gives 0; all undone gives Count.
            int pos = 0;
            foreach (var childTask in parentTask.Children)
            {
                if (childTask.IsDone)
                    break;
                pos++;
            }
            AddNewDefaultTask(parentTask, pos);
        }

        private void DeleteTask(TaskViewModel selectedTask)
        {
            MyLogicControl.RemoveTask(selectedTask.ID);
            todoList.RemoveTaskViewModel(selectedTask);
        }

        private void SwitchDueDateDisplay()
        {
            IsDueDateCountDown = !IsDueDateCountDown;
        }

        /// <summary>
        /// The ghost is an adorner over the row's DockPanel. The tree captures the mouse so moves
        /// outside it still arrive, and the previous override cursor is kept for DragFinished.
        /// </summary>
        private void DragStarted()
        {
            isDragging = true;
            DockPanel panel = GetFirstFrameworkElementChildInVisualTreeByName(originalElement, "DockPanel") as DockPanel;
            overlayElement = new TreeViewItemAdorner(panel);
            // Add the element to the adorner layer of the dragged element
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(originalElement);
            layer.Add(overlayElement);
            // Set mouse cursor
            TodoList.CaptureMouse();
            cursorBeforeDrag = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.UpArrow;
            Mouse.UpdateCursor();
        }

        private void DragMoved()
        {
            Point position = Mouse.GetPosition(GridContainer);
            overlayElement.LeftOffset = position.X - dragStartPoint.X;
            overlayElement.TopOffset = position.Y - dragStartPoint.Y;
        }

        /// <summary>
        /// Also clears isDown, so after an Escape cancel the held button neither restarts a drag
        /// nor applies a move on release.
        /// </summary>
        private void DragFinished()
        {
            Mouse.OverrideCursor = cursorBeforeDrag;
            Mouse.UpdateCursor();
            TodoList.ReleaseMouseCapture();
            DragHintLine.Visibility = Visibility.Hidden;
            AdornerLayer.GetAdornerLayer(overlayElement.AdornedElement).Remove(overlayElement);
            overlayElement = null;
            isDragging = false;
            isDown = false;
        }

        /// <summary>
        /// Reordering is allowed only among siblings that share the same done state.
        /// </summary>
        private bool CanDropOn(TreeViewItem obj)
        {
            return originalElement != null
                && (originalElement.DataContext as TaskViewModel).Parent == (obj.DataContext as TaskViewModel).Parent
                && (originalElement.DataContext as TaskViewModel).IsDone == (obj.DataContext as TaskViewModel).IsDone;
        }

        private TreeViewItem GetDragOverTreeViewItem()
        {
            Point position = Mouse.GetPosition(GridContainer);
            TreeViewItem overItem = null;
            // The walk is depth-first over visible items only, because collapsed subtrees are
            // skipped. DesiredSize of an expanded item covers its children, so a parent matches
            // first and a deeper row then narrows the match.
            foreach (var item in GetChildrenWithCertainPropertyInVisualTreeOfType<TreeViewItem>(TodoList, UIElement.IsVisibleProperty, true, true, true))
            {
                // The first item outside the matched item's subtree means no deeper match can
                // follow, so the deepest row under the pointer is returned.
                if (overItem != null && !overItem.IsAncestorOf(item))
                    return overItem;
                Point relative = item.TranslatePoint(pointZero, GridContainer);
                if (position.Y >= relative.Y && position.Y <= relative.Y + item.DesiredSize.Height)
                    overItem = item;
            }
            return overItem;
        }

        public static void PrintTabs(int tabs)
        {
            for (int i = 0; i < tabs; i++)
                Console.Write("\t");
        }

        public static void PrintVisualTree(DependencyObject obj, int tabs)
        {
            PrintTabs(tabs);
            Console.WriteLine(obj.GetType().Name);
            int childCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childCount; i++)
            {
                PrintVisualTree(VisualTreeHelper.GetChild(obj, i), tabs + 1);
            }
        }

        public static IEnumerable<FrameworkElement> GetFrameworkElementChildrenInVisualTreeByName(DependencyObject subRoot, string name)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if (child is FrameworkElement && (child as FrameworkElement).Name == name)
                    yield return child as FrameworkElement;
                foreach (var fe in GetFrameworkElementChildrenInVisualTreeByName(child, name))
                    yield return fe;
            }
        }

        public static FrameworkElement GetFirstFrameworkElementChildInVisualTreeByName(DependencyObject subRoot, string name)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if (child is FrameworkElement && (child as FrameworkElement).Name == name)
                    return child as FrameworkElement;
                FrameworkElement childOfChild = GetFirstFrameworkElementChildInVisualTreeByName(child, name);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }

        public static IEnumerable<T> GetChildrenInVisualTreeOfType<T>(DependencyObject subRoot, bool exactType) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if((!exactType && child is T) || (exactType && child.GetType() == typeof(T)))
                    yield return child as T;
                foreach(var item in GetChildrenInVisualTreeOfType<T>(child, exactType))
                    yield return item;
            }
        }

        /// <summary>
        /// Returns the first match in depth-first pre-order.
        /// </summary>
        public static T GetFirstChildInVisualTreeOfType<T>(DependencyObject subRoot, bool exactType) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if ((!exactType && child is T) || (exactType && child.GetType() == typeof(T)))
                    return child as T;
                foreach (var item in GetChildrenInVisualTreeOfType<T>(child, exactType))
                {
                    var dep = item as DependencyObject;
                    if (dep != null)
                        return dep as T;
                }
            }
            return null;
        }

        /// <summary>
        /// With doSkip, a child whose property differs is skipped with its whole subtree. If
        /// reading the property throws, the child is not yielded, but its subtree is still
        /// searched.
        /// </summary>
        public static IEnumerable<T> GetChildrenWithCertainPropertyInVisualTreeOfType<T>(DependencyObject subRoot, 
            DependencyProperty propertyType, object propertyValue, bool doSkip, bool exactType) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                bool doYield = false;
                try
                {
                    if (child.GetValue(propertyType).Equals(propertyValue))
                    {
                        if ((!exactType && child is T) || (exactType && child.GetType() == typeof(T)))
                            doYield = true;
                    }
                    else if (doSkip)
                        continue;
                }
                catch (Exception) { }
                if (doYield)
                    yield return child as T;
                foreach (var item in GetChildrenWithCertainPropertyInVisualTreeOfType<T>(child, propertyType, propertyValue, doSkip, exactType))
                    yield return item;
            }
        }

        /// <summary>
        /// Walks up from node's parent; node itself is never returned.
        /// </summary>
        public static T GetParentInVisualTreeOfType<T>(DependencyObject node, bool exactType) where T : DependencyObject
        {
            DependencyObject parent;
            while ((parent = VisualTreeHelper.GetParent(node)) != null)
            {
                if ((exactType && parent.GetType() == typeof(T)) || (!exactType && parent is T))
                    return parent as T;
                node = parent;
            }
            return null;
        }

        private void TaskPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (calendarChooser.IsVisible && !calendarChooser.IsMouseOver)
                calendarChooser.Hide();
        }

        private void TaskPanel_Loaded(object sender, RoutedEventArgs e)
        {
            calendarChooser.Owner = Application.Current.MainWindow;

            treeViewScrollViewer = GetFirstChildInVisualTreeOfType<ScrollViewer>(TodoList, true);
            treeViewScrollViewer.ScrollChanged += (obj, scea) =>
                {
                    if (isDragging)
                    {
                        ScrollViewer sv = obj as ScrollViewer;
                        // The ghost is offset from dragStartPoint, so scrolling during a drag
                        // shifts the start point too, keeping the ghost under the pointer.
                        dragStartPoint.Y -= scea.VerticalChange;
                        // Within 5 units of either end the view snaps fully to that end, so the
                        // last partial row can be reached while dragging.
                        double offset = sv.ExtentHeight - sv.ViewportHeight - sv.VerticalOffset;
                        if (offset > 0 && offset < 5)
                            sv.ScrollToBottom();
                        else
                        {
                            offset = sv.VerticalOffset;
                            if (offset > 0 && offset < 5)
                                sv.ScrollToTop();
                        }
                    }
                };

            Application.Current.MainWindow.Closing += onMainWindowClosing;
            e.Handled = true;
        }

        private void GridContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDown)
            {
                if (isDragging)
                {
                    var task = selectedTaskViewModel;
                    // task.Position is passed as the source index before the view model moves. The
                    // logic layer receives only the destination.
                    todoList.MoveTaskViewModel(task.Parent, task.Position, dropPosition, true);
                    MyLogicControl.MovePosition(task.ID, dropPosition);
                    DragFinished();
                    e.Handled = true;
                }
                else
                    isDown = false;
            }
        }

        private void TodoList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragStartPoint = e.GetPosition(GridContainer);
            if (selectedTreeViewItem != null && selectedTreeViewItem.IsMouseOver && e.ClickCount == 1)
            {
                // Check if the header is being clicked
                TextBox tb = GetFirstFrameworkElementChildInVisualTreeByName(selectedTreeViewItem, "TaskTitle") as TextBox;
                // Moving focus off the title box ends an edit in progress and commits it through
                // TaskTitle_PreviewLostKeyboardFocus.
                if (!tb.IsMouseOver)
                    selectedTreeViewItem.Focus();
                if (Keyboard.FocusedElement == tb)
                    return;
                isDown = true;
                originalElement = selectedTreeViewItem;
            }
        }

        private void TodoList_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDown) return;
            Point position = e.GetPosition(GridContainer);
            TreeViewItem lastSelectedTreeViewItem = selectedTreeViewItem;

            if (!isDragging)
            {
                // The system minimum drag distances tell a click from a drag.
                if (Math.Abs(position.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragStarted();
                    // The pressed row is the first fallback target.
                    lastDragOverItem = lastSelectedTreeViewItem;
                }
                else
                    return;
            }
            else if (isDragging)
            {
                // Update the dragged element's position
                DragMoved();

                // Determine the drag over tree view item then bring it into view
                lastSelectedTreeViewItem = GetDragOverTreeViewItem();
                if (lastSelectedTreeViewItem != null)
                    lastSelectedTreeViewItem.BringIntoView();

                // Over a row that is not a valid target, the hint stays on the last valid one.
                if (lastSelectedTreeViewItem == null || !CanDropOn(lastSelectedTreeViewItem))
                    lastSelectedTreeViewItem = lastDragOverItem;
                else
                    lastDragOverItem = lastSelectedTreeViewItem;
            }

            // On the move that starts the drag, this is still the dragged item, so both branches
            // give its own Position and an immediate drop is a no-op move.
            Point relative = lastSelectedTreeViewItem.TranslatePoint(pointZero, GridContainer);
            Size size = lastSelectedTreeViewItem.DesiredSize;
            DragHintLine.X1 = 15;
            DragHintLine.X2 = GridContainer.ActualWidth - 15;
            // Below the row's midpoint the drop lands after the target. When the target sits above
            // the dragged item, nothing shifts, so its index plus one is used. Moving 5 onto the
            // lower half of 2 gives 3; moving 1 onto the lower half of 4 gives 4, because removing
            // 1 pulls 4 up to 3.
            if (position.Y - relative.Y > size.Height / 2) // Lower half
            {
                DragHintLine.Y1 = DragHintLine.Y2 = relative.Y + size.Height;
                if ((lastSelectedTreeViewItem.DataContext as TaskViewModel).Position <
                    (originalElement.DataContext as TaskViewModel).Position)
                    dropPosition = (lastSelectedTreeViewItem.DataContext as TaskViewModel).Position + 1;
                else
                    dropPosition = (lastSelectedTreeViewItem.DataContext as TaskViewModel).Position;
            }
            else // Upper half
            {
                // Above the midpoint the drop lands before the target. A target below the dragged
                // item loses one index once the item is lifted out: moving 1 onto the upper half
                // of 4 gives 3, while moving 5 onto the upper half of 2 gives 2.
                DragHintLine.Y1 = DragHintLine.Y2 = relative.Y;
                if ((lastSelectedTreeViewItem.DataContext as TaskViewModel).Position >
                    (originalElement.DataContext as TaskViewModel).Position)
                    dropPosition = (lastSelectedTreeViewItem.DataContext as TaskViewModel).Position - 1;
                else
                    dropPosition = (lastSelectedTreeViewItem.DataContext as TaskViewModel).Position;
            }

            // The hint line is clamped to the tree view's height.
            if (DragHintLine.Y1 < 0)
                DragHintLine.Y1 = DragHintLine.Y2 = 0;
            if (DragHintLine.Y1 > TodoList.ActualHeight)
                DragHintLine.Y1 = DragHintLine.Y2 = TodoList.ActualHeight;
            DragHintLine.Visibility = Visibility.Visible;
            e.Handled = true;
        }

        /// <summary>
        /// A press that reaches the tree itself clears the selection and leaves focus on the tree.
        /// </summary>
        private void TodoList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (selectedTreeViewItem != null)
                selectedTreeViewItem.IsSelected = false;
            (sender as TreeView).Focus();
            e.Handled = true;
        }

        private void TodoList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            selectedTaskViewModel = e.NewValue as TaskViewModel;
            // Losing the selection closes the detail window, which has no task left to show.
            if (selectedTaskViewModel == null)
            {
                selectedTreeViewItem = null;
                if (editMoreWindow != null)
                {
                    editMoreWindow.Close();
                    editMoreWindow = null;
                }
            }
            e.Handled = true;
        }

        private void TodoList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.Left:
                    // Shift+Left/Right scroll horizontally by 5, clamped to the scroll range.
                    // Without Shift the tree's own navigation applies.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        double newHorizontalOffset = treeViewScrollViewer.HorizontalOffset - 5;
                        treeViewScrollViewer.ScrollToHorizontalOffset(Math.Max(newHorizontalOffset, 0));
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        double newHorizontalOffset = treeViewScrollViewer.HorizontalOffset + 5;
                        treeViewScrollViewer.ScrollToHorizontalOffset(Math.Min(newHorizontalOffset, treeViewScrollViewer.ExtentWidth - treeViewScrollViewer.ViewportWidth));
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        private void TodoList_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    if (selectedTaskViewModel != null)
                        DeleteTask(selectedTaskViewModel);
                    e.Handled = true;
                    break;
                case Key.Insert:
                    // Insert adds a sibling of the selection, Ctrl+Insert adds a child, and with
                    // nothing selected it adds a top-level task.
                    if (selectedTaskViewModel == null)
                        AddSubTask(todoList.RootTask);
                    else if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                        AddSubTask(selectedTaskViewModel.Parent);
                    else
                        AddSubTask(selectedTaskViewModel);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    if (isDragging)
                    {
                        DragFinished();
                        e.Handled = true;
                    }
                    break;
                case Key.F2:
                    // F2 acts only when the row itself has focus, so it is ignored during an edit.
                    if (selectedTreeViewItem != null && Keyboard.FocusedElement is TreeViewItem)
                    {
                        TextBox tb = GetFirstFrameworkElementChildInVisualTreeByName(selectedTreeViewItem, "TaskTitle") as TextBox;
                        // Title boxes are non-focusable until an edit starts.
                        tb.Focusable = true;
                        tb.Focus();
                    }
                    e.Handled = true;
                    break;
                case Key.D:
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        SwitchDueDateDisplay();
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        private void TodoList_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void TodoListItem_Selected(object sender, RoutedEventArgs e)
        {
            selectedTreeViewItem = e.OriginalSource as TreeViewItem;
            if (selectedTreeViewItem != null)
            {
                selectedTreeViewItem.Focus();
                TreeView tv = sender as TreeView;
                selectedTaskViewModel = tv.SelectedItem as TaskViewModel;
                if (editMoreWindow != null)
                    editMoreWindow.UpdateBufferTaskInfo(selectedTaskViewModel);
                // Selection caused by a press happens while the button is down, so that press may
                // still turn into a drag.
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    isDown = true;
                    originalElement = selectedTreeViewItem;
                }
            }
        }

        private void TaskTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (Keyboard.FocusedElement != tb)
            {
                if (e.ClickCount == 1)
                    (tb.DataContext as TaskViewModel).IsSelected = true;
                else if (e.ClickCount == 2)
                    tb.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Control raises the double-click event before the second mouse-down reaches
        /// TaskTitle_PreviewMouseLeftButtonDown. Focusable is therefore already true when that
        /// handler calls Focus on ClickCount 2.
        /// </summary>
        private void TaskTitle_PreviewMouseDoubleClick(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (Keyboard.FocusedElement != tb)
                tb.Focusable = true;
        }

        private void TaskTitle_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (((sender as TextBox).DataContext as TaskViewModel)).IsSelected = true;
            e.Handled = true;
        }

        private void TaskTitle_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                selectedTreeViewItem.Focus();
            else if (e.Key == Key.Escape)
            {
                (sender as TextBox).Text = selectedTaskViewModel.Title;
                selectedTreeViewItem.Focus();
            }
        }

        private void TaskTitle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The edit shows the full Title, while the bound display shows TrimmedTitle.
            tb.Text = selectedTaskViewModel.Title;
            tb.CaretIndex = 0;
            tb.SelectAll();
            e.Handled = true;
        }

        private void TaskTitle_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Title boxes stay non-focusable outside an edit so clicks select the row instead of
            // placing a caret.
            tb.Focusable = false;
            if (editMoreWindow != null)
                editMoreWindow.UpdateBufferTaskTitle(tb.Text);
            (tb.DataContext as TaskViewModel).Title = tb.Text;
            Binding textBinding = new Binding("TrimmedTitle");
            textBinding.Mode = BindingMode.OneWay;
            // Setting Text locally in TaskTitle_GotKeyboardFocus replaced the OneWay binding, so
            // it is restored here after the edit is written to Title.
            tb.SetBinding(TextBox.TextProperty, textBinding);
        }

        private void TaskDueDate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                (((sender as TextBox).DataContext as TaskViewModel)).IsSelected = true;
            e.Handled = true;
        }

        private void TaskDueDate_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (((sender as TextBox).DataContext as TaskViewModel)).IsSelected = true;
            e.Handled = true;
        }

        private void TaskDueDate_PreviewMouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(null);
            
            // Opens 5 units right of and below the pointer, offset from the main window's
            // position.
            calendarChooser.Top = Application.Current.MainWindow.Top + position.Y + 5;
            calendarChooser.Left = Application.Current.MainWindow.Left + position.X + 5;
            calendarChooser.Owner = Application.Current.MainWindow;
            calendarChooser.DisplayDate(selectedTaskViewModel.DueDate);
            calendarChooser.Show();
            e.Handled = true;
        }

        private void TaskDueDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editMoreWindow != null)
                editMoreWindow.UpdateBufferTaskInfo(selectedTaskViewModel);
            e.Handled = true;
        }

        private void More_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                (((sender as TextBox).DataContext as TaskViewModel)).IsSelected = true;
            e.Handled = true;
        }

        private void More_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only one detail window is open at a time.
            if (editMoreWindow != null)
            {
                e.Handled = true;
                return;
            }
            editMoreWindow = new EditMoreWindow();
            editMoreWindow.Closing += OnEditMoreWindowClosing;
            editMoreWindow.Topmost = false;
            editMoreWindow.UpdateBufferTaskInfo(selectedTaskViewModel);
            Window mw = Application.Current.MainWindow;
            // The difference of the two positions is the panel's vertical offset in the main
            // window, so the detail window's top lines up with the panel.
            editMoreWindow.Top = e.GetPosition(mw).Y - e.GetPosition(this).Y + mw.Top;

            double finalLeft;
            double originLeft;
            // With no room to the right on the primary screen, the window opens on the left
            // instead. For Left 1000, ActualWidth 300, Width 250 and screen width 1440: 1550 >
            // 1440, so finalLeft = 1000 and originLeft = 750.
            if (mw.Left + mw.ActualWidth + editMoreWindow.Width > SystemParameters.PrimaryScreenWidth)
            {
                finalLeft = Math.Min(mw.Left, mw.Left + mw.ActualWidth - editMoreWindow.Width);
                originLeft = mw.Left - editMoreWindow.Width;
            }
            else
            {
                finalLeft = Math.Max(mw.Left, mw.Left + mw.ActualWidth - editMoreWindow.Width);
                originLeft = mw.Left + mw.ActualWidth;
            }
            bool mainWindowTopmost = mw.Topmost;
            mw.Topmost = true;
            

            // The window slides from finalLeft, where it sits over the main window, out to
            // originLeft beside it. The main window is kept topmost meanwhile so the slide appears
            // to come from behind it.
            DoubleAnimation doubleAnimation = new DoubleAnimation(finalLeft, originLeft, TimeSpan.FromSeconds(0.5));
            doubleAnimation.Completed += (object animation, EventArgs args) =>
                {
                    mw.Topmost = mainWindowTopmost;
                    editMoreWindow.Owner = mw;

                    Binding leftBinding = new Binding("Left");
                    leftBinding.Source = mw;
                    leftBinding.Converter = editMoreWindow.Resources["WindowLeftConverter"] as IValueConverter;
                    leftBinding.ConverterParameter = editMoreWindow;

                    Binding topBinding = new Binding("Top");
                    topBinding.Source = mw;
                    topBinding.Converter = editMoreWindow.Resources["WindowTopConverter"] as IValueConverter;
                    topBinding.ConverterParameter = editMoreWindow;

                    editMoreWindow.SetBinding(Window.LeftProperty, leftBinding);
                    editMoreWindow.SetBinding(Window.TopProperty, topBinding);
                    // Removing the finished animation lets the Left binding take effect; otherwise
                    // the held animated value would hide it and the window would not follow the
                    // main window.
                    editMoreWindow.BeginAnimation(Window.LeftProperty, null);

                };

            editMoreWindow.Left = finalLeft;
            editMoreWindow.Show();
            editMoreWindow.BeginAnimation(Window.LeftProperty, doubleAnimation, HandoffBehavior.Compose);
            e.Handled = true;
        }

        private void OnEditMoreWindowClosing(object sender, CancelEventArgs e)
        {
            // Pending edits go to the currently selected task, and only when the window reports
            // Update.
            if (editMoreWindow.Update)
                editMoreWindow.UpdateTaskInfo(selectedTaskViewModel);
            BindingOperations.ClearAllBindings(editMoreWindow);
            // Dropping the reference lets the next double-click open a new window.
            editMoreWindow = null;
        }

        /// <summary>
        /// Saves height and expanded tasks for the constructor to read back.
        /// </summary>
        private void onMainWindowClosing(object sender, CancelEventArgs e)
        {
            MyLogicControl.SetMetaData("TaskPanel Height", this.Height.ToString());
            MyLogicControl.SetMetaData("Expanded Tasks", todoList.GetExpandedTaskViewModelsID());
        }

        private void OnCountDownButtonClicked(object sender, RoutedEventArgs e)
        {
            SwitchDueDateDisplay();
            e.Handled = true;
        }

        private void OnDeleteButtonClicked(object sender, RoutedEventArgs e)
        {
            if (selectedTaskViewModel != null)
                DeleteTask(selectedTaskViewModel);
            e.Handled = true;
        }

        private void OnAddButtonClicked(object sender, RoutedEventArgs e)
        {
            if (selectedTaskViewModel == null)
                AddSubTask(todoList.RootTask);
            else
                AddSubTask(selectedTaskViewModel.Parent);
            e.Handled = true;
        }

        private void OnCalendarChooserIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Applies the chosen date once the calendar hides. An empty string means nothing was
            // picked. The selection is then cleared so the next opening starts blank.
            if (e.NewValue.Equals(false))
            {
                var date = calendarChooser.SelectedDate;
                if (!date.Equals(""))
                    selectedTaskViewModel.DueDate = DateTime.Parse(date);
                calendarChooser.ClearDateSelection();
            }
        }

        private void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            TaskViewModel parent = null;
            int position = 0;
            // Dispatch depends on the header strings in TaskContextMenu matching these labels.
            switch ((sender as MenuItem).Header as string)
            {
                case "Add Subtask":
                    AddSubTask(selectedTaskViewModel);
                    break;
                case "Add Task Before":
                    parent = selectedTaskViewModel.Parent;
                    // Inserting at the selected item's index pushes it down one.
                    position = parent.Children.IndexOf(selectedTaskViewModel);
                    AddNewDefaultTask(selectedTaskViewModel.Parent, position);
                    break;
                case "Add Task After":
                    parent = selectedTaskViewModel.Parent;
                    position = parent.Children.IndexOf(selectedTaskViewModel) + 1;
                    AddNewDefaultTask(parent, position);
                    break;
                case "Delete":
                    DeleteTask(selectedTaskViewModel);
                    break;
                default:
                    break;
            }
            e.Handled = true;
        }

        private void Thumbs_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Edge thumbs scroll horizontally by the drag delta, clamped to the scroll range.
            double newHorizontalOffset = treeViewScrollViewer.HorizontalOffset + e.HorizontalChange;
            newHorizontalOffset = Math.Max(newHorizontalOffset, 0);
            newHorizontalOffset = Math.Min(newHorizontalOffset, treeViewScrollViewer.ExtentWidth - treeViewScrollViewer.ViewportWidth);
            treeViewScrollViewer.ScrollToHorizontalOffset(newHorizontalOffset);
            e.Handled = true;
        }

        private void TaskUpdateHandler(object sender, TaskUpdateEvent e)
        {
            if(e is TaskSetDoneUpdateEvent)
            {
                TaskSetDoneUpdateEvent evt = e as TaskSetDoneUpdateEvent;
                // The done flag is set, then the item moves within its parent from SrcPos to
                // DstPos.
                var tvm = todoList.GetTaskViewModel(evt.ID);
                tvm.IsDone = evt.IsDone;
                todoList.MoveTaskViewModel(tvm.Parent, evt.SrcPos, evt.DstPos, true);
            }
            else if(e is TaskSyncUpdateEvent)
            {
                // A sync rebuilds the whole tree from the logic layer's root.
                todoList.ResetRootTask(MyLogicControl.GetTaskRoot());
            }
        }
    }
}
