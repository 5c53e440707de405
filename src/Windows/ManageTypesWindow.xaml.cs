/*
 * Lists the user's record types and lets the user add, edit or delete them, but only while
 * App.IsInternetConnected is true. FetchData clears AllMyTemplates, awaits the types from the
 * ViewModel singleton and rebinds the list box through ShowRecordTypes. Add and edit open
 * AddCustomTypesWindow as a modal dialog owned by this window. They pass null for a new type or
 * the clicked button's Tag for an existing one. Delete asks for confirmation and calls the
 * ViewModel. On success it reloads templates in the owning MainWindow and then refetches this
 * list, showing a progress overlay meanwhile.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ElroNex.DataObjects;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for ManageTypesWindow.xaml
    /// </summary>
    public partial class ManageTypesWindow : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// One list instance is kept for the window's life; FetchData clears and refills it rather
        /// than replacing it.
        /// </summary>
        public List<RecordType> AllMyTemplates { get; set; }
        public ManageTypesWindow()
        {
            InitializeComponent();

            this.DataContext = this;
            AllMyTemplates = new List<RecordType>();
            // FetchData is async void, so the constructor returns before the data arrives and the
            // list fills in later.
            FetchData();
        }

        public async void FetchData()
        {
            // When offline nothing is fetched and the list keeps its current contents.
            if (App.IsInternetConnected)
            {
                AllMyTemplates.Clear();
                object response = await ViewModel.Instance.GetRecordTypes();
                // GetRecordTypes returns object, and this cast expects a List<RecordType>.
                List<RecordType> data = (List<RecordType>)response;
                AllMyTemplates.AddRange(data);
                ShowRecordTypes();
            }
        }

        private void btnAddType_Click(object sender, RoutedEventArgs e)
        {
            if (App.IsInternetConnected)
            {
                AddCustomTypesWindow DisplayWindow = new AddCustomTypesWindow(null) { Owner = this };
                // ShowDialog blocks until the dialog closes.
                DisplayWindow.ShowDialog();
            }
            else
            {
                App.ShowMessage("FeatureNotAvailable", false);
            }
        }

        public void ShowRecordTypes()
        {
            TypesListBox.ItemsSource = AllMyTemplates;
            // ItemsSource is set to the same list each time and List<T> raises no change
            // notifications, so Refresh is what makes new contents appear.
            TypesListBox.Items.Refresh();
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete these custom type?", "Delete custom type?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (App.IsInternetConnected)
                {
                    RecordProgressContainer.Visibility = Visibility.Visible;
                    // The clicked button's Tag carries the RecordType of its row.
                    RecordType delType = (RecordType)(sender as System.Windows.Controls.Button).Tag;
                    ErrorObj ErrorReceived = await ViewModel.Instance.DeleteRecordType(delType.Id);
                    if (ErrorReceived.Code == ErrorObj.ErrorCode.Success)
                    {
                        // The cast requires the Owner to be a MainWindow. FetchData is not
                        // awaited, so the overlay hides before the refetch finishes.
                        await ((MainWindow)this.Owner).LoadTemplates();
                        FetchData();
                        RecordProgressContainer.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        RecordProgressContainer.Visibility = Visibility.Hidden;
                        App.ShowMessage(ErrorReceived.Message, true);
                    }
                }
                else
                {
                    App.ShowMessage("FeatureNotAvailable", false);
                }
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (App.IsInternetConnected)
            {
                AddCustomTypesWindow DisplayWindow = new AddCustomTypesWindow((RecordType)(sender as System.Windows.Controls.Button).Tag) { Owner = this };
                // Lets the dialog's XAML bind to its own properties.
                DisplayWindow.DataContext = DisplayWindow;
                DisplayWindow.ShowDialog();
            }
            else
            {
                App.ShowMessage("FeatureNotAvailable", false);
            }
        }
    }
}
