/*
 * Dialog that changes the signed-in user's password. Save checks the three fields locally, then
 * calls TeamsServiceAPI while a progress overlay shows. It closes only when the reply's status is
 * "success"; on failure it stays open for another try. Cancel closes without any call.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System.Windows;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for ChangePasswordWindow.xaml
    /// </summary>
    public partial class ChangePasswordWindow : MetroWindow
    {
        public ChangePasswordWindow()
        {
            InitializeComponent();
            CurrentPassword.Focus();
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPassword.Password.Length == 0)
            {
                App.ShowMessage("Please fill current password field", true);
                return;
            }
            if (NewPassword.Password.Length == 0)
            {
                App.ShowMessage("Please fill new password field", true);
                return;
            }
            // An empty confirmation fails here, because the new password has already been checked
            // as not empty.
            if (ConfirmPassword.Password != NewPassword.Password)
            {
                App.ShowMessage("Entered passwords didn't match", true);
                return;
            }

            // The overlay is hidden again as soon as the call returns, before the reply is read,
            // so it clears on success and on failure alike.
            ProgressContainer.Visibility = Visibility.Visible;
            Progress.IsActive = true;
            JObject response = await TeamsServiceAPI.ChangePassword(CurrentPassword.Password, NewPassword.Password);
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;

            // A null reply, a missing status or any status other than "success" counts as failure.
            // User.GetMessage gives the server's text, or the fallback when there is none.
            if (response == null || response["status"] == null || response["status"].ToString() != "success")
            {
                App.ShowMessage(User.GetMessage(response, "Failed to change password. Please try again."), true);
                return;
            }

            App.ShowMessage("PasswordChanged");
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
