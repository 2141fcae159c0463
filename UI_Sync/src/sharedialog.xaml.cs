/*
 * Shares with the target typed in ShareBox, using the account and password shown in the dialog.
 * The constructor fills in the credentials from the logic control and ticks one of three save
 * options based on the "SaveStatus" metadata. ShareButton_Click, which Return also triggers, first
 * passes the chosen option and the typed credentials to SyncDialog.SaveChoice. It then runs
 * logicControl.Share on syncThread with a ShareParams that carries SyncDoneCallBack. The callback
 * records the outcome in IsCorrect, reports it and closes the dialog through the Dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using seltaRenInterface.Logic;
using System.Threading;

namespace UI_Sync
{
    /// <summary>
    /// Interaction logic for ShareDialog.xaml
    /// </summary>
    public partial class ShareDialog : Window
    {
        /// <summary>
        /// SyncDoneCallBack sets this to true after success and false after failure; it stays false
        /// (the default) if the dialog is cancelled before any share completes.
        /// </summary>
        public bool IsCorrect { get; set; }
        Thread syncThread = null;
        ILogicControl logicControl = null;
        public ShareDialog()
        {
            InitializeComponent();
            logicControl = Logic.LogicControlFactory.GetLogicControl();
            Title.Text = "Share your calendar";
            UserBox.Text = logicControl.GetUserAccount();
            PassBox.Password = logicControl.GetUserPassword();
            // All three are cleared first, so only the option chosen below ends up ticked.
            SaveNothingButton.IsChecked = false;
            SaveUserButton.IsChecked = false;
            SavePasswordButton.IsChecked = false;
            string saveStatus = logicControl.GetMetaData("SaveStatus");
            // string.Compare without options is case-sensitive, so "saveuser" falls through to
            // SaveNothing. A null status also lands there, because null never compares equal to
            // either literal.
            if(string.Compare(saveStatus, "SaveUser") == 0)
            {
                SaveUserButton.IsChecked = true;

            }
            else if(string.Compare(saveStatus, "SavePassword") == 0)
            {
                SavePasswordButton.IsChecked = true;
            }
            else
            {
                SaveNothingButton.IsChecked = true;
            }            
        }

        private void MouseDownOnRect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        public void SyncDoneCallBack(bool result, string errorMessage, string details)
        {
            if (result)
            {
                MessageBox.Show("Share finished successfully.", "Lifer");
                // IsCorrect is written before the close is queued, so a caller that reads it after
                // the dialog returns sees this outcome.
                IsCorrect = true;
            }
            else
            {
                MessageBox.Show(errorMessage + ":" + details, "Lifer");
                IsCorrect = false;
            }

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
        /// Saves the chosen status, then shares on syncThread, so SyncDoneCallBack runs off the UI
        /// thread.
        /// </summary>
        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one option is ticked, so with SaveNothing ticked both flags reach SaveChoice
            // as false.
            SyncDialog.SaveChoice(logicControl, SavePasswordButton.IsChecked == true, SaveUserButton.IsChecked == true, UserBox.Text, PassBox.Password);

            Logic.ShareParams shareParams = new Logic.ShareParams(UserBox.Text, PassBox.Password, ShareBox.Text, SyncDoneCallBack);
            // Share serves as a parameterized thread start, and the ShareParams passed to Start is
            // its only argument.
            syncThread = new Thread(logicControl.Share);
            ProgBar.IsIndeterminate = true;
            syncThread.Start(shareParams);
        }
        
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // With no share started, or one already finished, Cancel only closes the dialog and
            // leaves IsCorrect unchanged.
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
                // Return behaves like the Share button, so the save choice is stored before the
                // share starts.
                this.ShareButton_Click(null,null);
            }
        }
    }
}
