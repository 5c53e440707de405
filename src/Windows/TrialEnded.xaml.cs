/*
 * A trial-ended dialog whose two buttons record the user's choice in User.Instance.Subscribe and
 * then close it; the trial check reads that flag once ShowDialog returns. Closing the window any
 * other way leaves the flag unchanged.
 */
using ElroNex.DataObjects;
using MahApps.Metro.Controls;
using System.Windows;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for TrialEnded.xaml
    /// </summary>
    public partial class TrialEnded : MetroWindow
    {
        public TrialEnded()
        {
            InitializeComponent();
        }

        private void cancelsubscribe_Click(object sender, RoutedEventArgs e)
        {
            User.Instance.Subscribe = false;
            this.Close();
        }

        private void subscribe_Click(object sender, RoutedEventArgs e)
        {
            User.Instance.Subscribe = true;
            this.Close();
        }
    }
}
