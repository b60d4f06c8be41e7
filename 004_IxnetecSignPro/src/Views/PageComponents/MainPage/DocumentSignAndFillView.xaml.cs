/*
 * Code-behind for the sign-and-fill view.
 */
using System.Windows;
using System.Windows.Controls;
using Ixnetec.SignPro.Controls.SignProPdfViewer;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;

namespace Ixnetec.SignPro.Views.PageComponents.MainPage
{
	/// <summary>
	/// Interaction logic for DocumentSignAndFillView.xaml
	/// </summary>
	public partial class DocumentSignAndFillView
	{
		public DocumentSignAndFillView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Checking a signing button calls FocusViewer on SignProPdfControl; nothing else changes
		/// here.
		/// </summary>
		private void SigningButton_Checked(object sender, RoutedEventArgs e)
		{
			SignProPdfControl.FocusViewer();
		}
	}
}
