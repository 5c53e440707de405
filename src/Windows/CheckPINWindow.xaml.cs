/*
 * Gates the app behind a four-digit PIN, with a logout that restarts the app. Each keystroke in
 * the PIN box is checked. Once four characters are entered, the PIN is validated and the next
 * window opens. If offline mode is enabled and there is no connection, the main window opens
 * directly; otherwise the sign-in window opens. Logout clears the saved settings, ends the session
 * and launches a fresh copy of the program.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using ElroNex.WebServiceAPI;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using MahApps.Metro.Controls;
using ElroNex.DataObjects;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for CheckPINWindow.xaml
    /// </summary>
    public partial class CheckPINWindow : MetroWindow
    {
        public CheckPINWindow()
        {
            InitializeComponent();
            PIN.Focus();
        }

        /// <summary>
        /// Nothing happens until the fourth character. Longer input never matches the length check,
        /// so it is not validated.
        /// </summary>
        private async void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PIN.Password.Length == 4)
            {
                // The short delay comes before validation, so the fourth character is shown
                // briefly before the window moves on or clears the box.
                await Task.Delay(100);
                if (Utils.IsValidPIN(PIN.Password))
                {
                    // The cached flag is re-checked only when it is false, so a cached true value
                    // is trusted without a new check.
                    if (!App.IsInternetConnected)
                    {
                        App.IsInternetConnected = Utils.IsInternetConnected();
                    }
                    ErrorObj error = new ErrorObj() { Code = ErrorObj.ErrorCode.Success, Message = "" };
                    // Both branches make the new window Application.Current.MainWindow before
                    // closing this one, so the application keeps a main window.
                    if (Properties.Settings.Default.IsOfflineEnabled && !App.IsInternetConnected)
                    {
                        error.Code = ErrorObj.ErrorCode.Success;
                        error.Message = "Logged in successfully";
                        MainWindow wMain = new MainWindow();
                        Application.Current.MainWindow = wMain;
                        wMain.Show();
                        this.Close();
                    }
                    else
                    {
                        SignInWindow w = new SignInWindow();
                        Application.Current.MainWindow = w;
                        w.Show();
                        this.Close();
                    }
                }
                else
                {
                    // A wrong PIN clears the box and refocuses it, so the user can type four new
                    // digits.
                    MessageBox.Show("You entered wrong PIN. Please try again.");
                    PIN.Password = "";
                    PIN.Focus();
                }
            }

        }

        private async void LogoutBtn_Click(object sender, RoutedEventArgs e)
        {
            await Signout();
        }

        private async Task Signout()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Utils.ClearSettingsOnLogout();
            // A null password skips this step, as does any non-empty one. Only an empty string
            // with a live connection navigates the off-screen browser.
            if (App.IsInternetConnected && User.Instance.Password != null && User.Instance.Password.Length == 0)
            {  // clear online session for non-sm users
                System.Windows.Controls.WebBrowser w;
                w = new System.Windows.Controls.WebBrowser();
                w.Navigate("https://accounts.google.com/Logout?");
            }
            Mouse.OverrideCursor = null;
            Utils.IsUserSessionActive = false;
            this.Close();
            // The current executable is started again and this instance shuts down, so the new
            // process starts with the cleared settings.
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }
    }
}
