/*
 * Embeds a subset of a TrueType font into a Patagames PDF document by having the Debenu library
 * build the font first. The constructor loads an embedded PDF into the given PDFLibrary and
 * selects its first page, giving a scratch document. AddSubsettedFont adds the subsetted font to
 * that scratch document, saves it to bytes and reopens it with Patagames. It then deep-copies the
 * resulting font dictionary into the target document under a resource name the caller chooses.
 * CopyDictionaryTree and CopyArrayTree call each other to rebuild that object tree in the target.
 * The font id kept from AddSubsettedFont is what GetFontCharacterCodes uses later, and Dispose
 * removes the scratch document from the shared library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DebenuPDFLibraryDLL1614;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Ixnetec.SignPro.Services.Extensions;

namespace Ixnetec.SignPro.Services.Debenu
{
    /// <summary>
    /// Holds one scratch document inside a PDFLibrary that it does not own; disposing removes a
    /// document from the library but leaves the library itself to its owner.
    /// </summary>
    internal class DebenuFont : IDisposable
    {
        /// <summary>
        /// Manifest resource name of the scratch PDF; if the assembly has no such resource, the
        /// constructor loads nothing into the library.
        /// </summary>
        private const string TestDocumentResource = "Ixnetec.SignPro.Assets.TestDoc.pdf";

        private readonly PDFLibrary _dpl;
        /// <summary>
        /// Id returned by the most recent AddTrueTypeSubsettedFont call; it stays 0 until
        /// AddSubsettedFont runs, and AddSubsettedFont treats 0 as the font not having been added.
        /// </summary>
        private int _fontId;

        internal DebenuFont(PDFLibrary dpl)
        {
            _dpl = dpl;

            // Reads the resource into a single buffer of its full length and loads it as a
            // document; page 1 is selected only when LoadFromString returns 1, which the code
            // treats as success.
            using (Stream embeddedPdf = Assembly.GetExecutingAssembly().GetManifestResourceStream(TestDocumentResource))
            {
                if (embeddedPdf != null)
                {
                    var buffer = new byte[embeddedPdf.Length];
                    embeddedPdf.Read(buffer, 0, (int)embeddedPdf.Length);

                    if (_dpl.LoadFromString(buffer, null) == 1)
                    {
                        _dpl.SelectPage(1);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Removes whichever document is selected at the time of the call, which is the scratch
            // document only if nothing else has been selected on the shared library since.
            if (_dpl != null && _dpl.SelectedDocument() != 0)
            {
                _dpl.RemoveDocument(_dpl.SelectedDocument());
            }
        }

        /// <summary>
        /// Returns true only when the font was added, a font resource whose key starts with
        /// QuickPDF was found on the scratch page, and the copy finished. On success dstDict gains
        /// an indirect reference named fontName that points to the copied font dictionary inside
        /// dstDoc.
        /// </summary>
        internal bool AddSubsettedFont(PdfDocument dstDoc, PdfTypeDictionary dstDict, string fontTitle, string fontName, string fontSubsetChars)
        {
            var retVal = false;

            if (_dpl != null && _dpl.SelectedDocument() != 0)
            {
                // Each call adds another font to the scratch document and overwrites _fontId, so
                // GetFontCharacterCodes always works with the font from the latest call.
                _fontId = _dpl.AddTrueTypeSubsettedFont(fontTitle, fontSubsetChars, 0);
                _dpl.SelectFont(_fontId);

                if (_fontId != 0)
                {
                    // Saving the scratch document to bytes and loading them with Patagames lets
                    // the Patagames object model read the font objects that Debenu wrote.
                    var testPdf = PdfDocument.Load(_dpl.SaveToString());
                    var testPage = testPdf.Pages[_dpl.SelectedPage() - 1]; // Patagames is zero-based
                    var testDictionary = testPage.Dictionary;

                    if (testDictionary.ContainsKey("Resources") &&
                        testDictionary["Resources"].TryAs<PdfTypeDictionary>().ContainsKey("Font"))
                    {
                        // Takes the first matching entry in enumeration order and stops there; if
                        // no key matches, dstDict is left untouched and the method returns false.
                        foreach (KeyValuePair<string, PdfTypeBase> fontSet in testDictionary["Resources"].TryAs<PdfTypeDictionary>()["Font"].TryAs<PdfTypeDictionary>())
                        {
                            if (fontSet.Key.StartsWith("QuickPDF"))
                            {
                                var srcDict = fontSet.Value.TryAs<PdfTypeDictionary>();
                                // The new font dictionary is registered as an indirect object of
                                // dstDoc and referenced from dstDict under fontName before it is
                                // filled, so the whole copied tree hangs off that one reference.
                                var dstIndirectList = PdfIndirectList.FromPdfDocument(dstDoc);
                                var fontIndirect = PdfTypeDictionary.Create();
                                dstIndirectList.Add(fontIndirect);
                                dstDict.SetIndirectAt(fontName, dstIndirectList, fontIndirect);
                                retVal = CopyDictionaryTree(srcDict, fontIndirect, dstIndirectList);
                                break;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        internal byte[] GetFontCharacterCodes(string str)
        {
            // Reselects the stored font because other code using the shared PDFLibrary may have
            // selected a different font since AddSubsettedFont ran.
            _dpl.SelectFont(_fontId);
            return _dpl.GetFontCharacterCodesToString(str);
        }

        /// <summary>
        /// Fills dstDict with a deep copy of srcDict, building every nested object anew in the
        /// document behind dstIndirectList. Indirect entries become new indirect objects referenced
        /// from dstDict, and direct entries are copied inline, so the copy keeps the source's split
        /// between references and inline values. Each reference is followed separately, so an
        /// object reached from two keys is copied twice. Object types not handled by a case are
        /// skipped. The method returns true whenever it finishes, and errors surface as exceptions.
        /// </summary>
        private bool CopyDictionaryTree(PdfTypeDictionary srcDict, PdfTypeDictionary dstDict, PdfIndirectList dstIndirectList)
        {
            foreach (KeyValuePair<string, PdfTypeBase> dictPair in srcDict)
            {
                if (dictPair.Value is PdfTypeIndirect)
                {
                    var pdfTypeIndirect = dictPair.Value as PdfTypeIndirect;
                    // The switch works on the type of the object the reference points to, not on
                    // the reference wrapper.
                    switch (pdfTypeIndirect.Direct.ObjectType)
                    {
                        case IndirectObjectTypes.Dictionary:
                            {
                                // The child is registered in dstIndirectList, attached to dstDict
                                // by reference, and only then filled by the recursive call.
                                PdfTypeDictionary childDict = PdfTypeDictionary.Create();
                                dstIndirectList.Add(childDict);
                                dstDict.SetIndirectAt(dictPair.Key, dstIndirectList, childDict);
                                if (!CopyDictionaryTree(pdfTypeIndirect.Direct as PdfTypeDictionary, childDict, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyDictionaryTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Stream:
                            {
                                // Copies Length bytes read from the source stream into a new
                                // stream whose dictionary starts empty, then fills that dictionary
                                // from the source stream's dictionary by recursion.
                                PdfTypeStream childStream = PdfTypeStream.Create();
                                dstIndirectList.Add(childStream);
                                dstDict.SetIndirectAt(dictPair.Key, dstIndirectList, childStream);
                                var childStreamDict = PdfTypeDictionary.Create();
                                var childStreamData = new byte[((PdfTypeStream)pdfTypeIndirect.Direct).Length];
                                (pdfTypeIndirect.Direct as PdfTypeStream).Read(0, ((PdfTypeStream)pdfTypeIndirect.Direct).Length, childStreamData);
                                childStream.Init(childStreamData, childStreamDict);
                                if (!CopyDictionaryTree((pdfTypeIndirect.Direct as PdfTypeStream).Dictionary, childStreamDict, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyDictionaryTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Array:
                            {
                                PdfTypeArray childArray = PdfTypeArray.Create();
                                dstIndirectList.Add(childArray);
                                dstDict.SetIndirectAt(dictPair.Key, dstIndirectList, childArray);
                                if (!CopyArrayTree(pdfTypeIndirect.Direct as PdfTypeArray, childArray, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyArrayTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Boolean:
                        case IndirectObjectTypes.Name:
                        case IndirectObjectTypes.String:
                        case IndirectObjectTypes.Number:
                            // If adding a scalar throws, the exception is caught and that key is
                            // left out of the copy while the remaining entries are still copied.
                            try
                            {
                                dstDict.Add(dictPair.Key, pdfTypeIndirect.Direct.Clone(false));
                            }
                            catch (Exception)
                            {
                            }
                            break;
                    }
                }
                else // it's just a straight ole object
                {
                    // Direct values are attached with SetAt and are not added to dstIndirectList;
                    // only indirect references found deeper in them create new indirect objects.
                    switch (dictPair.Value.ObjectType)
                    {
                        case IndirectObjectTypes.Dictionary:
                            {
                                PdfTypeDictionary childDict = PdfTypeDictionary.Create();
                                // Attached inline under the same key, then filled recursively,
                                // mirroring the indirect case without registration.
                                dstDict.SetAt(dictPair.Key, childDict);
                                if (!CopyDictionaryTree(dictPair.Value as PdfTypeDictionary, childDict, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyDictionaryTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Stream:
                            {
                                // Same byte-and-dictionary copy as the indirect stream case, but
                                // the new stream sits inline in dstDict.
                                PdfTypeStream childStream = PdfTypeStream.Create();
                                dstDict.SetAt(dictPair.Key, childStream);
                                var childStreamDict = PdfTypeDictionary.Create();
                                var childStreamData = new byte[((PdfTypeStream)dictPair.Value).Length];
                                ((PdfTypeStream)dictPair.Value).Read(0, ((PdfTypeStream)dictPair.Value).Length, childStreamData);
                                childStream.Init(childStreamData, childStreamDict);
                                if (!CopyDictionaryTree(((PdfTypeStream)dictPair.Value).Dictionary, childStreamDict, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyDictionaryTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Array:
                            {
                                PdfTypeArray childArray = PdfTypeArray.Create();
                                dstDict.SetAt(dictPair.Key, childArray);
                                if (!CopyArrayTree(dictPair.Value as PdfTypeArray, childArray, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyArrayTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Boolean:
                        case IndirectObjectTypes.Name:
                        case IndirectObjectTypes.String:
                        case IndirectObjectTypes.Number:
                            // Scalars stored directly in the dictionary are handled as in the
                            // indirect case: a failure to add is caught and the key is dropped.
                            try
                            {
                                dstDict.Add(dictPair.Key, dictPair.Value.Clone(false));
                            }
                            catch (Exception)
                            {
                            }
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Appends a deep copy of each srcArray item to dstArray in source order, handling indirect
        /// and inline items as CopyDictionaryTree does and calling it for dictionaries and stream
        /// dictionaries. Unlike the dictionary copy, scalar items are added without a catch, so a
        /// failure there propagates out through AddSubsettedFont. It returns true whenever it
        /// finishes.
        /// </summary>
        private bool CopyArrayTree(PdfTypeArray srcArray, PdfTypeArray dstArray, PdfIndirectList dstIndirectList)
        {
            foreach (PdfTypeBase item in srcArray)
            {
                if (item is PdfTypeIndirect)
                {
                    var temp = item as PdfTypeIndirect;
                    switch (temp.Direct.ObjectType)
                    {
                        case IndirectObjectTypes.Dictionary:
                            {
                                PdfTypeDictionary childDict = PdfTypeDictionary.Create();
                                dstIndirectList.Add(childDict);
                                // Passing dstIndirectList makes the array entry refer to the
                                // registered child rather than hold it inline, matching
                                // SetIndirectAt in the dictionary copy.
                                dstArray.Add(childDict, dstIndirectList);
                                if (!CopyDictionaryTree(temp.Direct as PdfTypeDictionary, childDict, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyDictionaryTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Stream:
                            {
                                PdfTypeStream childStream = PdfTypeStream.Create();
                                dstIndirectList.Add(childStream);
                                dstArray.Add(childStream, dstIndirectList);
                                PdfTypeDictionary childStreamDict = PdfTypeDictionary.Create();
                                var childStreamData = new byte[((PdfTypeStream)temp.Direct).Length];
                                (temp.Direct as PdfTypeStream).Read(0, ((PdfTypeStream)temp.Direct).Length, childStreamData);
                                childStream.Init(childStreamData, childStreamDict);
                                if (!CopyDictionaryTree((temp.Direct as PdfTypeStream).Dictionary, childStreamDict, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyDictionaryTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Array:
                            {
                                PdfTypeArray childArray = PdfTypeArray.Create();
                                dstIndirectList.Add(childArray);
                                dstArray.Add(childArray, dstIndirectList);
                                if (!CopyArrayTree(temp.Direct as PdfTypeArray, childArray, dstIndirectList))
                                {
                                    throw new Exception("FontHelper:CopyArrayTree failure");
                                }
                            }
                            break;
                        case IndirectObjectTypes.Boolean:
                        case IndirectObjectTypes.Name:
                        case IndirectObjectTypes.String:
                        case IndirectObjectTypes.Number:
                            // No exception handling here, so a scalar that fails to add stops the
                            // whole copy.
                            dstArray.Add(temp.Direct.Clone(false));
                            break;
                    }
                }
                else // it's just a straight ole object
                {
                    // Inline items are appended without registration; only indirect references
                    // found inside them become new indirect objects.
                    switch (item.ObjectType)
                    {
                        case IndirectObjectTypes.Dictionary:
                            PdfTypeDictionary childDict = PdfTypeDictionary.Create();
                            dstArray.Add(childDict);
                            if (!CopyDictionaryTree(item as PdfTypeDictionary, childDict, dstIndirectList))
                            {
                                throw new Exception("FontHelper:CopyDictionaryTree failure");
                            }
                            break;
                        case IndirectObjectTypes.Stream:
                            PdfTypeStream childStream = PdfTypeStream.Create();
                            dstArray.Add(childStream);
                            PdfTypeDictionary childStreamDict = PdfTypeDictionary.Create();
                            // Copies Length bytes of the inline stream and rebuilds its dictionary
                            // in the same way as the other stream cases.
                            var childStreamData = new byte[((PdfTypeStream)item).Length];
                            ((PdfTypeStream)item).Read(0, ((PdfTypeStream)item).Length, childStreamData);
                            childStream.Init(childStreamData, childStreamDict);
                            if (!CopyDictionaryTree(((PdfTypeStream)item).Dictionary, childStreamDict, dstIndirectList))
                            {
                                throw new Exception("FontHelper:CopyDictionaryTree failure");
                            }
                            break;
                        case IndirectObjectTypes.Array:
                            PdfTypeArray childArray = PdfTypeArray.Create();
                            dstArray.Add(childArray);
                            if (!CopyArrayTree(item as PdfTypeArray, childArray, dstIndirectList))
                            {
                                throw new Exception("FontHelper:CopyArrayTree failure");
                            }
                            break;
                        case IndirectObjectTypes.Boolean:
                        case IndirectObjectTypes.Name:
                        case IndirectObjectTypes.String:
                        case IndirectObjectTypes.Number:
                            dstArray.Add(item.Clone(false));
                            break;
                    }
                }
            }

            return true;
        }
    }
}
