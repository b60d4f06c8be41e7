/*
 * Shows a bound document collection sorted either by title or by last-modified date. Two
 * CollectionViewSources are built from Documents, and SortedItems exposes whichever one matches
 * SortBy, raising PropertyChanged so bindings refresh. Documents must be set before SortBy or
 * ShouldRepeatSorting have any effect, since both callbacks return early while the sources are
 * null. Selecting an item in either list raises ItemSelected and then clears both selections, so
 * the same item can be picked again. Handlers attach on Loaded and detach on Unloaded.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ixnetec.SignPro.Common;
using Ixnetec.SignPro.Converters;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.ViewModels.PageComponents.MainPage;

namespace Ixnetec.SignPro.Views.PageComponents.MainPage
{
	public partial class LibraryCategoryView : INotifyPropertyChanged
	{
		/// <summary>
		/// The default is read from the saved LibraryRecentSortBy setting once, when the property
		/// is registered.
		/// </summary>
		public static readonly DependencyProperty SortByProperty = 
			DependencyProperty.Register("SortBy", typeof(LibrarySortBy),
				typeof(LibraryCategoryView),
				new PropertyMetadata(Properties.Settings.Default.LibraryRecentSortBy, OnSortByPropertyChanged));

		public LibrarySortBy SortBy
		{
			get { return (LibrarySortBy)GetValue(SortByProperty); }
			set { SetValue(SortByProperty, value); }
		}

		private static void OnSortByPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sortBy = (LibrarySortBy)e.NewValue;
			var view = (LibraryCategoryView)d;

			// Both sources are created only in DocumentsPropertyChanged, so a sort change before
			// Documents is set does nothing.
			if (view._byDateSource == null || view._byNameSource == null)
			{
				return;
			}

			// Unregister listeners to refresh UI. View may change depending on the sorting.
			if (view.ListView != null)
			{
				// Detached during the swap so that the selection reset below does not run
				// OnSelectionChanged.
				view.ListView.SelectionChanged -= view.OnSelectionChanged;
			}

			view.SortedItems = sortBy == LibrarySortBy.Date ? view._byDateSource.View : view._byNameSource.View;

			// Re-register listeners and reset the values to make sure control is fully refreshed.
			if (view.ListView != null)
			{
				// Reattached only while loaded; before Loaded, OnLoaded attaches it, so attaching
				// here as well would register it twice.
				if (view.IsLoaded)
				{
					view.ListView.SelectionChanged += view.OnSelectionChanged;
				}
				view.ListView.SelectedIndex = -1;
			}
		}

		public static readonly DependencyProperty DocumentsProperty =
			DependencyProperty.Register("Documents", typeof(object),
				typeof(LibraryCategoryView),
				new PropertyMetadata(null, DocumentsPropertyChanged));

		public object Documents
		{
			get { return GetValue(DocumentsProperty); }
			set { SetValue(DocumentsProperty, value); }
		}

		/// <summary>
		/// Rebuilds both views over the same new collection on every Documents change and then
		/// publishes the one matching SortBy. Unlike the SortBy callback, this swap leaves the
		/// selection handler attached.
		/// </summary>
		private static void DocumentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = (LibraryCategoryView)d;

			// Sorted A to Z by Title and grouped through GroupingTitleConverter; live shaping lets
			// the view reorder when titles change, where the source supports it.
			view._byNameSource = new CollectionViewSource
			{
				Source = e.NewValue,
				GroupDescriptions = {new PropertyGroupDescription("Title", new GroupingTitleConverter())},
				SortDescriptions = {new SortDescription("Title", ListSortDirection.Ascending)},
				IsLiveGroupingRequested = true,
				IsLiveSortingRequested = true
			};

			// Newest first by LastModified, grouped through GroupingDateConverter.
			view._byDateSource = new CollectionViewSource
			{
				Source = e.NewValue,
				GroupDescriptions = {new PropertyGroupDescription("LastModified", new GroupingDateConverter())},
				SortDescriptions = {new SortDescription("LastModified", ListSortDirection.Descending)},
				IsLiveGroupingRequested = true,
				IsLiveSortingRequested = true
			};

			view.SortedItems = view.SortBy == LibrarySortBy.Date ? view._byDateSource.View : view._byNameSource.View;
		}

		public static readonly DependencyProperty ShouldRepeatSortingProperty =
			DependencyProperty.Register("ShouldRepeatSorting", typeof(bool),
				typeof(LibraryCategoryView),
				new PropertyMetadata(false, ShouldRepeatSortingChanged));

		public object ShouldRepeatSorting
		{
			get { return GetValue(ShouldRepeatSortingProperty); }
			set { SetValue(ShouldRepeatSortingProperty, value); }
		}

		/// <summary>
		/// Runs on any change of the value, false to true or back, so toggling it reapplies the
		/// current sort.
		/// </summary>
		private static void ShouldRepeatSortingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = (LibraryCategoryView)d;
			if (view._byDateSource == null || view._byNameSource == null)
			{
				return;
			}

			// The SortedItems setter raises PropertyChanged even for the same view, which forces
			// bound lists to refresh.
			view.SortedItems = view.SortBy == LibrarySortBy.Date ? view._byDateSource.View : view._byNameSource.View;
		}

		/// <summary>
		/// Only stored here; nothing in this class reads it.
		/// </summary>
		public static readonly DependencyProperty EmptyViewProperty =
			DependencyProperty.Register("EmptyView", typeof(object), typeof(LibraryCategoryView), new PropertyMetadata(null));

		public object EmptyView
		{
			get { return GetValue(EmptyViewProperty); }
			set { SetValue(EmptyViewProperty, value); }
		}

		/// <summary>
		/// A plain property with manual change notification, backing the view chosen from the two
		/// sources below.
		/// </summary>
		private object _sortedItems;
		public object SortedItems
		{
			get { return _sortedItems; }
			set
			{
				_sortedItems = value;
				OnPropertyChanged();
			}
		}

		private CollectionViewSource _byDateSource;
		private CollectionViewSource _byNameSource;

		public LibraryCategoryView()
		{
			InitializeComponent();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, EventArgs e)
		{
			// The resets run before the handlers attach, so they cannot raise ItemSelected.
			ResetSelectedIndex();
			ResetScrollPositions();
			ListView.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
			ListView.SelectionChanged += OnSelectionChanged;
			SearchListView.SelectionChanged += OnSelectionChanged;
		}

		private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Handling the preview event stops right clicks from reaching the list items, so they
			// cannot change the selection.
			e.Handled = true;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			ListView.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
			ListView.SelectionChanged -= OnSelectionChanged;
			SearchListView.SelectionChanged -= OnSelectionChanged;
		}

		public event EventHandler<LibraryItemSelectedEventArgs> ItemSelected;

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the first added item counts; an empty AddedItems or a non-LibraryItemViewModel
			// entry raises no event.
			bool isAddedItemEligible = e.AddedItems.Count > 0 && e.AddedItems[0] is LibraryItemViewModel;

			if (isAddedItemEligible)
			{
				ItemSelected?.Invoke(this, new LibraryItemSelectedEventArgs
				{
					SelectedItem = (LibraryItemViewModel)e.AddedItems[0]
				});
			}

			// Clearing the selection re-enters this handler with AddedItems empty, so that nested
			// call raises no ItemSelected and only repeats the file check on the removed item.
			ResetSelectedIndex();

			// For example, if the selected item's file has been deleted, the scroll position is
			// left unchanged.
			if (CheckIfItemExists(e, isAddedItemEligible))
			{
				ResetScrollPositions();
			}
		}

		/// <summary>
		/// Returns false when the added item, or the first removed item, is a LibraryItemViewModel
		/// whose Path names a missing file; empty lists and other item types count as existing.
		/// </summary>
		private bool CheckIfItemExists(SelectionChangedEventArgs e, bool isAddedItemEligible)
		{
			if (isAddedItemEligible && !System.IO.File.Exists(((LibraryItemViewModel)e.AddedItems[0]).Path))
			{
				return false;
			}

			if (e.RemovedItems.Count > 0 && e.RemovedItems[0] is LibraryItemViewModel &&
				!System.IO.File.Exists(((LibraryItemViewModel)e.RemovedItems[0]).Path))
			{
				return false;
			}

			return true;
		}

		private void ResetScrollPositions()
		{
			// Only ListView is scrolled back to the top; SearchListView keeps its position, and
			// nothing happens if no ScrollViewer is found.
			var scrollViewer = VisualTreeHelperEx.FindDescendantByType<ScrollViewer>(ListView);
			scrollViewer?.ScrollToTop();
		}

		private void ResetSelectedIndex()
		{
			//In order to load the selected thumbnail again, the selected index will always be set as "-1"
			ListView.SelectedIndex = -1;
			SearchListView.SelectedIndex = -1;
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
