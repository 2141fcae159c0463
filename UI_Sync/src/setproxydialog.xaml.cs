/*
 * Edits the proxy held by the logic control. The constructor reads GetProxy, and when a proxy
 * exists it ticks the box, fills in the address and any NetworkCredential user and password, and
 * enables those fields. checkBox1_Checked keeps the three fields enabled only while the box is
 * ticked. OkButton_Click, which Return also reaches, clears the proxy when the box is unticked.
 * Otherwise it builds a WebProxy from the typed address and credentials, hands it to SetProxy and
 * closes. Cancel aborts syncThread if it is alive and closes with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Net;
using seltaRenInterface.Logic;
using System.Threading;

namespace UI_Sync
{
    /// <summary>
    /// Interaction logic for SetProxyDialog.xaml
    /// </summary>
    public partial class SetProxyDialog : Window
    {
        Thread syncThread = null;
        ILogicControl logicControl = null;
        public SetProxyDialog()
        {
            InitializeComponent();
            logicControl = Logic.LogicControlFactory.GetLogicControl();
            
            // A non-null proxy turns the proxy fields on and fills in its address, user and
            // password.
            if (logicControl.GetProxy() != null)
            {
                // Address is read without a null check, so a proxy returned by GetProxy is
                // expected to carry an address.
                WebProxy proxy = logicControl.GetProxy();
                // Credentials of any other ICredentials type give null here, and the user and
                // password boxes are then left empty.
                NetworkCredential credential = proxy.Credentials as NetworkCredential;

                this.UserProxyCheckBox.IsChecked = true;
                this.UriBox.Text = proxy.Address.ToString();
                this.UserBox.Text = credential != null ? credential.UserName : "";
                this.PassBox.Password = credential != null ? credential.Password : "";
                this.UriBox.IsEnabled = true;
                this.UserBox.IsEnabled = true;
                this.PassBox.IsEnabled = true;
            }
            Title.Text = "Get events from public resources";
        }

        private void MouseDownOnRect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Typing the args as EventArgs lets OnKeyPressed call this with nulls; neither argument is
        /// read.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            // An unticked "Use proxy" box turns the proxy off.
            if (UserProxyCheckBox.IsChecked != true)
            {
                // Because null is stored, the constructor finds no proxy the next time the dialog
                // opens, and it leaves the box unticked and the fields disabled.
                logicControl.SetProxy(null);
                this.Close();
                return;
            }
            // An empty or malformed address is reported and nothing is saved; the dialog stays open.
            WebProxy proxy = new WebProxy();
            try
            {
                // For example, an empty box or a bare "localhost" with no scheme makes the Uri
                // constructor throw UriFormatException.
                proxy.Address = new Uri(UriBox.Text);
            }
            catch (UriFormatException)
            {
                MessageBox.Show("The proxy address is not valid.", "Lifer");
                return;
            }
            // Credentials are attached even when both boxes are empty, so an empty user name and
            // password are stored rather than no credentials.
            proxy.Credentials = new NetworkCredential(UserBox.Text, PassBox.Password);
            // When logicControl is null the built proxy is discarded, and the dialog still closes.
            if (logicControl != null)
            {
                logicControl.SetProxy(proxy);
            }
            this.Close();
        }
        public void SyncDoneCallBack(bool result, string errorMessage, string details)
        {
            if (result)
            {
                MessageBox.Show("Sync finished successfully.", "Lifer");
            }
            else
            {
                MessageBox.Show(errorMessage + ":" + details, "Lifer");
            }

            // The callback may run off the UI thread, so setting DialogResult is queued on the
            // Dispatcher.
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                this.DialogResult = true;
            }));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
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
                // Return behaves like OK, including the check that keeps the dialog open when the
                // address is invalid.
                this.OkButton_Click(null, null);
            }
        }

        private void checkBox1_Checked(object sender, RoutedEventArgs e)
        {
            // The handler reads IsChecked rather than assuming the box was ticked, so it sets the
            // right state if it also handles unticking.
            if (UserProxyCheckBox.IsChecked == true)
            {
                this.UriBox.IsEnabled = true;
                this.UserBox.IsEnabled = true;
                this.PassBox.IsEnabled = true;
            }
            else
            {
                this.UriBox.IsEnabled = false;
                this.UserBox.IsEnabled = false;
                this.PassBox.IsEnabled = false;
            }
        }
    }
}
