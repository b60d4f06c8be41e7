// Stands in for the Pdfium.Net SDK's surface: rectangles, matrices, colours and font descriptions.
using System;
using Patagames.Pdf.Enums;

namespace Patagames.Pdf
{
    /// <summary>A rectangle in PDF space, where top is normally the larger y.</summary>
    public struct FS_RECTF : IEquatable<FS_RECTF>
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public FS_RECTF(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public FS_RECTF(double left, double top, double right, double bottom)
            : this((float)left, (float)top, (float)right, (float)bottom)
        {
        }

        public float Width => right - left;

        public float Height => top - bottom;

        public bool Equals(FS_RECTF other) =>
            left == other.left && top == other.top && right == other.right && bottom == other.bottom;

        public override bool Equals(object obj) => obj is FS_RECTF other && Equals(other);

        public override int GetHashCode() =>
            left.GetHashCode() ^ (top.GetHashCode() << 7) ^ (right.GetHashCode() << 13) ^ (bottom.GetHashCode() << 19);

        public override string ToString() => $"[{left} {bottom} {right} {top}]";
    }

    /// <summary>
    /// An affine matrix [a b c d e f] as in PDF: a point maps to (a*x + c*y + e, b*x + d*y + f).
    /// Appending a matrix applies it after this one; prepending applies it before.
    /// </summary>
    public class FS_MATRIX
    {
        public float a;
        public float b;
        public float c;
        public float d;
        public float e;
        public float f;

        public FS_MATRIX(float a, float b, float c, float d, float e, float f)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        public void Concat(FS_MATRIX m, bool prepended = false)
        {
            if (prepended)
                Set(Multiply(m, this));
            else
                Set(Multiply(this, m));
        }

        public void Translate(float x, float y, bool prepended = false)
        {
            Concat(new FS_MATRIX(1, 0, 0, 1, x, y), prepended);
        }

        public void Rotate(float angle, bool prepended = false)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            Concat(new FS_MATRIX(cos, sin, -sin, cos, 0, 0), prepended);
        }

        /// <summary>Replaces the rectangle by the bounding box of its transformed corners.</summary>
        public void TransformRect(ref FS_RECTF rect)
        {
            float[] xs = new float[4];
            float[] ys = new float[4];
            TransformPoint(rect.left, rect.top, out xs[0], out ys[0]);
            TransformPoint(rect.right, rect.top, out xs[1], out ys[1]);
            TransformPoint(rect.left, rect.bottom, out xs[2], out ys[2]);
            TransformPoint(rect.right, rect.bottom, out xs[3], out ys[3]);
            rect = new FS_RECTF(Min(xs), Max(ys), Max(xs), Min(ys));
        }

        internal void TransformPoint(float x, float y, out float tx, out float ty)
        {
            tx = a * x + c * y + e;
            ty = b * x + d * y + f;
        }

        private static FS_MATRIX Multiply(FS_MATRIX m1, FS_MATRIX m2) =>
            new FS_MATRIX(
                m1.a * m2.a + m1.b * m2.c,
                m1.a * m2.b + m1.b * m2.d,
                m1.c * m2.a + m1.d * m2.c,
                m1.c * m2.b + m1.d * m2.d,
                m1.e * m2.a + m1.f * m2.c + m2.e,
                m1.e * m2.b + m1.f * m2.d + m2.f);

        private void Set(FS_MATRIX m)
        {
            a = m.a; b = m.b; c = m.c; d = m.d; e = m.e; f = m.f;
        }

        private static float Min(float[] v) => Math.Min(Math.Min(v[0], v[1]), Math.Min(v[2], v[3]));

        private static float Max(float[] v) => Math.Max(Math.Max(v[0], v[1]), Math.Max(v[2], v[3]));
    }

    /// <summary>An ARGB colour; the first constructor argument is alpha.</summary>
    public struct FS_COLOR
    {
        public FS_COLOR(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static FS_COLOR White => new FS_COLOR(255, 255, 255, 255);

        public int A { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }

    /// <summary>The description of a system font to be used in a document.</summary>
    public class LOGFONT
    {
        public string lfFaceName;
        public FontCharSet lfCharSet;
        public bool lfItalic;
        public FontWeight lfWeight;
        public byte lfPitchAndFamily;
    }
}
