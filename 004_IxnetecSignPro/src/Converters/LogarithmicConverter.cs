/*
 * Converts a double to its base-10 logarithm and back with a power of ten, so a linear control can
 * work on a logarithmic scale.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Converters
{
    /// <summary>
    /// Returns a logarithmic value.
    /// </summary>
    internal class LogarithmicConverter : IValueConverter
    {
        #region IValueConverter Implementation

        /// <summary>
        /// <see cref="IValueConverter.Convert(object,Type,object,CultureInfo)"/>
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo info)
        {
            // Only a double target is handled; any other target gives null.
            if (targetType == typeof(double))
            {
                if (value == null)
                    return null;
                // Unboxing a boxed int or any other non-double throws. An input of 100 gives 2, 0
                // gives negative infinity and a negative input gives NaN.
                var input = (double)value;
                return Math.Log(input, 10);
            }

            return null;
        }

        /// <summary>
        /// <see cref="IValueConverter.ConvertBack(object,Type,object,CultureInfo)"/>
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo info)
        {
            if (targetType == typeof(double))
            {
                if (value == null)
                    return null;
                // This inverts Convert: an input of 2 gives 100, and -1 gives 0.1.
                var input = (double)value;
                return Math.Pow(10, input);
            }

            return null;
        }
        #endregion
    }
}
