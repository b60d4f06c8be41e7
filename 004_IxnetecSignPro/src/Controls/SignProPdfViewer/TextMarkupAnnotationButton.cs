/*
 * Draws a text markup annotation as a group of rounded rectangles and offers a popup menu with a
 * delete button. Setting AnnotationRects builds the geometry, which reaches the template's "Path"
 * part either at once or when the template is applied. OnApplyTemplate looks up the "ContextMenu"
 * and "DeleteButton" parts. Whether the popup was found decides if ShowContextMenu and
 * HideContextMenu do anything, and a delete click is re-raised as DeleteButtonClick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Rect = System.Windows.Rect;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public class TextMarkupAnnotationButton : Button
    {
        private Path _path;
        /// <summary>
        /// Holds the last built geometry even before a template exists, so it is not lost when
        /// AnnotationRects is set first.
        /// </summary>
        private GeometryGroup _geometry;
        private Popup _contextMenu;
        private Button _deleteButton;

        public static readonly DependencyProperty AnnotationRectPaddingProperty =
            DependencyProperty.Register("AnnotationRectPadding", typeof(double), typeof(TextMarkupAnnotationButton),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty AnnotationRectCornerRadiusProperty =
            DependencyProperty.Register("AnnotationRectCornerRadius", typeof(double), typeof(TextMarkupAnnotationButton),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty AnnotationRectsProperty =
            DependencyProperty.Register("AnnotationRects", typeof(IEnumerable<Rect>), typeof(TextMarkupAnnotationButton),
                new PropertyMetadata(default(IEnumerable<Rect>), AnnotationRectsPropertyChanged));

        public event RoutedEventHandler DeleteButtonClick;
        /// <summary>
        /// Raises DeleteButtonClick with this button as sender and the original routed arguments.
        /// </summary>
        protected virtual void OnDeleteButtonClick(RoutedEventArgs e) { DeleteButtonClick?.Invoke(this, e); }

        public double AnnotationRectPadding
        {
            get { return (double)GetValue(AnnotationRectPaddingProperty); }
            set { SetValue(AnnotationRectPaddingProperty, value); }
        }

        public double AnnotationRectCornerRadius
        {
            get { return (double)GetValue(AnnotationRectCornerRadiusProperty); }
            set { SetValue(AnnotationRectCornerRadiusProperty, value); }
        }

        public IEnumerable<Rect> AnnotationRects
        {
            get { return (IEnumerable<Rect>)GetValue(AnnotationRectsProperty); }
            set { SetValue(AnnotationRectsProperty, value); }
        }

        private static void AnnotationRectsPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var button = (TextMarkupAnnotationButton)sender;

            // A null value, or one that is not a sequence of Rect, leaves the previous geometry in
            // place.
            if (!(e.NewValue is IEnumerable<Rect> rects))
            {
                return;
            }

            // Padding and corner radius are read only here, so changing them later leaves the
            // drawn shape unchanged until AnnotationRects is set to a new value.
            double rectCornerRadius = button.AnnotationRectCornerRadius;
            double rectPadding = button.AnnotationRectPadding;

            // Nonzero fill makes overlapping rectangles fill as one area instead of cancelling
            // where they overlap.
            var geometryGroup = new GeometryGroup { FillRule = FillRule.Nonzero };

            foreach (Rect rect in rects)
            {
                rect.Inflate(rectPadding, rectPadding);
                var rectGeometry = new RectangleGeometry(rect, rectCornerRadius, rectCornerRadius);
                geometryGroup.Children.Add(rectGeometry);
            }

            // Going through the Geometry setter updates the path at once if the template is
            // already applied.
            button.Geometry = geometryGroup;
        }

        private GeometryGroup Geometry
        {
            get { return _geometry; }
            set
            {
                _geometry = value;
                if (_path != null)
                {
                    _path.Data = value;
                }
            }
        }

        public TextMarkupAnnotationButton()
        {
            DefaultStyleKey = typeof(TextMarkupAnnotationButton);
            Focusable = false;
        }

        public override void OnApplyTemplate()
        {
            _path = (Path)GetTemplateChild("Path");
            if (_path != null)
            {
                // Covers the case where AnnotationRects was set before the template existed.
                _path.Data = Geometry;
            }

            if (_contextMenu != null)
            {
                // Detaching from the previous part before looking up the new one keeps a
                // re-applied template from leaving handlers on old parts or attaching them twice.
                _contextMenu.Closed -= OnContextMenuClosed;
            }

            _contextMenu = (Popup)GetTemplateChild("ContextMenu");
            if (_contextMenu != null)
            {
                _contextMenu.Closed += OnContextMenuClosed;
            }

            if (_deleteButton != null)
            {
                _deleteButton.Click -= OnDeleteButtonClick;
            }

            _deleteButton = (Button)GetTemplateChild("DeleteButton");
            if (_deleteButton != null)
            {
                _deleteButton.Click += OnDeleteButtonClick;
            }

            base.OnApplyTemplate();
        }

        public void ShowContextMenu()
        {
            // Without a "ContextMenu" template part the call is ignored.
            if (_contextMenu == null)
            {
                return;
            }

            // Opening is driven entirely by the visual state; nothing here sets the popup's
            // IsOpen.
            VisualStateManager.GoToState(this, "ContextMenu", true);
        }

        public void HideContextMenu()
        {
            if (_contextMenu == null)
            {
                return;
            }

            VisualStateManager.GoToState(this, "Normal", true);
        }

        private void OnContextMenuClosed(object sender, EventArgs eventArgs)
        {
            // When the popup closes by itself, the button returns to "Normal" without a
            // transition, so its state matches the closed popup.
            VisualStateManager.GoToState(this, "Normal", false);
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            // Overload resolution picks the protected virtual
            // OnDeleteButtonClick(RoutedEventArgs), so the event carries this button as sender
            // rather than the inner delete button.
            OnDeleteButtonClick(e);
        }
    }
}
