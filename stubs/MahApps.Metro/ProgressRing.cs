// Stand-in for MahApps.Metro's ProgressRing: shows activity while IsActive.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(ProgressRing), new FrameworkPropertyMetadata(true));

        static ProgressRing()
        {
            // Themes/Generic.xaml spins an arc while IsActive and collapses it otherwise.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
    }
}
