namespace CytaDex.Views
{
	/// <summary>
	/// Interaction logic for MaintenancePage.xaml
	/// </summary>
	public partial class MaintenancePage : RootPage
	{
		/// <summary>
		/// Shown when an existing installation is detected.
		/// </summary>
		public MaintenancePage( InstallView view ) : base( view )
		{
			InitializeComponent();
		}
	}
}
