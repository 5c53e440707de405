using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for ForgotPasswordWindow.xaml
    /// </summary>
    public partial class ForgotPasswordWindow : MetroWindow
    {
        public ForgotPasswordWindow()
        {
            InitializeComponent();
            EmailTextBox.Focus();
        }

        private async void SendBtn_Click(object sender, RoutedEventArgs e)
        {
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

            ProgressContainer.Visibility = Visibility.Visible;
            Progress.IsActive = true;
            JObject response = await TeamsServiceAPI.AskResetPassword(EmailTextBox.Text.Trim());
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;

            if (response == null || response["status"] == null || response["status"].ToString() != "success")
            {
                App.ShowMessage(User.GetMessage(response, "Failed to reset password. Please try again."), true);
                return;
            }

            App.ShowMessage(User.GetMessage(response, "Password reset requested"), true);
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
