// Stand-in for MahApps.Metro's TextBoxHelper: the Watermark hint shown in an empty text box.
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        /// <summary>
        /// This stub draws the hint itself, in an adorner laid over any TextBox or PasswordBox. In
        /// MahApps.Metro the Watermark is shown by the MahApps text box and password box templates,
        /// so a box without those styles shows no hint there.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper), new FrameworkPropertyMetadata(string.Empty, OnWatermarkChanged));

        // The hint adorner currently shown over a box, if any.
        private static readonly DependencyProperty WatermarkAdornerProperty =
            DependencyProperty.RegisterAttached("WatermarkAdorner", typeof(WatermarkAdorner), typeof(TextBoxHelper));

        public static string GetWatermark(DependencyObject obj)
        {
            return (string)obj.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject obj, string value)
        {
            obj.SetValue(WatermarkProperty, value);
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control box = d as Control;
            TextBox textBox = d as TextBox;
            PasswordBox passwordBox = d as PasswordBox;
            if (textBox == null && passwordBox == null)
            {
                return;
            }

            // Removing first keeps one handler per box when the hint changes again.
            if (textBox != null)
            {
                textBox.TextChanged -= Box_Changed;
                textBox.TextChanged += Box_Changed;
            }
            else
            {
                passwordBox.PasswordChanged -= Box_Changed;
                passwordBox.PasswordChanged += Box_Changed;
            }
            box.Loaded -= Box_Changed;
            box.Loaded += Box_Changed;
            box.IsVisibleChanged -= Box_IsVisibleChanged;
            box.IsVisibleChanged += Box_IsVisibleChanged;
            UpdateWatermark(box);
        }

        private static void Box_Changed(object sender, RoutedEventArgs e)
        {
            UpdateWatermark((Control)sender);
        }

        private static void Box_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes arrive while WPF walks the tree; add or remove the adorner after that walk.
            Control box = (Control)sender;
            box.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => UpdateWatermark(box)));
        }

        private static bool IsEmpty(Control box)
        {
            TextBox textBox = box as TextBox;
            if (textBox != null)
            {
                return string.IsNullOrEmpty(textBox.Text);
            }
            using (SecureString password = ((PasswordBox)box).SecurePassword)
            {
                return password.Length == 0;
            }
        }

        // Shows the hint while the box is visible, empty and has a hint; removes it otherwise.
        private static void UpdateWatermark(Control box)
        {
            string hint = GetWatermark(box);
            WatermarkAdorner adorner = (WatermarkAdorner)box.GetValue(WatermarkAdornerProperty);
            if (!string.IsNullOrEmpty(hint) && box.IsVisible && IsEmpty(box))
            {
                if (adorner == null)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(box);
                    if (layer == null)
                    {
                        return;
                    }
                    adorner = new WatermarkAdorner(box);
                    layer.Add(adorner);
                    box.SetValue(WatermarkAdornerProperty, adorner);
                }
                adorner.Text = hint;
            }
            else if (adorner != null)
            {
                // The adorner's parent is the layer it was added to, even once the box has left the tree.
                AdornerLayer layer = VisualTreeHelper.GetParent(adorner) as AdornerLayer;
                if (layer != null)
                {
                    layer.Remove(adorner);
                }
                box.ClearValue(WatermarkAdornerProperty);
            }
        }

        // Draws the hint in grey where the box's text would start.
        private class WatermarkAdorner : Adorner
        {
            // Gap the text box leaves between its padding and the first character.
            private const double TextInset = 2;

            private readonly TextBlock hint;

            public WatermarkAdorner(Control box) : base(box)
            {
                IsHitTestVisible = false;
                IsClipEnabled = true;
                hint = new TextBlock();
                hint.Foreground = SystemColors.GrayTextBrush;
                hint.TextTrimming = TextTrimming.CharacterEllipsis;
                hint.SetBinding(TextBlock.FontFamilyProperty, new Binding("FontFamily") { Source = box });
                hint.SetBinding(TextBlock.FontSizeProperty, new Binding("FontSize") { Source = box });
                AddVisualChild(hint);
            }

            public string Text
            {
                get { return hint.Text; }
                set { hint.Text = value; }
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return hint;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                hint.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                Control box = (Control)AdornedElement;
                Thickness border = box.BorderThickness;
                Thickness padding = box.Padding;
                double left = border.Left + padding.Left + TextInset;
                double top = border.Top + padding.Top;
                double width = finalSize.Width - left - border.Right - padding.Right - TextInset;
                hint.Arrange(new Rect(left, top, width > 0 ? width : 0, hint.DesiredSize.Height));
                return finalSize;
            }
        }
    }
}
