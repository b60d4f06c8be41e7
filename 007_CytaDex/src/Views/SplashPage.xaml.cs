namespace CytaDex.Views
{
	/// <summary>
	/// Interaction logic for SplashPage.xaml
	/// </summary>
	public partial class SplashPage : RootPage
	{
		/// <summary>
		/// First page, shown on load and while detection runs.
		/// </summary>
		public SplashPage( InstallView view) : base( view ) 
		{
			
			InitializeComponent();
		}
	}
}
