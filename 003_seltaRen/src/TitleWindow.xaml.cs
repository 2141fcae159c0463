using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxbeBex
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
            // Lets the borderless dialog be moved by dragging its background.
            DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog.
            this.DialogResult = true;
        }
    }
}
