/*
 * Scales a Thickness passed as the converter parameter by the bound value, on all four sides.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixnetec.SignPro.Converters
{
    public class ThicknessMultiplyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is Thickness)
            {
                // Thickness is a struct, so unboxing gives a copy, and the parameter object itself
                // is not changed by the multiplications.
                var thick = (Thickness)parameter;
                if (value != null)
                {
                    thick.Left *= System.Convert.ToDouble(value);
                    thick.Top *= System.Convert.ToDouble(value);
                    thick.Right *= System.Convert.ToDouble(value);
                    thick.Bottom *= System.Convert.ToDouble(value);
                    return thick;
                }
            }

            // Binding.DoNothing leaves the target unchanged when the parameter is not a Thickness
            // or the value is null.
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack multiplies by the value in exactly the same way as Convert.
            if (parameter is Thickness)
            {
                var thick = (Thickness)parameter;
                if (value != null)
                {
                    thick.Left *= System.Convert.ToDouble(value);
                    thick.Top *= System.Convert.ToDouble(value);
                    thick.Right *= System.Convert.ToDouble(value);
                    thick.Bottom *= System.Convert.ToDouble(value);
                    return thick;
                }
            }

            return Binding.DoNothing;
        }
    }
}
