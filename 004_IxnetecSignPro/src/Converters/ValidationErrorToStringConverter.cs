/*
 * Takes a binding's ValidationError collection and returns the current error list from the bound
 * object's INotifyDataErrorInfo.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ixnetec.SignPro.Converters
{
    public class ValidationErrorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Collections.Generic.IEnumerable<ValidationError> validationErrors)
            {
                // Only the first error is examined, and only if its rule is
                // NotifyDataErrorValidationRule.
                var validationError = validationErrors.FirstOrDefault();
                if (validationError?.RuleInError is NotifyDataErrorValidationRule)
                {
                    var expression = validationError.BindingInError as BindingExpression;
                    if (expression != null)
                    {
                        var notifyDataErrorInfo = expression.DataItem as INotifyDataErrorInfo;
                        if (notifyDataErrorInfo != null)
                        {
                            // If any step in the chain is missing, or the source reports no
                            // errors, the result is null.
                            if (!notifyDataErrorInfo.HasErrors)
                                return null;

                            // The result is the enumerable that GetErrors returns for the resolved
                            // source property, not a string.
                            return notifyDataErrorInfo.GetErrors(expression.ResolvedSourcePropertyName);
                        }
                    }
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
