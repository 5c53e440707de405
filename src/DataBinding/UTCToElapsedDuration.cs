/*
 * Turns a date-time string into a short "time ago" label for WPF data binding. Convert parses the
 * string and subtracts it from the current UTC time, then picks the largest whole unit the gap has
 * reached. Any failure, such as a value that is not a string or text that does not parse, returns
 * the input unchanged. ConvertBack throws, so the converter only works for one-way bindings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using System.Windows.Data;

namespace ElroNex.DataBinding
{
    public class UTCToElapsedDuration : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string returnVal = "";
                // The text is parsed with en-US rules whatever culture the binding passes in.
                IFormatProvider FormatProvider = new CultureInfo("en-US", true);
                DateTime OldDate = DateTime.Parse((string)value, FormatProvider);
                DateTime now = DateTime.UtcNow;

                TimeSpan elapsed = now.Subtract(OldDate);

                // Gaps of one second or less, including negative ones when the parsed time is
                // later than now, all show as "1 sec ago".
                if (elapsed.TotalSeconds <= 1)
                {
                    returnVal = "1 sec ago";
                }
                else if (elapsed.TotalMinutes < 1)
                {
                    // Uses the seconds component, e.g. 45.7 s gives "45 secs ago".
                    returnVal = elapsed.Seconds + " secs ago";
                }
                else if (elapsed.TotalHours < 1)
                {
                    // A 90-minute gap fails this test (TotalHours is 1.5) and falls to the hour
                    // branch, giving "1 hour ago".
                    returnVal = elapsed.Minutes + (elapsed.Minutes == 1 ? " min" : " mins") + " ago";
                }
                else if (elapsed.TotalDays < 1)
                {
                    returnVal = elapsed.Hours + (elapsed.Hours == 1 ? " hour" : " hours") + " ago";
                }
                else
                {
                    // Days is whole days, so 2 days 23 hours shows as "2 days ago".
                    returnVal = elapsed.Days + (elapsed.Days == 1 ? " day" : " days") + " ago";
                }

                return returnVal;
            }
            catch (Exception)
            {

            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
