namespace CytaDex.Views
{
	/// <summary>
	/// Interaction logic for OptionsPage.xaml
	/// </summary>
	public partial class OptionsPage : RootPage
	{
		/// <summary>
		/// Last page of the forward wizard sequence.
		/// </summary>
		public OptionsPage( InstallView view ) : base( view )
		{
			InitializeComponent();
		}

	}
}
