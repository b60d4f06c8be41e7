/*
 * Panel that lays children out in pages of Rows × Columns equal cells, with pages side by side
 * horizontally and each page the size of the enclosing ScrollViewer. On load it walks up the
 * visual tree to a ScrollContentPresenter, takes that presenter's ScrollOwner, and re-measures
 * whenever the viewer's size changes. Until then, and after unload, it falls back to Panel's base
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixnetec.SignPro.Controls.ColorMenu
{
	public class UniformGridPanel : Panel
	{
		public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(UniformGridPanel), new PropertyMetadata(3));
		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(UniformGridPanel), new PropertyMetadata(3));
		public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(UniformGridPanel), new PropertyMetadata(new Thickness()));
		/// <summary>
		/// Gates the paged layout, because the cached viewer size means something only while a
		/// viewer is attached.
		/// </summary>
		private bool _hasParent;
		private ScrollViewer _parent;
		private double _parentHeight;
		private double _parentWidth;

		public int Rows { get => (int)GetValue(RowsProperty); set => SetValue(RowsProperty, value); }

		public int Columns { get => (int)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }

		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

		public UniformGridPanel()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (!_hasParent)
			{
				return base.MeasureOverride(availableSize);
			}
			int rows = Rows;
			int columns = Columns;
			Thickness padding = Padding;
			int itemsPerPage = rows * columns;
			double contentWidth = _parentWidth - padding.Left - padding.Right;
			double contentHeight = _parentHeight - padding.Top - padding.Bottom;
			// Cells split the viewer's size minus padding. For example, a 300×200 viewer with
			// padding 10 all round and a 3×3 grid gives cells of 93.33×60.
			double cellWidth = contentWidth / Columns;
			double cellHeight = contentHeight / Rows;
			Size cellSize = new Size(cellWidth, cellHeight);
			foreach (UIElement child in InternalChildren)
			{
				child?.Measure(cellSize);
			}
			// Pages round up: 10 children at 9 per page make 2 pages, so the desired width is
			// twice the viewer width and the second page can be scrolled to. A Rows × Columns of
			// zero makes this integer division throw.
			var pageCount = Children.Count / itemsPerPage;
			if (Children.Count % itemsPerPage > 0)
			{
				pageCount++;
			}
			return new Size(pageCount * _parentWidth, _parentHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (!_hasParent)
			{
				return base.ArrangeOverride(finalSize);
			}
			int rows = Rows;
			int columns = Columns;
			Thickness padding = Padding;
			int itemsPerPage = rows * columns;
			double contentWidth = _parentWidth - padding.Left - padding.Right;
			double contentHeight = _parentHeight - padding.Top - padding.Bottom;
			double cellWidth = contentWidth / Columns;
			double cellHeight = contentHeight / Rows;
			int index = 0;
			foreach (UIElement child in InternalChildren)
			{
				// In a 3×3 grid, index 10 lands on page 1, row 0 (10 % 9 = 1, 1 / 3 = 0) and
				// column 1, so x is one viewer width plus one cell width plus the left padding.
				int page = index / itemsPerPage;
				int row = index % itemsPerPage / columns;
				int column = index % itemsPerPage % columns;
				double x = page * _parentWidth + column * cellWidth + padding.Left;
				double y = row * cellHeight + padding.Top;
				Rect finalRect = new Rect(x, y, cellWidth, cellHeight);
				child?.Arrange(finalRect);
				index++;
			}
			return finalSize;
		}

		/// <summary>
		/// Uses the viewer's actual rendered size, then re-measures so the page size follows it.
		/// </summary>
		private void StoreParentSize()
		{
			_parentWidth = _parent.ActualWidth;
			_parentHeight = _parent.ActualHeight;
			InvalidateMeasure();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			DependencyObject parent = VisualTreeHelper.GetParent(this);
			// Stops at the nearest ScrollContentPresenter. With none above, the panel keeps the
			// base layout.
			while (parent != null && !(parent is ScrollContentPresenter))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}
			ScrollContentPresenter scrollContentPresenter = parent as ScrollContentPresenter;
			if (scrollContentPresenter != null)
			{
				_parent = scrollContentPresenter.ScrollOwner;
				_parent.SizeChanged += OnParentSizeChanged;
				_hasParent = true;
				StoreParentSize();
			}
		}

		private void OnParentSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (_parent != null)
			{
				StoreParentSize();
			}
		}

		/// <summary>
		/// Unhooking here drops the reference to the viewer and returns the panel to the base
		/// layout.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (_parent != null)
			{
				_hasParent = false;
				_parent.SizeChanged -= OnParentSizeChanged;
				_parent = null;
			}
		}
	}
}
