// Stand-in for MahApps.Metro's WindowCommands: the row of commands a MetroWindow shows in its title area.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class WindowCommands : ItemsControl
    {
        static WindowCommands()
        {
            // Themes/Generic.xaml lays the commands out in one horizontal row.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(typeof(WindowCommands)));
        }
    }
}
