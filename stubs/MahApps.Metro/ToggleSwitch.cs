// Stand-in for MahApps.Metro's ToggleSwitch and ToggleSwitchButton: an on/off switch.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public class ToggleSwitchButton : ToggleButton
    {
        static ToggleSwitchButton()
        {
            // Themes/Generic.xaml draws a track whose knob sits right while IsChecked.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitchButton), new FrameworkPropertyMetadata(typeof(ToggleSwitchButton)));
        }
    }

    public class ToggleSwitch : ToggleButton
    {
        static ToggleSwitch()
        {
            // A ToggleSwitchButton track followed by "On" or "Off".
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }
    }
}
