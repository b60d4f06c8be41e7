using System;
using System.Collections.Generic;
using System.Linq;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Signatures;
using Patagames.Pdf.Net.BasicTypes;
using Xunit;
using Rect = System.Windows.Rect;

namespace SignProServices.Tests
{
    public class FormFieldTests
    {
        private static RadioButtonFormFieldModel RadioGroup(string name, string value, params (string Choice, double X)[] buttons) => new RadioButtonFormFieldModel
        {
            Name = name,
            Tag = name,
            Page = 0,
            Value = value,
            RadioButtons = buttons.Select(b => new RadioButtonFormFieldModel.RadioButton(-1) { ChoiceValue = b.Choice, ButtonRect = new Rect(b.X, 400, 20, 20), PageIndex = 0 }).ToList()
        };

        [Fact]
        public void FieldsOfEachTypeAreAddedAndLoadedBack()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(2));
            var service = new PdfiumFormFieldService();

            var fields = new List<GeneralFormFieldModel>
            {
                new TextFormFieldModel { Name = "Comments", Page = 0, Rect = new Rect(72, 600, 200, 40), Value = "Looks fine", IsRequired = true, IsMultiline = true },
                new CheckBoxFormFieldModel { Name = "Agree", Page = 0, Rect = new Rect(72, 550, 20, 20), Value = "true" },
                RadioGroup("Colour", "Blue", ("Red", 72), ("Blue", 120)),
                new DateTimeFormFieldModel { Name = "Signed on", Page = 1, Rect = new Rect(72, 500, 120, 20), Value = "01-Feb-24", DateTimeFormat = "dd-mmm-yy" },
                new SignatureFormFieldModel { Name = "Approval", Page = 1, Rect = new Rect(300, 100, 180, 60) }
            };
            foreach (GeneralFormFieldModel field in fields)
                service.AddFormField(field, ref model);
            model = TestPdf.SaveAndReopen(model);

            Dictionary<string, GeneralFormFieldModel> loaded = service.LoadFormFields(model).ToDictionary(f => f.Name);
            Assert.Equal(5, loaded.Count);

            var text = Assert.IsType<TextFormFieldModel>(loaded["Comments"]);
            Assert.Equal((FormFieldType.FreeText, "Looks fine", true, true, 0), (text.Type, text.Value, text.IsRequired, text.IsMultiline, text.Page));
            Assert.Equal(new Rect(72, 600, 200, 40), text.Rect);

            Assert.Equal((FormFieldType.CheckBox, "true"), (loaded["Agree"].Type, loaded["Agree"].Value));

            var radio = Assert.IsType<RadioButtonFormFieldModel>(loaded["Colour"]);
            Assert.Equal("Blue", radio.Value);
            Assert.Equal(new[] { "Red", "Blue" }, radio.RadioButtons.Select(b => b.ChoiceValue).ToArray());
            Assert.Equal(new Rect(120, 400, 20, 20), radio.RadioButtons[1].ButtonRect);

            var date = Assert.IsType<DateTimeFormFieldModel>(loaded["Signed on"]);
            Assert.Equal((FormFieldType.DateTime, true, "dd-mmm-yy", "01-Feb-24", 1), (date.Type, date.IsDateTimeField, date.DateTimeFormat, date.Value, date.Page));

            Assert.Equal((FormFieldType.Signature, 1), (loaded["Approval"].Type, loaded["Approval"].Page));
            Assert.Equal("Approval", new PdfiumSignatureReader().GetUnsignedFields(model.Document).Single().FieldName);
        }

        [Fact]
        public void ANameAFieldHasAlreadyIsRefused()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            var service = new PdfiumFormFieldService();
            service.AddFormField(new TextFormFieldModel { Name = "Name", Rect = new Rect(72, 600, 200, 20) }, ref model);

            Exception refused = Record.Exception(() => service.AddFormField(new CheckBoxFormFieldModel { Name = "Name", Rect = new Rect(72, 500, 20, 20) }, ref model));

            Assert.Equal("FormFieldNameConflictException", refused?.GetType().Name);
            Assert.Single(service.LoadFormFields(model));
        }

        [Fact]
        public void ButtonsAddedUnderARadioGroupsNameJoinThatGroup()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            var service = new PdfiumFormFieldService();
            service.AddFormField(RadioGroup("Size", "", ("Small", 72), ("Medium", 120)), ref model);

            service.AddFormField(RadioGroup("Size", "", ("Large", 168)), ref model);

            var group = Assert.IsType<RadioButtonFormFieldModel>(service.LoadFormFields(model).Single());
            Assert.Equal(new[] { "Small", "Medium", "Large" }, group.RadioButtons.Select(b => b.ChoiceValue).ToArray());
            Assert.Equal("", group.Value);
        }

        [Fact]
        public void AFieldUnderAParentFieldIsRemovedFromItsKidsAndItsPage()
        {
            PdfDocumentModel model = TestPdf.Open(TestPdf.Blank(1));
            var service = new PdfiumFormFieldService();
            var street = new TextFormFieldModel { Name = "street", Rect = new Rect(72, 600, 200, 20) };
            var city = new TextFormFieldModel { Name = "city", Rect = new Rect(72, 550, 200, 20) };
            service.AddFormField(street, ref model);
            service.AddFormField(city, ref model);
            // Both under one parent field, as other programs write "address.street".
            var list = PdfIndirectList.FromPdfDocument(model.Document);
            var address = PdfTypeDictionary.Create();
            address.SetAt("T", PdfTypeString.Create("address"));
            address.SetAt("Kids", PdfTypeArray.Create());
            list.Add(address);
            foreach (GeneralFormFieldModel field in new[] { street, city })
            {
                var dictionary = list[field.ObjectNumber].As<PdfTypeDictionary>();
                dictionary.SetIndirectAt("Parent", list, address);
                address["Kids"].As<PdfTypeArray>().AddIndirect(list, dictionary);
            }
            PdfTypeArray fields = model.Document.Root["AcroForm"].As<PdfTypeDictionary>()["Fields"].As<PdfTypeArray>();
            fields.Clear();
            fields.AddIndirect(list, address);

            service.RemoveFormField(service.LoadFormFields(model).Single(f => f.Name == "address.street"), ref model);

            model = TestPdf.SaveAndReopen(model);
            Assert.Equal("address.city", service.LoadFormFields(model).Single().Name);
            Assert.Single(model.Document.Pages[0].Dictionary["Annots"].As<PdfTypeArray>());
        }
    }
}
