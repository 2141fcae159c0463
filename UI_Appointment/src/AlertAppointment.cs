using System;
using System.ComponentModel;
using seltaRenInterface.Data;

namespace UI_Appointment
{
    /// <summary>
    /// One row of the alert window: the alerted appointment with the title, location and time
    /// left that the row shows. AlertWindow changes the rows in place, so each setter raises
    /// PropertyChanged.
    /// </summary>
    public class AlertAppointment : INotifyPropertyChanged
    {
        private IAppointment appointment;
        public IAppointment Appointment
        {
            get
            {
                return appointment;
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private string location;
        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
                OnPropertyChanged("Location");
            }
        }

        private TimeSpan dueTime;
        public TimeSpan DueTime
        {
            get
            {
                return dueTime;
            }
            set
            {
                dueTime = value;
                OnPropertyChanged("DueTime");
            }
        }

        /// <summary>
        /// lead is the time left until the appointment starts when the alert is raised.
        /// </summary>
        public AlertAppointment(IAppointment appointment, TimeSpan lead)
        {
            this.appointment = appointment;
            this.title = appointment.Title;
            this.location = appointment.Location;
            this.dueTime = lead;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
