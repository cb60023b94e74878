/*
 * Makes sure the setup window runs elevated. If the current Windows identity is not in the
 * Administrators role, the constructor relaunches the same executable with the runas verb and ends
 * this process. If the relaunch throws, for example when the elevation prompt is declined, it
 * shows manual instructions and exits anyway.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Setup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            System.Security.Principal.WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!hasAdministrativeRight)
            {
                string exeName = Assembly.GetExecutingAssembly().Location;
                System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo();
                // The runas verb asks Windows to start the process elevated, which brings up the
                // consent prompt.
                processInfo.Verb = "runas";
                processInfo.FileName = exeName;
                try
                {
                    System.Diagnostics.Process.Start(processInfo);
                    // Ends the unelevated copy so only the relaunched one continues.
                    Environment.Exit(0);
                }
                catch (Exception)
                {
                    MessageBox.Show("You are running this application without Windows Administrator rights. To run it, please do the following:" +
                        Environment.NewLine + Environment.NewLine + "1. Hold down the 'Shift' key." + Environment.NewLine + "2. Right-click the Application icon and select 'Run as Administrator'." + Environment.NewLine + "3. When prompted 'Do you want to allow this app..' choose 'Yes'.", "Not an Administrator");
                    Environment.Exit(0);
                }
            }
        }
    }
}
