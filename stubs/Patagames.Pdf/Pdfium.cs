// Stands in for the Pdfium.Net SDK's surface: the flat functions its callers use, working on handles.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Patagames.Pdf.Net;

namespace Patagames.Pdf
{
    public static class Pdfium
    {
        /// <summary>The size in points of a page as shown (width and height swap on a quarter turn).</summary>
        public static bool FPDF_GetPageSizeByIndex(IntPtr document, int page_index, out double width, out double height)
        {
            width = 0;
            height = 0;
            if (!(HandleTable.Find(document) is PdfDocument doc) || page_index < 0 || page_index >= doc.Pages.Count)
                return false;
            PdfPage.GetSize(doc.Pages.GetPageDictionary(page_index), out float w, out float h);
            width = w;
            height = h;
            return true;
        }

        /// <summary>Names the font that the form filler uses for text its own fonts cannot show.</summary>
        public static void FPDFDOC_SetSubstitutionFont(IntPtr document, IntPtr font)
        {
            if (HandleTable.Find(document) is PdfDocument doc)
                doc.SubstitutionFont = HandleTable.Find(font) as PdfSharp.Pdf.PdfDictionary;
        }

        /// <summary>Marks an object so that an incremental save writes it even when its content is unchanged.</summary>
        public static void FPDFOBJ_SetIsModified(IntPtr obj, bool isModified)
        {
            if (HandleTable.Find(obj) is PdfSharp.Pdf.PdfObject pdfObject)
                ObjectWriter.SetForced(pdfObject, isModified);
        }
    }

    /// <summary>Hands out stable handles for managed objects, so that handle-based calls find them again.</summary>
    internal static class HandleTable
    {
        private static readonly ConditionalWeakTable<object, object> Ids = new ConditionalWeakTable<object, object>();
        private static readonly Dictionary<long, WeakReference> Objects = new Dictionary<long, WeakReference>();
        private static long _next = 0x10000;

        public static IntPtr Get(object o)
        {
            if (o == null)
                return IntPtr.Zero;
            lock (Objects)
            {
                if (!Ids.TryGetValue(o, out object id))
                {
                    id = ++_next;
                    Ids.Add(o, id);
                    Objects[(long)id] = new WeakReference(o);
                }
                return new IntPtr((long)id);
            }
        }

        public static object Find(IntPtr handle)
        {
            lock (Objects)
            {
                return Objects.TryGetValue(handle.ToInt64(), out WeakReference reference) ? reference.Target : null;
            }
        }
    }
}
