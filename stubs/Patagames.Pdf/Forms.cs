// Stands in for the Pdfium.Net SDK's surface: the form-fill and interactive-form objects, read from the AcroForm dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.EventArguments;
using Patagames.Pdf.Net.Wrappers.DocumentForms;
using PS = PdfSharp.Pdf;
using PSA = PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net
{
    /// <summary>
    /// The form-fill environment of a document. There is no interactive form filler here (no focus,
    /// no typing); field values change through PdfField.Value, which raises FieldChanged and Invalidate.
    /// </summary>
    public class PdfForms
    {
        public PdfForms()
        {
        }

        public PdfDocument Document { get; private set; }

        public PdfInteractiveForms InterForm { get; private set; }

        public event EventHandler FieldChanged;

#pragma warning disable CS0067 // no field ever takes focus without an interactive form filler
        public event EventHandler<FocusChangedEventArgs> FocusChanged;
#pragma warning restore CS0067

        public event EventHandler<InvalidatePageEventArgs> Invalidate;

        /// <summary>Ends editing in the focused field; without a form filler no field has focus.</summary>
        public bool ForceToKillFocus() => false;

        internal void Attach(PdfDocument document)
        {
            Document = document;
            InterForm = new PdfInteractiveForms(document, this);
        }

        internal void OnFieldChanged(PdfField field)
        {
            FieldChanged?.Invoke(this, EventArgs.Empty);
            foreach (PdfControl control in field.Controls)
            {
                int pageIndex = control.PageIndex;
                if (pageIndex >= 0)
                    Invalidate?.Invoke(this, new InvalidatePageEventArgs(Document.Pages[pageIndex], control.Rect));
            }
        }
    }

    /// <summary>The document's interactive form (its AcroForm), read afresh on every access.</summary>
    public class PdfInteractiveForms
    {
        private readonly PdfDocument _document;
        private readonly PdfForms _forms;

        internal PdfInteractiveForms(PdfDocument document, PdfForms forms)
        {
            _document = document;
            _forms = forms;
        }

        internal PS.PdfDictionary AcroForm => PdfTypeBase.Resolve(_document.RootDictionary.Elements["/AcroForm"]) as PS.PdfDictionary;

        /// <summary>The AcroForm dictionary; an empty one that belongs to nothing when the document has none.</summary>
        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(AcroForm ?? new PS.PdfDictionary());

        /// <summary>The terminal fields, in the order of the Fields tree.</summary>
        public PdfFieldCollections Fields => new PdfFieldCollections(ReadFields());

        /// <summary>Every widget of every field.</summary>
        public PdfControlCollections Controls => new PdfControlCollections(ReadFields().SelectMany(f => f.Controls));

        /// <summary>The widgets that lie on the page.</summary>
        public PdfControlCollections GetPageControls(PdfPage page) =>
            new PdfControlCollections(ReadFields().SelectMany(f => f.Controls).Where(c => c.PageIndex == page.PageIndex));

        private List<PdfField> ReadFields()
        {
            var fields = new List<PdfField>();
            if (PdfTypeBase.Resolve(AcroForm?.Elements["/Fields"]) is PS.PdfArray roots)
            {
                var seen = new HashSet<PS.PdfDictionary>();
                foreach (PS.PdfItem root in roots.Elements)
                    Walk(PdfTypeBase.Resolve(root) as PS.PdfDictionary, null, fields, seen);
            }
            return fields;
        }

        private void Walk(PS.PdfDictionary node, string parentName, List<PdfField> fields, HashSet<PS.PdfDictionary> seen)
        {
            if (node == null || !seen.Add(node))
                return;
            string name = PdfTypeBase.TextOf(node.Elements["/T"]);
            string fullName = parentName == null ? name : name == null ? parentName : parentName + "." + name;

            var widgets = new List<PS.PdfDictionary>();
            var children = new List<PS.PdfDictionary>();
            if (PdfTypeBase.Resolve(node.Elements["/Kids"]) is PS.PdfArray kids)
            {
                foreach (PS.PdfItem kid in kids.Elements)
                {
                    if (PdfTypeBase.Resolve(kid) is PS.PdfDictionary kidDictionary)
                    {
                        if (kidDictionary.Elements.ContainsKey("/T"))
                            children.Add(kidDictionary);
                        else
                            widgets.Add(kidDictionary);
                    }
                }
            }
            else
            {
                widgets.Add(node);
            }

            if (widgets.Count > 0)
                fields.Add(new PdfField(_document, _forms, node, fullName ?? "", widgets));
            foreach (PS.PdfDictionary child in children)
                Walk(child, fullName, fields, seen);
        }
    }

    public class PdfFieldCollections : IEnumerable<PdfField>
    {
        private readonly List<PdfField> _fields;

        internal PdfFieldCollections(IEnumerable<PdfField> fields)
        {
            _fields = fields.ToList();
        }

        public IEnumerator<PdfField> GetEnumerator() => _fields.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A terminal form field and its widgets.</summary>
    public class PdfField
    {
        private const int RadioFlag = 1 << 15;
        private const int PushButtonFlag = 1 << 16;
        private const int ComboFlag = 1 << 17;

        private readonly PdfDocument _document;
        private readonly PdfForms _forms;
        private readonly PS.PdfDictionary _field;

        internal PdfField(PdfDocument document, PdfForms forms, PS.PdfDictionary field, string fullName, List<PS.PdfDictionary> widgets)
        {
            _document = document;
            _forms = forms;
            _field = field;
            FullName = fullName;
            Controls = new PdfControlCollections(widgets.Select(w => new PdfControl(document, this, w)));
        }

        /// <summary>The partial names of the field and its ancestors, joined by dots.</summary>
        public string FullName { get; }

        /// <summary>The field dictionary (for a field with one merged widget, the widget's too).</summary>
        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(_field);

        public PdfControlCollections Controls { get; }

        public FormFieldTypesEx Type
        {
            get
            {
                int flags = FlagBits;
                switch (PdfTypeBase.TextOf(PdfPage.Inherited(_field, "/FT")))
                {
                    case "Btn":
                        return (flags & PushButtonFlag) != 0 ? FormFieldTypesEx.FPDF_FORMFIELD_PUSHBUTTON
                            : (flags & RadioFlag) != 0 ? FormFieldTypesEx.FPDF_FORMFIELD_RADIOBUTTON
                            : FormFieldTypesEx.FPDF_FORMFIELD_CHECKBOX;
                    case "Tx":
                        return FormFieldTypesEx.FPDF_FORMFIELD_TEXTFIELD;
                    case "Ch":
                        return (flags & ComboFlag) != 0 ? FormFieldTypesEx.FPDF_FORMFIELD_COMBOBOX : FormFieldTypesEx.FPDF_FORMFIELD_LISTBOX;
                    case "Sig":
                        return FormFieldTypesEx.FPDF_FORMFIELD_SIGNATURE;
                    default:
                        return FormFieldTypesEx.FPDF_FORMFIELD_UNKNOWN;
                }
            }
        }

        /// <summary>The field flags (Ff), inherited where the field has none.</summary>
        public FieldFlags Flags => (FieldFlags)FlagBits;

        /// <summary>
        /// The value (V) as text. Setting it writes V (a name for buttons), asks viewers to rebuild
        /// appearances (NeedAppearances) and raises the form's FieldChanged.
        /// </summary>
        public string Value
        {
            get
            {
                PS.PdfItem value = PdfPage.Inherited(_field, "/V");
                if (value is PS.PdfArray array)
                    value = array.Elements.Count > 0 ? PdfTypeBase.Resolve(array.Elements[0]) : null;
                return PdfTypeBase.TextOf(value) ?? "";
            }
            set
            {
                if (Type == FormFieldTypesEx.FPDF_FORMFIELD_CHECKBOX || Type == FormFieldTypesEx.FPDF_FORMFIELD_RADIOBUTTON)
                    _field.Elements["/V"] = new PS.PdfName("/" + (string.IsNullOrEmpty(value) ? "Off" : value));
                else
                    _field.Elements["/V"] = PdfTypeString.Create(value ?? "").Item;
                if (PdfTypeBase.Resolve(_document.RootDictionary.Elements["/AcroForm"]) is PS.PdfDictionary acroForm)
                    acroForm.Elements["/NeedAppearances"] = new PS.PdfBoolean(true);
                _forms?.OnFieldChanged(this);
            }
        }

        private int FlagBits => (int)(PdfTypeBase.NumberOf(PdfPage.Inherited(_field, "/Ff")) ?? 0);
    }

    /// <summary>One widget of a field.</summary>
    public class PdfControl
    {
        private readonly PdfDocument _document;
        private readonly PS.PdfDictionary _widget;

        internal PdfControl(PdfDocument document, PdfField field, PS.PdfDictionary widget)
        {
            _document = document;
            Field = field;
            _widget = widget;
        }

        public PdfField Field { get; }

        /// <summary>The widget annotation dictionary.</summary>
        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(_widget);

        /// <summary>The widget's Rect.</summary>
        public FS_RECTF Rect => Dictionary.GetRectBy("Rect");

        /// <summary>The page the widget is on (its P entry, else the page whose Annots hold it), or -1.</summary>
        internal int PageIndex
        {
            get
            {
                if (PdfTypeBase.Resolve(_widget.Elements["/P"]) is PS.PdfDictionary page)
                {
                    int index = _document.Pages.IndexOf(page);
                    if (index >= 0)
                        return index;
                }
                for (int i = 0; i < _document.Pages.Count; i++)
                {
                    if (PdfTypeBase.Resolve(_document.Pages.GetPageDictionary(i).Elements["/Annots"]) is PS.PdfArray annots &&
                        annots.Elements.Any(a => ReferenceEquals(PdfTypeBase.Resolve(a), _widget)))
                        return i;
                }
                return -1;
            }
        }
    }
}

namespace Patagames.Pdf.Net.Wrappers.DocumentForms
{
    public class PdfControlCollections : IEnumerable<PdfControl>
    {
        private readonly List<PdfControl> _controls;

        internal PdfControlCollections(IEnumerable<PdfControl> controls)
        {
            _controls = controls.ToList();
        }

        public int Count => _controls.Count;

        public IEnumerator<PdfControl> GetEnumerator() => _controls.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
