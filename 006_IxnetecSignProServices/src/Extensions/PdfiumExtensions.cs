using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Primitives;

namespace Ixnetec.SignPro.Services.Extensions
{
    /// <summary>
    /// Various extensions to make it easier to work with pdfium
    /// </summary>
    public static class PdfiumExtensions
    {
        /// <summary>
        /// Performs deep removal on a PDF dictionary.
        /// </summary>
        /// <param name="dict">A dictionary to remove from</param>
        /// <param name="document">A document where object has been removed from</param>
        public static void DeleteTreeRecursive(this PdfTypeDictionary dict, PdfDocument document)
        {
            // The dictionary has entries removed at the end of each pass while it is being
            // iterated, so the enumerator must tolerate changes to the collection.
            foreach (var item in dict)
            {
                // If this is an indirect object
                if (item.Value is PdfTypeIndirect ind)
                {
                    // Take direct value
                    var direct = ind.Direct;

                    // If this is dictionary
                    if (direct is PdfTypeDictionary innerDict)
                    {
                        // Delete this dictionary
                        DeleteTreeRecursive(innerDict, document);
                    }
                    // If this is a stream
                    else if (direct is PdfTypeStream innerStream)
                    {
                        // Delete objects inside the stream dictionary
                        DeleteTreeRecursive(innerStream.Dictionary, document);
                    }
                    // If this is an array
                    else if (direct is PdfTypeArray innerArray)
                    {
                        // Arrays are only emptied, not walked, so indirect objects they reference
                        // stay in the document.
                        innerArray.Clear();
                    }

                    // Remove indirect object from document
                    PdfCrossReferenceTable.FromPdfDocument(document).Remove(ind.Number);
                    // The object is dropped from both the cross-reference table and the indirect
                    // list so it is no longer written on save.
                    PdfIndirectList.FromPdfDocument(document).Remove(ind.Number);
                }
                else
                {
                    // Direct children belong only to this parent, so they are emptied but have no
                    // object number to remove.
                    var dir = item.Value;
                    // If this is dictionary
                    if (dir is PdfTypeDictionary innerDict)
                    {
                        // Delete this dictionary
                        DeleteTreeRecursive(innerDict, document);
                    }
                    // If this is a stream
                    else if (dir is PdfTypeStream innerStream)
                    {
                        // Delete objects inside the stream dictionary
                        DeleteTreeRecursive(innerStream.Dictionary, document);
                    }
                    // If this is an array
                    else if (dir is PdfTypeArray innerArray)
                    {
                        innerArray.Clear();
                    }
                }
                // Remove the object from the parent dictionary
                dict.Remove(item.Key);
            }
        }

        /// <summary>
        /// The same as As method but also if <paramref name="self"/> is PdfTypeIndirect
        /// than the method will check the underlying object
        /// </summary>
        public static T TryAs<T>(this PdfTypeBase self) where T : PdfTypeBase
        {
            // Only an exact type match is returned as is; a subclass of T falls through to the
            // indirect check and yields null.
            if (typeof(T) == self.GetType())
                return (T)self;

            // A direct object of the wrong type, or an indirect object whose target is not T,
            // gives null instead of throwing.
            if (self is PdfTypeIndirect ind && ind.Direct is T)
            {
                return ind.Direct.As<T>(true);
            }

            return null;
        }

        /// <summary>
        /// Returns the property of type <see cref="T"/> at path <paramref name="path"/>.
        /// Path should use "/" (forward slash) as a delimiter and start from the main dictionary.
        /// Examples of <paramref name="path"/>: "N", "EF", "Annots", "V/Kids",
        /// "Type/Page/Resources/Subtype/Image/BBox"
        /// If <paramref name="path"/> is pointing to an object with an other type then
        /// returns null. If this is an indirect object then the function dereferences it.
        /// </summary>
        public static T TryGetValue<T>(this PdfTypeDictionary self, string path)
            where T : PdfTypeBase
        {
            // Despite the documented "/" format, any of these characters splits the path, so a key
            // containing one of them cannot be reached.
            var outerNames = path.Split('\\', '.', ' ', '/', ',', '|');
            var dict = self;

            for (var i = 0; i < outerNames.Length; i++)
            {
                var name = outerNames[i];

                // Set to null when an intermediate value is not a dictionary, which ends the walk.
                if (dict == null)
                    return null;

                if (dict.ContainsKey(name))
                {
                    var item = dict[name];

                    // Only the last segment is converted to T; every earlier segment has to
                    // resolve to a dictionary.
                    if (i == outerNames.Length - 1)
                    {
                        if (item is PdfTypeIndirect ind)
                            return ind.Direct.As<T>(true);
                        return item.As<T>(true);
                    }

                    if (item is PdfTypeIndirect indirect)
                        dict = indirect.Direct.As<PdfTypeDictionary>(true);
                    else
                        dict = item.As<PdfTypeDictionary>(true);
                }
                else
                {
                    return null;
                }
            }

            // Reached only for paths that split into no segments.
            return null;
        }

