/*
 * Fills a localized format with the comment author's name, and returns an empty string for null,
 * empty or non-string values.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
    public class LocalizedCommentAuthorConverter : IValueConverter
    {
        private readonly string _localizedFormat;

        public LocalizedCommentAuthorConverter()
        {
            // The format is read once, when the converter is constructed, so later changes to the
            // resource culture do not reach an existing instance.
            _localizedFormat = Resources.CommentAuthorLocalizationFormat;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var author = value as string;

            if (author != null && !string.IsNullOrEmpty(author))
            {
                return string.Format(_localizedFormat, value);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
