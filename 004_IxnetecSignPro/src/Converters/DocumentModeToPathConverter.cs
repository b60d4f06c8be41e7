/*
 * Returns a resource from ResourceDictionary for a PdfDocumentMode, choosing the key by mode, or
 * null when the setup is incomplete.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Converters
{
	public class DocumentModeToPathConverter : IValueConverter
	{
		public ResourceDictionary ResourceDictionary { get; set; }
		public string SignAndFillModeIconResourceKey { get; set; }
		public string AuthoringModeIconResourceKey { get; set; }

		#region IValueConverter Implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The input must be a PdfDocumentMode, because the unboxing cast throws for null or
			// other types.
			var mode = (PdfDocumentMode)value;

			// All three properties must be set; if any one is missing, no lookup happens for
			// either mode.
			if (ResourceDictionary != null &&
				!string.IsNullOrEmpty(AuthoringModeIconResourceKey) &&
				!string.IsNullOrEmpty(SignAndFillModeIconResourceKey))
			{
				switch (mode)
				{
					case PdfDocumentMode.SignAndFill:
						return ResourceDictionary[SignAndFillModeIconResourceKey];
					case PdfDocumentMode.Authoring:
						return ResourceDictionary[AuthoringModeIconResourceKey];
				}
			}

			// Also returned for a mode other than the two handled cases.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
