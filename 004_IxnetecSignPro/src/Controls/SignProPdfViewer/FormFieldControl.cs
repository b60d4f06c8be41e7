/*
 * A movable, resizable overlay for one form field, positioned on a Canvas through the Canvas.Left
 * and Canvas.Top attached properties. While IsActivated is true, the template's Thumbs feed
 * OnThumbDragDelta, which resizes or moves the field inside PageRect and keeps it at least
 * MinWidth and MinHeight times ScaleFactor; IsInHighlightMode suspends that wiring. Keyboard moves
 * come in through Move, a right-click opens the template's popup, and finished drags, moves and
 * the delete button all raise FieldChanged. Validation errors from INotifyDataErrorInfo sources
 * are shown as the control's tooltip.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Ixnetec.SignPro.Helpers;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public class FormFieldControl : Control
    {
	    /// <summary>
	    /// Set on the first OpenContextMenu so the Opened handler is attached only once; that
	    /// handler then detaches itself, so PopupOnOpened's rebinding runs on the first opening
	    /// only.
	    /// </summary>
	    private bool _firstOpen;
	    private Popup _popup;
	    private Button _deleteButton;
	    public static readonly DependencyProperty ScaleFactorProperty;

	    public static readonly DependencyProperty PageRectProperty;

	    private DependencyObject _popupContentRoot;

	    public static readonly DependencyProperty IsActivatedProperty;

	    public static readonly DependencyProperty IsInHighlightModeProperty;

	    public static readonly DependencyProperty IsFormAccessibleProperty;

		public virtual void OnLoad(object sender, RoutedEventArgs e)
	    {
		    // Passing true for handledEventsToo lets this control see validation errors even after
		    // a descendant has marked them handled; OnUnload removes the same handler.
		    AddHandler(Validation.ErrorEvent, new RoutedEventHandler(OnValidationError), true);
	    }

	    public virtual void OnUnload(object sender, RoutedEventArgs e)
	    {
		    RemoveHandler(Validation.ErrorEvent, new RoutedEventHandler(OnValidationError));
	    }

	    public void OnValidationError(object sender, RoutedEventArgs e)
	    {
		    var args = e as ValidationErrorEventArgs;
		    // Only errors reported through INotifyDataErrorInfo are handled; other validation
		    // rules leave the tooltip untouched.
		    if (args?.Error.RuleInError is NotifyDataErrorValidationRule)
		    {
			    if (args.Error.BindingInError is BindingExpression bindingExpression &&
			        bindingExpression.DataItem is INotifyDataErrorInfo item)
			    {
				    // GetErrors(null) asks for entity-level errors, and the tooltip is cleared
				    // once the item reports no errors.
				    ToolTip = item.HasErrors ? item.GetErrors(null) : null;
			    }
		    }
	    }

	    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
	    {
	    }

	    public event EventHandler FieldChanged;

	    protected virtual void OnFieldChanged()
	    {
		    FieldChanged?.Invoke(this, EventArgs.Empty);
	    }

	    /// <summary>
	    /// Reads and writes the field's bounds as one Rect, taking the origin from the Canvas
	    /// attached properties, so the control is expected to sit on a Canvas.
	    /// </summary>
	    internal Rect Position
	    {
		    get => new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);
		    set
		    {
			    Canvas.SetLeft(this, value.Left);
			    Canvas.SetTop(this, value.Top);

			    Width = value.Width;
			    Height = value.Height;
		    }
	    }

	    public double ScaleFactor
	    {
		    get => (double) GetValue(ScaleFactorProperty);
		    set => SetValue(ScaleFactorProperty, value);
	    }

	    public Rect PageRect
	    {
		    get => (Rect) GetValue(PageRectProperty);
		    set => SetValue(PageRectProperty, value);
	    }

	    private static void OnIsActivatedPropertyChanged(DependencyObject d,
		    DependencyPropertyChangedEventArgs e)
	    {
		    var owner = (FormFieldControl) d;

		    if ((bool) e.NewValue)
		    {
			    owner.ActivateMoveResize();
		    }
		    else
		    {
			    owner.DeactivateMoveResize();
		    }
	    }

	    public bool IsActivated
	    {
		    get => (bool) GetValue(IsActivatedProperty);
		    set => SetValue(IsActivatedProperty, value);
	    }

	    private static void IsInHighlightModePropertyChanged(DependencyObject d,
		    DependencyPropertyChangedEventArgs e)
	    {
		    var owner = (FormFieldControl) d;

		    if ((bool) e.NewValue)
		    {
			    owner.DeactivateMoveResize();
		    }
		    else
		    {
			    // Deactivating first detaches any handlers still attached, so the reactivation
			    // below does not subscribe each Thumb twice.
			    owner.DeactivateMoveResize();

			    if (owner.IsActivated)
			    {
				    owner.ActivateMoveResize();
			    }
		    }
	    }

	    public bool IsInHighlightMode
	    {
		    get => (bool) GetValue(IsInHighlightModeProperty);
		    set => SetValue(IsInHighlightModeProperty, value);
	    }

	    private static void IsFormAccessiblePropertyChanged(DependencyObject dependencyObject,
		    DependencyPropertyChangedEventArgs arguments)
	    {
		    var owner = (FormFieldControl) dependencyObject;

		    // IsEnabled follows the value while IsHitTestVisible takes its opposite.
		    if (arguments.NewValue is bool isFormAccessible)
		    {
			    owner.IsHitTestVisible = !isFormAccessible;
			    owner.IsEnabled = isFormAccessible;
		    }
	    }

	    public bool IsFormAccessible
	    {
		    get => (bool) GetValue(IsFormAccessibleProperty);
		    set => SetValue(IsFormAccessibleProperty, value);
	    }

	    static FormFieldControl()
	    {
		    // PropertyMetadata() leaves ScaleFactor at 0, in which case the minimum-size caps in
		    // OnThumbDragDelta become the current Width and Height, so a field can shrink to zero.
		    ScaleFactorProperty = DependencyProperty.Register("ScaleFactor", typeof(double), typeof(FormFieldControl), new PropertyMetadata());
		    PageRectProperty = DependencyProperty.Register("PageRect", typeof(Rect), typeof(FormFieldControl), new PropertyMetadata(default(Rect)));
		    IsActivatedProperty = DependencyProperty.Register("IsActivated", typeof(bool), typeof(FormFieldControl),
			    new PropertyMetadata(false, OnIsActivatedPropertyChanged));
		    IsInHighlightModeProperty = DependencyProperty.Register("IsInHighlightMode", typeof(bool), typeof(FormFieldControl),
			    new PropertyMetadata(false, IsInHighlightModePropertyChanged));
		    // The callback runs only when the value changes, so with the default false neither
		    // IsHitTestVisible nor IsEnabled is touched until IsFormAccessible is first set to
		    // true.
		    IsFormAccessibleProperty = DependencyProperty.Register("IsFormAccessible", typeof(bool), typeof(FormFieldControl),
			    new PropertyMetadata(false, IsFormAccessiblePropertyChanged));
		    DefaultStyleKeyProperty.OverrideMetadata(typeof(FormFieldControl),
			    new FrameworkPropertyMetadata(typeof(FormFieldControl)));
	    }

	    public FormFieldControl()
	    {
		    Loaded += OnLoad;
		    Unloaded += OnUnload;

		    // The control takes no keyboard focus; arrow-key moves arrive through Move, which
		    // receives the key event from its caller.
		    Focusable = false;
	    }

	    public override void OnApplyTemplate()
	    {
		    base.OnApplyTemplate();

		    // Thumbs exist only after the template is applied, so an IsActivated set earlier found
		    // nothing to wire and is honoured here.
		    if (IsActivated)
		    {
			    ActivateMoveResize();
		    }

		    _popup = GetTemplateChild("ContextMenuPopup") as Popup;

		    if (_deleteButton != null)
		    {
			    _deleteButton.Click -= OnDeleteButtonClick;
		    }

		    _deleteButton = GetTemplateChild("DeleteButton") as Button;

		    if (_deleteButton != null)
		    {
			    _deleteButton.Click += OnDeleteButtonClick;
		    }

			_popupContentRoot = GetTemplateChild("PopupContentRoot");
	    }

	    /// <summary>
	    /// Shifts the field by moveDistance for the four arrow keys and marks only those keys as
	    /// handled; any other key leaves the position unchanged. FieldChanged is raised after the
	    /// switch.
	    /// </summary>
	    public void Move(KeyEventArgs e, double moveDistance)
	    {
		    var isHandled = true;
			
		    switch (e.Key)
		    {
			    case Key.Down:
				    Canvas.SetTop(this, Canvas.GetTop(this) + moveDistance);
					break;

			    case Key.Up:
				    Canvas.SetTop(this, Canvas.GetTop(this) - moveDistance);
					break;

			    case Key.Left:
				    Canvas.SetLeft(this, Canvas.GetLeft(this) - moveDistance);
					break;

			    case Key.Right:
				    Canvas.SetLeft(this, Canvas.GetLeft(this) + moveDistance);
					break;

			    default:
					isHandled = false;
				    break;
		    }

			e.Handled = isHandled;

			OnFieldChanged();
		}

		private void ActivateMoveResize()
		{
			foreach (Thumb thumb in this.FindVisualChildren<Thumb>())
			{
				thumb.DragStarted += OnThumbDragStarted;
				thumb.DragCompleted += OnThumbDragCompleted;
				thumb.DragDelta += OnThumbDragDelta;
			}
		}

		private void DeactivateMoveResize()
		{
			foreach (Thumb thumb in this.FindVisualChildren<Thumb>())
			{
				thumb.DragStarted -= OnThumbDragStarted;
				thumb.DragCompleted -= OnThumbDragCompleted;
				thumb.DragDelta -= OnThumbDragDelta;
			}
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			// A right-click opens the context popup except in highlight mode.
			if (e.ChangedButton == MouseButton.Right && !IsInHighlightMode)
			{
				OpenContextMenu();
			}
		}

		private void OnThumbDragStarted(object sender, DragStartedEventArgs e)
		{

		}

		/// <summary>
		/// A Thumb's alignment tells which edge it drags: Top or Bottom changes the height, Left or
		/// Right changes the width, and a Thumb stretched both ways moves the whole field.
		/// Afterwards the bounds are clipped to PageRect.
		/// </summary>
		protected virtual void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			var thumb = sender as Thumb;

			if (thumb != null)
			{
				// update top/height

				var verticalChange = e.VerticalChange;

				switch (thumb.VerticalAlignment)
				{
					case VerticalAlignment.Top:
						// Caps the shrink so the height stays at least MinHeight * ScaleFactor:
						// with Height 100, MinHeight 20 and ScaleFactor 2 the cap is 60, so
						// dragging the top edge down by 80 moves the top by 60 and leaves a height
						// of 40; dragging it up gives a negative change that grows the field.
						verticalChange = Math.Min(verticalChange, Height - MinHeight * ScaleFactor);

						Canvas.SetTop(this, Canvas.GetTop(this) + verticalChange);
						Height -= verticalChange;
						break;

					case VerticalAlignment.Bottom:
						// The bottom edge works with the opposite sign, so the change is negated:
						// dragging down by 30 gives -30 and grows the height by 30, while dragging
						// up by 80 on the field above is capped at 60.
						verticalChange = Math.Min(-verticalChange, Height - MinHeight * ScaleFactor);

						Height -= verticalChange;
						break;

					default:
						break;
				}



				// update left/width

				var horizontalChange = e.HorizontalChange;

				switch (thumb.HorizontalAlignment)
				{
					case HorizontalAlignment.Left:
						horizontalChange =
							Math.Min(horizontalChange, Width - MinWidth * ScaleFactor);

						Canvas.SetLeft(this, Canvas.GetLeft(this) + horizontalChange);
						Width -= horizontalChange;
						break;

					case HorizontalAlignment.Right:
						horizontalChange = Math.Min(-horizontalChange, Width - MinWidth * ScaleFactor);

						Width -= horizontalChange;
						break;
				}

				var position = Position;

				// Intersect turns position into Rect.Empty when the field lies wholly outside the
				// page; in that case the bounds stay as they were after the resize.
				position.Intersect(PageRect);

				if (position != Rect.Empty)
				{
					Position = position;
				}

				// Stretched Thumbs matched neither switch above, so only this move applies to
				// them.
				if (thumb.HorizontalAlignment == HorizontalAlignment.Stretch &&
					thumb.VerticalAlignment == VerticalAlignment.Stretch)
				{
					var rect = Position;

					// Clamps the new left edge so the field stays on the page: with PageRect X
					// from 0 to 500, a field at X 450 with width 40 dragged right by 30 gets
					// min(480, min(500, 520) - 40) = 460, so its right edge stops at 500; Math.Max
					// keeps it from passing the page's left edge.
					var x = Math.Max(PageRect.X, Math.Min(rect.X + e.HorizontalChange,
						Math.Min(PageRect.Right, rect.Right + e.HorizontalChange) - rect.Width));

					var y = Math.Max(PageRect.Y, Math.Min(rect.Y + e.VerticalChange,
						Math.Min(PageRect.Bottom, rect.Bottom + e.VerticalChange) - rect.Height));

					Position = new Rect(x, y, rect.Width, rect.Height);
				}
			}
		}

		private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			// FieldChanged is raised once per drag, when the drag completes, not on each delta.
			OnFieldChanged();
		}

		private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
		{
			// Only raises FieldChanged; the control does not remove itself here.
			OnFieldChanged();
		}

	    public void OpenContextMenu()
	    {
		    if (_popup != null)
		    {
			    if (!_firstOpen)
			    {
				    _firstOpen = true;
				    _popup.Opened += PopupOnOpened;
			    }
			    _popup.IsOpen = true;
		    }
	    }

	    private void PopupOnOpened(object sender, EventArgs e)
	    {
		    _popup.Opened -= PopupOnOpened;

		    foreach (var textBox in _popupContentRoot.FindVisualChildren<TextBox>())
		    {
			    var bindingExpression = BindingOperations.GetBinding(textBox, TextBox.TextProperty);

			    if (bindingExpression != null)
			    {
				    // Clearing the binding and setting it again builds a new binding expression,
				    // which reads the source value afresh when the popup first shows.
				    BindingOperations.ClearBinding(textBox, TextBox.TextProperty);
				    BindingOperations.SetBinding(textBox, TextBox.TextProperty, bindingExpression);
				}
		    }

			foreach (var comboBox in _popupContentRoot.FindVisualChildren<ComboBox>())
			{
				var bindingExpression = BindingOperations.GetBinding(comboBox, ComboBox.TextProperty);

				if (bindingExpression != null)
				{
					BindingOperations.ClearBinding(comboBox, ComboBox.TextProperty);
					BindingOperations.SetBinding(comboBox, ComboBox.TextProperty, bindingExpression);
				}
			}
		}
    }
}
