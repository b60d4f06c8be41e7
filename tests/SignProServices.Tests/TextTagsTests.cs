/*
 * Checks that the enterprise API refuses text tags making a radio group of one button; the
 * parameters go in as Base64 of their JSON, and the thrown message is compared word for word.
 */
using System;
using System.Text;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Services.API;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Signatures;
using Newtonsoft.Json;
using Xunit;

namespace SignProServices.Tests
{
    /// <summary>The enterprise API's text tags, opened in Evaluation mode as EnterpriseApiTests does.</summary>
    [Collection("Licence")]
    public class TextTagsTests
    {
        [Fact]
        public void ARadioGroupOfOneButtonFromTextTagsIsRefused()
        {
            JwtLicenseService.Instance.ToEvaluationMode();
            // The PDF holds a single tag, so group Lonely has just one button.
            var parameters = new ApiParameterModel
            {
                File = new ApiFileModel { Input = new ApiInputModel { FileSystem = TestPdf.WriteFile(TestPdf.Create(new[] { (72f, 600f, "{{Type=RadioButton,Group=Lonely,Name=Only,Width=20,Height=20}}") })) } }
            };
            // Text tags are processed only when this flag is on.
            parameters.Configuration.ProcessTextTags = true;
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parameters)));

            // ThrowsAny accepts any exception type, so only the message check pins the cause.
            var refused = Assert.ThrowsAny<Exception>(() => new PdfiumEnterpriseAPI(JwtLicenseService.Instance, new PdfiumSignatureReader()).ProcessAPIParameters(base64, out _));

            Assert.Equal("Radio button Groups must contain more than one Button", refused.Message);
        }
    }
}
