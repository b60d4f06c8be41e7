/*
 * Translates between a PDF document's AcroForm fields and the program's form field models by
 * working directly on the engine's dictionaries and arrays. Loading first walks every page's
 * controls once to learn which page each widget sits on. It then turns each field that has at
 * least one widget into a typed model. Adding builds new widget and field dictionaries, registers
 * them as indirect objects and links them into page Annots and the AcroForm's Fields, then writes
 * the new object numbers back into the models. Removing and changing look fields up by those
 * object numbers, so a model passed to them must carry the number from loading or adding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Wrappers.DocumentForms;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Services.Extensions;
using Ixnetec.SignPro.Services.Helpers;

namespace Ixnetec.SignPro.Services.FormFields
{
    /// <summary>
    /// Reads a document's form fields into models, adds new fields to it and changes or removes
    /// the fields it has, through the PDF engine's object model. A date field is a text field whose
    /// format and keystroke actions are Acrobat's AFDate_FormatEx/AFDate_KeystrokeEx with its date
    /// format.
    /// </summary>
    public class PdfiumFormFieldService : IFormFieldService<PdfDocumentModel>
    {
        /// <summary>
        /// Bit masks of the PDF field flags (Ff): Required is bit 2 (value 2), Multiline bit 13
        /// (4096), NoToggleToOff bit 15, Radio bit 16 and Combo bit 18.
        /// </summary>
        private const int RequiredFlag = 1 << 1;
        private const int MultilineFlag = 1 << 12;
        private const int NoToggleToOffFlag = 1 << 14;
        private const int RadioFlag = 1 << 15;
        private const int ComboFlag = 1 << 17;
        /// <summary>
        /// Default appearance: font resource Helv at size 0, which lets the viewer auto-size the
        /// text, with black fill; Helv resolves through the DR that GetOrCreateFields adds when a
        /// form has none.
        /// </summary>
        private const string DefaultAppearance = "/Helv 0 Tf 0 g";
        /// <summary>
        /// Captures the text between the quotes of AFDate_FormatEx("…") as it appears in the
        /// script, without undoing any escaping.
        /// </summary>
        private static readonly Regex DateFormatScript = new Regex(@"AFDate_FormatEx\(\s*""([^""]*)""\s*\)");

        /// <summary>
        /// Unwraps the model and loads from its engine document.
        /// </summary>
        public IEnumerable<GeneralFormFieldModel> LoadFormFields(PdfDocumentModel document) => LoadFormFields(document.Document);

        /// <summary>The fields of the document, each with the page and rectangle of its first widget.</summary>
        public IEnumerable<GeneralFormFieldModel> LoadFormFields(PdfDocument document)
        {
            var models = new List<GeneralFormFieldModel>();
            // A null document, a missing FormFill or a missing form all end here with an empty
            // list.
            PdfInteractiveForms form = document?.FormFill?.InterForm;
            if (form == null)
                return models;

            // Maps each widget's object number to its page index, built once so each field's page
            // is a dictionary lookup instead of a scan over all pages.
            var pageOfControl = new Dictionary<int, int>();
            foreach (PdfPage page in document.Pages)
            {
                foreach (PdfControl control in form.GetPageControls(page))
                    pageOfControl[control.Dictionary.ObjectNumber] = page.PageIndex;
            }
            // A widget found on no page falls back to page 0.
            int PageOf(PdfControl control) => pageOfControl.TryGetValue(control.Dictionary.ObjectNumber, out int index) ? index : 0;

            foreach (PdfField field in form.Fields)
            {
                // A field without any widget has no position to report, so it gets no model.
                PdfControl first = field.Controls.FirstOrDefault();
                if (first == null)
                    continue;
                // Field types with no matching model come back as null and are skipped.
                GeneralFormFieldModel model = CreateModel(field, PageOf);
                if (model == null)
                    continue;
                // Name and Tag both take the full field name, so two kids under one parent stay
                // distinct.
                model.Name = field.FullName;
                model.Tag = field.FullName;
                model.Page = PageOf(first);
                model.Rect = first.Rect.ToRect();
                model.Activated = true;
                // Required comes from the engine's decoded flags, while multiline is read from the
                // raw Ff entry in CreateModel.
                model.IsRequired = field.Flags.HasFlag(FieldFlags.Required);
                model.MetaData = ReadMetadata(field.Dictionary);
                models.Add(model);
            }
            return models;
        }

        /// <summary>
        /// Picks the model class from the engine's field type; pageOf is passed so each radio
        /// button can get its own page rather than the first widget's.
        /// </summary>
        private static GeneralFormFieldModel CreateModel(PdfField field, Func<PdfControl, int> pageOf)
        {
            int objectNumber = field.Dictionary.ObjectNumber;
            switch (field.Type)
            {
                case FormFieldTypesEx.FPDF_FORMFIELD_TEXTFIELD:
                    // A text field whose format action carries a date format becomes a date model;
                    // any other text field becomes a free-text model.
                    string dateFormat = ReadDateFormat(field.Dictionary);
                    if (dateFormat != null)
                        return new DateTimeFormFieldModel(objectNumber) { DateTimeFormat = dateFormat, Value = field.Value };
                    return new TextFormFieldModel(objectNumber)
                    {
                        Type = FormFieldType.FreeText,
                        Value = field.Value,
                        IsMultiline = (field.Dictionary.GetIntegerBy("Ff") & MultilineFlag) != 0
                    };
                case FormFieldTypesEx.FPDF_FORMFIELD_CHECKBOX:
                    // Any value other than null, empty or "Off" counts as checked, so V /Yes gives
                    // "true" and V /Off gives "false", the same strings AddFormField reads.
                    return new CheckBoxFormFieldModel(objectNumber) { Value = IsOn(field.Value) ? "true" : "false" };
                case FormFieldTypesEx.FPDF_FORMFIELD_RADIOBUTTON:
                    // The group value is the on-state name of the selected button, or "" when
                    // nothing is selected; each widget becomes a button whose ChoiceValue is its
                    // own on-state name.
                    return new RadioButtonFormFieldModel(objectNumber)
                    {
                        Value = IsOn(field.Value) ? field.Value : "",
                        RadioButtons = field.Controls.Select(control => new RadioButtonFormFieldModel.RadioButton(control.Dictionary.ObjectNumber)
                        {
                            ButtonRect = control.Rect.ToRect(),
                            ChoiceValue = OnState(control.Dictionary),
                            PageIndex = pageOf(control),
                            Metadata = ReadMetadata(control.Dictionary)
                        }).ToList()
                    };
                case FormFieldTypesEx.FPDF_FORMFIELD_COMBOBOX:
                    return new ComboBoxFormFieldModel(objectNumber) { Value = field.Value };
                case FormFieldTypesEx.FPDF_FORMFIELD_LISTBOX:
                    return new GeneralFormFieldModel(objectNumber) { Type = FormFieldType.ListBox, Value = field.Value };
                case FormFieldTypesEx.FPDF_FORMFIELD_PUSHBUTTON:
                    return new GeneralFormFieldModel(objectNumber) { Type = FormFieldType.PushButton };
                case FormFieldTypesEx.FPDF_FORMFIELD_SIGNATURE:
                    return new SignatureFormFieldModel(objectNumber);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds the field on page formField.Page (0-based) at formField.Rect. A radio group whose name
        /// a radio group of the document already has gets the new buttons; any other name that a field
        /// already has is refused with FormFieldNameConflictException.
        /// </summary>
        public void AddFormField(GeneralFormFieldModel formField, ref PdfDocumentModel pdfDocument)
        {
            // Only formField is checked here; a null pdfDocument or an engine document without a
            // form fails in the calls below.
            if (formField == null)
                throw new ArgumentNullException(nameof(formField));
            PdfDocument document = pdfDocument.Document;
            PdfField existing = document.FormFill?.InterForm.Fields.FirstOrDefault(f => f.FullName == formField.Name);
            // Example: adding a radio group named "Choice" when a radio group "Choice" exists
            // appends buttons to it, but adding a text field named "Choice" throws.
            if (existing != null && !(formField is RadioButtonFormFieldModel && existing.Type == FormFieldTypesEx.FPDF_FORMFIELD_RADIOBUTTON))
                throw new FormFieldNameConflictException($"A form field named '{formField.Name}' exists already.");

            // Signature fields are built by the signature helper and return early, before an
            // AcroForm or Fields array is created here.
            if (formField.Type == FormFieldType.Signature)
            {
                PdfTypeDictionary signatureField = PdfSignatureHelper.CreateSignatureFormField(document, formField.Page, formField.Rect.ToPdfiumRect(), formField.Name);
                // Sets Ff to the required bit alone, replacing any Ff value the helper wrote.
                if (formField.IsRequired)
                    signatureField.SetIntegerAt("Ff", RequiredFlag);
                formField.ObjectNumber = signatureField.ObjectNumber;
                return;
            }

            // New dictionaries and streams are registered through this list, and that registration
            // gives them the ObjectNumber that is later written into the models.
            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(document);
            // Fetched before the branch so that both the radio path and the single-widget path
            // append to the same Fields array.
            PdfTypeArray fields = GetOrCreateFields(document, indirectList);
            if (formField is RadioButtonFormFieldModel radioGroup)
            {
                AddRadioButtons(document, indirectList, fields, radioGroup, existing);
                return;
            }

            // For everything except radio groups the widget is also the field dictionary, so the
            // field keys (T, FT, V, Ff, DA) go on the widget itself.
            PdfTypeDictionary widget = CreateWidget(document, indirectList, formField.Page, formField.Rect.ToPdfiumRect());
            widget.SetAt("T", PdfTypeString.Create(formField.Name ?? "", true));
            int flags = formField.IsRequired ? RequiredFlag : 0;
            switch (formField.Type)
            {
                case FormFieldType.CheckBox:
                    // Only "true" in any letter case checks the box; any other value, including
                    // null, leaves it off. The on state is named "Yes".
                    bool isChecked = string.Equals(formField.Value, "true", StringComparison.OrdinalIgnoreCase);
                    widget.SetNameAt("FT", "Btn");
                    widget.SetNameAt("V", isChecked ? "Yes" : "Off");
                    widget.SetNameAt("AS", isChecked ? "Yes" : "Off");
                    // The appearance is sized from the rectangle just stored on the widget, so its
                    // cross fits the box.
                    widget.SetAt("AP", CreateButtonAppearance(indirectList, widget.GetRectBy("Rect"), "Yes", false));
                    break;
                case FormFieldType.ComboBox:
                    widget.SetNameAt("FT", "Ch");
                    flags |= ComboFlag;
                    // The combo box starts with an empty option list; Ff gains the Combo bit
                    // below.
                    widget.SetAt("Opt", PdfTypeArray.Create());
                    SetText(widget, "V", formField.Value);
                    widget.SetStringAt("DA", DefaultAppearance);
                    break;
                case FormFieldType.DateTime:
                    widget.SetNameAt("FT", "Tx");
                    SetText(widget, "V", formField.Value);
                    widget.SetStringAt("DA", DefaultAppearance);
                    // A null date format is written as an empty format string, which still
                    // installs both date actions.
                    widget.SetAt("AA", CreateDateActions(indirectList, (formField as DateTimeFormFieldModel)?.DateTimeFormat ?? ""));
                    break;
                default:
                    widget.SetNameAt("FT", "Tx");
                    // Only a TextFormFieldModel can ask for multiline; other models in this
                    // default branch get a single-line text field.
                    if ((formField as TextFormFieldModel)?.IsMultiline == true)
                        flags |= MultilineFlag;
                    SetText(widget, "V", formField.Value);
                    widget.SetStringAt("DA", DefaultAppearance);
                    break;
            }
            // Ff is written only when some flag is set, so a plain optional field has no Ff entry.
            if (flags != 0)
                widget.SetIntegerAt("Ff", flags);
            fields.AddIndirect(indirectList, widget);
            // Written back so that RemoveFormField and SetFormFields can find the field later.
            formField.ObjectNumber = widget.ObjectNumber;
        }

        /// <summary>
        /// Removes the field whose object number formField.ObjectNumber is: its widgets leave their
        /// pages' Annots, and the field its parent's Kids or the AcroForm's Fields. Of a radio group
        /// whose model lists buttons, only those buttons go, and the group with its last one.
        /// </summary>
        public void RemoveFormField(GeneralFormFieldModel formField, ref PdfDocumentModel pdfDocument)
        {
            PdfDocument document = pdfDocument.Document;
            // The match is on the field dictionary's own number, which for a radio group is the
            // group and not a button; an unknown number returns without any change.
            PdfField field = document.FormFill?.InterForm.Fields.FirstOrDefault(f => f.Dictionary.ObjectNumber == formField.ObjectNumber);
            if (field == null)
                return;
            var widgets = new HashSet<int>(field.Controls.Select(control => control.Dictionary.ObjectNumber));
            // Example: group widgets {12, 13, 14} and model buttons 13 and 99 leave {13}, so a
            // listed button from another field is never removed.
            if (formField is RadioButtonFormFieldModel radioGroup && radioGroup.RadioButtons?.Count > 0)
                widgets.IntersectWith(radioGroup.RadioButtons.Select(button => button.ObjectNumber));
            // Every page's Annots is scanned because the widgets' pages are not tracked here.
            foreach (PdfPage page in document.Pages)
                RemoveReferences(page.Dictionary, "Annots", widgets);
            // A merged field and widget has no Kids, so this step only matters for fields with
            // separate widget kids.
            RemoveReferences(field.Dictionary, "Kids", widgets);
            // If any of the field's widgets was not removed, the field itself stays in place.
            if (field.Controls.Any(control => !widgets.Contains(control.Dictionary.ObjectNumber)))
                return;
            // A field with a Parent is removed from its parent's Kids; a top-level field is
            // removed from the AcroForm's Fields.
            bool hasParent = field.Dictionary.ContainsKey("Parent");
            RemoveReferences(hasParent ? field.Dictionary["Parent"].TryAs<PdfTypeDictionary>() : document.Root["AcroForm"].As<PdfTypeDictionary>(),
                hasParent ? "Kids" : "Fields", new[] { field.Dictionary.ObjectNumber });
        }

        /// <summary>
        /// Changes the listed fields that the document has (found by ObjectNumber) in place, so they
        /// keep their value, appearance and options: the first widget takes the model's rectangle,
        /// and the required flag, a text field's multiline flag and a date field's format follow
        /// the model. A field's type and name stay; a radio button is changed by removing and
        /// adding it.
        /// </summary>
        public void SetFormFields(List<GeneralFormFieldModel> formFields, ref PdfDocumentModel pdfDocument)
        {
            PdfIndirectList indirectList = PdfIndirectList.FromPdfDocument(pdfDocument.Document);
            // Without a form the list is empty and every model is skipped.
            List<PdfField> fields = pdfDocument.Document.FormFill?.InterForm.Fields.ToList() ?? new List<PdfField>();
            foreach (GeneralFormFieldModel formField in formFields)
            {
                PdfField field = fields.FirstOrDefault(f => f.Dictionary.ObjectNumber == formField.ObjectNumber);
                if (field == null)
                    continue;
                // Only the first widget moves; a radio group's other buttons keep their
                // rectangles.
                field.Controls.First().Dictionary.SetRectAt("Rect", formField.Rect.ToPdfiumRect());
                // The & binds before |, so the required bit is cleared and then set from the
                // model. Example: Ff 4098 (multiline and required) with IsRequired false becomes
                // 4096.
                int flags = field.Dictionary.GetIntegerBy("Ff") & ~RequiredFlag | (formField.IsRequired ? RequiredFlag : 0);
                if (formField is TextFormFieldModel text)
                    flags = text.IsMultiline ? flags | MultilineFlag : flags & ~MultilineFlag;
                field.Dictionary.SetIntegerAt("Ff", flags);
                // The date actions are replaced with new action dictionaries built from the
                // model's format.
                if (formField is DateTimeFormFieldModel date)
                    field.Dictionary.SetAt("AA", CreateDateActions(indirectList, date.DateTimeFormat ?? ""));
            }
        }

        /// <summary>Takes the references to the objects out of the array under key.</summary>
        private static void RemoveReferences(PdfTypeDictionary dictionary, string key, ICollection<int> objectNumbers)
        {
            // A missing dictionary, a missing key or a value that is not an array leaves nothing
            // to remove.
            PdfTypeArray array = dictionary != null && dictionary.ContainsKey(key) ? dictionary[key].TryAs<PdfTypeArray>() : null;
            // Walks backwards so that RemoveAt never shifts entries that have not been checked
            // yet.
            for (int i = (array?.Count ?? 0) - 1; i >= 0; i--)
            {
                // Direct (non-reference) entries count as number 0 and stay unless 0 is in the
                // set.
                if (objectNumbers.Contains((array[i] as PdfTypeIndirect)?.Number ?? 0))
                    array.RemoveAt(i);
            }
        }

        private static void AddRadioButtons(PdfDocument document, PdfIndirectList indirectList, PdfTypeArray fields, RadioButtonFormFieldModel radioGroup, PdfField existing)
        {
            PdfTypeDictionary group;
            PdfTypeArray kids;
            if (existing != null)
            {
                // Joining an existing group appends to its Kids and leaves its flags, value and
                // the model's ObjectNumber unchanged.
                group = existing.Dictionary;
                kids = group["Kids"].As<PdfTypeArray>();
            }
            else
            {
                group = PdfTypeDictionary.Create();
                group.SetNameAt("FT", "Btn");
                group.SetAt("T", PdfTypeString.Create(radioGroup.Name ?? "", true));
                // Radio together with NoToggleToOff means that clicking the selected button does
                // not clear the group.
                group.SetIntegerAt("Ff", RadioFlag | NoToggleToOffFlag | (radioGroup.IsRequired ? RequiredFlag : 0));
                // A group with no value starts with nothing selected.
                group.SetNameAt("V", string.IsNullOrEmpty(radioGroup.Value) ? "Off" : radioGroup.Value);
                kids = PdfTypeArray.Create();
                group.SetAt("Kids", kids);
                // The group is registered before it is added to Fields so that it can be
                // referenced indirectly, and its number is written back to the model.
                indirectList.Add(group);
                fields.AddIndirect(indirectList, group);
                radioGroup.ObjectNumber = group.ObjectNumber;
            }

            foreach (RadioButtonFormFieldModel.RadioButton button in radioGroup.RadioButtons ?? new List<RadioButtonFormFieldModel.RadioButton>())
            {
                // Each button is a nameless widget on its own page that is tied to the group by
                // Parent and listed in its Kids.
                PdfTypeDictionary widget = CreateWidget(document, indirectList, button.PageIndex, button.ButtonRect.ToPdfiumRect());
                widget.SetIndirectAt("Parent", indirectList, group);
                // Example: group value "B" with buttons "A" and "B" gives AS Off for A and B for
                // B; an empty value turns every button off.
                widget.SetNameAt("AS", button.ChoiceValue == radioGroup.Value && !string.IsNullOrEmpty(radioGroup.Value) ? button.ChoiceValue : "Off");
                // The on-state appearance is keyed by ChoiceValue, which is the key OnState finds
                // again when the document is loaded.
                widget.SetAt("AP", CreateButtonAppearance(indirectList, widget.GetRectBy("Rect"), button.ChoiceValue, true));
                kids.AddIndirect(indirectList, widget);
                button.ObjectNumber = widget.ObjectNumber;
            }
        }

        /// <summary>A printable widget annotation on the page, listed in its Annots.</summary>
        private static PdfTypeDictionary CreateWidget(PdfDocument document, PdfIndirectList indirectList, int pageIndex, FS_RECTF rect)
        {
            // pageIndex is 0-based.
            PdfTypeDictionary page = document.Pages[pageIndex].Dictionary;
            PdfTypeDictionary widget = PdfTypeDictionary.Create();
            widget.SetNameAt("Type", "Annot");
            widget.SetNameAt("Subtype", "Widget");
            // Print makes the widget appear in printed output.
            widget.SetIntegerAt("F", (int)AnnotationFlags.Print);
            widget.SetIndirectAt("P", indirectList, page);
            widget.SetRectAt("Rect", rect);
            // Registered before it is listed, so that Annots holds an indirect reference to it.
            indirectList.Add(widget);

            // When Annots is missing or is not an array, a new indirect array is created and put
            // under Annots.
            PdfTypeArray annots = page.ContainsKey("Annots") ? page["Annots"].TryAs<PdfTypeArray>() : null;
            if (annots == null)
            {
                annots = PdfTypeArray.Create();
                indirectList.Add(annots);
                page.SetIndirectAt("Annots", indirectList, annots);
            }
            annots.AddIndirect(indirectList, widget);
            return widget;
        }

        /// <summary>The AcroForm's Fields, creating the AcroForm (with Helvetica as its default font) when there is none.</summary>
        private static PdfTypeArray GetOrCreateFields(PdfDocument document, PdfIndirectList indirectList)
        {
            PdfTypeDictionary acroForm;
            if (document.Root.ContainsKey("AcroForm"))
            {
                acroForm = document.Root["AcroForm"].As<PdfTypeDictionary>();
            }
            else
            {
                acroForm = PdfTypeDictionary.Create();
                indirectList.Add(acroForm);
                document.Root.SetIndirectAt("AcroForm", indirectList, acroForm);
            }
            // DA and DR are only added when missing; an existing DR is left as it is.
            if (!acroForm.ContainsKey("DA"))
                acroForm.SetStringAt("DA", DefaultAppearance);
            if (!acroForm.ContainsKey("DR"))
            {
                PdfTypeDictionary helvetica = PdfTypeDictionary.Create();
                helvetica.SetNameAt("Type", "Font");
                helvetica.SetNameAt("Subtype", "Type1");
                helvetica.SetNameAt("BaseFont", "Helvetica");
                helvetica.SetNameAt("Encoding", "WinAnsiEncoding");
                PdfTypeDictionary fonts = PdfTypeDictionary.Create();
                fonts.SetAt("Helv", helvetica);
                PdfTypeDictionary resources = PdfTypeDictionary.Create();
                resources.SetAt("Font", fonts);
                acroForm.SetAt("DR", resources);
            }
            // Text fields get no appearance here: viewers build it from the value.
            acroForm.SetBooleanAt("NeedAppearances", true);

            // A missing Fields entry or one that is not an array is replaced by a new indirect
            // array.
            PdfTypeArray fields = acroForm.ContainsKey("Fields") ? acroForm["Fields"].TryAs<PdfTypeArray>() : null;
            if (fields == null)
            {
                fields = PdfTypeArray.Create();
                indirectList.Add(fields);
                acroForm.SetIndirectAt("Fields", indirectList, fields);
            }
            return fields;
        }

        /// <summary>The normal appearances of a button: the on state (a cross, or a dot for a radio button) and Off.</summary>
        private static PdfTypeDictionary CreateButtonAppearance(PdfIndirectList indirectList, FS_RECTF rect, string onState, bool isRadio)
        {
            // Abs gives a positive size whatever the rectangle's orientation, because the forms
            // are drawn from their origin.
            float w = Math.Abs(rect.Width), h = Math.Abs(rect.Height);
            // Invariant culture keeps a dot as the decimal separator, which PDF content streams
            // require. Example: a 20 by 20 radio gives "0 g 5 5 10 10 re f", a centred square; a
            // 20 by 12 checkbox gives a cross from 2,2 to 18,10 and from 2,10 to 18,2.
            string mark = isRadio
                ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "0 g {0} {1} {2} {2} re f", w / 4, h / 4, Math.Min(w, h) / 2)
                : string.Format(System.Globalization.CultureInfo.InvariantCulture, "0 G 1 w 2 2 m {0} {1} l 2 {1} m {0} 2 l S", w - 2, h - 2);
            PdfTypeDictionary normal = PdfTypeDictionary.Create();
            // A null on-state name falls back to "Yes"; the Off state is an empty form.
            normal.SetIndirectAt(onState ?? "Yes", indirectList, CreateForm(indirectList, w, h, mark));
            normal.SetIndirectAt("Off", indirectList, CreateForm(indirectList, w, h, ""));
            PdfTypeDictionary appearance = PdfTypeDictionary.Create();
            appearance.SetAt("N", normal);
            return appearance;
        }

        private static PdfTypeStream CreateForm(PdfIndirectList indirectList, float width, float height, string content)
        {
            PdfTypeStream stream = PdfTypeStream.Create();
            PdfTypeDictionary dictionary = PdfTypeDictionary.Create();
            stream.Init(Encoding.ASCII.GetBytes(content), dictionary);
            stream.Dictionary.SetNameAt("Type", "XObject");
            stream.Dictionary.SetNameAt("Subtype", "Form");
            // The bounding box spans 0 to width and 0 to height, matching the coordinates of the
            // marks.
            stream.Dictionary.SetRectAt("BBox", new FS_RECTF(0f, height, width, 0f));
            indirectList.Add(stream);
            return stream;
        }

        /// <summary>The format (F) and keystroke (K) actions of a date field.</summary>
        private static PdfTypeDictionary CreateDateActions(PdfIndirectList indirectList, string dateFormat)
        {
            PdfTypeDictionary Script(string js)
            {
                PdfTypeDictionary action = PdfTypeDictionary.Create();
                action.SetNameAt("S", "JavaScript");
                action.SetAt("JS", PdfTypeString.Create(js));
                return action;
            }

            // Backslashes are escaped before quotes; in the other order, the backslashes added for
            // quotes would be doubled again. Example: dd"MM becomes dd\"MM.
            string format = dateFormat.Replace("\\", "\\\\").Replace("\"", "\\\"");
            PdfTypeDictionary actions = PdfTypeDictionary.Create();
            // F formats the shown value, and K checks typed input against the same format.
            actions.SetAt("F", Script($"AFDate_FormatEx(\"{format}\");"));
            actions.SetAt("K", Script($"AFDate_KeystrokeEx(\"{format}\");"));
            return actions;
        }

        /// <summary>The date format of a text field's format action, or null for a plain text field.</summary>
        private static string ReadDateFormat(PdfTypeDictionary field)
        {
            // A missing AA, a missing F or a missing JS each give null, which makes the field
            // plain text.
            PdfTypeDictionary actions = field.ContainsKey("AA") ? field["AA"].TryAs<PdfTypeDictionary>() : null;
            PdfTypeDictionary format = actions != null && actions.ContainsKey("F") ? actions["F"].TryAs<PdfTypeDictionary>() : null;
            if (format == null || !format.ContainsKey("JS"))
                return null;
            PdfTypeBase js = format["JS"];
            // The script may be a stream, which is read as ASCII, or a string.
            string script = js.TryAs<PdfTypeStream>() is PdfTypeStream stream
                ? Encoding.ASCII.GetString(stream.DecodedData)
                : format.GetUnicodeBy("JS");
            Match match = DateFormatScript.Match(script ?? "");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>The field's document metadata (its Metadata stream), or null.</summary>
        private static Ixnetec.IDML.Field ReadMetadata(PdfTypeDictionary dictionary)
        {
            // Only a Metadata entry that is a stream is read; its decoded bytes are taken as UTF-8
            // text.
            if (!dictionary.ContainsKey("Metadata") || !(dictionary["Metadata"].TryAs<PdfTypeStream>() is PdfTypeStream stream))
                return null;
            return new Ixnetec.IDML.Field(Encoding.UTF8.GetString(stream.DecodedData), "2");
        }

        /// <summary>The name of a button widget's on state: its normal appearance other than Off.</summary>
        private static string OnState(PdfTypeDictionary widget)
        {
            PdfTypeDictionary appearance = widget.ContainsKey("AP") ? widget["AP"].TryAs<PdfTypeDictionary>() : null;
            PdfTypeDictionary normal = appearance != null && appearance.ContainsKey("N") ? appearance["N"].TryAs<PdfTypeDictionary>() : null;
            // Returns the first N key other than Off, or "" when the widget has no normal
            // appearances.
            return normal?.Select(entry => entry.Key).FirstOrDefault(key => key != "Off") ?? "";
        }

        /// <summary>
        /// Null, empty and "Off" all mean the button is off.
        /// </summary>
        private static bool IsOn(string value) => !string.IsNullOrEmpty(value) && value != "Off";

        private static void SetText(PdfTypeDictionary dictionary, string key, string value)
        {
            // An empty value leaves the key absent instead of writing an empty string.
            if (!string.IsNullOrEmpty(value))
                dictionary.SetAt(key, PdfTypeString.Create(value, true));
        }

        // Nothing in the program calls the members below.

        [Obsolete("Please use AddFormField instead.")]
        public Task<PdfDocumentModel> AddFormFields(PdfDocumentModel pdfDocument, IEnumerable<GeneralFormFieldModel> formFields) =>
            throw new NotSupportedException();

        /// <summary>
        /// Each of these members throws NotSupportedException on every call.
        /// </summary>
        public void SetFormFieldViewStatus(bool isFormVisible, int[] formFieldIds, ref PdfDocumentModel pdfDocument) =>
            throw new NotSupportedException();

        [Obsolete("Please use RemoveFormField instead.")]
        public Task<PdfDocumentModel> RemoveFormFields(PdfDocumentModel pdfDocument, IEnumerable<GeneralFormFieldModel> formFields) =>
            throw new NotSupportedException();

        public void ActivateFormField(GeneralFormFieldModel formField, ref PdfDocumentModel pdfDocument) =>
            throw new NotSupportedException();

        public void SetFormFieldValues(IDictionary<string, string> fieldValues, ref PdfDocumentModel pdfDocument) =>
            throw new NotSupportedException();
    }
}
