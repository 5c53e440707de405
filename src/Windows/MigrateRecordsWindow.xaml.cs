/*
 * Checks an email and password locally, sends them to the server's migration call and reports the
 * outcome. On success it shows any server message, calls the static callbacks object if one is set
 * and closes. On failure it shows the server's text, or a general message, and stays open.
 */
using ElroNex.WebServiceAPI;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for MigrateRecordsWindow.xaml
    /// </summary>
    public partial class MigrateRecordsWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Static, like AddFolderWindow's; must be assigned before a migration succeeds.
        /// </summary>
        public static ICallacks callbacks;

        public MigrateRecordsWindow()
        {
            InitializeComponent();
        }

        private async void MigrateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The email is trimmed, but the password is checked and sent as typed, so a password
            // of only spaces passes the check below.
            string email = EmailTextBox.Text.Trim();
            if (String.IsNullOrEmpty(email))
            {
                App.ShowMessage("Please fill email field", true);
                return;
            }
            // An empty field is caught before this check, so it gets its own message.
            if (!Utils.IsValidEmail(email))
            {
                App.ShowMessage("Please enter a valid email address", true);
                return;
            }
            if (String.IsNullOrEmpty(PasswordBox.Password))
            {
                App.ShowMessage("Please fill password field", true);
                return;
            }

            // The window is disabled while the call runs and enabled again before the reply is
            // read.
            this.IsEnabled = false;
            ProgressContainer.Visibility = Visibility.Visible;
            Progress.IsActive = true;
            JObject response = await TeamsServiceAPI.MigrateFromSplashID(email, PasswordBox.Password);
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;
            this.IsEnabled = true;

            if (response == null)
            {
                App.ShowMessage("Failed to migrate records", true);
                return;
            }
            // A missing status gives "", which falls into the failure branch.
            string status = response["status"] != null ? response["status"].ToString() : "";
            // The server's text is read from "response" first, then from "message", for both
            // outcomes.
            JToken message = response["response"] ?? response["message"];
            if (status == "success")
            {
                if (message != null)
                    App.ShowMessage(message.ToString(), true);
                // callbacks is static and shared by every instance of this window. When it is
                // null, the window simply closes after the message.
                if (callbacks != null)
                    callbacks.OnMigrationFromSplashIdSuccess();
                // The window closes without setting DialogResult, so callers learn of success
                // through callbacks rather than through the dialog result.
                this.Close();
            }
            else
            {
                App.ShowMessage(message != null ? message.ToString() : "Failed to migrate records", true);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
