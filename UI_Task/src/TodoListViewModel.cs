/*
 * Keeps the tree of task view models under a hidden root, whose children are the top-level rows,
 * together with an ID-to-node map used for lookups. It adds, moves and removes nodes in place, can
 * rebuild the tree from a new root, and can save or restore which nodes are expanded as a
 * semicolon-separated ID string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using seltaRenInterface.Data;
using System.Windows.Threading;
using System.ComponentModel;

namespace UI_Task
{
    public class TodoListViewModel : INotifyPropertyChanged
    {
        TaskViewModel rootTask;   // do not contain this!
        
        readonly Dictionary<int, TaskViewModel> taskMap;

        public TodoListViewModel(ITask rootTask)
        {
            taskMap = new Dictionary<int, TaskViewModel>();
            this.rootTask = new TaskViewModel(rootTask, taskMap);
        }
        public ObservableCollection<TaskViewModel> TopLevelTasks { get { return rootTask.Children; } }
        public Dictionary<int, TaskViewModel> TaskMap { get { return taskMap; } }
        public TaskViewModel RootTask { get { return rootTask; } }

        /// <summary>
        /// Throws for an unknown ID instead of returning null.
        /// </summary>
        public TaskViewModel GetTaskViewModel(int taskID)
        {
            if (taskMap.ContainsKey(taskID) == false)
                throw new Exception("UI_Task.TodoListViewModel.GetTaskViewModel: Invalid taskID");
            return taskMap[taskID];
        }
        public TaskViewModel AddTaskViewModel(TaskViewModel parentTask, int position, ITask addedTask)
        {
            // The constructor registers the new node and all its descendants in taskMap before the
            // node is inserted.
            TaskViewModel addedTaskViewModel = new TaskViewModel(addedTask, parentTask, taskMap);
            parentTask.Children.Insert(position, addedTaskViewModel);
            // Expanding the new node also expands its ancestors, so the new node is visible before
            // it is selected.
            addedTaskViewModel.IsExpanded = true;
            addedTaskViewModel.IsSelected = true;

            return addedTaskViewModel;
        }
        public void MoveTaskViewModel(TaskViewModel parentTask, int srcIndex, int dstIndex, bool animate)
        {
            if (animate == false)
            {
                parentTask.Children.Move(srcIndex, dstIndex);
                return;
            }
            // With animation on, the item moves one slot every 30 ms. For example, moving from
            // index 1 to index 4 takes three ticks (1→2, 2→3, 3→4), and the fourth tick stops the
            // timer.
            DispatcherTimer dTimer = new DispatcherTimer();
            int step, i = srcIndex;
            step = (dstIndex > srcIndex ? 1 : -1);
            dTimer.Interval = TimeSpan.FromMilliseconds(30);
            dTimer.Tick += delegate
            {
                if (step * (dstIndex - i) <= 0)
                    dTimer.Stop();
                else
                    parentTask.Children.Move(i, i += step);
            };
            dTimer.Start();
        }
        public void RemoveTaskViewModel(TaskViewModel taskViewModel)
        {
            taskMap.Remove(taskViewModel.ID);
            ObservableCollection<TaskViewModel> siblings = taskViewModel.Parent.Children;
            // After removal, the item that moved into the same index is selected. If the removed
            // item was last, the one before it is selected, and nothing is selected when no
            // siblings remain.
            siblings.RemoveAt(taskViewModel.Position);
            if(siblings.Count != taskViewModel.Position)
                siblings[taskViewModel.Position].IsSelected = true;
            else if(siblings.Count > 0)
                siblings[taskViewModel.Position - 1].IsSelected = true;
            // Only the IDs of direct children are removed from the map here.
            foreach (TaskViewModel viewmodel in taskViewModel.Children)
                taskMap.Remove(viewmodel.ID);
        }
        public void ResetRootTask(ITask rootTask)
        {
            // The map is cleared first so that no entries from the old tree remain.
            taskMap.Clear();
            this.rootTask = new TaskViewModel(rootTask, taskMap);
            OnPropertyChanged("RootTask");
        }

        public string GetExpandedTaskViewModelsID()
        {
            return GetExpandedTaskViewModelsID(rootTask, string.Empty);
        }
        private string GetExpandedTaskViewModelsID(TaskViewModel subRoot, string ids)
        {
            // Records nodes in pre-order as "id;" and does not descend below a collapsed node. For
            // example, an expanded root 0 with an expanded child 5 gives "0;5;".
            if (subRoot.IsExpanded)
                ids = ids + subRoot.ID + ";";
            else return ids;
            foreach (TaskViewModel child in subRoot.Children)
                ids = GetExpandedTaskViewModelsID(child, ids);
            return ids;
        }
        public void SetExpandedTaskViewModels(string ids)
        {
            if (ids == null) return;
            string[] strids = ids.Split(';');
            int taskid;
            foreach (string strid in strids)
                if (int.TryParse(strid, out taskid))
                {
                    if (taskMap.ContainsKey(taskid) == false)
                        throw new Exception("UI_Task.TodoListViewModel.SetExpandedTaskViewModels: Invalid taskID");
                    taskMap[taskid].IsExpanded = true;
                }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
