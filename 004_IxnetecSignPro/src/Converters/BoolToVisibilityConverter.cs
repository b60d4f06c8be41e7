/*
 * Maps a bool to a Visibility for WPF bindings: true gives Visible unless IsInverted flips it, and
 * the hidden state is Collapsed or Hidden according to CollapseInsteadOfHide.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixnetec.SignPro.Converters
{
	public class BoolToVisibilityConverter : IValueConverter
	{
		public bool IsInverted { get; set; }

		public bool CollapseInsteadOfHide { get; set; }

		#region IValueConverter Implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var toHide = CollapseInsteadOfHide ? Visibility.Collapsed : Visibility.Hidden;

			if (value is bool boolValue)
			{
				return IsInverted ^ boolValue ? Visibility.Visible : toHide;
			}

			// Null or non-bool input is hidden regardless of IsInverted.
			return toHide;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
