/*
 * Holds editable copies of a task's title, due date, priority, description and tag. Each setter
 * raises PropertyChanged only when it receives a different value, so assigning the current value
 * notifies nothing. The defaults are placeholder text, today, normal priority and the default tag.
 */
using seltaRenInterface;
using seltaRenInterface.Logic;
using Logic;
using System;
using System.ComponentModel;

namespace UI_Task
{
    public class TaskInfoBuffer : INotifyPropertyChanged
    {
        private string title = "No title";
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // The comparison is culture-sensitive and case-sensitive; two nulls count as
                // equal, but null and "" do not, so changing one to the other raises a change.
                if (string.Compare(title, value) != 0)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        private DateTime dueDate = DateTime.Today;
        public DateTime DueDate
        {
            get
            {
                return dueDate;
            }
            set
            {
                // DateTime equality compares ticks only, so a change of Kind alone raises no
                // notification.
                if (!dueDate.Equals(value))
                {
                    dueDate = value;					
                    OnPropertyChanged("DueDate");
                }
            }
        }

        private PriorityType priority = PriorityType.NORMAL;
        public PriorityType Priority
        {
            get
            {
                return priority;
            }
            set
            {
                if (priority != value)
                {
                    priority = value;
                    OnPropertyChanged("Priority");
                }
            }
        }

        private string description = "No description";
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (string.Compare(description, value) != 0)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Starts at the default tag ID, the same fallback EditMoreWindow uses when a tag
        /// disappears from the mapping.
        /// </summary>
        private int tag = seltaRenConstant.DefaultTagID;
        public int Tag
        {
            get
            {
                return tag;
            }
            set
            {
                if (tag != value)
                {
                    tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly, or bound controls will not
        /// refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
