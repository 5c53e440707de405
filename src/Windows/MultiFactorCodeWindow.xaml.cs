/*
 * Takes a numeric second-factor code and sends it to the server, together with the challenge token
 * held on User.Instance and the trust choice. On success the reply goes first to the trial check
 * and then to the login parser, and the dialog closes with true. Empty or non-digit input is
 * refused locally. An error reply, or an error set by the parser, is shown and keeps the window
 * open.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using ElroNex.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for MultiFactorCodeWindow.xaml
    /// </summary>
    public partial class MultiFactorCodeWindow : MetroWindow
    {
        public MultiFactorCodeWindow()
        {
            InitializeComponent();
            CodeTextBox.Focus();
        }

        /// <summary>
        /// On success the reply is parsed as a login reply and the dialog returns true.
        /// </summary>
        private async void VerifyBtn_Click(object sender, RoutedEventArgs e)
        {
            string code = CodeTextBox.Text.Trim();
            int digitCode;
            if (code.Length == 0)
            {
                App.ShowMessage("Please fill code field", true);
                return;
            }
            // Both tests are needed: the digit test refuses signs such as "-12", and TryParse
            // refuses codes too large for an int, such as "12345678901". Leading zeros are lost,
            // so "012345" is sent as 12345.
            if (!code.All(char.IsDigit) || !int.TryParse(code, out digitCode))
            {
                App.ShowMessage("Code should contain only Numbers", true);
                return;
            }

            ProgressContainer.Visibility = Visibility.Visible;
            Progress.IsActive = true;
            // Taken before the call, as for the login reply's trial check.
            DateTime currentDateTime = DateTime.Now;
            // IsChecked is a nullable bool, so comparing it with true turns an unset box into
            // false.
            JObject response = await TeamsServiceAPI.Verify2FCode(User.Instance.ChallengeToken, digitCode, TrustCheckBox.IsChecked == true);
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;

            // A reply whose status is missing, or is anything other than "error", goes on to the
            // trial check and the parser.
            if (response == null || (response["status"] != null && response["status"].ToString() == "error"))
            {
                App.ShowMessage(User.GetMessage(response, "Failed to verify code. Please try again."), true);
                return;
            }

            // The trial check runs before the reply is parsed and is given the time taken just
            // before the call.
            LoginViewModel.LInstance.CheckTrialEnded(this, response, currentDateTime);

            // err starts as success and is checked again after parsing; this is how a failure
            // inside ParseLoginResponse reaches this window.
            ErrorObj err = new ErrorObj() { Code = ErrorObj.ErrorCode.Success, Message = "" };
            User.Instance.ParseLoginResponse(err, response);
            if (err.Code != ErrorObj.ErrorCode.Success)
            {
                App.ShowMessage(err.Message, true);
                return;
            }
            DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
