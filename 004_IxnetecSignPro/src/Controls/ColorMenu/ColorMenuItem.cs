/*
 * ListBoxItem container for ColorMenu. It adds a ColorBrush property, which ColorMenu binds per
 * item, and looks up its own default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixnetec.SignPro.Controls.ColorMenu
{
	public class ColorMenuItem : ListBoxItem
	{
		public static readonly DependencyProperty ColorBrushProperty = DependencyProperty.Register("ColorBrush", typeof(Brush), typeof(ColorMenuItem), new PropertyMetadata(null));

		public Brush ColorBrush { get => (Brush)GetValue(ColorBrushProperty); set => SetValue(ColorBrushProperty, value); }

		public ColorMenuItem() => DefaultStyleKey = typeof(ColorMenuItem);
	}
}
