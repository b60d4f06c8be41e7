/*
 * ListBox of colored items. Each generated container is a ColorMenuItem whose ColorBrush is bound
 * to a member of its data item, chosen by ColorBrushMemberPath and optionally passed through
 * ColorMemberConverter. The binding is made when a container is prepared and removed when it is
 * cleared, so a recycled container carries no brush from its earlier item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ixnetec.SignPro.Controls.ColorMenu
{
	public class ColorMenu : ListBox
	{
		public static readonly DependencyProperty ColorBrushMemberPathProperty = DependencyProperty.Register("ColorBrushMemberPath", typeof(string), typeof(ColorMenu), new PropertyMetadata(null));

		public static readonly DependencyProperty ColorMemberConverterProperty = DependencyProperty.Register("ColorMemberConverter", typeof(IValueConverter), typeof(ColorMenu), new PropertyMetadata(null));

		public string ColorBrushMemberPath { get => (string)GetValue(ColorBrushMemberPathProperty); set => SetValue(ColorBrushMemberPathProperty, value); }

		public IValueConverter ColorMemberConverter { get => (IValueConverter)GetValue(ColorMemberConverterProperty); set => SetValue(ColorMemberConverterProperty, value); }

		public ColorMenu() => DefaultStyleKey = typeof(ColorMenu);

		protected override DependencyObject GetContainerForItemOverride() => new ColorMenuItem();

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			// The path and converter are read at preparation time, so changing them later does not
			// rebind containers that already exist.
			if(element is ColorMenuItem colorMenuItem)
			{
				var binding = new Binding
				{
					Path = new PropertyPath(ColorBrushMemberPath),
					Source = item,
					Converter = ColorMemberConverter
				};

				colorMenuItem.SetBinding(ColorMenuItem.ColorBrushProperty, binding);
			}
		}

		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			(element as ColorMenuItem)?.ClearValue(ColorMenuItem.ColorBrushProperty);
			base.ClearContainerForItemOverride(element, item);
		}
	}
}
