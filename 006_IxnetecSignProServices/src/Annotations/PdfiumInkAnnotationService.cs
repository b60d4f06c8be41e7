/*
 * Adds, removes and reads Ink annotations by editing a PDF's low-level dictionaries directly.
 * Create turns pen points into an InkList and a bounding Rect, renders the strokes through the ink
 * engine into a nested form-XObject appearance, registers every new object in the document's
 * indirect list and appends the annotation to the page's Annots array. DeleteInkAnnotationByIndex
 * finds the n-th Ink annotation on the model's page and frees its appearance tree and object
 * numbers, dropping Annots when it becomes empty. LoadAnnotations walks every page and rebuilds
 * each Ink annotation's first stroke path and its bounds.
 */
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Wrappers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.Helpers;
using AxisScale = CytaDex.Interop.InkEnginePDF.AxisScale;
using PenData = CytaDex.Interop.InkEnginePDF.PenData;
using SDWin = System.Drawing;

namespace Ixnetec.SignPro.Services.Annotations
{
    public class PdfiumInkAnnotationService : IInkAnnotationService
    {
        #region Constructor

        public PdfiumInkAnnotationService()
        {
        }

        #endregion Constructor

        #region IInkAnnotationService Methods

        /// <summary>
        /// Needs at least one pen point, because the bounds are seeded from penPoints[0] and an
        /// empty list throws there. The points go to two places: raw reals into the InkList, and
        /// rounded unsigned PenData for the ink engine that draws the appearance.
        /// </summary>
        public InkAnnotationModel Create(PdfDocument document, int page, string title, float inkWidth, Color inkColour, List<PenPointModel> penPoints)
        {
            // One timestamp is shared by CreationDate and M, so both entries always match on a new
            // annotation.
            string sDate = PdfDateTimeHelper.DateTimeToPdfString(DateTime.Now);

            #region Ink List

            // This is the ink point list (vertex pairs) that pdfium/acrobat need.
            PdfTypeArray inkList = PdfTypeArray.Create();
            PdfTypeArray inkPoints = PdfTypeArray.Create();

            // Generate ink stroke data.
            List<PenData> penData = new List<PenData>(penPoints.Count);
            // Calculate bounding box of all pen points
            float minX = penPoints[0].X;
            float maxX = penPoints[0].X;
            float minY = penPoints[0].Y;
            float maxY = penPoints[0].Y;
            foreach (PenPointModel penPoint in penPoints)
            {
                inkPoints.AddReal(penPoint.X);
                inkPoints.AddReal(penPoint.Y);
                // Pressure is scaled by 100 to fit the maxPressure of 100 given to
                // CreateInkAppearance. For example, P = 0.42 becomes 42.
                penData.Add(new PenData((ushort)Math.Round(penPoint.X), (ushort)Math.Round(penPoint.Y), (ushort)Math.Round(penPoint.P * 100), 0));
                // The else-if is enough because min and max both start at the first point, so a
                // value cannot be below the minimum and above the maximum at once.
                if (penPoint.X < minX)
                    minX = penPoint.X;
                else if (penPoint.X > maxX)
                    maxX = penPoint.X;

                if (penPoint.Y < minY)
                    minY = penPoint.Y;
                else if (penPoint.Y > maxY)
                    maxY = penPoint.Y;
            }

            inkList.Add(inkPoints);

            if (minX < 0 || minY < 0)
            {
                // negative ink drawing coordinates are not allowed, ink engine only supports unsigned values.
                // push all the points into a positive space.
                ushort horizontalPaddingAbs = (ushort)Math.Ceiling((minX < 0 ? -minX : 0f));
                ushort verticalPaddingAbs = (ushort)Math.Ceiling((minY < 0 ? -minY : 0f));
                // The first pass cast negative values straight to ushort, so each entry is rebuilt
                // from the original point. For example, minX = -2.3 gives a padding of 3, and the
                // point X = -2.3 rounds to -2 and becomes 1.
                for (int i = 0; i < penData.Count; i++)
                    penData[i] = new PenData((ushort)(Math.Round(penPoints[i].X) + horizontalPaddingAbs), (ushort)(Math.Round(penPoints[i].Y) + verticalPaddingAbs), penData[i].p, penData[i].stroke);
            }

            #endregion Ink List

            // Pads the point bounds by three ink widths on each side. With inkWidth 2 and X
            // ranging from 10 to 50, left is 4 and right is 56.
            FS_RECTF rect = new FS_RECTF()
            {
                left = minX - (inkWidth * 3),
                right = maxX + (inkWidth * 3),
                bottom = minY - (inkWidth * 3),
                top = maxY + (inkWidth * 3)
            };

            AxisScale xAxis = new AxisScale(AxisScale.Units.Pt, 72, false);
            AxisScale yAxis = new AxisScale(AxisScale.Units.Pt, 72, false);

            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(document);
            PdfTypeDictionary pageDict = document.Pages[page].Dictionary;

            #region Annotation dictionary

            PdfTypeDictionary annotDict = PdfTypeDictionary.Create();

            annotDict.SetNameAt("Type", "Annot", null);
            annotDict.SetNameAt("Subtype", "Ink", null);
            annotDict.SetAt("T", PdfTypeString.Create(title));
            // Print | ReadOnly
            annotDict.SetIntegerAt("F", 4 | 64);
            // P is the back-reference from the annotation to its page, stored as an indirect
            // reference to the page dictionary.
            annotDict.SetIndirectAt("P", indirectList, pageDict);
            annotDict.SetRectAt("Rect", rect);
            annotDict.SetStringAt("CreationDate", sDate);
            annotDict.SetStringAt("M", sDate);

            // C is written as the RGB triple 1, 0, 0. The drawn strokes take their colour from
            // inkColour inside CreateInkAppearance.
            PdfTypeArray fltColour = PdfTypeArray.Create();
            fltColour.AddInteger(1);
            fltColour.AddInteger(0);
            fltColour.AddInteger(0);
            annotDict.SetAt("C", fltColour);
            annotDict.SetAt("InkList", inkList);

            PdfTypeDictionary appearanceDict = PdfTypeDictionary.Create();
            annotDict.SetAt("AP", appearanceDict);

            // The margin passed here equals the padding used for rect, so strokes drawn at that
            // offset land inside the padded box. The returned outer form is not yet registered, so
            // it is added to the indirect list before N refers to it.
            PdfTypeStream stream = CreateInkAppearance(document, rect, inkWidth * 3, inkWidth, inkColour, penData, xAxis, yAxis, 100);
            indirectList.Add(stream);
            appearanceDict.SetIndirectAt("N", indirectList, stream);

            #endregion Annotation dictionary

            // The annotation must be in the indirect list before the Annots array can hold an
            // indirect reference to it.
            indirectList.Add(annotDict);
            // If Annots is missing, or does not resolve to an array, a new indirect array is
            // created and set on the page, replacing any existing entry.
            PdfTypeArray annotArray = pageDict.ContainsKey("Annots") ? pageDict["Annots"].TryAs<PdfTypeArray>() : null;
            if (annotArray == null)
            {
                annotArray = PdfTypeArray.Create();
                indirectList.Add(annotArray);
                pageDict.SetIndirectAt("Annots", indirectList, annotArray);
            }

            annotArray?.AddIndirect(indirectList, annotDict);

            return new InkAnnotationModel()
            {
                PageIndex = page,
                Rect = GetAnnotationBounds(annotDict),
                PenData = penPoints,
                InkWidth = inkWidth,
                InkColour = inkColour,
            };
        }

