/*
 * Converters for WPF bindings: one substitutes the product name into resource strings, and another
 * maps a boolean to a Visibility. The extension method and the binding converter both go through
 * the static ProductNameInserter.Convert.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CytaDex.Properties;


namespace CytaDex
{
    public static class ProductNameExtensions
    {
        /// <summary>Inserts the product name into a resource text (see ProductNameInserter.Convert).</summary>
        public static string Convert(this string formatStr) => ProductNameInserter.Convert(formatStr);
    }

    public class ProductNameInserter : IValueConverter
    {
        /// <summary>
        /// Ignores the bound value and takes the converter parameter as a resource key, looks it
        /// up, then passes the text through the product-name substitution. A null parameter gives
        /// an empty string, and a non-string one calls Debugger.Break before returning empty.
        /// </summary>
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            if (param == null)
            {
                return string.Empty;
            }

            if (param is string)
            {
                return Convert(Resources.ResourceManager.GetString((string)param));
            }
            else
            {
                System.Diagnostics.Debugger.Break();
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string Convert(string formatStr)
        {
            string rtv = formatStr;
            // Replaces every "[ProductName]" with StrProductName, so "Install [ProductName]"
            // becomes "Install " followed by the product name; text without the placeholder is
            // returned unchanged.
            if (formatStr.Contains("[ProductName]"))
            {
                string prodName = Resources.StrProductName;
                rtv = formatStr.Replace("[ProductName]", prodName);
            }

            return rtv;
        }
    }

	public class BoolToVisibilityConverter : IValueConverter
    {
        public bool IsInverted { get; set; } = false;
        public bool CollapseInsteadOfHide { get; set; }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            Visibility hiddenMode = Visibility.Hidden;
            if (CollapseInsteadOfHide == true)
            {
                hiddenMode = Visibility.Collapsed;
            }
            else
            {
                hiddenMode = Visibility.Hidden;
            }

            // Visible when the boolean differs from IsInverted, as with true and IsInverted false,
            // or false and IsInverted true; a non-boolean value always gets the hidden mode.
            if (value is Boolean && ((Boolean)value) ^ IsInverted)
            {
                return Visibility.Visible;
            }

            return hiddenMode;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
