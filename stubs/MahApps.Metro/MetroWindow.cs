// Stand-in for MahApps.Metro's MetroWindow: a window that shows its RightWindowCommands above its content.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty =
            DependencyProperty.Register("RightWindowCommands", typeof(WindowCommands), typeof(MetroWindow));

        static MetroWindow()
        {
            // The template in Themes/Generic.xaml docks RightWindowCommands top-right above the content.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public WindowCommands RightWindowCommands
        {
            get { return (WindowCommands)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }
    }
}
