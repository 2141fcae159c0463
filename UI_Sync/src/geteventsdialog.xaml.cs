/*
 * Fetches events from the source typed into UserBox by running the logic control's GetEventsFrom
 * on a separate thread. SyncButton_Click, which Return also triggers through OnKeyPressed, builds
 * a GetEventParams that carries SyncDoneCallBack, starts the thread and sets the progress bar
 * spinning. SyncDoneCallBack shows the outcome and closes the dialog through the Dispatcher.
 * Cancel aborts a thread that is still running and closes the dialog, so both paths end with a
 * true dialog result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using seltaRenInterface.Logic;
using System.Threading;

namespace UI_Sync
{
    /// <summary>
    /// Interaction logic for GetEventsDialog.xaml
    /// </summary>
    public partial class GetEventsDialog : Window
    {
        /// <summary>
        /// Set by SyncButton_Click; Cancel aborts it while it runs.
        /// </summary>
        Thread syncThread = null;
        ILogicControl logicControl = null;
        public GetEventsDialog()
        {
            InitializeComponent();
            // LogicControlFactory supplies the object that every logic call in this dialog goes
            // through.
            logicControl = Logic.LogicControlFactory.GetLogicControl();
            Title.Text = "Get events from public resources";
        }

        private void MouseDownOnRect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        public void SyncDoneCallBack(bool result, string errorMessage, string details)
        {
            if (result)
            {
                MessageBox.Show("Get event successfully.", "Lifer");
            }
            else
            {
                MessageBox.Show(errorMessage + ":" + details, "Lifer");
            }

            // This callback may arrive on syncThread, so DialogResult, a UI property, is set on
            // the UI thread; BeginInvoke queues the change without waiting for it.
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
                {
                    this.DialogResult = true;
                }));
        }

        void TestSyncing()
        {
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// The first box holds the source address; the events are fetched on syncThread.
        /// </summary>
        private void SyncButton_Click(object sender, RoutedEventArgs e)
        {
            Logic.GetEventParams getEventParams = new Logic.GetEventParams(UserBox.Text, SyncDoneCallBack);
            // GetEventsFrom serves as a parameterized thread start, so the GetEventParams passed
            // to Start is its only argument.
            syncThread = new Thread(logicControl.GetEventsFrom);
            ProgBar.IsIndeterminate = true;
            syncThread.Start(getEventParams);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // With no fetch started, or one already finished, Cancel only closes the dialog.
            if (syncThread != null && syncThread.IsAlive)
            {
                syncThread.Abort();
            }

            this.DialogResult = true;
        }

        private void OnKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return behaves like the Sync button; passing nulls works because
                // SyncButton_Click reads neither argument.
                this.SyncButton_Click(null, null);
            }
        }
    }
}
