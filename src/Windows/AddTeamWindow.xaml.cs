/*
 * Lets the user name a new team, pick members from the organization's member list and send both to
 * the server. On success it reloads the team list and closes with a true dialog result. A blank
 * name is refused before any call is made. Any other reply shows the server's text, or a general
 * message, and keeps the window open.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for AddTeamWindow.xaml
    /// </summary>
    public partial class AddTeamWindow : MahApps.Metro.Controls.MetroWindow
    {
        public AddTeamWindow()
        {
            InitializeComponent();
            // With no organization or no member list, the list box stays empty and a team can only
            // be sent with no members.
            if (User.Instance.Organization != null && User.Instance.Organization.Members != null)
            {
                MembersListBox.ItemsSource = User.Instance.Organization.Members.OrderBy(m => m.Name).ToList();
            }
        }

        /// <summary>
        /// On success the team list is reloaded here, because the callers ignore the result.
        /// </summary>
        private async void AddTeamBtn_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed first, so a name of only spaces counts as empty.
            string name = TeamNameTextBox.Text.Trim();
            if (String.IsNullOrEmpty(name))
            {
                App.ShowMessage("Please fill team name field", true);
                return;
            }
            List<Member> members = MembersListBox.SelectedItems.Cast<Member>().ToList();

            // The window is disabled for the whole call, so a second create request can't be sent.
            // It is turned back on before the reply is checked, whatever the reply.
            this.IsEnabled = false;
            ProgressContainer.Visibility = Visibility.Visible;
            Progress.IsActive = true;
            JObject response = await TeamsServiceAPI.CreateTeam(name, members);
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;
            this.IsEnabled = true;

            if (response == null)
            {
                App.ShowMessage("Failed to create team", true);
                return;
            }
            // Only status "success" counts as success. A reply with no status, or any other
            // status, goes to the failure branch.
            if (response["status"] != null && response["status"].ToString() == "success")
            {
                await ViewModel.Instance.RefreshTeams();
                this.DialogResult = true;
            }
            else
            {
                // The server's text is taken from "response" first, then from "message".
                JToken message = response["response"] ?? response["message"];
                App.ShowMessage(message != null ? message.ToString() : "Failed to create team", true);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
