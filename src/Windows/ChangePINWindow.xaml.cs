/*
 * Lets the user set a four-digit offline PIN. Save_Click checks the two password boxes in a fixed
 * order and stops with a message at the first failure. On success it stores the PIN and the
 * offline flag in application settings, saves them, sets the same flag on the shared Preferences
 * instance, and closes the window.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for ChangePINWindow.xaml
    /// </summary>
    public partial class ChangePINWindow : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        string _ScreenTitle = "Set PIN";
        public string ScreenTitle
        {
            get { return _ScreenTitle; }
            set { _ScreenTitle = value; OnPropertyChanged("ScreenTitle"); }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        public ChangePINWindow()
        {
            InitializeComponent();
            // Binding to the window itself lets XAML bindings such as ScreenTitle resolve against
            // this class's own properties.
            this.DataContext = this;
        }

        bool ContainsOnlyNumeric(string _inputPIN)
        {
            // An empty string yields true, so Save_Click checks for empty input before calling
            // this.
            return _inputPIN.All(char.IsDigit);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (NewPIN.Password.Length == 0)
            {
                App.ShowMessage("Please fill PIN field", true);
                return;
            }
            if (ConfirmPIN.Password.Length == 0)
            {
                App.ShowMessage("Please fill confirm PIN field", true);
                return;
            }
            // The match check runs before the length check, so "12" against "123" reports a
            // mismatch, not a wrong length.
            if (ConfirmPIN.Password != NewPIN.Password)
            {
                App.ShowMessage("Entered PIN's didn't Match", true);
                return;
            }
            // Both passwords are equal here, so "12345" fails on length alone.
            if (NewPIN.Password.Length != 4 || ConfirmPIN.Password.Length != 4)
            {
                App.ShowMessage("PIN should be of 4 digits length", true);
                return;
            }
            // Checking only NewPIN is enough because ConfirmPIN equals it by now.
            if (!ContainsOnlyNumeric(NewPIN.Password))
            {
                App.ShowMessage("PIN should contain only Numbers", true);
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            Properties.Settings.Default.OfflinePIN = NewPIN.Password;
            Properties.Settings.Default.IsOfflineEnabled = true;
            Properties.Settings.Default.Save();
            // Keeps the shared Preferences instance in step with the setting just saved.
            DataObjects.Preferences.Instance.IsOfflineEnabled = true;
            Mouse.OverrideCursor = null;
            App.ShowMessage("PIN changed successfully", true);
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
