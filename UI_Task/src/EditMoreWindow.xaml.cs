/*
 * A dialog that edits a task's title, due date, priority, description and tag through a
 * TaskInfoBuffer set as its DataContext. UpdateBufferTaskInfo fills the buffer from a task, Update
 * records which button closed the window, and UpdateTaskInfo copies the buffer back into a task.
 * The tag list is rebuilt from the logic control's TagMapping at start-up and again on each tag
 * update event, which is queued onto the window's dispatcher. Due date text must parse as M/d or
 * M/d/yyyy before focus can leave the box or OK can close the window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using UI_CustomTag;
using seltaRenInterface;
using seltaRenInterface.Logic;
using Logic;

namespace UI_Task
{
    /// <summary>
    /// Interaction logic for EditMoreWindow.xaml
    /// </summary>
    public partial class EditMoreWindow : Window
    {
        /// <summary>
        /// OK sets this to true only after the date passes validation, and Cancel sets it to false;
        /// closing the window any other way leaves it unchanged.
        /// </summary>
        public bool Update { get; set; }
        /// <summary>
        /// This is static, so every window shares it and each constructor reassigns it from the
        /// factory.
        /// </summary>
        public static ILogicControl MyLogicControl;

        private TaskInfoBuffer tib;
        UI_EditTag tagPool;

        public EditMoreWindow()
        {
            InitializeComponent();
            // The buffer must exist before TagsComboBoxInit runs, because that method reads
            // tib.Tag.
            tib = new TaskInfoBuffer();
            this.DataContext = tib;
            MyLogicControl = LogicControlFactory.GetLogicControl();
            MyLogicControl.OnTagUpdate += EditMoreWindow_TagUpdate;
            // Without this, tag updates would keep reaching this window after it has closed.
            Closed += delegate { MyLogicControl.OnTagUpdate -= EditMoreWindow_TagUpdate; };
            TagsComboBoxInit();
            tagPool = UI_EditTagFactory.GetTagPool();
        }

        void EditMoreWindow_TagUpdate(object sender, TagUpdateEvent e)
        {
            // Queues the rebuild on the window's dispatcher, since combo box items may only be
            // changed on the UI thread.
            Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    TagsComboBoxInit();
                }));
        }

        /// <summary>
        /// Rebuilds the tag list from TagMapping and selects the buffer's tag, or the default tag
        /// when the buffer's tag has been removed. Each item keeps its tag ID in Tag. An empty
        /// mapping leaves the box empty with nothing selected.
        /// </summary>
        void TagsComboBoxInit()
        {
            int oldTag = MyLogicControl.TagMapping.ContainsKey(tib.Tag) ? tib.Tag : seltaRenConstant.DefaultTagID;
            TagsComboBox.Items.Clear();
            ComboBoxItem newTag;
            foreach (int oneTag in MyLogicControl.TagMapping.Keys)
            {
                newTag = new ComboBoxItem();
                newTag.Content = MyLogicControl.TagMapping[oneTag];
                newTag.Tag = oneTag;
                TagsComboBox.Items.Add(newTag);
                // Setting the selection fires OnTagsComboBoxSelectionChanged, which writes oldTag
                // into tib.Tag, so a removed tag is replaced by the default in the buffer too.
                if (oneTag == oldTag)
                    TagsComboBox.SelectedItem = newTag;
            }
        }

        /// <summary>
        /// The chosen tag goes into the buffer. Clearing the items selects nothing, which is
        /// ignored.
        /// </summary>
        private void OnTagsComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TagsComboBox.SelectedItem != null)
                tib.Tag = (int)((ComboBoxItem)TagsComboBox.SelectedItem).Tag;
        }

        /// <summary>
        /// A null task loads new-task defaults into the buffer: title "Task", the current time,
        /// normal priority and tag 0.
        /// </summary>
        public void UpdateBufferTaskInfo(TaskViewModel task)
        {
            if (task != null)
            {
                tib.Title = task.Title;
                tib.DueDate = task.DueDate;
                tib.Priority = task.Priority;
                tib.Description = task.Description;
                tib.Tag = task.Tag;
            }
            else
            {
                tib.Title = "Task";
                tib.DueDate = DateTime.Now;
                tib.Priority = PriorityType.NORMAL;
                tib.Description = string.Empty;
                tib.Tag = seltaRenConstant.DefaultTagID;
            }
            TagsComboBoxInit();
        }

        public void UpdateTaskInfo(TaskViewModel task)
        {
            // An empty or null buffer title is stored as "No title".
            task.Title = string.IsNullOrEmpty(tib.Title) ? "No title" : tib.Title;
            task.Priority = tib.Priority;
            task.Description = tib.Description;
            task.Tag = tib.Tag;
            // The due date goes last: its text change reloads this window's buffer from the task.
            task.DueDate = tib.DueDate;
        }

        public void UpdateBufferTaskTitle(string title)
        {
            tib.Title = title;
        }

        private void OnOKButtonClicked(object sender, RoutedEventArgs e)
        {
            // OK will not close while the due date text is invalid; focus goes back to the box
            // with its text selected.
            if (!IsDueDateStringValid(DueDateBox.Text))
            {
                DueDateBox.Focus();
                DueDateBox.SelectAll();
                return;
            }
            Update = true;
            this.Close();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Removing the bindings from an invalid date box unties its text from tib.DueDate
            // before the window closes.
            if (!IsDueDateStringValid(DueDateBox.Text))
            {
                BindingOperations.ClearAllBindings(DueDateBox);
            }
            Update = false;
            this.Close();
        }

        private void OnMoreButtonClicked(object sender, RoutedEventArgs e)
        {
            // The calendar opens on the buffer's date with no day selected, so picking any day,
            // even the one shown, raises SelectedDatesChanged.
            DueDateChooser.DisplayDate = DateTime.Parse(tib.DueDate.ToString());
            DueDateChooser.ClearValue(Calendar.SelectedDateProperty);
            DueDateChooser.Visibility = System.Windows.Visibility.Visible;
        }

        private void OnTagEditButtonClicked(object sender, RoutedEventArgs e)
        {
            // The tag window comes from a shared pool, so it is hidden and shown again rather than
            // created.
            tagPool.Hide();
            tagPool.Show();
        }

        private void OnDueDateChooserSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedDate is null after the ClearValue in OnMoreButtonClicked; a picked day goes
            // into the buffer and the calendar closes.
            if (DueDateChooser.SelectedDate != null)
            {
                tib.DueDate = DateTime.Parse(DueDateChooser.SelectedDate.ToString());
                DueDateChooser.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void OnGridPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click anywhere outside the open calendar closes it; the preview event sees the
            // click before any child control does.
            if (DueDateChooser.IsVisible == true && !DueDateChooser.IsMouseOver)
            {
                DueDateChooser.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void MouseLeftButtonMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnDueDateBoxPreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            TextBox t = sender as TextBox;

            if (!IsDueDateStringValid(t.Text))
            {
                // Marking the event handled keeps focus in the box until the text becomes valid.
                e.Handled = true;
                t.Focus();
                t.SelectAll();
            }
        }

        /// <summary>
        /// Also sets or clears the box's tooltip, so each call refreshes the message; for example
        /// "12/5" passes, while "2/30" and "13/1" fail because no such date exists.
        /// </summary>
        private bool IsDueDateStringValid(string date)
        {
            DateTime result;
            bool valid = true;

            // Only the month/day and month/day/year forms that DateTimeStringConverter reads back.
            if (!DateTime.TryParseExact(date, new string[] { "M/d", "M/d/yyyy" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result))
            {
                valid = false;
            }

            if (valid)
            {
                DueDateBox.ToolTip = null;
            }
            else
            {
                DueDateBox.ToolTip = "Date invalid.";
            }
            return valid;
        }
    }
}
