/*
 * Turns the field lists of an API request into form fields on a PDF: initials, signatures, text
 * fields, checkboxes, radio buttons and date fields. Each method skips a null list and rejects
 * duplicate names. It then expands each entry across the pages that PageTagParser resolves from
 * its page tag, turns 1-based page numbers into 0-based indexes, and creates the fields through
 * PdfSignatureHelper or PdfiumFormFieldService. Every method except the radio-button one wraps any
 * failure in an EnterpriseApiException whose message names its section. The methods share no
 * state, but signatures and radio buttons are skipped when an existing field already has a control
 * at the same rectangle, so fields added by an earlier call can suppress later ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Patagames.Pdf.Net;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Models.Extensions;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Helpers;


namespace Ixnetec.SignPro.Services.API
{
    /// <summary>
    /// Stateless set of static methods; each one reads one list from the request parameters and
    /// writes fields into the given document, so the caller decides which sections run and in what
    /// order.
    /// </summary>
    class ApiHelper
    {
        /// <summary>
        /// Processes the initials from API.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="apiSettings">The API settings.</param>
        /// <exception cref="Ixnetec.SignPro.Services.Exceptions.EnterpriseApiException">Initials must have unique names
        /// or
        /// Syntax Error in API Initials</exception>
        internal static void ProcessInitialsFromApi(PdfDocument doc, ApiParameterModel apiSettings)
        {
            // Everything, including the duplicate-name exception thrown inside, is caught below
            // and rethrown as "Syntax Error in API Initials" with the original as inner exception.
            try
            {
                // A null list means the request has no initials, and the document is left
                // unchanged; duplicate names are found by grouping on Name with ordinary string
                // equality.
                if (apiSettings.Initials != null)
                {
                    // Check for duplicates
                    if (apiSettings.Initials.GroupBy(x => x.Name).Any(g => g.Count() != 1))
                        throw new EnterpriseApiException("Initials must have unique names");

                    foreach (var initialsConfig in apiSettings.Initials)
                    {
                        // Multi-Signers
                        List<InitialsModel> initialsList = new List<InitialsModel>();
                        // Resolves the page tag into a list of page numbers; an empty result falls
                        // back to treating Location.Page as one plain page number that int.Parse
                        // must read.
                        var parsedPages = PageTagParser.GetPages(doc, initialsConfig.Location.Page);
                        if (parsedPages.Count > 0)
                        {
                            int signerCount = 0;
                            foreach (var page in parsedPages)
                            {
                                // One copy per resolved page with a running suffix, so a config
                                // named "Init" on pages 1 and 3 becomes "Init_0" on page "1" and
                                // "Init_1" on page "3"; the suffix is added even when only one
                                // page resolves.
                                InitialsModel signer = new InitialsModel(initialsConfig);
                                signer.Location.Page = page.ToString();
                                signer.Name += string.Format("_{0}", signerCount);
                                initialsList.Add(signer);
                                signerCount++;
                            }
                        }
                        else
                            initialsList.Add(initialsConfig);

                        // A zero height or width is replaced by the enterprise default initials
                        // size before the rectangle is built, so callers may omit the size for
                        // initials.
                        foreach (var multipleInitialsConfig in initialsList)
                        {
                            //Apply Defaults
                            if (multipleInitialsConfig.Location.H == 0) multipleInitialsConfig.Location.H = EnterpriseConstants.DefaultInitialsHeight;
                            // Both defaults have to be set before GetRectFromLocation runs,
                            // because the rectangle is taken from these values.
                            if (multipleInitialsConfig.Location.W == 0) multipleInitialsConfig.Location.W = EnterpriseConstants.DefaultInitialsWidth;

                            // Create Initials
                            var rect = multipleInitialsConfig.Location.GetRectFromLocation();
                            // The two branches differ only in the format argument: a named Type
                            // passes a parsed SignatureFormat, and a missing Type passes null.
                            if (!string.IsNullOrEmpty(multipleInitialsConfig.Type))
                            {
                                // The TryParse result is not checked, so a Type that does not
                                // match a SignatureFormat name leaves format at
                                // default(SignatureFormat) rather than failing.
                                Enum.TryParse(multipleInitialsConfig.Type, out SignatureFormat format);
                                // Location.Page is 1-based in the request and the helper takes a
                                // 0-based page index, hence the minus one; the out field model is
                                // not used afterwards.
                                PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(multipleInitialsConfig.Location.Page) - 1, rect,
                                false, multipleInitialsConfig.Signer, multipleInitialsConfig.Reason, out UnsignedFieldModel tmp, true, multipleInitialsConfig.Name, multipleInitialsConfig.Required,
                                format, multipleInitialsConfig.Biometric, multipleInitialsConfig.Device?.SelectionMode, multipleInitialsConfig.Device?.DefaultDevice);
                            }
                            else
                            {
                                // Same call with a null format; the seventh argument is true here,
                                // where the signature method passes false at the same position.
                                PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(multipleInitialsConfig.Location.Page) - 1, rect,
                                false, multipleInitialsConfig.Signer, multipleInitialsConfig.Reason, out UnsignedFieldModel tmp, true, multipleInitialsConfig.Name, multipleInitialsConfig.Required,
                                null, multipleInitialsConfig.Biometric, multipleInitialsConfig.Device?.SelectionMode, multipleInitialsConfig.Device?.DefaultDevice);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new EnterpriseApiException("Syntax Error in API Initials", ex);
            }
        }

        /// <summary>
        /// Processes the signature from API.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="apiSettings">The API settings.</param>
        /// <exception cref="Ixnetec.SignPro.Services.Exceptions.EnterpriseApiException">Signatures must have unique names
        /// or
        /// Syntax Error in API Signatures</exception>
        internal static void ProcessSignatureFromApi(PdfDocument doc, ApiParameterModel apiSettings)
        {
            // Any exception, including the duplicate-name one, is rethrown as "Syntax Error in API
            // Signatures" with the original as inner exception.
            try
            {
                // The document's existing AcroForm fields, checked below so that a signature is
                // not placed over a field that is already there.
                var pdfForm = doc.FormFill.InterForm.Fields;
                // A null list leaves the document untouched; names must be unique under ordinary
                // string comparison.
                if (apiSettings.Signatures != null)
                {
                    // Check for duplicates
                    if (apiSettings.Signatures.GroupBy(x => x.Name).Any(g => g.Count() != 1))
                        throw new EnterpriseApiException("Signatures must have unique names");

                    foreach (var signatureConfig in apiSettings.Signatures)
                    {
                        // Multi-Signers
                        List<SignatureModel> signatureList = new List<SignatureModel>();
                        // Page expansion matches the initials method: each resolved page gives a
                        // copy named with a suffix "_0", "_1" and so on, and an empty result keeps
                        // the original config with its literal page.
                        var parsedPages = PageTagParser.GetPages(doc, signatureConfig.Location.Page);
                        if (parsedPages.Count > 0)
                        {
                            int signerCount = 0;
                            foreach (var page in parsedPages)
                            {
                                SignatureModel signer = new SignatureModel(signatureConfig);
                                signer.Location.Page = page.ToString();
                                signer.Name += string.Format("_{0}", signerCount);
                                signatureList.Add(signer);
                                signerCount++;
                            }
                        }
                        else
                            signatureList.Add(signatureConfig);

                        foreach (var multipleSignatureConfig in signatureList)
                        {
                            // Unlike initials, no default size is applied here, so the rectangle
                            // is built from the height and width exactly as sent.
                            var rect = multipleSignatureConfig.Location.GetRectFromLocation();

                            // Detect existing form fields
                            if (pdfForm.Where(f => f.Controls.Where(c => c.Rect.Equals(rect)).FirstOrDefault() != null).FirstOrDefault() != null)
                            {
                                // A signature is skipped when any existing field has a control
                                // whose rectangle equals this one; the match compares the
                                // rectangle only, not the page.
                                continue;
                            }
                            else
                            {
                                // A non-empty Type is parsed into a SignatureFormat, and if it
                                // does not parse, format keeps its default value; an empty Type
                                // passes null.
                                if (!string.IsNullOrEmpty(multipleSignatureConfig.Type))
                                {
                                    Enum.TryParse(multipleSignatureConfig.Type, out SignatureFormat format);
                                    // Page is converted from 1-based to 0-based; false in the
                                    // seventh position marks this call apart from the initials
                                    // call, which passes true.
                                    PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(multipleSignatureConfig.Location.Page) - 1, rect,
                                    false, multipleSignatureConfig.Signer, multipleSignatureConfig.Reason, out UnsignedFieldModel tmp, false, multipleSignatureConfig.Name, multipleSignatureConfig.Required,
                                    format, multipleSignatureConfig.Biometric, multipleSignatureConfig.Device?.SelectionMode, multipleSignatureConfig.Device?.DefaultDevice);
                                }
                                else
                                {
                                    // Same creation call without a format.
                                    PdfSignatureHelper.CreateSignatureArea(doc, int.Parse(multipleSignatureConfig.Location.Page) - 1, rect,
                                    false, multipleSignatureConfig.Signer, multipleSignatureConfig.Reason, out UnsignedFieldModel tmp, false, multipleSignatureConfig.Name, multipleSignatureConfig.Required,
                                    null, multipleSignatureConfig.Biometric, multipleSignatureConfig.Device?.SelectionMode, multipleSignatureConfig.Device?.DefaultDevice);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new EnterpriseApiException("Syntax Error in API Signatures", ex);
            }
        }

        /// <summary>
        /// Processes the text fields from API.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="apiParameters">The API parameters.</param>
        /// <exception cref="Ixnetec.SignPro.Services.Exceptions.EnterpriseApiException">
        /// Initials must have unique names
        /// or
        /// Syntax Error in API Text Fields
        /// </exception>
        public static void ProcessTextFieldsFromApi (ref PdfDocumentModel document, ApiParameterModel apiParameters)
        {
            // All failures, including the duplicate-name and missing-size exceptions thrown
            // inside, come out as "Syntax Error in API Text Fields" with the cause as inner
            // exception.
            try
            {
                // A null list adds nothing; the duplicate check groups on Name, and its message is
                // the same text the initials method uses.
                if (apiParameters.TextFields != null)
                {
                    // Check for duplicates
                    if (apiParameters.TextFields.GroupBy(x => x.Name).Any(g => g.Count() != 1))
                        throw new EnterpriseApiException("Initials must have unique names");

                    // A new list is built per config, holding one text field model per resolved
                    // page.
                    foreach (var textConfig in apiParameters.TextFields)
                    {
                        // Multi-Signers
                        List<TextFormFieldModel> textList = new List<TextFormFieldModel>();
                        // Unlike initials and signatures, there is no fallback when the tag
                        // resolves to no pages: the list stays empty and the config adds no field.
                        var parsedPages = PageTagParser.GetPages(document.Document, textConfig.Location.Page);
                        if (parsedPages.Count > 0)
                            foreach (var page in parsedPages)
                            {
                                // Every copy keeps the config's Name and Tag unchanged, with no
                                // page suffix, and starts activated with the requested value and
                                // required flag.
                                textList.Add(new TextFormFieldModel()
                                {
                                    Activated = true,
                                    IsRequired = textConfig.Required,
                                    Name = textConfig.Name,
                                    Page = page,
                                    Rect = textConfig.Location.GetRectFromLocation().ToRect(),
                                    Tag = textConfig.Name,
                                    Value = textConfig.Value
                                });
                            }
                        // A new service is created for each config; it receives the document by
                        // ref, so any change it makes to the model reaches the caller.
                        PdfiumFormFieldService service = new PdfiumFormFieldService();
                        foreach (var multipleTextField in textList)
                        {
                            // No default size exists for text fields, so a zero height or width
                            // stops the whole section; earlier fields in the list have already
                            // been added by then.
                            if (multipleTextField.Rect.Height == 0) throw new EnterpriseApiException($"Text Field missing Height");
                            if (multipleTextField.Rect.Width == 0) throw new EnterpriseApiException($"Text Field missing Width");
                            // Converts the 1-based page from the parser into the 0-based index
                            // that AddFormField is given.
                            multipleTextField.Page = multipleTextField.Page - 1;
                            service.AddFormField(multipleTextField, ref document);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new EnterpriseApiException("Syntax Error in API Text Fields", ex);
            }
        }

        /// <summary>
        /// Processes the check boxes from API.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="apiParameters">The API parameters.</param>
        /// <exception cref="Ixnetec.SignPro.Services.Exceptions.EnterpriseApiException">
        /// Initials must have unique names
        /// or
        /// Syntax Error in API Checkbox
        /// </exception>
        public static void ProcessCheckBoxesFromApi (ref PdfDocumentModel document, ApiParameterModel apiParameters)
        {
            // Every exception here is rethrown as "Syntax Error in API Checkbox" with the cause as
            // inner exception.
            try
            {
                // A null list adds nothing; duplicate names are rejected with the same message
                // text the initials method uses.
                if (apiParameters.Checkboxes != null)
                {
                    // Check for duplicates
                    if (apiParameters.Checkboxes.GroupBy(x => x.Name).Any(g => g.Count() != 1))
                        throw new EnterpriseApiException("Initials must have unique names");

                    foreach (var checkboxConfig in apiParameters.Checkboxes)
                    {
                        // Multi-Signers
                        List<CheckBoxFormFieldModel> checkboxList = new List<CheckBoxFormFieldModel>();
                        // Each resolved page gets its own checkbox model; a tag that resolves to
                        // no pages adds no checkbox.
                        var parsedPages = PageTagParser.GetPages(document.Document, checkboxConfig.Location.Page);
                        if (parsedPages.Count > 0)
                            foreach (var page in parsedPages)
                            {
                                // The boolean Value is stored as the string "true" or "false", the
                                // text form the form field model holds.
                                checkboxList.Add(new CheckBoxFormFieldModel()
                                {
                                    Activated = true,
                                    Name = checkboxConfig.Name,
                                    Page = page,
                                    Rect = checkboxConfig.Location.GetRectFromLocation().ToRect(),
                                    Tag = checkboxConfig.Name,
                                    Value = checkboxConfig.Value ? "true" : "false"
                                });
                            }
                        // A new service per config; the document is passed by ref so the caller
                        // sees the updated model.
                        PdfiumFormFieldService service = new PdfiumFormFieldService();
                        foreach (var multipleTextField in checkboxList)
                        {
                            // A zero size is an error for checkboxes, just as for text fields,
                            // because no default is applied.
                            if (multipleTextField.Rect.Height == 0) throw new EnterpriseApiException($"Checkbox missing Height");
                            if (multipleTextField.Rect.Width == 0) throw new EnterpriseApiException($"Checkbox missing Width");

                            // Page goes from 1-based to 0-based just before the field is added.
                            multipleTextField.Page = multipleTextField.Page - 1;
                            service.AddFormField(multipleTextField, ref document);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new EnterpriseApiException("Syntax Error in API Checkbox", ex);
            }
        }

        /// <summary>
        /// Processes the radio buttons from API.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="apiParameters">The API parameters.</param>
        /// <exception cref="Ixnetec.SignPro.Services.Exceptions.EnterpriseApiException">
        /// RadioButtons must have unique names
        /// or
        /// Only one RadioButton can be marked for preselection
        /// </exception>
        public static void ProcessRadioButtonsFromApi (ref PdfDocumentModel document, ApiParameterModel apiParameters)
        {
            // This method has no surrounding try/catch, so its own EnterpriseApiExceptions and any
            // other exception reach the caller unwrapped.
            if (apiParameters.RadioButtons != null)
            {
                // Check for duplicates
                if (apiParameters.RadioButtons.GroupBy(x => x.Name).Any(g => g.Count() != 1))
                    throw new EnterpriseApiException("RadioButtons must have unique names");

                // Check for multiple checked states
                if (apiParameters.RadioButtons.Count(x => x.Value) > 1)
                    throw new EnterpriseApiException("Only one RadioButton can be marked for preselection");

                // Existing fields, used both to skip occupied rectangles and to allow a single new
                // button to join a radio group that already exists.
                PdfFieldCollections acroFields = document.Document.FormFill.InterForm.Fields;

                // Groups are collected first and written only after validation, so a failed check
                // leaves no new radio buttons in the document.
                List<RadioButtonFormFieldModel> radioButtonGroups = new List<RadioButtonFormFieldModel>();

                // Buttons are grouped by their Group value, and each one carries its own Name as
                // the choice value.
                foreach (var radioButton in apiParameters.RadioButtons)
                {
                    // Only the first resolved page is used for a radio button, so a multi-page tag
                    // places the button once.
                    List<int> parsedPages = PageTagParser.GetPages(document.Document, radioButton.Location.Page);
                    var rect = radioButton.Location.GetRectFromLocation();
                    var rectRect = rect.ToRect();

                    // Detect existing form fields
                    if (acroFields.Where(f => f.Controls.Where(c => c.Rect.Equals(rect)).FirstOrDefault() != null).FirstOrDefault() != null)
                    {
                        // A button whose rectangle equals a control of any existing field is
                        // dropped without error and does not join its group.
                        continue;
                    }
                    else
                    {
                        // Unlike the other sections, an unresolved page is an error here, because
                        // parsedPages[0] is read just below.
                        if (parsedPages.Count == 0)
                            throw new EnterpriseApiException("RadioButton missing Page");
                        // PageIndex converts the first resolved page to 0-based; the rectangle is
                        // built from the location a second time rather than reusing rect.
                        RadioButtonFormFieldModel.RadioButton api_radioButton = new RadioButtonFormFieldModel.RadioButton(-1)
                        {
                            ButtonRect = radioButton.Location.GetRectFromLocation().ToRect(),
                            ChoiceValue = radioButton.Name,
                            PageIndex = parsedPages[0] - 1
                        };
                        // A button without a Group fails at once, because groups are keyed on this
                        // name.
                        var groupName = radioButton.Group ?? throw new EnterpriseApiException("RadioButton missing Group");

                        // The first button seen with a given group name creates the group, which
                        // takes its page from that button.
                        if (!radioButtonGroups.Any(x => x.Tag == groupName))
                        {
                            // Add new Group for every radio Button
                            RadioButtonFormFieldModel newGroup = new RadioButtonFormFieldModel()
                            {
                                Activated = true,
                                Tag = groupName,
                                Page = parsedPages[0] - 1,
                                Name = groupName,
                                RadioButtons = new System.Collections.Generic.List<RadioButtonFormFieldModel.RadioButton>()
                            };
                            radioButtonGroups.Add(newGroup);
                        }

                        // Find cannot return null here, since the group was added above if it was
                        // missing.
                        var group = radioButtonGroups.Find(x => x.Tag == groupName);
                        // Only an empty Value is overwritten, so for buttons A (false) then B
                        // (true) in group G, Value goes "" then "B"; the earlier count check
                        // allows at most one true button across all groups.
                        if (string.IsNullOrEmpty(group.Value))  // Set Radio Group Value only when its still empty
                            group.Value = radioButton.Value ? api_radioButton.ChoiceValue : "";  // if no value set, imho its not selected -set to empty
                        // Buttons are appended in request order, which sets their order within the
                        // group.
                        group.RadioButtons.Add(api_radioButton);
                    }
                }

                // Radiobutton validation: Report errors for groups with only one button
                if (radioButtonGroups.Any(x => (x.RadioButtons.Count <= 1 && !acroFields.Any(f => f.Type == Patagames.Pdf.Enums.FormFieldTypesEx.rbtn && f.FullName == x.Tag))))
                    throw new EnterpriseApiException("Radio button Groups must contain more than one Button");

                // Then Add PDF Form Fields
                var fieldService = new PdfiumFormFieldService();
                // This loop is reached only after every new group has at least two buttons, or its
                // name matches the full name of a radio field already in the document.
                foreach (var radioButtonGroup in radioButtonGroups)
                {
                    // The document is passed by ref so the service can update the caller's model.
                    fieldService.AddFormField(radioButtonGroup, ref document);
                }

            }
        }


        /// <summary>
        /// Processes the date fields from API.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="apiParameters">The API parameters.</param>
        /// <exception cref="Ixnetec.SignPro.Services.Exceptions.EnterpriseApiException">
        /// DateFields must have unique names
        /// or
        /// Date value does not match format.
        /// or
        /// Syntax Error in API Text Fields
        /// </exception>
        public static void ProcessDateFieldsFromApi (ref PdfDocumentModel document, ApiParameterModel apiParameters)
        {
            // Every exception, including the format-mismatch one raised inside, is rethrown with
            // the message "Syntax Error in API Text Fields", the same text the text-field method
            // uses.
            try
            {
                // A null list adds nothing; names must be unique.
                if (apiParameters.DateFields != null)
                {
                    // Check for duplicates
                    if (apiParameters.DateFields.GroupBy(x => x.Name).Any(g => g.Count() != 1))
                        throw new EnterpriseApiException("DateFields must have unique names");

                    // An empty or null Value skips the format check, so a date field may be
                    // created without a value.
                    foreach (var dateFieldConfig in apiParameters.DateFields)
                    {

                        // Validate Value
                        if (!string.IsNullOrEmpty(dateFieldConfig.Value))
                        {
                            try
                            {
                                // The PDF-style format in the request is converted into a .NET
                                // format string before parsing.
                                var format = PdfDateTimeHelper.ConvertPdfDateFormat(dateFieldConfig.Format);
                                // The parsed date is discarded; the call only proves that the
                                // value matches the format exactly under the invariant culture,
                                // and throws if it does not.
                                DateTime.ParseExact(dateFieldConfig.Value, format, CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                // The mismatch is reported with its own message, and the outer
                                // catch then wraps it again.
                                throw new EnterpriseApiException("Date value does not match format. ", ex);
                            }
                        }

                        // Multi-Dates
                        List<DateTimeFormFieldModel> dateFieldList = new List<DateTimeFormFieldModel>();
                        // Each resolved page gets one date field; a tag with no resolved pages
                        // adds nothing.
                        var parsedPages = PageTagParser.GetPages(document.Document, dateFieldConfig.Location.Page);
                        if (parsedPages.Count > 0)
                            foreach (var page in parsedPages)
                            {
                                // The original Format string is stored on the model, not the
                                // converted one, together with the unchanged value.
                                dateFieldList.Add(new DateTimeFormFieldModel()
                                {
                                    Activated = true,
                                    IsRequired = dateFieldConfig.Required,
                                    Name = dateFieldConfig.Name,
                                    Page = page,
                                    Rect = dateFieldConfig.Location.GetRectFromLocation().ToRect(),
                                    Tag = dateFieldConfig.Name,
                                    Value = dateFieldConfig.Value,
                                    DateTimeFormat = dateFieldConfig.Format
                                });
                            }
                        // A new service per config; fields earlier in the list are already added
                        // if a later one fails its size check.
                        PdfiumFormFieldService service = new PdfiumFormFieldService();
                        foreach (var multipleTextField in dateFieldList)
                        {
                            // Date fields have no default size, so a zero height or width is an
                            // error.
                            if (multipleTextField.Rect.Height == 0) throw new EnterpriseApiException($"Date Field missing Height");
                            if (multipleTextField.Rect.Width == 0) throw new EnterpriseApiException($"Date Field missing Width");
                            // Converts the 1-based page to the 0-based index before adding.
                            multipleTextField.Page = multipleTextField.Page - 1;
                            // The document is passed by ref so that any change the service makes
                            // reaches the caller.
                            service.AddFormField(multipleTextField, ref document);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps the error with the original as inner exception, so the specific cause
                // stays available to callers.
                throw new EnterpriseApiException("Syntax Error in API Text Fields", ex);
            }
        }
    }
}
