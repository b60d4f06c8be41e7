/*
 * Draws the line under the tab strip as two Line parts at half height, with a gap beneath the
 * selected tab of the bound TabNavigation. CalculatePaths runs on the separator's own size changes
 * and on every LayoutUpdated of that control, and reads the gap from
 * GetSelectedItemBottomEdgePoints. The property callback moves the LayoutUpdated subscription from
 * an old control to a new one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace Ixnetec.SignPro.Controls.TabNavigation
{
    public class TabNavigationSeparator : Control
    {
        private Line _partOneLine;
        private Line _partTwoLine;

        public static readonly DependencyProperty TabNavigationControlProperty =
            DependencyProperty.Register("TabNavigationControl", typeof(TabNavigation),
                typeof(TabNavigationSeparator), 
                new PropertyMetadata(null, OnItemContainerGeneratorProviderPropertyChanged));

        public TabNavigationSeparator()
        {
            DefaultStyleKey = typeof(TabNavigationSeparator);
            
            SizeChanged += OnSizeChanged;
        }

        public TabNavigation TabNavigationControl
        {
            get => (TabNavigation) GetValue(TabNavigationControlProperty);
            set => SetValue(TabNavigationControlProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _partOneLine = GetTemplateChild("PartOne") as Line;
            _partTwoLine = GetTemplateChild("PartTwo") as Line;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculatePaths();
        }

        private static void OnItemContainerGeneratorProviderPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var tabNavigationSeparator = (TabNavigationSeparator) sender;

            // Detaching from the previous control stops a replaced TabNavigation from still
            // driving this separator.
            if (e.OldValue is Selector oldSelector)
            {
                oldSelector.LayoutUpdated -= tabNavigationSeparator.OnTabNavigationControlLayoutUpdated;
            }

            if (e.NewValue is Selector newSelector)
            {
                newSelector.LayoutUpdated += tabNavigationSeparator.OnTabNavigationControlLayoutUpdated;
            }
        }

        /// <summary>
        /// LayoutUpdated is raised after any layout pass, so this recalculation runs often and
        /// depends on the change check in CalculatePaths.
        /// </summary>
        private void OnTabNavigationControlLayoutUpdated(object sender, EventArgs e)
        {
            CalculatePaths();
        }

        private void CalculatePaths()
        {
            var selectedTabsItemBottomEdgePoints
                = TabNavigationControl?.GetSelectedItemBottomEdgePoints(this);

            const double epsilon = 0.001d;
            
            if (_partOneLine == null || _partTwoLine == null)
            {
                return;
            }

            // With no control or a (0, 0) span, part one spans the full width and part two
            // collapses to a point at the left.
            if (selectedTabsItemBottomEdgePoints == null ||
                (Math.Abs(selectedTabsItemBottomEdgePoints.Value.startPoint) < epsilon &&
                 Math.Abs(selectedTabsItemBottomEdgePoints.Value.endPoint) < epsilon))
            {
                _partOneLine.X1 = 0;
                _partOneLine.Y1 = ActualHeight / 2;
                _partOneLine.X2 = ActualWidth;
                _partOneLine.Y2 = ActualHeight / 2;

                _partTwoLine.X1 = 0;
                _partTwoLine.Y1 = ActualHeight / 2;
                _partTwoLine.X2 = 0;
                _partTwoLine.Y2 = ActualHeight / 2;

                return;
            }

            var topLeftPoint = selectedTabsItemBottomEdgePoints.Value.startPoint;
            var bottomRightPoint = selectedTabsItemBottomEdgePoints.Value.endPoint;

            // The lines are rewritten only when an end has moved by more than 0.001. For a tab
            // bottom spanning 120 to 220 in a separator 600 wide, part one runs from 0 to 120 and
            // part two from 219 to 600.
            if (Math.Abs(_partOneLine.X2 - topLeftPoint) > epsilon ||
                Math.Abs(_partTwoLine.X1 - (bottomRightPoint - 1)) > epsilon ||
                Math.Abs(_partTwoLine.X2 - ActualWidth) > epsilon)
            {
                _partOneLine.X1 = 0;
                _partOneLine.Y1 = ActualHeight / 2;
                _partOneLine.X2 = topLeftPoint;
                _partOneLine.Y2 = ActualHeight / 2;

                _partTwoLine.X1 = bottomRightPoint - 1;
                _partTwoLine.Y1 = ActualHeight / 2;
                _partTwoLine.X2 = ActualWidth;
                _partTwoLine.Y2 = ActualHeight / 2;
            }
        }
    }
}
