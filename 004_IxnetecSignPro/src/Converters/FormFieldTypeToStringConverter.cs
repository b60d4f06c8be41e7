/*
 * Turns a FormFieldType into its localized display name from the resources, and wraps it in the
 * external-field format when the converter parameter is the string "true".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Converters
{
	public class FormFieldTypeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Non-FormFieldType input, including null, returns DependencyProperty.UnsetValue so
			// that the binding uses its fallback value.
			if (!(value is FormFieldType type))
			{
				return DependencyProperty.UnsetValue;
			}

			var result = string.Empty;
			
			switch (type)
			{
				case FormFieldType.Signature:
					result = Resources.FormFieldTypeSignature;
					break;
				case FormFieldType.Text:
					result = Resources.FormFieldTypeText;
					break;
				case FormFieldType.CheckBox:
					result = Resources.FormFieldTypeCheckBox;
					break;
				case FormFieldType.RadioButton:
					result = Resources.FormFieldTypeRadioButton;
					break;
				case FormFieldType.DateTime:
					result = Resources.FormFieldTypeDateTime;
					break;
				case FormFieldType.ComboBox:
					result = Resources.FormFieldTypeComboBox;
					break;
				case FormFieldType.ListBox:
					result = Resources.FormFieldTypeListBox;
					break;
				case FormFieldType.PushButton:
					result = Resources.FormFieldTypePushButton;
					break;
				default:
					// An enum value outside the eight named cases throws instead of returning
					// text.
					throw new ArgumentOutOfRangeException();
			}

			// The match is exact and case-sensitive, so a ConverterParameter of "True" or a boxed
			// bool leaves the plain name.
			if ((parameter is string parameterString) && (parameterString == @"true"))
			{
				return string.Format(Resources.ExternalFormFieldType, result);
			}

			return result;
		}	 
			
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
