/*
 * Picks the brush for a PdfDocumentMode from two brushes set on the converter, with black as the
 * fallback.
 */
using Ixnetec.SignPro.Models.Enums;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Ixnetec.SignPro.Converters
{
	public class DocumentModeToColorConverter : IValueConverter
	{
		public Brush SignAndFillModeBrush { get; set; }
		public Brush AuthoringModeBrush { get; set; }

		#region IValueConverter Implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The input must be a PdfDocumentMode, because the unboxing cast throws for null or
			// any other type.
			var mode = (PdfDocumentMode)value;
			if (SignAndFillModeBrush != null && AuthoringModeBrush != null)
			{
				switch (mode)
				{
					case PdfDocumentMode.SignAndFill:
						return SignAndFillModeBrush;
					case PdfDocumentMode.Authoring:
						return AuthoringModeBrush;
				}
			}

			// Reached when either brush is unset or the mode matches neither case; a new brush is
			// built on each such call.
			return new SolidColorBrush(Colors.Black);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
