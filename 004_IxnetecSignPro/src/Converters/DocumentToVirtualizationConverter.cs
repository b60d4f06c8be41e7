using System;
using System.Globalization;
using System.Windows.Data;
using Patagames.Pdf.Net;

namespace Ixnetec.SignPro.Converters
{
	/// <summary>
	/// Represents a converter that defines when the document view should use virtualized mode of displaying pages.
	/// </summary>
	public class DocumentToVirtualizationConverter : IValueConverter
	{
		/// <summary>
		/// Gets or sets the pages count that defines the minimum value at which the virtualized document view should be used instead of the common list
		/// </summary>
		public int PagesCountLimit { get; set; }

		#region IValueConverter Implementation
		/// <inheritdoc />
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The limit is exclusive: a limit of 50 needs 51 pages. Null or non-document input
			// compares as false.
			return (value as PdfDocument)?.Pages.Count > PagesCountLimit;
		}

		/// <inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
