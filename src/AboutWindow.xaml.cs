/*
 * Shows the about dialog. The constructor fills the app name from the string resources and the
 * version from Utils, and OK closes the window.
 */
using MahApps.Metro.Controls;
using System.Windows;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            AppNameTextBlock.Text = App.LoadString("app_name");
            VersionTextBlock.Text = "Version " + Utils.GetAppversion();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
