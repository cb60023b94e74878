/*
 * Decides whether a licence is already stored or must be typed in, and moves the navigation window
 * on to the manage page once one is valid. On load it reads a settings JSON file from the common
 * application data folder. A stored key that is not blank and has not expired fills the shared
 * Globals fields and navigates straight on. An expired key stops on this page with a warning.
 * Otherwise the user enters an email and key, which go to the licence service: success fills
 * Globals from the reply and navigates, failure shows the server's message.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CloudConnectorBase.Helpers;
using CloudConnectorBase.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Setup
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    ///
    public partial class LoginPage
    {
        public LoginPage()
        {
            InitializeComponent();
            Loaded += LoginPage_Loaded;

            // Queued at Loaded priority because the page is not yet in a window while the
            // constructor runs; by then GetWindow can find the NavigationWindow and hide its
            // back/forward bar.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var nav = Window.GetWindow(this) as NavigationWindow;
                if (nav != null)
                {
                    nav.ShowsNavigationUI = false;
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded );

        }

        private void LoginPage_Loaded(object sender, RoutedEventArgs e)
        {
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                "\\DaltaFen";

            if (File.Exists(dataFolder + "\\msql_settings.json"))
            {
                var settings =
                    JObject.Parse(
                        File.ReadAllText(dataFolder +
                                         "\\msql_settings.json"));

                // A missing or blank key means the file holds no usable licence, so it is deleted
                // and the page waits for manual entry.
                if(settings["key"] == null || String.IsNullOrWhiteSpace((string)settings["key"]))
                {
                    File.Delete(dataFolder + "\\msql_settings.json");
                } else {
                    // The casts assume email and expire were written beside the key, as the manage
                    // page's save always does.
                    var email = (string) settings["email"];
                    var key = (string) settings["key"];
                    var expire = (DateTime) settings["expire"];


                    Globals.Email = email;
                    Globals.LicenceKey = key;
                    Globals.ExpiryDate = expire;

                    // Globals keep the expired values, but returning before navigation leaves the
                    // user on this page to enter a new key.
                    if(Globals.ExpiryDate < DateTime.UtcNow)
                    {
                        MessageBox.Show($"Your licence expired on {Globals.ExpiryDate}, please enter a new key or contact Contoso support.", "Licence Expired", MessageBoxButton.OK);
                        return; // return force the user to enter a new key
                    }

                    var mainWindow = Window.GetWindow(this) as NavigationWindow;
                    mainWindow?.Navigate(new ManagePage());
                }
            }
        }

        private void Login_btn_OnClick(object sender, RoutedEventArgs e)
        {
            // Only an empty email is rejected, while the key must also be non-whitespace, so an
            // email of spaces still reaches the licence call.
            if (email_tb.Text == "")
            {
                MessageBox.Show("Email address has to be filled out.", "Validation Error", MessageBoxButton.OK);
            }
            else if (String.IsNullOrWhiteSpace(pw_tb.Text))
            {
                MessageBox.Show("Licence key has to be filled out.", "Validation Error", MessageBoxButton.OK);
            }
            else
            {
                // The response is used directly, so the click handler waits for the licence
                // service before continuing.
                var response = LicenceHelper.Update(email_tb.Text, pw_tb.Text, LicenceHelper.ActionType.Update);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Globals.Email = email_tb.Text;
                    Globals.LicenceKey = pw_tb.Text;
                    // The expiry comes from the reply, not the form; it reaches disk later, when
                    // the manage page saves its settings.
                    Globals.ExpiryDate = response.Data.data.ExpiryDate;
                    MessageBox.Show("Licence was successfully activated!", "Licence Activated", MessageBoxButton.OK);

                    var mainWindow = Window.GetWindow(this) as NavigationWindow;
                    mainWindow?.Navigate(new ManagePage());
                }
                else
                {
                    // Prefers the message field of the parsed reply; if that is null, the raw body
                    // is parsed as JSON and its Message property is shown, and JObject.Parse
                    // throws if the body is not JSON.
                    JToken errormessage = response.Data.message != null
                        ? (JToken)response.Data.message
                        : JObject.Parse(response.Content)["Message"];
                    MessageBox.Show($"Licence failed to activate. Message: {errormessage}", "Licence Activation Failed",
                        MessageBoxButton.OK);
                }
            }
        }
    }
}
