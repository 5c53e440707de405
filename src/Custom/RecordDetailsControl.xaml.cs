/*
 * A WPF user control that shows one record and lets the user edit, save, share, comment on, file
 * and duplicate it. ShowRecord loads the record through GetRecord, from the server or the offline
 * store. It keeps the loaded object in OriginalRecord and a separate working Record in
 * CurrentRecord, and all edits go to CurrentRecord. During editing, the icon flags,
 * CurrentTypeIndex and the Deleted lists record what changed. IsRecordModified and SaveRecord
 * compare the working record with OriginalRecord to decide which create, update, icon, attachment
 * and folder calls to send, then reload the record from the server. The host is told about edits,
 * saves, deletions and expired sessions only through the static callbacks object, which must be
 * assigned before any handler that uses it runs.
 */
using ElroNex.DataObjects;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroNex.Custom
{
    public partial class RecordDetailsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by every notifying setter below; because the constructor makes this control its
        /// own DataContext, XAML bindings to these properties refresh through this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Public backing field: assigning it directly skips OnPropertyChanged, so bindings on
        /// IsEditing would not refresh; assign through the property.
        /// </summary>
        public bool _IsEditing;

        /// <summary>
        /// IsIconChangedByUser is set when a local image file is picked, and IsIconChangedByAPI
        /// when a suggested icon is applied; ShowRecord and PrepareEditView clear both. SaveRecord
        /// checks the API flag first, so if both are set the suggested icon is the one uploaded.
        /// </summary>
        public bool IsIconChangedByUser = false;
        public bool IsIconChangedByAPI = false;

        /// <summary>
        /// Read by IsRecordModified and SaveRecordIfModified, and decides whether share-list
        /// changes are sent at once or held until save, and whether a folder pick is saved at once.
        /// </summary>
        public bool IsEditing
        {
            get { return _IsEditing; }
            set { _IsEditing = value;
                OnPropertyChanged("IsEditing");
            }
        }

        /// <summary>
        /// -1 means no type has been chosen in this session; IsRecordModified reports a change when
        /// TypesCombo's selected index differs from this value.
        /// </summary>
        private int _currentTypeIndex = -1;

        public int CurrentTypeIndex
        {
            get { return _currentTypeIndex; }
            set { _currentTypeIndex = value;
                OnPropertyChanged("CurrentTypeIndex");
            }
        }

        /// <summary>
        /// Baseline that every change check compares against. A null value means the record does
        /// not exist on the server yet, so SaveRecord takes its create path.
        /// </summary>
        private Record OriginalRecord = null;

        private Record _currentRecord = null;

        public Record CurrentRecord
        {
            get { return _currentRecord; }
            set
            {
                // The share lists' selections belong to the old record. They are cleared with the
                // handlers detached, as in UsersListPopup_Opened, so nothing is sent for the new one.
                ShareMembers.SelectionChanged -= ShareMembers_SelectionChanged;
                ShareTeams.SelectionChanged -= ShareTeams_SelectionChanged;
                ShareMembers.SelectedItems.Clear();
                ShareTeams.SelectedItems.Clear();
                ShareMembers.SelectionChanged += ShareMembers_SelectionChanged;
                ShareTeams.SelectionChanged += ShareTeams_SelectionChanged;
                // The field is written only after the old selections are cleared, so the handlers,
                // if they were still attached, could not act on the new record.
                _currentRecord = value;
                OnPropertyChanged("CurrentRecord");
                // Runs after the assignment because loadFoldersCombo reads CurrentRecord.FolderId
                // to pick the combo entry for the new record.
                addExistingFolders();                               
            }
        }  

        /// <summary>
        /// Local file path of a user-picked icon; SaveRecord uploads it through
        /// UpdateRecordUserIcon when IsIconChangedByUser is set.
        /// </summary>
        public string CurrentIconPath = "";

        /// <summary>
        /// Icons returned for the last description lookup; closing the suggestion popup clears the
        /// list.
        /// </summary>
        private List<ImageSource> IconFinderIconsList = null;

        /// <summary>
        /// Static, so every instance of the control reports to the same host object. Each handler
        /// that calls it needs it assigned, or the call throws a NullReferenceException.
        /// </summary>
        public static ICallacks callbacks = null;

        /// <summary>
        /// Bound to the folder combo. Entry 0 is the "(no folder)" item with Id 0, followed by the
        /// user's folders; addExistingFolders maintains this layout.
        /// </summary>
        private ObservableCollection<Folder> _AllFolders = new ObservableCollection<Folder>();
        public ObservableCollection<Folder> AllFolders
        {
            get { return _AllFolders; }
            set
            {
                _AllFolders = value;
                OnPropertyChanged("AllFolders");
            }
        }

        /// <summary>
        /// Members and teams offered in the mention popup. The list is emptied on every comment
        /// text change and whenever the popup closes.
        /// </summary>
        private ObservableCollection<Item> CIDSuggestionList = new ObservableCollection<Item>();
        /// <summary>
        /// Mentions picked from the suggestion list build up here until a comment is sent. They are
        /// cleared only after a successful send, so after a failed send they stay with the retained
        /// text.
        /// </summary>
        private List<Member> MentionedMembers = new List<Member>();
        private List<Team> MentionedTeams = new List<Team>();

        /// <summary>
        /// Items removed during an edit, cleared by PrepareEditView. DeletedFields goes to
        /// UpdateRecord, each DeletedAttachments entry is sent as a delete, and DeletedTags only
        /// marks the record as changed.
        /// </summary>
        public List<RecordAttachment> DeletedAttachments = new List<RecordAttachment>();
        public List<RecordField> DeletedFields = new List<RecordField>();
        public List<RecordTag> DeletedTags = new List<RecordTag>();
        private Visibility _profilePicAvailable;

        public List<RecordType> RecordTypeList = new List<RecordType>();

        /// <summary>
        /// String form of the chosen suggestion icon, sent by UpdateRecordCDNIcon when
        /// IsIconChangedByAPI is set.
        /// </summary>
        private string RecordIconUri = "";
        /// <summary>
        /// Last description text sent to the icon lookup. The same text does not trigger another
        /// lookup, and the initials placeholder is built from it.
        /// </summary>
        private string LastDescription = "";
        public bool RecordIconAvailable
        {
            get
            {
                if (RecordIcon.Source == new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/Image-placeholder-Record.png")))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Folder picked in the folder combo. checkAndSaveFolderId compares it with the record's
        /// FolderId and then replaces it with a fresh "(no folder)" default.
        /// </summary>
        public Folder currentFolder = new Folder() { Id = 0, Name = "(no folder)" };
        /// <summary>
        /// Cleared whenever a different record is shown.
        /// </summary>
        public List<RecordActivity> RecordActivityList { get; set; }

        /// <summary>
        /// Setting DataContext to the control itself lets the XAML bind straight to CurrentRecord,
        /// IsEditing, AllFolders and the other properties here.
        /// </summary>
        public RecordDetailsControl()
        {
            this.InitializeComponent();
            this.DataContext = this;            
        }

        /// <summary>
        /// The getter builds a new Member and maps its ProfilePicAvailable to Visible or Hidden, so
        /// a value written through the setter is replaced on the next read.
        /// </summary>
        public Visibility ProfilePicAvailable
        {
            get
            {
                Member m = new Member();
                if (m.ProfilePicAvailable)
                    _profilePicAvailable = Visibility.Visible;
                else
                    _profilePicAvailable = Visibility.Hidden;

                return _profilePicAvailable;
            }
            set { _profilePicAvailable = value; }
        }

        /// <summary>
        /// Shows nothing new, with a message, when offline use is disabled and there is no
        /// connection. Otherwise it reloads the record by Id, using OrgId &gt; 0 to choose the
        /// organization lookup, resets icon and type tracking, and shows a working copy.
        /// </summary>
        internal async Task ShowRecord(Record RecordToShow)
        {
            if (!Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            // This is a reference comparison. CurrentRecord is always a separate object built by
            // Copy, so passing a list item again still reloads it unless the caller passes
            // CurrentRecord itself.
            if (CurrentRecord != RecordToShow)
            {
                if (RecordActivityList != null)
                {
                    RecordActivityList.Clear();
                }

                // When RecordToShow is null, no fetch happens: OriginalRecord becomes null, the
                // progress panel is hidden and the icon is redrawn for whatever record is current.
                OriginalRecord = RecordToShow;
                if (OriginalRecord != null)
                {
                    RecordProgressContainer.Visibility = Visibility.Visible;
                    OriginalRecord = await GetRecord(OriginalRecord.Id, OriginalRecord.OrgId > 0);

                    if (OriginalRecord == null)
                    {
                        RecordProgressContainer.Visibility = Visibility.Collapsed;
                        return;
                    }

                    IsIconChangedByUser = false;
                    IsIconChangedByAPI = false;
                    CurrentIconPath = "";
                    CurrentTypeIndex = -1;
                    // The property setter runs here, which clears the share selections and
                    // rebuilds the folder list for this record.
                    CurrentRecord = new Record().Copy(OriginalRecord);

                    RecordDetailsGrid.Visibility = Visibility.Visible;


                    App.SendAnalyticsEvent(Constants.EventCategory_Record, Constants.EventAction_Viewed);
                }

                RecordProgressContainer.Visibility = Visibility.Collapsed;

                // Runs after the progress panel is hidden and also on the null-record path;
                // updateSourceForRecord does nothing when CurrentRecord is null.
                updateSourceForRecord(CurrentRecord, RecordIcon);
            }
        }

        /// <summary>
        /// Each opening starts on the generate step, even if a link was shown last time.
        /// </summary>
        private void ShareOneTimePopup_Opened(object sender, EventArgs e)
        {
            GeneratePanel.Visibility = Visibility.Visible;
            LinkPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Requests a link with no email recipients. On success it shows the link and clears the
        /// email box; on a reported error it shows the server's message; with a null response
        /// nothing changes beyond the cursor reset.
        /// </summary>
        private async void GenerateLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            JObject response = await ElroNex.WebServiceAPI.TeamsServiceAPI.GenerateOneTimeShareLink(CurrentRecord.Id, new List<string>());
            Mouse.OverrideCursor = null;
            if (response != null)
            {
                if (response["status"].ToString() == "success")
                {
                    LinkText.Text = response["link"].ToString();
                    GeneratePanel.Visibility = Visibility.Hidden;
                    LinkPanel.Visibility = Visibility.Visible;
                    OneTimeShareEmailsBox.Text = "";
                }
                else
                {
                    App.ShowMessage(response["message"].ToString(), true);
                }
            }
        }

        private void CopyLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(LinkText.Text);
        }

        /// <summary>
        /// The popup closes first on every selection. A calendar date carries no time part, so the
        /// stored string always ends in " 00:00:00". SaveRecord compares RemindDate with the
        /// original to decide whether to send an update.
        /// </summary>
        private void DueDate_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            DueDatePopup.IsOpen = false;
            if (DueDateCalendar.SelectedDate != null)
            {
                CurrentRecord.RemindDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DueDateCalendar.SelectedDate);
            }
        }

        private void CommentsPopup_Opened(object sender, EventArgs e)
        {
            // Scrolls so the newest comments at the end of the list are visible when the popup
            // opens.
            CommentsScroll.ScrollToBottom();
        }
        #region Comments
        /// <summary>
        /// Member mentions are tried first. Team suggestions are searched only when the '@' pass
        /// opened nothing.
        /// </summary>
        private void NewComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            CIDSuggestionList.Clear();
            if (!ShowSuggesstions('@'))
            {
                ShowSuggesstions('#');
            }            
        }

        private bool ShowSuggesstions(char metaChar)
        {            
            // With no space, "x@jo" still yields "@jo" through the metaChar search; a word that
            // does not start with metaChar adds nothing.
            int atIndex = NewComment.Text.LastIndexOf(' ');
            if (atIndex == -1)
            {
                atIndex = NewComment.Text.LastIndexOf(metaChar);
            }
            else
            {
                atIndex++;
            }

            if (atIndex != -1)
            {
                string selectedName = NewComment.Text.Substring(atIndex);
                // A lone metaChar offers the whole list: every organization member for '@', every
                // team of the user for '#'.
                if (selectedName.StartsWith(Convert.ToString(metaChar)) && selectedName.Count() == 1)
                {
                    if (metaChar == '@')
                    {
                        foreach (Member m in User.Instance.Organization.Members)
                            CIDSuggestionList.Add(m);
                    }
                    else if (metaChar == '#')
                    {
                        foreach (Team t in User.Instance.MyTeams)
                            CIDSuggestionList.Add(t);
                    }

                }
                else if (selectedName.StartsWith(Convert.ToString(metaChar)) && selectedName.Count() > 1)
                {
                    // Matching is a case-insensitive prefix test on Name, so "@JO" and "@jo" give
                    // the same suggestions.
                    string searchString = selectedName.Substring(1).ToLower();
                    if (metaChar == '@')
                    {
                        foreach (ElroNex.DataObjects.Member m in User.Instance.Organization.Members)
                        {
                            if (m.Name.ToLower().StartsWith(searchString))
                            {
                                CIDSuggestionList.Add(m);
                            }
                        }
                    }
                    else if (metaChar == '#')
                    {
                        foreach (ElroNex.DataObjects.Team t in User.Instance.MyTeams)
                        {
                            if (t.Name.ToLower().StartsWith(searchString))
                            {
                                CIDSuggestionList.Add(t);
                            }
                        }
                    }
                }

                // When nothing matched, the popup's open state is not changed here and false is
                // returned, so the caller can try '#'.
                if (CIDSuggestionList.Count() > 0)
                {
                    SuggestionListbox.ItemsSource = CIDSuggestionList;
                    UserSuggestionsPopup.IsOpen = true;
                    return true;
                }
            }
            return false;
        }

        private void MembersSuggestionListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SuggestionListbox.SelectedIndex != -1)
            {
                string commentText = NewComment.Text;
                char metaChar = '@';
                ElroNex.DataObjects.Item cid = (ElroNex.DataObjects.Item)SuggestionListbox.SelectedItem;
                if (cid is ElroNex.DataObjects.Member)
                {
                    this.MentionedMembers.Add((ElroNex.DataObjects.Member)cid);
                    metaChar = '@';
                }
                else
                {
                    this.MentionedTeams.Add((ElroNex.DataObjects.Team)cid);
                    metaChar = '#';
                }

                // The last occurrence is used because ShowSuggesstions only offered items when the
                // last word began with this character.
                int atIndex = commentText.LastIndexOf(metaChar);

                commentText = commentText.Substring(0, atIndex);
                commentText = commentText + metaChar + cid.Name;

                // Setting Text raises TextChanged right away, which reruns the suggestion search
                // and may reopen the popup for the completed name.
                NewComment.Text = commentText;

                // The close must come after the text change above, so it wins over any reopening;
                // the Closed handler then empties the suggestion list.
                UserSuggestionsPopup.IsOpen = false;
            }
        }
        #endregion

        #region Edit
        /// <summary>
        /// Only hands the current record to the host through callbacks; this method does not switch
        /// the control into edit mode itself.
        /// </summary>
        private void EditRecord_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            callbacks.OnEditRecord(CurrentRecord);
        }
        /// <summary>
        /// Re-baselines OriginalRecord to a copy of the current state, so the changes checked later
        /// are measured from the moment editing starts.
        /// </summary>
        internal void PreEditRecord()
        {
            OriginalRecord = new Record().Copy(CurrentRecord); ;            
            PrepareEditView();
        }
        /// <summary>
        /// Called when editing starts. It clears the deleted lists and fills empty Members and
        /// Teams from the signed-in user's lists, all as non-editors except SelectedTeam. It then
        /// adds a blank tag slot, refreshes the bound lists and resets icon and type tracking.
        /// </summary>
        internal void PrepareEditView(Team SelectedTeam = null)
        {
            DeletedAttachments.Clear();
            DeletedFields.Clear();
            DeletedTags.Clear();

            // Each copy is an EditorMember, because the share handlers and UsersListPopup_Opened
            // cast the entries to that type.
            if (CurrentRecord.Members.Count == 0)
            {
                // We don't have members originally as a result of API structure.
                foreach (Member m in User.Instance.Members)
                {
                    EditorMember em = new EditorMember();
                    em.Email = m.Email;
                    em.Id = m.Id;
                    em.IsAdmin = m.IsAdmin;
                    em.IsCreator = m.IsCreator;
                    em.IsOrgAdmin = m.IsOrgAdmin;
                    em.Name = m.Name;
                    em.ProfilePic = m.ProfilePic;
                    em.IsEditor = false;
                    CurrentRecord.Members.Add(em);
                }
            }
            // Re-reads the ItemsSource binding and forces layout so the list shows the members
            // just added and their containers exist.
            ShareMembers.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            ShareMembers.UpdateLayout();
            // A team matching SelectedTeam's Id starts as editor, so a record created from a team
            // view is shared with that team by default.
            if (CurrentRecord.Teams.Count == 0)
            {
                // We don't have members originally as a result of API structure.
                foreach (Team t in User.Instance.MyTeams)
                {
                    EditorTeam em = new EditorTeam();
                    em.Id = t.Id;
                    em.Name = t.Name;
                    em.MemberCount = t.MemberCount;
                    em.CreatedDate = t.CreatedDate;
                    if(SelectedTeam != null && SelectedTeam.Id == t.Id)
                    {
                        em.IsEditor = true;
                    }                    
                    else
                    {
                        em.IsEditor = false;
                    }                    
                    CurrentRecord.Teams.Add(em);
                }
            }

            // This blank tag is the slot that CreateNewTag fills from the new-tag box; SaveRecord
            // strips tags with empty names before sending.
            CurrentRecord.Tags.Add(new RecordTag());
            TagsList.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            TagsList.UpdateLayout();

            SharedTeamsItemsControl.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            SharedTeamsItemsControl.UpdateLayout();           
                     
            // Redrawn before the flags are reset, so it shows the record's current icon instead of
            // an unsaved pick.
            updateSourceForRecord(CurrentRecord, RecordIcon);

            IsIconChangedByUser = false;
            IsIconChangedByAPI = false;
            CurrentIconPath = "";
            CurrentTypeIndex = -1;
        }

        /// <summary>
        /// Asks for confirmation first, then disables the whole control until the delete request
        /// returns.
        /// </summary>
        private async void DeleteRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            if (MessageBox.Show("Are you sure you want to delete this record?",
                    "Delete record?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.IsEnabled = false;
                // The control is disabled while the delete request runs. The host refreshes from
                // the server before being told about a deletion the server reports as done.
                JObject response = await ElroNex.WebServiceAPI.TeamsServiceAPI.DeleteRecord(new List<int> { CurrentRecord.Id });
                if (response != null)
                {
                    Mouse.OverrideCursor = null;
                    // The server's response text is shown whatever the status, and the refresh
                    // runs in both cases.
                    App.ShowMessage(response["response"].ToString(), true);

                    // Update view models
                    callbacks.OnRefreshFromServer();
                    if (response["status"].ToString() == "success")
                        callbacks.OnDeleteRecordSuccess(CurrentRecord);
                }
                // Re-enabled and the cursor restored on every path, including a null response.
                this.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void CancelEdit_Click(object sender, RoutedEventArgs e)
        {
            // The host decides what cancelling means; nothing is reset in this control here.
            callbacks.OnCancelEdit();
        }

        private void ActivityBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            // Opened as a modal dialog owned by the containing window, so this control stays
            // blocked until the activity window closes.
            Window window = new RecordActivityWindow(CurrentRecord.Id);
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }

        private void PostEditRecord()
        {
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            this.SaveRecordBtn_Click(sender, e);
            PostEditRecord();
        }
        private async void MoreRecordOptions_Selected(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion


        #region Record Icon

        /// <summary>
        /// An unchanged record is treated as a cancel so the host leaves edit mode. SaveRecord's
        /// Task is not awaited here; its outcome is reported only by its own messages and
        /// callbacks.
        /// </summary>
        private void SaveRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsRecordModified())
            {
                SaveRecord();
            }
            else
            {
                callbacks.OnCancelEdit();
            }                
        }

        /// <summary>
        /// Picking a file marks the icon as user-changed and clears the suggestion flag, so
        /// SaveRecord uploads the local file. A file that does not load as an image shows the
        /// exception message and the prompt to pick another.
        /// </summary>
        private void IconBtn_Click(object sender, RoutedEventArgs e)
        {            
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg|All files (*.*)|*.*"; ;
                if (dialog.ShowDialog() == true)
                {
                    CurrentIconPath = dialog.FileName;
                    IsIconChangedByUser = true;
                    IsIconChangedByAPI = false;
                    try
                    {
                        // The absolute file path becomes a file URI; BitmapImage throws here for a
                        // file it cannot decode, which the catch reports.
                        CurrentRecord.Icon = new BitmapImage(new Uri(CurrentIconPath));
                        CurrentRecord.StrIconUri = CurrentIconPath;
                        updateSourceForRecord(CurrentRecord, RecordIcon);
                    }
                    catch (Exception exc)
                    {
                        App.ShowMessage(exc.Message + " Please select a valid image.", true);
                    }
                }            
        }

        /// <summary>
        /// Replaces a failed icon with the bundled logo. The Image's Tag must hold the Record the
        /// icon belongs to.
        /// </summary>
        private void RecordIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Image icon = (sender as Image);
            Record record = (Record)icon.Tag;
            record.Icon = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/elronex_logo.png"));
        }

        /// <summary>
        /// The record is read from RecordIcon's Tag while the drawing goes into the Image that
        /// raised the event.
        /// </summary>
        private void RecordIcon_Loaded(object sender, RoutedEventArgs e)
        {
            Image icon = (sender as Image);
            Record record = (Record)RecordIcon.Tag;
            updateSourceForRecord(record, icon);
        }

        /// <summary>
        /// A non-empty StrIconUri is loaded as a BitmapImage, with the sibling "PlaceholderBorder"
        /// shown while a remote image downloads and hidden once it completes or when no download is
        /// needed. An empty URI shows the bundled placeholder, and a null record changes nothing.
        /// </summary>
        private void updateSourceForRecord(Record aRecord, Image aRecordIcon)
        {
            // Set icon
            if (aRecord != null)
            {
                if (aRecord.StrIconUri != null && aRecord.StrIconUri.Length > 0)
                {
                    // StrIconUri must be an absolute URI such as a file path or web address; the
                    // Uri constructor throws on a relative string.
                    var iconImg = new BitmapImage(new Uri(aRecord.StrIconUri));
                    if (iconImg.IsDownloading)
                    {
                        var parent = VisualTreeHelper.GetParent(RecordIcon);
                        var PlaceholderBorder = TreeHelper.FindChild<Border>(parent, "PlaceholderBorder");
                        PlaceholderBorder.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        var parent = VisualTreeHelper.GetParent(RecordIcon);
                        var PlaceholderBorder = TreeHelper.FindChild<Border>(parent, "PlaceholderBorder");
                        PlaceholderBorder.Visibility = Visibility.Hidden;
                    }

                    // Attached after the IsDownloading check. An image that needs no download
                    // never raises this event, but its placeholder was already hidden above.
                    iconImg.DownloadCompleted += delegate (object s, EventArgs k)
                    {
                        var parent1 = VisualTreeHelper.GetParent(aRecordIcon);
                        var PlaceholderBorder2 = TreeHelper.FindChild<Border>(parent1, "PlaceholderBorder");
                        PlaceholderBorder2.Visibility = Visibility.Hidden;
                    };
                    
                    aRecordIcon.Source = iconImg;
                }
                else
                {
                    // Used for records with no icon URI, so the image area is never left with the
                    // previous record's icon.
                    aRecordIcon.Source = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/Image-placeholder-Record.png"));
                }
            }
        }

        /// <summary>
        /// Dropping the list means the next description lookup starts from an empty set.
        /// </summary>
        private void IconsSuggestionListPopup_Closed(object sender, EventArgs e)
        {
            IconsSuggestionListPopup.IsOpen = false;
            IconFinderIconsList = null;
        }
        #endregion

        #region Record Editables
        private void ReplyToCommentBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The input box is disabled while the request runs, so the text being sent cannot change
        /// mid-send. On failure the text and mentions stay for another try.
        /// </summary>
        private async void SendCommentBtn_Click(object sender, RoutedEventArgs e)
        {
            NewComment.IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
            // Sends the comment text with both mention lists; 0 is passed as the second argument
            // for every comment sent from this box.
            JObject response = await TeamsServiceAPI.AddNewComment(CurrentRecord.Id, 0, NewComment.Text, MentionedMembers, MentionedTeams);
            Mouse.OverrideCursor = null;
            NewComment.IsEnabled = true;
            if (response != null && response["status"] != null && response["status"].ToString() == "success")
            {
                // The server returns the full comment list, which replaces the one shown. The
                // mentions went with this comment, so the next one starts without them.
                CurrentRecord.Comments.Parse(response["comments"].ToString());
                NewComment.Text = "";
                MentionedMembers.Clear();
                MentionedTeams.Clear();
                CommentsScroll.ScrollToBottom();

                App.SendAnalyticsEvent(Constants.EventCategory_Record, Constants.EventAction_Commented);
            }
        }

        /// <summary>
        /// Emptying the list on close means a stale suggestion cannot be picked the next time the
        /// popup opens.
        /// </summary>
        private void UserSuggestionsPopup_Closed(object sender, EventArgs e)
        {
            this.CIDSuggestionList.Clear();
        }
        #endregion

        /// <summary>
        /// Asks before leaving an edited record. It returns false only when the user cancels, or
        /// when a chosen save fails. It returns true when not editing, when nothing changed, or
        /// when the user declines to save.
        /// </summary>
        internal async Task<bool> SaveRecordIfModified()
        {
            if (IsEditing)
            {
                // A record with Id 0 has never been saved, so the prompt appears even if no edit
                // is detected.
                if (IsRecordModified() || CurrentRecord.Id == 0)
                {
                    MessageBoxResult result = MessageBox.Show(App.LoadString("SaveConfirmMessage"),
                        App.LoadString("app_name"), MessageBoxButton.YesNoCancel);

                    if (result == MessageBoxResult.Cancel)
                    {
                        // We just cancelled saving the record. So return without doing anyting.
                        return false;
                    }

                    if (result == MessageBoxResult.Yes)
                    {
                        return await SaveRecord();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A missing OriginalRecord with a current record counts as a new record. Outside edit mode
        /// nothing else is checked and the result is false. In edit mode the checks run in this
        /// order: icon flags, description, type, fields, attachments, tags, note, editor teams and
        /// editor members, stopping at the first difference.
        /// </summary>
        private bool IsRecordModified()
        {
            if (OriginalRecord == null && CurrentRecord != null)
            {
                return true;
            }
            if (IsEditing)
            {

                if (IsIconChangedByUser || IsIconChangedByAPI)
                {
                    return true;
                }

                // Only the current side is trimmed, so a description "Bank " over an original
                // "Bank" counts as unchanged.
                if (CurrentRecord.Description.Trim() != OriginalRecord.Description)
                {
                    return true;
                }

                if (TypesCombo.SelectedIndex != CurrentTypeIndex)
                {
                    return true;
                }

                if (CurrentRecord.Fields.Count != OriginalRecord.Fields.Count)
                {
                    return true;
                }

                // Fields are compared by position with the current side trimmed, so swapping two
                // fields counts as a change even when their contents are the same.
                for (int idx = 0; idx < CurrentRecord.Fields.Count; idx++)
                {
                    RecordField originalField = OriginalRecord.Fields[idx];
                    RecordField currentField = CurrentRecord.Fields[idx];

                    if (originalField.Label != currentField.Label.Trim())
                    {
                        return true;
                    }

                    if (originalField.Value != currentField.Value.Trim())
                    {
                        return true;
                    }
                }


                if (OriginalRecord.Attachments.Count != CurrentRecord.Attachments.Count)
                {
                    return true;
                }

                // An attachment flagged IsDeleted, or with Id 0 because it is not on the server
                // yet, counts as a change; matching counts alone do not prove the lists are equal.
                for (int idx = 0; idx < CurrentRecord.Attachments.Count; idx++)
                {
                    if (CurrentRecord.Attachments[idx].IsDeleted || CurrentRecord.Attachments[idx].Id == 0)
                    {
                        return true;
                    }
                }


                // Compare Tags
                if ((OriginalRecord.Tags.Count != CurrentRecord.Tags.Count) || DeletedTags.Count > 0)
                {
                    return true;
                }


                if (OriginalRecord.Note != CurrentRecord.Note.Trim())
                {
                    return true;
                }

                if (HasEditorTeamsChanged())
                {
                    return true;
                }
                
                if (HasEditorMembersChanged())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Callers treat a null result as a failed load: ShowRecord stops, and SaveRecord keeps the
        /// edited record.
        /// </summary>
        internal async Task<Record> GetRecord(int recordId, bool isOrgRecord)
        {
            JObject response = null;

            // With offline mode on and no connection, the record is read from the local store.
            // When online, the fetched record is written to that store with hasPermission copied
            // into it as 1 or 0, the form the list parser reads, except while a full offline
            // download is running.
            if (Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
            {
                response = OfflineDataManager.GetRecord(recordId, isOrgRecord);
            }
            else
            {
                response = await ElroNex.WebServiceAPI.TeamsServiceAPI.GetRecord(recordId, isOrgRecord);
                if (Preferences.Instance.IsOfflineEnabled && App.IsInternetConnected && response != null)
                {
                    if (response["status"].ToString() != "error" && !App.IsDownloadingOfflineData)
                    {
                        JObject record = (JObject)response["record"];
                        // The boolean is stored as 1 or 0 before the record is written to the
                        // offline store.
                        record.Add("hasPermission", (bool)response["hasPermission"] ? 1 : 0);
                        OfflineDataManager.UpdateRecord(recordId, record);
                    }                    
                }
            }

            // The online and offline paths both go through the same parser, so callers get the
            // same Record shape either way.
            return JSONParser.ParseSingleRecord(response);
        }

        /// <summary>
        /// Works only when online. It gathers the field values, drops empty fields and tags, and
        /// validates. It then creates the record or updates it, plus its icon, attachments and
        /// folder, and reloads it from the server. It returns true only when the record has an Id
        /// and no create, icon or update call failed; attachment failures show a warning but still
        /// return true.
        /// </summary>
        private async Task<bool> SaveRecord()
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return false;
            }

            // A null field collection stops the save with a message before any request is made.
            if (CurrentRecord.Fields == null)
            {
                App.ShowMessage("Add Fields to this Record", true);
                return false;
            }
            // Typed values are read from the list boxes first, so RemoveEmptyFields judges what
            // the user actually entered.
            CollectFieldsData();
            RemoveEmptyFields();

            // The loop runs backwards so RemoveAt does not skip the entry after a removed one;
            // this also drops the blank slot added by PrepareEditView.
            for (int tagIdx = CurrentRecord.Tags.Count - 1; tagIdx >= 0; tagIdx--)
            {
                if (CurrentRecord.Tags[tagIdx].Name.Length == 0)
                {
                    CurrentRecord.Tags.RemoveAt(tagIdx);
                }
            }


            bool IsSaveSuccess = true;
            bool IsSaveAttachmentSuccess = true;
            // When validation fails, IsMinimumDataEntered has already shown its message, and false
            // is returned without any request.
            if (IsMinimumDataEntered())
            {
                JObject JResult = null;
                // Create path: there is no baseline, or the Id was reset to 0 on a copy of an
                // existing record. Example: duplicating record 42 gives Id 0 against an original
                // Id of 42, so the duplicate is created as a new record.
                if (OriginalRecord == null
                    ||
                    (OriginalRecord.Id != CurrentRecord.Id && CurrentRecord.Id == 0))
                {
                    RecordProgressContainer.Visibility = Visibility.Visible;

                    // A duplicate keeps its source's type; the type combo is shown only for a new
                    // record.
                    int recordType = CurrentRecord.TypeId;
                    if (TypeComboGrid.Visibility == Visibility.Visible && TypesCombo.SelectedItem != null)
                    {
                        recordType = (TypesCombo.SelectedItem as RecordType).Id;
                    }

                    JResult = await TeamsServiceAPI.CreateRecord(recordType, CurrentRecord);
                    if (JResult != null && JResult["status"].ToString() == "success")
                    {
                        // Every later call in this block needs the new server Id, so it is stored
                        // before the folder, icon and attachment calls.
                        CurrentRecord.Id = (int)JResult["record_id"];
                       // The folder can only be set once the record has an Id.
                       await checkAndSaveFolderId();
                        // Icon priority on create: the suggested icon, then a user file, then the
                        // icon carried over by a duplicate.
                        if (IsIconChangedByAPI)
                        {
                            JResult = await TeamsServiceAPI.UpdateRecordCDNIcon(RecordIconUri, CurrentRecord.OrgId, CurrentRecord.Id);
                            if (JResult == null || JResult["status"].ToString() != "success")
                            {
                                IsSaveSuccess = false;
                            }
                        }
                        else if (IsIconChangedByUser)
                        {
                            JResult = await TeamsServiceAPI.UpdateRecordUserIcon(CurrentRecord.Id, CurrentRecord.OrgId, true, CurrentIconPath);
                            if (JResult == null || JResult["status"].ToString() != "success")
                            {
                                IsSaveSuccess = false;
                            }
                        }
                        else if (CurrentRecord.Icon != null && CurrentRecord.StrIconUri.Length > 0)
                        {
                            JResult = await TeamsServiceAPI.UpdateRecordUserIconOnDuplicate(CurrentRecord.Id, CurrentRecord.OrgId, CurrentRecord.Icon, CurrentRecord.StrIconUri);
                            if (JResult == null || JResult["status"].ToString() != "success")
                            {
                                IsSaveSuccess = false;
                            }
                        }

                        // Every attachment with a name is uploaded with its own Id; a failed
                        // upload only marks the attachment result as failed.
                        if (CurrentRecord.Attachments.Count > 0)
                        {
                            foreach (RecordAttachment attach in CurrentRecord.Attachments.ToList())
                            {
                                if (!String.IsNullOrEmpty(attach.Name))
                                {
                                    JResult = await TeamsServiceAPI.CreateUpdateAttachment(CurrentRecord.Id, CurrentRecord.OrgId, attach.PathFileName, attach.Id);
                                    if (JResult == null ||
                                        JResult["status"].ToString() != "success")
                                    {
                                        IsSaveAttachmentSuccess = false;
                                    }
                                }
                            }
                        }
                    }
                    else if (JResult != null && JResult["response"].ToString() == "Invalid or Missing token")
                    {
                        // Only the create call's response is checked for the expired token.
                        callbacks.OnSessionExpired();                        
                    }
                    RecordProgressContainer.Visibility = Visibility.Hidden;
                }                
                else
                {
                    // Update path: icon changes are sent first, then the record body if any
                    // tracked value differs, then attachment uploads and deletes, then the folder.
                    RecordProgressContainer.Visibility = Visibility.Visible;

                    if (IsIconChangedByAPI)
                    {
                        JResult = await TeamsServiceAPI.UpdateRecordCDNIcon(RecordIconUri, CurrentRecord.OrgId, CurrentRecord.Id);
                        if (JResult == null || JResult["status"].ToString() != "success")
                        {
                            IsSaveSuccess = false;
                        }
                    }
                    else if (IsIconChangedByUser)
                    {
                        JResult = await TeamsServiceAPI.UpdateRecordUserIcon(CurrentRecord.Id, CurrentRecord.OrgId, true, CurrentIconPath);
                        if (JResult == null || JResult["status"].ToString() != "success")
                        {
                            IsSaveSuccess = false;
                        }
                    }

                    // Tags count as changed here only when there are more than before or any were
                    // deleted; field and editor changes use the helper comparisons.
                    if (OriginalRecord.Description != CurrentRecord.Description
                        || OriginalRecord.Note != CurrentRecord.Note
                        || OriginalRecord.RemindDate != CurrentRecord.RemindDate
                        || OriginalRecord.IsFavorite != CurrentRecord.IsFavorite
                        || HasFieldsChanged()
                        || CurrentRecord.Tags.Count > OriginalRecord.Tags.Count
                        || DeletedTags.Count > 0
                        || HasEditorMembersChanged()
                        || HasEditorTeamsChanged() )
                    {
                        JResult = await TeamsServiceAPI.UpdateRecord(CurrentRecord, DeletedFields);

                        if (JResult == null || JResult["status"].ToString() != "success")
                        {
                            IsSaveSuccess = false;
                        }
                    }

                    // Add Attachments
                    foreach (RecordAttachment attach in CurrentRecord.Attachments)
                    {
                        // Only named attachments that are new (Id 0) or flagged IsDeleted, and
                        // that have a local path, are uploaded.
                        if (!String.IsNullOrEmpty(attach.Name))
                        {
                            if (attach.IsDeleted || attach.Id == 0)
                            {
                                if (!String.IsNullOrEmpty(attach.PathFileName))
                                {
                                    JResult = await TeamsServiceAPI.CreateUpdateAttachment(CurrentRecord.Id, CurrentRecord.OrgId, attach.PathFileName, attach.Id);
                                    if (JResult == null || JResult["status"].ToString() != "success")
                                    {
                                        IsSaveAttachmentSuccess = false;
                                    }
                                }
                            }
                        }
                    }

                    // Delete Attachments
                    foreach (RecordAttachment attach in DeletedAttachments)
                    {
                        // An empty path with the attachment's Id is how a delete is requested
                        // through the same service call.
                        JResult = await TeamsServiceAPI.CreateUpdateAttachment(CurrentRecord.Id, CurrentRecord.OrgId, "", attach.Id);
                        if (JResult == null ||
                            JResult["status"].ToString() != "success")
                        {
                            IsSaveAttachmentSuccess = false;
                        }
                    }                       
                    // Runs even when none of the calls above was made, so a folder picked during
                    // editing is still saved.
                    await checkAndSaveFolderId();
                    RecordProgressContainer.Visibility = Visibility.Hidden;
                    // JResult holds whichever call in this block ran last, and is null if none
                    // ran, so the expired-token test applies only to that last response.
                    if (JResult != null && JResult["response"].ToString() == "Invalid or Missing token")
                    {
                        callbacks.OnSessionExpired();
                    }

                    // Sent once the update path has run, whether or not its calls succeeded.
                    App.SendAnalyticsEvent(Constants.EventCategory_Record, Constants.EventAction_Edited);
                }

                // The saved record is reloaded so the view shows server state; when the reload
                // fails, the edited record stays. It is read as an organization record when any
                // member or team is marked as editor.
                CurrentRecord = await GetRecord(CurrentRecord.Id, CurrentRecord.Members.Where(x => x.IsEditor == true).Count() > 0|| CurrentRecord.Teams.Where(x => x.IsEditor == true).Count() > 0) ?? CurrentRecord;

                // Success needs a server Id and no failed create, icon or update call. The second
                // callback argument is true only when there was no baseline, that is, a new
                // record.
                if (CurrentRecord.Id != 0 & IsSaveSuccess)
                {
                    callbacks.OnSaveRecordSuccess(CurrentRecord, OriginalRecord == null);
                    if (!IsSaveAttachmentSuccess)
                    {
                        App.ShowMessage("SaveAttachmentFailed");
                    }

                    return true;
                }
                else
                {
                    // Failure message; the method then returns false.
                    App.ShowMessage("SaveRecordFailed");
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the description and each field's value from the UI back into CurrentRecord. Item
        /// i of LabelValueList must be Fields[i], and its container must already be generated so
        /// its "Value" TextBox can be found.
        /// </summary>
        private void CollectFieldsData()
        {
            CurrentRecord.Description = RecordDescription.Text;
            for (int fieldIdx = 0; fieldIdx < LabelValueList.Items.Count; fieldIdx++)
            {
                TextBox txtValue = TreeHelper.FindChild<TextBox>(LabelValueList.ItemContainerGenerator.ContainerFromIndex(fieldIdx), "Value");
                CurrentRecord.Fields[fieldIdx].Value = txtValue.Text.Trim();
            }
        }

        /// <summary>
        /// Removes fields missing a label or a value, walking backwards so RemoveAt does not skip
        /// entries. Each removed field goes to DeletedFields, which both UpdateRecord and
        /// HasFieldsChanged read.
        /// </summary>
        private void RemoveEmptyFields()
        {
            for (int idx = CurrentRecord.Fields.Count - 1; idx >= 0; idx--)
            {
                if (CurrentRecord.Fields[idx].Label.Trim().Length == 0 ||
                    CurrentRecord.Fields[idx].Value.Trim().Length == 0)
                {
                    DeletedFields.Add(CurrentRecord.Fields[idx]);
                    CurrentRecord.Fields.RemoveAt(idx);
                }
            }
        }

        private void UpdateRecordCount()
        {
        }

        /// <summary>
        /// A count difference or any queued deletion counts as a change. Otherwise each original
        /// field is matched to the current field with the same Id and compared on label, value and
        /// mask; an original field with no match, as after picking a type, is a change.
        /// </summary>
        private bool HasFieldsChanged()
        {
            if (OriginalRecord.Fields.Count != CurrentRecord.Fields.Count)
            {
                return true;
            }

            if (DeletedFields.Count > 0)
            {
                return true;
            }

            foreach (RecordField field in OriginalRecord.Fields)
            {
                // Example: an original field with Id 5 whose current value changed from "a" to "b"
                // matches by Id but differs on Value, so this returns true.
                IEnumerable<RecordField> currentField = CurrentRecord.Fields.Where(x => x.Id == field.Id);
                if (currentField != null)
                {
                    if (!currentField.Any() ||
                        currentField.ElementAt(0).Label.CompareTo(field.Label) != 0 ||
                        currentField.ElementAt(0).Value.CompareTo(field.Value) != 0 ||
                        currentField.ElementAt(0).IsMask != field.IsMask)
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Compares the sets of editor Ids, ignoring order. Example: original editors {3, 5}
        /// against current {5, 3} is unchanged, while {3, 7} is a change. The Where queries are
        /// deferred, so each Count and ElementAt call re-runs the filter.
        /// </summary>
        private bool HasEditorMembersChanged()
        {
            var EditorsInOriginalMembers = OriginalRecord.Members.Where(x => x.IsEditor == true);
            var EditorsInCurrentMembers = CurrentRecord.Members.Where(x => x.IsEditor == true);

            if (EditorsInOriginalMembers.Count() != EditorsInCurrentMembers.Count())
            {
                return true;
            }

            // Equal counts plus every original Id being found among the current editors means the
            // two sets hold the same Ids.
            for (int i = 0; i < EditorsInOriginalMembers.Count(); i++)
            {
                bool isEqual = false;
                for (int j = 0; j < EditorsInCurrentMembers.Count(); j++)
                {
                    if (EditorsInCurrentMembers.ElementAt(j).Id == EditorsInOriginalMembers.ElementAt(i).Id)
                    {
                        isEqual = true;
                        break;
                    }
                }
                if (!isEqual)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same Id-set comparison as HasEditorMembersChanged, applied to teams marked as editors.
        /// </summary>
        private bool HasEditorTeamsChanged()
        {
            var EditorsInOriginalTeams = OriginalRecord.Teams.Where(x => x.IsEditor == true);
            var EditorsInCurrentTeams = CurrentRecord.Teams.Where(x => x.IsEditor == true);

            if (EditorsInOriginalTeams.Count() != EditorsInCurrentTeams.Count())
            {
                return true;
            }

            for (int i = 0; i < EditorsInOriginalTeams.Count(); i++)
            {
                bool isEqual = false;
                for (int j = 0; j < EditorsInCurrentTeams.Count(); j++)
                {
                    if (EditorsInCurrentTeams.ElementAt(j).Id == EditorsInOriginalTeams.ElementAt(i).Id)
                    {
                        isEqual = true;
                        break;
                    }
                }
                if (!isEqual)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires a non-empty description that starts with an ASCII letter or digit, and no field
        /// with only one of label or value filled. Example: " Bank" is rejected because a space is
        /// below '0', and "Bank" passes.
        /// </summary>
        private bool IsMinimumDataEntered()
        {
            if (String.IsNullOrEmpty(CurrentRecord.Description))
            {
                App.ShowMessage("Please enter description", true);
                return false;
            }
            // The first character is compared as its code value, so accented letters and other
            // non-ASCII starts are rejected too.
            int first = CurrentRecord.Description[0];
            if (first < '0' || first > '9')
            {
                if (first < 'A' || first > 'Z')
                {
                    if (first < 'a' || first > 'z')
                    {
                        App.ShowMessage(@"Description of a ElroNex record cannot start with a special character", true);
                        return false;
                    }
                }
            }
            // Each message names the filled half, so the user can see which field needs
            // completing.
            for (int fieldIdx = 0; fieldIdx < CurrentRecord.Fields.Count; fieldIdx++)
            {
                RecordField field = CurrentRecord.Fields[fieldIdx];
                if (field.Label.Trim().Length > 0 && field.Value.Trim().Length == 0)
                {
                    //show error and return false.
                    App.ShowMessage(String.Format(App.LoadString("PleaseFillValue"), field.Label), true);
                    return false;
                }
                if (field.Label.Trim().Length == 0 && field.Value.Trim().Length > 0)
                {
                    //show error and return false
                    App.ShowMessage(String.Format(App.LoadString("PleaseFillLabel"), field.Value), true);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Choosing a type throws away every current field and creates blank ones with that type's
        /// labels and field types. The discarded fields are not added to DeletedFields. The
        /// selected index is stored in CurrentTypeIndex, which IsRecordModified compares against.
        /// </summary>
        public void TypesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentRecord != null)
            {
                ComboBox typesCmb = sender as ComboBox;
                this.CurrentTypeIndex = typesCmb.SelectedIndex;

                if (this.CurrentTypeIndex > -1)
                {
                    if (this.CurrentRecord.Fields == null)
                    {
                        this.CurrentRecord.Fields = new ObservableCollection<RecordField>();
                    }
                    else
                    {
                        this.CurrentRecord.Fields.Clear();
                    }

                    RecordType selectedRecordType = (RecordType)typesCmb.SelectedItem;
                    if (selectedRecordType != null)
                    {
                        // The current field count serves as the next index into TypeFields.
                        // Example: a type with 3 fields adds entries 0, 1 and 2, then the loop
                        // stops.
                        while (selectedRecordType.TypeFields.Count > this.CurrentRecord.Fields.Count)
                        {
                            RecordField field = new RecordField();
                            field.Label = selectedRecordType.TypeFields.ElementAt(this.CurrentRecord.Fields.Count).Label;
                            field.Type = selectedRecordType.TypeFields.ElementAt(this.CurrentRecord.Fields.Count).Type;
                            this.CurrentRecord.Fields.Add(field);
                        }
                        LabelValueList.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                        LabelValueList.UpdateLayout();
                    }
                }
            }
        }

        #region Edit Controls events

        /// <summary>
        /// Adds a blank field, then forces the list to rebind and lay out so the new field's
        /// container exists. The label box is then filled with "Label", given the caret at its end
        /// and focused.
        /// </summary>
        private void AddFieldBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentRecord.Fields == null)
            {
                this.CurrentRecord.Fields = new ObservableCollection<RecordField>();
            }

            RecordField field = new RecordField();
            this.CurrentRecord.Fields.Add(field);

            LabelValueList.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            LabelValueList.UpdateLayout();
            // The container would not exist without the UpdateLayout above, and FindChild needs it
            // to reach the label box.
            var parent = LabelValueList.ItemContainerGenerator.ContainerFromItem(field);
            TextBox labelTxtBx = TreeHelper.FindChild<TextBox>(parent, "txtboxLabel");
            labelTxtBx.Text = "Label";
            labelTxtBx.SelectionStart = labelTxtBx.Text.Length;
            labelTxtBx.SelectionLength = 0;
            labelTxtBx.Focus();
        }

        /// <summary>
        /// Downloads the attachment when there is no local copy, then opens the file with the
        /// shell. The failure message appears only when a save location was chosen but no file
        /// exists there afterwards; cancelling the dialog shows nothing.
        /// </summary>
        private async void AttachmentName_Click(object sender, MouseButtonEventArgs e)
        {
            bool isSuccess = true;
            RecordAttachment Attachment = (RecordAttachment)(sender as TextBlock).Tag;

            if (String.IsNullOrEmpty(Attachment.PathFileName)
                || !File.Exists(Attachment.PathFileName))
            {
                isSuccess = await DownloadAttachment(Attachment);
            }

            if (File.Exists(Attachment.PathFileName))
            {
                Process.Start(Attachment.PathFileName);
            }
            else if (isSuccess)
            {
                App.ShowMessage("Failed to download file", true);
            }
        }

        /// <summary>
        /// Returns true once the user has chosen a save location, whatever the download reports.
        /// PathFileName is set first, so later clicks open that local file.
        /// </summary>
        private async Task<bool> DownloadAttachment(RecordAttachment Attachment)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return false;
            }

            SaveFileDialog sd = new SaveFileDialog();
            sd.Filter = "All files (*.*)|*.*";
            sd.FileName = Attachment.Name;
            if (sd.ShowDialog() == true)
            {
                Attachment.PathFileName = sd.FileName;
                var IsDownloadComplete = await TeamsServiceAPI.GetAttachmentFile(Attachment);
                return true;
            }
            return false;
        }

        /// <summary>
        /// After confirmation the attachment leaves the visible list and is queued in
        /// DeletedAttachments, which SaveRecord sends as deletes.
        /// </summary>
        private void DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete?",
                   "Delete Attachment?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                RecordAttachment Attachment = (RecordAttachment)(sender as Control).Tag;
                this.CurrentRecord.Attachments.Remove(Attachment);
                this.DeletedAttachments.Add(Attachment);
            }
        }

        /// <summary>
        /// The new attachment gets only a name and a local path, with no Id assigned here;
        /// SaveRecord's upload loops treat an Id of 0 as not yet on the server.
        /// </summary>
        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "All files (*.*)|*.*|Document files (*.pdf;*.doc;*.docx)|*.pdf;*.doc;*.docx|Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";
            if (dialog.ShowDialog() == true)
            {
                RecordAttachment Attachment = new RecordAttachment();
                Attachment.Name = Path.GetFileName(dialog.FileName);
                Attachment.PathFileName = dialog.FileName;
                this.CurrentRecord.Attachments.Add(Attachment);
            }
        }

        /// <summary>
        /// Toggles IsPassword and keeps IsMask equal to it. The text in the "Value" box, found
        /// three parents up from the button, is saved before the toggle and written back to the
        /// field afterwards, so typed text is kept when the display changes.
        /// </summary>
        private void ShowHideBtn_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton ShowHideBtn = ((ToggleButton)sender);
            RecordField field = (RecordField)(sender as ToggleButton).Tag;
            var parent = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(ShowHideBtn)));
            TextBox txtValue = TreeHelper.FindChild<TextBox>(parent, "Value");
            string sTemp = txtValue.Text;
            field.IsPassword = !field.IsPassword;
            field.IsMask = field.IsPassword;
            field.Value = sTemp;
        }

        /// <summary>
        /// Removes the tag from the record and queues it in DeletedTags, which makes
        /// IsRecordModified and SaveRecord treat the tags as changed.
        /// </summary>
        private void DeleteTag_Click(object sender, RoutedEventArgs e)
        {
            RecordTag Tag = (RecordTag)(sender as Button).Tag;
            this.CurrentRecord.Tags.Remove(Tag);
            this.DeletedTags.Add(Tag);
        }

        private void AddTag_Click(object sender, RoutedEventArgs e)
        {
            //button click, find the parent grid, and find the textbox on it and make it visible
            TextBox stackTxtMain = TreeHelper.FindChild<TextBox>(VisualTreeHelper.GetParent(sender as Button) as Grid, "NewTagName");
            // The new-tag box is shown and focused; Enter or losing focus then creates the tag.
            stackTxtMain.Visibility = Visibility.Visible;
            stackTxtMain.Focus();
        }

        /// <summary>
        /// Only the Return key commits the tag; other keys type into the box as usual.
        /// </summary>
        private void NewTagName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CreateNewTag(sender);
            }
        }

        /// <summary>
        /// Losing focus commits the typed text as well, until CreateNewTag detaches this handler.
        /// </summary>
        private void NewTagName_LostFocus(object sender, RoutedEventArgs e)
        {
            CreateNewTag(sender);
        }

        /// <summary>
        /// Fills the blank slot at the end of Tags with the typed text and appends a new blank
        /// slot. Example: [A, slot] with "B" typed becomes [A, B, slot]. Empty text does nothing.
        /// </summary>
        private void CreateNewTag(object sender)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox.Text.Length == 0)
            {
                return;
            }

            // The slot is removed and added back after Name is set, so the collection raises a
            // change and the list redraws the named tag.
            RecordTag newTag = CurrentRecord.Tags.ElementAt(CurrentRecord.Tags.Count - 1);
            CurrentRecord.Tags.Remove(newTag);
            newTag.Name = txtBox.Text;
            CurrentRecord.Tags.Add(newTag);

            RecordTag nextTag = new RecordTag();
            CurrentRecord.Tags.Add(nextTag);

            // The focus move below makes this box lose focus, which would otherwise run
            // CreateNewTag again with the same text.
            txtBox.LostFocus -= NewTagName_LostFocus;

            // Focus moves on from the new slot's container, which the list has generated for the
            // just-added item.
            var parent = TagsList.ItemContainerGenerator.ContainerFromItem(nextTag) as UIElement;
            parent.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
        }

        /// <summary>
        /// Closes the icon suggestions as soon as the description box loses focus.
        /// </summary>
        private void RecordDescription_LostFocus(object sender, RoutedEventArgs e)
        {
            IconsSuggestionListPopup.IsOpen = false;
        }

        /// <summary>
        /// A clicked suggestion becomes the record's icon and marks the icon as changed by the
        /// lookup. The URI to upload is stored, the icon is redrawn, and the popup is closed.
        /// </summary>
        private void ImgElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsIconChangedByAPI = true;
            CurrentRecord.Icon = (sender as Image).Source;
            // The image source's string form is used as the URI that SaveRecord sends and that
            // updateSourceForRecord reloads.
            RecordIconUri = CurrentRecord.Icon.ToString();
            CurrentRecord.StrIconUri = RecordIconUri;
            updateSourceForRecord(CurrentRecord, RecordIcon);
            IconsSuggestionListPopup.IsOpen = false;

            // Marked handled so the click does not bubble to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Fields with Id 0 or less have not been saved yet. They are removed by matching label and
        /// value on the first equal entry, while saved fields are removed by reference. Either way
        /// the field is queued in DeletedFields and the list is rebound.
        /// </summary>
        private void DeleteFieldBtn_Click(object sender, RoutedEventArgs e)
        {
            RecordField field = (RecordField)(sender as Button).Tag;
            if (field.Id <= 0)
            {
                // removing on basis of the values.
                for (int idx = 0; idx < this.CurrentRecord.Fields.Count; idx++)
                {
                    RecordField cField = this.CurrentRecord.Fields[idx];
                    if (cField.Label == field.Label
                        && cField.Value == field.Value)
                    {
                        this.CurrentRecord.Fields.RemoveAt(idx);
                        this.DeletedFields.Add(field);
                        break;
                    }
                }
            }
            else
            {
                this.CurrentRecord.Fields.Remove(field);
                this.DeletedFields.Add(field);
            }
            LabelValueList.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            LabelValueList.UpdateLayout();
        }

        /// <summary>
        /// Reveals or re-masks one field's value. The "Value" box is found three parents up from
        /// the button, and its Tag holds the field.
        /// </summary>
        private void Unmask_Click(object sender, RoutedEventArgs e)
        {
            #region Find the textbox
            Button unmaskBtn = (Button)sender;
            var parentBrder = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(unmaskBtn)));
            TextBox txtBox = TreeHelper.FindChild<TextBox>(parentBrder, "Value");
            #endregion
            RecordField field = (RecordField)txtBox.Tag;
            // While the box shows the mask text, the real value is written in directly and the
            // button offers "Hide".
            if (txtBox.Text == Constants.PasswordMaskStr)
            {
                unmaskBtn.Content = "Hide";
                    txtBox.Text = field.Value;                
            }
            else
            {
                unmaskBtn.Content = "Show";
                txtBox.Text = Constants.PasswordMaskStr;
                // The direct text writes can displace the XAML binding. It is rebuilt here over
                // IsEditing (from the element named "Control"), IsMask, IsPassword and Value
                // through MaskConverter, so the box follows the field again.
                MultiBinding multi = new MultiBinding();
                multi.Mode = BindingMode.OneWay;
                Binding bind = new Binding("IsEditing");
                bind.ElementName = "Control";
                multi.Bindings.Add(bind); multi.Bindings.Add(new Binding("IsMask"));
                multi.Bindings.Add(new Binding("IsPassword"));
                multi.Bindings.Add(new Binding("Value"));
                multi.Converter = new ElroNex.DataBinding.MaskConverter();
                txtBox.SetBinding(TextBox.TextProperty, multi);
            }
        }

        /// <summary>
        /// Copies the field's stored Value rather than the box text, so a masked field copies its
        /// real content.
        /// </summary>
        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            RecordField field = (RecordField)TreeHelper.FindChild<TextBox>(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent((Button)sender))), "Value").Tag;
            Clipboard.SetText(field.Value);
        }

        /// <summary>
        /// Each load selects the first type. Changing SelectedIndex raises
        /// TypesCombo_SelectionChanged, which replaces the fields with that type's blanks when a
        /// record is set.
        /// </summary>
        private void TypesCombo_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox typeCb = sender as ComboBox;
            CurrentTypeIndex = 0;
            typeCb.SelectedIndex = CurrentTypeIndex;

            LabelValueList.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
            LabelValueList.UpdateLayout();
        }

        /// <summary>
        /// In edit mode, selection changes only set the teams' IsEditor flags, and SaveRecord sends
        /// them later. Outside edit mode the whole current selection is sent at once, and the flags
        /// change only on success. Either way the shared-teams display and the view model are
        /// refreshed.
        /// </summary>
        private async void ShareTeams_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentRecord != null)
            {
                if (IsEditing)
                {
                    // Added items become editors and removed items stop being editors; the items
                    // must be EditorTeam objects.
                    foreach (var newItem in e.AddedItems)
                    {
                        ((EditorTeam)newItem).IsEditor = true;
                    }
                    foreach (var oldItem in e.RemovedItems)
                    {
                        ((EditorTeam)oldItem).IsEditor = false;
                    }
                }
                else
                {
                    // Outside edit mode the change needs a connection; offline, the handler
                    // returns before any refresh.
                    if (!App.IsInternetConnected)
                    {
                        App.ShowMessage("FeatureNotAvailable");
                        return;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;
                    // The full selected list is sent, not just what was added or removed, so it
                    // replaces the record's team sharing.
                    JObject response = await TeamsServiceAPI.UpdateRecordTeams(new List<int> { CurrentRecord.Id }, ShareTeams.SelectedItems.Cast<Team>().ToList());
                    Mouse.OverrideCursor = null;
                    if (response != null &&
                        response["status"].ToString() == "success")
                    {
                        foreach (var newItem in e.AddedItems)
                        {
                            ((EditorTeam)newItem).IsEditor = true;
                        }
                        foreach (var oldItem in e.RemovedItems)
                        {
                            ((EditorTeam)oldItem).IsEditor = false;
                        }
                    }

                    ///Feedback
                    if (response!= null &&
                        response["status"].ToString() != "success")
                    {
                        App.ShowMessage(response["response"].ToString(), true);
                    }
                    //Refresh the data source on UI.
                }
                // Rebinding lets the shared-teams display pick up the changed IsEditor flags.
                SharedTeamsItemsControl.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                
                ViewModel.Instance.RefreshTeams();
                ViewModel.Instance.Refresh_AllRecordsCount();
            }           
     
        }

        /// <summary>
        /// Same flow as ShareTeams_SelectionChanged for members: IsEditor flags only in edit mode,
        /// otherwise an immediate permissions update with the whole selection. Both member displays
        /// are refreshed afterwards.
        /// </summary>
        private async void ShareMembers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentRecord != null)
            {
                if (IsEditing)
                {
                    foreach (var newItem in e.AddedItems)
                    {
                        ((EditorMember)newItem).IsEditor = true;
                    }
                    foreach (var oldItem in e.RemovedItems)
                    {
                        ((EditorMember)oldItem).IsEditor = false;
                    }
                }
                else
                {
                    if (!App.IsInternetConnected)
                    {
                        App.ShowMessage("FeatureNotAvailable");
                        return;
                    }

                    Mouse.OverrideCursor = Cursors.Wait;
                    // As with teams, the whole selection is sent, so the server receives the
                    // complete editor list.
                    JObject response = await TeamsServiceAPI.UpdateRecordPermissions(new List<int> { CurrentRecord.Id }, ShareMembers.SelectedItems.Cast<Member>().ToList());
                    Mouse.OverrideCursor = null;
                    if (response != null &&
                        response["status"].ToString() == "success")
                    {
                        foreach (var newItem in e.AddedItems)
                        {
                            ((EditorMember)newItem).IsEditor = true;
                        }
                        foreach (var oldItem in e.RemovedItems)
                        {
                            ((EditorMember)oldItem).IsEditor = false;
                        }
                    }

                    ///Feedback
                    if (response != null &&
                        response["status"].ToString() != "success")
                    {
                        App.ShowMessage(response["response"].ToString(), true);
                    }
                    //Refresh the data source on UI.
                }
                // Two displays show the shared members, one with profile pictures and one without;
                // both are rebound.
                SharedMemberItemsControl.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                SharedMemberItemsControlWithoutProfilePic.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                
                ViewModel.Instance.RefreshTeams();
                ViewModel.Instance.Refresh_AllRecordsCount();
            }
        }

        /// <summary>
        /// Selects the members already marked as editors. The handler is detached while doing so,
        /// so building the selection does not send a permissions update.
        /// </summary>
        private void UsersListPopup_Opened(object sender, EventArgs e)
        {
            ShareMembers.SelectionChanged -= ShareMembers_SelectionChanged;
            foreach (EditorMember m in CurrentRecord.Members)
            {
                if (m.IsEditor)
                {
                    ShareMembers.SelectedItems.Add(m);
                }
            }
            ShareMembers.SelectionChanged += ShareMembers_SelectionChanged;
        }

        /// <summary>
        /// Same preselection for teams, with the handler detached for the same reason.
        /// </summary>
        private void TeamsListPopup_Opened(object sender, EventArgs e)
        {
            ShareTeams.SelectionChanged -= ShareTeams_SelectionChanged;
            foreach (EditorTeam t in CurrentRecord.Teams)
            {
                if (t.IsEditor)
                {
                    ShareTeams.SelectedItems.Add(t);
                }
            }
            ShareTeams.SelectionChanged += ShareTeams_SelectionChanged;
        }

        /// <summary>
        /// Builds a copy with " copy" added to the description, so "Bank" becomes "Bank copy". The
        /// copy gets Id 0 so SaveRecord takes its create path, has no attachments and gets today's
        /// date as "MMM dd, yyyy". The host receives it through OnDupicateRecord.
        /// </summary>
        private void DuplicateBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            Record newRecord = new Record().Copy(CurrentRecord);
            newRecord.Description = newRecord.Description + " copy";
            newRecord.Id = 0;
            newRecord.Attachments.Clear();
            string pDate = String.Format("{0:MMM dd, yyyy}", DateTime.Now);
            newRecord.CreatedDate = pDate;
            callbacks.OnDupicateRecord(newRecord);
        }

