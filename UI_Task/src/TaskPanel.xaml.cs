using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;

using UI_CustomTag;
using Logic;
using seltaRenInterface;
using seltaRenInterface.Data;
using seltaRenInterface.Logic;

using System.Windows.Ink;

namespace UI_Task
{
    public partial class TaskPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every panel: the origin passed to TranslatePoint to get a row's top-left
        /// corner in GridContainer coordinates.
        /// </summary>
        public static readonly Point pointZero = new Point(0, 0);
        public static readonly double fontSize = 11;
        /// <summary>
        /// Set by each constructor from the named font family. The constructor throws when no glyph
        /// typeface is found, so the field is set once construction succeeds.
        /// </summary>
        public static GlyphTypeface glyphTypeface;
        /// <summary>
        /// Chooses what OnEditMoreWindowClosing does with the window's buffer: Add creates a new
        /// task and fills it, Edit writes into the selected one.
        /// </summary>
        private enum EditMode
        {
            Add,
            Edit
        }

        private TodoListViewModel todoList;
        /// <summary>
        /// The row and view model that the handlers act on. Selection events and AddNewDefaultTask
        /// set them, and they are cleared when the selection goes away.
        /// </summary>
        private TreeViewItem selectedTreeViewItem;
        private TaskViewModel selectedTaskViewModel;
        /// <summary>
        /// The single open add or edit window, or null. Both openers return at once while one
        /// exists, and the closing handler sets the field back to null.
        /// </summary>
        private EditMoreWindow editMoreWindow;
        private CalendarChooser calendarChooser;
        /// <summary>
        /// Found in TaskPanel_Loaded. It is used for horizontal scrolling and to keep
        /// dragStartPoint in step with vertical scrolling during a drag.
        /// </summary>
        private ScrollViewer treeViewScrollViewer;
        private EditMode editMode;

        /// <summary>
        /// Write-only. Assigning false disables the restore button and deletes all restored tasks
        /// in the logic layer; assigning true does nothing.
        /// </summary>
        public bool isRestoreCleared
        {
            set
            {
                if (!value)
                {
                    restore_button.IsEnabled = value;
                    MyLogicControl.DeleteAllRestoredTasks();
                }
            }
        }

        /// <summary>
        /// isDown means the left button went down on a selected row and a drag may start.
        /// isDragging means the pointer has passed the system drag distance and the adorner is
        /// shown. DragFinished clears both.
        /// </summary>
        private bool isDown;
        private bool isDragging;
        /// <summary>
        /// Held in GridContainer coordinates. It is shifted by vertical scroll changes so the
        /// adorner offset stays measured against the content.
        /// </summary>
        private Point dragStartPoint;
        private TreeViewItem originalElement;
        private TreeViewItemAdorner overlayElement;
        private int dropPosition;
        /// <summary>
        /// Last row that passed CanDropOn. It is kept so the hint line and dropPosition stay put
        /// while the pointer is over a row that cannot take the drop.
        /// </summary>
        private TreeViewItem lastDragOverItem;
        private Cursor cursorBeforeDrag;

        /// <summary>
        /// Height to restore when the panel expands again. It is set each time the panel collapses,
        /// and it is saved in place of Height when the window closes collapsed.
        /// </summary>
        private double OldHeight;

        private bool isDueDateCountDown;
        /// <summary>
        /// PropertyChanged is raised only when the value actually changes. SwitchDueDateDisplay
        /// flips this flag and swaps the template to match.
        /// </summary>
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

        private bool isExpand;
        /// <summary>
        /// Whether the task list is shown. OnExpandButtonClicked toggles it, and its value is saved
        /// as metadata on close.
        /// </summary>
        public bool IsExpand
        {
            get
            {
                return isExpand;
            }
            set
            {
                if (isExpand != value)
                {
                    isExpand = value;
                    OnPropertyChanged("IsExpand");
                }
            }
        }

        /// <summary>
        /// Static, so each panel's constructor replaces it with the factory's object, and all
        /// static users see that one.
        /// </summary>
        public static seltaRenInterface.Logic.ILogicControl MyLogicControl { get; set; }

