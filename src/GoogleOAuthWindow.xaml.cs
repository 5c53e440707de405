/*
 * Runs the Google OAuth sign-in inside an embedded WebBrowser and passes the resulting
 * authorization code to LoginViewModel.LInstance.GoogleLoginProcess. Window_Loaded hides the
 * browser and navigates to the consent URL. Every later page load goes through
 * WebBrowserView_LoadCompleted, which reads the page title. A title containing access_denied
 * closes the window. A title containing "Success code=" starts the login, opens MainWindow and
 * ends the dialog. Script error dialogs are suppressed again after each navigation through
 * HideScriptErrors.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using ElroNex.ViewModels;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for GoogleOAuthWindow.xaml
    /// </summary>
    public partial class GoogleOAuthWindow : MetroWindow
    {
        bool IsSignIn;

        public string UserName = "";
        public string Email = "";
        public string GoogleUserId;

        public static ICallacks callbacks;
        public GoogleOAuthWindow(bool isSignIn = true)
        {
            InitializeComponent();
            IsSignIn = isSignIn;

            WebBrowserView.Navigated += WebBrowserView_Navigated;
           
        }

       
        /// <summary>
        /// Runs after every navigation, so the suppression is applied again for each new page.
        /// </summary>
        private void WebBrowserView_Navigated(object sender, NavigationEventArgs e)
        {
            HideScriptErrors(WebBrowserView, true);
        }

        /// <summary>
        /// Sets Silent on the browser's internal COM object through reflection, since WPF's
        /// WebBrowser exposes no such property. If the private field does not exist, it returns
        /// quietly. If the COM object has not been created yet, it retries when the control raises
        /// Loaded.
        /// </summary>
        public void HideScriptErrors(System.Windows.Controls.WebBrowser wb, bool hide)
        {
            var fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return;
            var objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null)
            {
                wb.Loaded += (o, s) => HideScriptErrors(wb, hide);

                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser,
                new object[] { hide });
        }


        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WebBrowserView.LoadCompleted += WebBrowserView_LoadCompleted;
            // The browser stays hidden until the first page finishes loading;
            // WebBrowserView_LoadCompleted makes it visible.
            WebBrowserView.Visibility = Visibility.Hidden;

            WebBrowserView.Navigate("https://accounts.google.com/o/oauth2/auth?scope=email profile" +
                "&redirect_uri=" + Constants.GoogleRedirectURI +
                "&response_type=code" +
                "&client_id=" + Constants.GoogleClientID);
        }

        private async void WebBrowserView_LoadCompleted(object sender, NavigationEventArgs e)
        {
            WebBrowserView.Visibility = Visibility.Visible;
            dynamic doc = WebBrowserView.Document;
            string str = doc.documentElement.InnerHtml;
            string title = doc.Title;


            if (title.Contains("access_denied"))
            {
                this.Close();
            }

            if (title.Contains("Success code="))
            {
                // Takes everything after the first '=', so a title of "Success code=abc" yields
                // "abc".
                string code = title.Substring(title.IndexOf("=") + 1);

                this.ProgressRing.Visibility = Visibility.Visible;
                this.WebBrowserView.Visibility = Visibility.Hidden;
                await LoginViewModel.LInstance.GoogleLoginProcess(this, code);
                this.ProgressRing.Visibility = Visibility.Collapsed;

                var main = new MainWindow();
                Application.Current.MainWindow = main;
                main.Show();
                
                this.DialogResult = true;
                this.Close();
            }
        }
    }

}
