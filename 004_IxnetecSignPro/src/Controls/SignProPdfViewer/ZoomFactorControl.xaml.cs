/*
 * Lets the user choose a zoom level between MinZoom and MaxZoom with increase and decrease
 * buttons. Zoom is clamped after it is set: its change callback writes it back into range, and
 * changing either bound pulls Zoom inside the new bound. The buttons step by the SmallChange of
 * the Slider element and clamp on their own as well.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixnetec.SignPro.Controls.SignProPdfViewer
{
    public partial class ZoomFactorControl : UserControl
    {
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(double), typeof(ZoomFactorControl), new PropertyMetadata(0d));

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public static readonly DependencyProperty MinZoomProperty =
            DependencyProperty.Register("MinZoom", typeof(double), typeof(ZoomFactorControl), new PropertyMetadata(0d, OnMinZoomPropertyChanged));

        private static void OnMinZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ZoomFactorControl)d;

            double newMinZoom = (double)e.NewValue;
            
            // Raising the minimum above the current zoom lifts the zoom to it; lowering the
            // minimum never moves the zoom.
            if (control.Zoom < newMinZoom)
                control.Zoom = newMinZoom;
        }

        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }
            set { SetValue(MinZoomProperty, value); }
        }

        public static readonly DependencyProperty MaxZoomProperty =
            DependencyProperty.Register("MaxZoom", typeof(double), typeof(ZoomFactorControl), new PropertyMetadata(0d, OnMaxZoomPropertyChanged));

        private static void OnMaxZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ZoomFactorControl)d;

            double newMaxZoom = (double)e.NewValue;

            if (control.Zoom > newMaxZoom)
                control.Zoom = newMaxZoom;
        }

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set { SetValue(MaxZoomProperty, value); }
        }

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(ZoomFactorControl), new PropertyMetadata(0d, OnZoomPropertyChanged));

        private static void OnZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double newValue = (double)e.NewValue;

            // NaN is kept as set, with no clamping.
            if (double.IsNaN(newValue)) 
                return;
            
            var control = (ZoomFactorControl)d;

            // All three properties default to 0, so setting Zoom to 1 before MaxZoom is raised
            // clamps it to 0; set the bounds first.
            if (newValue > control.MaxZoom)
            {
                // When MinZoom exceeds MaxZoom, the minimum wins. Example: with Min 2 and Max 1,
                // Zoom set to 3 becomes 2. The nested callback sees 2 > 1 and sets 2 again, which
                // is no change, so the recursion stops.
                control.Zoom = Math.Max(control.MaxZoom, control.MinZoom);
                return;
            }

            if (newValue < control.MinZoom)
                control.Zoom = control.MinZoom;
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public ZoomFactorControl()
        {
            InitializeComponent();

            IncreaseButton.Click += OnIncreaseButtonClick;
            DecreaseButton.Click += OnDecreaseButtonClick;
        }

        private void OnDecreaseButtonClick(object sender, RoutedEventArgs e)
        {
            // Example: with Zoom 0.6, SmallChange 0.25 and MinZoom 0.5, decrease gives 0.5, not
            // 0.35.
            Zoom = Math.Max(Zoom - Slider.SmallChange, MinZoom);
        }

        private void OnIncreaseButtonClick(object sender, RoutedEventArgs e)
        {
            Zoom = Math.Min(Zoom + Slider.SmallChange, MaxZoom);
        }
    }
}
