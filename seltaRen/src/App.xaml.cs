/*
 * WPF application object; Activate brings the existing main window to the front when another
 * launch of the program is detected.
 */
using System.Windows;
using System.Windows.Controls;
using Logic;
using seltaRenInterface;

using UI_Task;
using UI_Appointment;

namespace seltaRen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        public void Activate()
        {
            MainWindow.Activate();
        }
    }
}
