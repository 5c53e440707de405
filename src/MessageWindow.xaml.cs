/*
 * Shows a message passed to the constructor and closes on OK; the Message property is never set
 * here, so the displayed text comes only from the constructor argument.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : MetroWindow
    {
        public String Message { get; set; }
      

        public MessageWindow(String message)
        {
            InitializeComponent();
            MessageTextBlock.Text = message;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
    }
}
