/*
 * Writes XMP text into a PDF as Metadata streams attached to the document catalog, a page, or
 * matching form-field annotations, using the Pdfium .NET wrapper. Each level has two forms. One
 * changes an already loaded PdfDocument and leaves saving to the caller. The other opens the file
 * at a path, changes it, and writes it back through saveToFile. All of them end in SetMetadata,
 * which replaces any existing Metadata entry of the target dictionary with a new indirect stream,
 * and saveToFile chooses an incremental save when isSigned finds a filled signature field.
 */
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using Patagames.Pdf.Net.Wrappers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixnetec.IDML {
    class PdfiumMetadata : IPdfMetadata {
        
        public void insertDocumentLevelMetadata(PdfDocument doc, string xmp) {
            SetMetadata(doc, xmp, doc.Root);
        }

        public void insertPageLevelMetadata(PdfDocument doc, string xmp, int pageIndex) {
            SetMetadata(doc, xmp, doc.Pages[pageIndex].Dictionary);
        }

        /// <summary>
        /// Every annotation on the page whose T entry (the PDF partial field name) equals pdfID
        /// gets the metadata, so duplicate names each receive a copy, and no match writes nothing.
        /// </summary>
        public void insertFieldLevelMetadata(PdfDocument doc, string xmp, int pageIndex, string pdfID) {
            checkPageHasAnnots(pageIndex, doc);
            foreach (var i in doc.Pages[pageIndex].Annots) {
                if (i.Dictionary.ContainsKey("T") && i.Dictionary["T"].As<PdfTypeString>(true).UnicodeString == pdfID) {
                    SetMetadata(doc, xmp, i.Dictionary);
                }
            }
        }

        public void insertDocumentLevelMetadata(string documentFilePath, string xmp) {
            // FileShare.ReadWrite lets saveToFile reopen the same path for writing while this read
            // stream is still open.
            using (FileStream fileStream = new FileStream(documentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                PdfDocument doc = PdfDocument.Load(fileStream, new PdfForms());
                SetMetadata(doc, xmp, doc.Root);
                saveToFile(documentFilePath, doc);
            }
        }

        public void insertPageLevelMetadata(string documentFilePath, string xmp, int pageIndex) {
            using (FileStream fileStream = new FileStream(documentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                PdfDocument doc = PdfDocument.Load(fileStream, new PdfForms());
                SetMetadata(doc, xmp, doc.Pages[pageIndex].Dictionary);
                saveToFile(documentFilePath, doc);
            }
        }

        /// <summary>
        /// Targets the annotation by its position btnIndex in the page's Annots array, not by field
        /// name, so btnIndex must be within that array's bounds.
        /// </summary>
        public void insertRadioButtonMetadata(PdfDocument doc, string metaString, int pageIndex, string fieldId, int btnIndex) {
            checkPageHasAnnots(pageIndex, doc);
            doc.FormFill.InterForm.Dictionary.Where(x => x.Key == fieldId);
            SetMetadata(doc, metaString, doc.Pages[pageIndex].Annots[btnIndex].Dictionary);
        }

        public void insertFieldLevelMetadata(string documentFilePath, string xmp, int pageIndex, string pdfID) {
            using (FileStream fileStream = new FileStream(documentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                PdfDocument doc = PdfDocument.Load(fileStream, new PdfForms());
                checkPageHasAnnots(pageIndex, doc);
                foreach (var i in doc.Pages[pageIndex].Annots) {
                    if (i.Dictionary.ContainsKey("T") && i.Dictionary["T"].As<PdfTypeString>(true).UnicodeString == pdfID) {
                        SetMetadata(doc, xmp, i.Dictionary);
                    }
                }
                saveToFile(documentFilePath, doc);
            }
        }

        /// <summary>
        /// Ensures the page dictionary has an Annots entry before the callers walk the page's
        /// annotations, adding an empty array registered as an indirect object when the key is
        /// absent.
        /// </summary>
        static void checkPageHasAnnots(int pageIndex, PdfDocument doc) {
            PdfTypeDictionary currentPageDictionary = doc.Pages[pageIndex].Dictionary;
            if (!currentPageDictionary.ContainsKey("Annots")) {
                PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(doc);
                PdfTypeArray array = PdfTypeArray.Create();
                indirectList.Add(array);
                currentPageDictionary.SetIndirectAt("Annots", indirectList, array);
            }
        }

        /// <summary>
        /// Reports a filled signature. The document needs an AcroForm entry, and some
        /// single-control field must have FT equal to Sig and a V dictionary holding Contents. Any
        /// BadFormatException from this walk yields false.
        /// </summary>
        static bool isSigned(PdfDocument document) {
            try {
                if (document != null && document.Root.ContainsKey("AcroForm")) {
                    MemoryStream stream = new MemoryStream();
                    document.FormFill?.ForceToKillFocus();

                    document.Save(stream, SaveFlags.Incremental);

                    PdfInteractiveForms form = document.FormFill.InterForm;
                    foreach (PdfPage page in document.Pages) {
                        foreach (PdfControl annotation in form.GetPageControls(page)) {
                            PdfField field = annotation.Field;
                            // Fields with zero or several controls are skipped, so only
                            // single-widget fields are tested as signatures.
                            if (field == null || field.Controls.Count != 1)
                                continue;

                            PdfTypeDictionary fieldDictionary = field.Dictionary;
                            if (fieldDictionary.ContainsKey("FT") && (fieldDictionary.GetStringBy("FT") == "Sig")) {
                                if (fieldDictionary.ContainsKey("V")) {
                                    PdfTypeDictionary dictionary = fieldDictionary["V"].TryAs<PdfTypeDictionary>();
                                    if (dictionary.ContainsKey("Contents"))
                                        return true;
                                }
                            }
                        }
                    }
                }
            } catch (BadFormatException) {
            }
            return false;
        }

        /// <summary>
        /// Serialises the whole document to memory before the file is opened with FileMode.Create,
        /// because that call truncates the file the document was loaded from.
        /// </summary>
        static void saveToFile(string documentFilePath, PdfDocument doc) {
            MemoryStream memoryStream = new MemoryStream();
            // An incremental save appends changes after the original bytes, which keeps an
            // existing signature's signed byte range unchanged; unsigned files are rewritten in
            // full.
            doc.Save(memoryStream, isSigned(doc) ? SaveFlags.Incremental : SaveFlags.NoIncremental);
            doc.Dispose();

            using (FileStream fileStream = new FileStream(documentFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) {
                // Save leaves the position at the end, and CopyTo copies from the current
                // position, so without this seek the file would be written empty.
                memoryStream.Seek(0, SeekOrigin.Begin);
                memoryStream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Builds an uncompressed XML Metadata stream, since the empty Filter array means no
        /// filter, from the UTF-8 bytes of the text. It then makes that stream an indirect object
        /// referenced from the given dictionary's Metadata key.
        /// </summary>
        internal void SetMetadata(PdfDocument pdfDocument, string metaString, PdfTypeDictionary dictionary) {
            PdfTypeStream metaStream = PdfTypeStream.Create();
            PdfTypeDictionary metaDict = PdfTypeDictionary.Create();

            byte[] metaBytes = System.Text.Encoding.UTF8.GetBytes(RemoveBom(metaString));
            metaStream.Init(metaBytes, metaDict);
            metaDict.SetNameAt("Type", "Metadata");
            metaDict.SetNameAt("Subtype", "XML");
            metaDict.SetAt("Filter", PdfTypeArray.Create());


            // An existing Metadata entry is assumed to be an indirect reference; its object number
            // is dropped from the key, the cross-reference table and the indirect list before the
            // new stream is added.
            if (dictionary.ContainsKey("Metadata")) {
                int number = (dictionary["Metadata"] as PdfTypeIndirect).Number;
                dictionary.Remove("Metadata");
                PdfCrossReferenceTable.FromPdfDocument(pdfDocument).Remove(number);
                PdfIndirectList.FromPdfDocument(pdfDocument).Remove(number);
            }
            // A PDF stream can only live as an indirect object, so the stream is added to the
            // indirect list and the dictionary stores a reference to its new number.
            PdfIndirectList reference = PdfIndirectList.FromPdfDocument(pdfDocument);
            int value = reference.Add(metaStream);
            dictionary.SetIndirectAt("Metadata", reference, value);
        }

        private static string RemoveBom(string xml) {
            int startIndex = xml.IndexOf('<');
            if (startIndex > 0) {
                xml = xml.Substring(startIndex, xml.Length - startIndex);
            }
            return xml;
        }
    }
}
