/*
 * Shows the activity history of one record. When the window is initialized, it fetches the
 * activity from the web service and shows a progress indicator during the call. It then parses the
 * result into RecordActivityList and binds that list to the list control.
 */
using ElroNex.DataObjects;
using ElroNex.ViewModels;
using ElroNex.WebServiceAPI;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for RecordActivityWindow.xaml
    /// </summary>
    public partial class RecordActivityWindow : MetroWindow
    {
        private int RecordId;

        public List<RecordActivity> RecordActivityList
        {
            get; set;
        }

        public RecordActivityWindow(int recordId)
        {
            // RecordId is assigned before InitializeComponent because a window's Initialized event
            // is raised as its XAML finishes loading, and the Initialized handler reads RecordId.
            RecordId = recordId;
            InitializeComponent();
            
        }

        private async void MetroWindow_Initialized(object sender, EventArgs e)
        {
            ProgressContainer.Visibility = Visibility.Visible;
            JObject JResult = await TeamsServiceAPI.GetActivityByRecord(RecordId);
            ProgressContainer.Visibility = Visibility.Collapsed;
            RecordActivityList = RecordActivity.Parse(JResult);
            ActivityList.ItemsSource = this.RecordActivityList;            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