#endregion
        private async void OneTimeShareBtn_Click(object sender, RoutedEventArgs e)
        {            
            // Split on commas without trimming, so text after a comma is checked with any leading
            // space; an empty box gives one empty entry.
            List<string> emailsList = OneTimeShareEmailsBox.Text.Split(',').ToList();
            foreach(string email in emailsList)
            {
                if (!Utils.IsValidEmail(email))
                {
                    App.ShowMessage("Please enter valid email ids.", true);
                    return;
                }
            }

            Mouse.OverrideCursor = Cursors.Wait;
            JObject response = await ElroNex.WebServiceAPI.TeamsServiceAPI.GenerateOneTimeShareLink(CurrentRecord.Id, emailsList);
            Mouse.OverrideCursor = null;            
            if (response != null)
            {
                // Whenever a response arrives, the popup closes and the server's message is shown,
                // whatever the status.
                ShareOneTimePopup.IsOpen = false;
                    App.ShowMessage(response["message"].ToString(), true);
                
            }
        }

        /// <summary>
        /// Looks up icons for the description as it is typed. When offline, the suggestion popup is
        /// closed and nothing else happens. The lookup is skipped after a user-picked icon, for
        /// text already looked up, and for text equal to the record's saved description. One result
        /// is applied directly, several are shown as 36-pixel tiles, and none closes the popup.
        /// </summary>
        private async void RecordDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                IconsSuggestionListPopup.IsOpen = false;
                return;
            }

            if (RecordDescription.Text.Length > 0)
            {
                //Check if the icon is changed by user then return.
                if (this.IsIconChangedByUser ||
                    RecordDescription.Text == LastDescription || 
                    RecordDescription.Text== CurrentRecord.Description)
       
                {
                    return;
                }

                // Stored before the lookup is awaited, so the same text arriving again during the
                // request does not start a second call.
                this.LastDescription = RecordDescription.Text;

                // The lookup runs for every changed text, and its result replaces
                // IconFinderIconsList.
                JObject JMessage = await TeamsServiceAPI.CallIconFinderApi(RecordDescription.Text);
                IconFinderIconsList = await JSONParser.ParseIconUri(JMessage);
                try
                {
                    // Initials come from the looked-up text; any exception leaves the previous
                    // placeholder text in place.
                    PlaceHolderTBlock.Text = getrecordinitials(LastDescription);
                }
                catch (Exception ex)
                { 
                }

                // A single match is applied without showing the popup and marks the icon as
                // changed by the lookup; a URI error leaves the icon unchanged.
                if (IconFinderIconsList.Count == 1)
                {
                    try
                    {
                        this.CurrentRecord.Icon = IconFinderIconsList[0];
                        this.IsIconChangedByAPI = true;
                        RecordIconUri = CurrentRecord.Icon.ToString();
                    }
                    catch (UriFormatException uriExc)
                    {

                    }
                }
                else if (IconFinderIconsList.Count > 1)
                {
                    // The tiles from the previous lookup are removed before the new ones are
                    // added.
                    IconsGrid.Children.Clear();
                    foreach (ImageSource imgSource in IconFinderIconsList)
                    {
                        Image imgElement = new Image()
                        {
                            Source = imgSource,
                            Width = 36,
                            Height = 36,
                            Margin= new Thickness(4)
                        };
                        imgElement.MouseLeftButtonDown += ImgElement_MouseLeftButtonDown;
                        IconsGrid.Children.Add(imgElement);                        
                    }                  
                    IconsSuggestionListPopup.IsOpen = true;
                }
                else
                {
                    IconsSuggestionListPopup.IsOpen = false;
                }
            }
        }      

        /// <summary>
        /// Returns up to two upper-case initials. Examples: "my bank" gives "MB", "bank" gives
        /// "BA", "b" gives "B", and empty or blank text gives "".
        /// </summary>
        private string getrecordinitials(string inputenteredDescription)
        {
            string returnvalue = "";
            string trimmedinputdescription = inputenteredDescription.Trim();
            if (!string.IsNullOrEmpty(trimmedinputdescription.Trim()))
            {
                    // Splitting is on single spaces; the first letters of the first two parts are
                    // used when there are at least two parts.
                    string[] arraynames = trimmedinputdescription.Split(' ');
                if (arraynames.Length >= 2)
                {
                    returnvalue = arraynames[0][0].ToString() + arraynames[1][0].ToString();
                }
                else if (trimmedinputdescription.Length >= 2)
                {
                    returnvalue = trimmedinputdescription[0].ToString() + trimmedinputdescription[1].ToString();
                }
                else
                {
                    returnvalue = trimmedinputdescription[0].ToString();
                }
                return returnvalue.ToUpper();
            }
            return returnvalue;
        }

        /// <summary>
        /// Opens the field's value in the shell as a web address. A masked box uses the field's
        /// stored value instead of the mask text.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            //find the textbox just above the control
            var parentBrder = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent((Button)sender)));
            TextBox txtboxForValue = TreeHelper.FindChild<TextBox>(parentBrder, "Value");
            RecordField fieldValue = (RecordField)txtboxForValue.Tag;
            Process.Start(GetCorrectURL(txtboxForValue.Text == Constants.PasswordMaskStr ? fieldValue.Value : txtboxForValue.Text));
        }

        public string GetCorrectURL(String inputURL)
        {
            if (inputURL.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || inputURL.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                return inputURL;
            }
            return "http://" + inputURL;
        }

        public void addExistingFolders()
        {
            // Makes sure the "(no folder)" entry with Id 0 is present at the front.
            if (AllFolders.FirstOrDefault(f => f.Id == 0) == null)
            {
                Folder fold = new Folder();
                fold.Id = 0;
                fold.Name = "(no folder)";
                AllFolders.Insert(0, fold);
            }


            // The user's folders replace those after the "(no folder)" entry when the list does
            // not already hold them plus that entry. Example: 3 folders give 4 entries.
            if (AllFolders.Count != User.Instance.MyFolders.Count + 1)
            {
                // Keeps entry 0 and removes the rest before adding the user's folders again.
                while (AllFolders.Count > 1)
                {
                    AllFolders.RemoveAt(1);
                }
                foreach (Folder r in User.Instance.MyFolders)
                {
                    AllFolders.Add(r);
                }
            }
            loadFoldersCombo();
        }

        /// <summary>
        /// Reacts only while the dropdown is open, so selections made in code by loadFoldersCombo
        /// are ignored. Outside edit mode the chosen folder is saved at once; in edit mode
        /// SaveRecord saves it.
        /// </summary>
        private async void FoldersCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox foldersCmb = sender as ComboBox;

            // Code-driven selection changes happen with the dropdown closed, which is what this
            // check filters out.
            if (!foldersCmb.IsDropDownOpen)
            {
                return;
            }

            int currentFolderIndex = foldersCmb.SelectedIndex;

            if (currentFolderIndex > -1)
            {
                Folder selectedFolder = (Folder)foldersCmb.SelectedItem;
                if (selectedFolder != null)
                {
                    // The pick is kept in currentFolder, which checkAndSaveFolderId compares with
                    // the record's FolderId.
                    this.currentFolder = selectedFolder;
                    if (!IsEditing)
                        await checkAndSaveFolderId();
                }
            }
        }

        private void FoldersCombo_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Selects the combo entry whose Id matches the record's FolderId, falling back to entry 0,
        /// "(no folder)". Nothing happens until the combo has an ItemsSource and a record is set.
        /// </summary>
        public void loadFoldersCombo()
        {
            if (FoldersCombo.ItemsSource != null && CurrentRecord != null)
            {
                ObservableCollection<Folder> foldersList = (ObservableCollection<Folder>)(FoldersCombo.ItemsSource);
                // A FolderId that matches no entry leaves the combo on entry 0.
                Folder folder = foldersList.ToList().Where(r => r.Id == CurrentRecord.FolderId).FirstOrDefault();
                if (folder != null)
                {
                    int position = foldersList.IndexOf(folder);
                    if (position != -1)
                        FoldersCombo.SelectedIndex = position;
                    else
                        FoldersCombo.SelectedIndex = 0;
                }
                else
                    FoldersCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Sends a folder change only when currentFolder differs from the record's folder, and
        /// needs a connection. On success it updates FolderId and notifies the host; on failure it
        /// shows the returned message. In both cases currentFolder is reset to a new "(no folder)"
        /// default.
        /// </summary>
        public async Task checkAndSaveFolderId()
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            // Equal Ids mean no request is sent and currentFolder is left as it is.
            if (CurrentRecord.FolderId != this.currentFolder.Id)
            {
                IList<int> recordIds = new int[] { CurrentRecord.Id };
                // With the default "(no folder)", not one picked from the list, and a record
                // already in a folder, the record's own folder is sent.
                if (this.currentFolder.Id == 0 && CurrentRecord.FolderId > 0 && !AllFolders.Contains(this.currentFolder))
                {
                    // This sets the default object's Id to the record's existing folder, so the
                    // request sends that folder again; the object is replaced after the call.
                    currentFolder.Id = CurrentRecord.FolderId;
                }
                var ret = await ViewModel.Instance.AddRecordToFolder(this.currentFolder.Id, recordIds);
                if (ret.Code == ElroNex.DataObjects.ServiceAPIErrorCode.None)
                {
                    CurrentRecord.FolderId = this.currentFolder.Id;
                    callbacks.OnSaveFolderToRecordSuccess(currentFolder, CurrentRecord);
                }
                else
                {
                    App.ShowMessage(ret.Message, true);
                }

                // The reset means a later check starts from "(no folder)" again rather than the
                // folder just sent.
                this.currentFolder = null;
                this.currentFolder = new Folder() { Id = 0, Name = "(no folder)" };
            }
            
        }
    }
}
