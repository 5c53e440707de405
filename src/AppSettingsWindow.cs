/*
 * Code-behind for a settings window whose constructor only loads the content defined in XAML.
 */
using Microsoft.Win32;
using System.Windows;

namespace ElroNex
{
    /// <summary>
    /// Interaction logic for AppSettingsWindow.xaml
    /// </summary>
    public partial class AppSettingsWindow : MahApps.Metro.Controls.MetroWindow
    {
        public AppSettingsWindow()
        {
            this.InitializeComponent();
        }
    }
}
