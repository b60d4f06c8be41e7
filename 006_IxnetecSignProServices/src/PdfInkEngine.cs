/*
 * Collects ink from the ink engine callback as PDF content. Stroke operators are appended to a
 * text buffer. Each addNamedPatternObj call adds a shading stream and a Type 2 pattern to the
 * document's indirect objects and files them under generated names in resource dictionaries. The
 * first such call also adds an ExtGState with OPM 1 and appends a gs operator that selects it.
 * GetStreamContent wraps the buffer in q/Q, and the Get…Dict methods return the dictionaries whose
 * names that content uses.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Text;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using static CytaDex.Interop.InkEnginePDF;
using Ixnetec.SignPro.Services.Exceptions;

namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// InkEngine implementation of a <see cref="ICallback"/> for Pdfium reference.
    /// </summary>
    /// <inheritdoc />
    internal class PdfInkEngine : ICallback
    {
        /// <summary>
        /// New objects take their object numbers from this list, which is bound to the document.
        /// </summary>
        private readonly PdfIndirectList _indirectObjects;
        private readonly StringBuilder _appContent;
        private readonly PdfTypeDictionary _patternDict;
        private readonly PdfTypeDictionary _shadingDict;
        private readonly PdfTypeDictionary _extGStateDict;

        /// <summary>
        /// Ensures the ExtGState is created and selected only once per engine instance.
        /// </summary>
        private bool _isFirstStroke;

        /// <summary>
        /// Constructs a new instance of the <see cref="PdfInkEngine"/> populated with a
        /// specific <see cref="PdfDocument"/>.
        /// </summary>
        public PdfInkEngine(PdfDocument pdfDoc)
        {
            _indirectObjects = PdfIndirectList.FromPdfDocument(pdfDoc);
            _appContent = new StringBuilder();
            _patternDict = PdfTypeDictionary.Create();
            _shadingDict = PdfTypeDictionary.Create();
            _extGStateDict = PdfTypeDictionary.Create();
            _isFirstStroke = true;
        }

        public string? addNamedPatternObj(List<int> decodeArray, List<byte> shadingData,
            List<float> transformMatrix)
        {
            string? patternRef = null;

            try
            {
                string refId;

                // setup extGState
                if (_isFirstStroke)
                {
                    PdfTypeDictionary extGStateDict = PdfTypeDictionary.Create();
                    extGStateDict.SetNameAt("Type", "ExtGState");
                    extGStateDict.SetIntegerAt("OPM", 1);
                    _indirectObjects.Add(extGStateDict);
                    // Names are "SP" plus the object number, so object 57 becomes "SP57", unique
                    // within the document.
                    refId = "SP" + extGStateDict.ObjectNumber;
                    _extGStateDict.SetIndirectAt(refId, _indirectObjects, extGStateDict);
                    // The gs operator lands in the buffer wherever the first pattern is created,
                    // after any strokes added earlier.
                    _appContent.Append("/" + refId + " gs\n");
                    _isFirstStroke = false;
                }

                // create shading object (including dict)
                PdfTypeStream shadingObj = PdfTypeStream.Create();
                var shadingObjDict = PdfTypeDictionary.Create();
                // The dictionary is filled after Init through the same reference that Init
                // received.
                shadingObj.Init(shadingData.ToArray(), shadingObjDict);

                // Type 4 is a free-form triangle mesh; with 8-bit flags, 24-bit x and y, and three
                // 16-bit RGB components, each packed vertex is 1+3+3+6 = 13 bytes.
                shadingObjDict.SetIntegerAt("ShadingType", 4);
                shadingObjDict.SetNameAt("ColorSpace", "DeviceRGB");
                shadingObjDict.SetIntegerAt("BitsPerComponent", 16);
                shadingObjDict.SetIntegerAt("BitsPerCoordinate", 24);
                shadingObjDict.SetIntegerAt("BitsPerFlag", 8);
                var decodeArrayObj = PdfTypeArray.Create();
                // Decode needs ten values: x range, y range, then a min/max pair per RGB
                // component; fewer than ten entries throws and is wrapped below.
                decodeArrayObj.AddInteger(decodeArray[0]);
                decodeArrayObj.AddInteger(decodeArray[1]);
                decodeArrayObj.AddInteger(decodeArray[2]);
                decodeArrayObj.AddInteger(decodeArray[3]);
                decodeArrayObj.AddInteger(decodeArray[4]);
                decodeArrayObj.AddInteger(decodeArray[5]);
                decodeArrayObj.AddInteger(decodeArray[6]);
                decodeArrayObj.AddInteger(decodeArray[7]);
                decodeArrayObj.AddInteger(decodeArray[8]);
                decodeArrayObj.AddInteger(decodeArray[9]);
                shadingObjDict.SetAt("Decode", decodeArrayObj);
                _indirectObjects.Add(shadingObj);
                refId = "SP" + shadingObj.ObjectNumber;
                _shadingDict.SetIndirectAt(refId, _indirectObjects, shadingObj);

                // create pattern object (p3.16 "Type 2 Pattern Dictionaries")
                PdfTypeDictionary patternObj = PdfTypeDictionary.Create();
                patternObj.SetNameAt("Type", "Pattern");
                patternObj.SetIntegerAt("PatternType", 2);
                // transformMatrix needs six entries; it maps pattern space to the default space of
                // the content that uses it.
                patternObj.SetMatrixAt("Matrix", new FS_MATRIX(transformMatrix[0],
                    transformMatrix[1],
                    transformMatrix[2],
                    transformMatrix[3],
                    transformMatrix[4],
                    transformMatrix[5]));
                patternObj.SetIndirectAt("Shading", _indirectObjects, shadingObj);
                _indirectObjects.Add(patternObj);
                refId = "SP" + patternObj.ObjectNumber;
                _patternDict.SetIndirectAt(refId, _indirectObjects, patternObj);

                patternRef = refId;
            }
            catch (Exception ex)
            {
                // Objects added before the failure stay in the indirect list.
                throw new InkAnnotationException("Error creating InkEngine pattern object.", ex);
            }

            return patternRef;
        }

        public void addStroke(string str)
        {
            _appContent.Append(str);
        }

        public bool includeShading()
        {
            return true;
        }

        public string GetStreamContent()
        {
            // q/Q save and restore graphics state around the ink; for a buffer "abc" this yields
            // "q\nabcQ\n".
            return string.Format("q\n{0}Q\n", _appContent);
        }

        public PdfTypeDictionary GetPatternDict()
        {
            return _patternDict;
        }

        public PdfTypeDictionary GetShadingDict()
        {
            return _shadingDict;
        }

        public PdfTypeDictionary GetExtGStateDict()
        {
            return _extGStateDict;
        }
    }
}
