/*
 * Casts a PDF object to T on an exact type match, resolves an indirect reference to its target
 * before converting, and otherwise returns null.
 */
using Patagames.Pdf.Net.BasicTypes;

namespace Ixnetec.IDML
{
    internal static class PdfiumExtensions
    {
        public static T TryAs<T>(this PdfTypeBase self) where T : PdfTypeBase
        {
            if (typeof(T) == self.GetType())
                return (T)self;
            else if (self is PdfTypeIndirect)
                return ((PdfTypeIndirect)self).Direct.As<T>(true);
            else
                return null;
        }
    }
}
