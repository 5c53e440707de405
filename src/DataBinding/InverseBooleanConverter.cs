using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElroNex.DataBinding
{
    /// <summary>
    /// Turns true into false and back; used from XAML through the static Instance.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public static readonly InverseBooleanConverter Instance = new InverseBooleanConverter();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool input gives UnsetValue, so the binding's FallbackValue is used.
            if (value is bool)
                return !(bool)value;
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
