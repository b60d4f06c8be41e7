// Stands in for MahApps.Metro's MetroWindow: a window that can drop its title bar and border, and
// maps the XAML namespace http://metro.mahapps.com/winfx/xaml/controls.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty UseNoneWindowStyleProperty =
            DependencyProperty.Register(nameof(UseNoneWindowStyle), typeof(bool), typeof(MetroWindow),
                new PropertyMetadata(false, OnUseNoneWindowStyleChanged));

        /// <summary>
        /// True shows the window with no title bar and no border.
        /// </summary>
        public bool UseNoneWindowStyle
        {
            get => (bool)GetValue(UseNoneWindowStyleProperty);
            set => SetValue(UseNoneWindowStyleProperty, value);
        }

        private static void OnUseNoneWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Window)d).WindowStyle = (bool)e.NewValue ? WindowStyle.None : WindowStyle.SingleBorderWindow;
        }
    }
}
