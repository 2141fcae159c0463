using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using seltaRenInterface;
using seltaRenInterface.Data;
using Logic;

namespace UI_Appointment
{
    /// <summary>
    /// Interaction logic for AlertWindow.xaml
    /// </summary>
    public partial class AlertWindow : Window
    {
        AppointmentPanel owner;//appointment panel to call

        /// <summary>
        /// Bound as the grid's ItemsSource, so adding or removing items adds or removes rows at
        /// once.
        /// </summary>
        ObservableCollection<AlertAppointment> alertCollection;//colltion of alerted appointments

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="owner">appointment panel which must be set</param>
        public AlertWindow(AppointmentPanel owner)
        {
            this.InitializeComponent();

            this.owner = owner;
            this.alertCollection = new ObservableCollection<AlertAppointment>();
            this.appointmentDataGrid.ItemsSource = this.alertCollection;
        }

        /// <summary>
        /// update the where left time, subtract 1 minute
        /// </summary>
        public void UpdateDueTime()
        {
            for(int i = 0; i < this.alertCollection.Count; i++)
            {
                this.alertCollection[i].DueTime = this.alertCollection[i].DueTime.Subtract(new TimeSpan(0, 1, 0));
            }
        }

        /// <summary>
        /// add new alered appointment by timer
        /// </summary>
        /// <param name="alertList">appointment list to add</param>
        public void AddAlert(List<AlertAppointment> alertList)
        {
            for (int i = 0; i < alertList.Count; i++)
            {
                this.alertCollection.Add(alertList[i]);
            }
        }

        /// <summary>
        /// if some appointment being edited, update this window
        /// </summary>
        /// <param name="appointment">appointment being edited</param>
        public void AppointmentChanged(IAppointment appointment)
        {
            // Rows are matched by reference to the appointment object. Only the first matching row
            // is handled.
            for (int i = 0; i < this.alertCollection.Count; i++)
            {
                if (this.alertCollection[i].Appointment == appointment)
                {
                    this.alertCollection[i].Title = appointment.Title;
                    this.alertCollection[i].Location = appointment.Location;

                    // Now is cut to the whole minute, so the due time stays in whole minutes when
                    // the start time is, matching the one-minute countdown. E.g. start 14:30 and
                    // now 14:22:40 give 8 minutes.
                    DateTime now = DateTime.Now;
                    now = new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);
                    this.alertCollection[i].DueTime = appointment.StartTime.Subtract(now);

                    // Warning None removes the row. A warning type not listed keeps the zero
                    // threshold, so the row stays only once it is due or overdue.
                    TimeSpan alertWhen = new TimeSpan(0, 0, 0);
                    switch (appointment.Warning)
                    {
                        case WarningType.FIVE_MINUTES:
                            alertWhen = new TimeSpan(0, 5, 0);
                            break;
                        case WarningType.TEN_MINUTES:
                            alertWhen = new TimeSpan(0, 10, 0);
                            break;
                        case WarningType.HALF_HOUR:
                            alertWhen = new TimeSpan(0, 30, 0);
                            break;
                        case WarningType.NONE:
                            this.alertCollection.Remove(this.alertCollection[i]);
                            return;
                    }
                    // The row stays only while the new due time is within the warning window, so
                    // moving the start later removes it.
                    if (this.alertCollection[i].DueTime.CompareTo(alertWhen) <= 0)
                    {
                        break;
                    }
                    else
                    {
                        this.alertCollection.Remove(this.alertCollection[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// when click OK, indicate the parent window not display this part again and close
        /// </summary>
        /// <param name="sender">ok button</param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Close also raises Window_Closing, so AlertWindowClose runs twice when OK is used.
            this.owner.AlertWindowClose();
            this.Close();
        }

        /// <summary>
        /// when click open button, call the parent window to open selected appointment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openButton_Click(object sender, RoutedEventArgs e)
        {
            AlertAppointment appointment = this.appointmentDataGrid.SelectedItem as AlertAppointment;
            if (appointment == null)
            {
                return;
            }
            this.owner.OpenAppointment(appointment.Appointment);
        }

        /// <summary>
        /// if no DateGrid is not selected, diable open button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appointmentDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Open is enabled only while a row is selected.
            if (this.appointmentDataGrid.SelectedItem == null)
            {
                openButton.IsEnabled = false;
                return;
            }
            openButton.IsEnabled = true;
        }

        private void appointmentDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.appointmentDataGrid.SelectedItem != null)
            {
                AlertAppointment appointment = this.appointmentDataGrid.SelectedItem as AlertAppointment;
                this.owner.OpenAppointment(appointment.Appointment);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.owner.AlertWindowClose();
        }

    }
}
