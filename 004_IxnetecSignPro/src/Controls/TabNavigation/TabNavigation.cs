/*
 * A horizontally scrolling tab strip built on ListView. OnApplyTemplate wires the named template
 * parts, and OnLoaded takes the StackPanel that hosts the items so its size changes can be
 * tracked. When the scroll viewer is narrower than its content, the scroll buttons and the
 * opened-tabs list button are shown, and selection or resizing scrolls the selected tab into view.
 * GetSelectedItemBottomEdgePoints reports where the selected tab's bottom edge lies, clipped to
 * the viewer, for TabNavigationSeparator to draw around.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Ixnetec.SignPro.Services.AutoMeasurement;
using Ixnetec.SignPro.ViewModels;

namespace Ixnetec.SignPro.Controls.TabNavigation
{
    public class TabNavigation : ListView
    {
        private ScrollViewer _scrollViewer;
        private ItemsPresenter _itemsPresenter;
        private StackPanel _panel;

        private Button _scrollLeftButton;
        private Button _scrollRightButton;

        private Button _openedTabsListButton;
        private Popup _openedTabsPopup;

        /// <summary>
        /// Template for entries in the opened-tabs popup; this class only stores it for the
        /// template to use.
        /// </summary>
        public static readonly DependencyProperty AllTabsListViewItemTemplateProperty = 
            DependencyProperty.Register("AllTabsListViewItemTemplate", typeof(DataTemplate),
            typeof(TabNavigation));

        public DataTemplate AllTabsListViewItemTemplate
        {
            get => (DataTemplate) GetValue(AllTabsListViewItemTemplateProperty);
            set => SetValue(AllTabsListViewItemTemplateProperty, value);
        }

        public TabNavigation()
        {
            DefaultStyleKey = typeof(TabNavigation);
            
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Each part's handlers are detached from the old instance before the lookup, so a
        /// reapplied template leaves no handlers on discarded parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_scrollLeftButton != null)
            {
                _scrollLeftButton.Click -= OnScrollLeftButtonClick;
            }

            _scrollLeftButton = GetTemplateChild("ScrollLeftButton") as Button;

            if (_scrollLeftButton != null)
            {
                _scrollLeftButton.Click += OnScrollLeftButtonClick;
            }

            if (_scrollRightButton != null)
            {
                _scrollRightButton.Click -= OnScrollRightButtonClick;
            }

            _scrollRightButton = GetTemplateChild("ScrollRightButton") as Button;

            if (_scrollRightButton != null)
            {
                _scrollRightButton.Click += OnScrollRightButtonClick;
            }

            if (_openedTabsListButton != null)
            {
                _openedTabsListButton.Click -= OnOpenedTabsListButtonClick;
            }

            _openedTabsListButton = GetTemplateChild("OpenedTabsListButton") as Button;

            if (_openedTabsListButton != null)
            {
                _openedTabsListButton.Click += OnOpenedTabsListButtonClick;
            }

            if (_openedTabsPopup != null)
            {
                _openedTabsPopup.Opened -= OnOpenedTabsPopupOpened;
            }
            
            _openedTabsPopup = GetTemplateChild("OpenedTabsPopup") as Popup;

            if (_openedTabsPopup != null)
            {
                _openedTabsPopup.Opened += OnOpenedTabsPopupOpened;
            }

            if (_scrollViewer != null)
            {
                _scrollViewer.SizeChanged -= OnScrollViewerSizeChanged;
                _scrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }

            _scrollViewer = GetTemplateChild("TabScrollViewer") as ScrollViewer;

            if (_scrollViewer != null)
            {
                _scrollViewer.SizeChanged += OnScrollViewerSizeChanged;
                _scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            }

            // Only the presenter is stored here; the StackPanel inside it is taken later, in
            // OnLoaded.
            _itemsPresenter = GetTemplateChild("ItemsPresenter") as ItemsPresenter;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            CheckForMultipleTabsOpenedEvent(e);
            
            if (SelectedItem != null && _panel != null && _scrollViewer != null)
            {
                var selectedContainer = ItemContainerGenerator.ContainerFromItem(SelectedItem) as FrameworkElement;

                const double epsilon = 0.0001d;

                // A container that is not generated yet or has no size yet gives no usable
                // position, so no scrolling is attempted.
                if (selectedContainer == null || Math.Abs(selectedContainer.ActualWidth) < epsilon ||
                    Math.Abs(selectedContainer.ActualHeight) < epsilon)
                {
                    return;
                }

                var topLeft = selectedContainer.TranslatePoint(new Point(), _panel);

                // Scrolls only when the tab is partly or wholly out of view: with offset 200 and
                // viewport 300, a tab at X 450 with width 80 ends at 530, past 500, so the offset
                // becomes 450 and the tab's left edge lines up with the viewport's left edge.
                if (topLeft.X < _scrollViewer.HorizontalOffset ||
                    topLeft.X + selectedContainer.ActualWidth >
                    _scrollViewer.HorizontalOffset + _scrollViewer.ViewportWidth)
                {
                    _scrollViewer.ScrollToHorizontalOffset(topLeft.X);
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_itemsPresenter != null)
            {
                // The items host is expected as the presenter's first visual child; any other
                // panel type leaves _panel null, which turns off selection scrolling and
                // panel-size handling.
                if (VisualTreeHelper.GetChild(_itemsPresenter, 0) is StackPanel stackPanel)
                {
                    _panel = stackPanel;
                    _panel.SizeChanged += OnPanelSizeChanged;
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_panel != null)
            {
                _panel.SizeChanged -= OnPanelSizeChanged;
            }
        }

        private void OnOpenedTabsPopupOpened(object sender, EventArgs e)
        {
            // The popup's child must be a Border; its width is used to align the popup's right
            // edge with the button's right edge.
            var popupWidth = ((Border) _openedTabsPopup.Child).ActualWidth;
            var buttonTopLeft = _openedTabsListButton.PointToScreen(new Point(0, 0));

            var horizontalOffset = _openedTabsListButton.ActualWidth - popupWidth;
            var verticalOffset = _openedTabsListButton.ActualHeight;

            // Screen coordinates: for a button at (1000, 50) that is 30 wide and 24 high, with a
            // popup 200 wide, the origin is (830, 74), just below the button and extending to its
            // left.
            var horizontalOrigin = buttonTopLeft.X + horizontalOffset;
            var verticalOrigin = buttonTopLeft.Y + verticalOffset;

            _openedTabsPopup.PlacementRectangle = new Rect(
                horizontalOrigin, verticalOrigin, 0, 0);
        }

        private void OnOpenedTabsListButtonClick(object sender, RoutedEventArgs e)
        {
            if (_openedTabsPopup != null)
            {
                _openedTabsPopup.IsOpen = true;
            }
        }

        private void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_scrollViewer == null)
            {
                return;
            }
            
            // The content must be a FrameworkElement; a viewer narrower than its content means the
            // tabs overflow, so the navigation buttons are shown.
            var scrollViewerContentWidth = ((FrameworkElement) _scrollViewer.Content).ActualWidth;

            if (_scrollViewer.ActualWidth < scrollViewerContentWidth)
            {
                ShowNavigationChrome();
            }
            else
            {
                HideNavigationChrome();
            }

        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
        {
            if (_scrollLeftButton != null && _scrollRightButton != null && _scrollViewer != null)
            {
                const double epsilon = 0.00001d;

                // Left scrolling is disabled at offset 0, and right scrolling when offset plus
                // viewport reaches the extent, each within a small epsilon for floating-point
                // offsets.
                _scrollLeftButton.IsEnabled = !(Math.Abs(_scrollViewer.HorizontalOffset) < epsilon);
                _scrollRightButton.IsEnabled = !(Math.Abs((_scrollViewer.HorizontalOffset + _scrollViewer.ViewportWidth)
                                                          - _scrollViewer.ExtentWidth) < epsilon);
            }
        }

        private void CheckForMultipleTabsOpenedEvent(SelectionChangedEventArgs eventArgs)
        {
            // The event source is cast to this control type; the checks below read its Items and
            // SelectedItem.
            var listView = eventArgs.Source as Ixnetec.SignPro.Controls.TabNavigation.TabNavigation;
            
            var selectedPdfDocumentViewModel = listView.SelectedItem as PdfDocumentViewModel;
            
            var tabsItemsCount = listView.Items.Count;

            // Tracks an event when at least two tabs are open and the selected tab's file path
            // equals that of the last tab; selecting the last tab always matches, so selecting the
            // third of three tabs reports "3 tabs".
            if (selectedPdfDocumentViewModel != null && tabsItemsCount > 1)
            {
                var viewModels = listView.Items.OfType<PdfDocumentViewModel>()
                                         .ToList();

                // The Items count is used as the list size, so the indexing assumes every item is a
                // PdfDocumentViewModel.
                var indexOfLastViewModel = tabsItemsCount - 1;
                var lastViewModel = viewModels[indexOfLastViewModel];

                if (lastViewModel.OriginalFilePath == selectedPdfDocumentViewModel.OriginalFilePath)
                {
                    Client.TrackEvent("SeveralTabsOpened", "LibraryView", $"{listView.Items.Count} tabs");
                }
            }
        }

        private void OnPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_scrollViewer == null)
            {
                return;
            }

            // Same overflow test as OnScrollViewerSizeChanged, but using the panel's new width.
            if (_scrollViewer.ActualWidth < e.NewSize.Width)
            {
                ShowNavigationChrome();
            }
            else
            {
                HideNavigationChrome();
            }

            if (SelectedItem != null)
            {
                var selectedContainer = ItemContainerGenerator.ContainerFromItem(SelectedItem) as FrameworkElement;

                const double epsilon = 0.0001d;

                if (selectedContainer == null || Math.Abs(selectedContainer.ActualWidth) < epsilon ||
                    Math.Abs(selectedContainer.ActualHeight) < epsilon)
                {
                    return;
                }
        
                var topLeft = selectedContainer.TranslatePoint(new Point(), _panel);
                
                // Unlike OnSelectionChanged, this scrolls to the selected tab's left edge whether
                // or not the tab is already visible.
                _scrollViewer.ScrollToHorizontalOffset(topLeft.X);
            }
        }

        private void OnScrollLeftButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Steps 150 units per click; ScrollViewer clamps the offset at both ends, so a click
            // near the start stops at 0.
            _scrollViewer?.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - 150);
        }

        private void OnScrollRightButtonClick(object sender, RoutedEventArgs e)
        {
            _scrollViewer?.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset + 150);
        }

        /// <summary>
        /// Returns the horizontal span of the selected tab's bottom edge, in relativeElement's
        /// coordinates, clipped to the scroll viewer's visible width. (0, 0) means there is no
        /// viewer or no selection, which TabNavigationSeparator treats as no tab to outline.
        /// </summary>
        public (double startPoint, double endPoint) GetSelectedItemBottomEdgePoints(FrameworkElement relativeElement)
        {
            if (_scrollViewer == null || SelectedItem == null)
            {
                return (0d, 0d);
            }


            // Points are taken in this control's coordinates first, so the viewer and the tab can
            // be compared directly.
            var translatedScrollViewerChromeBottomLeft
                = _scrollViewer.TranslatePoint(new Point(0, _scrollViewer.ActualHeight), this);

            var translatedScrollViewerChromeBottomRight
                = _scrollViewer.TranslatePoint(
                    new Point(_scrollViewer.ActualWidth, _scrollViewer.ActualHeight), this);

            var listViewItem = (ListViewItem) ItemContainerGenerator.ContainerFromItem(SelectedItem);

            var translatedListViewItemBottomLeft = listViewItem.TranslatePoint(
                new Point(0, listViewItem.ActualHeight), this);

            var translatedListViewItemBottomRight = listViewItem.TranslatePoint(
                new Point(listViewItem.ActualWidth, listViewItem.ActualHeight), this);

            // Clipping keeps a partly scrolled-out tab inside the viewer: if the viewer spans X 0
            // to 400 and the tab's bottom spans 350 to 470, the result is 350 to 400. Only the X
            // values are returned.
            var translatedLeftPoint = new Point(
                Math.Max(translatedScrollViewerChromeBottomLeft.X, translatedListViewItemBottomLeft.X),
                Math.Max(translatedScrollViewerChromeBottomLeft.Y, translatedListViewItemBottomLeft.Y));

            var translatedRightPoint = new Point(
                Math.Min(translatedScrollViewerChromeBottomRight.X, translatedListViewItemBottomRight.X),
                Math.Min(translatedScrollViewerChromeBottomRight.Y, translatedListViewItemBottomRight.Y));

            var xStartPointTranslatedToPoint = TranslatePoint(translatedLeftPoint, relativeElement);

            var xEndPointTranslatedToPoint = TranslatePoint(translatedRightPoint, relativeElement);

            return (xStartPointTranslatedToPoint.X, xEndPointTranslatedToPoint.X);
        }

        /// <summary>
        /// These helpers skip any of the three buttons that is absent from the template.
        /// </summary>
        private void ShowNavigationChrome()
        {
            if (_openedTabsListButton != null) _openedTabsListButton.Visibility = Visibility.Visible;
            if (_scrollLeftButton != null) _scrollLeftButton.Visibility = Visibility.Visible;
            if (_scrollRightButton != null) _scrollRightButton.Visibility = Visibility.Visible;
        }

        private void HideNavigationChrome()
        {
            if (_openedTabsListButton != null) _openedTabsListButton.Visibility = Visibility.Collapsed;
            if (_scrollLeftButton != null) _scrollLeftButton.Visibility = Visibility.Collapsed;
            if (_scrollRightButton != null) _scrollRightButton.Visibility = Visibility.Collapsed;
        }
    }
}
