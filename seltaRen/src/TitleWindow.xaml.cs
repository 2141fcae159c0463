/*
 * Small draggable window: pressing the rectangle moves it, and the button closes it with
 * DialogResult true, which works only when it is shown through ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltaRen
{
    /// <summary>
    /// Interaction logic for TitleWindow.xaml
    /// </summary>
    public partial class TitleWindow : Window
    {
        public TitleWindow()
        {
            InitializeComponent();
        }

        private void MouseDownOnRect(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
