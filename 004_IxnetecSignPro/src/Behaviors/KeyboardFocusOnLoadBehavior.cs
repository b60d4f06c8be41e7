/*
 * Attached property that moves keyboard focus to a chosen element once the element carrying the
 * property has loaded. Setting Target subscribes to the host's Loaded event. When that event
 * fires, the target is read back from the host and focused, and a null target is ignored.
 */
using System.Windows;
using System.Windows.Input;

namespace Ixnetec.SignPro.Behaviors
{
	public static class KeyboardFocusOnLoadBehavior
	{
		public static readonly DependencyProperty TargetProperty;

		public static void SetTarget(UIElement element, FrameworkElement value)
		{
			element.SetValue(TargetProperty, value);
		}

		public static FrameworkElement GetTarget(UIElement element)
		{
			return (FrameworkElement)element.GetValue(TargetProperty);
		}

		static KeyboardFocusOnLoadBehavior()
		{
			TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(FrameworkElement), typeof(KeyboardFocusOnLoadBehavior), new PropertyMetadata(OnSetCallback));
		}

		private static void OnSetCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			((FrameworkElement)dependencyObject).Loaded += OnElementLoaded;
		}

		private static void OnElementLoaded(object sender, RoutedEventArgs e)
		{
			if(sender is FrameworkElement sourceElement)
			{
				var target = GetTarget(sourceElement);
				// Target is read when the host loads rather than when it is set, so the latest
				// value wins, and a cleared value leaves focus where it is.
				if(target == null)
				{
					return;
				}
				Keyboard.Focus(target);
			}
		}
	}
}
