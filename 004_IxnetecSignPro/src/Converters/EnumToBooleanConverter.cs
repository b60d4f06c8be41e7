using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixnetec.SignPro.Converters
{
	/// <summary>
	/// Checks a radio button when the bound enum value is the member the parameter names; checking
	/// it sets that member. Unchecking sets nothing, as another button of the group sets the value.
	/// </summary>
	public class EnumToBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Parsed rather than compared by name, as some members share their value under several
			// names.
			return value != null && parameter is string name && value.Equals(Enum.Parse(value.GetType(), name));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool isChecked && isChecked
				? Enum.Parse(Nullable.GetUnderlyingType(targetType) ?? targetType, (string)parameter)
				: Binding.DoNothing;
		}
	}
}