        /// <summary>
        /// Gets the dictionary with a specific subtype.
        /// </summary>
        /// <param name="pdfTypeArray">The PDF type array.</param>
        /// <param name="subtype">The subtype.</param>
        /// <param name="n">The dictionary nth index from which to capture.</param>
        /// <param name="indirect">The indirect object that can be used to remove the dictionary.</param>
        /// <param name="indexInArray">The dictionary index within the input array</param>
        /// <returns>The dictionary with a specific subtype.</returns>
        public static PdfTypeDictionary TryGetNthPdfDictionaryWithSubtype(
            this PdfTypeArray pdfTypeArray, string subtype, int n, out PdfTypeIndirect indirect, out int indexInArray)
        {
            indirect = null;
            indexInArray = -1;
            // Starting at -1 makes the first match count 0, so n is a zero-based index among
            // matching dictionaries.
            int subtypeCount = -1;
            for (int i = 0; i < pdfTypeArray.Count; i++)
            {
                var curItem = pdfTypeArray[i];
                var asDict = TryAs<PdfTypeDictionary>(curItem);

                if (asDict == null)
                    continue;

                // A dictionary without a /Subtype name is skipped as a non-match.
                var itemSubtype = asDict.ContainsKey("Subtype") && asDict["Subtype"] != null
                    ? TryAs<PdfTypeName>(asDict["Subtype"])
                    : null;

                // Counts only on a match, so after the nth match any following dictionary also
                // satisfies the check below; returning right away keeps the hit on the match
                // itself.
                if (itemSubtype != null && itemSubtype.Value == subtype)
                {
                    subtypeCount++;
                }

                if (subtypeCount == n)
                {
                    // Null when the array held the dictionary directly, in which case indexInArray
                    // is the only handle for removing it.
                    indirect = curItem as PdfTypeIndirect;
                    indexInArray = i;
                    return asDict;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts standard PDFium rectangle structure into <see cref="Quadrilateral"/>
        /// </summary>
        /// <param name="rectFs">PDFium rectangle structure which needs to be converted</param>
        /// <returns>Converted rectangle</returns>
        public static Quadrilateral ToQuadrilateral(this FS_RECTF rectFs)
        {
            // Min and Max normalise the corners, so the size is never negative whichever way top
            // and bottom are ordered.
            Rect rect = new Rect(
                System.Math.Min(rectFs.left, rectFs.right),
                System.Math.Min(rectFs.top, rectFs.bottom),
                System.Math.Max(rectFs.left, rectFs.right) - System.Math.Min(rectFs.left, rectFs.right),
                System.Math.Max(rectFs.top, rectFs.bottom) - System.Math.Min(rectFs.top, rectFs.bottom));

            // Points run bottom-left, bottom-right, top-left, top-right, taking the larger y as
            // Top as in PDF space.
            return new Quadrilateral()
            {
                X1 = rect.Left,
                X2 = rect.Right,
                X3 = rect.Left,
                X4 = rect.Right,
                Y1 = rect.Bottom,
                Y2 = rect.Bottom,
                Y3 = rect.Top,
                Y4 = rect.Top
            };
        }

        /// <summary>
        /// Calculates union between all elements in this collection.
        /// </summary>
        /// <param name="rects">Rectangle collection to be unioned</param>
        /// <returns>Union rectangle between all rectangles in this collection</returns>
        public static Rect ToUnionRect(this IEnumerable<FS_RECTF> rects)
        {
            // Initially unioned rect is empty
            Rect unionRect = Rect.Empty;

            // Iterating through rects calculating union
            foreach (var rectFs in rects)
            {
                var rect = new Rect(
                    System.Math.Min(rectFs.left, rectFs.right),
                    System.Math.Min(rectFs.top, rectFs.bottom),
                    System.Math.Max(rectFs.left, rectFs.right) - System.Math.Min(rectFs.left, rectFs.right),
                    System.Math.Max(rectFs.top, rectFs.bottom) - System.Math.Min(rectFs.top, rectFs.bottom));

                // Union with Rect.Empty yields the other rectangle, so an empty collection returns
                // Rect.Empty.
                unionRect.Union(rect);
            }

            return unionRect;
        }

        /// <summary>
        /// Checks whether there is an equivalent <see cref="FormFieldType"/> for this <see cref="FormFieldTypesEx"/>
        /// </summary>
        /// <param name="pdfiumType">PDFium form field type</param>
        /// <param name="signProType">SignPro form field type</param>
        /// <returns>True if both types are equivalent. In opposite case returns false.</returns>
        public static bool EqualsSignProType(this FormFieldTypesEx pdfiumType, FormFieldType signProType)
        {
            return
                signProType == FormFieldType.SignatureField && pdfiumType == FormFieldTypesEx.FPDF_FORMFIELD_SIGNATURE ||               // Signature field mapping
                signProType == FormFieldType.TextField && pdfiumType == FormFieldTypesEx.FPDF_FORMFIELD_TEXTFIELD ||                        // Text field mapping
                signProType == FormFieldType.CheckBoxField && pdfiumType == FormFieldTypesEx.FPDF_FORMFIELD_CHECKBOX ||                     // Check box field mapping
                signProType == FormFieldType.ComboBoxField && pdfiumType == FormFieldTypesEx.FPDF_FORMFIELD_COMBOBOX ||                     // Combo box field mapping
                signProType == FormFieldType.ListBoxField && pdfiumType == FormFieldTypesEx.FPDF_FORMFIELD_LISTBOX;                         // List box field mapping
        }
    }
}
