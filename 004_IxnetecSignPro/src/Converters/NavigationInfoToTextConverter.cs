/*
 * Formats a PageNavigationInfo as localized page-position text, and gives an empty string for
 * anything else.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixnetec.SignPro.Controls.PdfNavigation;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
    public class NavigationInfoToTextConverter : IValueConverter
    {
        private readonly string _localizedFormat;

        public NavigationInfoToTextConverter()
        {
            _localizedFormat = Resources.NavigationInfoFormat;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pageNavigationInfo = value as PageNavigationInfo;
            if (pageNavigationInfo != null)
                return string.Format(_localizedFormat, pageNavigationInfo.CurrentPage + 1, pageNavigationInfo.PagesCount);

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
