/*
 * Wraps one tag ID and reads the tag's name and its task and appointment counts from the logic
 * control each time they are requested, storing only the ID. Setting Name writes through
 * UpdateTagType and then raises PropertyChanged for "Name", and ID 0 is reported as the default
 * tag.
 */
using seltaRenInterface.Logic;
using Logic;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UI_CustomTag
{
    class TagViewModel : INotifyPropertyChanged
    {
        //fields
        static ILogicControl MyLogicControl;
        private int id;
        


        //constructor
        public TagViewModel(int id)
        {
            MyLogicControl = LogicControlFactory.GetLogicControl();
            this.id = id;
        }

        //Properties
        public int ID { get { return id; } }
        public string Name
        {
            get
            {
                return MyLogicControl.TagMapping[id];
            }
            set
            {
                // Setting the current name again does nothing and raises no event.
                if(!(this.Name.Equals(value)))
                {
                    // A blank or whitespace-only name such as "  " trims to length 0, so it is
                    // dropped without an update.
                    if(value.Trim().Length==0)
                    {
                        return;
                    }
                    MyLogicControl.UpdateTagType(id, value);
                    OnPropertyChanged("Name");
                }
                
            }

        }
        public int TaskCount
        {
            get
            {
                // The ID goes into a one-element list, and the count is taken from the returned
                // list again on every read, with no change notification.
                return MyLogicControl.GetTaskListByTag(new List<int>(1) { this.id }).Count;
            }
        }
        public int AppointmentCount
        {
            get
            {
                return MyLogicControl.GetAppointmentListByTag(new List<int>(1) { this.id }).Count;
            }
        }

        public bool IsDefault
        {
            get { return id == 0; }
        }

        //event handler
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
