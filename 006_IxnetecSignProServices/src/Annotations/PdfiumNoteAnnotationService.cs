/*
 * Reads, creates, edits and deletes PDF "Text" (sticky note) annotations through the Pdfium .NET
 * object model, and exchanges them with callers as NoteAnnotationModel values. LoadAnnotations
 * walks each page's Annots entry and turns every Text annotation into a model whose bounds come
 * from GetAnnotationBounds. CreateEmpty builds a note with a Popup companion and an appearance
 * stream, and registers all new objects in the document's indirect list so they can be referenced.
 * Update and delete find their target by page index plus an index passed to
 * TryGetNthPdfDictionaryWithSubtype with subtype "Text". Delete also removes the objects it
 * unlinks from both the indirect list and the cross-reference table.
 */
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System;
using System.Collections.Generic;
using System.Windows;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.Helpers;

namespace Ixnetec.SignPro.Services.Annotations
{
    public class PdfiumNoteAnnotationService : INoteAnnotationService<PdfDocument>
    {
        /// <summary>
        /// Models come out in page order and, within a page, in Annots array order, with non-Text
        /// entries skipped by AddAnnotation.
        /// </summary>
        public IEnumerable<NoteAnnotationModel> LoadAnnotations(PdfDocument pdfDocument)
        {
            var annotations = new List<NoteAnnotationModel>();

            for (int i = 0; i < pdfDocument.Pages.Count; i++)
            {
                PdfTypeDictionary pageDictionary = pdfDocument.Pages[i].Dictionary;

                if (pageDictionary.ContainsKey("Annots"))
                {
	                // Annots may be a direct array; otherwise this falls back to the List of an
	                // indirect object, and a value that is neither leaves pdfObjects null so the
	                // page is skipped.
	                IEnumerable<PdfTypeBase> pdfObjects = pageDictionary["Annots"].TryAs<PdfTypeArray>() ?? (IEnumerable<PdfTypeBase>)pageDictionary["Annots"].TryAs<PdfTypeIndirect>()?.List;
                    if (pdfObjects != null)
                    {
                        foreach (PdfTypeBase annotation in pdfObjects)
                        {
							AddAnnotation(annotations, i, annotation);
                        }
                    }
                }
            }

            return annotations;
        }

        /// <summary>
        /// Parameter i is the page index stored on the model. Entries that are not dictionaries,
        /// have no Subtype, or whose Subtype is not the name Text return without adding anything,
        /// so other annotation kinds such as the Popup entries made by CreateEmpty never appear in
        /// the result.
        /// </summary>
        private static void AddAnnotation(List<NoteAnnotationModel> annotations, int i, PdfTypeBase annotation)
        {
            PdfTypeDictionary annotationDictionary = annotation.TryAs<PdfTypeDictionary>();
            if (annotationDictionary == null)
            {
                return;
            }

            if (!annotationDictionary.ContainsKey("Subtype"))
            {
                return;
            }

            PdfTypeName annotationSubtype = annotationDictionary["Subtype"].TryAs<PdfTypeName>();
            if (annotationSubtype == null || annotationSubtype.Value != "Text")
            {
                return;
            }

            NoteAnnotationModel model = new NoteAnnotationModel
            {
                Author = annotationDictionary.GetUnicodeBy("T"),
                PageIndex = i,
                Content = annotationDictionary.GetUnicodeBy("Contents"),
                Rect = PdfiumNoteAnnotationService.GetAnnotationBounds(annotationDictionary)
            };

            annotations.Add(model);
        }

        private static Point GetAnnotationPosition(PdfTypeDictionary annotationDictionary)
        {
            PdfTypeArray positionArray = annotationDictionary["Rect"].TryAs<PdfTypeArray>();
            if (positionArray == null || positionArray.Count != 4)
            {
                return new Point(0, 0);
            }

            float left = positionArray[0].TryAs<PdfTypeNumber>().FloatValue;
            float bottom = positionArray[1].TryAs<PdfTypeNumber>().FloatValue;
            float right = positionArray[2].TryAs<PdfTypeNumber>().FloatValue;
            float top = positionArray[3].TryAs<PdfTypeNumber>().FloatValue;

            return new Point(Math.Min(left, right), Math.Min(top, bottom));
        }

