/*
 * Code-behind for an about window: dragging a rectangle moves it, the button closes it with a true
 * result, and the hyperlink opens a web page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltaRen
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }

        private void MouseDownOnRect(object sender, MouseButtonEventArgs e)
        {
		    // DragMove only works while the left button is down and throws otherwise.
		    DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            this.DialogResult = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any launch failure is silently ignored.
                System.Diagnostics.Process.Start("http://project-site.example");
            }
            catch { }//no point to complain to user.
        }
    }
}
