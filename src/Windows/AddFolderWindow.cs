/*
 * Adds a folder, renames an existing one or deletes it, with the window bound to its own
 * properties. Given an existing folder, the constructor binds that same object rather than a copy
 * and switches the title and the IsAddFolder flag. Each action handler shows a progress overlay
 * around a ViewModel call. On success it closes the window, first notifying the static callbacks
 * for add and delete; on failure it shows the error message.
 */
using ElroNex.Others;
using System;
using System.ComponentModel;
using System.Windows;
using ElroNex.DataObjects;

using System.Windows;
using System.Windows.Controls;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for AddFolderWindow.xaml
    /// </summary>
    public partial class AddFolderWindow : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// This field is static, so every instance shares it; it must be assigned before an add or
        /// delete succeeds, because both call it without a null check.
        /// </summary>
        public static ICallacks callbacks;

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private DataObjects.Folder _NewFolder;
        public DataObjects.Folder NewFolder
        {
            get { return _NewFolder; }
            set
            {
                _NewFolder = value;
                RaisePropertyChanged(nameof(NewFolder));
            }
        }

        private string _ScreenTitle = "Add New Folder";
        public string ScreenTitle
        {
            get { return _ScreenTitle; }
            set
            {
                _ScreenTitle = value;
                RaisePropertyChanged(nameof(ScreenTitle));
            }
        }

        private bool _IsAddFolder = true;
        public bool IsAddFolder
        {
            get { return _IsAddFolder; }
            set
            {
                _IsAddFolder = value;
                RaisePropertyChanged(nameof(IsAddFolder));
            }
        }

        public AddFolderWindow(DataObjects.Folder existing)
        {
            InitializeComponent();
            this.DataContext = this;
            NewFolder = new DataObjects.Folder();
            if (existing != null)
            {
                // NewFolder becomes the caller's own object, so name edits made through the
                // bindings change it directly, whether or not the change is saved.
                NewFolder = existing;
                ScreenTitle = "Edit Folder Name";
                IsAddFolder = false;
            }
        }

        private async void AddFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            ProgressContainer.Visibility = Visibility.Visible;
            // The overlay is hidden again before the result is checked, so it also clears when the
            // call fails.
            Progress.IsActive = true;
            // Only the name is sent; the callback then receives the local NewFolder, not data
            // returned from the service.
            ErrorObj error = await ViewModel.Instance.AddFolder(NewFolder.Name);
            Progress.IsActive = false;
            ProgressContainer.Visibility = Visibility.Collapsed;
            if (error.Code == AppStateCode.OK)
            {
                callbacks.OnSaveFolderSuccess(NewFolder);
                this.Close();
            }
            else
            {
                App.ShowMessage(error.Message, true);
            }
        }

        private async void DeleteFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            string confirmMsg = "Are you sure you want to delete these folder?";
            string caption = "Delete folder?";
            // Only a Yes answer goes ahead; No leaves the window open and unchanged.
            if (MessageBox.Show(confirmMsg, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ProgressContainer.Visibility = Visibility.Visible;
                Progress.IsActive = true;
                ErrorObj error = await ViewModel.Instance.DeleteFolder(NewFolder.Id);
                Progress.IsActive = false;
                ProgressContainer.Visibility = Visibility.Collapsed;
                if (error.Code == AppStateCode.OK)
                {
                    callbacks.OnDeleteFolderSuccess(NewFolder);
                    this.Close();
                }
                else
                {
                    App.ShowMessage(error.Message, true);
                }
            }
        }

        private async void EditFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            Progress.IsActive = true;
            ProgressContainer.Visibility = Visibility.Visible;
            // On success this path closes without calling callbacks.
            ErrorObj error = await ViewModel.Instance.EditFolder(this.NewFolder);
            ProgressContainer.Visibility = Visibility.Collapsed;
            Progress.IsActive = false;
            if (error.Code == AppStateCode.OK)
            {
                this.Close();
            }
            else
            {
                App.ShowMessage(error.Message, true);
            }
        }

        /// <summary>
        /// Closes without any service call.
        /// </summary>
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