        /// <summary>
        /// annotIndex counts only Ink annotations on the page, while arrayIndex is the entry's real
        /// position in Annots and is the one used for removal. The method does nothing if the page
        /// has no Annots, Annots is not an array, or no matching annotation exists.
        /// </summary>
        public void DeleteInkAnnotationByIndex(PdfDocument document, InkAnnotationModel model, int annotIndex)
        {
            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(document);
            PdfCrossReferenceTable xrefTable = PdfCrossReferenceTable.FromPdfDocument(document);
            PdfTypeDictionary pageDict = document.Pages[model.PageIndex].Dictionary;

            if (pageDict.ContainsKey("Annots"))
            {
                PdfTypeArray annotArray = pageDict["Annots"].TryAs<PdfTypeArray>();
                if (annotArray == null)
                    return;

                // This will find the n'th Ink annotation.
                var annotDict = annotArray.TryGetNthPdfDictionaryWithSubtype("Ink", annotIndex, out PdfTypeIndirect indirectAnnot, out int arrayIndex);
                if (arrayIndex < 0)
                    return;

                // Clear the associated appearance stream, if any.
                if (annotDict.ContainsKey("AP"))
                {
                    PdfTypeBase apBase = annotDict["AP"];
                    var appearance = apBase.TryAs<PdfTypeDictionary>();

                    // Delete whole tree of appearance streams.
                    appearance.DeleteTreeRecursive(document);

                    // Free up the indirect reference, if there is one.
                    if (apBase is PdfTypeIndirect ind)
                    {
                        // Each freed object number is removed from both the indirect list and the
                        // cross-reference table, so neither keeps the deleted object.
                        int n = ind.Number;
                        indirectList.Remove(n);
                        xrefTable.Remove(n);
                    }

                    // Get rid of the appearance dictionary.
                    annotDict.Remove("AP");
                }

                // Clear the annotation itself.
                int num = indirectAnnot.Number;
                indirectList.Remove(num);
                xrefTable.Remove(num);
                annotArray.RemoveAt(arrayIndex);

                // Clear the entire annotation array if this was the only annotation.
                if (annotArray.Count == 0)
                {
                    // An indirectly stored empty Annots array has its own object number, which is
                    // freed the same way before the key is removed.
                    if (pageDict["Annots"] is PdfTypeIndirect ind)
                    {
                        int n = ind.Number;
                        indirectList.Remove(n);
                        xrefTable.Remove(n);
                    }

                    // Clear dictionary
                    pageDict.Remove("Annots");
                }
            }
        }

