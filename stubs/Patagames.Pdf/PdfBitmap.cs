// Stands in for the Pdfium.Net SDK's surface: a 32-bit BGRA pixel buffer that pages render into.
using System;
using System.Runtime.InteropServices;

namespace Patagames.Pdf.Net
{
    public class PdfBitmap : IDisposable
    {
        /// <summary>A width x height buffer, 4 bytes a pixel (B, G, R, A), cleared to zero; reserved has no effect.</summary>
        public PdfBitmap(int width, int height, bool useAlphaChannel, bool reserved)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height));
            Width = width;
            Height = height;
            Stride = width * 4;
            Buffer = Marshal.AllocHGlobal(Stride * height);
            Marshal.Copy(new byte[Stride * height], 0, Buffer, Stride * height);
        }

        public int Width { get; }

        public int Height { get; }

        public int Stride { get; }

        public IntPtr Buffer { get; private set; }

        public void FillRect(int left, int top, int width, int height, FS_COLOR color)
        {
            int x0 = Math.Max(0, left), y0 = Math.Max(0, top);
            int x1 = Math.Min(Width, left + width), y1 = Math.Min(Height, top + height);
            if (x1 <= x0 || y1 <= y0 || Buffer == IntPtr.Zero)
                return;
            var row = new byte[(x1 - x0) * 4];
            for (int i = 0; i < row.Length; i += 4)
            {
                row[i] = (byte)color.B;
                row[i + 1] = (byte)color.G;
                row[i + 2] = (byte)color.R;
                row[i + 3] = (byte)color.A;
            }
            for (int y = y0; y < y1; y++)
                Marshal.Copy(row, 0, Buffer + y * Stride + x0 * 4, row.Length);
        }

        public void Dispose()
        {
            if (Buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Buffer);
                Buffer = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~PdfBitmap()
        {
            if (Buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(Buffer);
        }
    }
}
