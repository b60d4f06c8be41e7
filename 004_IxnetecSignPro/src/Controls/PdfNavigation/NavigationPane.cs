/*
 * Hosts content and switches between the "Opened" and "Normal" visual states, with transitions,
 * whenever IsOpen changes. The state is only set in the change callback, so the default of false
 * never triggers GoToState. The template has to start out looking closed.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls.PdfNavigation
{
    public class NavigationPane : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(NavigationPane), new PropertyMetadata(false, OnIsOpenPropertyChanged));

        private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NavigationPane)d;

            if ((bool)e.NewValue)
            {
                VisualStateManager.GoToState(control, "Opened", true);
            }
            else
            {
                VisualStateManager.GoToState(control, "Normal", true);
            }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public NavigationPane()
        {
            // Points the control at the theme style registered for this type.
            DefaultStyleKey = typeof(NavigationPane);
        }
    }
}
