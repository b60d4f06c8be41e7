/*
 * Code-behind for the library page; its constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Services;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;

namespace Ixnetec.SignPro.Views.PageComponents.MainPage
{
	public partial class Library
	{
		public Library()
		{
			InitializeComponent();
		}
	}
}
