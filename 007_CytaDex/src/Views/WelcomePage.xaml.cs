/*
 * Lets the user choose the install language. Picking an LCID that differs from the current UI
 * culture passes it to the view model and rebuilds the page. On load, the combo box is set to the
 * current culture while m_settingLang suppresses the change handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace CytaDex.Views
{
	/// <summary>
	/// Interaction logic for WelcomePage.xaml
	/// </summary>
	public partial class WelcomePage : RootPage
	{
		private bool m_settingLang;

		public WelcomePage( InstallView view ) : base( view )
		{
			InitializeComponent();
		}

		private void OnLanguageChanged( object sender, SelectionChangedEventArgs e )
		{
			int langid;
			if ( !this.m_settingLang && cbxLanguage.SelectedValue != null
				&& int.TryParse( cbxLanguage.SelectedValue.ToString(), out langid ) )
			{
				// Only a different LCID acts, so reselecting the current culture's LCID does not
				// rebuild the page.
				if ( System.Threading.Thread.CurrentThread.CurrentUICulture.LCID != langid )
				{
					this.View.ViewModel.setInstallLanguage( langid );
					// Restart the current page
					this.View.frmContent.Content = new WelcomePage( this.View );
				}
			}
		}

		private void OnPageLoaded( object sender, RoutedEventArgs e )
		{
			this.m_settingLang = true;

			this.cbxLanguage.SelectedValue = System.Threading.Thread.CurrentThread.CurrentUICulture.LCID;

			this.m_settingLang = false;
		}
	}
}