        /// <summary>
        /// The order matters. The logic control and its event handlers come first. The view model
        /// is built from the task root and given its saved expanded tasks before it becomes the
        /// DataContext. The saved height is applied last. Missing or unparsable metadata falls back
        /// to expanded and a height of 160.
        /// </summary>
        public TaskPanel()
        {
            InitializeComponent();
            MyLogicControl = Logic.LogicControlFactory.GetLogicControl();
            MyLogicControl.OnTaskUpdate += TaskUpdateHandler;
            MyLogicControl.OnTagUpdate += TagUpdateHandler;
            MyLogicControl.OnUIUpdate += TaskUIUpdateHandler;
            todoList = new TodoListViewModel(MyLogicControl.GetTaskRoot());
            todoList.SetExpandedTaskViewModels(MyLogicControl.GetMetaData("Expanded Tasks"));

            calendarChooser = this.Resources["MyCalendarChooser"] as CalendarChooser;
            calendarChooser.IsVisibleChanged += OnCalendarChooserIsVisibleChanged;

            this.DataContext = todoList;
            IsDueDateCountDown = false;
            dispSwitch.Template = (ControlTemplate)this.Resources["duedayTemplate"];

            // A missing glyph typeface stops construction with an exception, so the static field
            // is never left unset.
            Typeface typeface = new Typeface(new FontFamily("黑体"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
            {
                throw new InvalidOperationException("No GlyphTypeface found");
            }

            double realHeight;
            bool realIsExpand;
            IsExpand = bool.TryParse(MyLogicControl.GetMetaData("TaskPanel Expand"), out realIsExpand) ? realIsExpand : true;
            
            Height = double.TryParse(MyLogicControl.GetMetaData("TaskPanel Height"), out realHeight) ? realHeight : 160;
            // On a collapsed start, the stored height goes to OldHeight so that expanding brings
            // it back. Height 0 with MinHeight 25 leaves a 25-pixel strip.
            if (IsExpand == false)
            {
                MinHeight = 25;
                OldHeight = Height;
                Height = 0;
                TodoList.Visibility = Visibility.Collapsed;
                bt_expand.Template = (ControlTemplate)this.Resources["downTemplate"];
            }
            else
                bt_expand.Template = (ControlTemplate)this.Resources["upTemplate"];
            // The restore button follows the logic layer's restore state from the start.
            restore_button.IsEnabled = MyLogicControl.IsRestoreTaskEnabled();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses the same defaults as AddNewDefaultTask but passes the given ID, so a restored task
        /// keeps its old ID. It returns the new view model to RestoreSubTree without touching the
        /// selection.
        /// </summary>
        private TaskViewModel AddNewDefaultRestoredTask(TaskViewModel parentTask, int pos, int ID)
        {
            ITask newTask;
            // A top-level task gets today's date and LOW priority; a subtask copies its parent's
            // due date and priority.
            if (parentTask == todoList.RootTask)
            {
                newTask = MyLogicControl.AddTask(DateTime.Today, PriorityType.LOW, "No title", "No description", parentTask.ID, pos, seltaRenConstant.DefaultTagID, ID);
            }
            else
            {
                newTask = MyLogicControl.AddTask(parentTask.DueDate, parentTask.Priority, "No title", "No description", parentTask.ID, pos, seltaRenConstant.DefaultTagID, ID);
            }
            return todoList.AddTaskViewModel(parentTask, pos, newTask);
        }

        /// <summary>
        /// Creates the task in the logic layer at index pos under parentTask, then inserts its view
        /// model at the same index.
        /// </summary>
        private void AddNewDefaultTask(TaskViewModel parentTask, int pos)
        {
            ITask newTask;
            if (parentTask == todoList.RootTask)
            {
                newTask = MyLogicControl.AddTask(DateTime.Today, PriorityType.LOW, "No title", "No description", parentTask.ID, pos, seltaRenConstant.DefaultTagID);
            }
            else
            {
                newTask = MyLogicControl.AddTask(parentTask.DueDate, parentTask.Priority, "No title", "No description", parentTask.ID, pos, seltaRenConstant.DefaultTagID);
            }
            // The new task is selected. Its row, and with it the Selected event, may come only
            // with the next layout, so the field is set here for the add window at once.
            selectedTaskViewModel = todoList.AddTaskViewModel(parentTask, pos, newTask);
        }

        /// <summary>
        /// Inserts the new task before the first done child, so open tasks stay ahead of done ones.
        /// Example: children [A, B, C done, D done] give index 2, so the new task lands between B
        /// and C. With no done child, it goes at the end.
        /// </summary>
        private void AddSubTask(TaskViewModel parentTask)
        {
            int index = 0;
            foreach (var child in parentTask.Children)
            {
                if (child.IsDone) break;
                ++index;
            }
            AddNewDefaultTask(parentTask, index);

            // The row count changed, so the hint text below the list is moved. The null arguments
            // are not read.
            OnTreeViewItemClicked(null,null);
        }

        /// <summary>
        /// Removes the task from the logic layer first, then from the view model. It then moves the
        /// hint text up to match the fewer rows.
        /// </summary>
        private void DeleteTask(TaskViewModel selectedTask)
        {
            MyLogicControl.RemoveTask(selectedTask.ID);
            todoList.RemoveTaskViewModel(selectedTask);
            OnTreeViewItemClicked(null,null);
        }

        /// <summary>
        /// Flips the flag and shows the matching template: dateTemplate when counting down,
        /// duedayTemplate otherwise.
        /// </summary>
        private void SwitchDueDateDisplay()
        {
            IsDueDateCountDown = !IsDueDateCountDown;
            if (isDueDateCountDown)
            {
                dispSwitch.Template = (ControlTemplate)this.Resources["dateTemplate"];
            }
            else
            {
                dispSwitch.Template = (ControlTemplate)this.Resources["duedayTemplate"];
            }
        }

        /// <summary>
        /// Debug helpers. PrintVisualTree writes the type name of each visual node to the console,
        /// indented one tab per level below obj.
        /// </summary>
        public static void PrintTabs(int tabs)
        {
            for (int i = 0; i < tabs; ++i)
                Console.Write("\t");
        }
        public static void PrintVisualTree(DependencyObject obj, int tabs)
        {
            PrintTabs(tabs);
            Console.WriteLine(obj.GetType().Name);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); ++i)
                PrintVisualTree(VisualTreeHelper.GetChild(obj, i), tabs + 1);
        }

        /// <summary>
        /// A lazy, depth-first, pre-order walk below subRoot; subRoot itself is not tested. It
        /// yields every FrameworkElement whose Name matches, including matches nested inside other
        /// matches.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetFrameworkElementChildrenInVisualTreeByName(DependencyObject subRoot, string name)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if (child is FrameworkElement && (child as FrameworkElement).Name == name)
                    yield return child as FrameworkElement;
                foreach (FrameworkElement fe in GetFrameworkElementChildrenInVisualTreeByName(child, name))
                    yield return fe;
            }
        }

        /// <summary>
        /// Uses the same pre-order walk but stops at the first match. Each child is tested, then
        /// its whole subtree, before the next child. Returns null when nothing below subRoot
        /// matches.
        /// </summary>
        public static FrameworkElement GetFirstFrameworkElementChildInVisualTreeByName(DependencyObject subRoot, string name)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if (child is FrameworkElement && (child as FrameworkElement).Name == name)
                    return child as FrameworkElement;
                FrameworkElement res = GetFirstFrameworkElementChildInVisualTreeByName(child, name);
                if (res != null) return res;
            }
            return null;
        }

        /// <summary>
        /// With exactType true, a node must be of type T exactly; with false, subclasses of T also
        /// count. Nodes are yielded lazily in pre-order, so the tree is walked as the caller
        /// enumerates.
        /// </summary>
        public static IEnumerable<T> GetChildrenInVisualTreeOfType<T>(DependencyObject subRoot, bool exactType) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if (!exactType && child is T || exactType && child.GetType() == typeof(T))
                    yield return child as T;
                foreach (T t in GetChildrenInVisualTreeOfType<T>(child, exactType))
                    yield return t;
            }
        }

        /// <summary>
        /// Returns the first match in pre-order. Each direct child is tested, then the first match
        /// among its descendants, before the next child. Returns null if there is none.
        /// </summary>
        public static T GetFirstChildInVisualTreeOfType<T>(DependencyObject subRoot, bool exactType) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                if (!exactType && child is T || exactType && child.GetType() == typeof(T))
                    return child as T;
                foreach (T t in GetChildrenInVisualTreeOfType<T>(child, exactType))
                {
                    if (t != null)
                        return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields T nodes whose value for propertyType equals propertyValue. With doSkip true, a
        /// node with a different value is passed over together with its whole subtree;
        /// GetDragOverTreeViewItem uses this to leave out hidden rows and their children. With
        /// doSkip false, only that node is left out and its descendants are still searched.
        /// </summary>
        public static IEnumerable<T> GetChildrenWithCertainPropertyInVisualTreeOfType<T>(DependencyObject subRoot, DependencyProperty propertyType, object propertyValue, bool doSkip, bool exactType) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(subRoot);
            for (int i = 0; i < childCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(subRoot, i);
                bool doYield = false;
                // An exception while reading or comparing the value is swallowed. The node is then
                // not yielded, but its subtree is still searched.
                try
                {
                    if (child.GetValue(propertyType).Equals(propertyValue))
                    {
                        if (exactType && child.GetType() != typeof(T) || !exactType && !(child is T))
                        {
                        }
                        else
                        {
                            doYield = true;
                        }
                    }
                    else
                    {
                        if (doSkip)
                        {   // property values are different, skip this child
                            continue;
                        }
                    }
                }
                catch (Exception e)
                {
                }
                if (doYield)
                    yield return child as T;
                foreach (T t in GetChildrenWithCertainPropertyInVisualTreeOfType<T>(child, propertyType, propertyValue, doSkip, exactType))
                    yield return t;
            }
        }

        /// <summary>
        /// Walks up from node, which is not itself tested, and returns the nearest matching
        /// ancestor. Returns null once the top of the visual tree is reached.
        /// </summary>
        public static T GetParentInVisualTreeOfType<T>(DependencyObject node, bool exactType) where T : DependencyObject
        {
            DependencyObject parent;
            while ((parent = VisualTreeHelper.GetParent(node)) != null)
            {
                if (exactType && parent.GetType() == typeof(T) || !exactType && parent is T)
                    return parent as T;
                node = parent;
            }
            return null;
        }

        /// <summary>
        /// A press anywhere in the panel outside the open calendar hides it. Hiding fires
        /// OnCalendarChooserIsVisibleChanged, which applies the chosen date.
        /// </summary>
        private void TaskPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (calendarChooser.IsVisible && !calendarChooser.IsMouseOver)
            {
                calendarChooser.Hide();
            }
        }

        private void TaskPanel_Loaded(object sender, RoutedEventArgs e)
        {
            calendarChooser.Owner = Application.Current.MainWindow;
            // The TreeView's ScrollViewer exists only after its template is applied; a collapsed
            // TreeView gets none from layout, so it is applied here.
            TodoList.ApplyTemplate();
            treeViewScrollViewer = GetFirstChildInVisualTreeOfType<ScrollViewer>(TodoList, true);
            // While dragging, a scroll moves the rows under the pointer, so the start point moves
            // by the same amount to keep the adorner offset right. Within 5 pixels of either end,
            // the list snaps to that end. Example: extent 500, viewport 200 and offset 297 leave 3
            // pixels, so it scrolls to the bottom; an offset of exactly 300 leaves 0 and nothing
            // is done.
            treeViewScrollViewer.ScrollChanged += (obj, scea) =>
            {
                if (isDragging)
                {
                    ScrollViewer scrollViewer = obj as ScrollViewer;
                    dragStartPoint.Y -= scea.VerticalChange;
                    if (scrollViewer.ExtentHeight - scrollViewer.ViewportHeight - scrollViewer.VerticalOffset < 5 && scrollViewer.ExtentHeight - scrollViewer.ViewportHeight - scrollViewer.VerticalOffset > 0)
                    {
                        scrollViewer.ScrollToBottom();
                    }
                    else if (scrollViewer.VerticalOffset < 5 && scrollViewer.VerticalOffset > 0)
                    {
                        scrollViewer.ScrollToTop();
                    }
                }
            };
            // Panel height, expanded state and expanded tasks are saved as metadata when the main
            // window closes.
            Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(onMainWindowClosing);
            e.Handled = true;
        }

        /// <summary>
        /// Ends a drag. The view model moves first, within its parent, from its current position to
        /// dropPosition. The logic layer then gets the same move by ID, and the drag visuals are
        /// torn down. A release without a started drag just disarms it.
        /// </summary>
        private void GridContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isDown)
            {
                if (isDragging)
                {
                    TaskViewModel movingTaskViewModel = selectedTaskViewModel;
                    todoList.MoveTaskViewModel(movingTaskViewModel.Parent, movingTaskViewModel.Position, dropPosition, true);
                    MyLogicControl.MovePosition(movingTaskViewModel.ID, dropPosition);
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
            if (selectedTreeViewItem != null && selectedTreeViewItem.IsMouseOver)
            {
                if (e.ClickCount == 1)
                {
                    TextBox title = GetFirstFrameworkElementChildInVisualTreeByName(selectedTreeViewItem, "TaskTitle") as TextBox;
                    if (!title.IsMouseOver)
                        selectedTreeViewItem.Focus();
                    if (Keyboard.FocusedElement != title)
                    {
                        isDown = true;
                        originalElement = selectedTreeViewItem;
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens until a drag is armed. Moves within the system drag distance are
        /// ignored. The first move past it starts the drag, with the selected row as the target.
        /// Later moves carry the adorner along and pick the row under the pointer.
        /// </summary>
        private void TodoList_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDown)
                return;
            Point curPos = e.GetPosition(GridContainer);
            
            TreeViewItem dragOverItem = selectedTreeViewItem;
            if (!isDragging)
            {
                if (Math.Abs(curPos.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(curPos.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragStarted();
                    lastDragOverItem = dragOverItem;
                }
                else
                    return;
            }
            else if (isDragging)
            {
                DragMoved();
                dragOverItem = GetDragOverTreeViewItem();

                if (dragOverItem != null)
                    dragOverItem.BringIntoView();
                // A row under another parent, or with a different done state, cannot take the
                // drop, so the last valid row is kept.
                if (dragOverItem == null || !CanDropOn(dragOverItem))
                    dragOverItem = lastDragOverItem;
                else
                    lastDragOverItem = dragOverItem;
            }

            Point desPos = dragOverItem.TranslatePoint(pointZero, GridContainer);
            Size desSize = dragOverItem.DesiredSize;

            // The hint line spans the grid, less 15 pixels on each side.
            DragHintLine.X1 = 15;
            DragHintLine.X2 = GridContainer.ActualWidth - 15;

            
            // The half of the target row that holds the pointer picks above or below. Positions
            // are sibling indexes taken before the dragged task is removed, so the index shifts by
            // one where removing it would move the target. Example: with the dragged task at 5,
            // the lower half of row 2 gives 3 and the upper half gives 2; the lower half of row 7
            // gives 7 and the upper half gives 6.
            if (curPos.Y - desPos.Y > desSize.Height / 2) // drop below that element
            {
                DragHintLine.Y1 = DragHintLine.Y2 = desPos.Y + desSize.Height;
                if ((dragOverItem.DataContext as TaskViewModel).Position < (originalElement.DataContext as TaskViewModel).Position)
                    dropPosition = (dragOverItem.DataContext as TaskViewModel).Position + 1;
                else
                    dropPosition = (dragOverItem.DataContext as TaskViewModel).Position;
            }
            else   // drop above that element
            {
                DragHintLine.Y1 = DragHintLine.Y2 = desPos.Y;
                if ((dragOverItem.DataContext as TaskViewModel).Position > (originalElement.DataContext as TaskViewModel).Position)
                    dropPosition = (dragOverItem.DataContext as TaskViewModel).Position - 1;
                else
                    dropPosition = (dragOverItem.DataContext as TaskViewModel).Position;
            }
            // Keeps the hint line within the list's height when the target row is partly scrolled
            // out of view.
            if (DragHintLine.Y1 < 0)
            {
                DragHintLine.Y1 = DragHintLine.Y2 = 0;
            }
            else if (DragHintLine.Y1 > TodoList.ActualHeight)
            {
                DragHintLine.Y1 = DragHintLine.Y2 = TodoList.ActualHeight;
            }
            DragHintLine.Visibility = Visibility.Visible;
            e.Handled = true;
        }

        /// <summary>
        /// When the sender is the tree, the current row is deselected and the tree takes focus. A
        /// double click opens the add window. The event is marked handled in every case.
        /// </summary>
        private void TodoList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView)
            {
                if (selectedTreeViewItem != null)
                    selectedTreeViewItem.IsSelected = false;
                (sender as TreeView).Focus();
            }
            e.Handled = true;
            if (e.ClickCount == 2)
                OpenAddWindow(sender, e);
        }

        /// <summary>
        /// With no selection left, the selected row is forgotten and any open add or edit window is
        /// closed, which runs OnEditMoreWindowClosing.
        /// </summary>
        private void TodoList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            selectedTaskViewModel = e.NewValue as TaskViewModel;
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

        /// <summary>
        /// Shift with Left or Right scrolls the tree 5 pixels sideways, clamped between 0 and
        /// extent minus viewport. Marking the key handled in the preview phase keeps it from
        /// reaching the KeyDown handlers.
        /// </summary>
        private void TodoList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        double x = treeViewScrollViewer.HorizontalOffset - 5;
                        treeViewScrollViewer.ScrollToHorizontalOffset(Math.Max(x, 0.0));
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        double x = treeViewScrollViewer.HorizontalOffset + 5;
                        treeViewScrollViewer.ScrollToHorizontalOffset(Math.Min(x, treeViewScrollViewer.ExtentWidth - treeViewScrollViewer.ViewportWidth));
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Insert adds a task: at root level when nothing is selected, otherwise as a sibling of
        /// the selected task, or as its child when Ctrl is held. Delete removes the selected task
        /// and refreshes the restore button. F2 starts editing the title of the focused row. Ctrl+D
        /// switches the due-date display. Escape cancels a drag without moving anything.
        /// </summary>
        private void TodoList_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Insert:
                    if (selectedTaskViewModel == null)
                        AddSubTask(todoList.RootTask);
                    else
                        AddSubTask((Keyboard.Modifiers & ModifierKeys.Control) == 0 ? selectedTaskViewModel.Parent : selectedTaskViewModel);
                    e.Handled = true;
                    break;
                case Key.Delete:
                    if (selectedTaskViewModel != null)
                    {
                        DeleteTask(selectedTaskViewModel);
                    }
                    restore_button.IsEnabled = MyLogicControl.IsRestoreTaskEnabled();
                    e.Handled = true;
                    break;
                case Key.F2:
                    // The title is kept unfocusable outside editing. It is made focusable just
                    // before it is focused, and TaskTitle_PreviewLostKeyboardFocus turns that back
                    // off.
                    if (selectedTreeViewItem != null && Keyboard.FocusedElement is TreeViewItem)
                    {
                        TextBox title = GetFirstFrameworkElementChildInVisualTreeByName(selectedTreeViewItem, "TaskTitle") as TextBox;
                        title.Focusable = true;
                        title.Focus();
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
                case Key.Escape:
                    if (isDragging)
                    {
                        DragFinished();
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
        
        /// <summary>
        /// Runs for the row that became selected, and that row takes focus. If the left button is
        /// still down, a drag is armed from this row, so a task can be picked and dragged in one
        /// press.
        /// </summary>
        private void TodoListItem_Selected(object sender, RoutedEventArgs e)
        {
            selectedTreeViewItem = e.OriginalSource as TreeViewItem;
            if (selectedTreeViewItem != null)
            {
                selectedTreeViewItem.Focus();
                selectedTaskViewModel = (sender as TreeView).SelectedItem as TaskViewModel;
                // An open edit window follows the selection. The add window keeps its values,
                // also while its own new task is being selected.
                if (editMoreWindow != null && editMode == EditMode.Edit)
                    editMoreWindow.UpdateBufferTaskInfo(selectedTaskViewModel);
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    isDown = true;
                    originalElement = selectedTreeViewItem;
                }
            }
        }

        /// <summary>
        /// While the title is not being edited, a single click selects the task and a double click
        /// starts editing. The press is marked handled in both cases.
        /// </summary>
        private void TaskTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox title = sender as TextBox;
            if (Keyboard.FocusedElement != title)
            {
                if (e.ClickCount == 1)
                    (title.DataContext as TaskViewModel).IsSelected = true;
                else if (e.ClickCount == 2)
                    title.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Makes the title focusable on a double click when it is not already being edited.
        /// </summary>
        private void TaskTitle_PreviewMouseDoubleClick(object sender, EventArgs e)
        {
            TextBox title = sender as TextBox;
            if (Keyboard.FocusedElement != title)
                title.Focusable = true;
        }

        /// <summary>
        /// A right press selects the task under the pointer, so the context menu acts on it through
        /// selectedTaskViewModel.
        /// </summary>
        private void TaskTitle_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (((sender as TextBox).DataContext as TaskViewModel)).IsSelected = true;
            e.Handled = true;
        }

        /// <summary>
        /// Enter ends editing by focusing the row, and the lost-focus handler then saves the text.
        /// Escape first puts back the stored title, so that handler saves it unchanged.
        /// </summary>
        private void TaskTitle_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                selectedTreeViewItem.Focus();
            }
            else if (e.Key == Key.Escape)
            {
                (sender as TextBox).Text = selectedTaskViewModel.Title;
                selectedTreeViewItem.Focus();
            }
        }

        /// <summary>
        /// While editing, the TextBox shows the full Title instead of the trimmed bound text.
        /// Setting Text here replaces the binding until the lost-focus handler restores it. All the
        /// text is selected so it can be typed over.
        /// </summary>
        private void TaskTitle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox title = sender as TextBox;
            title.Text = selectedTaskViewModel.Title;

            title.CaretIndex = 0;
            title.SelectAll();
            
            e.Handled = true;
        }

        /// <summary>
        /// Ends editing. The title becomes unfocusable again, and the typed text goes to the open
        /// window's buffer and to the task's Title. The TextBox is then bound again, one way, to
        /// TrimmedTitle.
        /// </summary>
        private void TaskTitle_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox title = sender as TextBox;
            title.Focusable = false;

            if (editMoreWindow != null)
                editMoreWindow.UpdateBufferTaskTitle(title.Text);
            (title.DataContext as TaskViewModel).Title = title.Text;
            Binding bindTitle = new Binding("TrimmedTitle");
            bindTitle.Mode = BindingMode.OneWay;
            title.SetBinding(TextBox.TextProperty, bindTitle);
        }

        /// <summary>
        /// A single click selects the task; the press is marked handled in every case.
        /// </summary>
        private void TaskDueDate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                ((sender as TextBox).DataContext as TaskViewModel).IsSelected = true;
            e.Handled = true;
        }

        private void TaskDueDate_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (((sender as TextBox).DataContext as TaskViewModel)).IsSelected = true;
            e.Handled = true;
        }

        /// <summary>
        /// Opens the calendar 5 pixels right of and below the pointer, offset by the main window's
        /// screen position, showing the selected task's due date. The chosen date is applied when
        /// the calendar hides.
        /// </summary>
        private void TaskDueDate_PreviewMouseDoubleClick(object sender, MouseEventArgs e)
        {
            Point curPos = e.GetPosition(null);
            calendarChooser.Top = Application.Current.MainWindow.Top + curPos.Y + 5;
            calendarChooser.Left = Application.Current.MainWindow.Left + curPos.X + 5;
            calendarChooser.Owner = Application.Current.MainWindow;
            calendarChooser.DisplayDate(selectedTaskViewModel.DueDate);
            calendarChooser.Show();
            e.Handled = true;
        }

        /// <summary>
        /// Keeps an open add or edit window's buffer in step when the due date text changes, for
        /// example after a calendar pick.
        /// </summary>
        private void TaskDueDate_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editMoreWindow != null)
                editMoreWindow.UpdateBufferTaskInfo(selectedTaskViewModel);
            e.Handled = true;
        }

        /// <summary>
        /// Uses the same selection rule as the title and due-date fields.
        /// </summary>
        private void More_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                ((sender as TextBox).DataContext as TaskViewModel).IsSelected = true;
            e.Handled = true;
        }

        /// <summary>
        /// Opens the edit window for the selected task unless a window is already open. The window
        /// starts at x0, under the main window, and slides over half a second to x1 beside it: on
        /// the right when it fits on the primary screen, otherwise on the left. Example: main
        /// window Left 100, width 300 and an edit window 250 wide on a 1920-wide screen give 650,
        /// which fits, so x0 = max(100, 150) = 150 and x1 = 400.
        /// </summary>
        private void More_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (editMoreWindow != null)
            {
                e.Handled = true;
                return;
            }
            editMode = EditMode.Edit;
            editMoreWindow = new EditMoreWindow();
            editMoreWindow.Title.Text = "Edit task";
            editMoreWindow.Closing += OnEditMoreWindowClosing;
            editMoreWindow.Topmost = false;
            editMoreWindow.UpdateBufferTaskInfo(selectedTaskViewModel);

            Window mw = Application.Current.MainWindow;
            // Aligns the window's top with this panel's top on screen. The pointer's Y within the
            // main window, minus its Y within the panel, gives the panel's offset.
            editMoreWindow.Top = e.GetPosition(mw).Y - e.GetPosition(this).Y + mw.Top;
            double x0, x1;
            if (mw.Left + mw.ActualWidth + editMoreWindow.Width > SystemParameters.PrimaryScreenWidth)
            {
                x0 = Math.Min(mw.Left, mw.Left + mw.ActualWidth - editMoreWindow.Width);
                x1 = mw.Left - editMoreWindow.Width;
            }
            else
            {
                x0 = Math.Max(mw.Left, mw.Left + mw.ActualWidth - editMoreWindow.Width);
                x1 = mw.Left + mw.ActualWidth;
            }

            // The main window stays topmost during the slide, so it covers the window's starting
            // position, and is restored afterwards.
            bool mainWindowTopmost = mw.Topmost;
            mw.Topmost = true;
            DoubleAnimation moveWindow = new DoubleAnimation(x0, x1, TimeSpan.FromSeconds(0.5));
            moveWindow.Completed += delegate
            {
                mw.Topmost = mainWindowTopmost;
                // The window may have been closed while it slid out.
                if (editMoreWindow == null)
                    return;
                // After the slide, the main window owns the window, and its Left and Top are bound
                // through converters to the main window's, so it follows moves. Removing the
                // animation lets the bound Left take effect, since an active animation's value
                // would override it.
                editMoreWindow.Owner = mw;
                Binding myBindingLeft = new Binding("Left")
                {
                    Source = mw,
                    Converter = editMoreWindow.Resources["WindowLeftConverter"] as IValueConverter,
                    ConverterParameter = editMoreWindow
                };
                Binding myBindingTop = new Binding("Top")
                {
                    Source = mw,
                    Converter = editMoreWindow.Resources["WindowTopConverter"] as IValueConverter,
                    ConverterParameter = editMoreWindow
                };
                editMoreWindow.SetBinding(Window.LeftProperty, myBindingLeft);
                editMoreWindow.SetBinding(Window.TopProperty, myBindingTop);
                editMoreWindow.BeginAnimation(Window.LeftProperty, null);
            };

            editMoreWindow.Left = x0;
            editMoreWindow.Show();
            editMoreWindow.BeginAnimation(Window.LeftProperty, moveWindow, HandoffBehavior.Compose);
            e.Handled = true;
        }

        /// <summary>
        /// Runs when the add or edit window closes. If its Update flag is true, Edit mode writes
        /// the buffer into the selected task. Add mode first adds a default task beside the
        /// selected one, or at root level, which makes the new task selectedTaskViewModel, then
        /// writes the buffer into it. Bindings are cleared and the field reset so a new window can
        /// open.
        /// </summary>
        private void OnEditMoreWindowClosing(object sender, CancelEventArgs e)
        {
            if (editMoreWindow.Update == true)
            {
                if (editMode == EditMode.Edit)
                    editMoreWindow.UpdateTaskInfo(selectedTaskViewModel);
                else
                {
                    if (selectedTaskViewModel == null)
                        AddSubTask(todoList.RootTask);
                    else
                        AddSubTask(selectedTaskViewModel.Parent);
                    editMoreWindow.UpdateTaskInfo(selectedTaskViewModel);
                }
            }
            BindingOperations.ClearAllBindings(editMoreWindow);
            editMoreWindow = null;
        }

        /// <summary>
        /// When collapsed, Height is 0, so OldHeight is stored as the height to come back to. The
        /// expanded task IDs are saved too, and the constructor reads them back.
        /// </summary>
        private void onMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (IsExpand)
            {
                MyLogicControl.SetMetaData("TaskPanel Height", Height.ToString());
                MyLogicControl.SetMetaData("TaskPanel Expand", IsExpand.ToString());
            }
            else
            {
                MyLogicControl.SetMetaData("TaskPanel Height", OldHeight.ToString());
                MyLogicControl.SetMetaData("TaskPanel Expand", IsExpand.ToString());
            }
            MyLogicControl.SetMetaData("Expanded Tasks", todoList.GetExpandedTaskViewModelsID());
        }

        private void OnCountDownButtonClicked(object sender, RoutedEventArgs e)
        {
            SwitchDueDateDisplay();
            e.Handled = true;
        }

        /// <summary>
        /// Counts the rows shown below t: one per child, plus, for each expanded child, the rows
        /// below that child.
        /// </summary>
        private int calcHeight(TaskViewModel t)
        {
            int height = 0;
            foreach (var child in t.Children)
            {
                if (child.IsExpanded)
                {
                    height += 1 + calcHeight(child);
                }
                else
                {
                    height += 1;
                }
            }
            return height;
        }

        /// <summary>
        /// Moves the hint text to just under the last visible row, at 22 pixels per row after a
        /// 30-pixel top. Example: three top-level tasks, the first expanded with two collapsed
        /// children, give 1+2+1+1 = 5 rows and a top margin of 140.
        /// </summary>
        private void OnTreeViewItemClicked(object sender, RoutedEventArgs e)
        {
            var roots = todoList.RootTask.Children;
            int height = 0;
            foreach (var t in roots)
            {
                if (t.IsExpanded)
                {
                    height += 1 + calcHeight(t);
                }
                else
                {
                    height += 1;
                }
            }
            tb_hint.Margin = new Thickness(1.0, 30 + height * 22, 1.0, 0.0);
        }

        private void OnExpandLabelClicked(object sender, RoutedEventArgs e)
        {
            OnExpandButtonClicked(sender, e);
        }

        /// <summary>
        /// Collapsing saves the current height in OldHeight, shrinks the panel to a 25-pixel
        /// minimum and hides the list. Expanding restores OldHeight with a 64-pixel minimum.
        /// </summary>
        private void OnExpandButtonClicked(object sender, RoutedEventArgs e)
        {
            if (IsExpand)
            {
                IsExpand = false;
                taskLabel.ToolTip = "Expand task panel";
                MinHeight = 25;
                OldHeight = Height;
                Height = 0;
                TodoList.Visibility = Visibility.Collapsed;
                bt_expand.Template = (ControlTemplate)this.Resources["downTemplate"];
            }
            else
            {
                IsExpand = true;
                taskLabel.ToolTip = "Collapse task panel";
                MinHeight = 64;
                Height = OldHeight;
                TodoList.Visibility = Visibility.Visible;
                bt_expand.Template = (ControlTemplate)this.Resources["upTemplate"];
            }
        }

        /// <summary>
        /// Deletes the selected task, if any, and refreshes the restore button from the logic
        /// layer.
        /// </summary>
        private void OnDeleteButtonClicked(object sender, RoutedEventArgs e)
        {
            if (selectedTaskViewModel != null)
                DeleteTask(selectedTaskViewModel);
            restore_button.IsEnabled = MyLogicControl.IsRestoreTaskEnabled();
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the most recently deleted subtree under its old parent, found by ID from the
        /// root, then takes it off the restore list. The button is turned off when that call
        /// returns false.
        /// </summary>
        private void OnRestoreButtonClicked(object sender, RoutedEventArgs e)
        {
            ITask restoreTask = MyLogicControl.GetLastRestoredTask();
            TaskViewModel parent = todoList.RootTask.FindITaskByID(restoreTask.ParentID);
            RestoreSubTree(parent, restoreTask);
            if (!MyLogicControl.DeleteTaskFromRestoreList(restoreTask))
                restore_button.IsEnabled = false;
            e.Handled = true;
        }

        /// <summary>
        /// Recreates restoredRoot with its old ID at its old position, clamped to the parent's
        /// child count, and copies its fields. Each child is then restored under it in order.
        /// Example: a saved position of 7 under a parent that now holds 4 children becomes 4, the
        /// end.
        /// </summary>
        private void RestoreSubTree(TaskViewModel parentTaskViewModel, ITask restoredRoot)
        {
            int pos = restoredRoot.Position;
            if (restoredRoot.Position > parentTaskViewModel.Children.Count)
                pos = parentTaskViewModel.Children.Count;
            TaskViewModel newTaskViewModel = AddNewDefaultRestoredTask(parentTaskViewModel, pos, restoredRoot.ID);

            // An empty title is restored as the default text.
            newTaskViewModel.Title = string.IsNullOrEmpty(restoredRoot.Title) ? "No title" : restoredRoot.Title;           
            newTaskViewModel.DueDate = restoredRoot.DueDate;

            newTaskViewModel.Priority = restoredRoot.Priority;
            newTaskViewModel.Description = restoredRoot.Description;
            // The tag is looked up by its label, which brings back a tag removed meanwhile.
            newTaskViewModel.Tag = MyLogicControl.UpdateRestoredTag(restoredRoot.TagLabel);

            foreach (var task in restoredRoot.SonList)
                RestoreSubTree(newTaskViewModel, task);
            OnTreeViewItemClicked(null, null);
        }

        private void OnAddButtonClicked(object sender, RoutedEventArgs e)
        {
            OpenAddWindow(sender, e);
        }

        /// <summary>
        /// Opens the add window with an empty buffer unless a window is already open. It slides out
        /// from the main window the same way the edit window does, but lines up with the main
        /// window's top. It gets an owner afterwards and is not bound to follow the main window.
        /// The task itself is created when the window closes.
        /// </summary>
        private void OpenAddWindow(object sender, RoutedEventArgs e)
        {
            if (editMoreWindow != null)
            {
                e.Handled = true;
                return;
            }
            editMode = EditMode.Add;
            editMoreWindow = new EditMoreWindow();
            editMoreWindow.Title.Text = "Add task";
            editMoreWindow.Closing += OnEditMoreWindowClosing;
            editMoreWindow.Topmost = false;
            editMoreWindow.UpdateBufferTaskInfo(null);

            Window mw = Application.Current.MainWindow;
            editMoreWindow.Top = mw.Top;
            double x0, x1;
            if (mw.Left + mw.ActualWidth + editMoreWindow.Width > SystemParameters.PrimaryScreenWidth)
            {
                x0 = Math.Min(mw.Left, mw.Left + mw.ActualWidth - editMoreWindow.Width);
                x1 = mw.Left - editMoreWindow.Width;
            }
            else
            {
                x0 = Math.Max(mw.Left, mw.Left + mw.ActualWidth - editMoreWindow.Width);
                x1 = mw.Left + mw.ActualWidth;
            }

            bool mainWindowTopmost = mw.Topmost;
            mw.Topmost = true;
            DoubleAnimation moveWindow = new DoubleAnimation(x0, x1, TimeSpan.FromSeconds(0.5));
            moveWindow.Completed += delegate
            {
                mw.Topmost = mainWindowTopmost;
                // The window may have been closed while it slid out.
                if (editMoreWindow == null)
                    return;
                editMoreWindow.Owner = mw;
            };

            editMoreWindow.Left = x0;
            editMoreWindow.Show();
            editMoreWindow.BeginAnimation(Window.LeftProperty, moveWindow, HandoffBehavior.Compose);
            e.Handled = true;
        }
        
        /// <summary>
        /// When the calendar hides, a non-empty selected date string is parsed into the selected
        /// task's due date. The selection is then cleared, so the next opening starts with none.
        /// </summary>
        private void OnCalendarChooserIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false))
            {
                string date = calendarChooser.SelectedDate;
                if (date != "")
                {
                    selectedTaskViewModel.DueDate = DateTime.Parse(date);
                }
                calendarChooser.ClearDateSelection();
            }
        }

        /// <summary>
        /// Acts on the menu item according to its header text. Add Task Before inserts at the
        /// selected task's index among its siblings, pushing it down; Add Task After inserts at the
        /// next index. Example: a selected task at index 2 gives 2 or 3.
        /// </summary>
        private void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
        {
            TaskViewModel parentTaskViewModel = null;
            int pos = 0;
            switch ((sender as MenuItem).Header as string)
            {
                case "Add Subtask":
                    AddSubTask(selectedTaskViewModel);
                    break;
                case "Add Task Before":
                    parentTaskViewModel = selectedTaskViewModel.Parent;
                    pos = parentTaskViewModel.Children.IndexOf(selectedTaskViewModel);
                    AddNewDefaultTask(selectedTaskViewModel.Parent, pos);
                    break;
                case "Add Task After":
                    parentTaskViewModel = selectedTaskViewModel.Parent;
                    pos = parentTaskViewModel.Children.IndexOf(selectedTaskViewModel) + 1;
                    AddNewDefaultTask(parentTaskViewModel, pos);
                    break;
                case "Delete":
                    if (selectedTaskViewModel != null)
                        DeleteTask(selectedTaskViewModel);
                    restore_button.IsEnabled = true;
                    break;
                case "Move to appointment":
                    Move2Appointment(selectedTaskViewModel);
                    break;
                default:
                    break;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Creates a one-time appointment from now until an hour later, with the task's title,
        /// description and tag and a half-hour warning, then deletes the task.
        /// </summary>
        private void Move2Appointment(TaskViewModel selectedTask)
        {
            MyLogicControl.AddAppointment(DateTime.Now, DateTime.Now.AddHours(1), selectedTask.Title, selectedTask.Description, "", RepeatType.ONCE, WarningType.HALF_HOUR, selectedTask.Tag);
            DeleteTask(selectedTaskViewModel);
        }

        /// <summary>
        /// Scrolls the tree sideways by the thumb's drag, clamped between 0 and extent minus
        /// viewport.
        /// </summary>
        private void Thumbs_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double x = treeViewScrollViewer.HorizontalOffset + e.HorizontalChange;
            x = Math.Max(x, 0.0);
            x = Math.Min(x, treeViewScrollViewer.ExtentWidth - treeViewScrollViewer.ViewportWidth);
            treeViewScrollViewer.ScrollToHorizontalOffset(x);
            e.Handled = true;
        }
        
        /// <summary>
        /// Puts an adorner built from the dragged row's DockPanel over the original row. The mouse
        /// is captured to the tree so that moves and the release still arrive when the pointer
        /// leaves it. The old cursor override is saved before the drag cursor replaces it.
        /// </summary>
        private void DragStarted()
        {
            isDragging = true;
            DockPanel rowPanel = GetFirstFrameworkElementChildInVisualTreeByName(originalElement, "DockPanel") as DockPanel;

            overlayElement = new TreeViewItemAdorner(rowPanel);
            // Add the adorner to the adorner layer.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(originalElement);
            adornerLayer.Add(overlayElement);
            TodoList.CaptureMouse();

            cursorBeforeDrag = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.UpArrow;
            Mouse.UpdateCursor();
        }

        /// <summary>
        /// Shifts the adorner by how far the pointer has moved from dragStartPoint.
        /// </summary>
        private void DragMoved()
        {
            Point currentPosition = Mouse.GetPosition(GridContainer);

            // Sets the position of the visual representation of the item being dragged.
            overlayElement.LeftOffset = currentPosition.X - dragStartPoint.X;
            overlayElement.TopOffset = currentPosition.Y - dragStartPoint.Y;
        }

        /// <summary>
        /// Undoes DragStarted: cursor, mouse capture, hint line and adorner, then clears both
        /// flags. It is called on release after the move, and on Escape with no move.
        /// </summary>
        private void DragFinished()
        {
            Mouse.OverrideCursor = cursorBeforeDrag;
            Mouse.UpdateCursor();
            TodoList.ReleaseMouseCapture();
            DragHintLine.Visibility = Visibility.Collapsed;

            AdornerLayer.GetAdornerLayer(overlayElement.AdornedElement).Remove(overlayElement);
            overlayElement = null;
            isDragging = false;
            isDown = false;
        }

        /// <summary>
        /// A drop target must share the dragged task's parent and done state, so tasks reorder only
        /// among siblings in the same done group.
        /// </summary>
        private bool CanDropOn(TreeViewItem obj)
        {
            return (originalElement != null && (originalElement.DataContext as TaskViewModel).Parent == (obj.DataContext as TaskViewModel).Parent && (originalElement.DataContext as TaskViewModel).IsDone == (obj.DataContext as TaskViewModel).IsDone);
        }

        /// <summary>
        /// Walks the visible rows in pre-order. A parent row's height includes its expanded
        /// children, so once a row contains the pointer, later rows are checked only while they lie
        /// inside it. The loop stops at the first row outside the match, leaving the deepest row
        /// under the pointer, or null when there is none.
        /// </summary>
        private TreeViewItem GetDragOverTreeViewItem()
        {
            Point curPos = Mouse.GetPosition(GridContainer);
            TreeViewItem dragOverItem = null;
            foreach (TreeViewItem item in GetChildrenWithCertainPropertyInVisualTreeOfType<TreeViewItem>(TodoList, UIElement.IsVisibleProperty, true, true, true))
            {
                if (dragOverItem != null && !dragOverItem.IsAncestorOf(item))
                    break;
                Point tmpPos = item.TranslatePoint(pointZero, GridContainer);
                if (curPos.Y >= tmpPos.Y && curPos.Y <= tmpPos.Y + item.DesiredSize.Height)
                    dragOverItem = item;
            }
            return dragOverItem;
        }

        private void TaskUIUpdateHandler(object sender, UIUpdateEvent e)
        {
            // Queued, so the panel's own add or edit has put its view model in place first. The
            // tree is rebuilt only when the logic layer holds a task the tree lacks, such as an
            // appointment moved to a task.
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                if (MyLogicControl.TaskMapping.Keys.Any(id => !todoList.TaskMap.ContainsKey(id)))
                    todoList.ResetRootTask(MyLogicControl.GetTaskRoot());
            }));
        }

        /// <summary>
        /// A done change sets the task's flag, then moves it within its parent from the event's
        /// source index to its destination index. A sync event rebuilds the tree from the logic
        /// layer's root.
        /// </summary>
        private void TaskUpdateHandler(object sender, TaskUpdateEvent e)
        {
            if (e is TaskSetDoneUpdateEvent)
            {
                TaskSetDoneUpdateEvent tse = e as TaskSetDoneUpdateEvent;
                TaskViewModel t = todoList.GetTaskViewModel(tse.ID);
                t.IsDone = tse.IsDone;
                todoList.MoveTaskViewModel(t.Parent, tse.SrcPos, tse.DstPos, true);
            }
            else if (e is TaskSyncUpdateEvent)
            {
                // A sync raises this on its own thread, so the rebuild is queued on the UI thread.
                this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
                {
                    todoList.ResetRootTask(MyLogicControl.GetTaskRoot());
                }));
            }
        }

        /// <summary>
        /// A tag change reaches every task by assigning each view model's Tag to itself, so the Tag
        /// setter runs again. The work is queued on the dispatcher like the other logic-layer
        /// events.
        /// </summary>
        private void TagUpdateHandler(object sender, TagUpdateEvent e)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                foreach (var kvp in todoList.TaskMap)
                {
                    kvp.Value.Tag = kvp.Value.Tag;
                }
            }));
        }
    }
}
