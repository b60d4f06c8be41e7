using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Ixnetec.IDML.Exceptions;
using System.Text;

namespace Ixnetec.IDML
{
    /// <summary>
    /// Reads the document from the file and reads its metadata.
    /// </summary>
    public class Reader : LicensedConstructor, IDisposable
    {
        /// <summary>
        /// This path is static, so it is shared by all Reader instances; the last file read is the
        /// one finaliseMetadata writes to.
        /// </summary>
        internal static string DocumentFilePath
        {
            get
            {
                return m_document_file_path;
            }

            private set
            {
                m_document_file_path = value;
            }
        }

        private static string m_document_file_path = "";

        private string m_xmp_doc_block;
        private List<string> m_xmp_page_blocks;
        private List<string> m_xmp_field_blocks;
        private Document m_document;
        
        /// <summary>
        /// Instantiates an IDML reading class
        /// </summary>
        public Reader()
        {
            m_xmp_field_blocks = new List<string>();
            m_xmp_page_blocks = new List<string>();
            DocumentFilePath = "";
        }
        
        /// <summary>
        /// Reads a document, attempting to create a Document Object from its metadata if found
        /// </summary>
        /// <param name="filePath">The path to the file containing the metadata.</param>
        /// <exception cref="IDML.Exceptions.NonBarberaDocumentException">Thrown when the document has no Barbera metadata recognisable by the SDK</exception>
        /// <exception cref="IDML.Exceptions.IncompatibleVersionException">Thrown when the Document metadata version is incompatible with the SDK</exception>
        /// <exception cref="XMPException.XMPError">Thrown when the Document metadata has a misc error or is not XMP format</exception>
        /// <exception cref="IDML.Exceptions.BarcodeException">Thrown if the barcode data is invalid</exception>
        /// <see cref="IDML.Exceptions.NonBarberaDocumentException">NonBarberaDocumentException</see>
        /// <see cref="IDML.Exceptions.IncompatibleVersionException">IncompatibleVersionException</see>
        /// <see cref="IDML.Exceptions.BarcodeException">BarcodeException</see>
        /// <see href="https://developer.android.com/reference/com/adobe/xmp/XMPException.html">XMPException</see>
        public void readFromFile(string filePath)
        {
            DocumentFilePath = filePath;
            // Opened with default sharing, which lets other readers open the file too;
            // readFromStream disposes it.
            Stream fileStream = new FileStream(DocumentFilePath, FileMode.Open);
            readFromStream(fileStream);
        }

        /// <summary>
        /// Reads a document, attempting to create a Document Object from its metadata if found
        /// </summary>
        /// <param name="fileStream">The stream containing the metadata.</param>
        /// <exception cref="IDML.Exceptions.NonBarberaDocumentException">Thrown when the document has no Barbera metadata recognisable by the SDK</exception>
        /// <exception cref="IDML.Exceptions.IncompatibleVersionException">Thrown when the Document metadata version is incompatible with the SDK</exception>
        /// <exception cref="XMPException.XMPError">Thrown when the Document metadata has a misc error or is not XMP format</exception>
        /// <exception cref="IDML.Exceptions.BarcodeException">Thrown if the barcode data is invalid</exception>
        /// <see cref="IDML.Exceptions.NonBarberaDocumentException">NonBarberaDocumentException</see>
        /// <see cref="IDML.Exceptions.IncompatibleVersionException">IncompatibleVersionException</see>
        /// <see cref="IDML.Exceptions.BarcodeException">BarcodeException</see>
        /// <see href="https://developer.android.com/reference/com/adobe/xmp/XMPException.html">XMPException</see>
        public void readFromStream(Stream fileStream)
        {
            // The stream is disposed here even when the caller passed it in.
            using(fileStream){
                m_xmp_doc_block = null;
                m_xmp_page_blocks.Clear();
                m_xmp_field_blocks.Clear();
                getXMPIslandsFromStream(fileStream);

                if (m_xmp_doc_block != null)
                {
                    m_document = new Document(m_xmp_doc_block);

                    foreach (String page_block in m_xmp_page_blocks)
                    {
                        // Pages are parsed with the document's version, so the document packet has
                        // to be read first.
                        Page page = new Page(page_block, m_document.inkDocVersion);
                        m_document.addPage(page);
                    }

                    foreach (String field_block in m_xmp_field_blocks)
                    {
                        Field field = new Field(field_block, m_document.inkDocVersion);
                        // A field is attached to every page whose FieldIDList holds its pdfID, and
                        // is dropped when no page lists it.
                        foreach (Page page in m_document.pages)
                        {
                            if (page.fieldIDList.Contains(field.pdfID))
                                page.addField(field);
                        }
                    }
                } else
                {
                    throw new NonBarberaDocumentException("Stream contains no Barbera Metadata");
                }
            }
        }

        /// <summary>
        /// Gets the Document Object constructed from the read file or stream.
        /// </summary>
        public Document document
        {
            get
            {
                return m_document;
            }
        }

        /// <summary>
        /// Scans text lines and gathers from a line holding "&lt;?xpacket begin" through the line
        /// holding "&lt;?xpacket end", then collapses whitespace so the level marker matches
        /// whatever its formatting. A later document packet replaces an earlier one.
        /// </summary>
        private void getXMPIslandsFromStream(Stream file_stream)
        {
            StreamReader sr = new StreamReader(file_stream);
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
                    String condensedXml = Regex.Replace(result.ToString(), @"\s+", " ");

                    if (condensedXml.Contains("<wgss:PacketType wgss:level=\"document\"/>"))
                    {
                        m_xmp_doc_block = condensedXml;
                    }
                    else if (condensedXml.Contains("<wgss:PacketType wgss:level=\"page\"/>"))
                    {
                        m_xmp_page_blocks.Add(condensedXml);
                    }
                    else if (condensedXml.Contains("<wgss:PacketType wgss:level=\"field\"/>"))
                    {
                        m_xmp_field_blocks.Add(condensedXml);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing after readFromStream alone, because only readFromFile sets the path.
        /// pdfPage is 1-based, hence the -1 for the page index.
        /// </summary>
        public void finaliseMetadata()
        {
            if (!String.IsNullOrEmpty(DocumentFilePath))
            {
                this.m_document.finalise(DocumentFilePath);
                foreach(var page in this.m_document.pages)
                {
                    page.finalise(DocumentFilePath);
                    foreach (var field in page.fields)
                    {
                        field.finalise(DocumentFilePath, Int32.Parse(page.pdfPage) -1);
                    }
                }
            }
        }


        void IDisposable.Dispose()
        {
        }
    }
}
