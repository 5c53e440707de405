// Stand-in for MahApps.Metro's ToggleSwitch and ToggleSwitchButton: an on/off switch.
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public class ToggleSwitchButton : ToggleButton
    {
    }

    public class ToggleSwitch : ToggleButton
    {
    }
}
