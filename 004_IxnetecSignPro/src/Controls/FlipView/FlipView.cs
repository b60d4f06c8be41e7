/*
 * Selector that shows one item at a time and slides between items with a 700 ms animation. Three
 * template ContentControls hold the previous, current and next item, placed one width to the left,
 * at zero and one width to the right. Changing SelectedIndex animates the panel's X translation by
 * a full width. When the slide completes, the translation is reset and the slots are refilled
 * around the new index. Next and Previous routed commands step the index, and on load some setup
 * pages are removed from Items according to application settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ixnetec.SignPro.Views.PageComponents.Fte;

namespace Ixnetec.SignPro.Controls.FlipView
{
	public class FlipView : Selector
	{
		private ContentControl _currentItem;
		private ContentControl _previousItem;
		private ContentControl _nextItem;
		private FrameworkElement _flipViewPanel;
		/// <summary>
		/// Set while a slide runs. Only NextPage reads it.
		/// </summary>
		private bool _isInAnimation;

		public static RoutedUICommand NextCommand;
		public static RoutedUICommand PreviousCommand;

		static FlipView()
		{
			NextCommand = new RoutedUICommand("Next", "Next", typeof(FlipView));
			PreviousCommand = new RoutedUICommand("Previous", "Previous", typeof(FlipView));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FlipView), new FrameworkPropertyMetadata(typeof(FlipView)));
			// The default of -1 means no selection, and the callback starts the slide for each
			// change.
			SelectedIndexProperty.OverrideMetadata(typeof(FlipView), new FrameworkPropertyMetadata(-1, OnSelectedIndexChanged));
		}

		public FlipView()
		{
			// The bindings sit on this control, so the commands work when raised from within it or
			// aimed at it.
			CommandBindings.Add(new CommandBinding(NextCommand, OnNextExecuted, OnNextCanExecute));
			CommandBindings.Add(new CommandBinding(PreviousCommand, OnPreviousExecuted, OnPreviousCanExecute));
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if(Properties.Settings.Default.DisableLicenceSettingsUI)
			{
				// A page that is not among the items (for example, already removed on an earlier
				// load) is skipped.
				Items.Remove(Items.OfType<SelectModeFtePage>().FirstOrDefault());
				Items.Remove(Items.OfType<ModeSelectionReviewFtePage>().FirstOrDefault());
			}

			if(Properties.Settings.Default.DisableDocumentsSaveLocationSettingUI)
			{
				Items.Remove(Items.OfType<SelectLibraryFtePage>().FirstOrDefault());
			}

			if(Properties.Settings.Default.DisableSigningCertificateSettingsUI)
			{
				Items.Remove(Items.OfType<CreateCertificateFtePage>().FirstOrDefault());
			}

			// After any removals, the slots are filled for the selected index. With no selection
			// they are left as they are.
			if(SelectedIndex > -1)
			{
				RefreshViewPort(SelectedIndex);
			}
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Slot offsets depend on ActualWidth, so they are recomputed on every resize.
			RefreshViewPort(SelectedIndex);
		}

		private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as FlipView)?.OnSelectedIndexChanged(e);
		}

		private void OnSelectedIndexChanged(DependencyPropertyChangedEventArgs e)
		{
			// Index changes made before the template parts exist start no slide, and OnLoaded
			// fills the slots later.
			if(!EnsureTemplateParts())
			{
				return;
			}
			
			// Moving forward (for example 2→3) slides the panel left by ActualWidth, bringing the
			// next slot at +ActualWidth into view. Moving back slides right to reveal the previous
			// slot. An out-of-range index, including -1, starts no slide.
			if((int)e.NewValue >= 0 && (int)e.NewValue < Items.Count)
			{
				double changeDelta = (int)e.OldValue < (int)e.NewValue ? -ActualWidth : ActualWidth;
				RunSlideAnimation(changeDelta);
			}
		}

		private void OnPreviousCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Previous is available at any index above 0.
			e.CanExecute = SelectedIndex > 0;
		}

		private void OnPreviousExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SelectedIndex = SelectedIndex - 1;
		}

		private void OnNextCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Next is available below the last index. With no items, -1 < -1 is false, so it is
			// disabled.
			e.CanExecute = SelectedIndex < Items.Count - 1;
		}

		private void OnNextExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SelectedIndex = SelectedIndex + 1;
		}

		private void OnStoryOnCompleted(object s, EventArgs e)
		{
			// Neighbor slots are disabled between slides so that only the visible item takes
			// input. RefreshViewPort then resets the translation and refills the slots, so the
			// shown item stays the same while the panel snaps back to zero.
			_nextItem.IsEnabled = false;
			_previousItem.IsEnabled = false;
			_currentItem.IsEnabled = true;
			RefreshViewPort(SelectedIndex);
			_isInAnimation = false;
		}

		private void RefreshViewPort(int selectedIndex)
		{
			if(!EnsureTemplateParts())
			{
				return;
			}

			// At width 800 the previous slot sits at -800 and the next at 800, matching the ±800
			// offset a slide ends at.
			Canvas.SetLeft(_previousItem, -ActualWidth);
			Canvas.SetLeft(_nextItem, ActualWidth);

			// A fresh transform puts the panel back at offset 0, discarding the offset the
			// finished slide left on the old one.
			_flipViewPanel.RenderTransform = new TranslateTransform();

			// An out-of-range neighbor gives null content, so at the first item the previous slot
			// is empty.
			object current = GetItemAt(selectedIndex);
			object next = GetItemAt(selectedIndex + 1);
			object previous = GetItemAt(selectedIndex - 1);

			_currentItem.Content = current;
			_nextItem.Content = next;
			_previousItem.Content = previous;
		}

		private void RunSlideAnimation(double toValue, double fromValue = 0)
		{
			// The animated path targets TranslateTransform.X, so any other transform is replaced
			// first.
			if(!(_flipViewPanel.RenderTransform is TranslateTransform))
			{
				_flipViewPanel.RenderTransform = new TranslateTransform();
			}

			_isInAnimation = true;
			// Each slide gets a new storyboard with its own Completed handler.
			Storyboard storyboard = GetStoryboardAnimation(_flipViewPanel, toValue, fromValue);
			storyboard.Completed += OnStoryOnCompleted;
			// All three slots are enabled while content moves across the view.
			_nextItem.IsEnabled = true;
			_previousItem.IsEnabled = true;
			_currentItem.IsEnabled = true;

			storyboard.Begin();
		}

		private object GetItemAt(int index)
		{
			if (index < 0 || index >= Items.Count) return null;
			return Items[index];
		}

		private bool EnsureTemplateParts()
		{
			return _currentItem != null && _nextItem != null && _previousItem != null && _flipViewPanel != null;
		}

		private Storyboard GetStoryboardAnimation(DependencyObject target, double stepTo, double sterFrom)
		{
			Storyboard storyboard = new Storyboard();
			DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();

			// The two key frames run from fromValue (0 unless given) at 0 ms to toValue at 700 ms,
			// eased in and out with a quartic curve.
			EasingDoubleKeyFrame keyFrame = new EasingDoubleKeyFrame
			{
				EasingFunction = new QuarticEase() { EasingMode = EasingMode.EaseInOut },
				Value = sterFrom,
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))
			};

			EasingDoubleKeyFrame keyFrame2 = new EasingDoubleKeyFrame
			{
				EasingFunction = new QuarticEase() { EasingMode = EasingMode.EaseInOut },
				Value = stepTo,
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(700))
			};

			animation.KeyFrames.Add(keyFrame);
			animation.KeyFrames.Add(keyFrame2);

			Storyboard.SetTarget(animation, target);
			Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
			storyboard.Children.Add(animation);
			return storyboard;
		}

		public void NextPage()
		{
			// Calls made during a slide are dropped, so rapid repeated calls advance at most one
			// item per animation.
			if(!_isInAnimation)
			{
				SelectedIndex += 1;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_previousItem = GetTemplateChild("PreviousItem") as ContentControl;
			_nextItem = GetTemplateChild("NextItem") as ContentControl;
			_currentItem = GetTemplateChild("CurrentItem") as ContentControl;
			_flipViewPanel = GetTemplateChild("FlipViewPanel") as FrameworkElement;
			Loaded += OnLoaded;
			SizeChanged += OnSizeChanged;
		}
	}
}
