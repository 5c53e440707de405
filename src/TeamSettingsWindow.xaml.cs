/*
 * A WPF window for editing one team: renaming it, listing its members, toggling membership and the
 * admin role, removing members and inviting people by email. Each change goes to TeamsServiceAPI.
 * The window is its own DataContext and raises PropertyChanged when its bound properties are
 * replaced. On initialization it loads the team details, merges plain members and creators into a
 * name-sorted Members list, and preselects the plain members in OrgMembersList. It attaches the
 * SelectionChanged handler only after that, so later selection changes push the whole selection to
 * the service and are rolled back to CurrentSelectedList on failure.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for TeamSettingsWindow.xaml
    /// </summary>
    public partial class TeamSettingsWindow : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set to true only after a successful rename. Nothing in this class reads or clears it.
        /// </summary>
        public bool NeedRefresh;

        public Team Team { get; set; }

        /// <summary>
        /// The backing fields are public, but assigning them directly skips OnPropertyChanged, so
        /// bindings would keep showing the old collection.
        /// </summary>
        public ObservableCollection<Member> _NonMembers = new ObservableCollection<Member>();
        public ObservableCollection<Member> NonMembers {
          get { return _NonMembers; }
          set { _NonMembers = value; OnPropertyChanged("NonMembers"); }
        }

        public ObservableCollection<Member> _Members = new ObservableCollection<Member>();
        public ObservableCollection<Member> Members
        {
            get { return _Members; }
            set { _Members = value; OnPropertyChanged("Members"); }
        }

        private string _MemberSearchText;
        public string MemberSearchText
        {
            get { return _MemberSearchText; }
            set
            {
                _MemberSearchText = value;
                OnPropertyChanged("MemberSearchText");

                // Null or empty text removes the filter. Otherwise the filter is a
                // case-insensitive substring match on Name, so "an" keeps "Dana" and drops "Bob".
                if (value == "" || value == null)
                {
                    OrgMembersList.Items.Filter = null;
                }
                else
                {
                    OrgMembersList.Items.Filter = o => ((Member)o).Name.ToLower().Contains(value.ToLower());
                }

            }
        }

        /// <summary>
        /// The placeholder stays until Window_Initialized finds a member whose IsCreator is true.
        /// </summary>
        public BitmapImage _CreatorProfilePic = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/Image-Placeholder-Round.png"));
        public BitmapImage CreatorProfilePic
        {
            get
            {
                return _CreatorProfilePic;
            }
            set
            {
                _CreatorProfilePic = value;
                OnPropertyChanged("CreatorProfilePic");
            }
        }

        /// <summary>
        /// Starts empty. Window_Initialized fills it with the parsed plain members only, not with
        /// the creators.
        /// </summary>
        List<Member> CurrentSelectedList = new List<Member>();

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public TeamSettingsWindow(Team team)
        {
            Team = team;
            // Setting DataContext before InitializeComponent lets the XAML bindings resolve
            // against this window, and its Team, as soon as they are created.
            this.DataContext = this;
            InitializeComponent();

        }

        enum TabIndex
        {
            DetailsTab,
            MembersTab
        }

        private void NameEdit_Click(object sender, RoutedEventArgs e)
        {
            TeamNameTextBox.IsReadOnly = false;
            TeamNameTextBox.Focus();
        }

        private void NameCancel_Click(object sender, RoutedEventArgs e)
        {
            // Team.Name changes only on a successful save, so this restores the last saved name.
            TeamNameTextBox.Text = Team.Name;
            TeamNameTextBox.IsReadOnly = true;
        }

        private async void NameSave_Click(object sender, RoutedEventArgs e)
        {
            // Any status other than "error" counts as success here.
            JObject resp = await TeamsServiceAPI.UpdateTeamName(Team.Id, TeamNameTextBox.Text);
            if (resp["status"].ToString() == "error")
            {
                App.ShowMessage("Failed to update Team name", true);
            }
            else
            {
                Team.Name = TeamNameTextBox.Text;
                TeamNameTextBox.IsReadOnly = true;
                NeedRefresh = true;
            }
        }

        private async void AddToTeam_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's Tag carries its member. Whether that member is currently in
            // OrgMembersList.SelectedItems decides the action: selected means add, not selected
            // means remove.
            Member Member = (Member)((System.Windows.Controls.Primitives.ToggleButton)sender).Tag;
            List<Team> Teams = new List<Team>();
            Teams.Add(Team);
            if (OrgMembersList.SelectedItems.Contains(Member))
            {
                Mouse.OverrideCursor = Cursors.Wait;
                JObject resp = await TeamsServiceAPI.AddUserToTeams(Teams, Member.Id);
                Mouse.OverrideCursor = null;
                if (resp == null || resp["status"].ToString() == "error")
                {
                    // Reverting the selection on failure keeps the list in step with the server.
                    // Once the handler is attached, this change also raises SelectionChanged.
                    OrgMembersList.SelectedItems.Remove(Member);
                    App.ShowMessage("Failed to add user to this team", true);
                }
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                JObject resp = await TeamsServiceAPI.RemoveUserFromTeams(Teams, Member.Id);
                Mouse.OverrideCursor = null;
                if (resp == null || resp["status"].ToString() == "error")
                {
                    OrgMembersList.SelectedItems.Add(Member);
                    App.ShowMessage("Failed to remove user from this team", true);
                }
            }

        }

        private void MembershipView_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DownloadByEmailBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DownloadAllActivityBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void MakeTeamAdminSwitch_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton button = (System.Windows.Controls.Primitives.ToggleButton)sender;
            Member Member = (Member)button.Tag;
            // Convert.ToInt16 turns the switch state into 1 when checked and 0 when unchecked.
            JObject resp = await TeamsServiceAPI.UpdateUserTeamRole(Team.Id, Member.Id, Convert.ToInt16((bool)button.IsChecked));
            if (resp == null || resp["status"].ToString() == "error")
            {
                // On failure the switch flips back to its state before the click.
                button.IsChecked = !button.IsChecked;
            }
        }

        private async void DeleteMember_Click(object sender, RoutedEventArgs e)
        {
            Member Member = (Member)((Button)sender).Tag;
            JObject resp = await TeamsServiceAPI.RemoveUserFromTeams(new List<Team>() { Team }, Member.Id);
            // Unlike the other handlers, this one needs an explicit "success" status before it
            // moves the member from Members to NonMembers.
            if (resp != null && resp["status"].ToString() == "success")
            {
                Members.Remove(Member);
                NonMembers.Add(Member);
            }
            else
            {
                App.ShowMessage("Failed to remove user from this team", true);
            }
        }

        private async void Window_Initialized(object sender, EventArgs e)
        {
            // Shows the cached date straight away. It is replaced by the service's value once the
            // details arrive.
            if (Team.CreatedDate != null)
                CreatedOnText.Text = Team.CreatedDate;

            JObject resp = await TeamsServiceAPI.GetTeamDetails(Team.Id);
            string createdOn = "";
            string createdBy = "";
            ObservableCollection<Member> members = null;
            ObservableCollection<Member> creators = null;
            // The parser fills all four outputs from the response. Creators come separately from
            // the plain members.
            DataObjects.JSONParser.ParseTeamDetails(resp, out members, out creators, out createdOn, out createdBy);

            Members = new ObservableCollection<Member>(members);
            // Snapshot of the selected members, used to restore the selection when an update
            // fails; each successful update replaces it.
            foreach (Member member in Members)
            {
                CurrentSelectedList.Add(member);
            }
            // Creators are added to Members but not to CurrentSelectedList. The preselection loop
            // below also leaves them out.
            foreach (Member creator in creators)
            {
                Members.Add(creator);
                if (creator.IsCreator)
                {
                    CreatorProfilePic = creator.ProfilePic;
                }
            }

            // Sorting builds a new collection, and assigning it raises PropertyChanged so the
            // bound list is replaced.
            List<Member> MemberList = Members.OrderBy(member => member.Name).ToList();
            Members = new ObservableCollection<Member>(MemberList);

            // Also writes the fresh date back into Team.CreatedDate, so the next window opened for
            // this team shows it at once.
            CreatedOnText.Text = Team.CreatedDate = createdOn;
            CreatedByText.Text = createdBy;

            // Iterates the parsed plain members, not the merged Members list.
            foreach (Member member in members)
            {
                OrgMembersList.SelectedItems.Add(member);
            }

            // Attached only after the preselection, so the initial selections do not trigger
            // AddUsersToTeam calls.
            OrgMembersList.SelectionChanged += OrgMembersList_SelectionChanged;
        }
        private async void InviteBtn_Click(object sender, RoutedEventArgs e)
        {

                // Disabling the window blocks edits and a second invite while the sequential calls
                // run.
                IsEnabled = false;
                List<string> TeamIds = new List<string>();
                // Addresses are comma-separated and each is trimmed before sending. Each address
                // is sent in its own call.
                string[] emails = EmailToinvite.Text.Split(',');

                TeamIds.Add(Convert.ToString(Team.Id));
                Mouse.OverrideCursor = Cursors.Wait;
                JObject response = null;
                List<string> replies = new List<string>();
                foreach (string email in emails)
                {
                    response = await TeamsServiceAPI.InviteUser(email.Trim(), TeamIds, false);
                    // Stops at the first null response, so replies.Count is the number of
                    // addresses already sent. For "a@x, b@y, c@z" failing on b@y, the box is left
                    // holding " b@y, c@z".
                    if (response == null)
                        break;
                    replies.Add(response["response"].ToString());
                }
                Mouse.OverrideCursor = null;

                // When every call got a response, the service's own "response" texts are shown and
                // the box is cleared; otherwise the box keeps the addresses not yet invited.
                if (response != null)
                {
                    App.ShowMessage(string.Join("\n", replies), true);
                    EmailToinvite.Text = "";
                }
                else
                {
                    EmailToinvite.Text = string.Join(",", emails.Skip(replies.Count));
                    App.ShowMessage("Failed to invite user", true);
                }

                IsEnabled = true;
            
        }

        private async void OrgMembersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Sends the full current selection, not just the change, to the service with the team
            // id.
            JObject resp = await TeamsServiceAPI.AddUsersToTeam(Team.Id, OrgMembersList.SelectedItems.Cast<Member>().ToList());
            Mouse.OverrideCursor = null;
            if (resp == null || resp["status"].ToString() == "error")
            {
                // Detaching while restoring keeps the rollback from raising this handler again and
                // calling the service a second time.
                OrgMembersList.SelectionChanged -= OrgMembersList_SelectionChanged;
                OrgMembersList.SelectedItems.Clear();
                foreach (var member in CurrentSelectedList)
                {
                    OrgMembersList.SelectedItems.Add(member);
                }
                OrgMembersList.SelectionChanged += OrgMembersList_SelectionChanged;

                App.ShowMessage("Failed to update members to this team", true);
            }
            else
            {
                // After each accepted update the snapshot is replaced, so the next failure rolls
                // back to this selection.
                CurrentSelectedList = OrgMembersList.SelectedItems.Cast<Member>().ToList();
            }
        }


    }
}
