/*
 * Adds a diagonal text watermark annotation to the pages of a Pdfium document. The LCID selects
 * the character set of an italic Code2000 Windows font, and pages that already carry a Watermark
 * annotation are skipped. Every other page gets a new font, a size-80 translucent text object and
 * a PdfWatermarkAnnotation whose alignment follows the page rotation, and each processed page is
 * disposed once its annotation is added.
 */
using System;
using System.Linq;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;
using Ixnetec.SignPro.Services.Extensions;

namespace Ixnetec.SignPro.Services.Watermark
{
    public class PdfiumWatermarker : IPdfWatermarker<PdfDocument>
    {
        #region Implementation of IPdfWatermarker

        /// <summary>
        /// Applies a watermark string to each page of the Pdfium document.
        /// </summary>
        /// <param name="document">The Pdfium document.</param>
        /// <param name="watermarkString">Text string to use as the watermark.</param>
        /// <param name="lcid">The LCID of the watermark.</param>
        /// <returns>
        /// boolean value indicating whether the requested watermark string could be added.
        /// </returns>
        public bool AddWatermark(PdfDocument document, string watermarkString, int lcid)
        {
            FontCharSet charset;
            // Any LCID not listed, such as 1033, falls back to ANSI.
            switch (lcid)
            {
                case 1032:	// el-gr, 
                    charset = FontCharSet.GREEK;
                    break;
                case 1055:	// tr-tr, 
                    charset = FontCharSet.TURKISH;
                    break;
                case 1049:	// ru-ru, 
                    charset = FontCharSet.RUSSIAN;
                    break;
                case 1042:	// ko-kr, 
                    charset = FontCharSet.HANGUL;
                    break;
                case 1041:	// ja-jp,
                    charset = FontCharSet.SHIFTJIS;
                    break;
                case 2052:	// zh-cn ,
                    charset = FontCharSet.GB2312;
                    break;
                case 1028:	// zh-tw, 
                    charset = FontCharSet.CHINESEBIG5;
                    break;
                default:
                    charset = FontCharSet.ANSI;
                    break;
            }

            var watermarked = true;
            // The first FS_COLOR argument is alpha, so this is black at 30 of 255 opacity.
            var fillColor = new FS_COLOR(30, 0, 0, 0);
            const int fontSize = 80;
            foreach (var page in document.Pages)
			{

                // Annotations whose Subtype is missing or not a name fail the comparison and do
                // not count as a watermark.
                if (page.Annots != null && page.Annots.Any(x => x.Dictionary["Subtype"]?.TryAs<PdfTypeName>()?.Value == "Watermark"))
                {
                    watermarked = true;
                    continue;
                }
                // create a new font
                var logFont = new LOGFONT
                {
                    lfFaceName = "Code2000",
                    lfCharSet = charset,
                    lfItalic = true,
                    lfWeight = FontWeight.FW_DONTCARE,
                    lfPitchAndFamily = 0
                };

                // A font is created for every page that is watermarked rather than once per
                // document.
                var font = PdfFont.CreateWindowsFont(document, logFont, false, true);
                var textObj = PdfTextObject.Create(watermarkString, 0, 0, font, fontSize);
                if (charset == FontCharSet.RUSSIAN)
                {
                    // Workaround to fix an issue with space handling in the Pdfium library introduced in Pdfium v103. 
                    textObj.CharSpacing = 12;
                }
                textObj.FillColor = fillColor;
                PdfContentAlignment alignment;
                // Pages rotated 90 or 270 degrees align top-left, and normal or 180-degree pages
                // align bottom-left; any other rotation throws, ending the loop after earlier
                // pages have already been annotated.
                switch (page.Rotation)
				{
                    case PageRotate.Normal:
                        alignment = PdfContentAlignment.BottomLeft;
                        break;
                    case PageRotate.Rotated90CW:
                        alignment = PdfContentAlignment.TopLeft;
                        break;
                    case PageRotate.Rotated180CW:
                        alignment = PdfContentAlignment.BottomLeft;
                        break;
                    case PageRotate.Rotated270CW:
                        alignment = PdfContentAlignment.TopLeft;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var watermark = new PdfWatermarkAnnotation(page, textObj, alignment, 0, 0, 45, 1, true, true);
                // A page with no annotation collection gets one first, so Add has a target.
                if (page.Annots == null)
                {
                    page.CreateAnnotations();
                }

                page.Annots?.Add(watermark);
                // Disposal happens only after the annotation has been added.
                page.Dispose();

            }

            return watermarked;
        }

		#endregion
	}
}
