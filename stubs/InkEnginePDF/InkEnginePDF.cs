// Stands in for the native ink renderer CytaDex.Interop.InkEnginePDF: a plain renderer that draws
// each stroke as a stroked PDF path and hands the content to the caller's ICallback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CytaDex.Interop
{
    public class InkEnginePDF : IDisposable
    {
        private readonly AxisScale _xAxis;
        private readonly AxisScale _yAxis;
        private readonly ICallback _callback;

        public InkEnginePDF(AxisScale xAxis, AxisScale yAxis, ushort maxPressure, ICallback callback)
        {
            _xAxis = xAxis ?? throw new ArgumentNullException(nameof(xAxis));
            _yAxis = yAxis ?? throw new ArgumentNullException(nameof(yAxis));
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        /// <summary>
        /// Draws the strokes so that their bounds start at (left, bottom); a width or height above 0
        /// scales them to fit it, 0 keeps their size. Each stroke is one path, drawn in the colour with
        /// the ink width; pressure does not vary the width here.
        /// </summary>
        public void drawStrokes(float left, float bottom, float width, float height, IEnumerable<PenData> penData, Color color, float inkWidth)
        {
            List<PenData> points = penData?.ToList() ?? new List<PenData>();
            if (points.Count == 0)
                return;

            double minX = points.Min(p => _xAxis.ToPoints(p.x)), maxX = points.Max(p => _xAxis.ToPoints(p.x));
            double minY = points.Min(p => _yAxis.ToPoints(p.y)), maxY = points.Max(p => _yAxis.ToPoints(p.y));
            double scaleX = width > 0 && maxX > minX ? width / (maxX - minX) : 1;
            double scaleY = height > 0 && maxY > minY ? height / (maxY - minY) : 1;

            foreach (IGrouping<ushort, PenData> stroke in points.GroupBy(p => p.stroke))
            {
                var content = new StringBuilder();
                content.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} RG\n", color.r, color.g, color.b));
                content.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.###} w\n1 J\n1 j\n", inkWidth));
                bool first = true;
                foreach (PenData point in stroke)
                {
                    double x = left + (_xAxis.ToPoints(point.x) - minX) * scaleX;
                    double y = bottom + (_yAxis.ToPoints(point.y) - minY) * scaleY;
                    content.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2}\n", x, y, first ? "m" : "l"));
                    first = false;
                }
                if (stroke.Count() == 1)
                    content.Append(string.Format(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} l\n", left + (_xAxis.ToPoints(stroke.First().x) - minX) * scaleX, bottom + (_yAxis.ToPoints(stroke.First().y) - minY) * scaleY));
                content.Append("S\n");
                _callback.addStroke(content.ToString());
            }
        }

        public void Dispose()
        {
        }

        /// <summary>Receives what the renderer draws.</summary>
        public interface ICallback
        {
            /// <summary>Adds the content-stream operators of one stroke.</summary>
            void addStroke(string stroke);
        }

        /// <summary>How pen units on one axis map to points: resolution units per inch.</summary>
        public class AxisScale
        {
            public enum Units
            {
                Pt
            }

            private readonly double _resolution;
            private readonly bool _inverted;

            public AxisScale(Units units, double resolution, bool inverted)
            {
                if (resolution <= 0)
                    throw new ArgumentOutOfRangeException(nameof(resolution));
                _resolution = resolution;
                _inverted = inverted;
            }

            internal double ToPoints(ushort value) => (_inverted ? -value : value) * 72.0 / _resolution;
        }

        /// <summary>One pen point: position, pressure and the stroke it belongs to.</summary>
        public struct PenData
        {
            public ushort x;
            public ushort y;
            public ushort p;
            public ushort stroke;

            public PenData(ushort x, ushort y, ushort p, ushort stroke)
            {
                this.x = x;
                this.y = y;
                this.p = p;
                this.stroke = stroke;
            }
        }

        /// <summary>An RGB colour, each part from 0 to 1.</summary>
        public struct Color
        {
            public float r;
            public float g;
            public float b;

            public Color(float r, float g, float b)
            {
                this.r = r;
                this.g = g;
                this.b = b;
            }
        }
    }
}
