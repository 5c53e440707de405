/*
 * Edits the user's profile and offline settings. The constructor fills the controls from saved
 * settings and User.Instance, then sets IsWindowInitialized so that checkbox events act only after
 * that point. The edit, cancel and save buttons share handlers that switch on the sender's Name to
 * unlock a field, restore it, relock it or open the password dialog. Turning offline mode on saves
 * the flag and starts a data download; turning it off empties the stored offline data and clears
 * the cache.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MahApps.Metro.Controls;
using ElroNex.DataObjects;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for UserSettingsWindow.xaml
    /// </summary>
    public partial class UserSettingsWindow : MetroWindow
    {
        /// <summary>
        /// Stays false while the constructor sets IsChecked, so that the Checked event does not
        /// start a download while the window is opening.
        /// </summary>
        private bool IsWindowInitialized = false;

        public UserSettingsWindow()
        {
            this.InitializeComponent();

            // When the saved value is true, this raises Checked while IsWindowInitialized is still
            // false, so the handler returns at once.
            OfflineCheckbox.IsChecked = Properties.Settings.Default.IsOfflineEnabled;
            NameTextBox.Text = User.Instance.name;
            EmailTextBox.Text = User.Instance.email;

            IsWindowInitialized = true;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                return;
            }

            // Dispatches on the clicked button's Name; a name not listed does nothing, and a
            // sender that is not a Button throws on the cast.
            switch (((Button)sender).Name)
            {
                case "NameEdit":
                    NameTextBox.IsReadOnly = false;
                    break;
                case "PasswordEdit":
                    {
                        // The password dialog is modal and owned by this window, so the handler
                        // waits here until it closes.
                        ChangePasswordWindow passwordWindow = new ChangePasswordWindow();
                        passwordWindow.Owner = this;
                        passwordWindow.ShowDialog();
                    }
                    break;
                // The timeout cases exist in all three handlers but take no action.
                case "TimeoutEdit":
                    break;
                case "EmailEdit":
                    EmailTextBox.IsReadOnly = false;
                    break;
            }
        }

        private void CancelField_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "NameCancel":
                    // Cancel discards the typed text by reloading the value from User.Instance and
                    // locking the box again.
                    NameTextBox.Text = User.Instance.name;
                    NameTextBox.IsReadOnly = true;
                    break;
                case "TimeoutCancel":
                    break;
                case "EmailCancel":
                    EmailTextBox.Text = User.Instance.email;
                    EmailTextBox.IsReadOnly = true;
                    break;
            }
        }

        private void SaveField_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "NameSave":
                    NameTextBox.IsReadOnly = true;
                    break;
                case "TimeoutSave":
                    break;
                case "EmailSave":
                    EmailTextBox.IsReadOnly = true;
                    break;
            }
        }

        private void TimeoutTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is checked; for example "7" passes,
            // while "a" is marked handled and kept out of the box.
            if (char.IsDigit(e.Text, e.Text.Length - 1) == false)
                e.Handled = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Persists all settings changed while the window was open, then closes it.
            Properties.Settings.Default.Save();
            this.Close();
        }

        private void OfflineCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (IsWindowInitialized == false) return;

            if (!App.IsInternetConnected)
            {
                App.ShowMessage("FeatureNotAvailable");
                // Setting the box back to false raises Unchecked, which also empties OfflineData
                // and clears the cache.
                OfflineCheckbox.IsChecked = false;
                return;
            }

            Properties.Settings.Default.IsOfflineEnabled = true;
            Properties.Settings.Default.Save();

            // CacheData is async void, so this returns before the download finishes.
            Utils.CacheData();
        }

        private void OfflineCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.IsOfflineEnabled = false;
            // The stored offline data is emptied through the settings indexer before the single
            // Save, and ClearCache then removes the locally held offline data.
            Properties.Settings.Default["OfflineData"] = "";
            Properties.Settings.Default.Save();

            Utils.ClearCache();
        }
    }
}
