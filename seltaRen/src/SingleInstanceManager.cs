/*
 * Makes the program single-instance through the Visual Basic application base. The first launch
 * builds and runs the WPF App, and every later launch is routed to the running App's Activate.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace seltaRen
{
    public sealed class SingleInstanceManager : WindowsFormsApplicationBase
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }

        public SingleInstanceManager()
        {
            IsSingleInstance = true;
        }

        public App myApp { get; private set; }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            myApp = new App();
            myApp.InitializeComponent();
            myApp.Run();

            // Run blocks until the WPF app exits; returning false then stops the base class from
            // starting its own main form.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            myApp.Activate();
        }
    }
}
