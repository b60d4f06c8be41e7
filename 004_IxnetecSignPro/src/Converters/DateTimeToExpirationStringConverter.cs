/*
 * Formats a DateTime into the localized certificate-expiration resource string, using DateFormat
 * when it is set and the UI culture's short date otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
	public class DateTimeToExpirationStringConverter : IValueConverter
	{
		public string DateFormat { get; set; }

		#region IValueConverter Implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or non-DateTime input leaves the date empty, but the resource format still
			// produces text.
			string date = string.Empty;
			if (value != null && value is DateTime)
			{
				DateTime dateTimeValue = (DateTime)value;
				date = GetDateString(dateTimeValue);
			}

			return string.Format(Resources.CertificateExpirationString, date);
		}

		private string GetDateString(DateTime date)
		{
			if (string.IsNullOrWhiteSpace(DateFormat))
			{
				// The culture passed to Convert is ignored: the short date pattern "d" comes from
				// CurrentUICulture, while the DateFormat branch formats with the current culture.
				CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
				return date.ToString("d", cultureInfo);
			}
			else
			{
				return date.ToString(DateFormat);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
