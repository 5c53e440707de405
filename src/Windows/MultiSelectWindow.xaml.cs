using ElroNex.DataObjects;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ElroNex.Windows
{
    /// <summary>
    /// Interaction logic for MultiSelectWindow.xaml
    /// </summary>
    public partial class MultiSelectWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// The checked items, the same instances the caller passed in; filled on OK.
        /// </summary>
        public List<Item> SelectedItems { get; private set; }

        public MultiSelectWindow(List<Item> items, string prompt)
        {
            InitializeComponent();
            SelectedItems = new List<Item>();
            PromptText.Text = prompt;
            ItemsListBox.ItemsSource = items;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            SelectedItems = ItemsListBox.SelectedItems.Cast<Item>().ToList();
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
