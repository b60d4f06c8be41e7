/*
 * Turns a DateTime into a group label by comparing it with today's midnight. The checks run from
 * newest to oldest, giving today, yesterday, last week, last month, or else the month name, with
 * the year added for earlier years; values that are not DateTime give UnsetValue.
 */
using Prism.Ioc;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
    public class GroupingDateConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateValue)
            {
                DateTime now = DateTime.Now.Date;
                // The first matching bound wins. With now at today's midnight, any time today or
                // later is Today, a value three days back is LastWeek, twenty days back is
                // LastMonth, and older values get a month name; the ToString call uses the current
                // culture, not the culture parameter.
                if (dateValue >= now)
                {
                    return Resources.Today;
                }
                else
                if (dateValue >= now.AddDays(-1.0))
                {
                    return Resources.Yesterday;
                }
                else
                if (dateValue >= now.AddDays(-7.0))
                {
                    return Resources.LastWeek;
                }
                else
                if (dateValue >= now.AddMonths(-1))
                {
                    return Resources.LastMonth;
                }
                else
                {
                    return dateValue.ToString(dateValue.Year < now.Year ? "MMMM yyyy" : "MMMM");
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
