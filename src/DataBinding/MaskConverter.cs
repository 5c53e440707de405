using System;
using System.Globalization;
using System.Windows.Data;

namespace ElroNex.DataBinding
{
    /// <summary>
    /// Shows a field value, or Constants.PasswordMaskStr for a masked or password field while the
    /// record is not being edited. Inputs: edit flag, IsMask, IsPassword, Value; one-way only.
    /// </summary>
    public class MaskConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 4)
                return "";

            // An unset or non-bool input (e.g. a binding that found nothing) counts as false.
            bool isEditing = values[0] is bool && (bool)values[0];
            bool isMask = values[1] is bool && (bool)values[1];
            bool isPassword = values[2] is bool && (bool)values[2];
            string value = values[3] as string ?? "";

            // Editing shows the real value so it can be changed.
            if (!isEditing && (isMask || isPassword))
                return Constants.PasswordMaskStr;

            return value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
