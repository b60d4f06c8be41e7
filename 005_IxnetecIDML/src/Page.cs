/*
 * Holds one page's XMP packet, its fields and its pen strokes, and writes the page packet into a
 * PDF. Properties and stroke methods work like Field's: each setter marks m_is_modified, and both
 * finalise overloads write only when it is set. Fields are kept in a list de-duplicated by UUID
 * and can be looked up by UUID or pdfID, but the page's finalise does not write their packets. The
 * page is located in the PDF by its 1-based pdfPage number.
 */
using System;
using System.Collections.Generic;
using XmpCore;
using XmpCore.Options;
using Patagames.Pdf.Net;

namespace Ixnetec.IDML {
	public class Page : LicensedConstructor {
		private const string WGSS_NAMESPACE_URI = "http://cytadex.com/barbera/1.0/";
		private IXmpMeta m_xmp;
		private List<Field> m_fields;
		private PenData m_pen_data;
		/// <summary>
		/// Starts false even for a parsed page, so finalise writes nothing until something is
		/// changed.
		/// </summary>
		internal bool m_is_modified;

		/**
        *  Constructor with XMP data
        */
		public Page(string xmp, string document_version = "2") {
			m_is_modified = false;

			m_fields = new List<Field>();

			m_xmp = XmpMetaFactory.ParseFromString(xmp);
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "page");
			// PenData is built over the same packet object, after the level marker is set.
			m_pen_data = new PenData(m_xmp, document_version);
		}

		/**
        *  Constructor without XMP data
        */
		public Page() {
			m_is_modified = false;

			m_fields = new List<Field>();

			XmpMetaFactory.SchemaRegistry.RegisterNamespace(WGSS_NAMESPACE_URI, "wgss:");
			m_xmp = XmpMetaFactory.Create();
			m_xmp.SetStructField(WGSS_NAMESPACE_URI, Resources.PACKET_TYPE, WGSS_NAMESPACE_URI, "level", "page");

			// The parameterless constructor gives PenData the literal version "2", the same as the
			// parsing constructor's default.
			m_pen_data = new PenData(m_xmp, "2");
		}

		/**
		*  Adds a field object to the list of fields in the page, replacing
		*  any field with the same UUID.
        */
		public void addField(Field field) {
			//check for duplicate uuid entry
			foreach (Field f in m_fields) {
				// String equality, so fields whose UUID is null replace one another. The match is
				// removed and the new field is appended at the end; the break stops the loop
				// because Remove invalidates the foreach enumerator.
				if (f.UUID == field.UUID) {
					m_fields.Remove(f);
					break;
				}
			}

			m_fields.Add(field);
		}

		public List<Field> fields {
			// Returns the live list, so adding to it directly skips addField's UUID check.
			get { return m_fields; }
		}

		/**
        *  Retrieves a field object with the specified UUID. If a field object with
        *  the specified UUID can not be found then null is returned.
        */
		public Field getFieldByUUID(string uuid) {
			foreach (Field f in m_fields) {
				if (f.UUID == uuid) {
					return f;
				}
			}

			return null;
		}

		public Field getFieldByPdfID(string pdf_id) {
			// Returns the first field whose pdfID equals the argument, or null if none does.
			foreach (Field f in m_fields) {
				if (f.pdfID == pdf_id) {
					return f;
				}
			}

			return null;
		}

		public bool exists(string element_name) {
			return m_xmp.DoesPropertyExist(WGSS_NAMESPACE_URI, element_name);
		}

		/**
        *  Remove an element from the page 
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

		public List<string> fieldIDList {
			set {
				m_is_modified = true;
				// Deleting first replaces the whole array; an empty list leaves the property
				// absent.
				m_xmp.DeleteProperty(WGSS_NAMESPACE_URI, Resources.FIELD_ID_LIST);

				PropertyOptions options = new PropertyOptions{ IsArray = true };

				foreach (string name in value) {
					m_xmp.AppendArrayItem(WGSS_NAMESPACE_URI, Resources.FIELD_ID_LIST, options, name, null);
				}
			}

			get {
				List<string> fil = new List<string>();
				int num_items = m_xmp.CountArrayItems(WGSS_NAMESPACE_URI, Resources.FIELD_ID_LIST);

				// XMP array indices start at 1, so items are read from 1 to the count inclusive,
				// in the order the setter appended them.
				for (int i = 1; i <= num_items; i++) {
					string s = m_xmp.GetArrayItem(WGSS_NAMESPACE_URI, Resources.FIELD_ID_LIST, i).ToString();
					fil.Add(s);
				}

				return fil;
			}
		}

		public string pdfPage {
			set { setXMPStructField(Resources.PAGE_ID, "pdfPage", value); }
			get { return getXMPStructField(Resources.PAGE_ID, "pdfPage"); }
		}

		public string uuid {
			set { setXMPStructField(Resources.PAGE_ID, "uuid", value); }
			get { return getXMPStructField(Resources.PAGE_ID, "uuid"); }
		}

		public BarcodeSymbology uuid_type {
			// The value is stored as the enum member's name. The getter reads a missing value as
			// the name None, and Enum.Parse throws on a stored name that is not a member.
			set { setXMPStructField(Resources.PAGE_ID, "uuid_type", Enum.GetName(typeof(BarcodeSymbology), value)); }
			get {
				string r = getXMPStructField(Resources.PAGE_ID, "uuid_type") ?? "None";
				return (BarcodeSymbology)Enum.Parse(typeof(BarcodeSymbology), r);
			}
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

			return System.Text.RegularExpressions.Regex.Replace( serialized, @"\s+", " ");
		}

		/**
        *  Enhance PDF Page level metadata 
        */
		public void finalise(string outputDocumentPath) {
			if (m_is_modified) {
				PdfiumMetadata metadata = new PdfiumMetadata();
				// pdfPage is a 1-based string converted to a 0-based index, e.g. "3" becomes 2; a
				// null or non-numeric pdfPage makes Int32.Parse throw, but only when the page was
				// modified.
				metadata.insertPageLevelMetadata(outputDocumentPath, toXMP(), (Int32.Parse(pdfPage) - 1));
			}
		}

		/**
        *  Enhance PDF Page level metadata 
        */
		public void finalise(PdfDocument document) {
			if (m_is_modified) {
				PdfiumMetadata metadata = new PdfiumMetadata();
				// Same 1-based to 0-based conversion as the path overload, applied to an open
				// document.
				metadata.insertPageLevelMetadata(document, toXMP(), (Int32.Parse(pdfPage) - 1));
			}
		}
	}
}
