/*
 * Builds a licence expiry warning from an expiry DateTime, using format strings that are set as
 * properties on the converter instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
    public class LicenseDaysLeftToWarningMessageConverter : IValueConverter
    {
        public string SingleDayWarningMessage { get; set; }

        public string PluralDayFormat { get; set; }

        public string LicenseExpiredMessage { get; set; }

        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var date = (DateTime)value;
            // The value is unboxed without a check, so null or a non-DateTime throws. Any expiry
            // before the current moment gives LicenseExpiredMessage.
            if (date < DateTime.Now)
                return LicenseExpiredMessage;

            // Days are counted from today's midnight. An expiry later today gives 0, which is
            // neither 1 nor above, so the converter returns UnsetValue; an expiry two days ahead
            // fills PluralDayFormat with 2 and the short date.
            var days = (date - DateTime.Now.Date).Days;

            var currentCulture = CultureInfo.CurrentUICulture;
            var dateString = date.ToString("d", currentCulture);

            if (days == 1)
                return string.Format(SingleDayWarningMessage, dateString);
            
            if (days > 1)
                return string.Format(PluralDayFormat, days, dateString);

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
