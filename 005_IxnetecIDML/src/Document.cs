/*
 * Wraps a document-level XMP metadata packet together with the pages added to it, and writes that
 * packet into a PDF. Each property reads or writes a value under one shared namespace, mostly as
 * fields of named structs through the two private struct helpers. Pages are kept in a list keyed
 * by uuid, but their own metadata is written by each page's finalise, not by this class. Calling
 * toXMP, directly or through either finalise overload, stamps the current format version and
 * licence payload into the packet before serializing it, so output also changes the stored packet.
 */
using System;
using System.Collections.Generic;
using XmpCore;
using XmpCore.Options;
using Patagames.Pdf.Net;


namespace Ixnetec.IDML {
	/// <summary>
	/// Document derives from LicensedConstructor, so the license check in the base constructor runs
	/// before either constructor body here, and a missing license throws before any packet is
	/// created.
	/// </summary>
	public class Document : LicensedConstructor {
		/// <summary>
		/// Namespace under which every property here is stored; Page and Field use the same value,
		/// so all three kinds of packet share one schema.
		/// </summary>
		private const string WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";
		private IXmpMeta m_xmp;
		/// <summary>
		/// Pages in insertion order; addPage keeps at most one entry per uuid value.
		/// </summary>
		private List<Page> m_pages;

		/**
        *  Constructor without XMP data
        */
		public Document() {
			m_pages = new List<Page>();
			// Maps the namespace to the wgss prefix in the library's global registry before the
			// empty packet is created and filled.
			XmpMetaFactory.SchemaRegistry.RegisterNamespace(WGSS_NAMESPACE_URI, "wgss:");
			m_xmp = XmpMetaFactory.Create();
			// Marks the packet as document level; Page and Field write the same struct field with
			// page or field, so a serialized packet shows which level it belongs to.
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "document");
		}

		/**
        *  Constructor with XMP data
        */
		public Document(string xmp) {
			// Parsing throws if the string is not valid XMP, before any other state is set.
			m_xmp = XmpMetaFactory.ParseFromString(xmp);
			m_pages = new List<Page>();
			// The level marker is written after parsing, so a parsed packet is labelled document
			// level whatever the input held.
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "document");

