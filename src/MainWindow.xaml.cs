/*
 * Runs the main window: it shows record lists (all, personal, shared, favorites, one team's or one
 * folder's), a read-only details pane and a separate edit pane. Each list is loaded from the web
 * service or from the offline store, chosen by the offline preference and connectivity. The lists
 * live on the User singleton, and SelectedRecordsList records which one is on screen. Sorting,
 * searching, saving and deleting all read and write that list through GetDataSourceForSelectedType
 * and SetDataSourceForSelectedType, then rebuild the bound ListCollectionView through
 * RefreshRecordsListView. The window also serves as the callback target for the details, folder
 * and migration dialogs, and handles the profile, organization, offline and PIN actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;
using ElroNex.DataObjects;
using ElroNex.DataBinding;
using ElroNex.WebServiceAPI;
using System.Windows.Controls;
using ElroNex.Windows;
using Microsoft.Win32;
using System.Web;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Data;
using ElroNex.Custom;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;

namespace ElroNex
{
    public partial class MainWindow : MetroWindow, INotifyPropertyChanged, ICallbackCriticalAuthError, ICallacks
    {
        /// <summary>
        /// Mouse position relative to the window, captured each time the activity timer ticks in
        /// OnInactivity.
        /// </summary>
        Point _inactiveMousePosition = new Point(0, 0);
        Windows.PIN _pin;
        /// <summary>
        /// Id of the team last opened by ShowTeamRecords, or -1 before any team is shown.
        /// RefreshOrganizationDetails uses it to reselect the same team after the team list
        /// reloads.
        /// </summary>
        int SelectedTeamId = -1;
        /// <summary>
        /// Set to 0 by every sort method and back to -1 each time RefreshRecordsListView rebuilds
        /// the list view.
        /// </summary>
        int DefaultIndex = -1;
        /// <summary>
        /// Name of the Record property the list view groups by. The name sort sets it to
        /// "GroupChar", and SetSortSelection sets it to an empty string before every sort.
        /// </summary>
        string _GroupByProperty = "GroupChar";
        /// <summary>
        /// Backing collection for the notifications popup. It is cleared and refilled on every
        /// click of the notifications button.
        /// </summary>
        ObservableCollection<Notification> NotificationsList = new ObservableCollection<Notification>();
        private string _FolderIconImage = "../Resources/images/folder.png";
        private string _sortByTitle = "Sorted by Name";
        public bool IsEditing;
        public bool bAddingNewRecord;
        /// <summary>
        /// Starts at the first enum member, SortAlphabatically, so the first list shown is ordered
        /// by Description and shows group headers.
        /// </summary>
        EnumSortBy SelectedSorting;
        /// <summary>
        /// Last window height seen by Main_SizeChanged. MoveAddRecordButton uses it to place the
        /// floating add button near the bottom edge.
        /// </summary>
        int WindowHeight = 500;
        /// <summary>
        /// The list currently on screen. It starts as eNone, which the get and set data-source
        /// methods treat the same as eAllRecords.
        /// </summary>
        EnumSelectedList SelectedRecordsList;
        /// <summary>
        /// Minimum widths of the three panes, together 650. Main_SizeChanged will not let the
        /// window get narrower than their sum.
        /// </summary>
        int minPaneWidthFirst = 100;
        int minPaneWidthSecond = 100;
        int minPaneWidthThird = 450;
        /// <summary>
        /// Search runs only after typing has paused this long, so a fast typist triggers one filter
        /// pass instead of one per key.
        /// </summary>
        private readonly TimeSpan searchDelay = TimeSpan.FromMilliseconds(500);
        bool _showGroupHeader;
        /// <summary>
        /// Ticks OnInactivity. It is created in the constructor with a one-day interval and is
        /// enabled from the start.
        /// </summary>
        private readonly DispatcherTimer _activityTimer;
        /// <summary>
        /// Replaced with a new view on every RefreshRecordsListView call. A Filter set through
        /// RecordSearchText therefore lasts only until the next rebuild.
        /// </summary>
        ListCollectionView _recordsListCollectionView;
        string _RecordSearchText;
        string _TeamSearchText;
        string _MemberSearchText;
        /// <summary>
        /// Debouncer for the search box. It is created on the first keystroke and reused
        /// afterwards, so every key press pushes back the same pending search.
        /// </summary>
        DeferredAction deferredAction;
        /// <summary>
        /// Index of the folder last picked in folderListbox. OnSaveFolderToRecordSuccess uses it to
        /// reselect that folder after the folder list reloads.
        /// </summary>
        public int selectedFolderIndex = -1;
        bool _isActiveProgressRing = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter below raises PropertyChanged. The constructor makes the window its own
        /// DataContext, so bindings on these names update as soon as the values change.
        /// </summary>
        public bool ShowGroupHeader
        {
            get { return _showGroupHeader; }
            set { _showGroupHeader = value;
                OnPropertyChanged("ShowGroupHeader");
            }
        }

        public string GroupByProperty
        {
            get { return _GroupByProperty; }
            set
            {
                _GroupByProperty = value;
                OnPropertyChanged("GroupByProperty");
            }
        }
        public ICollectionView RecordsCollectionView
        {
            get
            {
                return _recordsListCollectionView;
            }
        }

        /// <summary>
        /// Setting the text puts a filter on the current view and does not rebuild it. For example,
        /// "Tax" keeps only records whose ContainsText("tax") is true.
        /// </summary>
        public string RecordSearchText
        {
            get
            {
                return _RecordSearchText;
            }
            set
            {
                _RecordSearchText = value;
                // Before the first list is shown there is no view yet, so the text is stored and
                // nothing is filtered.
                if (RecordsCollectionView == null)
                {
                    return;
                }
                // Null or empty text removes the filter, so the whole list shows again.
                if (string.IsNullOrEmpty(value))
                {
                    RecordsCollectionView.Filter = null;
                    return;

                }

                RecordsCollectionView.Filter = r => ((Record)r).ContainsText(value.ToLower());
            }
        }
        private async Task FilterOfRecordsCollectionView()
        {

            RecordsCollectionView.Filter = r => ((Record)r).ContainsText(_RecordSearchText.ToLower());


        }

        public string TeamSearchText
        {
            get
            {
                return _TeamSearchText;
            }
            set
            {
                _TeamSearchText = value;
                OnPropertyChanged("TeamSearchText");
            }
        }

        public string MemberSearchText
        {
            get
            {
                return _MemberSearchText;
            }
            set
            {
                _MemberSearchText = value;

                OnPropertyChanged("MemberSearchText");
            }
        }

        public string FolderIconImage
        {
            get { return _FolderIconImage; }
            set
            {
                _FolderIconImage = value;
                OnPropertyChanged("FolderIconImage");
            }
        }

        public string SortByTitle
        {
            get { return _sortByTitle; }
            set {
                _sortByTitle = value;
                OnPropertyChanged("SortByTitle");
            }
        }

        public bool IsActiveProgressRing
        {
            get { return _isActiveProgressRing; }
            set
            {
                _isActiveProgressRing = value;
                OnPropertyChanged("IsActiveProgressRing");
            }
        }

        /// <summary>
        /// True only when offline mode is enabled and there is no connection, that is, when the
        /// data on screen came from the offline store.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected;
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber that detaches between the null
        /// check and the call cannot make the call fail.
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
        /// Shows or hides the caching progress element. Collapsed frees its layout space.
        /// </summary>
        internal void ShowGlobalProgress(bool bShow)
        {
            CachingProgress.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Used around GetAllRecords. HideIndicator sets Hidden rather than Collapsed, so the
        /// container keeps its space and the layout does not shift.
        /// </summary>
        public void ShowIndicator()
        {
            RecordListProgressContainer.Visibility = Visibility.Visible;
            IsActiveProgressRing = true;
        }

        public void HideIndicator()
        {
            RecordListProgressContainer.Visibility = Visibility.Hidden;
            IsActiveProgressRing = false;
        }

        /// <summary>
        /// Refreshes the offline cache on open only when all three hold: offline mode is on, the
        /// machine is online, and an offline PIN is stored.
        /// </summary>
        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.IsOfflineEnabled && App.IsInternetConnected && !string.IsNullOrEmpty(Properties.Settings.Default.OfflinePIN))
            {
                Utils.CacheData();
            }
            App.SendAnalyticsScreenView("Main Window");
        }

        public MainWindow()
        {
            InitializeComponent();

            // The window is its own binding source, so the properties above, such as SortByTitle
            // and IsActiveProgressRing, can be bound in XAML by name.
            this.DataContext = this;
            SearchRecordsTextBox.Focus();
            // Shows the saved state; Main_Loaded starts the download, so Checked is not raised.
            OfflineSwitch.Checked -= OfflineSwitch_Checked;
            OfflineSwitch.IsChecked = Properties.Settings.Default.IsOfflineEnabled;
            OfflineSwitch.Checked += OfflineSwitch_Checked;

            // Registers this window with the API layer, which reports critical authentication
            // errors to OnCriticalAuthError. That method restarts the application.
            TeamsServiceAPI.refCallbackCriticalAuthError = this;
            this.Style = (Style)FindResource(typeof(Window));
            try
            {
                // The Uri constructor throws when the stored logo is not an absolute URI, and the
                // catch shows the round placeholder instead. RefreshOrganizationDetails later
                // replaces this with the downloaded file when one exists.
                if (User.Instance.Organization.Logo != null)
                {
                    var tempPath = Path.GetTempPath();
                    OrgLogo.Source = new BitmapImage(new Uri(User.Instance.Organization.Logo));
                }
                    
            }
            catch (Exception)
            {
                OrgLogo.Source = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/Image-Placeholder-Round.png"));
            }
            
            // Selects the first entry of the filter list, so the window opens with a filter
            // already chosen.
            RecordsFiltersList.SelectedIndex = 0;


            // These loads are started without being awaited. The constructor finishes first, and
            // each one updates the window when its data arrives.
            ViewModel.Instance.RefreshTeams();
            RefreshOrganizationDetails();
            GetAllFolders();
            
            // Templates are loaded here only when online. Offline, CheckTypeNameInOriginalData and
            // StartAddRecord load them when they are first needed.
            if (App.IsInternetConnected)
                LoadTemplates();

			RecordDetailsControl.callbacks = this;
            // The details pane's favourite toggle (Tag is its record) saves like the list star.
            RecordDetailsCtrl.MakeFavoriteBtn.Click += FavoriteBtn_Click;

            // PreProcessInput fires for every mouse and keyboard input in the application, before
            // any element handles it.
            InputManager.Current.PreProcessInput += OnActivity;
            _activityTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromDays(1),
                IsEnabled = true
            };
            _activityTimer.Tick += OnInactivity;
            IdleTimeDetector.GetIdleTimeInfo();
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Returns how many whole seconds have passed since the last user input anywhere in the
        /// session. Both counters are uint, so the subtraction still gives the right gap after
        /// TickCount wraps. For example, a tick of 10,500 against a last input at 4,000 is 6,500
        /// ms, which gives 6 seconds. If the API call fails, the result is 0.
        /// </summary>
        private static uint GetLastInputTime()
        {
            uint idleTime = 0;
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
            lastInputInfo.dwTime = 0;

            uint envTicks = (uint)Environment.TickCount;
            if (GetLastInputInfo(ref lastInputInfo))
            {
                uint lastInputTick = lastInputInfo.dwTime;
                idleTime = envTicks - lastInputTick;
            }

            return idleTime > 0 ? idleTime / 1000 : 0;
        }

        private void OnInactivity(object sender, EventArgs e)
        {
            _inactiveMousePosition = Mouse.GetPosition(Main);
        }

        private void OnActivity(object sender, PreProcessInputEventArgs e)
        {
        }

        /// <summary>
        /// Loads record templates, from the offline store when offline mode is on and there is no
        /// connection, otherwise from the service. It fills the edit pane's type list sorted by
        /// Name and selects the first type. The unsorted list is stored in GlobalData for type-name
        /// lookups. A null result leaves all of these as they were.
        /// </summary>
        public async Task LoadTemplates()
        {

            JObject categories = null;
            if (Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
                categories = await OfflineDataManager.GetAllTemplates();
            else
                categories = await TeamsServiceAPI.GetAllTemplateTypes();
            if (categories != null)
            {
                User.Instance.TemplatesJson=categories;
                // Types are parsed once. The sorted copy feeds the combo box, and the parsed order
                // goes to GlobalData.
                List<RecordType> recordTypes = JSONParser.ParseRecordTypes(categories);
                var sortedTypes = recordTypes.OrderBy(r => r.Name).ToList();
                RecordDetailsCtrlEdit.RecordTypeList.Clear();
                RecordDetailsCtrlEdit.RecordTypeList.AddRange(sortedTypes);
                RecordDetailsCtrlEdit.TypesCombo.ItemsSource = RecordDetailsCtrlEdit.RecordTypeList;
                RecordDetailsCtrlEdit.TypesCombo.Items.Refresh();
                // Guards against an empty template set, where setting index 0 would have no item
                // to select.
                if(RecordDetailsCtrlEdit.TypesCombo.Items.Count>0){
                    RecordDetailsCtrlEdit.TypesCombo.SelectedIndex = 0;
                }
                GlobalData.SetAllRecordTypes(recordTypes);

            }


        }

        /// <summary>
        /// Starts a new copy of the running executable and shuts this one down, so the user returns
        /// to a fresh start and sign-in.
        /// </summary>
        public void OnCriticalAuthError()
        {
            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();

        }

        /// <summary>
        /// Each record image carries its Record in Tag. When loading the image fails, the record's
        /// Icon is replaced with the bundled logo.
        /// </summary>
        private void RecordIcon_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ((Record)((Image)sender).Tag).Icon = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/elronex_logo.png"));
        }

        /// <summary>
        /// Loads a record's icon from StrIconUri and shows the sibling PlaceholderBorder while the
        /// image is still downloading. The border is hidden right away when the image is already
        /// available, or later in DownloadCompleted. A null or empty StrIconUri leaves the icon
        /// untouched.
        /// </summary>
        private void RecordIcon_Loaded(object sender, RoutedEventArgs e)
        {
            var RecordIcon = (System.Windows.Controls.Image)sender;
            var record = ((Record)RecordIcon.Tag);
            if (record.StrIconUri != null && record.StrIconUri.Length > 0)
            {

                var image = new BitmapImage((new Uri(record.StrIconUri)));
                if (image.IsDownloading)
                {
                    TreeHelper.FindChild<Border>(VisualTreeHelper.GetParent(RecordIcon), "PlaceholderBorder").Visibility = Visibility.Visible;


                }
                else
                {
                    TreeHelper.FindChild<Border>(VisualTreeHelper.GetParent(RecordIcon), "PlaceholderBorder").Visibility = Visibility.Hidden;

                }
                image.DownloadCompleted += (s, images) =>
                {

                    TreeHelper.FindChild<Border>(VisualTreeHelper.GetParent(RecordIcon), "PlaceholderBorder").Visibility = Visibility.Hidden;
                };

                RecordIcon.Source = image;
            }
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            RefreshfromServer();
        }

        /// <summary>
        /// Reloads the shown list from the server. Clearing AllRecords makes the Show* method
        /// refetch, because each one fetches only when AllRecords is empty. Team lists are always
        /// fetched again by ShowTeamRecords. Offline, it only shows the unavailable message. The
        /// method is async void, so callers continue before the reload finishes.
        /// </summary>
        private async void RefreshfromServer()
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (Properties.Settings.Default.IsOfflineEnabled && !string.IsNullOrEmpty(Properties.Settings.Default.OfflinePIN))
                {
                    Utils.CacheData();
                }
                Mouse.OverrideCursor = null;
                // Without this clear, the Show* methods would reuse the records already in memory
                // and the refresh would fetch nothing.
                User.Instance.AllRecords.Clear();
                switch (SelectedRecordsList)
                {
                    case EnumSelectedList.eNone:
                    case EnumSelectedList.eAllRecords:
                        await ShowAllRecords();
                        break;
                    case EnumSelectedList.eUserRecords:
                        await ShowMyRecords();
                        break;
                    case EnumSelectedList.eSharedRecords:
                        await ShowSharedRecords();
                        break;
                    case EnumSelectedList.eFavoriteRecords:
                        await ShowFavoriteRecords();
                        break;
                    case EnumSelectedList.eTeamRecords:
                        await ShowTeamRecords(TeamsListBox.SelectedItem as Team);
                        break;

                }
                // Folders are reloaded after the records, so the folder lists in both detail
                // controls match the server again.
                await GetAllFolders();
                
            }
        }

        /// <summary>
        /// Sorting writes its result back through this; a team's list goes to the selected team.
        /// </summary>
        public void SetDataSourceForSelectedType(ObservableCollection<Record> source)
        {
            switch (SelectedRecordsList)
            {
                case EnumSelectedList.eNone:
                case EnumSelectedList.eAllRecords:
                    User.Instance.AllRecords = source;
                    break;
                case EnumSelectedList.eUserRecords:
                    User.Instance.MyRecords = source;
                    break;
                case EnumSelectedList.eSharedRecords:
                    User.Instance.SharedRecords = source;
                    break;
                case EnumSelectedList.eFavoriteRecords:
                    User.Instance.FavoriteRecords = source;
                    break;
                case EnumSelectedList.eTeamRecords when TeamsListBox.SelectedItem is Team:
                    ((Team)TeamsListBox.SelectedItem).Records = source;
                    break;
                    

            }
        }

        /// <summary>
        /// A team's list is the selected team's records. With no list (or no team) selected, a new
        /// empty collection that belongs to no list is given, so anything added to it is not kept.
        /// </summary>
        public ObservableCollection<Record> GetDataSourceForSelectedType()
        {
            switch (SelectedRecordsList)
            {
                case EnumSelectedList.eNone:
                case EnumSelectedList.eAllRecords:
                    return User.Instance.AllRecords;

                case EnumSelectedList.eUserRecords:
                    return User.Instance.MyRecords;

                case EnumSelectedList.eSharedRecords:
                    return User.Instance.SharedRecords;

                case EnumSelectedList.eFavoriteRecords:
                    return User.Instance.FavoriteRecords;

                case EnumSelectedList.eTeamRecords when TeamsListBox.SelectedItem is Team:
                    return ((Team)TeamsListBox.SelectedItem).Records;

                default:
                    return new ObservableCollection<Record>();
                    

            }
        }

        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            Window window = new AboutWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            App.Update();
        }

        private void GuideBtn_Click(object sender, RoutedEventArgs e)
        {
          Process.Start("http://help.vault-app.example/hc/en-us/articles/230467447-Windows-App");
        }

        /// <summary>
        /// Values of SelectedRecordsList. eNone exists only before a list has been chosen.
        /// </summary>
        private enum EnumSelectedList
        {
            eNone = 0,
            eUserRecords = 1,
            eAllRecords = 2,
            eSharedRecords = 3,
            eFavoriteRecords = 4,
            eTeamRecords = 5,
        };

        /// <summary>
        /// Menu choices for ordering the records list. SetSortSelection maps each one to a sort
        /// method and a title.
        /// </summary>
        public enum EnumSortBy
        {
            SortAlphabatically,
            SortByDueDate,
            SortByCreationDate,
            SortByModifiedDate
        };

        /// <summary>
        /// Fetches every record visible to the user, from the offline store or from the service.
        /// The parser then hands back four collections, and each replaces the matching list on
        /// User. Type names are filled in before the progress indicator is hidden.
        /// </summary>
        public async Task GetAllRecords()
        {
            ShowIndicator();
            JObject jsonObject = null;
            if (Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
                jsonObject = await OfflineDataManager.GetAllRecords();
            else
                jsonObject = await TeamsServiceAPI.GetAllRecords();
            JSONParser.Parse(jsonObject, (All, My, Shared, Favorite) =>
                                                {
                                                    User.Instance.FavoriteRecords = Favorite;
                                                    User.Instance.SharedRecords = Shared;
                                                    User.Instance.MyRecords = My;
                                                    User.Instance.AllRecords = All;
                                                });
            // Type names are derived from the template list, so they are filled in only after
            // parsing, on the AllRecords instances.
            await CheckTypeNameInOriginalData(User.Instance.AllRecords);
            Console.WriteLine("jsonparser : " + DateTime.Now);
            HideIndicator();

            Console.WriteLine("\n getallRecords ended : " + DateTime.Now);
        }


        /// <summary>
        /// Type names come from GlobalData.AllRecordTypes, the template list filled by LoadTemplates.
        /// When it is empty, templates are loaded first.
        /// </summary>
        public async Task CheckTypeNameInOriginalData(ObservableCollection<Record> AllRecords)
        {
            if (GlobalData.AllRecordTypes !=null && GlobalData.AllRecordTypes.Count > 0){
                AddTypeNameInOriginalData(AllRecords);
            }
            else{
                await this.LoadTemplates();
                AddTypeNameInOriginalData(AllRecords);
            }
        }


        /// <summary>
        /// Fills TypeName on records of AllRecords from GlobalData.AllRecordTypes, matching the
        /// record's TypeId to a type's Id.
        /// </summary>
        private void AddTypeNameInOriginalData(ObservableCollection<Record> AllRecords)
        {
            foreach (var record in AllRecords){
                if (record.TypeName != null)
                    return;
                // When several types share an Id, the first one's Name is used. A TypeId with no
                // matching type gets "#".
                List<RecordType> types = GlobalData.AllRecordTypes.Where(t => t.Id == record.TypeId).ToList();
                if (types.Count > 0)
                {
                    var type = types.FirstOrDefault();
                    record.TypeName = type.Name;
                }
                else
                {
                    record.TypeName = "#";
                }

            }

        }


        /// <summary>
        /// Shows all records. It resets the search, marks the selection and empties the list box
        /// while loading, then fetches only if AllRecords is empty. SetSortSelection then sorts the
        /// list, writes it back and rebuilds the view.
        /// </summary>
        private async Task ShowAllRecords()
        {
            // Clearing the text through the property also clears any filter on the current view.
            this.RecordSearchText = "";
            SelectedRecordsList = EnumSelectedList.eAllRecords;
            RecordsListBox.ItemsSource = null;
            RecordDetailsCtrl.RecordDetailsGrid.Visibility = Visibility.Hidden;
            if (User.Instance.AllRecords.Count == 0)
            {
                await GetAllRecords();
            }
            SetSortSelection();
            // Creators get Extended selection, so they can pick several records for the bulk
            // delete and permission actions.
            RecordsListBox.SelectionMode = User.Instance.IsCreator ? SelectionMode.Extended : SelectionMode.Single;
        }



        /// <summary>
        /// A team can be opened online, or offline when offline mode is on. Pending edits are saved
        /// first, and a false result from SaveRecordIfModified cancels the switch. Clearing the
        /// team selection elsewhere also raises this handler, with a null team, which does nothing.
        /// </summary>
        private async void Team_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (!Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            var selectedTeam = (Team)TeamsListBox.SelectedItem;

            if (selectedTeam != null && await RecordDetailsCtrl.SaveRecordIfModified())
            {
                this.RecordSearchText = "";
                ShowTeamRecords(selectedTeam);
                
            }
        }

        /// <summary>
        /// Always fetches the team's records, whether or not they are already loaded. The parser's
        /// "All" collection becomes the team's Records. The view is then rebuilt directly, without
        /// going through SetSortSelection.
        /// </summary>
        private async Task ShowTeamRecords(Team selectedTeam)
        {
            if (selectedTeam != null)
            {
                SelectedTeamId = selectedTeam.Id;
                // Clears the filter list selection so no all, personal, shared or favorites entry
                // looks active while a team is shown.
                RecordsFiltersList.SelectedIndex = -1;
                SelectedRecordsList = EnumSelectedList.eTeamRecords;
                RecordsListBox.ItemsSource = null;
                RecordDetailsCtrl.RecordDetailsGrid.Visibility = Visibility.Hidden;
                RecordListProgressContainer.Visibility = Visibility.Visible;
                // The team list is disabled during the fetch, so a second team cannot be picked
                // until these records arrive.
                TeamsListBox.IsEnabled = false;
                JObject jsonObject = null;
                if (Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
                    jsonObject =await OfflineDataManager.GetTeamRecords(selectedTeam.Id);
                else
                    jsonObject = await TeamsServiceAPI.GetRecordsByTeamsId(selectedTeam.Id);

                JSONParser.Parse(jsonObject, (All, My, Shared, Favorite) =>
                                                {
                                                    selectedTeam.Records = All;
                                                });
                TeamsListBox.IsEnabled = true;
                RefreshRecordsListView(selectedTeam.Records);
                RecordListProgressContainer.Visibility = Visibility.Hidden;
                // Extended selection is given to creators and to admins of this team.
                RecordsListBox.SelectionMode = (User.Instance.IsCreator || selectedTeam.IsAdmin) ? SelectionMode.Extended : SelectionMode.Single;
                
            }
        }

        /// <summary>
        /// Clears the folder selection first, so the personal list is not shown under a highlighted
        /// folder.
        /// </summary>
        private async void MyRecordsBtn_Click(object sender, RoutedEventArgs e)
        {
            folderListbox.SelectedIndex = -1;
            await ShowMyRecords();
        }

        private async Task ShowMyRecords()
        {
            TeamsListBox.SelectedIndex = -1;
            this.RecordSearchText = "";
            SelectedRecordsList = EnumSelectedList.eUserRecords;
            RecordsListBox.ItemsSource = null;
            RecordDetailsCtrl.RecordDetailsGrid.Visibility = Visibility.Hidden;
            if (User.Instance.AllRecords.Count == 0)
            {
                await GetAllRecords();
            }
            
            SetSortSelection();
            RecordsListBox.SelectionMode = User.Instance.IsCreator ? SelectionMode.Extended : SelectionMode.Single;
        }

        /// <summary>
        /// Loads organization details from the offline cache or from the service and stores them on
        /// User. Online, and outside an offline download, the cached copy is updated too. If the
        /// logo file is not yet in the temp folder, it downloads it there and swallows any error.
        /// Last, it shows the logo from that file if the file exists.
        /// </summary>
        private async Task RefreshOrganizationDetails()
        {
            JObject jsonObject = null;
            // Offline details are stored as a JSON string. A missing string gives null, which
            // skips the whole update block below.
            if (Properties.Settings.Default.IsOfflineEnabled && !App.IsInternetConnected)
            {
                string details = OfflineDataManager.GetOrganizationDetails();
                jsonObject = details != null ? JObject.Parse(details) : null;
            }
            else
                jsonObject = await TeamsServiceAPI.GetOrganizationDetails();
            if (jsonObject != null)
            {
                User.Instance.ParseOrgDetails(jsonObject);
                User.Instance.OrgDetailsJson = jsonObject;
                if (Properties.Settings.Default.IsOfflineEnabled && App.IsInternetConnected && !App.IsDownloadingOfflineData)
                    OfflineDataManager.UpdateOrgDetails(jsonObject);
                
                // Reloading organization details can reload the teams too, so the team that was
                // being shown is reselected by its remembered Id.
                if (SelectedRecordsList == EnumSelectedList.eTeamRecords && User.Instance.MyTeams != null && User.Instance.MyTeams.Count > 0)
                {
                    TeamsListBox.SelectedItem = User.Instance.MyTeams.FirstOrDefault(t => t.Id == SelectedTeamId);
                }
                // The temp path and the logo file name are joined as strings, so the logo name is
                // also the file name. For example, a name "a.png" downloads from the base URI plus
                // "/upload/logos/a.png".
                if (!File.Exists(Utils.GetTempPath() + User.Instance.Organization.Logo) && App.IsInternetConnected)
                {
                    try
                    {
                        // The temp folder is emptied before each download.
                        Utils.DeleteTemp();
                        await NetworkCall.Instance.DownloadFile(Constants.Instance.URI_BASE + "/upload/logos/" + User.Instance.Organization.Logo, Utils.GetTempPath() + User.Instance.Organization.Logo);
                    }
                    catch (Exception)
                    { 
                    
                    }
                }
            }
            if (File.Exists(Utils.GetTempPath() + User.Instance.Organization.Logo))
            {
                OrgLogo.Source = new BitmapImage(new Uri(Utils.GetTempPath() + User.Instance.Organization.Logo));
            }
        }

        private void UserSettings_Click(object sender, RoutedEventArgs e)
        {
            Window window = new UserSettingsWindow();
            window.Owner = this;
            window.ShowDialog();
            App.SendAnalyticsScreenView("User Settings");
        }

        private async void Signout_Click(object sender, RoutedEventArgs e)
        {
            await Signout();
        }

        /// <summary>
        /// Clears the stored settings, logs out on the server when online, then closes the window
        /// and starts a new copy of the executable before shutting this one down.
        /// </summary>
        private async Task Signout()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Utils.ClearSettingsOnLogout();
            if (App.IsInternetConnected)
            {
                // A password that is an empty string, rather than null, leads to a throwaway
                // browser being sent to an external logout address before the service logout.
                if (User.Instance.Password != null && User.Instance.Password.Length == 0)
                {
                    WebBrowser webBrowser = new WebBrowser();
                    webBrowser.Navigate("https://accounts.google.com/Logout?");
                }
                await TeamsServiceAPI.Logout();
            }
            Mouse.OverrideCursor = null;
            Utils.IsUserSessionActive = false;
            Close();
            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        private void OrgSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            Window window = new OrgSettingsWindow(OrgSettingsWindow.OrgTabIndex.DetailsTab);
            window.Owner = this;
            window.ShowDialog();
            App.SendAnalyticsScreenView("Organization Settings");
        }

        private async void SharedWithMeBtn_Click(object sender, RoutedEventArgs e)
        {
            ShowSharedRecords();
            
        }

        private async Task ShowSharedRecords()
        {
            TeamsListBox.SelectedIndex = -1;
            this.RecordSearchText = "";
            SelectedRecordsList = EnumSelectedList.eSharedRecords;
            RecordsListBox.ItemsSource = null;
            RecordDetailsCtrl.RecordDetailsGrid.Visibility = Visibility.Hidden;
            if (User.Instance.AllRecords.Count == 0)
            {
                await GetAllRecords();
            }
            
            SetSortSelection();
            RecordsListBox.SelectionMode = User.Instance.IsCreator ? SelectionMode.Extended : SelectionMode.Single;
        }

        private async void FavoritesBtn_Click(object sender, RoutedEventArgs e)
        {
            folderListbox.SelectedIndex = -1;
            await ShowFavoriteRecords();
            
            
        }

        private async Task ShowFavoriteRecords()
        {
            TeamsListBox.SelectedIndex = -1;
            this.RecordSearchText = "";
            SelectedRecordsList = EnumSelectedList.eFavoriteRecords;
            RecordsListBox.ItemsSource = null;
            RecordDetailsCtrl.RecordDetailsGrid.Visibility = Visibility.Hidden;
            if (User.Instance.AllRecords.Count == 0)
            {
                await GetAllRecords();
            }
            
            SetSortSelection();
            RecordsListBox.SelectionMode = User.Instance.IsCreator ? SelectionMode.Extended : SelectionMode.Single;
        }

        private void TeamSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            // Each team's settings button carries its Team in Tag.
            Window window = new TeamSettingsWindow((Team)((Button)sender).Tag);
            window.Owner = this;
            window.ShowDialog();
            App.SendAnalyticsScreenView("Team Settings");

        }

        /// <summary>
        /// Needs a connection, or offline mode turned on. Pending edits in the details pane are
        /// saved first, and a false result leaves the current list on screen.
        /// </summary>
        private async void AllRecordsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!Preferences.Instance.IsOfflineEnabled && !App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            if (await RecordDetailsCtrl.SaveRecordIfModified())
            {
                if (User.Instance.AllRecords.Count > 0)
                {
                    ShowAllRecords();
                }
                else
                {
                    await GetAllRecords();
                    ShowAllRecords();
                }
            }
        }

        private void AddTeam_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            Window addTeamWindow = new AddTeamWindow();
            addTeamWindow.Owner = this;
            bool success = addTeamWindow.ShowDialog().Value;
        }

        private void AddMember_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            Window window = new OrgSettingsWindow(OrgSettingsWindow.OrgTabIndex.MembersTab);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Uploads the chosen image as the organization logo. On success the local file is shown
        /// straight away. A "status" of "error" shows the server's "response" text instead.
        /// </summary>
        private async void OrgLogoBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";
            if (openFileDialog.ShowDialog() == true)
            {

                var jsonObject = await TeamsServiceAPI.UpdateOrgLogo(openFileDialog.FileName);
                if (jsonObject != null)
                {
                    if (((JValue)jsonObject["status"]).ToString() != "error")
                    {
                        OrgLogo.Source = new BitmapImage(new Uri(openFileDialog.FileName));
                    }
                    else
                    {
                        App.ShowMessage(jsonObject["response"].ToString(),true);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every selected record on the server after a confirmation whose wording depends
        /// on whether more than one record is selected. The server's message is always shown. On
        /// "success" the ids are removed from the shown list and the counts are refreshed.
        /// RefreshfromServer then refetches everything.
        /// </summary>
        private async void DeleteRecords_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            MessageBoxResult result = MessageBoxResult.None;
            if (RecordsListBox.SelectedItems.Count > 1)
                result = MessageBox.Show("Are you sure you want to delete these records?", "Delete records?", System.Windows.MessageBoxButton.YesNo);
            else
                result = MessageBox.Show("Are you sure you want to delete this record?", "Delete record?", System.Windows.MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // Ids are taken before the selection is cleared, because clearing it would leave
                // nothing to read afterwards.
                List<int> RecordIds = RecordsListBox.SelectedItems.Cast<Record>().Select(x => x.Id).ToList();
                var jsonObject = await TeamsServiceAPI.DeleteRecord(RecordIds);
                if (jsonObject != null)
                {
                    App.ShowMessage(jsonObject["response"].ToString(), true);
                    RecordsListBox.SelectedItems.Clear();
                    if (((JValue)jsonObject["status"]).ToString() == "success")
                    {
                        ObservableCollection<Record> source = null;
                        switch (this.SelectedRecordsList)
                        {
                            case EnumSelectedList.eUserRecords:
                                source = User.Instance.MyRecords;
                                break;

                            case EnumSelectedList.eAllRecords:
                                source = User.Instance.AllRecords;
                                break;

                            case EnumSelectedList.eSharedRecords:
                                source = User.Instance.SharedRecords;
                                break;

                            case EnumSelectedList.eFavoriteRecords:
                                source = User.Instance.FavoriteRecords;
                                break;

                            case EnumSelectedList.eTeamRecords:
                                source = ((Team)TeamsListBox.SelectedItem).Records;
                                break;
                        }
                        // Each id removes at most one record, the first with that Id, and ids not
                        // in the list are skipped. Deleting ids 5 and 9 from 100 records scans at
                        // most 200 entries.
                        foreach (int id in RecordIds)
                        {
                            for (int i = 0; i < source.Count; i++)
                            {
                                if (source[i].Id == id)
                                {
                                    source.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        // The count texts are refreshed by forcing their bindings to read again. A
                        // team's count is set directly from the size of the list that remains.
                        switch (this.SelectedRecordsList)
                        {
                            case EnumSelectedList.eUserRecords:
                                BindingOperations.GetBindingExpressionBase(PersonalRecordsCount, TextBlock.TextProperty).UpdateTarget();
                                PersonalRecordsCount.UpdateLayout();
                                break;

                            case EnumSelectedList.eTeamRecords:
                                ((Team)TeamsListBox.SelectedItem).RecordCount = source.Count;
                                break;

                            case EnumSelectedList.eFavoriteRecords:
                                BindingOperations.GetBindingExpressionBase(FavoritesRecordCountText, TextBlock.TextProperty).UpdateTarget();
                                FavoritesRecordCountText.UpdateLayout();
                                break;
                        }
                        ViewModel.Instance.RefreshTeams();

                        ViewModel.Instance.Refresh_AllRecordsCount();
                        RefreshfromServer();
                    }
                }
            }
        }

        /// <summary>
        /// Ids are taken before the dialog opens. The selection is cleared afterwards whether or
        /// not the user confirmed.
        /// </summary>
        private async void ChangeAvailableTeams_Click(object sender, RoutedEventArgs e)
        {
            List<int> RecordIds = RecordsListBox.SelectedItems.Cast<Record>().Select(x => x.Id).ToList();
            // Every team the user belongs to is offered. The chosen teams are sent for all the
            // selected records at once.
            MultiSelectWindow VisibilityTeamsWindow = new MultiSelectWindow(User.Instance.MyTeams.ToList<Item>(), "Select teams these records are available to");
            bool? dialogResult = VisibilityTeamsWindow.ShowDialog();
            if (dialogResult == true)
            {
                List<Team> SelectedTeams = VisibilityTeamsWindow.SelectedItems.Cast<Team>().ToList();
                var jsonObject = await TeamsServiceAPI.UpdateRecordTeams(RecordIds, SelectedTeams);
                if (jsonObject != null)
                {
                    App.ShowMessage(jsonObject["response"].ToString(), true);
                }
            }
            RecordsListBox.SelectedItems.Clear();
        }

        /// <summary>
        /// Offers every organization member, and the chosen ones are sent as editors for all the
        /// selected records. The server's reply is shown, and the selection is cleared either way.
        /// </summary>
        private async void ChangeEditors_Click(object sender, RoutedEventArgs e)
        {
            List<int> RecordIds = RecordsListBox.SelectedItems.Cast<Record>().Select(x => x.Id).ToList();
            MultiSelectWindow EditorsWindow = new MultiSelectWindow(User.Instance.Organization.Members.ToList<Item>(), "Select editors for these records");
            bool? dialogResult = EditorsWindow.ShowDialog();
            if (dialogResult == true)
            {
                List<Member> SelectedEditors = EditorsWindow.SelectedItems.Cast<Member>().ToList();
                var jsonObject = await TeamsServiceAPI.UpdateRecordPermissions(RecordIds, SelectedEditors);
                if (jsonObject != null)
                {
                    App.ShowMessage(jsonObject["response"].ToString(),true);
                }
            }
            RecordsListBox.SelectedItems.Clear();
        }

        /// <summary>
        /// Items 1 and 2 are "Change available teams" and "Change editors" in XAML order, so
        /// reordering the menu changes what is shown. Offline, the method returns before showing
        /// them.
        /// </summary>
        private void RecordsListActions_Opened(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            ((MenuItem)RecordsListActions.Items[1]).Visibility = Visibility.Visible;
            ((MenuItem)RecordsListActions.Items[2]).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rebuilds the bound view over the given collection. The details pane is collapsed when
        /// the list is empty. The previous selection index is kept when it still fits and otherwise
        /// falls back to 0. For example, index 7 with a new list of 5 becomes 0. Because the view
        /// is new on every call, group descriptions never pile up.
        /// </summary>
        private void RefreshRecordsListView(ObservableCollection<Record> RecordsList)
        {
            RecordDetailsCtrl.Visibility = RecordsList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            _recordsListCollectionView = new ListCollectionView(RecordsList);
            var index = this.RecordsListBox.SelectedIndex;
            this.RecordsListBox.ItemsSource = RecordsCollectionView;
            // An index of -1 also becomes 0, so a non-empty list always opens with its first
            // record selected.
            this.RecordsListBox.SelectedIndex = index == -1 || index >= RecordsListBox.Items.Count ? 0 : index;
            if (RecordsListBox.Items.Count > 0)
                RecordsListBox.ScrollIntoView(RecordsListBox.Items[RecordsListBox.SelectedIndex]);
            DefaultIndex = -1;
            RecordsCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(GroupByProperty));

        }

        /// <summary>
        /// While Ctrl or Shift is held the user is picking several records, so the details pane is
        /// cleared instead of showing just one of them.
        /// </summary>
        private async void RecordsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)||Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                RecordDetailsCtrl.CurrentRecord = null;
            }
            else
                await RecordDetailsCtrl.ShowRecord((Record)RecordsListBox.SelectedItem);
        }

        private void AddRecordBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            // Marks that the edit pane is creating a record rather than editing one.
            bAddingNewRecord = true;
            StartAddRecord(false);
        }

        /// <summary>
        /// Opens the edit pane on a blank Record. Templates are loaded first when the type list is
        /// empty. The selected team, if any, goes to PrepareEditView.
        /// </summary>
        private async void StartAddRecord(bool bPersonal = true)
        {
            if (RecordDetailsCtrlEdit.RecordTypeList.Count == 0)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await LoadTemplates();
                Mouse.OverrideCursor = null;
            }

            var record = new Record();
            MainView.Visibility = Visibility.Hidden;
            EditView.Visibility = Visibility.Visible;
            RecordDetailsCtrlEdit.IsEditing = true;
            RecordDetailsCtrlEdit.RecordDetailsGrid.Visibility = Visibility.Visible;
            RecordDetailsCtrlEdit.CurrentRecord = record;
            RecordDetailsCtrlEdit.PrepareEditView(TeamsListBox.SelectedIndex != -1 ? (Team)TeamsListBox.SelectedItem : null);
            RecordDetailsCtrlEdit.TypeComboGrid.Visibility = Visibility.Visible;
            // Resetting the combo to -1 before choosing 0 makes the first type a new selection,
            // even when it was already selected.
            RecordDetailsCtrlEdit.TypesCombo.SelectedIndex = -1;
            RecordDetailsCtrlEdit.TypesCombo.ItemsSource = RecordDetailsCtrlEdit.RecordTypeList;
            RecordDetailsCtrlEdit.TypesCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Opening a notification first loads its team, when it has one, then selects the record by
        /// Id from AllRecords and closes the popup. A notification with no record Id does nothing.
        /// </summary>
        private async void NotificationsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Notification Notif = (Notification)NotificationsListbox.SelectedItem;
            if (Notif != null && Notif.RecordId > 0)
            {
                Team selectedTeam = null;
                if (Notif.TeamId > 0)
                {
                    selectedTeam = User.Instance.MyTeams.FirstOrDefault(x => x.Id == Notif.TeamId);
                    await ShowTeamRecords(selectedTeam);
                }
                Record record = User.Instance.AllRecords.FirstOrDefault(x => x.Id == Notif.RecordId);
                RecordsListBox.SelectedItem = record;
                RecordsListBox.ScrollIntoView(record);
                NotificationsPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Fetches notifications with the popup hidden and a wait cursor shown, rebuilds
        /// NotificationsList, then shows the popup with the new count.
        /// </summary>
        private async void NotificationBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            NotificationsPopup.Visibility = Visibility.Hidden;

            Mouse.OverrideCursor = Cursors.Wait;

            var jsonObject = await TeamsServiceAPI.GetAllNotifications();
            NotificationsList.Clear();
            if (jsonObject != null)
            {
                // The "response" member holds an array of notification objects. Any other shape
                // has no items to add.
                foreach (JObject item in (jsonObject["response"] as JArray))
                {
                    var notification = new Notification();
                    var image = (string)item["profile"];
                    // "profile" is a JSON array serialized as a string. The first property of its
                    // first object is read as the creator's picture URI, and any failure leaves
                    // the notification without a picture.
                    if (image != null)
                    {
                        var array = JArray.Parse(image);
                        if (array != null && array.HasValues)
                        {
                            try
                            {
                                var creatorpic = (string)(array[0] as JObject).Properties().ElementAt(0);
                                notification.CreatorPic = new BitmapImage(new Uri(creatorpic));
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    notification.CreatorName = (string)item["creator"];
                    notification.Message = (string)item["message"];
                    notification.Key = (string)item["key"];
                    notification.Id = (int)item["id"];
                    notification.TimeElapsed = (string)item["timeElapsed"];
                    // TryParse sets the field to 0 when the value is not a number. Zero means no
                    // record or team to open, since the selection handler checks for values above
                    // 0.
                    int.TryParse(item["record_id"].ToString(), out notification.RecordId);
                    int.TryParse(item["team_id"].ToString(), out notification.TeamId);
                    NotificationsList.Add(notification);
                }
            }

            NotificationsListbox.ItemsSource = NotificationsList;
            // The badge shows how many notifications were loaded, which is 0 when the request
            // returned nothing.
            NotifCount.Text=Convert.ToString(NotificationsList.Count());
            NotificationsPopup.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = null;
        }

        private void NotificationsPopup_Closed(object sender, EventArgs e)
        {
            NotificationsPopup.Visibility = Visibility.Hidden;
        }

        private void UserSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            this.UserSettingsPopup.IsOpen = true;
        }

        

        /// <summary>
        /// Uploads a new profile picture. StaysOpen keeps the settings popup open while the file
        /// dialog has focus, and it is turned back off at the end.
        /// </summary>
        private async void ProfilePicBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            this.UserSettingsPopup.StaysOpen = true;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";
            if (openFileDialog.ShowDialog() == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var jsonObject = await TeamsServiceAPI.UpdateProfilePic(openFileDialog.FileName);
                Mouse.OverrideCursor = null;
                if (jsonObject != null)
                {
                    if (((JValue)jsonObject["status"]).ToString() != "error")
                    {
                        // After a successful upload, the local file is shown as the profile
                        // picture and the remove option appears.
                        User.Instance.UserProfilePicture = new BitmapImage(new Uri(openFileDialog.FileName));
                        RemovePic.Visibility = Visibility.Visible;
                        User.Instance.IsProfilePictureSet = true;
                    }
                    else
                    {
                        App.ShowMessage(jsonObject["response"].ToString(), true);
                    }
                }
                else
                {
                    App.ShowMessage("Failed to update profile picture", true);
                }
            }
            this.UserSettingsPopup.StaysOpen = false;
        }

        /// <summary>
        /// Removes the profile picture on the server, shows the placeholder image and hides the
        /// remove option. The server's message is shown after both success and error replies.
        /// </summary>
        private async void RemovePic_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            this.UserSettingsPopup.StaysOpen = true;
            Mouse.OverrideCursor = Cursors.Wait;
            var jsonObject = await TeamsServiceAPI.RemoveProfilePic();
            Mouse.OverrideCursor = null;
            if (jsonObject != null && jsonObject.HasValues)
            {
                if (((JValue)jsonObject["status"]).ToString() != "error")
                {
                    User.Instance.UserProfilePicture = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/Image-Placeholder-Round.png"));
                    RemovePic.Visibility = Visibility.Hidden;
                    User.Instance.IsProfilePictureSet = false;
                }
                App.ShowMessage(jsonObject["response"].ToString(), true);
            }
            this.UserSettingsPopup.StaysOpen = false;
        }

        private void ChangePasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            Window window = new ChangePasswordWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        private void AddTeamItem_Selected(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            Window addTeamWindow = new AddTeamWindow();
            addTeamWindow.Owner = this;
            bool success = addTeamWindow.ShowDialog().Value;
        }

        private void AddMemberItem_Selected(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            Window window = new AddNewMemberWindow();
            window.Owner = this;
            bool dialogResult = window.ShowDialog().Value;
        }

        /// <summary>
        /// Clearing the selection whenever the popup opens lets the same add item be picked again
        /// and raise Selected again.
        /// </summary>
        private void AddTeamOrMemberPopup_Opened(object sender, EventArgs e)
        {
            AddListbox.SelectedIndex = -1;
        }

        /// <summary>
        /// The edit pane works on a copy, so the record in the list keeps its values until a save
        /// refetches it. Cancelling simply drops the copy.
        /// </summary>
        public void OnEditRecord(Record record)
        {
            MainView.Visibility = Visibility.Hidden;
            RecordDetailsCtrlEdit.TypeComboGrid.Visibility = Visibility.Hidden;
            RecordDetailsCtrlEdit.IsEditing = true;
            RecordDetailsCtrlEdit.RecordDetailsGrid.Visibility = Visibility.Visible;
            RecordDetailsCtrlEdit.CurrentRecord = new Record().Copy(record);
            RecordDetailsCtrlEdit.PreEditRecord();
            EditView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Drops the edited copy and switches back to the main view. The list's own record was
        /// never changed, so nothing has to be undone.
        /// </summary>
        public void OnCancelEdit()
        {
            this.MainView.Visibility = Visibility.Visible;
            this.RecordDetailsCtrlEdit.CurrentRecord = null;
            this.EditView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// After a save, AllRecords is cleared so the Show* method for the current list fetches
        /// fresh data. The details pane then gets a copy of the saved record, and the list
        /// selection moves to it by Id.
        /// </summary>
        public async Task OnSaveRecordSuccess(Record record,bool bNew)
        {
            User.Instance.AllRecords.Clear();
            switch (this.SelectedRecordsList)
            {
                case EnumSelectedList.eNone:
                case EnumSelectedList.eAllRecords:
                    await ShowAllRecords();
                    break;

                case EnumSelectedList.eUserRecords:
                    await ShowMyRecords();
                    break;

                case EnumSelectedList.eSharedRecords:
                    await ShowSharedRecords();
                    break;

                case EnumSelectedList.eFavoriteRecords:
                    await ShowFavoriteRecords();
                    break;

                case EnumSelectedList.eTeamRecords:
                    var selectedTeam = (Team)TeamsListBox.SelectedItem;
                    await ShowTeamRecords(selectedTeam);
                    break;

            }
            // The details pane gets its own copy rather than the list's instance.
            this.RecordDetailsCtrl.CurrentRecord = new Record().Copy(record);
            MainView.Visibility = Visibility.Visible;
            EditView.Visibility = Visibility.Hidden;
            // The refetched list holds new instances, so the saved record is found by Id.
            record = GetDataSourceForSelectedType().FirstOrDefault(r => r.Id == record.Id) ?? record;
            var recIndex = GetDataSourceForSelectedType().IndexOf(record);
            RecordsListBox.SelectedIndex = recIndex;
            RecordsListBox.SelectedItem = record;
            RecordsListBox.ScrollIntoView(record);
            RecordDetailsCtrlEdit.IconsSuggestionListPopup.IsOpen = false;
        }

        ObservableCollection<Record> GetSelectedRecordsList()
        {
            if (this.SelectedRecordsList == EnumSelectedList.eAllRecords)
            {
                return User.Instance.AllRecords;
            }
            if (this.SelectedRecordsList == EnumSelectedList.eUserRecords)
            {
                return User.Instance.AllRecords;
            }
            if (this.SelectedRecordsList == EnumSelectedList.eSharedRecords)
            {
                return User.Instance.SharedRecords;
            }
            if (this.SelectedRecordsList == EnumSelectedList.eFavoriteRecords)
            {
                return User.Instance.FavoriteRecords ;
            }
            if (this.SelectedRecordsList == EnumSelectedList.eTeamRecords)
            {
                return ((Team)TeamsListBox.SelectedItem).Records;
            }
            return new ObservableCollection<Record>();


        }

        /// <summary>
        /// Removes the deleted record from AllRecords and from the shown list, deletes it from the
        /// offline store, then rebuilds the view over the list that remains. The four count
        /// properties are then announced to bindings.
        /// </summary>
        public void OnDeleteRecordSuccess(Record record)
        {
            // The lists hold their own instances, so the record is found by Id.
            record = GetDataSourceForSelectedType().FirstOrDefault(r => r.Id == record.Id) ?? record;
            switch (this.SelectedRecordsList)
            {
                case EnumSelectedList.eUserRecords:
                    User.Instance.AllRecords.Remove(record);
                    User.Instance.MyRecords.Remove(record);
                    OfflineDataManager.DeleteRecord(record.Id);
                    RefreshRecordsListView(User.Instance.MyRecords);
                    break;

                case EnumSelectedList.eAllRecords:
                    User.Instance.AllRecords.Remove(record);
                    OfflineDataManager.DeleteRecord(record.Id);
                    RefreshRecordsListView(User.Instance.AllRecords);
                    break;

                case EnumSelectedList.eSharedRecords:
                    User.Instance.AllRecords.Remove(record);
                    User.Instance.SharedRecords.Remove(record);
                    OfflineDataManager.DeleteRecord(record.Id);
                    RefreshRecordsListView(User.Instance.SharedRecords);
                    break;

                case EnumSelectedList.eFavoriteRecords:

                    User.Instance.AllRecords.Remove(record);
                    User.Instance.FavoriteRecords.Remove(record);
                    OfflineDataManager.DeleteRecord(record.Id);
                    RefreshRecordsListView(User.Instance.FavoriteRecords);
                    break;

                case EnumSelectedList.eTeamRecords:
                    User.Instance.AllRecords.Remove(record);
                    var team = (Team)TeamsListBox.SelectedItem;
                    team.Records.Remove(record);
                    OfflineDataManager.DeleteRecord(record.Id);
                    RefreshRecordsListView(team.Records);
                    break;
            }
            this.OnPropertyChanged("FavoriteRecordsCount");
            this.OnPropertyChanged("MyRecordsCount");
            this.OnPropertyChanged("SharedRecordsCount");
            this.OnPropertyChanged("AllRecordsCount");
            
        }


        /// <summary>
        /// Opens the edit pane on a copy of the record, with the type combo hidden. No team is
        /// passed to PrepareEditView.
        /// </summary>
        public void OnDupicateRecord(Record record)
        {
            MainView.Visibility = Visibility.Hidden;
            
            RecordDetailsCtrlEdit.TypeComboGrid.Visibility = Visibility.Hidden;
            RecordDetailsCtrlEdit.IsEditing = true;
            RecordDetailsCtrlEdit.RecordDetailsGrid.Visibility = Visibility.Visible;
            RecordDetailsCtrlEdit.CurrentRecord = new Record().Copy(record);
            RecordDetailsCtrlEdit.PrepareEditView(null);
            EditView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Asks the count texts and the team list to lay out again, so counts that changed
        /// elsewhere are redrawn.
        /// </summary>
        public void UpdateCountsForAllFields()
        {
            PersonalRecordsCount.UpdateLayout();
            FavoritesRecordCountText.UpdateLayout();
            TeamsListBox.UpdateLayout();
            
        }

        /// <summary>
        /// Handles both the star in the list and the details-pane toggle, and takes the record from
        /// the button's Tag. A null or empty reply counts as failure.
        /// </summary>
        private async void FavoriteBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }

            var btn = (System.Windows.Controls.Primitives.ToggleButton)sender;
            var CurrentRecord = (Record)btn.Tag;
            Mouse.OverrideCursor = Cursors.Wait;
            // IsChecked has already flipped by the time Click runs, so it is the requested state.
            // On failure it is flipped back.
            var jsonObject = await TeamsServiceAPI.MakeFavorite(CurrentRecord.Id, btn.IsChecked.Value);
            Mouse.OverrideCursor = null;
            if (jsonObject != null && jsonObject.HasValues)
            {
                var record = CurrentRecord;
                record.IsFavorite = btn.IsChecked.Value;
                // The lists share AllRecords' instances; a team's list and the details pane hold
                // their own, so each copy on screen takes the new state.
                var copies = User.Instance.AllRecords.Concat(GetDataSourceForSelectedType()).Append(RecordDetailsCtrl.CurrentRecord);
                foreach (var copy in copies.Where(x => x != null && x.Id == record.Id).ToList())
                    copy.IsFavorite = record.IsFavorite;
                // The favorites count is forced to read again, because changing IsFavorite on a
                // record does not raise a change for the count.
                BindingOperations.GetBindingExpressionBase(FavoritesRecordCountText, TextBlock.TextProperty).UpdateTarget();
                FavoritesRecordCountText.UpdateLayout();
                // The offline store is updated only after the server has accepted the change.
                OfflineDataManager.UpdateRecord_Favorite(record.Id, record.IsFavorite);
                
            }
            else
            {
                App.ShowMessage("Failed to update record",true);
                btn.IsChecked = !btn.IsChecked.Value;
            }
            
        }

        /// <summary>
        /// Turning offline mode on needs a connection. Without one the switch is set back to
        /// unchecked. Otherwise the setting is saved and caching starts.
        /// </summary>
        private void OfflineSwitch_Checked(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                OfflineSwitch.IsChecked = false;
                return;
            }
            Properties.Settings.Default.IsOfflineEnabled = true;
            Properties.Settings.Default.Save();
            Utils.CacheData();
        }

        private void OfflineSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            Properties.Settings.Default.IsOfflineEnabled = false;
            // Empties the stored offline data before saving, and the cache files are then cleared
            // too.
            Properties.Settings.Default["OfflineData"] = "";


            Properties.Settings.Default.Save();
            Utils.ClearCache();
        }

        /// <summary>
        /// Keeps the three panes at least 100, 100 and 450 wide. When the window grows or shrinks,
        /// the first pane wider than its minimum takes the difference. For example, at width 1000
        /// with panes of 200, 250 and 500, the first pane becomes 1000 - 250 - 500 = 250. Below 650
        /// the window width is set back to 650 and mouse capture is released.
        /// </summary>
        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WindowHeight = (int)e.NewSize.Height;
            // The add button follows both the new height and the splitter position, so it is moved
            // on every resize.
            MoveAddRecordButton();
            if (e.NewSize.Width > minPaneWidthFirst + minPaneWidthSecond + minPaneWidthThird)
            {
                if (MainView.ColumnDefinitions[0].ActualWidth > minPaneWidthFirst)
                {
                    MainView.ColumnDefinitions[0].Width = new GridLength(e.NewSize.Width - MainView.ColumnDefinitions[1].ActualWidth - MainView.ColumnDefinitions[2].ActualWidth);
                }
                else if (MainView.ColumnDefinitions[1].ActualWidth > minPaneWidthSecond)
                {
                    MainView.ColumnDefinitions[1].Width = new GridLength(e.NewSize.Width - MainView.ColumnDefinitions[0].ActualWidth - MainView.ColumnDefinitions[2].ActualWidth);
                }
                else
                {
                    MainView.ColumnDefinitions[2].Width = new GridLength(e.NewSize.Width - MainView.ColumnDefinitions[0].ActualWidth - MainView.ColumnDefinitions[1].ActualWidth);
                }
            }
            else
            {
                this.Width = minPaneWidthFirst + minPaneWidthSecond + minPaneWidthThird;
                Main.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Centers the add button on the left edge of SplitterTwo and places its bottom 70 units
        /// above WindowHeight. With the splitter at x 300, a 40 by 40 button and a height of 600,
        /// the margin is 280 left and 490 top. The splitter's layout is updated first, so its
        /// position is current.
        /// </summary>
        private void MoveAddRecordButton()
        {
            SplitterTwo.UpdateLayout();
            Point p = SplitterTwo.TransformToAncestor(MainView).Transform(new Point(0, 0));

            AddRecordBtn.Margin = new Thickness(p.X - (AddRecordBtn.Width / 2), WindowHeight - AddRecordBtn.Height - 70, 0, 0);
            AddRecordBtn.UpdateLayout();
        }

        /// <summary>
        /// The remove option is shown only while a profile picture is set.
        /// </summary>
        private void UserSettingsPopup_Opened(object sender, EventArgs e)
        {
            RemovePic.Visibility = User.Instance.IsProfilePictureSet ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Restarts the application the same way sign-out does: it closes the window, starts a new
        /// copy of the executable, and shuts this one down.
        /// </summary>
        public void OnSessionExpired()
        {
            Close();
            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        public void OnRefreshFromServer()
        {
            RefreshfromServer();
        }

        private void OrgLogo_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            OrgLogo.Source = new BitmapImage(new Uri("pack://application:,,,/ElroNex;component/Resources/images/Image-Placeholder-Round.png"));
        }

        /// <summary>
        /// Each keystroke pushes the pending search back by searchDelay, so ApplySearchCriteria
        /// runs once, 500 ms after typing stops.
        /// </summary>
        private void SearchRecordsTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (deferredAction == null)
            {
                deferredAction = DeferredAction.Create(() =>
                {
                    ApplySearchCriteria();
                });
            }
            deferredAction.Defer(searchDelay);
        }

        private void ApplySearchCriteria()
        { 
            // Searches whichever list SelectedRecordsList points to.
            var visualDataSource = GetDataSourceForSelectedType();
            if (System.Windows.Data.CollectionViewSource.GetDefaultView(visualDataSource) != null)
            {
                ApplyLocalSearch(visualDataSource);
                return;
            }
        }

        /// <summary>
        /// Splits the search text on spaces and drops empty words. A record is kept only if it
        /// contains every word. For example, "bank 2020" keeps records that match both "bank" and
        /// "2020". The matches go into a new collection, so the stored list is left as it is. Empty
        /// text shows the full sorted list instead.
        /// </summary>
        private void ApplyLocalSearch(ObservableCollection<Record> dataSource)
        {
            if(SearchRecordsTextBox.Text.ToString().Length > 0){
            var filters = SearchRecordsTextBox.Text.ToLower().Split(' ');
            filters = filters.Where(x => !string.IsNullOrEmpty(x)).ToArray();

            var source = dataSource.OfType<Record>().Where(record => filters.All(r => record.ContainsText(r))).ToList();
            RefreshRecordsListView(new ObservableCollection<Record>(source));
            } // if search text is set
            else
            {
                this.ShowSortedRecords();
            }
        }


        private void MigrateButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = new MigrateRecordsWindow();
            window.Owner = this;
            // The migration window reports back through this static callback.
            // OnMigrationFromSplashIdSuccess then reloads the records.
            MigrateRecordsWindow.callbacks = this;
            window.ShowDialog();
        }

        private void SETPinButton_Click(object sender, RoutedEventArgs e)
        {
            // Set and Change both open the same window, and they differ only in their title.
            Window window = new ChangePINWindow() { Owner = this, ScreenTitle = "Set PIN" };
            window.ShowDialog();
        }

        private void ChangePINButton_Click(object sender, RoutedEventArgs e)
        {
           Window window = new ChangePINWindow() { Owner = this, ScreenTitle = "Change PIN" };
            window.ShowDialog();           
        }

        /// <summary>
        /// Deleting the PIN after confirmation also clears the offline cache. It turns offline mode
        /// off in both the saved settings and the Preferences singleton, since reads elsewhere use
        /// either one.
        /// </summary>
        private void DeletePINButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete the PIN?\n It'll delete the Offline data also.", "Confirm", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Utils.ClearCache();
                Properties.Settings.Default.OfflinePIN ="";
                Properties.Settings.Default.IsOfflineEnabled = false;
                Properties.Settings.Default.Save();
                Preferences.Instance.IsOfflineEnabled = false;
            }
        }

        public void OnMigrationFromSplashIdSuccess()
        {
            // Clearing AllRecords makes ShowAllRecords fetch again, so migrated records appear.
            // ShowAllRecords is started without being awaited.
            User.Instance.AllRecords.Clear();
            ShowAllRecords();
        }


        #region Folder Actions

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            // A null folder opens the dialog to create a folder. EditBtn_Click passes an existing
            // one to edit.
            Window window = new AddFolderWindow(null);
            window.Owner = this;
            AddFolderWindow.callbacks = this;
            window.ShowDialog();
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            Folder selectedFolder = (Folder)(sender as Button).Tag;
            if (selectedFolder != null)
            {
                Window window = new AddFolderWindow(selectedFolder);
                window.Owner = this;
                AddFolderWindow.callbacks = this;
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the records in AllRecords whose FolderId matches the chosen folder, as a new
        /// collection. SelectedRecordsList is not changed, so a later sort or search works on the
        /// list that was chosen before the folder. Clearing the folder selection gives a null
        /// folder and does nothing.
        /// </summary>
        private void folderListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Folder selectedFolder = (Folder)folderListbox.SelectedItem;
            if (selectedFolder != null)
            {
                selectedFolderIndex = ((ListBox)sender).SelectedIndex;
                RecordsFiltersList.SelectedIndex = -1;
                RecordsListBox.ItemsSource = null;
                List<Record> mRecords = User.Instance.AllRecords.Where(r => r.FolderId == selectedFolder.Id).ToList();
                RefreshRecordsListView(new ObservableCollection<Record>(mRecords));
            }
        }

        /// <summary>
        /// Replaces User.MyFolders with the folders from the view model and rebuilds the folder
        /// lists of both detail controls from it. An ErrorObj result shows its message and closes
        /// the window.
        /// </summary>
        public async Task GetAllFolders()
        {
            var info = await ViewModel.Instance.GetFolders();
            if (info is ErrorObj)
            {
                App.ShowMessage(((ErrorObj)info).Message, true);
                Close();
            }
            else
            {
                User.Instance.MyFolders = (ObservableCollection<Folder>)info;
                RecordDetailsCtrl.AllFolders.Clear();
                RecordDetailsCtrl.addExistingFolders();
                RecordDetailsCtrlEdit.AllFolders.Clear();
                RecordDetailsCtrlEdit.addExistingFolders();
            }

        }

        /// <summary>
        /// Removes the folder from User.MyFolders and from both detail controls when a folder with
        /// the same Id is listed, otherwise shows a message.
        /// </summary>
        public void OnDeleteFolderSuccess(Folder aFolder) 
        {
            var folder = User.Instance.MyFolders.FirstOrDefault(f=>f.Id==aFolder.Id);
            if (folder != null) 
            {
                User.Instance.MyFolders.Remove(aFolder);
                RecordDetailsCtrl.AllFolders.Remove(aFolder);
                RecordDetailsCtrlEdit.AllFolders.Remove(aFolder);
            }
            else
            {
                App.ShowMessage("Folder does not exist",true);
            }
        }

        /// <summary>
        /// Swaps the edited folder in at the index of the one with the same Id. The order stays the
        /// same, and the collection reports a replacement instead of a removal and an insert.
        /// </summary>
        public void OnEditFolderSuccess(Folder aFolder)
        {
            var folder = User.Instance.MyFolders.FirstOrDefault(f => f.Id == aFolder.Id);
            if (folder != null)
            {
                var index = User.Instance.MyFolders.IndexOf(folder);
                if (index != -1)
                {
                    User.Instance.MyFolders[index] = aFolder;
                }

            }
        }

        public void OnSaveFolderSuccess(Folder aFolder)
        {
            // Reloads every folder so a new folder appears in both detail controls. The call is
            // not awaited.
            GetAllFolders();
        }
        /// <summary>
        /// Updates FolderId on the shown list's record with the same Id, reloads the folders, then
        /// reselects the remembered folder. That reselection runs the folder filter again, so the
        /// record appears under its new folder.
        /// </summary>
        public async Task OnSaveFolderToRecordSuccess(Folder aFolder, Record aRecord)
        {
            var record = GetDataSourceForSelectedType().Where(r => r.Id == aRecord.Id).ToList();
            if (record.Count > 0)
            {
                record[0].FolderId = aFolder.Id;
            }
            await GetAllFolders();
            folderListbox.SelectedIndex = selectedFolderIndex;
        }

        #endregion

        private void ManageTypeButton_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable", false);
                return;
            }
            Window window = new ManageTypesWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Each sort menu item stores its choice and applies it at once through SetSortSelection.
        /// </summary>
        private void menuName_Click(object sender, RoutedEventArgs e)
        {
            SelectedSorting = EnumSortBy.SortAlphabatically;
            SetSortSelection();
        }
        private void menuDueDt_Click(object sender, RoutedEventArgs e)
        {
            SelectedSorting = EnumSortBy.SortByDueDate;
            SetSortSelection();
        }
        private void menuLastCreated_Click(object sender, RoutedEventArgs e)
        {
            SelectedSorting = EnumSortBy.SortByCreationDate;
            SetSortSelection();
        }
        private void menuLastModified_Click(object sender, RoutedEventArgs e)
        {
            SelectedSorting = EnumSortBy.SortByModifiedDate;
            SetSortSelection();
        }

        /// <summary>
        /// Closes the sort popup, clears grouping and every check mark, then applies the chosen
        /// order. Only the name sort groups by GroupChar and shows headers. Each sort builds a new
        /// ordered collection, stores it as the current list and redraws it with the search
        /// applied.
        /// </summary>
        private void SetSortSelection()
        {
            SortByPopup.IsOpen = false;
            ShowGroupHeader = false;
            GroupByProperty = "";
            menuName.IsChecked = false;
            menuDueDt.IsChecked = false;
            menuLastCreated.IsChecked = false;
            menuLastModified.IsChecked = false;
            switch (SelectedSorting)
            {
                case EnumSortBy.SortAlphabatically:
                    ShowGroupHeader = true;
                    GroupByProperty = "GroupChar";
                    menuName.IsChecked = true;
                    SortByTitle = "Sorted by Name";
                    this.SortAllRecordsAlphabetically();
                    break;

                case EnumSortBy.SortByDueDate:
                    ShowGroupHeader = false;
                    menuDueDt.IsChecked = true;
                    SortByTitle = "Sorted by Due date";
                    this.SortAllRecordsByDueDate();
                    break;

                case EnumSortBy.SortByCreationDate:
                    menuLastCreated.IsChecked = true;
                    SortByTitle = "Sorted by Last created";
                    this.SortAllRecordsByDateCreated();
                    break;
                case EnumSortBy.SortByModifiedDate:
                    menuLastModified.IsChecked = true;
                    SortByTitle = "Sorted by Last modified";
                    this.SortAllRecordsByDateModified();

                    break;
            }
        }

        private void SortByBtn_Click(object sender, RoutedEventArgs e)
        {
            SortByPopup.IsOpen = true;
        }

        /// <summary>
        /// Orders by Description, A to Z. The new collection replaces the stored list, so later
        /// lookups see the sorted order.
        /// </summary>
        private void SortAllRecordsAlphabetically()
        {
            DefaultIndex = 0;
            RecordsListBox.SelectedIndex = 0;
            // The query keeps the same Record instances and only changes their order.
            var source = new ObservableCollection<Record>(from r in GetDataSourceForSelectedType()
                                                           orderby r.Description
                                                           select r);
            this.SetDataSourceForSelectedType(source);
            ShowSortedRecords();
        }

        private void SortAllRecordsByDateCreated()
        {
            DefaultIndex = 0;
            RecordsListBox.SelectedIndex = 0;
            // Newest created first.
            var source = new ObservableCollection<Record>(from r in GetDataSourceForSelectedType()
                                                           orderby r.CreatedDate descending
                                                           select r);
            this.SetDataSourceForSelectedType(source);
            ShowSortedRecords();
        }
        private void SortAllRecordsByDueDate()
        {
            DefaultIndex = 0;
            RecordsListBox.SelectedIndex = 0;
            // Orders by RemindDate, latest first.
            var source = new ObservableCollection<Record>(from r in GetDataSourceForSelectedType()
                                                           orderby r.RemindDate descending
                                                           select r);
            this.SetDataSourceForSelectedType(source);
            ShowSortedRecords();
        }
        private void SortAllRecordsByDateModified()
        {
            DefaultIndex = 0;
            RecordsListBox.SelectedIndex = 0;
            // Most recently updated first.
            var source = new ObservableCollection<Record>(from r in GetDataSourceForSelectedType()
                                                           orderby r.UpdatedDate descending
                                                           select r);
            this.SetDataSourceForSelectedType(source);
            ShowSortedRecords();
        }

        /// <summary>
        /// Redraws the current list while keeping the search text. It uses the same word-by-word
        /// rule as ApplyLocalSearch, so sorting does not drop an active search.
        /// </summary>
        private void ShowSortedRecords()
        {
            var dataSource = GetDataSourceForSelectedType();
            if (SearchRecordsTextBox.Text.ToString().Length > 0)
            {
                var filters = SearchRecordsTextBox.Text.ToLower().Split(' ');
                filters = filters.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                var source = dataSource.Where(record => filters.All(r => record.ContainsText(r))).ToList();
                RefreshRecordsListView(new ObservableCollection<Record>(source));
            }
            else
            {
                RefreshRecordsListView(dataSource);
            }
        }
    }
}
