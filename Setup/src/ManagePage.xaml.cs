/*
 * Shows and maintains the active licence once a key is known. On load it fills the key and expiry
 * from Globals, restores the logging checkbox from the settings JSON and rewrites that file. It
 * then reports the background service's state, starting the service if it is stopped, and shows
 * the stored app key. The same save runs again when the application exits, through a handler
 * registered in the constructor, so the JSON matches the checkbox and Globals at exit. Logging out
 * releases the key with the licence service, clears Globals, deletes the settings, stops the
 * service and returns to the login page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using CloudConnectorBase.Helpers;
using CloudConnectorBase.Model;
using TorbeVan.DataConversionHelpers;
using TorbeVan.StringHelpers;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Setup
{
    public partial class ManagePage
    {
        public ManagePage()
        {
            Loaded += ManagePage_Loaded;
            // Registered on the application rather than the page, so settings are still saved at
            // exit; logout removes this handler.
            Application.Current.Exit += Current_Exit;

            InitializeComponent();
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var nav = Window.GetWindow(this) as NavigationWindow;
                if (nav != null)
                {
                    nav.ShowsNavigationUI = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            SaveSettings();
        }

        private void SaveSettings()
        {
            // An indeterminate (null) checkbox is saved as false, and null Globals become empty
            // strings, so the JSON always gets all four fields.
            var logging = logging_cb.IsChecked ?? false;
            var email = Globals.Email ?? "";
            var key = Globals.LicenceKey ?? "";
            var expire = Globals.ExpiryDate;

            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DaltaFen";
            Directory.CreateDirectory(dataFolder);
            // The app key file is only created when absent, so the generated key and install date
            // stay the same across later saves.
            if (!File.Exists(dataFolder + "\\msql_appkey.json"))
            {
                var appkeyconfig = new JObject()
                {
                    ["appKey"] = SimpleTextHasher.GenerateApiKey(),
                    ["dateInstalled"] = WebDateTimeHelper.DateString(DateTime.UtcNow)
                };
                File.WriteAllText(dataFolder + "\\msql_appkey.json", appkeyconfig.ToString());
            }
            // An existing file is parsed and updated rather than replaced, so properties this code
            // does not set survive; the else branch writes the same four fields into a new object.
            if (File.Exists(dataFolder + "\\msql_settings.json"))
            {
                var settings =
                    JObject.Parse(
                        File.ReadAllText(dataFolder +
                                         "\\msql_settings.json"));
                settings["log"] = logging;

                settings["email"] = email;
                settings["key"] = key;
                // Stored as a JSON date value, which the login page casts back to DateTime on the
                // next start.
                settings["expire"] = expire;
                
                File.WriteAllText(dataFolder +
                                  "\\msql_settings.json", settings.ToString());
            }
            else
            {
                var settings = new JObject();
                settings["log"] = logging;

                settings["email"] = email;
                settings["key"] = key;
                settings["expire"] = expire;

                File.WriteAllText(dataFolder +
                                  "\\msql_settings.json", settings.ToString());
            }
        }
        
        private void ManagePage_Loaded(object sender, RoutedEventArgs e)
        {
            licenceTB.Text = Globals.LicenceKey;
            // ToShortDateString formats with the current culture.
            expiresTB.Text = Globals.ExpiryDate.ToShortDateString();

            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                "\\DaltaFen";

            if (File.Exists(dataFolder + "\\msql_settings.json"))
            {
                var settings =
                    JObject.Parse(
                        File.ReadAllText(dataFolder +
                                         "\\msql_settings.json"));

                // A missing log property leaves the checkbox as it was.
                if (settings["log"] != null)
                {
                    if ((bool)settings["log"])
                    {
                        logging_cb.IsChecked = true;
                    }
                    else
                    {
                        logging_cb.IsChecked = false;
                    }
                }
            }

            // Saved after the logging setting is read back, so that setting is kept.
            SaveSettings();

            // Services are matched by exact service name; if none matches, the status label is
            // left untouched.
            var services = ServiceController.GetServices();

            foreach (var service in services)
            {
                if (service.ServiceName == "MiledexMsqlServ")
                {
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.ContinuePending:
                            status_lbl.Content = "Continuing..";
                            break;
                        case ServiceControllerStatus.PausePending:
                            status_lbl.Content = "Pausing..";
                            break;
                        case ServiceControllerStatus.Paused:
                            status_lbl.Content = "Paused";
                            break;
                        case ServiceControllerStatus.Running:
                            status_lbl.Content = "Running";
                            break;
                        case ServiceControllerStatus.StartPending:
                            status_lbl.Content = "Starting..";
                            break;
                        case ServiceControllerStatus.StopPending:
                            status_lbl.Content = "Stopping..";
                            break;
                        case ServiceControllerStatus.Stopped:
                            status_lbl.Content = "Stopped";
                            // A stopped service is started on every load, but the label still
                            // reads Stopped because it is not refreshed afterwards.
                            CloudConnectorBase.Helpers.ServiceHelper.StartService(service.ServiceName);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Every ServiceController returned is disposed, including the ones that did not match.
            foreach (var service in services) service.Dispose();

            if (File.Exists(dataFolder + "\\msql_appkey.json"))
            {
                var appkey =
                    JObject.Parse(
                        File.ReadAllText(dataFolder +
                                         "\\msql_appkey.json"));

                string appkeyvalue = (string) appkey["appKey"];

                // An empty app key leaves the text box unchanged.
                if (appkeyvalue != "")
                {
                    appkey_tb.Text = appkeyvalue;
                }
            }
        }

        private void save_btn_Click_1(object sender, RoutedEventArgs e)
        {
            // Only shuts the application down; the actual write happens in the Exit handler
            // registered in the constructor.
            Application.Current.Shutdown();
        }

        private void logout_btn_Click_1(object sender, RoutedEventArgs e)
        {
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                "\\DaltaFen";

            // Local state is cleared only when the release call answers OK, so a failed call
            // leaves the user logged in on this page.
            var response = LicenceHelper.Update(Globals.Email, Globals.LicenceKey, LicenceHelper.ActionType.Release);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                Globals.Email = "";
                Globals.LicenceKey = "";
                Globals.ExpiryDate = DateTime.MinValue;

                // With the settings file gone, the login page finds no stored key on its next
                // load.
                File.Delete(dataFolder + "\\msql_settings.json");

                CloudConnectorBase.Helpers.ServiceHelper.CheckStopService("MiledexMsqlServ");

                // This page is left for good, so it no longer saves its settings on exit.
                Application.Current.Exit -= Current_Exit;
                var mainWindow = Window.GetWindow(this) as NavigationWindow;
                mainWindow?.Navigate(new LoginPage());
            }
            else
            {
                // Shows only the message field of the parsed reply.
                MessageBox.Show(response.Data.message, "Error releasing key", MessageBoxButton.OK);
            }
        }

        private void copy_btn_Click_1(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(appkey_tb.Text);
            MessageBox.Show("The CloudConnector Key has been copied to your clipboard.", "Key Copied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void logfiles_btn_Click_1(object sender, RoutedEventArgs e)
        {
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                "\\DaltaFen";

            // The log folder opens in the shell only when it exists; otherwise the click does
            // nothing.
            if (Directory.Exists(dataFolder + "\\log"))
                Process.Start(dataFolder + "\\log");
        }
    }
}
