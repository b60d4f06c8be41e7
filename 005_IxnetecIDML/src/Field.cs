/*
 * Holds one form field's XMP packet and its pen strokes, and writes the packet into a PDF. Simple
 * values are stored directly under the shared namespace, location and ids as struct fields, and
 * strokes go through a PenData object that receives the same packet object. Every setter and
 * stroke method sets m_is_modified; only the path-based finalise reads it and skips the write when
 * nothing changed since construction.
 */
using System;
using System.Collections.Generic;
using XmpCore;
using XmpCore.Options;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;

namespace Ixnetec.IDML {
	public class Field : LicensedConstructor {
		private const string WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";
		private IXmpMeta m_xmp;
		private PenData m_pen_data;
		/// <summary>
		/// Starts false in both constructors, even after parsing, so a field loaded from existing
		/// XMP counts as unchanged until a setter or stroke method runs.
		/// </summary>
		internal bool m_is_modified;

		/**
        *  Constructor with XMP data
        */
		public Field(string xmp, string document_version = "2") {
			m_is_modified = false;
			m_xmp = XmpMetaFactory.ParseFromString(xmp);
			// PenData is built over the parsed packet before the level marker is written.
			m_pen_data = new PenData(m_xmp, document_version);
			// Labels the packet field level; this write does not set m_is_modified.
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "field");
		}

		/**
        *  Constructor without XMP data
        */
		public Field() {
			m_is_modified = false;

			XmpMetaFactory.SchemaRegistry.RegisterNamespace(WGSS_NAMESPACE_URI, "wgss:");
			m_xmp = XmpMetaFactory.Create();
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "field");

