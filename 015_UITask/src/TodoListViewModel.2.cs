using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiferInterface.Data;
using System.ComponentModel;
using System.Windows.Threading;

namespace UI_Task
{
    public class TodoListViewModel : INotifyPropertyChanged
    {
        private TaskViewModel rootTask;
        private Dictionary<int, TaskViewModel> taskMap;

        // Constructor
        public TodoListViewModel(ITask rootTask)
        {
            taskMap = new Dictionary<int, TaskViewModel>();
            this.rootTask = new TaskViewModel(rootTask, taskMap);
        }

        // Properties
        public ObservableCollection<TaskViewModel> TopLevelTasks
        {
            get { return rootTask.Children; }
        }

        public TaskViewModel RootTask
        {
            get { return rootTask; }
        }

        // Other functions
        public TaskViewModel GetTaskViewModel(int taskID)
        {
            if (taskMap.ContainsKey(taskID) == false)
            {
                throw new Exception("UI_Task.TodoListViewModel.GetTaskViewModel: Invalid taskID");
            }

            return taskMap[taskID];
        }

        public void AddTaskViewModel(TaskViewModel parentTask, int position, ITask addedTask)
        {
            TaskViewModel taskToAdd = new TaskViewModel(addedTask, parentTask, taskMap);
            parentTask.Children.Insert(position, taskToAdd);
            taskToAdd.IsExpanded = true;
            taskToAdd.IsSelected = true;
        }

        public void MoveTaskViewModel(TaskViewModel parentTask, int srcIndex, int dstIndex, bool animate)
        {
            if (!animate)
            {
                parentTask.Children.Move(srcIndex, dstIndex);
                return;
            }

            // Animated moves finish after this method returns, one slot every 30 ms.
            int step = dstIndex > srcIndex ? 1 : -1;
            int i = srcIndex;
            DispatcherTimer dTimer = new DispatcherTimer();
            dTimer.Interval = TimeSpan.FromMilliseconds(30);
            dTimer.Tick += delegate {
                // Stops once i reaches dstIndex; if srcIndex equals dstIndex, the first tick stops
                // the timer without moving anything.
                if (step * (dstIndex - i) <= 0)
                {
                    dTimer.Stop();
                    return;
                }
                // i is read as the source before it is stepped, so each tick shifts the task one
                // slot. For example, src 1 and dst 4 give moves 1→2, 2→3, 3→4 over three ticks.
                parentTask.Children.Move(i, i += step);
            };
            dTimer.Start();
        }

        public void RemoveTaskViewModel(TaskViewModel taskViewModel)
        {
            taskMap.Remove(taskViewModel.ID);
            ObservableCollection<TaskViewModel> siblings = taskViewModel.Parent.Children;
            siblings.RemoveAt(taskViewModel.Position);
            // Selects the sibling that slid into the removed slot, else the previous one, and
            // selects nothing if no siblings remain.
            if (siblings.Count != taskViewModel.Position)
            {
                siblings[taskViewModel.Position].IsSelected = true;
            }
            else
            {
                if (siblings.Count > 0)
                {
                    siblings[taskViewModel.Position - 1].IsSelected = true;
                }
            }
        }

        public void ResetRootTask(ITask rootTask)
        {
            // Cleared first so IDs from the old tree no longer resolve.
            taskMap.Clear();
            this.rootTask = new TaskViewModel(rootTask, taskMap);
            // Bindings hold the old root's Children, so they must be told to re-read it.
            OnPropertyChanged("TopLevelTasks");
        }

        public string GetExpandedTaskViewModelsID()
        {
            return GetExpandedTaskViewModelsID(rootTask, String.Empty);
        }

        private string GetExpandedTaskViewModelsID(TaskViewModel subRoot, string ids)
        {
            // A collapsed node ends the walk, so hidden expanded descendants are not saved. Output
            // looks like "1;5;" with a trailing separator.
            if (subRoot.IsExpanded)
            {
                ids += subRoot.ID + ";";
            }
            else
            {
                return ids;
            }

            foreach (TaskViewModel child in subRoot.Children)
            {
                ids = GetExpandedTaskViewModelsID(child, ids);
            }

            return ids;
        }

        public void SetExpandedTaskViewModels(string ids)
        {
            if (ids == null)
            {
                return;
            }

            string[] idItems = ids.Split(';');
            int result;
            foreach (string id in idItems)
            {
                // Empty pieces, such as the one after the trailing ';', are skipped. Only expands
                // nodes and never collapses any.
                if (Int32.TryParse(id, out result))
                {
                    if (taskMap.ContainsKey(result) == false)
                    {
                        throw new Exception("UI_Task.TodoListViewModel.SetExpandedTaskViewModels: Invalid taskID");
                    }

                    taskMap[result].IsExpanded = true;
                }
            }
        }

        // INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify UI for vlalue changed
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
