/*
 * Sends invitations from a dialog: one address or several comma-separated addresses, added to
 * every team selected in the list box. Each address goes to TeamsServiceAPI.InviteUser in order,
 * with the admin checkbox value. The server replies are gathered and shown in one message before
 * the dialog closes.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for AddNewMemberWindow.xaml
    /// </summary>
    public partial class AddNewMemberWindow : MetroWindow 
    {
        public AddNewMemberWindow()
        {
            InitializeComponent();
        }

        private void CancelInviteDialog_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The window stays disabled and the wait cursor shows while the calls run, so the user
        /// cannot start a second invite before the first finishes.
        /// </summary>
        private async void InviteBtn_Click(object sender, RoutedEventArgs e)
        {
            this.IsEnabled = false;
            List<String> TeamIds = new List<string>();
            // Each comma-separated address is invited in turn; a failed call stops the rest.
            string[] emailAddress = InviteEmail.Text.Split(',');

            foreach (Team t in AllTeamsListBox.SelectedItems)
            {
                // Team ids are sent as strings. With no team selected, an empty list is passed.
                TeamIds.Add(Convert.ToString(t.Id));
            }
            Mouse.OverrideCursor = Cursors.Wait;
            JObject response = null;
            List<string> replies = new List<string>();
            foreach (string email in emailAddress)
            {
                response = await TeamsServiceAPI.InviteUser(email.Trim(), TeamIds, MakeAdminBtn.IsChecked.Value);
                // After this break, response stays null, so the failure message below is shown
                // even if earlier addresses were invited.
                if (response == null)
                    break;
                replies.Add(response["response"].ToString());
            }
            Mouse.OverrideCursor = null;
            // A null response means a call failed; otherwise the server's "response" fields are
            // shown as-is.
            if (response != null)
            {
                App.ShowMessage(string.Join("\n", replies), true);
                InviteEmail.Text = "";
            }
            else
            {
                App.ShowMessage("Failed to invite user", true);
            }
            // The window is re-enabled and then closed whether or not the invite succeeded.
            this.IsEnabled = true;
            this.Close();
        }
    }
}
