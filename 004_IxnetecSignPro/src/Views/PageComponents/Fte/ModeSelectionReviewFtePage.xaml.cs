/*
 * Code-behind for a first-run page whose next button calls the base page's OnNavigationRequest.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.Fte
{
	public partial class ModeSelectionReviewFtePage : FteBasePage
	{
		public ModeSelectionReviewFtePage()
		{
			InitializeComponent();
		}

		private void OnNextButtonClick(object sender, RoutedEventArgs e)
		{
			OnNavigationRequest();
		}
	}
}
