using System.Windows;
using System.Windows.Controls;

namespace seltaRen
{
    /// <summary>
    /// Interaction logic for OptionDialog.xaml
    /// </summary>
    public partial class OptionDialog : Window
    {
        public OptionDialog()
        {
            // Builds the window from OptionDialog.xaml; OpenOptions shows it modally.
            InitializeComponent();
        }
    }
}
