/*
 * Keeps a document's pen strokes inside an XMP object. Each stroke is a struct in the
 * CompressedPenData array holding the base64 of its zlib-compressed point text, plus start-time
 * ticks, time unit and erase flag. The constructor takes the stored format version; for version 0
 * it rewrites older data (uncompressed PenData points and plain base64 compressed items) into the
 * version 2 struct layout. getStrokes, setStrokes, appendStroke and removeLastStroke then read and
 * change that array in place. They use m_document_version to turn strokes to and from text, and
 * the XMP object passed in is shared state they modify directly.
 */
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using System.Linq;
using XmpCore;
using XmpCore.Options;

namespace Ixnetec.IDML
{
    class PenData
    {
        private const string WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";
        private XmpCore.IXmpMeta m_xmp;
        /// <summary>
        /// Selects the point text layout used by Point and Stroke; only 0 and 2 produce point
        /// fields.
        /// </summary>
        private uint m_document_version;

        public PenData(IXmpMeta xmp, string document_version)
        {
            m_xmp = xmp;
            // UInt32.Parse throws on non-numeric or negative text, so a bad version string fails
            // construction.
            m_document_version = UInt32.Parse(document_version);
            if (m_document_version == 0)
            {
                upgradeV1CompressedStrokes();
            }
        }

        /// <summary>
        /// Migrates version 0 data. Uncompressed strokes are compressed in the old layout and added
        /// to the old compressed list. Every entry is then decoded as version 0 and re-encoded with
        /// IDMF_VERSION. For example, the point text "10,20,5,blue," becomes "10,20,5,0,blue,"
        /// because t keeps its default "0".
        /// </summary>
        private void upgradeV1CompressedStrokes()
        {
            List<Stroke> uncompressedStrokes = readUncompressedStrokes();
            List<CompressedStroke> compressedStrokes = readCompressedStrokesV1();
            List<CompressedStroke> compressedStrokesV2 = new List<CompressedStroke>();
            if (uncompressedStrokes.Count() > 0)
            {
                foreach (Stroke stroke in uncompressedStrokes)
                {
                    compressedStrokes.Add(compressStroke(stroke, m_document_version));
                }
            }
            // With neither uncompressed nor compressed strokes present nothing is rewritten, and
            // m_document_version stays 0.
            if (compressedStrokes.Count() > 0)
            {
                foreach (CompressedStroke stroke in compressedStrokes)
                {
                    Stroke tempStroke = decompressStroke(stroke, 0);
                    if (tempStroke != null)
                    {
                        compressedStrokesV2.Add(compressStroke(tempStroke, Resources.IDMF_VERSION));
                    }
                }
                // Set to 2 before writing, so later reads decode the re-encoded strokes with the
                // five-field point layout; Resources.IDMF_VERSION is also 2.
                m_document_version = 2;
                // Both old properties are deleted before writing, so the migrated list fully
                // replaces the earlier contents.
                clearPenData();
                writeCompressedStrokes(compressedStrokesV2);
            }
        }

