using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

using Logic;
using seltaRenInterface;
using seltaRenInterface.Logic;

namespace UI_Sync
{
	public partial class SyncDialog : Window
	{
		int direction;
		Thread syncThread;
		ILogicControl logicControl;

		#region Properties

		/// <summary>
		/// To check whether the sync was successful.
		/// </summary>
		public bool IsCorrect { get; set; }

		#endregion

		/// <summary>
		/// Initialize a dialog.
		/// </summary>
		public SyncDialog() {
			// This leaves logicControl null and direction 0.
			InitializeComponent();
		}

		#region Constructors and Initializations

		/// <summary>
		/// Initialize a dialog:
		/// Set the sync direction and read the saved metadata.
		/// </summary>
		/// <param name="direction">
		/// Sync direction
		/// </param>
		public SyncDialog(int direction)
		{
			this.direction = direction;
			IsCorrect = false;
			InitializeComponent();

			// This must follow InitializeComponent, because the named controls are null until
			// then.
			logicControl = LogicControlFactory.GetLogicControl();
			UserBox.Text = logicControl.GetUserAccount();
			PassBox.Password = logicControl.GetUserPassword();

			SaveNothingButton.IsChecked = false;
			SaveUserButton.IsChecked = false;
			SavePasswordButton.IsChecked = false;

			// A missing or unrecognised status falls back to "Don't save".
			string status = logicControl.GetMetaData("SaveStatus");           
			if (status == "SaveUser") {
				SaveUserButton.IsChecked = true;
			} else if (status == "SavePassword") {
				SavePasswordButton.IsChecked = true;
			} else {
				SaveNothingButton.IsChecked = true;
			}

			// Decide sync direction.
			if (direction < 0) {
				Title.Text = "Sync To Google Calendar";
			}
			else {
				Title.Text = "Sync From Google Calendar";
			}
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// To make dragable.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MouseDownOnRect(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		#endregion

		#region Callback and Background Thread Processes

		/// <summary>
		/// Tell the user whether the sync is successful.
		/// </summary>
		/// <param name="result"></param>
		/// <param name="errorMessage"></param>
		/// <param name="details"></param>
		public void SyncDoneCallBack(bool result, string errorMessage, string details)
		{
			if (result) {
				MessageBox.Show("Sync finished successfully.", "Lifer");
				IsCorrect = true;
			} else {
				MessageBox.Show(errorMessage + ":" + details, "Lifer");
				IsCorrect = false;
			}

			Dispatcher.BeginInvoke (
				new ThreadStart(
					delegate () {
						// BeginInvoke only queues this, so the callback returns without waiting
						// for the dialog to close. Setting DialogResult works only on a dialog
						// opened with ShowDialog.
						this.DialogResult = true;        // Must set back to UI thread.
					}
				)
			);
		}

		private void TestSyncing()
		{
			Thread.Sleep(1000);
		}
		
		#endregion

		#region Button and Key Pressed Events

		/// <summary>
		/// Stores the save choice of the sync or share dialog, with the account and password it keeps.
		/// </summary>
		internal static void SaveChoice(ILogicControl logicControl, bool savePassword, bool saveUser, string user, string password)
		{
			if (savePassword) {
				logicControl.SetMetaData("SaveStatus", "SavePassword");
				logicControl.SaveUserAccount(user);
				logicControl.SaveUserPassword(password);
			} else if (saveUser) {
				logicControl.SetMetaData("SaveStatus", "SaveUser");
				logicControl.SaveUserAccount(user);
				logicControl.SaveUserPassword("");
			} else {
				logicControl.SetMetaData("SaveStatus", "SaveNothing");
				logicControl.SaveUserAccount("");
				logicControl.SaveUserPassword("");
			}
		}

		/// <summary>
		/// Save the chosen metadata and sync on a background thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SyncButton_Click(object sender, RoutedEventArgs e)
		{
			SaveChoice(logicControl, SavePasswordButton.IsChecked == true, SaveUserButton.IsChecked == true, UserBox.Text, PassBox.Password);

			SyncParams syncParams = new SyncParams(UserBox.Text, PassBox.Password, SyncDoneCallBack);
			if (direction < 0) {
				syncThread = new Thread(logicControl.SyncToServer);
			} else {
				syncThread = new Thread(logicControl.SyncFromServer);
			}
			ProgBar.IsIndeterminate = true;
			syncThread.Start(syncParams);
		}
		
		/// <summary>
		/// Cancel syncing.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			if (syncThread != null && syncThread.IsAlive) {
				syncThread.Abort();
			}
			// Cancel also sets DialogResult to true, so callers must read IsCorrect, not
			// DialogResult, to learn whether the sync succeeded.
			this.DialogResult = true;
		}

		/// <summary>
		/// Sync when "Return" key is pressed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnKeyPressed(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return) {
				// This passes null sender and arguments, so the click handler must not use them.
				SyncButton_Click(null, null);
			}
		}

		#endregion
	}
}
