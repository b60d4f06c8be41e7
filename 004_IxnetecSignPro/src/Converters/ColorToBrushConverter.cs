using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Ixnetec.SignPro.Converters
{
	/// <summary>
	/// Paints a colour of the ink palette, in the colour menu and on its button.
	/// </summary>
	public class ColorToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is Color color ? new SolidColorBrush(color) : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
