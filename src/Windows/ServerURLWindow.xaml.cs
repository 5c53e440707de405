/*
 * Edits the server address kept in the application settings. The window shows the stored value on
 * open. Save trims spaces and trailing slashes, refuses an empty result, then saves and closes
 * with a true dialog result.
 */
using System.Windows;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for ServerURLWindow.xaml
    /// </summary>
    public partial class ServerURLWindow : MahApps.Metro.Controls.MetroWindow
    {
        public ServerURLWindow()
        {
            InitializeComponent();
            ServerURL.Text = Properties.Settings.Default.ServerURL;
            ServerURL.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // TrimEnd removes every trailing slash, so "a/b//" is saved as "a/b", and a lone "/"
            // becomes empty and is refused.
            string url = ServerURL.Text.Trim().TrimEnd('/');
            if (url.Length == 0)
            {
                App.ShowMessage("Please fill server URL field", true);
                return;
            }

            Properties.Settings.Default.ServerURL = url;
            Properties.Settings.Default.Save();
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is not set here, so ShowDialog returns false.
            Close();
        }
    }
}
