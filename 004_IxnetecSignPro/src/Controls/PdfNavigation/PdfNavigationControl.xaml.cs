/*
 * Wraps a templated list of page thumbnails and keeps an immutable PageNavigationInfo in step with
 * the current page index and the loaded document. Changing CurrentPageIndex or Document builds a
 * new info object that keeps the other value from the previous one. OnApplyTemplate fetches the
 * list part, Loaded attaches handlers to it and Unloaded detaches them. Clicks on list items are
 * re-raised through this control's ItemClicked event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Patagames.Pdf.Net;

namespace Ixnetec.SignPro.Controls.PdfNavigation
{
    [SuppressMessage("ReSharper", "HeuristicUnreachableCode")]
    public class PdfNavigationControl : Control
    {
        /// <summary>
        /// Template part named "ListView", assigned in OnApplyTemplate; the Loaded and Unloaded
        /// handlers depend on it being set by then.
        /// </summary>
        private PdfNavigationListView _list;
        
        /// <summary>
        /// The default is one instance with page 0 of 0, shared by all controls; sharing it is
        /// harmless because its properties have no setters.
        /// </summary>
        public static readonly DependencyProperty PageNavigationInfoProperty =
            DependencyProperty.Register("PageNavigationInfo", typeof(PageNavigationInfo), typeof(PdfNavigationControl),
                new PropertyMetadata(new PageNavigationInfo(0, 0)));

        public event EventHandler ItemClicked;

        public PageNavigationInfo PageNavigationInfo
        {
            get { return (PageNavigationInfo)GetValue(PageNavigationInfoProperty); }
            set { SetValue(PageNavigationInfoProperty, value); }
        }

        public static readonly DependencyProperty CurrentPageIndexProperty =
            DependencyProperty.Register("CurrentPageIndex", typeof(int), typeof(PdfNavigationControl), new PropertyMetadata(0, OnSelectedPageIndexPropertyChanged));

        private static void OnSelectedPageIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PdfNavigationControl)d;

            // Keeps the page count and swaps in the new page. Example: info (2, 10) with
            // CurrentPageIndex set to 5 becomes (5, 10).
            control.PageNavigationInfo = new PageNavigationInfo(
                (int)e.NewValue, control.PageNavigationInfo.PagesCount);
        }
        
        public int CurrentPageIndex
        {
            get { return (int)GetValue(CurrentPageIndexProperty); }
            set { SetValue(CurrentPageIndexProperty, value); }
        }

        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(PdfDocument), typeof(PdfNavigationControl), new PropertyMetadata(null, OnDocumentPropertyChanged));

        private static void OnDocumentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PdfNavigationControl)d;

            // A null document gives a count of 0 while the current page is kept, so info (3, 10)
            // becomes (3, 0) when Document is cleared.
            control.PageNavigationInfo = new PageNavigationInfo(
                control.PageNavigationInfo.CurrentPage, (e.NewValue as PdfDocument)?.Pages.Count ?? 0);
        }
        public PdfDocument Document
        {
            get { return (PdfDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// No change callback in this class; the value, true by default, is only stored.
        /// </summary>
        public static readonly DependencyProperty AreFormsVisibleProperty = DependencyProperty.Register("AreFormsVisible", typeof(bool), typeof(PdfNavigationControl), new PropertyMetadata(true));

        public bool AreFormsVisible
        {
            get { return (bool)GetValue(AreFormsVisibleProperty); }
            set { SetValue(AreFormsVisibleProperty, value); }
        }

        public PdfNavigationControl()
        {
            DefaultStyleKey = typeof(PdfNavigationControl);

            // Loaded and Unloaded can fire again as the control leaves and re-enters the visual
            // tree, so attaching on one and detaching on the other ties the list handlers to the
            // control's presence in the tree.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _list.SelectionChanged += OnSelectionChanged;
            _list.ItemClicked += OnListItemClicked;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _list.SelectionChanged -= OnSelectionChanged;
            _list.ItemClicked -= OnListItemClicked;
        }

        private void OnListItemClicked(object sender, EventArgs e)
        {
            // The sender passed on is the list item container, not this control, and the arguments
            // are replaced by EventArgs.Empty.
            ItemClicked?.Invoke(sender, EventArgs.Empty);
        }

        public override void OnApplyTemplate()
        {
            _list = (PdfNavigationListView)GetTemplateChild("ListView");
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the selected thumbnail scrolled into view each time the selection changes.
            _list.ScrollIntoView(_list.SelectedItem);
        }
    }
}