        /// <summary>
        /// Builds a flat list across all pages, with each model tagged by its zero-based page
        /// index.
        /// </summary>
        public IEnumerable<InkAnnotationModel> LoadAnnotations(PdfDocument document)
        {
            List<InkAnnotationModel> inkAnnots = new List<InkAnnotationModel>();

            for (int iPage = 0; iPage < document.Pages.Count; iPage++)
            {
                PdfTypeDictionary pageDict = document.Pages[iPage].Dictionary;
                if (pageDict.ContainsKey("Annots"))
                {
                    // Annots may be stored as a direct array or reached through an indirect
                    // reference, so both forms are tried. Non-Ink entries are filtered out later
                    // in AddAnnotation.
                    IEnumerable<PdfTypeBase> annots =
                        (IEnumerable<PdfTypeBase>)pageDict["Annots"].TryAs<PdfTypeArray>() ??
                        pageDict["Annots"].TryAs<PdfTypeIndirect>()?.List;

                    if (annots != null)
                    {
                        foreach (PdfTypeBase annot in annots)
                            AddAnnotation(inkAnnots, iPage, annot);
                    }
                }
            }

            return inkAnnots;
        }

        #endregion IInkAnnotationService Methods

        #region Private Methods

        /// <summary>
        /// Silently skips any entry that is not a dictionary, has no Subtype, or has a Subtype
        /// other than Ink. Only PageIndex, Rect and PenData are filled, so a loaded model has no
        /// width or colour.
        /// </summary>
        private static void AddAnnotation(List<InkAnnotationModel> inkAnnots, int iPage, PdfTypeBase annot)
        {
            var annotDict = annot.TryAs<PdfTypeDictionary>();
            if (annotDict == null)
                return;

            if (!annotDict.ContainsKey("Subtype"))
                return;

            var nameSubtype = annotDict["Subtype"].TryAs<PdfTypeName>();
            if (nameSubtype == null || nameSubtype.Value != "Ink")
                return;

            var inkList = annotDict["InkList"].TryAs<PdfTypeArray>();

            List<PenPointModel> penData = new List<PenPointModel>();
            if (inkList != null && inkList.Count > 0)
            {
                // Only the first path of InkList is read, and each X,Y pair becomes a point with
                // pressure 0. Loaded points therefore carry no pressure, unlike those given to
                // Create.
                PdfTypeArray fltArray = inkList.GetAt(0).TryAs<PdfTypeArray>();
                if (fltArray != null)
                {
                    for (int iFlt = 0; iFlt < fltArray.Count; iFlt += 2)
                        penData.Add(new PenPointModel { X = fltArray.GetRealAt(iFlt), Y = fltArray.GetRealAt(iFlt + 1), P = 0 });
                }
            }

            InkAnnotationModel inkAnnot = new InkAnnotationModel()
            {
                PageIndex = iPage,
                Rect = GetAnnotationBounds(annotDict),
                PenData = penData,
            };

            inkAnnots.Add(inkAnnot);
        }

