using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Views.PageComponents.MainPage
{
	/// <summary>
	/// Interaction logic for MainPageTitleBarButtons.xaml
	/// </summary>
	public partial class MainPageTitleBarButtons
	{
		/// <summary>
		/// Only loads the XAML; the title bar buttons have no code-behind logic.
		/// </summary>
		public MainPageTitleBarButtons()
		{
			InitializeComponent();
		} 
	}
}
