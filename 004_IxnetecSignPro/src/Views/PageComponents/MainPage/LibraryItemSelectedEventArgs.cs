/*
 * Event data carrying the library item a user selected.
 */
using System;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;

namespace Ixnetec.SignPro.Views.PageComponents.MainPage
{
	public class LibraryItemSelectedEventArgs : EventArgs
	{
		public LibraryItemViewModel SelectedItem { get; set; }
	}
}
