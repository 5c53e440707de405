/*
 * Runs the sign-in screen. Once loaded, it tries an automatic sign-in with a stored refresh token;
 * otherwise the user can start an OAuth sign-in dialog, sign up, reset a password or set a server
 * URL. Sign-in, sign-up and password actions first check App.IsInternetConnected, and the async
 * paths recheck it on a worker task before giving up. The window registers itself as the critical
 * auth-error callback, so a renewal that fails during sign-in clears the stored token and restarts
 * the application.
 */
using ElroNex.DataObjects;
using ElroNex.ViewModels;
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using ElroNex.Database;
using ElroNex.WebServiceAPI;

namespace ElroNex
{
    public partial class SignInWindow : MahApps.Metro.Controls.MetroWindow, ICallbackCriticalAuthError
    {
        public SignInWindow()
        {
            this.InitializeComponent();
            // Sign-in requests can already end in OnUnauthorized; MainWindow takes over later.
            TeamsServiceAPI.refCallbackCriticalAuthError = this;
        }

        /// <summary>
        /// The stored sign-in could not be renewed, so its refresh token is dropped before the
        /// restart; otherwise the new copy would retry the same automatic sign-in.
        /// </summary>
        public void OnCriticalAuthError()
        {
            // This resets the token to its default value only in memory; the Save call persists it
            // before the new process starts and loads the settings.
            Utils.ResetOneSetting("RefreshToken");
            Properties.Settings.Default.Save();
            // Starts a fresh copy of the application from its own executable path, then shuts this
            // instance down.
            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        private string GoogleUserId = "";
        private string GoogleUserName = "";

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Automatic sign-in waits until the window has loaded, so ProgressRing exists when it
            // is shown.
            CheckAutoLogin();
        }

        private async void CheckAutoLogin()
        {
            // The recheck runs on a worker task so the network probe does not block the UI thread,
            // and await resumes here on the UI context.
            if (!App.IsInternetConnected)
            {
                // Check again, just in case web http get failed earlier - it never happens, just as a safety measure
                await System.Threading.Tasks.Task.Factory.StartNew(delegate { App.IsInternetConnected = Utils.IsInternetConnected(); });
            }

            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            // With no stored refresh token nothing happens, and the window stays open for a manual
            // sign-in.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.RefreshToken))
            {
                string refreshToken = Properties.Settings.Default.RefreshToken;

                ProgressRing.Visibility = Visibility.Visible;
                // No result from this call is read here; the main window opens as soon as the call
                // returns.
                await LoginViewModel.LInstance.AutoLoginUsingIDToken(this, refreshToken);
                ProgressRing.Visibility = Visibility.Collapsed;
                // OpenMainWindow
                var window = new MainWindow();
                // The new window becomes Application.Current.MainWindow before this one closes, so
                // later code that reads MainWindow gets it.
                Application.Current.MainWindow = window;
                window.Show();
                this.Close();
            }
        }


        private async void StartSignInWithGoogle()
        {
            if (!App.IsInternetConnected)
            {
                // Check again, just in case web http get failed earlier - it never happens, just as a safety measure
                await System.Threading.Tasks.Task.Factory.StartNew(delegate { App.IsInternetConnected = Utils.IsInternetConnected(); });
            }

            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            // ShowDialog blocks until the OAuth window closes; the nested checks below act only
            // when it reports true.
            GoogleOAuthWindow googleOAuthWindow = new GoogleOAuthWindow(true);
            googleOAuthWindow.Owner = this;
            googleOAuthWindow.ShowDialog();
            if (googleOAuthWindow.DialogResult != null)
            {
                if (googleOAuthWindow.DialogResult.Value)
                {
                    // After a successful dialog, this window closes only when oauthCode is "1" or
                    // multi-factor sign-in is forced; any other success leaves it open.
                    if ((User.Instance.oauthCode == "1") || User.Instance.IsMultiFactorForced) // One time 2FA authentication, happens only once is successful
                    {
                        this.Close();
                    }
                }
            }
        }

        private void SignInWithGoogle_Click(object sender, RoutedEventArgs e)
        {
            StartSignInWithGoogle();
        }

        private void SignUpNow_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            SignUpWindow signUpWindow = new SignUpWindow();
            signUpWindow.Show();
            // Sign-up replaces this window rather than opening as an owned child of it.
            this.Close();
        }

        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            ForgotPasswordWindow forgotPasswordWindow = new ForgotPasswordWindow();
            // As an owned, modeless window, the password reset window stays above the sign-in
            // window and closes with it, while sign-in stays usable.
            forgotPasswordWindow.Owner = this;
            forgotPasswordWindow.Show();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only defers to the base class, so closing is never cancelled here.
            base.OnClosing(e);
        }

        private void ShowSelfHosted_Click(object sender, RoutedEventArgs e)
        {
            // The server URL dialog has no connectivity check, so it opens even when offline.
            ElroNex.Windows.ServerURLWindow serverURLWindow = new ElroNex.Windows.ServerURLWindow();
            serverURLWindow.ShowDialog();
        }

        private void EnterPINtoContinue()
        {
        }
    }
}
