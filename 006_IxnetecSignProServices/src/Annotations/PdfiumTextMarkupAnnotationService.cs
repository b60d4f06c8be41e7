using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Models.Primitives;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.Helpers;

namespace Ixnetec.SignPro.Services.Annotations
{
    /// <summary>
    /// Reads, adds and removes Highlight, Squiggly, StrikeOut and Underline style annotations by
    /// editing the raw page and annotation dictionaries directly.
    /// </summary>
    public class PdfiumTextMarkupAnnotationService: ITextMarkupAnnotationService<TextMarkupAnnotationInfo>
    {
        /// <summary>
        /// Returns every annotation whose /Subtype parses as an AnnotationType, in page order and
        /// then /Annots order, so list positions match the per-type index RemoveMarkup expects.
        /// </summary>
        public IEnumerable<TextMarkupAnnotationInfo> LoadMarkups(PdfDocument pdfDocument)
        {
            List<TextMarkupAnnotationInfo> result = new List<TextMarkupAnnotationInfo>();
            for (int pageIndex = 0; pageIndex < pdfDocument.Pages.Count; pageIndex++)
            {
                PdfTypeDictionary page = pdfDocument.Pages[pageIndex].Dictionary;
                if (page.ContainsKey("Annots"))
                {
                    // /Annots may be a direct array or an indirect reference to one, and both
                    // forms are accepted; anything else yields null and the page is skipped.
                    IEnumerable<PdfTypeBase> annotsBase = (IEnumerable<PdfTypeBase>)page["Annots"].TryAs<PdfTypeArray>() ?? page["Annots"].TryAs<PdfTypeIndirect>()?.List;
                    if (annotsBase != null)
                        foreach (PdfTypeBase annot in annotsBase)
                        {
                            PdfTypeDictionary annotDict = annot.TryAs<PdfTypeDictionary>();
                            if (annotDict != null && annotDict.ContainsKey("Subtype"))
                            {
                                var name = annotDict["Subtype"]?.TryAs<PdfTypeName>();
                                // Enum.TryParse is case-sensitive here, so only subtypes whose
                                // spelling matches an AnnotationType member exactly are loaded.
                                if (name != null && Enum.TryParse(name.Value, out AnnotationType annotType))
                                {
                                    // Every parsed type is assumed to carry /QuadPoints; an
                                    // annotation without the key, or with a non-array value, makes
                                    // quadPoints null and the loop throws.
                                    PdfTypeArray quadPoints = annotDict["QuadPoints"].TryAs<PdfTypeArray>();
                                    var quadrilaterals = new List<Quadrilateral>();
                                    // Each quadrilateral takes eight numbers, so an array of 16
                                    // gives two quads; a count that is not a multiple of 8 reads
                                    // past the end and throws.
                                    for (int i = 0; i < quadPoints.Count; i += 8)
                                    {
                                        var quad = new Quadrilateral()
                                        {
                                            X1 = quadPoints[i].TryAs<PdfTypeNumber>().FloatValue,
                                            Y1 = quadPoints[i + 1].TryAs<PdfTypeNumber>().FloatValue,
                                            X2 = quadPoints[i + 2].TryAs<PdfTypeNumber>().FloatValue,
                                            Y2 = quadPoints[i + 3].TryAs<PdfTypeNumber>().FloatValue,
                                            X3 = quadPoints[i + 4].TryAs<PdfTypeNumber>().FloatValue,
                                            Y3 = quadPoints[i + 5].TryAs<PdfTypeNumber>().FloatValue,
                                            X4 = quadPoints[i + 6].TryAs<PdfTypeNumber>().FloatValue,
                                            Y4 = quadPoints[i + 7].TryAs<PdfTypeNumber>().FloatValue
                                        };
                                        quadrilaterals.Add(quad);
                                    }

                                    var textMarkup = new TextMarkupAnnotationInfo()
                                    {
                                        Type = annotType,
                                        PageIndex = pageIndex,
                                        Quadrilaterals = quadrilaterals,
                                        Rect = PdfiumNoteAnnotationService.GetAnnotationBounds(annotDict)
                                    };
                                    result.Add(textMarkup);
                                }
                            }
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new markup annotation dictionary, registers it as an indirect object and
        /// appends it to the page's /Annots array.
        /// </summary>
        public void AddMarkup(TextMarkupAnnotationInfo textMarkup, PdfDocument document)
        {
            #region Input validation
            if (textMarkup is null)
                throw new ArgumentNullException(nameof(textMarkup));

            // document.Pages is read here before the null check on document below, so a null
            // document fails with NullReferenceException rather than ArgumentNullException.
            if (textMarkup.PageIndex < 0 || textMarkup.PageIndex >= document.Pages.Count)
                throw new ArgumentOutOfRangeException(nameof(textMarkup.PageIndex));

            if (textMarkup.Quadrilaterals is null || textMarkup.Quadrilaterals.Count == 0)
                throw new ArgumentException("QuadPoints are required for text markup annotations.", nameof(textMarkup.Quadrilaterals));

            if (document is null)
                throw new ArgumentNullException(nameof(document));
            #endregion

            // Container for PDF objects (required by the OOP-wrapper to keep them alive).
            var indirectList = PdfIndirectList.FromPdfDocument(document);
            // Get the target page dictionary and its last modification data
            var page = document.Pages[textMarkup.PageIndex].Dictionary;
            // One timestamp is shared by CreationDate and M, so a newly added annotation always
            // reports identical creation and modification times.
            string now = PdfDateTimeHelper.DateTimeToPdfString(DateTime.Now);

            // Create the annotation dictionary (add to it only the mandatory fields + QuadPoints + Subtype)
            var annot = PdfTypeDictionary.Create();

            annot.SetStringAt("CreationDate", now); // Best practice: set a creation date
            // F = 4 is the Print flag bit of the annotation flags.
            annot.SetIntegerAt("F", 4); // Making the annotation printable
            annot.SetStringAt("M", now); // Best practice: set a modification date
            annot.SetIndirectAt("P", indirectList, page); // Pointing back to its parent page

            // Due to the fact that this is a PDFium build, generating appearance streams is out of the question
            // For now, an appearance stream is only added for the Highlight annotation, courtesy of PDFium.

            // QuadPoints describe the point sets on the page that text markup annotations affect
            PdfTypeArray quadPoints = PdfTypeArray.Create();
            foreach (var quad in textMarkup.Quadrilaterals)
            {
                quadPoints.Add(PdfTypeNumber.Create((float)quad.X1));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.Y1));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.X2));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.Y2));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.X3));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.Y3));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.X4));
                quadPoints.Add(PdfTypeNumber.Create((float)quad.Y4));
            }

            annot.SetAt("QuadPoints", quadPoints);
            annot.SetRectAt("Rect", textMarkup.Rect.ToPdfiumRect());
            annot.SetStringAt("Subj", textMarkup.Type.ToString()); // The type of a markup annotation includes Highlight, Squiggly, Strikeout, Underline
            // Subtype is written from the enum name, so the enum member names must match the PDF
            // subtype names for LoadMarkups to read them back.
            annot.SetNameAt("Subtype", textMarkup.Type.ToString());
            annot.SetAt("T", PdfTypeString.Create(Environment.UserName)); // The device or operator name
            annot.SetNameAt("Type", "Annot");

            // The colour properties are optional fields.
            // If empty, the viewer will choose a default colour (Blue).
            var cArray = PdfTypeArray.Create();
            if (textMarkup.Type == AnnotationType.Highlight)
            {
                // The resource holds a hex colour; a missing alpha byte parses as alpha 0, which
                // does not matter because only R, G and B are written to /C.
                var colour = System.Drawing.Color.FromArgb(int.Parse(Properties.Resources.MarkupHighlightColour.Replace("#", ""), System.Globalization.NumberStyles.HexNumber));
                // PDF colour components range from 0 to 1, for example R = 255 becomes 1.0 and R =
                // 128 becomes about 0.502.
                cArray.AddReal((float)colour.R / 255);
                cArray.AddReal((float)colour.G / 255);
                cArray.AddReal((float)colour.B / 255);
            }
            else
            {
                cArray.AddReal((float)Color.Black.R / 255);
                cArray.AddReal((float)Color.Black.G / 255);
                cArray.AddReal((float)Color.Black.B / 255);
            }
            annot.SetAt("C", cArray);

            // The page rotation is copied so the annotation follows the same orientation as its
            // page.
            if (page.ContainsKey("Rotate")) 
                annot.SetIntegerAt("Rotate", page.GetIntegerBy("Rotate"));

            // The annotation must be registered in the indirect list before it can be referenced
            // from /Annots.
            indirectList.Add(annot);

            // Annots is optional in case of text markup annotations, as long as at least one form field exists, therefore it might be null
            PdfTypeArray annots = page.ContainsKey("Annots") ? page["Annots"].TryAs<PdfTypeArray>() : null;
            if (annots == null)
            {
                annots = PdfTypeArray.Create();
                indirectList.Add(annots);
                page.SetIndirectAt("Annots", indirectList, annots);
            }
            annots?.AddIndirect(indirectList, annot);
        }

        /// <summary>
        /// annotIndex counts only annotations of markup.Type on the page, the same order
        /// LoadMarkups produces for that type.
        /// </summary>
        public void RemoveMarkup(TextMarkupAnnotationInfo markup, PdfDocument document, int annotIndex)
        {
            // Container for PDF objects (required by the OOP-wrapper to keep them alive).
            var indirectList = PdfIndirectList.FromPdfDocument(document);
            // The idiomatic way to delete shared resources in C# (or others) is using reference counting,
            // counting how many references an object has. When that hits 0, the object is deleted.
            // Pdfium does not provide reference counting at the moment, so this might be used instead.
            PdfCrossReferenceTable xref = PdfCrossReferenceTable.FromPdfDocument(document);
            // Get the target page dictionary
            var page = document.Pages[markup.PageIndex].Dictionary;

            // Proceed with removal
            if (page.ContainsKey("Annots"))
            {
                PdfTypeArray annotsArray = page["Annots"].TryAs<PdfTypeArray>();
                if (annotsArray is null)
                    return;

                // Get the Annotation Dictionary and its position in the /Annots array
                var annotationDictionary = annotsArray.TryGetNthPdfDictionaryWithSubtype(markup.Type.ToString(), annotIndex, out PdfTypeIndirect indirect, out int annotsArrayPosition);
                // A negative position means no matching annotation was found, so nothing is
                // changed.
                if (annotsArrayPosition < 0)
                    return;

                if (annotationDictionary.ContainsKey("AP")) // Appearance Dictionary entry
                {
                    var apDictBase = annotationDictionary["AP"];
                    // The appearance tree is removed before its root reference so that no indirect
                    // objects it owns are left behind unreachable.
                    apDictBase.TryAs<PdfTypeDictionary>().DeleteTreeRecursive(document); // Recursively delete indirect /AP referenced objects
                    if (apDictBase is PdfTypeIndirect apIndirect) // If /AP is an indirect object, remove it as well
                    {
                        var apIndirectRef = apIndirect.Number;
                        indirectList.Remove(apIndirectRef); // Remove it from the container too
                        xref.Remove(apIndirectRef); // Remove it from the xref table as well
                    }
                    annotationDictionary.Remove("AP");
                }

                var indirectRef = indirect.Number;
                indirectList.Remove(indirectRef); // Remove it from the container too
                xref.Remove(indirectRef); // Remove it from the xref table as well
                // The array entry is removed last, after the objects it points to are dropped from
                // the container and the xref table.
                annotsArray.RemoveAt(annotsArrayPosition); // Remove annotation dictionary entry from the Annots array

                // An empty /Annots is removed entirely rather than left on the page as an empty
                // array.
                if (annotsArray.Count == 0) // Empty Annots array
                {
                    if (page["Annots"] is PdfTypeIndirect annotsIndirect) // Remove it if it is an indirect object
                    {
                        var annotsIndirectRef = annotsIndirect.Number;
                        indirectList.Remove(annotsIndirectRef); // Remove it from the container too
                        xref.Remove(annotsIndirectRef); // Remove it from the xref table as well
                    }
                    page.Remove("Annots");
                }
            }
        }
    }
}