        /// <summary>
        /// PDF allows the Rect corners in any order, so this takes the min and max of each axis.
        /// Example: [50 700 10 650] gives left 50, bottom 700, right 10, top 650, so X = 10, Y =
        /// 650, width 40 and height 50. A missing or wrong-length array yields an empty rect at the
        /// origin.
        /// </summary>
        internal static Rect GetAnnotationBounds(PdfTypeDictionary annotationDictionary)
        {
            PdfTypeArray positionArray = annotationDictionary["Rect"].TryAs<PdfTypeArray>();
            if (positionArray == null || positionArray.Count != 4)
            {
                return new Rect(0, 0, 0, 0);
            }

            float left = positionArray[0].TryAs<PdfTypeNumber>().FloatValue;
            float bottom = positionArray[1].TryAs<PdfTypeNumber>().FloatValue;
            float right = positionArray[2].TryAs<PdfTypeNumber>().FloatValue;
            float top = positionArray[3].TryAs<PdfTypeNumber>().FloatValue;

            return new Rect(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right) - Math.Min(left, right), Math.Max(top, bottom) - Math.Min(top, bottom));
        }

        /// <summary>
        /// The note rect is a 20 by 20 square centred on the click. Example: point (100, 200) gives
        /// left 90, bottom 190, right 110, top 210, which GetAnnotationBounds turns into Rect(90,
        /// 190, 20, 20).
        /// </summary>
        public NoteAnnotationModel CreateEmpty(int pageIndex, Point point, PdfDocument document)
        {
            //dummy annotation rect, location = click, width = 20
            FS_RECTF rect = new FS_RECTF
            {
                left = (float)(point.X - 10),
                bottom = (float)(point.Y - 10),
                right = (float)(point.X + 10),
                top = (float)(point.Y + 10)
            };

            // Each new object must be added to this list before SetIndirectAt or AddIndirect can
            // refer to it, which is why every Add below comes before the matching reference.
            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(document);

            PdfTypeDictionary pageDictionary = document.Pages[pageIndex].Dictionary;
            string modificationDate = PdfDateTimeHelper.DateTimeToPdfString(DateTime.Now);
            // The creation and modification dates share one timestamp, and the author is the OS
            // user name of the running process.
            string currentUser = Environment.UserName;

            //main comment annotation
            PdfTypeDictionary annotation = PdfTypeDictionary.Create();
            annotation.SetNameAt("Type", "Annot");
            annotation.SetNameAt("Subtype", "Text");
            annotation.SetNameAt("Name", "Comment");
            annotation.SetAt("T", PdfTypeString.Create(currentUser));
            annotation.SetAt("Contents", PdfTypeString.Create(string.Empty));
            // Print keeps the note in printed output, while NoZoom and NoRotate keep the icon at a
            // fixed size and orientation when the page is zoomed or rotated.
            annotation.SetIntegerAt("F", (int)(AnnotationFlags.Print | AnnotationFlags.NoZoom | AnnotationFlags.NoRotate));
            annotation.SetIndirectAt("P", indirectList, pageDictionary);
            annotation.SetRectAt("Rect", rect);
            annotation.SetBooleanAt("Open", false);
            annotation.SetStringAt("CreationDate", modificationDate);
            annotation.SetStringAt("M", modificationDate);

            // A three-component C array, which PDF reads as an RGB colour for the annotation.
            PdfTypeArray color = PdfTypeArray.Create();
            color.AddInteger(1);
            color.AddInteger(1);
            color.AddReal(0.2f);
            annotation.SetAt("C", color);

            // The page's Rotate value, when present, is copied onto the annotation.
            if (pageDictionary.ContainsKey("Rotate") == true)
            {
                annotation.SetIntegerAt("Rotate", pageDictionary.GetIntegerBy("Rotate"));
            }

            //Appearance
            PdfTypeDictionary AP = PdfTypeDictionary.Create();
            annotation.SetAt("AP", AP);

            // The appearance stream is built from the same 20 by 20 rect, so its BBox matches the
            // note size.
            PdfTypeStream os = CreateTextAppearance(rect);
            indirectList.Add(os);
            AP.SetIndirectAt("N", indirectList, os);


            indirectList.Add(annotation);
            // When the page has no Annots entry, or the entry does not come back as an array from
            // TryAs, a new array is registered and set on the page as an indirect reference,
            // replacing any old entry.
            PdfTypeArray annots = pageDictionary.ContainsKey("Annots") ? pageDictionary["Annots"].TryAs<PdfTypeArray>() : null;
            if (annots == null)
            {
                annots = PdfTypeArray.Create();
                indirectList.Add(annots);
                pageDictionary.SetIndirectAt("Annots", indirectList, annots);
            }

            annots.AddIndirect(indirectList, annotation);

            //dummy popup annotation, location = click, width = 180, height = 140
            FS_RECTF popupRect = new FS_RECTF
            {
                left = (float)(point.X - 90),
                bottom = (float)(point.Y - 10 - 140),
                right = (float)(point.X + 90),
                top = (float)(point.Y - 10)
            };

            PdfTypeDictionary popupAnnotation = PdfTypeDictionary.Create();
            popupAnnotation.SetNameAt("Type", "Annot");
            popupAnnotation.SetNameAt("Subtype", "Popup");
            popupAnnotation.SetIntegerAt("F", (int)(AnnotationFlags.Print | AnnotationFlags.NoZoom | AnnotationFlags.NoRotate));
            // Parent links the popup to the note, and the Popup key set after it links back. Both
            // annotations go into Annots, and DeleteNoteAnnotationByIndex relies on the Popup key
            // to remove the popup as well.
            popupAnnotation.SetIndirectAt("Parent", indirectList, annotation);
            popupAnnotation.SetIndirectAt("P", indirectList, pageDictionary);
            popupAnnotation.SetRectAt("Rect", popupRect);
            popupAnnotation.SetBooleanAt("Open", false);

            indirectList.Add(popupAnnotation);
            annots.AddIndirect(indirectList, popupAnnotation);

            annotation.SetIndirectAt("Popup", indirectList, popupAnnotation);

            // Only this model carries the click Point. Rect is read back from the new dictionary,
            // so it matches what LoadAnnotations would return for it later.
            NoteAnnotationModel model = new NoteAnnotationModel
            {
                Author = currentUser,
                PageIndex = pageIndex,
                Content = string.Empty,
                Rect = PdfiumNoteAnnotationService.GetAnnotationBounds(annotation),
                Point = point
            };

            return model;
        }

