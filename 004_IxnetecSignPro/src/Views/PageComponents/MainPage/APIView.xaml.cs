/*
 * Code-behind for a view that calls FocusViewer on its PDF control whenever a toolbar radio button
 * is checked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.MainPage
{
	/// <summary>
	/// Interaction logic for APIView.xaml
	/// </summary>
	public partial class APIView
	{
		public APIView()
		{
			InitializeComponent();
		}

		private void ToolBarRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			SignProPdfControl.FocusViewer();
		}
	}
}
