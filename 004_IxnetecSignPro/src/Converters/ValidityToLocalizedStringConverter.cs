/*
 * Maps a CertificateValidity value to its localized duration text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
    public class ValidityToLocalizedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is accepted and shown as an empty string rather than treated as an error.
            if (value == null)
                return string.Empty;

            if (value is CertificateValidity)
            {
                var validity = (CertificateValidity)value;
                // Each of the eight listed enum values returns its matching resource string. Any
                // other enum value falls out of the switch and throws.
                switch (validity)
                {
                    case CertificateValidity.OneWeek:
                        return Resources.OneWeek;
                    case CertificateValidity.OneMonth:
                        return Resources.OneMonth;
                    case CertificateValidity.ThreeMonths:
                        return Resources.ThreeMonths;
                    case CertificateValidity.SixMonths:
                        return Resources.SixMonths;
                    case CertificateValidity.OneYear:
                        return Resources.OneYear;
                    case CertificateValidity.TwoYears:
                        return Resources.TwoYears;
                    case CertificateValidity.FiveYears:
                        return Resources.FiveYears;
                    case CertificateValidity.TenYears:
                        return Resources.TenYears;
                }
            }

            // Reached both for an unlisted CertificateValidity value and for any value of another
            // type, so a binding to the wrong type fails here with an exception instead of showing
            // an empty string.
            throw new ArgumentOutOfRangeException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