        /// <summary>
        /// Only Contents and the M modification date are rewritten. The author, rect and popup stay
        /// as they are, and if no matching Text annotation is found nothing changes.
        /// </summary>
        public void UpdateNoteAnnotationByIndex(NoteAnnotationModel noteAnnotation, int annotationIndex, PdfDocument document)
        {
            PdfTypeDictionary annotation = null;

            PdfTypeArray annots = document.Pages[noteAnnotation.PageIndex].Dictionary["Annots"].TryAs<PdfTypeArray>();
            if (annots != null)
            {
                // The extension is given the subtype Text and annotationIndex, and returns the
                // matching dictionary or null; its indirect reference and array position are not
                // needed here.
                annotation = annots.TryGetNthPdfDictionaryWithSubtype("Text", annotationIndex, out PdfTypeIndirect _, out _);
            }
            if (annotation != null)
            {
                string modificationDate = PdfDateTimeHelper.DateTimeToPdfString(DateTime.Now);
                annotation.SetAt("Contents", PdfTypeString.Create(noteAnnotation.Content));
                annotation.SetStringAt("M", modificationDate);
            }
        }

        public void DeleteNoteAnnotationByIndex(NoteAnnotationModel model, int annotationIndex, PdfDocument document)
        {
            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(document);
            PdfCrossReferenceTable crossReferenceTable = PdfCrossReferenceTable.FromPdfDocument(document);
            PdfTypeDictionary pageDictionary = document.Pages[model.PageIndex].Dictionary;

            if (pageDictionary.ContainsKey("Annots"))
            {
                PdfTypeArray annots = pageDictionary["Annots"].TryAs<PdfTypeArray>();
                if (annots == null)
                {
                    return;
                }

                // Besides the dictionary, this yields the indirect reference used for the object
                // number and the position used for RemoveAt. A negative position means no match,
                // and the method returns before anything is modified.
                PdfTypeDictionary annotation = annots.TryGetNthPdfDictionaryWithSubtype("Text", annotationIndex, out PdfTypeIndirect indirectAnnotation, out int indexOfAnnotation);
                if (indexOfAnnotation < 0)
                {
                    return;
                }

                int number;
                if (annotation.ContainsKey("AP"))
                {
                    PdfTypeBase appearance = annotation["AP"];
                    // The appearance dictionary's tree is deleted first. Its own object is then
                    // dropped from both tables only when AP is stored as an indirect reference.
                    appearance.TryAs<PdfTypeDictionary>().DeleteTreeRecursive(document);

                    if (appearance is PdfTypeIndirect indirectAppearance)
                    {
                        number = indirectAppearance.Number;
                        indirectList.Remove(number);
                        crossReferenceTable.Remove(number);
                    }
                }

                //remove annotation
                int annotationNumber = indirectAnnotation.Number;
                annots.RemoveAt(indexOfAnnotation);

                //remove popup if it exists
                if (annotation.ContainsKey("Popup"))
                {
                    PdfTypeIndirect indirectPopup = (PdfTypeIndirect)annotation["Popup"];

                    int index = -1;
                    foreach (PdfTypeIndirect anAnnotation in annots)
                    {
                        index++;
                        if (anAnnotation.Number == indirectPopup.Number)
                        {
                            annots.RemoveAt(index);
                            break;
                        }
                    }

                    number = indirectPopup.Number;
                    indirectList.Remove(number);
                    crossReferenceTable.Remove(number);
                }

                indirectList.Remove(annotationNumber);
                crossReferenceTable.Remove(annotationNumber);

                // A page left with an empty Annots array loses the key entirely, and the array
                // object is also dropped from both tables when the key held an indirect reference.
                if (annots.Count == 0)
                {
                    if (pageDictionary["Annots"] is PdfTypeIndirect indirectAnnots)
                    {
                        number = indirectAnnots.Number;
                        indirectList.Remove(number);
                        crossReferenceTable.Remove(number);
                    }

                    pageDictionary.Remove("Annots");
                }
            }
        }

