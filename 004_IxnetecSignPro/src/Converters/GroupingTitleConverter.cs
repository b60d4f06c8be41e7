/*
 * Turns a title into the key of the group shown above it: the first character, upper-cased in the
 * binding's culture, so "invoice" becomes "I".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixnetec.SignPro.Converters
{
    /// <summary>
    /// Groups titles by their first letter, upper-cased, for lists sorted by name.
    /// </summary>
    public class GroupingTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string title && title.Length > 0)
            {
                return char.ToUpper(title[0], culture ?? CultureInfo.CurrentCulture).ToString();
            }

            // Null, empty or non-string values give UnsetValue, so the binding falls back as if no
            // value were produced.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
