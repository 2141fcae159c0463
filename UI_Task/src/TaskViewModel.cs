/*
 * Presents one task as a tree node for data binding, building its whole subtree when constructed
 * and registering every node in a shared ID map. Getters read straight from the wrapped task.
 * Setters send a full edit through TaskPanel.MyLogicControl, passing every field with one value
 * replaced, and then raise PropertyChanged. Expansion and selection state live only here and are
 * never sent to the logic layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using seltaRenInterface;
using seltaRenInterface.Data;
using System.Windows.Media;

namespace UI_Task
{
    public class TaskViewModel : INotifyPropertyChanged
    {
        readonly ObservableCollection<TaskViewModel> children;
        readonly TaskViewModel parent;
        private readonly ITask task;

        private bool isExpanded;
        private bool isSelected;

        public TaskViewModel(ITask task, Dictionary<int, TaskViewModel> taskMap)
            : this(task, null, taskMap)
        {
        }

        public TaskViewModel(ITask task, TaskViewModel parent, Dictionary<int, TaskViewModel> taskMap)
        {
            this.task = task;
            this.parent = parent;
            // If an ID is already in the map, its entry is overwritten, so the node built last for
            // that ID wins.
            if (taskMap.ContainsKey(task.ID) == false)
                taskMap.Add(task.ID, this);
            else
                taskMap[task.ID] = this;
            
            // Child nodes are built depth-first, so the whole subtree is registered in taskMap
            // before this constructor returns.
            this.children = new ObservableCollection<TaskViewModel>(
                                (from child in task.GetSons()
                                 select new TaskViewModel(child, this, taskMap))
                                .ToList<TaskViewModel>());
        }

        public ObservableCollection<TaskViewModel> Children { get { return children; } }
        public int ID { get { return task.ID; } }
        public DateTime DueDate
        {
            get { return task.DueDate; }
            set
            {
                if (task.DueDate.Equals(value)) return;
                // The other fields are taken from the current task, so only DueDate changes in
                // this edit.
                TaskPanel.MyLogicControl.EditTask(task.ID, value, task.Priority, task.Title, task.Description, task.Tag);
                OnPropertyChanged("DueDate");
            }
        }
        public PriorityType Priority
        {
            get { return task.Priority; }
            set
            {
                if (task.Priority == value) return;
                TaskPanel.MyLogicControl.EditTask(task.ID, task.DueDate, value, task.Title, task.Description, task.Tag);
                OnPropertyChanged("Priority");
            }
        }
        public string Title
        {
            get { return task.Title; }
            set
            {
                if (task.Title == value) return;
                TaskPanel.MyLogicControl.EditTask(task.ID, task.DueDate, task.Priority, value, task.Description, task.Tag);
                OnPropertyChanged("Title");
            }
        }
        public string Description
        {
            get { return task.Description; }
            set
            {
                if (task.Description == value) return;
                TaskPanel.MyLogicControl.EditTask(task.ID, task.DueDate, task.Priority, task.Title, value, task.Tag);
                OnPropertyChanged("Description");
            }
        }
        public int Tag
        {
            get { return task.Tag; }
            set
            {
                // Unlike the other setters, this one raises the notification even when the value
                // is unchanged.
                if (task.Tag != value)
                    TaskPanel.MyLogicControl.EditTask(task.ID, task.DueDate, task.Priority, task.Title, task.Description, value);
                OnPropertyChanged("Tag");
            }
        }
        public int Position { get { return task.Position; } }
        public int Level
        {
            // The root is level 0, its children are level 1, and so on, computed by walking up the
            // parent chain on every read.
            get { return parent != null ? parent.Level + 1 : 0; }
        }
        /// <summary>
        /// Does a depth-first, pre-order search of this subtree and returns null if the ID is not
        /// found.
        /// </summary>
        public TaskViewModel FindITaskByID(int objID)
        {
            if (this.ID == objID) return this;
            foreach (TaskViewModel child in Children)
            {
                var found = child.FindITaskByID(objID);
                if (found != null) return found;
            }
            return null;
        }
        #region IsExpanded/IsSelected
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                { this.isExpanded = value; this.OnPropertyChanged("IsExpanded"); }

                // Expand all the way up to the root.
                if (isExpanded && parent != null)
                    parent.IsExpanded = true;
            }
        }
        public bool IsSelected
        {
            get { return isSelected; }
            set { if (value != isSelected) { this.isSelected = value; this.OnPropertyChanged("IsSelected"); } }
        }
        #endregion // IsExpanded/IsSelected
        public bool IsDone
        {
            get { return task.IsDone; }
            set
            {
                if (task.IsDone != value)
                    TaskPanel.MyLogicControl.SetDoneTask(task.ID, value);
                // The node becomes selected even when the done state did not change.
                IsSelected = true;
                OnPropertyChanged("IsDone");
            }
        }
        public string TrimmedTitle
        {
            get
            {
                GlyphTypeface typeface = TaskPanel.glyphTypeface;
                double totalWidth = 0;
                // Glyph advance widths are in em units, so the limit is about 100
                // device-independent pixels divided by the font size. For example, at a font size
                // of 12.5 the limit is 8.0 ems.
                double truncationSize = 100.0 / TaskPanel.fontSize;
                int i = 0;
                // The loop stops after the character whose width first reaches the limit, so that
                // character is kept before the "...". An empty title returns unchanged.
                for (; i < Title.Length && totalWidth < truncationSize; i++)
                    totalWidth += typeface.AdvanceWidths[typeface.CharacterToGlyphMap[Title[i]]];
                if (i != Title.Length)
                    return Title.Substring(0, i) + "...";
                return Title;
            }
        }
        public TaskViewModel Parent { get { return parent; } }
        
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // TrimmedTitle depends on Title, so bound views also refresh the shortened text.
                if(propertyName.Equals("Title"))
                    PropertyChanged(this, new PropertyChangedEventArgs("TrimmedTitle"));
            }
        }
    }
}
