/*
 * Shows a base-10 logarithmic value as a whole percentage of its linear value; converting back is
 * not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Converters
{
    /// <summary>
    /// Converts a double to a percentage string.
    /// </summary>
    internal class LogarithmicDoubleToPercentageStringConverter : IValueConverter
    {
        #region IValueConverter Implementation

        /// <summary>
        /// <see cref="IValueConverter.Convert(object,Type,object,CultureInfo)"/>
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo info)
        {
            if ((value is double) && targetType == typeof(string))
            {
                // The value is raised to a power of ten, then formatted with P0 in the current
                // culture: 0 becomes 1, shown as 100 percent, and -1 becomes 0.1, shown as 10
                // percent.
                return string.Format("{0:P0}", Math.Pow(10, (double)value));
            }

            return null;
        }

        /// <summary>
        /// <see cref="IValueConverter.ConvertBack(object,Type,object,CultureInfo)"/>
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo info)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
