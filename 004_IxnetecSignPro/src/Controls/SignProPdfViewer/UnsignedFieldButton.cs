/*
 * Button for an unsigned field that holds a scale factor and a sign-permission flag, and ties its
 * enabled and hit-test flags to IsSignFormAccessible. It never takes focus and uses its own
 * default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public class UnsignedFieldButton : Button
    {
        public static readonly DependencyProperty ScaleFactorProperty =
                DependencyProperty.Register("ScaleFactor", typeof(double), typeof(UnsignedFieldButton), new PropertyMetadata());

        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        public static readonly DependencyProperty HasSignPermissionProperty =
                DependencyProperty.Register("HasSignPermission", typeof(bool), typeof(UnsignedFieldButton));

        public static readonly DependencyProperty IsSignFormAccessibleProperty =
            DependencyProperty.Register("IsSignFormAccessible", typeof(bool), typeof(UnsignedFieldButton),
                new PropertyMetadata(false, IsSignFormAccessiblePropertyChanged));

        public double ScaleFactor
        {
            get => (double) GetValue(ScaleFactorProperty);
            set => SetValue(ScaleFactorProperty, value);
        }
        public bool HasSignPermission
        {
            get => (bool) GetValue(HasSignPermissionProperty);
            set => SetValue(HasSignPermissionProperty, value);
        }

        private static void IsSignFormAccessiblePropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs arguments)
        {
            var button = (UnsignedFieldButton)dependencyObject;

            if (arguments.NewValue is bool newValue)
            {
                // The two flags always get opposite values: true gives IsEnabled true and
                // IsHitTestVisible false, and false gives the reverse. The callback runs only on a
                // change, so both flags keep their own defaults until the property is first set to
                // true.
                button.IsHitTestVisible = !newValue;
                button.IsEnabled = newValue;
            }
        }

        public bool IsSignFormAccessible
        {
            get => (bool)GetValue(IsSignFormAccessibleProperty);
            set => SetValue(IsSignFormAccessibleProperty, value);
        }
        
        public UnsignedFieldButton()
        {
            DefaultStyleKey = typeof(UnsignedFieldButton);
            Focusable = false;
        }
    }
}