        /// <summary>
        /// Wraps a fixed content stream, encoded as ASCII, in a Form XObject whose BBox runs from
        /// the origin to the rect's width and height. The drawing coordinates in the stream do not
        /// scale with the rect; CreateEmpty always passes a 20 by 20 rect. Any exception during
        /// construction is rethrown wrapped with a descriptive message.
        /// </summary>
        private PdfTypeStream CreateTextAppearance(FS_RECTF rect)
        {
            PdfTypeStream os = null;
            try
            {
                string appearance =
"1 0 0 -1 0 20 cm  q  " +
"0.262745 0.698039 1 rg " +
"0 4.023 m " +
"0 2.371 1.344 1.023 3 1.023 c " +
"17 1.023 l " +
"18.656 1.023 20 2.371   20 4.023 c " +
"20 13.371 l " +
"20 15.023 18.656 16.371 17 16.371 c " +
"5.922 16.371   l " +
"1.488 18.914 l " +
"1.344 18.98 1.168 19.023 1 19.023 c " +
"0.82 19.023 0.656   18.98 0.5 18.891 c " +
"0.188 18.715 0 18.391 0 18.023 c " +
"f  " +
"1 1 1 rg " +
"13.668 8.508 m " +
"6.332 8.508 l " +
"5.777 8.508 5.332 8.063 5.332 7.508 c " +
"5.332   6.953 5.777 6.508 6.332 6.508 c " +
"13.668 6.508 l " +
"14.223 6.508 14.668 6.953   14.668 7.508 c " +
"14.668 8.063 14.223 8.508 13.668 8.508 c " +
"h  " +
"13.668 8.508 m " +
"f  " +
"13.668 12.508 m " +
"6.332 12.508 l " +
"5.777 12.508 5.332 12.063 5.332 11.508 c   " +
"5.332 10.953 5.777 10.508 6.332 10.508 c " +
"13.668 10.508 l " +
"14.223 10.508   14.668 10.953 14.668 11.508 c " +
"14.668 12.063 14.223 12.508 13.668 12.508   c " +
"h  " +
"13.668 12.508 m " +
"f  " +
"Q";

                os = PdfTypeStream.Create();
                PdfTypeDictionary dictionary = PdfTypeDictionary.Create();


                // The stream is initialised with this dictionary before the BBox and type keys are
                // set, and those keys are added to the same dictionary object afterwards.
                os.Init(System.Text.Encoding.ASCII.GetBytes(appearance), dictionary);
                dictionary.SetRectAt("BBox", new FS_RECTF { left = 0, bottom = 0, right = rect.Width, top = rect.Height });

                dictionary.SetNameAt("Type", "XObject");
                dictionary.SetNameAt("Subtype", "Form");
                dictionary.SetIntegerAt("FormType", 1);
            }
            catch (Exception e)
            {
                throw new Exception("Error creating text annotation appearance.", e);
            }
            return os;
        }
    }
}
