/*
 * Base class for installer pages. It keeps the owning InstallView, exposes that view's view model
 * as ViewModel and DataContext, and forwards OnNext/OnBack to the view's page navigation.
 */
using System.Windows;
using System.Windows.Controls;
using CytaDex.ViewModels;

namespace CytaDex.Views
{
	public abstract class RootPage : Page
	{
		public InstallViewModel ViewModel
		{
			get { return this.View.ViewModel; }
		}

		public InstallView View { get; private set; }

		public RootPage( InstallView view )
		{
			this.View = view;
			this.DataContext = ViewModel;
		}


		protected void OnNext( object sender, RoutedEventArgs e )
		{
			this.View.NextPage();
		}

		protected void OnBack( object sender, RoutedEventArgs e )
		{
			this.View.PrevPage();
		}
	}
}
