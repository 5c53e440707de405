using System;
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
            string url = ServerURL.Text.Trim().TrimEnd('/');
            if (url.Length == 0)
            {
                App.ShowMessage("Please fill server URL field", true);
                return;
            }
            Uri uri;
            // Only https is taken: the start checks the server certificate for this URL.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                App.ShowMessage("Please enter a valid https server URL", true);
                return;
            }

            Properties.Settings.Default.ServerURL = url;
            Properties.Settings.Default.Save();
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