			// The inkDocVersion getter substitutes "0" for a missing version, so a packet without
			// one reaches checkVersion as 0; a non-numeric stored version makes UInt32.Parse
			// throw.
			if (inkDocVersion != null) {
				Utility.checkVersion(UInt32.Parse(inkDocVersion));
			}
		}

		/**
        *  Adds a page field to the list of pages in the document.     
        */
		public void addPage(Page page) {
			// A page with the same uuid is removed and the new one appended, so a replaced page
			// moves to the end of the list. The break matters because removing from the list
			// invalidates the foreach enumerator. Comparison is string equality, so two pages
			// whose uuid is null also count as duplicates.
			foreach (Page p in m_pages) {
				if (p.uuid == page.uuid) {
					m_pages.Remove(p);
					break;
				}
			}

			m_pages.Add(page);
		}

		/// <summary>
		/// Returns the live list, so adding to it directly skips addPage's uuid de-duplication.
		/// </summary>
		public List<Page> pages {
			get { return m_pages; }
		}

		/**
        *  Check if a element exists in the document XMP
        */
		public bool exists(string element_name) {
			return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, element_name);
		}

		/**
        *  Remove an element from the document 
        */
		public void eraseElement(string element_name) {
			m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, element_name);
		}

		/**
        *  Retrieve string value from StructField element
        */
		private string getXMPStructField(string element_name, string field_name) {
			// Returns null, not an empty string, when either the struct or the named field is
			// missing; for example, reading clientAppOS before any client app value is set gives
			// null.
			string r = null;

			if (exists(element_name) && m_xmp.DoesStructFieldExist(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name)) {
				r = m_xmp.GetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name).ToString();
			}

			return r;
		}

		/**
        *  Set string value of StructField element
        */
		private void setXMPStructField(string element_name, string field_name, string value) {
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name, value);
		}

		/// <summary>
		/// The string properties below each map onto one field of a struct property named in
		/// Resources; setting one creates its struct if needed, and getting an unset one returns
		/// null.
		/// </summary>
		public string authoringToolVersion {
			set { setXMPStructField(Resources.AUTHORING_TOOL, "version", value); }
			get { return getXMPStructField(Resources.AUTHORING_TOOL, "version"); }
		}

		public string authoringToolName {
			set { setXMPStructField(Resources.AUTHORING_TOOL, "toolName", value); }
			get { return getXMPStructField(Resources.AUTHORING_TOOL, "toolName"); }
		}

		public string clientAppVersion {
			set { setXMPStructField(Resources.CLIENT_APP, "version", value); }
			get { return getXMPStructField(Resources.CLIENT_APP, "version"); }
		}

		public string clientAppOS {
			set { setXMPStructField(Resources.CLIENT_APP, "os", value); }
			get { return getXMPStructField(Resources.CLIENT_APP, "os"); }
		}

		public string clientAppName {
			set { setXMPStructField(Resources.CLIENT_APP, "applicationName", value); }
			get { return getXMPStructField(Resources.CLIENT_APP, "applicationName"); }
		}

		public string clientDeviceID {
			set { setXMPStructField(Resources.CLIENT_DEVICE, "id", value); }
			get { return getXMPStructField(Resources.CLIENT_DEVICE, "id"); }
		}

		public string clientDeviceClass {
			set { setXMPStructField(Resources.CLIENT_DEVICE, "deviceClass", value); }
			get { return getXMPStructField(Resources.CLIENT_DEVICE, "deviceClass"); }
		}

		public string clientDeviceName {
			set { setXMPStructField(Resources.CLIENT_DEVICE, "deviceName", value); }
			get { return getXMPStructField(Resources.CLIENT_DEVICE, "deviceName"); }
		}

		public string completionTime {
			// Stored as a simple property, not a struct field, and as plain text with no format
			// check.
			set { m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.DOCUMENT_COMPLETION_TIME, value); }
			get { return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.DOCUMENT_COMPLETION_TIME); }
		}

		public List<int> pageCompletionOrder {
			set {
				// The ordered option makes the array an ordered sequence when the first item
				// creates it.
				PropertyOptions options = new PropertyOptions{ IsArrayOrdered = true };
				// Deleting first makes the setter replace the whole array rather than extend an
				// earlier one; an empty list leaves the property absent.
				m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER);

				foreach (int i in value) {
					m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER, options, i.ToString(), null);
				}
			}

			get {
				List<int> pco = new List<int>();
				int i = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER);

				// XMP array indices start at 1, so the loop runs from 1 to the count inclusive.
				// Items are stored as text, e.g. [3, 1, 2] is written as "3", "1", "2" and read
				// back through ConvertToInteger as [3, 1, 2].
				for(int j = 1; j <= i; j++) {
					int val = XmpUtils.ConvertToInteger(m_xmp.GetArrayItem(WGSS_NAMESPACE_URI, Resources.PAGE_COMPLETION_ORDER, j).ToString());
					pco.Add(val);
				}

				return pco;
			}
		}

		public List<Tuple<string, string>> pageIDList {
			set {
				PropertyOptions array_options = new PropertyOptions{ IsArray = true };
				PropertyOptions struct_options = new PropertyOptions{ IsStruct = true };
				m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.PAGE_ID_LIST);

				// i tracks the index of the item just appended; because the array was deleted
				// first, the n-th pair lands at item n, e.g. the second pair's path is the list
				// name followed by [2].
				int i = 1;
				foreach (Tuple<string, string> pair in value) {
					// Each item is appended as an empty struct, and its two fields are then filled
					// through the composed item path.
					m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.PAGE_ID_LIST, array_options, null, struct_options);
					string path = XmpPathFactory.ComposeArrayItemPath(Resources.PAGE_ID_LIST, i);
					m_xmp.SetStructField(WGSS_NAMESPACE_URI, path, WGSS_NAMESPACE_URI, "pdfPage", pair.Item1);
					m_xmp.SetStructField(WGSS_NAMESPACE_URI, path, WGSS_NAMESPACE_URI, "uuid", pair.Item2);
					i += 1;
				}
			}

			get {
				List<Tuple<string, string>> pil = new List<Tuple<string, string>>();
				int num_items = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.PAGE_ID_LIST);

				for (int i = 1; i <= num_items; i++) {
					string path = XmpPathFactory.ComposeArrayItemPath(Resources.PAGE_ID_LIST, i);
					// Pairs are rebuilt as (pdfPage, uuid) in array order, matching the order the
					// setter took them.
					string pdfPage = m_xmp.GetStructField(WGSS_NAMESPACE_URI, path, WGSS_NAMESPACE_URI, "pdfPage").Value;
					string uuid = m_xmp.GetStructField(WGSS_NAMESPACE_URI, path, WGSS_NAMESPACE_URI, "uuid").Value;

					Tuple<string, string> pair = new Tuple<string, string>(pdfPage, uuid);
					pil.Add( pair );
				}
				return pil;
			}
		}

		public string smartPadID {
			set { setXMPStructField(Resources.SMARTPAD, "id", value); }
			get { return getXMPStructField(Resources.SMARTPAD, "id"); }
		}

		public string smartPadDeviceName {
			set { setXMPStructField(Resources.SMARTPAD, "deviceName", value); }
			get { return getXMPStructField(Resources.SMARTPAD, "deviceName"); }
		}

		public string smartPadUnit {
			set { setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "unit", value); }
			get { return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "unit"); }
		}

		public string smartPadPPU {
			set { setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "pointsPerUnit", value); }
			get { return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "pointsPerUnit"); }
		}

		public string smartPadWidth {
			set { setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "width", value); }
			get { return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "width"); }
		}

		public string smartPadHeight {
			set { setXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "height", value); }
			get { return getXMPStructField(Resources.SMARTPAD_CHARACTERISTICS, "height"); }
		}

		public string inkDocVersion {
			// The private setters leave toXMP as the only writer of version and licence.
			private set { setXMPStructField(Resources.INKDOC, "version", value); }
			// A missing version reads as "0" rather than null.
			get { return getXMPStructField(Resources.INKDOC, "version") ?? "0"; }
		}

		public string inkDocLicence {
			private set { setXMPStructField(Resources.INKDOC, "licence", value); }
			get { return getXMPStructField(Resources.INKDOC, "licence"); }
		}

		/**
        *  Serializes the XMP object without a summary of its contents. 
        */
		public string toXMP() {
			// Overwrites version and licence on every call, so serialized output carries the
			// library's current version whatever a parsed input held.
			inkDocVersion = Resources.IDMF_VERSION.ToString();
			inkDocLicence = Utility.LicencePayload;

			// OmitXmpMetaElement drops the outer x:xmpmeta wrapper, and the compact format writes
			// simple values as attributes.
			var options = new SerializeOptions {
				OmitXmpMetaElement = true,
				UseCompactFormat = true
			};

			// After serializing, NUL characters are stripped and every run of whitespace, newlines
			// included, collapses to one space, so the packet comes back on one line, e.g. ">\n
			// <" becomes "> <".
			var serialized = XmpMetaFactory.SerializeToString(m_xmp, options);
			serialized = serialized.Replace( Convert.ToChar(0).ToString(), "" );
			// character 0 is not allowed in XML, so it is removed

			return System.Text.RegularExpressions.Regex.Replace( serialized, @"\s+", " ");
		}

		/// <summary>
		/// Matches pdfPage by exact string, so "01" does not find a page stored as "1"; the first
		/// match wins, and null means no page matched.
		/// </summary>
		public Page getPageByPageNumber(string pageNumber) {
			foreach (Page p in m_pages) {
				if (p.pdfPage == pageNumber) {
					return p;
				}
			}

			return null;
		}

		/** 
         *  Enhance PDF Document level metadata 
        */
		public void finalise(string documentFilePath) {
			// Writes only the document packet; pages and fields need their own finalise calls.
			PdfiumMetadata metadata = new PdfiumMetadata();
			metadata.insertDocumentLevelMetadata(documentFilePath, this.toXMP());
		}

		/** 
         *  Enhance PDF Document level metadata 
        */
		public void finalise(PdfDocument document) {
			PdfiumMetadata metadata = new PdfiumMetadata();
			metadata.insertDocumentLevelMetadata(document, this.toXMP());
		}
	}
}
