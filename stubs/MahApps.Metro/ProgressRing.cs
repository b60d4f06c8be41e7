// Stands in for MahApps.Metro's ProgressRing: an arc that turns while it is visible.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Draws a single arc itself rather than through a control template, and has no IsActive
    /// property, which in MahApps.Metro starts and stops the ring.
    /// </summary>
    public class ProgressRing : Control
    {
        private readonly RotateTransform _rotation = new RotateTransform();

        public ProgressRing()
        {
            RenderTransform = _rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
            IsVisibleChanged += (sender, e) => _rotation.BeginAnimation(RotateTransform.AngleProperty, IsVisible
                ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever }
                : null);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var radius = Math.Min(ActualWidth, ActualHeight) / 2 - 2;
            if (radius <= 0)
                return;

            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var arc = new StreamGeometry();
            using (var context = arc.Open())
            {
                context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                context.ArcTo(new Point(center.X - radius, center.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise, true, false);
            }
            drawingContext.DrawGeometry(null, new Pen(Foreground, 4), arc);
        }
    }
}
