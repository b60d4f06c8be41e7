/*
 * Panel that places each child at its Canvas.Left and Canvas.Top offsets, treating unset values as
 * 0, and sizes every child to the whole panel. It asks for all the available space, or, along an
 * unbounded axis, for the largest child's desired size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls.FlipView
{
	public class FlipViewPanel : Panel
	{
		protected override Size MeasureOverride(Size availableSize)
		{
			var desired = new Size();
			foreach(UIElement element in InternalChildren)
			{
				element?.Measure(availableSize);
				if(element == null) continue;
				desired.Width = Math.Max(desired.Width, element.DesiredSize.Width);
				desired.Height = Math.Max(desired.Height, element.DesiredSize.Height);
			}
			return new Size(double.IsInfinity(availableSize.Width) ? desired.Width : availableSize.Width,
				double.IsInfinity(availableSize.Height) ? desired.Height : availableSize.Height);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			foreach(UIElement element in InternalChildren)
			{
				var top = Canvas.GetTop(element);
				var left = Canvas.GetLeft(element);
				left = double.IsNaN(left) ? 0 : left;
				top = double.IsNaN(top) ? 0 : top;
				element.Arrange(new Rect(left, top, finalSize.Width, finalSize.Height));
			}
			return finalSize;
		}
	}
}
