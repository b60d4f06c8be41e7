/*
 * Finds text tags written into a PDF's page text and turns them into signature areas, initials
 * areas and form fields. ExtractTags scans every page for text between the TagStart and TagEnd
 * markers and keeps only the tags whose body contains the requested type filter. It parses each
 * body into a key/value dictionary and resolves the pages it applies to. The Convert methods
 * expand each tag into one model per page, with a numbered name suffix. The Process methods reject
 * duplicate names, then create the fields in the document, using zero-based page indexes there
 * while the models keep one-based page numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Helpers;

namespace Ixnetec.SignPro.Services.API
{
    internal class TextTagsHelper
    {
        /// <summary>
        /// One tag found in page text. TagString is the body without its markers, TagCharIndex and
        /// TagRect locate the start marker on its page, and TagDictionary holds the parsed
        /// key/value pairs.
        /// </summary>
        public struct Tag
        {
            /// <summary>
            /// Page numbers the tag applies to, as returned by PageTagParser; the code that uses
            /// them treats them as one-based and subtracts one to get a page index.
            /// </summary>
            public System.Collections.Generic.List<int> Pages;
            public System.String TagString;
            public System.Int32 TagCharIndex;
            public Patagames.Pdf.FS_RECTF TagRect;
            public System.Collections.Generic.Dictionary<System.String, System.String> TagDictionary;
        }

        public static System.Collections.Generic.List<InitialsModel> GetInitialsFromTextTags(PdfDocument doc)
        {
            // The filter is a substring test on the tag body, so any tag whose text contains
            // "Type=Initial" is selected.
            return ConvertTagsToInitials(ExtractTags(doc, "Type=Initial"));
        }

        public static System.Collections.Generic.List<SignatureModel> GetSignaturesFromTextTags(PdfDocument doc)
        {
            return ConvertTagsToSignatures(ExtractTags(doc, "Type=Signature"));
        }

        public static List<TextFormFieldModel> GetTextFieldsFromTextTags(PdfDocument doc)
        {
            return ConvertTagsToTextFields(ExtractTags(doc, "Type=Text"));
        }

        public static List<CheckBoxFormFieldModel> GetCheckboxFieldsFromTextTags(PdfDocument doc)
        {
            return ConvertTagsToCheckBoxes(ExtractTags(doc, "Type=Checkbox"));
        }

        public static List<RadioButtonFormFieldModel> GetRadioButtonFieldsFromTextTags(PdfDocument doc)
        {
            return ConvertTagsToRadioButtons(ExtractTags(doc, "Type=RadioButton"));
        }

        public static List<DateTimeFormFieldModel> GetDateFieldsFromTextTags(PdfDocument doc)
        {
            return ConvertTagsToDateFields(ExtractTags(doc, "Type=Date"));
        }

        /// <summary>
        /// Builds one date field per page listed on each tag. A Value is only checked against the
        /// format here; the parsed date is discarded and the original string is stored.
        /// </summary>
        private static List<DateTimeFormFieldModel> ConvertTagsToDateFields(List<Tag> dateTags)
        {
            List<DateTimeFormFieldModel> formFields = new List<DateTimeFormFieldModel>();

            foreach (Tag tag in dateTags)
            {
                // Reset for each tag, so the first page gets the bare name and later pages get
                // "_1", "_2"; e.g. Name=D on pages 2, 5 and 7 gives D, D_1, D_2.
                int pageIndex = 0;
                string fieldNameLabel = string.Empty;

                foreach (int page in tag.Pages)
                {
                    pageIndex++;
                    var value = tag.TagDictionary.ContainsKey("Value") ? tag.TagDictionary["Value"] : "";
                    // The PDF-style pattern is kept on the model, and only the .NET pattern
                    // converted from it is used to check the value.
                    var format = tag.TagDictionary.ContainsKey("Format") ? tag.TagDictionary["Format"] : "dd-mmm-yy";
                    var dotNetDateTimeFormat = PdfDateTimeHelper.ConvertPdfDateFormat(format);

                    if (!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // ParseExact with the invariant culture throws on any mismatch, and
                            // the catch below wraps that error in an EnterpriseApiException.
                            DateTime d = DateTime.ParseExact(value, dotNetDateTimeFormat, CultureInfo.InvariantCulture);
                        }
                        catch (Exception e)
                        {
                            throw new EnterpriseApiException("Date value does not match format. ", e);
                        }
                    }

                    var newDate = new DateTimeFormFieldModel()
                    {
                        Activated = true,
                        IsRequired = tag.TagDictionary.ContainsKey("Required") && tag.TagDictionary["Required"] == "true",
                        Name = tag.TagDictionary.ContainsKey("Name") ? tag.TagDictionary["Name"] + fieldNameLabel : "checkbox" + fieldNameLabel,
                        Page = page,
                        Rect = ExtractRectFromTag(tag),
                        DateTimeFormat = format,
                        Value = value
                    };

                    formFields.Add(newDate);

                    // Set after the Add so the label always trails the page just written by one,
                    // which leaves the first page without a suffix.
                    fieldNameLabel = "_" + pageIndex;
                }
            }

            return formFields;
        }

        /// <summary>
        /// Groups radio tags by their Group key into one model per group. Each tag contributes a
        /// single button on the first page it lists, and any further pages are ignored.
        /// </summary>
        private static List<RadioButtonFormFieldModel> ConvertTagsToRadioButtons(List<Tag> radioButtonTags)
        {
            List<RadioButtonFormFieldModel> formFields = new List<RadioButtonFormFieldModel>();
            // Declared outside the tag loop, so the counter runs across all radio tags: unnamed
            // buttons get ChoiceValue "radio", "radio_1", "radio_2" in document order.
            int pageIndex = 0;
            string fieldNameLabel = string.Empty;

            foreach (Tag tag in radioButtonTags)
            {
                if (tag.Pages.Count == 0)
                {
                    throw new EnterpriseApiException($"RadioButton missing Page");
                }

                // PageIndex is zero-based here, while the group's Page below stays one-based until
                // ProcessRadiobuttonTextTags decrements it.
                var newRadioButton = new RadioButtonFormFieldModel.RadioButton(-1)
                {
                    ButtonRect = ExtractRectFromTag(tag),
                    ChoiceValue = tag.TagDictionary.ContainsKey("Name") ? tag.TagDictionary["Name"] : "radio" + fieldNameLabel,
                    PageIndex = tag.Pages[0] - 1
                };

                var value = tag.TagDictionary.ContainsKey("Value") ? tag.TagDictionary["Value"] : "";
                // An empty Value is accepted; any other value must be true or false, ignoring
                // case.
                if (!string.IsNullOrEmpty(value) && !value.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new EnterpriseApiException($"RadioButton values must be 'true' or 'false'");
                }

                if (!tag.TagDictionary.ContainsKey("Group"))
                {
                    throw new EnterpriseApiException($"RadioButton missing Group");
                }

                var groupName = tag.TagDictionary["Group"];
                // Only the first tag of a group creates it, so only that tag's Value decides the
                // group's selected choice; later tags are validated but do not change the group's
                // Value.
                if (!(formFields.Any(x => x.Tag == groupName)))
                {
                    var newRadioButtonGroup = new RadioButtonFormFieldModel()
                    {
                        Activated = true,
                        Tag = groupName,
                        Page = tag.Pages[0],
                        Name = groupName,
                        RadioButtons = new List<RadioButtonFormFieldModel.RadioButton>(),
                        Value = value.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? newRadioButton.ChoiceValue : ""
                    };
                    formFields.Add(newRadioButtonGroup);
                }

                formFields.Find(x => x.Tag == groupName).RadioButtons.Add(newRadioButton);

                pageIndex++;
                fieldNameLabel = "_" + pageIndex;

            }

            // Checked after all tags are grouped: a group with a single button throws a plain
            // Exception rather than EnterpriseApiException. An empty tag list passes and returns
            // an empty list.
            if (formFields.Any(x => x.RadioButtons.Count() < 2))
            {
                throw new Exception("Radio button Groups must contain more than one Button");
            }

            return formFields;
        }

        /// <summary>
        /// Builds one checkbox per listed page of each tag. The value is limited to empty, true or
        /// false, ignoring case, and stored as the given string.
        /// </summary>
        private static List<CheckBoxFormFieldModel> ConvertTagsToCheckBoxes(List<Tag> checkboxTags)
        {
            List<CheckBoxFormFieldModel> formFields = new List<CheckBoxFormFieldModel>();

            foreach (Tag tag in checkboxTags)
            {
                int pageIndex = 0;
                string fieldNameLabel = string.Empty;

                foreach (int page in tag.Pages)
                {
                    pageIndex++;

                    var value = tag.TagDictionary.ContainsKey("Value") ? tag.TagDictionary["Value"] : "";
                    if (!string.IsNullOrEmpty(value) && !value.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new EnterpriseApiException($"Checkbox values must be 'true' or 'false'");
                    }

                    var newCheckbox = new CheckBoxFormFieldModel()
                    {
                        Activated = true,
                        IsRequired = tag.TagDictionary.ContainsKey("Required") && tag.TagDictionary["Required"] == "true",
                        Name = tag.TagDictionary.ContainsKey("Name") ? tag.TagDictionary["Name"] + fieldNameLabel : "checkbox" + fieldNameLabel,
                        Page = page,
                        Rect = ExtractRectFromTag(tag),
                        Value = value
                    };

                    formFields.Add(newCheckbox);

                    fieldNameLabel = "_" + pageIndex;
                }
            }

            return formFields;
        }

        /// <summary>
        /// Builds one text field per listed page of each tag, named with the same per-tag suffix
        /// scheme, with Value copied as-is or empty.
        /// </summary>
        private static List<TextFormFieldModel> ConvertTagsToTextFields(List<Tag> textFieldTags)
        {
            List<TextFormFieldModel> formFields = new List<TextFormFieldModel>();

            foreach (Tag tag in textFieldTags)
            {
                int pageIndex = 0;
                string fieldNameLabel = string.Empty;

                foreach (int page in tag.Pages)
                {
                    pageIndex++;

                    var newText = new TextFormFieldModel()
                    {
                        Activated = true,
                        IsRequired = tag.TagDictionary.ContainsKey("Required") && tag.TagDictionary["Required"] == "true",
                        Name = tag.TagDictionary.ContainsKey("Name") ? tag.TagDictionary["Name"] + fieldNameLabel : "text" + fieldNameLabel,
                        Page = page,
                        Rect = ExtractRectFromTag(tag),
                        Value = tag.TagDictionary.ContainsKey("Value") ? tag.TagDictionary["Value"] : ""
                    };

                    formFields.Add(newText);

                    fieldNameLabel = "_" + pageIndex;
                }
            }

            return formFields;
        }

        /// <summary>
        /// Uses explicit X, Y, Width and Height keys when present; otherwise it takes the left and
        /// bottom of the start marker's first rectangle, truncated to int, with the default
        /// signature size. int.Parse throws FormatException on a non-integer value. A negative
        /// width or height makes the WPF Rect constructor throw.
        /// </summary>
        private static Rect ExtractRectFromTag(Tag tag)
        {
            var x = tag.TagDictionary.ContainsKey("X") ? int.Parse(tag.TagDictionary["X"]) : (int)tag.TagRect.left;
            var y = tag.TagDictionary.ContainsKey("Y") ? int.Parse(tag.TagDictionary["Y"]) : (int)tag.TagRect.bottom;
            var height = tag.TagDictionary.ContainsKey("Height") ? int.Parse(tag.TagDictionary["Height"]) : EnterpriseConstants.DefaultSignatureHeight;
            var width = tag.TagDictionary.ContainsKey("Width") ? int.Parse(tag.TagDictionary["Width"]) : EnterpriseConstants.DefaultSignatureWidth;
            return new Rect(x, y, width, height);
        }

        internal static void ProcessSignatureTextTags(PdfDocument doc)
        {
            var signatures = GetSignaturesFromTextTags(doc);
            // Checked on the suffixed names, so two tags with the same Name on their first pages
            // collide, and so do a Name of "A_1" and the second page of a tag named "A".
            if (signatures.GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                throw new EnterpriseApiException($"Signatures must have unique names");
            }

            PdfFieldCollections allFields = doc.FormFill.InterForm.Fields;
            foreach (var sig in signatures)
            {
                var r = sig.Location.GetRectFromLocation();
                // A signature whose rectangle exactly equals the rectangle of an existing form
                // control is not created again; a rectangle that differs only slightly is treated
                // as new.
                var existingField = allFields.Where(f => f.Controls.Where(c => c.Rect.Equals(r)).FirstOrDefault() != null).FirstOrDefault();
                if (existingField == null)
                {
                    UnsignedFieldModel unsigned;
                    if (!string.IsNullOrEmpty(sig.Type))
                    {
                        // An unrecognized SigType falls back to Cades, while a missing SigType
                        // passes null and leaves the choice to CreateSignatureArea.
                        var sigType = Enum.TryParse<SignatureFormat>(sig.Type, out var t) ? t : SignatureFormat.Cades;
                        // Location.Page is one-based text, so it is parsed and reduced by one to
                        // the page index the helper expects.
                        PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(sig.Location.Page) - 1, r,
                            false, sig.Signer, sig.Reason, out unsigned, false,
                            sig.Name, sig.Required, sigType, sig.Biometric,
                            sig.Device?.SelectionMode, sig.Device?.DefaultDevice);
                    }
                    else
                    {
                        PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(sig.Location.Page) - 1, r,
                            false, sig.Signer, sig.Reason, out unsigned, false,
                            sig.Name, sig.Required, null, sig.Biometric,
                            sig.Device?.SelectionMode, sig.Device?.DefaultDevice);
                    }
                }
                else
                {
                    // The skip is only traced; processing continues with the next signature.
                    Trace.WriteLine($"{existingField.FullName}: Found duplicate signature field at ({r.left},{r.top}) - ({r.right},{r.bottom})");
                }
            }
        }

        /// <summary>
        /// Mirrors ProcessSignatureTextTags for initials and passes true in the argument where
        /// signatures pass false. A matching existing field is skipped silently, with no trace.
        /// </summary>
        internal static void ProcessInitialsTextTags(PdfDocument doc)
        {
            var initials = GetInitialsFromTextTags(doc);
            if (initials.GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                throw new EnterpriseApiException($"Initials must have unique names");
            }

            PdfFieldCollections allFields = doc.FormFill.InterForm.Fields;
            foreach (var init in initials)
            {
                var r = init.Location.GetRectFromLocation();
                var existingField = allFields.Where(f => f.Controls.Where(c => c.Rect.Equals(r)).FirstOrDefault() != null).FirstOrDefault();
                if (existingField == null)
                {
                    UnsignedFieldModel unsigned;
                    if (!string.IsNullOrEmpty(init.Type))
                    {
                        var sigType = Enum.TryParse<SignatureFormat>(init.Type, out var t) ? t : SignatureFormat.Cades;
                        PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(init.Location.Page) - 1, r,
                            false, init.Signer, init.Reason, out unsigned, true, init.Name,
                            init.Required, sigType, init.Biometric,
                            init.Device?.SelectionMode, init.Device?.DefaultDevice);
                    }
                    else
                    {
                        PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(init.Location.Page) - 1, r,
                            false, init.Signer, init.Reason, out unsigned, true, init.Name,
                            init.Required, null, init.Biometric,
                            init.Device?.SelectionMode, init.Device?.DefaultDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Documents are changed through a PdfiumFormFieldService, and documentModel is passed by
        /// ref so that the service can replace it. Each later call then sees the updated model.
        /// </summary>
        internal static void ProcessRadiobuttonTextTags(ref PdfDocumentModel documentModel)
        {
            var radioButtons = GetRadioButtonFieldsFromTextTags(documentModel.Document);
            if (radioButtons.GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                throw new EnterpriseApiException($"Radio Buttons must have unique names");
            }

            var formFieldService = new PdfiumFormFieldService();
            foreach (var radioButton in radioButtons)
            {
                // Group models carry one-based pages from ConvertTagsToRadioButtons, so this
                // converts them to the zero-based index before the field is added.
                radioButton.Page--;
                formFieldService.AddFormField(radioButton, ref documentModel);
            }
        }

        internal static void ProcessTextFieldTextTags(ref PdfDocumentModel documentModel)
        {
            var textFields = GetTextFieldsFromTextTags(documentModel.Document);
            // Unique-name check on the suffixed names, done before any field is added, so a clash
            // leaves the document unchanged.
            if (textFields.GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                throw new EnterpriseApiException($"Text Fields must have unique names");
            }

            var formFieldService = new PdfiumFormFieldService();
            foreach (var textField in textFields)
            {
                // Page is one-based on the model and is decremented in place, which makes these
                // models zero-based after this call.
                textField.Page--;
                formFieldService.AddFormField(textField, ref documentModel);
            }
        }

        /// <summary>
        /// Same flow as ProcessTextFieldTextTags for date fields, which are already format-checked
        /// during conversion.
        /// </summary>
        internal static void ProcessDateFieldTextTags(ref PdfDocumentModel documentModel)
        {
            var dateFields = GetDateFieldsFromTextTags(documentModel.Document);
            if (dateFields.GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                throw new EnterpriseApiException($"Date Fields must have unique names");
            }

            var formFieldService = new PdfiumFormFieldService();
            foreach (var textField in dateFields)
            {
                textField.Page--;
                formFieldService.AddFormField(textField, ref documentModel);
            }
        }

        /// <summary>
        /// Same flow as ProcessTextFieldTextTags for checkboxes.
        /// </summary>
        internal static void ProcessCheckboxTextTags(ref PdfDocumentModel documentModel)
        {
            var textFields = GetCheckboxFieldsFromTextTags(documentModel.Document);
            if (textFields.GroupBy(x => x.Name).Any(g => g.Count() > 1))
            {
                throw new EnterpriseApiException($"Checkboxes must have unique names");
            }

            var formFieldService = new PdfiumFormFieldService();
            foreach (var textField in textFields)
            {
                textField.Page--;
                formFieldService.AddFormField(textField, ref documentModel);
            }
        }

        /// <summary>
        /// Expands each signature tag into one SignatureModel per listed page, with a LocationModel
        /// built from explicit keys or the marker position and the default signature size.
        /// </summary>
        private static List<SignatureModel> ConvertTagsToSignatures(List<Tag> signatureTags)
        {
            var signatures = new List<SignatureModel>();
            foreach (var tag in signatureTags)
            {
                int pageIndex = 0;
                string fieldNameLabel = string.Empty;

                foreach (var page in tag.Pages)
                {
                    pageIndex++;
                    var location = new LocationModel()
                    {
                        Page = page.ToString(),
                        H = tag.TagDictionary.ContainsKey("Height") ? int.Parse(tag.TagDictionary["Height"]) : EnterpriseConstants.DefaultSignatureHeight,
                        W = tag.TagDictionary.ContainsKey("Width") ? int.Parse(tag.TagDictionary["Width"]) : EnterpriseConstants.DefaultSignatureWidth,
                        X = tag.TagDictionary.ContainsKey("X") ? int.Parse(tag.TagDictionary["X"]) : (int)tag.TagRect.left,
                        Y = tag.TagDictionary.ContainsKey("Y") ? int.Parse(tag.TagDictionary["Y"]) : (int)tag.TagRect.bottom
                    };

                    var newSig = new SignatureModel
                    {
                        Biometric = !(tag.TagDictionary.ContainsKey("Biometric") && tag.TagDictionary["Biometric"].Equals("false", StringComparison.InvariantCultureIgnoreCase)),
                        Name = tag.TagDictionary.ContainsKey("Name") ? tag.TagDictionary["Name"] + fieldNameLabel : "signature" + fieldNameLabel,
                        Reason = tag.TagDictionary.ContainsKey("Reason") ? tag.TagDictionary["Reason"] : "",
                        Required = tag.TagDictionary.ContainsKey("Required") && tag.TagDictionary["Required"] == "true",
                        Signer = tag.TagDictionary.ContainsKey("Signer") ? tag.TagDictionary["Signer"] : "",
                        Type = tag.TagDictionary.ContainsKey("SigType") ? tag.TagDictionary["SigType"] : "",
                        Location = location
                    };

                    signatures.Add(newSig);

                    fieldNameLabel = "_" + pageIndex;
                }
            }

            return signatures;
        }

        /// <summary>
        /// Same expansion as ConvertTagsToSignatures but with the default initials size and
        /// "initial" as the fallback name.
        /// </summary>
        private static List<InitialsModel> ConvertTagsToInitials(List<Tag> initialsTags)
        {
            var initials = new List<InitialsModel>();
            foreach (var tag in initialsTags)
            {
                int pageIndex = 0;
                string fieldNameLabel = string.Empty;

                foreach (var page in tag.Pages)
                {
                    pageIndex++;

                    var location = new LocationModel()
                    {
                        Page = page.ToString(),
                        H = tag.TagDictionary.ContainsKey("Height") ? int.Parse(tag.TagDictionary["Height"]) : EnterpriseConstants.DefaultInitialsHeight,
                        W = tag.TagDictionary.ContainsKey("Width") ? int.Parse(tag.TagDictionary["Width"]) : EnterpriseConstants.DefaultInitialsWidth,
                        X = tag.TagDictionary.ContainsKey("X") ? int.Parse(tag.TagDictionary["X"]) : (int)tag.TagRect.left,
                        Y = tag.TagDictionary.ContainsKey("Y") ? int.Parse(tag.TagDictionary["Y"]) : (int)tag.TagRect.bottom
                    };

                    var newInit = new InitialsModel
                    {
                        Biometric = !(tag.TagDictionary.ContainsKey("Biometric") && tag.TagDictionary["Biometric"].Equals("false", StringComparison.InvariantCultureIgnoreCase)),
                        Name = tag.TagDictionary.ContainsKey("Name") ? tag.TagDictionary["Name"] + fieldNameLabel : "initial" + fieldNameLabel,
                        Reason = tag.TagDictionary.ContainsKey("Reason") ? tag.TagDictionary["Reason"] : "",
                        Required = tag.TagDictionary.ContainsKey("Required") && tag.TagDictionary["Required"] == "true",
                        Signer = tag.TagDictionary.ContainsKey("Signer") ? tag.TagDictionary["Signer"] : "",
                        Type = tag.TagDictionary.ContainsKey("SigType") ? tag.TagDictionary["SigType"] : "",
                        Location = location
                    };

                    initials.Add(newInit);

                    fieldNameLabel = "_" + pageIndex;
                }

            }
            return initials;
        }

        /// <summary>
        /// Walks every page's text with case-sensitive searches, pairing each start marker with the
        /// first end marker found at or after it. Tags whose body contains the filter string are
        /// parsed into Tag values. Pages with no start marker add nothing.
        /// </summary>
        private static List<Tag> ExtractTags(PdfDocument doc, string tag)
        {
            List<Tag> tags = new List<Tag>();

            // One-based page counter passed to PageTagParser so a tag can resolve its pages
            // relative to the page it sits on.
            var page = 1;
            foreach (PdfPage pdfPage in doc.Pages)
            {
                FindFlags findFlags = FindFlags.MatchCase;

                PdfFind find = pdfPage.Text.Find(EnterpriseConstants.TagStart, findFlags, 0);
                if (find != null)
                {
                    do
                    {
                        // The search starts at the start marker's own index, so the end marker
                        // found is the nearest one after it on the same page. A start marker with
                        // no end marker is skipped.
                        PdfFind endFind = pdfPage.Text.Find(EnterpriseConstants.TagEnd, findFlags, find.CharIndex);

                        if (endFind != null)
                        {
                            // Length covers start marker, body and end marker; e.g. start at 10
                            // and an end marker of 2 chars at 40 gives GetText(10, 32).
                            var foundString = pdfPage.Text.GetText(find.CharIndex, (endFind.CharIndex - find.CharIndex + endFind.CharsCount));

                            //Remove wrapper tags
                            foundString = foundString.Remove(0, EnterpriseConstants.TagStart.Length);
                            // Strips only the end marker's length from the end, so the body lies
                            // between the two markers.
                            foundString = foundString.Remove(foundString.Length - EnterpriseConstants.TagEnd.Length, EnterpriseConstants.TagEnd.Length);

                            if (foundString.Contains(tag))
                            {
                                // Bodies are comma-separated key=value pairs. A pair with no '='
                                // throws IndexOutOfRangeException, a repeated key makes
                                // ToDictionary throw ArgumentException, and any text after a
                                // second '=' in a pair is dropped.
                                var pairs = foundString.Split(',');
                                var tagProperties = pairs
                                    .Select(value => value.Split('='))
                                    .ToDictionary(pair => Regex.Replace(pair[0].Trim(), @"\r\n?|\n", ""), pair => Regex.Replace(pair[1].Trim(), @"\r\n?|\n", ""));
                                var pages = PageTagParser.ParsePageTag(tagProperties, doc, page);

                                tags.Add(new Tag()
                                {
                                    Pages = pages,
                                    TagString = foundString,
                                    TagCharIndex = find.CharIndex,
                                    TagRect = find.FoundText.Rects[0],
                                    TagDictionary = tagProperties
                                });
                            }
                        }

                        // FindNext moves to the next start marker on this page. Clearing find when
                        // it fails is what ends the loop.
                        if (!find.FindNext())
                        {
                            find = null;
                        }

                    }
                    while (find != null);
                }
                page++;
            }
            return tags;
        }
    }
}