        /// <summary>
        /// Produces two forms. The inner stream holds the ink engine's drawing operators and its
        /// resources. The outer stream, which is returned, only paints the inner one through the
        /// XObject name AnnotForm, and both share a box from the origin to the rect size.
        /// </summary>
        private PdfTypeStream CreateInkAppearance(PdfDocument document, FS_RECTF rect, float margin, float inkWidth, Color inkColour, IEnumerable<PenData> penData, AxisScale xAxis, AxisScale yAxis, ushort maxPressure)
        {
            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(document);
            //Create the content stream which draws the ink strokes.
            StringBuilder sbContent = new StringBuilder();

            PdfTypeDictionary maskDict = PdfTypeDictionary.Create();

            // Correct line thickness
            inkWidth *= 1.4f;
            margin -= (inkWidth * 0.8f);

            PdfInkEngine PdfEngine = new PdfInkEngine(document);
            using (CytaDex.Interop.InkEnginePDF ink = new CytaDex.Interop.InkEnginePDF(xAxis, yAxis, maxPressure, PdfEngine))
            {
                // Set the drawing colour
                CytaDex.Interop.InkEnginePDF.Color red = new CytaDex.Interop.InkEnginePDF.Color((float)(inkColour.R / 255f), (float)(inkColour.G / 255f), (float)(inkColour.B / 255f));
                ink.drawStrokes(margin, margin, 0f, 0f, penData, red, inkWidth);
            }

            PdfTypeStream stream = PdfTypeStream.Create();
            PdfTypeDictionary streamDict = PdfTypeDictionary.Create();
            // The engine is disposed by this point, so the collected operators and the ExtGState,
            // Pattern and Shading dictionaries read below hold the finished drawing.
            stream.Init(Encoding.ASCII.GetBytes(PdfEngine.GetStreamContent()), streamDict);

            streamDict.SetRectAt("BBox", new FS_RECTF()
            {
                left = 0,
                bottom = 0,
                right = rect.Width,
                top = rect.Height
            });
            streamDict.SetNameAt("Type", "XObject");
            streamDict.SetNameAt("Subtype", "Form");

            PdfTypeDictionary resourceDict = PdfTypeDictionary.Create();
            indirectList.Add(resourceDict);
            streamDict.SetIndirectAt("Resources", indirectList, resourceDict);

            PdfTypeDictionary gsDict = PdfEngine.GetExtGStateDict();
            indirectList.Add(gsDict);
            resourceDict.SetIndirectAt("ExtGState", indirectList, gsDict);

            PdfTypeDictionary patternDict = PdfEngine.GetPatternDict();
            indirectList.Add(patternDict);
            resourceDict.SetIndirectAt("Pattern", indirectList, patternDict);

            PdfTypeDictionary shadingDict = PdfEngine.GetShadingDict();
            indirectList.Add(shadingDict);
            resourceDict.SetIndirectAt("Shading", indirectList, shadingDict);

            PdfTypeArray procSetArray = PdfTypeArray.Create();
            procSetArray.AddName("PDF");
            resourceDict.SetAt("ProcSet", procSetArray);

            // The q/Q pair saves and restores the graphics state around painting the inner form,
            // so its settings do not leak into the outer content.
            sbContent.Append("\nq\n/AnnotForm Do\nQ\n");

            indirectList.Add(stream);

            maskDict.SetIndirectAt("AnnotForm", indirectList, stream);

            var target = PdfTypeStream.Create();
            var targetDict = PdfTypeDictionary.Create();
            target.Init(Encoding.ASCII.GetBytes(sbContent.ToString()), targetDict);

            targetDict.SetRectAt("BBox", new FS_RECTF()
            {
                left = 0,
                bottom = 0,
                right = rect.Width,
                top = rect.Height
            });
            targetDict.SetNameAt("Type", "XObject");
            targetDict.SetNameAt("Subtype", "Form");
            targetDict.SetIntegerAt("FormType", 1);

            PdfTypeDictionary mainResourceDict = PdfTypeDictionary.Create();
            indirectList.Add(mainResourceDict);
            targetDict.SetIndirectAt("Resources", indirectList, mainResourceDict);

            // maskDict becomes the outer form's XObject resources, which is how the name AnnotForm
            // in the outer content resolves to the inner stream.
            indirectList.Add(maskDict);

            mainResourceDict.SetIndirectAt("XObject", indirectList, maskDict);

            return target;
        }

        /// <summary>
        /// Normalizes the two corners of Rect so x and y are the smaller coordinates and the size
        /// is never negative. For example, [4, 10, 56, 2] gives x 4, y 2, width 52 and height 8. A
        /// missing Rect or one without exactly four entries yields an empty Rect.
        /// </summary>
        private static Rect GetAnnotationBounds(PdfTypeDictionary annotDict)
        {
            PdfTypeArray boundsArray = annotDict["Rect"].TryAs<PdfTypeArray>();
            if (boundsArray == null || boundsArray.Count != 4)
                return new Rect();

            float x1 = boundsArray[0].TryAs<PdfTypeNumber>().FloatValue;
            float y1 = boundsArray[1].TryAs<PdfTypeNumber>().FloatValue;
            float x2 = boundsArray[2].TryAs<PdfTypeNumber>().FloatValue;
            float y2 = boundsArray[3].TryAs<PdfTypeNumber>().FloatValue;

            return new Rect(Math.Min(x1, x2), Math.Min(y2, y1), Math.Max(x1, x2) - Math.Min(x1, x2), Math.Max(y2, y1) - Math.Min(y2, y1));
        }

        #endregion Private Methods
    }
}
