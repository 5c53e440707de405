// Stand-in for MahApps.Metro's NumericUpDown: edits a number no smaller than Minimum.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Up", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Down", Type = typeof(ButtonBase))]
    public class NumericUpDown : Control
    {
        /// <summary>
        /// This stub coerces Value only against Minimum. MahApps.Metro's NumericUpDown also has a
        /// Maximum and keeps Value between the two.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown), new FrameworkPropertyMetadata(double.MinValue, OnMinimumChanged));

        // The up and down buttons and the arrow keys change Value by this much.
        private const double Step = 1;

        private TextBox textBox;
        private ButtonBase upButton;
        private ButtonBase downButton;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (textBox != null)
            {
                textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }
            if (upButton != null)
            {
                upButton.Click -= UpButton_Click;
            }
            if (downButton != null)
            {
                downButton.Click -= DownButton_Click;
            }

            base.OnApplyTemplate();

            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            upButton = GetTemplateChild("PART_Up") as ButtonBase;
            downButton = GetTemplateChild("PART_Down") as ButtonBase;

            if (textBox != null)
            {
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            if (upButton != null)
            {
                upButton.Click += UpButton_Click;
            }
            if (downButton != null)
            {
                downButton.Click += DownButton_Click;
            }
            ShowValue();
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            double? value = (double?)baseValue;
            double minimum = ((NumericUpDown)d).Minimum;
            if (value.HasValue && value.Value < minimum)
            {
                return minimum;
            }
            return baseValue;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown)d).ShowValue();
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private void ShowValue()
        {
            if (textBox != null)
            {
                double? value = Value;
                textBox.Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            }
        }

        // Takes the typed number; text that is no number puts the current value back.
        private void CommitText()
        {
            double typed;
            if (textBox != null
                && double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out typed))
            {
                Value = typed;
            }
            ShowValue();
        }

        /// <summary>
        /// Every change here is by the fixed Step of 1. MahApps.Metro's NumericUpDown steps by its
        /// Interval property, whose default is 1 but which can be set.
        /// </summary>
        private void ChangeBy(double delta)
        {
            CommitText();
            double current = Value ?? (Minimum > 0 ? Minimum : 0);
            Value = Value.HasValue ? current + delta : current;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitText();
                textBox.SelectAll();
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                ChangeBy(Step);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                ChangeBy(-Step);
                e.Handled = true;
            }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeBy(Step);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeBy(-Step);
        }
    }
}
