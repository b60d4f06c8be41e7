/*
 * Radio button that shows the selected color and opens a popup of colors when clicked while
 * already checked. ItemsSource is wrapped in an ICollectionView, or used directly if it already is
 * one, and that view feeds the template's ColorMenu. The view's current item is mirrored into
 * SelectedItem, and setting SelectedItem moves the view's current item back, with a flag keeping
 * that two-way sync from looping. The template's ellipse fill is bound to the selected item, or to
 * the member of it named by ColorMemberPath.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ixnetec.SignPro.Controls.ColorMenu
{
	public class ColorMenuRadioButton : RadioButton
    {
		private Popup _colorMenuPopup;
		private ColorMenu _colorMenu;
		private Ellipse _backgroundEllipse;
		/// <summary>
		/// Set only when this control built the view itself, which keeps the CollectionViewSource
		/// that owns the view referenced while the view is in use.
		/// </summary>
		private CollectionViewSource _collectionViewSource;
		private ICollectionView _collectionView;

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(ColorMenuRadioButton), new PropertyMetadata(null, OnItemsSourcePropertyChanged));
		public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register("IconGeometry", typeof(Geometry), typeof(ColorMenuRadioButton), new PropertyMetadata(null));
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(ColorMenuRadioButton), new PropertyMetadata(null, OnSelectedItemPropertyChanged));
		public static readonly DependencyProperty ColorMemberPathProperty = DependencyProperty.Register("ColorMemberPath", typeof(string), typeof(ColorMenuRadioButton), new PropertyMetadata(null));
		public static readonly DependencyProperty ColorMemberConverterProperty = DependencyProperty.Register("ColorMemberConverter", typeof(IValueConverter), typeof(ColorMenuRadioButton), new PropertyMetadata(null));

		public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

		private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((ColorMenuRadioButton)sender).ApplyItemsSource();
		}

		public Geometry IconGeometry { get => (Geometry)GetValue(IconGeometryProperty); set => SetValue(IconGeometryProperty, value); }


        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

		private static void OnSelectedItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ColorMenuRadioButton colorMenuRadioButton = (ColorMenuRadioButton)sender;
			// While OnCollectionViewCurrentChanged is writing SelectedItem the flag is false, so a
			// change that came from the view is not pushed back into it.
			if (colorMenuRadioButton._syncBackToCollectionView)
			{
				if (colorMenuRadioButton._collectionView != null)
				{
					colorMenuRadioButton._collectionView.MoveCurrentTo(e.NewValue);
				}
			}
		}

		public string ColorMemberPath { get => (string)GetValue(ColorMemberPathProperty); set => SetValue(ColorMemberPathProperty, value); }

		public IValueConverter ColorMemberConverter { get => (IValueConverter)GetValue(ColorMemberConverterProperty); set => SetValue(ColorMemberConverterProperty, value); }

        public ColorMenuRadioButton() => DefaultStyleKey = typeof(ColorMenuRadioButton);

        /// <summary>
        /// True except for the duration of OnCollectionViewCurrentChanged.
        /// </summary>
        private bool _syncBackToCollectionView = true;

		public override void OnApplyTemplate()
		{
			_colorMenuPopup = GetTemplateChild("ColorMenuPopup") as Popup;
			// When the template is re-applied, the previous ColorMenu has its ItemsSource cleared
			// so it stops showing this control's items.
			if (_colorMenu != null)
			{
				_colorMenu.ClearValue(ItemsControl.ItemsSourceProperty);
				_colorMenu.ClearValue(ColorMemberPathProperty);
			}
			_colorMenu = GetTemplateChild("ColorMenu") as ColorMenu;
			if (_colorMenu != null)
			{
				var itemsSourceBinding = new Binding
				{
					Path = new PropertyPath("ItemsSource"),
					Source = this
				};

				// The menu's ItemsSource starts out bound to this control's raw ItemsSource, and
				// the next two bindings make its member path and converter follow this control's
				// properties.
				_colorMenu.SetBinding(ItemsControl.ItemsSourceProperty, itemsSourceBinding);

				var colorMemberBinding = new Binding
				{
					Path = new PropertyPath("ColorMemberPath"),
					Source = this
				};

				_colorMenu.SetBinding(ColorMenu.ColorBrushMemberPathProperty, colorMemberBinding);

				var convertBinding = new Binding
				{
					Path = new PropertyPath("ColorMemberConverter"),
					Source = this
				};

				_colorMenu.SetBinding(ColorMenu.ColorMemberConverterProperty, convertBinding);
				// After binding, the menu holds the raw ItemsSource. Unless that is already the
				// wrapped view, ApplyItemsSource rebuilds the view and assigns it as a local
				// value, which replaces the binding.
				if (_colorMenu.ItemsSource != _collectionView)
				{
					ApplyItemsSource();
				}
			}

			_backgroundEllipse = GetTemplateChild("ActiveBackgroundEllipse") as Ellipse;
			if (_backgroundEllipse != null)
			{
				// With ColorMemberPath "Color", the fill binds to SelectedItem.Color. With no
				// path, the selected item itself must be a Brush or be turned into one by
				// ColorMemberConverter. Path and converter are read only when the template is
				// applied.
				string path = string.IsNullOrWhiteSpace(ColorMemberPath) ? "SelectedItem" : "SelectedItem." + ColorMemberPath;
				var binding = new Binding
				{
					Path = new PropertyPath(path),
					Source = this,
					Converter = ColorMemberConverter
				};
				_backgroundEllipse.SetBinding(Shape.FillProperty, binding);
			}
		}

		protected override void OnToggle()
		{
			// A first click checks the button as RadioButton does. A click while checked opens the
			// popup instead, so clicking never unchecks it.
			if (IsChecked.GetValueOrDefault() && _colorMenuPopup != null)
			{
				_colorMenuPopup.IsOpen = true;
			}
			else
			{
				base.OnToggle();
			}
		}

		private void ApplyItemsSource()
		{
			var itemsSource = ItemsSource;
			// Unhooks the old view so a replaced source no longer writes SelectedItem.
			if (_collectionView != null)
			{
				_collectionView.CurrentChanged -= OnCollectionViewCurrentChanged;
				_collectionView = null;
				_collectionViewSource = null;
			}
			if (itemsSource != null)
			{
				// A supplied ICollectionView is used as is, so its current item is the same object
				// the supplier sees. Any other source gets a private view from a new
				// CollectionViewSource.
				if (itemsSource is ICollectionView collectionView)
				{
					_collectionView = collectionView;
				}
				else
				{
					_collectionViewSource = new CollectionViewSource
					{
						Source = itemsSource
					};
					_collectionView = _collectionViewSource.View;
				}
				_collectionView.CurrentChanged += OnCollectionViewCurrentChanged;
			}

			// Before the template is applied _colorMenu is null, and OnApplyTemplate assigns the
			// view later. A null ItemsSource leaves the menu with a null source.
			if (_colorMenu != null)
			{
				_colorMenu.ItemsSource = _collectionView;
			}
		}

		private void OnCollectionViewCurrentChanged(object sender, object o)
		{
			// Clearing the flag stops OnSelectedItemPropertyChanged from moving the view back to
			// the item it just reported.
			_syncBackToCollectionView = false;
			SelectedItem = _collectionView.CurrentItem;
			_syncBackToCollectionView = true;
		}
	}
}
