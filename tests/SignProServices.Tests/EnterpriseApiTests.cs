using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.API;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.FormFields;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Signatures;
using Newtonsoft.Json;
using SignatureFormat = Ixnetec.SignPro.Models.Enums.SignatureFormat;
using Xunit;

namespace SignProServices.Tests
{
    /// <summary>The enterprise API, opened in Evaluation mode (one of the modes its licence check lets in).</summary>
    [Collection("Licence")]
    public class EnterpriseApiTests
    {
        public EnterpriseApiTests()
        {
            JwtLicenseService.Instance.ToEvaluationMode();
        }

        private static PdfDocumentModel Process(ApiParameterModel parameters)
        {
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parameters)));
            var api = new PdfiumEnterpriseAPI(JwtLicenseService.Instance, new PdfiumSignatureReader());
            return api.ProcessAPIParameters(base64, out _);
        }

        private static ApiParameterModel Parameters(byte[] pdf) => new ApiParameterModel
        {
            File = new ApiFileModel { Input = new ApiInputModel { FileSystem = TestPdf.WriteFile(pdf) } }
        };

        private static LocationModel At(string page, int x, int y, int w = 0, int h = 0) => new LocationModel { Page = page, X = x, Y = y, W = w, H = h };

        [Fact]
        public void TextTagsInTheDocumentBecomeFields()
        {
            byte[] pdf = TestPdf.Create(new[]
            {
                (72f, 700f, "Sign here: {{Type=Signature,Name=Buyer,Signer=Ann Lee,Reason=Purchase}}"),
                (72f, 600f, "{{Type=Text,Name=Remarks,Width=200,Height=20}}"),
                (72f, 500f, "{{Type=Checkbox,Name=Agree,Value=true,Width=20,Height=20}}")
            });
            ApiParameterModel parameters = Parameters(pdf);
            parameters.Configuration.ProcessTextTags = true;

            PdfDocumentModel result = Process(parameters);

            Dictionary<string, GeneralFormFieldModel> fields = new PdfiumFormFieldService().LoadFormFields(result).ToDictionary(f => f.Name);
            Assert.Equal(new[] { "Agree", "Buyer", "Remarks" }, fields.Keys.OrderBy(k => k).ToArray());
            Assert.Equal((FormFieldType.Text, 200.0, 20.0), (fields["Remarks"].Type, fields["Remarks"].Rect.Width, fields["Remarks"].Rect.Height));
            Assert.Equal("true", fields["Agree"].Value);
            UnsignedFieldModel buyer = new PdfiumSignatureReader().GetUnsignedFields(result.Document).Single();
            Assert.Equal(("Ann Lee", "Purchase", 0), (buyer.Name, buyer.Reason, buyer.Page));
            Assert.InRange(buyer.Rect.Left, 72, 400);
            Assert.Equal((EnterpriseConstants.DefaultSignatureWidth, EnterpriseConstants.DefaultSignatureHeight), ((int)buyer.Rect.Width, (int)buyer.Rect.Height));
        }

        [Fact]
        public void TheParametersFieldsAreCreatedOnTheirPages()
        {
            ApiParameterModel parameters = Parameters(TestPdf.Blank(2));
            parameters.Signatures = new List<SignatureModel>
            {
                new SignatureModel { Name = "Sig", Signer = "Ann Lee", Reason = "Approval", Type = "ISO", Required = true, Location = At("1-2", 72, 100, 180, 60),
                    Device = new DeviceModel { SelectionMode = SignatureDeviceSelectionMode.AskEachTime } }
            };
            parameters.Initials = new List<InitialsModel> { new InitialsModel { Name = "Init", Biometric = false, Location = At("2", 400, 100) } };
            parameters.TextFields = new List<ApiTextFieldModel> { new ApiTextFieldModel { Name = "Company", Value = "ACME", Location = At("1", 72, 700, 200, 20) } };
            parameters.Checkboxes = new List<ApiCheckboxModel> { new ApiCheckboxModel { Name = "Agree", Value = true, Location = At("1", 72, 650, 20, 20) } };
            parameters.RadioButtons = new List<ApiRadioButtonModel>
            {
                new ApiRadioButtonModel { Name = "Yes", Group = "Answer", Value = true, Location = At("1", 72, 600, 20, 20) },
                new ApiRadioButtonModel { Name = "No", Group = "Answer", Location = At("1", 120, 600, 20, 20) }
            };
            parameters.DateFields = new List<ApiDateFieldModel> { new ApiDateFieldModel { Name = "Date", Value = "01-Feb-24", Format = "dd-mmm-yy", Location = At("2", 72, 500, 100, 20) } };

            PdfDocumentModel result = Process(parameters);

            Dictionary<string, GeneralFormFieldModel> fields = new PdfiumFormFieldService().LoadFormFields(result).ToDictionary(f => f.Name);
            Assert.Equal(("ACME", 0), (fields["Company"].Value, fields["Company"].Page));
            Assert.Equal("true", fields["Agree"].Value);
            Assert.Equal("Yes", fields["Answer"].Value);
            Assert.Equal(("01-Feb-24", 1), (fields["Date"].Value, fields["Date"].Page));

            Dictionary<string, UnsignedFieldModel> areas = new PdfiumSignatureReader().GetUnsignedFields(result.Document).ToDictionary(f => f.FieldName);
            Assert.Equal(new[] { "Init_0", "Sig_0", "Sig_1" }, areas.Keys.OrderBy(k => k).ToArray());
            Assert.Equal((0, true, SignatureFormat.ISOdefault, SignatureDeviceSelectionMode.AskEachTime), (areas["Sig_0"].Page, areas["Sig_0"].Required, areas["Sig_0"].Format.Value, areas["Sig_0"].DeviceSelectionMode.Value));
            Assert.Equal((1, true, false), (areas["Init_0"].Page, areas["Init_0"].IsInitials, areas["Init_0"].Biometric));
            Assert.Equal((EnterpriseConstants.DefaultInitialsWidth, EnterpriseConstants.DefaultInitialsHeight), ((int)areas["Init_0"].Rect.Width, (int)areas["Init_0"].Rect.Height));
        }

        [Fact]
        public void SignaturesWithTheSameNameAreRefused()
        {
            ApiParameterModel parameters = Parameters(TestPdf.Blank(1));
            parameters.Signatures = new List<SignatureModel>
            {
                new SignatureModel { Name = "Sig", Location = At("1", 72, 100, 180, 60) },
                new SignatureModel { Name = "Sig", Location = At("1", 72, 300, 180, 60) }
            };

            var refused = Assert.Throws<EnterpriseApiException>(() => Process(parameters));

            Assert.Equal("Syntax Error in API Signatures", refused.Message);
            Assert.Equal("Signatures must have unique names", refused.InnerException?.Message);
        }

        [Fact]
        public void ARadioGroupOfOneButtonIsRefused()
        {
            ApiParameterModel parameters = Parameters(TestPdf.Blank(1));
            parameters.RadioButtons = new List<ApiRadioButtonModel> { new ApiRadioButtonModel { Name = "Only", Group = "Lonely", Location = At("1", 72, 600, 20, 20) } };

            Assert.Equal("Radio button Groups must contain more than one Button", Assert.Throws<EnterpriseApiException>(() => Process(parameters)).Message);
        }

        [Fact]
        public void ARadioButtonOnPagesPastTheDocumentIsRefused()
        {
            ApiParameterModel parameters = Parameters(TestPdf.Blank(1));
            parameters.RadioButtons = new List<ApiRadioButtonModel> { new ApiRadioButtonModel { Name = "Yes", Group = "Answer", Location = At("2-3", 72, 600, 20, 20) } };

            Assert.Equal("RadioButton missing Page", Assert.Throws<EnterpriseApiException>(() => Process(parameters)).Message);
        }

        [Fact]
        public void PageTagsNameSinglePagesRangesClampedToTheDocumentAndEveryPage()
        {
            var document = TestPdf.Open(TestPdf.Blank(5)).Document;

            Assert.Equal(new[] { 1, 2, 3, 5 }, PageTagParser.GetPages(document, "1-3:2:5").ToArray());
            Assert.Equal(new[] { 2, 3, 4, 5 }, PageTagParser.GetPages(document, "\"2-9\"").ToArray());
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, PageTagParser.GetPages(document, "").ToArray());
            Assert.Equal("Unexpected Page Range", Assert.Throws<EnterpriseApiException>(() => PageTagParser.GetPages(document, "5-2")).Message);
        }

        [Fact]
        public void LiteModeHasNoApiAccess()
        {
            JwtLicenseService.Instance.ToLiteMode();

            Assert.Equal("API Access Prohibited", Assert.Throws<EnterpriseApiException>(() => Process(Parameters(TestPdf.Blank(1)))).Message);
        }
    }
}