        /// <summary>
        /// Removes both the uncompressed and the compressed stroke arrays, leaving no pen data at
        /// all.
        /// </summary>
        private void clearPenData()
        {
            m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.PEN_DATA);
            m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA);
        }

        /// <summary>
        /// Strokes whose decompressed text holds no ';', such as a stroke saved with zero points,
        /// come back null and are left out of the result.
        /// </summary>
        public List<Stroke> getStrokes()
        {
            List<Stroke> returnList = new List<Stroke>();
            foreach (CompressedStroke compressed_stroke in readCompressedStrokes())
            {
                Stroke tempStroke = decompressStroke(compressed_stroke, m_document_version);
                if (tempStroke != null)
                {
                    returnList.Add(tempStroke);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Replaces all stored strokes, deleting the old uncompressed array as well, then writes
        /// the given ones in list order.
        /// </summary>
        public void setStrokes(List<Stroke> strokes)
        {
            clearPenData();
            appendStroke(strokes);
        }

        /// <summary>
        /// Adds the strokes after any already in CompressedPenData, encoding them with the current
        /// document version.
        /// </summary>
        public void appendStroke(List<Stroke> strokes)
        {
            List<CompressedStroke> compressedStrokes = new List<CompressedStroke>();
            foreach (Stroke stroke in strokes)
            {
                compressedStrokes.Add(compressStroke(stroke, m_document_version));
            }
            writeCompressedStrokes(compressedStrokes);
        }

        public void removeLastStroke()
        {
            // Index -1 addresses the last item of the XMP array, so this deletes the most recently
            // appended stroke.
            m_xmp.DeleteArrayItem(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA, -1);
        }

        /// <summary>
        /// XMP array indexes start at 1. Each PenData item holds a Stroke array of point structs
        /// with x, y, w and inkColor fields; t is not stored and keeps its default "0".
        /// </summary>
        private List<Stroke> readUncompressedStrokes()
        {
            List<Stroke> penData = new List<Stroke>();
            int numPenData = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.PEN_DATA);
            for (int i = 1; i <= numPenData; i++)
            {
                // Get each stroke
                String path = XmpPathFactory.ComposeArrayItemPath(Resources.PEN_DATA, i) + "/" + Resources.WGSS_NAMESPACE_PREFIX + "Stroke";
                int stroke_points = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, path);

                List<Point> stroke = new List<Point>();
                for (int j = 1; j <= stroke_points; j++)
                {
                    String temp_path = XmpPathFactory.ComposeArrayItemPath(path, j);
                    String xPath = temp_path + "/" + Resources.WGSS_NAMESPACE_PREFIX + "x";
                    String yPath = temp_path + "/" + Resources.WGSS_NAMESPACE_PREFIX + "y";
                    String wPath = temp_path + "/" + Resources.WGSS_NAMESPACE_PREFIX + "w";
                    String ink_color_Path = temp_path + "/" + Resources.WGSS_NAMESPACE_PREFIX + "inkColor";

                    String xVal = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, xPath);
                    String yVal = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, yPath);
                    String wVal = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, wPath);
                    String ink_color_Val = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, ink_color_Path);
                    Point next = new Point(xVal, yVal, wVal, ink_color_Val);
                    stroke.Add(next);
                }
                Stroke tempStroke = new Stroke(stroke);
                penData.Add(tempStroke);
            }
            return penData;
        }

        /// <summary>
        /// Version 1 compressed items are plain base64 strings with no struct fields. Their strokes
        /// take CompressedStroke defaults: start time is the moment of reading, the unit is
        /// milliseconds, and the erase flag is false.
        /// </summary>
        private List<CompressedStroke> readCompressedStrokesV1()
        {
            List<CompressedStroke> compressed_strokes = new List<CompressedStroke>();
            int numCompressedStrokes = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA);
            for (int i = 1; i <= numCompressedStrokes; i++)
            {
                String item = m_xmp.GetArrayItem(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA, i).ToString();
                byte[] item_data = XmpUtils.DecodeBase64(item);

                compressed_strokes.Add(new CompressedStroke(item_data));
            }
            return compressed_strokes;
        }

        private List<CompressedStroke> readCompressedStrokes()
        {
            List<CompressedStroke> compressed_strokes = new List<CompressedStroke>();
            int numCompressedStrokes = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA);
            for (int i = 1; i <= numCompressedStrokes; i++)
            {
                String item = XmpPathFactory.ComposeArrayItemPath(Resources.COMPRESSED_PEN_DATA, i);
                String itemPath = item + "/" + Resources.WGSS_NAMESPACE_PREFIX + "compressedStroke";
                String startTimePath = item + "/" + Resources.WGSS_NAMESPACE_PREFIX + "startTime";
                String ptuPath = item + "/" + Resources.WGSS_NAMESPACE_PREFIX + "pointTimeOffset";
                String erasePath = item + "/" + Resources.WGSS_NAMESPACE_PREFIX + "isErased";

                String compressed_stroke = m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, itemPath);
                long startTime = m_xmp.GetPropertyLong(WGSS_NAMESPACE_URI, startTimePath);
                int ptu = m_xmp.GetPropertyInteger(WGSS_NAMESPACE_URI, ptuPath);
                bool isErased = m_xmp.GetPropertyBoolean(WGSS_NAMESPACE_URI, erasePath);

                byte[] compressed_stroke_bytes = XmpUtils.DecodeBase64(compressed_stroke);
                // Start time is rebuilt from stored ticks, so DateTime.Kind is not kept, and the
                // stored integer is cast straight to pointTimeUnit.
                compressed_strokes.Add(new CompressedStroke(compressed_stroke_bytes, new DateTime(startTime), (Stroke.pointTimeUnit)ptu, isErased));
            }
            return compressed_strokes;
        }

        private void writeCompressedStrokes(List<CompressedStroke> strokes)
        {
            // The array is created as ordered if absent, and each appended item is an empty struct
            // whose fields are then filled in.
            PropertyOptions options = new PropertyOptions();
            options.IsArrayOrdered = true;

            PropertyOptions structOptions = new PropertyOptions();
            structOptions.IsStruct = true;

            foreach (CompressedStroke stroke in strokes)
            {
                // "[last()]" points at the item just appended, so the four fields land on the new
                // struct; the literal names match Resources.COMPRESSED_PEN_DATA and the wgss:
                // prefix.
                String itemPath = "CompressedPenData[last()]/wgss:compressedStroke";
                String itemTimePath = "CompressedPenData[last()]/wgss:startTime";
                String ptuPath = "CompressedPenData[last()]/wgss:pointTimeOffset";
                String erasePath = "CompressedPenData[last()]/wgss:isErased";
                String s = XmpUtils.EncodeBase64(stroke.compressed_stroke);
                m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.COMPRESSED_PEN_DATA, options, null, structOptions);
                m_xmp.SetProperty(WGSS_NAMESPACE_URI, itemPath, s);
                m_xmp.SetPropertyLong(WGSS_NAMESPACE_URI, itemTimePath, stroke.startTime.Ticks);
                m_xmp.SetPropertyInteger(WGSS_NAMESPACE_URI, ptuPath, (int)stroke.ptu);
                m_xmp.SetPropertyBoolean(WGSS_NAMESPACE_URI, erasePath, stroke.isErased);
            }
        }

        /// <summary>
        /// Turns the stroke into text in the requested layout, then zlib-compresses it, keeping
        /// time, unit and erase flag alongside.
        /// </summary>
        private CompressedStroke compressStroke(Stroke stroke, uint document_version)
        {
            return new CompressedStroke(ZlibStream.CompressString(stroke.toString(document_version)), stroke.startTime, stroke.ptu, stroke.isErased);
        }

        /// <summary>
        /// A ';' ends every serialised point, so text without one has no points and yields null;
        /// isErased is not passed on to the rebuilt stroke.
        /// </summary>
        private Stroke decompressStroke(CompressedStroke stroke, uint document_version)
        {
            string s = ZlibStream.UncompressString(stroke.compressed_stroke);
            if (s.Contains(";"))
            {
                return new Stroke(s, document_version, stroke.startTime, stroke.ptu);
            }
            return null;
        }
    }

    /// <summary>
    /// Holds one stroke's compressed bytes with its metadata; startTime defaults to the moment of
    /// construction and ptu to milliseconds.
    /// </summary>
    class CompressedStroke
    {
        internal byte[] compressed_stroke;
        internal DateTime startTime = DateTime.UtcNow;
        internal Stroke.pointTimeUnit ptu = Stroke.pointTimeUnit.Millisecond;
        internal bool isErased;

        internal CompressedStroke(byte[] compressed_stroke)
        {
            this.compressed_stroke = compressed_stroke;
        }

        internal CompressedStroke(byte[] compressed_stroke, DateTime start_time, Stroke.pointTimeUnit ptu, bool is_erased)
        {
            this.compressed_stroke = compressed_stroke;
            this.startTime = start_time;
            this.ptu = ptu;
            this.isErased = is_erased;
        }
    }
}
