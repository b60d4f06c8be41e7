/*
 * Offers static helpers for detecting the metadata, for holding the licence, and for checking
 * versions. The detection helpers parse XMP text or a stream and ask the shared schema registry
 * for the namespace, or scan a whole file for xpacket blocks carrying a document, page or field
 * PacketType marker. setLicense stores the licence string and hands it to the validator, which
 * checkLicense and LicencePayload then rely on. checkVersion rejects format versions above
 * Resources.IDMF_VERSION.
 */
using System;
using System.IO;
using XmpCore;
using Ixnetec.IDML.Exceptions;
using System.Text.RegularExpressions;
using System.Text;
using Ixnetec.Licensing;

namespace Ixnetec.IDML
{
    public static class Utility
    {
        private static LicenseValidator m_license_validator = LicenseValidator.Instance;
        private static string m_licence = "";

        internal static string LicencePayload
        {
            get
            {                
                // Returns the second '.'-separated segment; "a.b.c" gives "b". With the initial
                // empty licence, or any licence lacking a '.', indexing throws.
                return m_licence.Split('.')[1].ToString();
            }
        }

        public static bool containsBarberaMetadata(Stream xmp_stream)
        {
            // The parsed result is discarded. Parsing fails with an exception on invalid XMP, and
            // the answer comes from the process-wide schema registry rather than from this parsed
            // object.
            XmpMetaFactory.Parse(xmp_stream);
            return XmpMetaFactory.SchemaRegistry.Namespaces.ContainsKey(Resources.WGSS_NAMESPACE_URI);
        }

        public static bool containsBarberaMetadata(string xmp_string)
        {
            XmpMetaFactory.ParseFromString(xmp_string);
            return XmpMetaFactory.SchemaRegistry.Namespaces.ContainsKey(Resources.WGSS_NAMESPACE_URI);
        }

        public static bool fileContainsBarberaMetadata(Stream fileStream)
        {
           return getXMPIslandsFromStream(fileStream);
        }

        /// <summary>
        /// Reads the stream to its end without stopping at the first match. Lines between
        /// "&lt;?xpacket begin" and "&lt;?xpacket end" are joined, and a missing end collects to
        /// end of stream. The StreamReader is not disposed, so the stream itself is not closed
        /// here.
        /// </summary>
        private static bool getXMPIslandsFromStream(Stream fileStream)
        {
            bool isIDML = false;
            StreamReader sr = new StreamReader(fileStream);
            String line;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Contains("<?xpacket begin"))
                {
                    StringBuilder result = new StringBuilder();
                    do
                    {
                        result.AppendLine(line);
                        if (line.Contains("<?xpacket end"))
                        {
                            break;
                        }
                        line = sr.ReadLine();
                    } while (line != null);
                    // Collapses every whitespace run to one space, so a PacketType tag split
                    // across lines or indented still matches the single-space patterns below.
                    String condensedXml = Regex.Replace(result.ToString(), @"\s+", " ");

                    if (condensedXml.Contains("<wgss:PacketType wgss:level=\"document\"/>"))
                    {
                        isIDML = true;
                    }
                    else if (condensedXml.Contains("<wgss:PacketType wgss:level=\"page\"/>"))
                    {
                        isIDML = true;
                    }
                    else if (condensedXml.Contains("<wgss:PacketType wgss:level=\"field\"/>"))
                    {
                        isIDML = true;
                    }

                }
            }
            return isIDML;
        }

        public static void setLicense(string licence)
        {
            m_licence = licence;
            m_license_validator.SetLicense(m_licence);
        }

        internal static bool checkLicense(string feature)
        {
            return m_license_validator.HasFeature(feature);
        }

        /// <summary>
        /// Versions 0 to 2 pass; for example, 3 throws IncompatibleVersionException naming both
        /// numbers.
        /// </summary>
        internal static void checkVersion(uint version)
        {
            if (version > Resources.IDMF_VERSION)
            {
                throw new IncompatibleVersionException("Opened document with IDMF v" + version + ", this IDML only supports up to v" + Resources.IDMF_VERSION);
            }
        }

    }
}