			m_pen_data = new PenData(m_xmp, Resources.IDMF_VERSION.ToString());
		}

		public bool exists(string element_name) {
			return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, element_name);
		}

		/**
        *  Remove an element from the field 
        */
		public void eraseElement(string element_name) {
			m_is_modified = true;
			m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, element_name);
		}

		/**
        *  Retrieve string value from StructField element
        */
		private string getXMPStructField(string element_name, string field_name) {
			string r = null;

			// Returns null when the struct or the field is missing, e.g. locationX on a new field.
			if (exists(element_name) && m_xmp.DoesStructFieldExist(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name)) {
				r = m_xmp.GetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name).ToString();
			}

			return r;
		}

		/**
        *  Set string value of StructField element
        */
		private void setXMPStructField(string element_name, string field_name, string value) {
			m_is_modified = true;
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, element_name, WGSS_NAMESPACE_URI, field_name, value);
		}

		public string completionTime {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_COMPLETION_TIME, value);
				m_is_modified = true;
			}

			get { return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_COMPLETION_TIME); }
		}

		public string data {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_DATA, value);
				m_is_modified = true;
			}

			get { return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_DATA); }
		}

		public bool encrypted {
			set{
				m_xmp.SetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_ENCRYPTED, value);
				m_is_modified = true;
			}

			// A missing property reads as false; the existence test comes first, so
			// GetPropertyBoolean is only reached when the value is present.
			get{ return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, Resources.FIELD_ENCRYPTED) && m_xmp.GetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_ENCRYPTED); }
		}

		public string keyName {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_KEY_NAME, value);
				m_is_modified = true;
			}

			get{ return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_KEY_NAME); }
		}

		/// <summary>
		/// Location values are kept as unparsed strings in one struct; nothing here checks that
		/// they are numeric.
		/// </summary>
		public string locationX {
			set { setXMPStructField(Resources.FIELD_LOCATION, "x", value); }
			get { return getXMPStructField(Resources.FIELD_LOCATION, "x"); }
		}

		public string locationY {
			set { setXMPStructField(Resources.FIELD_LOCATION, "y", value); }
			get { return getXMPStructField(Resources.FIELD_LOCATION, "y"); }
		}

		public string locationW {
			set { setXMPStructField(Resources.FIELD_LOCATION, "w", value); }
			get { return getXMPStructField(Resources.FIELD_LOCATION, "w"); }
		}

		public string locationH {
			set { setXMPStructField(Resources.FIELD_LOCATION, "h", value); }
			get { return getXMPStructField(Resources.FIELD_LOCATION, "h"); }
		}

		public string name {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_NAME, value);
				m_is_modified = true;
			}

			get{ return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_NAME); }
		}

		public string reason {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_REASON, value);
				m_is_modified = true;
			}

			get{ return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_REASON); }
		}

		public bool required {
			set{
				m_xmp.SetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_REQUIRED, value);
				m_is_modified = true;
			}

			get{ return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, Resources.FIELD_REQUIRED) && m_xmp.GetPropertyBoolean(WGSS_NAMESPACE_URI, Resources.FIELD_REQUIRED); }
		}

		public string tag {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_TAG, value);
				m_is_modified = true;
			}

			get{ return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_TAG); }
		}

		public string type {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.FIELD_TYPE, value);
				m_is_modified = true;
			}

			get{ return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.FIELD_TYPE); }
		}

		/// <summary>
		/// pdfID and UUID share one struct. pdfID is also the key that the page-index finalise
		/// overloads pass to locate the field, and Page.getFieldByPdfID matches on it.
		/// </summary>
		public string pdfID {
			set { setXMPStructField(Resources.FIELD_UUID, "pdfID", value); }
			get { return getXMPStructField(Resources.FIELD_UUID, "pdfID"); }
		}

		public string UUID {
			set { setXMPStructField(Resources.FIELD_UUID, "fieldID", value); }
			get { return getXMPStructField(Resources.FIELD_UUID, "fieldID"); }
		}

		public string booleanGroup {
			set {
				m_xmp.SetProperty(WGSS_NAMESPACE_URI, Resources.BOOLEAN_GROUP, value);
				m_is_modified = true;
			}

			get{ return m_xmp.GetPropertyString(WGSS_NAMESPACE_URI, Resources.BOOLEAN_GROUP); }
		}

		public List<Stroke> penData {
			set {
                m_pen_data.setStrokes(value);
				m_is_modified = true;
			}

			get { return m_pen_data.getStrokes(); }
		}

		public void penDataAppend(Stroke stroke) {
			m_is_modified = true;
			// Wraps the single stroke in a one-item list so both overloads use the same
			// appendStroke call.
			m_pen_data.appendStroke(new List<Stroke>(){stroke});
		}

		public void penDataAppend(List<Stroke> strokes) {
			m_is_modified = true;
			m_pen_data.appendStroke(strokes);
		}

		public void penDataRemoveLastStroke() {
			m_is_modified = true;
			m_pen_data.removeLastStroke();
		}

		/**
        *  Serializes the XMP object without a summary of its contents. 
        */
		public string toXMP() {
			var options = new SerializeOptions {
				OmitXmpMetaElement = true,
				UseCompactFormat = true
			};

			var serialized = XmpMetaFactory.SerializeToString(m_xmp, options);

			// Whitespace runs, newlines included, collapse to single spaces, so the packet comes
			// back on one line.
			return System.Text.RegularExpressions.Regex.Replace( serialized, @"\s+", " ");
		}

		/**
         *  Enhance PDF Field level metadata 
         */
		public void finalise(string outputDocumentPath, int pageIndex) {
			// An unchanged field is not written at all; pageIndex is passed through as given.
			if (m_is_modified) {
				PdfiumMetadata metadata = new PdfiumMetadata();
				metadata.insertFieldLevelMetadata(outputDocumentPath, toXMP(), pageIndex, pdfID);
			}
		}

		/**
         *  Enhance PDF Field level metadata 
         */
		public void finalise(PdfDocument document, int pageIndex) {
			// Unlike the path overload, this writes whether or not anything changed.
			PdfiumMetadata metadata = new PdfiumMetadata();
			metadata.insertFieldLevelMetadata(document, toXMP(), pageIndex, pdfID);
		}

		/**
         *  Enhance PDF Field level metadata 
         */
		public void finalise(PdfDocument document, PdfTypeDictionary dictionary) {
			PdfiumMetadata metadata = new PdfiumMetadata();
			// Writes into the supplied dictionary instead of locating the field by page index and
			// pdfID.
			metadata.SetMetadata(document, toXMP(), dictionary);
		}
	}
}
