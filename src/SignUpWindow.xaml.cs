using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for SignUpWindow.xaml
    /// </summary>
    public partial class SignUpWindow : MetroWindow
    {
        public SignUpWindow()
        {
            InitializeComponent();
            NameTextBox.Focus();
        }

        private async void SignUpBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NameTextBox.Text.Trim().Length == 0)
            {
                App.ShowMessage("Please fill name field", true);
                return;
            }
            if (EmailTextBox.Text.Trim().Length == 0)
            {
                App.ShowMessage("Please fill email field", true);
                return;
            }
            if (!Utils.IsValidEmail(EmailTextBox.Text.Trim()))
            {
                App.ShowMessage("Please enter a valid email address", true);
                return;
            }
            if (Password.Password.Length == 0)
            {
                App.ShowMessage("Please fill password field", true);
                return;
            }

            ProgressContainer.Visibility = Visibility.Visible;
            Progress.IsActive = true;
            // User holds a Google code only after a Google sign-in; otherwise none (null) is sent.
            JObject response = await TeamsServiceAPI.RegisterUser(NameTextBox.Text.Trim(), EmailTextBox.Text.Trim(),
                Password.Password, User.Instance.googleCode);
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;

            if (response == null || response["status"] == null || response["status"].ToString() != "success")
            {
                App.ShowMessage(User.GetMessage(response, "Failed to sign up. Please try again."), true);
                return;
            }

            App.ShowMessage(User.GetMessage(response, "Signed up successfully"), true);
            ShowSignIn();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowSignIn();
        }

        /// <summary>
        /// The sign-in window closed when this one opened, so it is opened again before this one
        /// closes.
        /// </summary>
        private void ShowSignIn()
        {
            SignInWindow w = new SignInWindow();
            Application.Current.MainWindow = w;
            w.Show();
            this.Close();
        }
    }
}
