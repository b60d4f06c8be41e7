/*
 * Behavior that turns logical focus into keyboard focus: whenever the attached element raises
 * GotFocus, it is given keyboard focus, except a SignProPdfControl whose ShouldGetFocus is false.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ixnetec.SignPro.Controls.SignProPdfViewer;

namespace Ixnetec.SignPro.Behaviors
{
	public class KeyboardFocusOnLogicalFocusBehavior : Behavior<FrameworkElement>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.GotFocus += OnGotFocus;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.GotFocus -= OnGotFocus;
		}

		private void OnGotFocus(object sender, RoutedEventArgs e)
		{
			if(sender is SignProPdfControl pdf && !pdf.ShouldGetFocus)
			{
				return;
			}
			Keyboard.Focus((FrameworkElement)sender);
		}
	}
}
