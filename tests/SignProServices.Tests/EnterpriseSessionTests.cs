using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ixnetec.Licensing;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Services.API;
using Ixnetec.SignPro.Services.Encryption;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Signatures;
using Newtonsoft.Json;
using Xunit;
using SaveFlags = Ixnetec.SignPro.Models.Enums.SaveFlags;
using SignatureFormat = Ixnetec.SignPro.Services.Signatures.SignatureFormat;

namespace SignProServices.Tests
{
    /// <summary>
    /// Enterprise API sessions end to end: open from the parameters, sign, finish. They begin behind
    /// the licence gate with a Full API licence granted by the validator stand-in; HTTP goes to a
    /// server on this machine.
    /// </summary>
    [Collection("Licence")]
    public class EnterpriseSessionTests : IAsyncLifetime
    {
        private static readonly string[] FullApiFeatures = { "SIGNPRO_ACCESS", "SIG_SDK_ENCRYPTION", "SIG_SDK_ISO", "SIGNPRO_API_ACCESS", "BAXTER_ACCESS" };
        private readonly PdfiumEnterpriseAPI _api = new PdfiumEnterpriseAPI(JwtLicenseService.Instance, new PdfiumSignatureReader());

        public async Task InitializeAsync()
        {
            LicenseValidator.Instance.GrantForTest("prod", DateTime.UtcNow.AddDays(30), 0, FullApiFeatures);
            Assert.True(await ((ILicenseService)JwtLicenseService.Instance).SetLicenceStringAsync("eyJhbGciOiJSUzI1NiJ9.eyJzdWIiOiJ0ZXN0In0.c2lnbmF0dXJl"));
        }

        public Task DisposeAsync()
        {
            LicenseValidator.Instance.RevokeForTest();
            JwtLicenseService.Instance.ToLiteMode();
            return Task.CompletedTask;
        }

        private PdfDocumentModel Process(ApiParameterModel parameters, out ApiParameterModel processed) =>
            _api.ProcessAPIParameters(Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parameters))), out processed);

        private static PdfDocumentModel SignTheOnlyField(PdfDocumentModel document)
        {
            UnsignedFieldModel field = new PdfiumSignatureReader().GetUnsignedFields(document.Document).Single();
            Assert.Equal(SignatureCaptureResult.Success, TestSigning.Signer(new PadStandIn()).SignDocumentWithUnsignedField(document, field, TestSigning.Appearance,
                TestSigning.Info, TestSigning.Certificate(), 0, new EncryptionSettings(), SignatureFormat.FssB64, null, out PdfDocumentModel signed));
            return signed;
        }

        private static FileStream Log(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Write);
        }

        [Fact]
        public void ASessionFromAFileWithTextTagsIsSignedAndWrittenToAFileWithItsLog()
        {
            byte[] pdf = TestPdf.Create(new[] { (72f, 700f, "Signed: {{Type=Signature,Name=Buyer,Signer=Ann Lee,Reason=Purchase}}") });
            string output = Path.Combine(Path.GetTempPath(), "signpro-tests-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var server = new LocalServer())
            {
                var parameters = new ApiParameterModel
                {
                    Configuration = new ApiConfigurationModel { ProcessTextTags = true, ErrorHandlerUrl = server.Url + "log" },
                    File = new ApiFileModel { Input = new ApiInputModel { FileSystem = TestPdf.WriteFile(pdf) }, Output = new ApiOutputModel { FileSystem = output } }
                };

                PdfDocumentModel signed = SignTheOnlyField(Process(parameters, out ApiParameterModel processed));
                using (FileStream log = Log("session log"))
                    _api.FinishAPI(signed, processed, log, SaveFlags.Incremental);

                SignedFieldModel field = TestSigning.SignedFields(TestPdf.Open(File.ReadAllBytes(output), isSigned: true)).Single();
                Assert.Equal(("Buyer", true, false), (field.FieldName, field.IsValid, field.HasUpdates));
                Assert.Equal("POST /log session log", server.Requests.Single());
            }
        }

        [Fact]
        public async Task ASessionOverHttpIsFinishedAsynchronouslyWithTheCredentials()
        {
            using (var server = new LocalServer(TestPdf.Blank(1)))
            {
                var parameters = new ApiParameterModel
                {
                    File = new ApiFileModel
                    {
                        Input = new ApiInputModel { HttpGet = server.Url + "in.pdf" },
                        Output = new ApiOutputModel { HttpPut = server.Url + "out.pdf" },
                        Authentication = new ApiAuthenticationModel { HttpUser = "ann", HttpPassword = "pw" }
                    },
                    Signatures = new List<SignatureModel> { new SignatureModel { Name = "Sig", Location = new LocationModel { Page = "1", X = 72, Y = 100, W = 180, H = 60 } } }
                };

                PdfDocumentModel signed = SignTheOnlyField(Process(parameters, out ApiParameterModel processed));
                await _api.FinishAPIAsync(signed, processed, null, SaveFlags.Incremental);

                string basic = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("ann:pw"));
                Assert.Equal(new[] { "GET /in.pdf " + basic, "PUT /out.pdf " + basic }, server.Requests.Select(r => r.Substring(0, r.IndexOf(basic, StringComparison.Ordinal) + basic.Length)).ToArray());
                SignedFieldModel field = TestSigning.SignedFields(TestPdf.Open(server.Uploaded, isSigned: true)).Single();
                Assert.Equal(("Sig_0", true), (field.FieldName, field.IsValid));
            }
        }

        [Fact]
        public void ADamagedInputFileIsOpenedFromTheEnginesRepairedCopy()
        {
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(TestPdf.Blank(2));
            int afterHeader = text.IndexOf('\n') + 1;
            // A comment after the header moves every object away from where the cross-reference says it is.
            byte[] damaged = Encoding.GetEncoding("ISO-8859-1").GetBytes(text.Substring(0, afterHeader) + "% moved\n" + text.Substring(afterHeader));
            var parameters = new ApiParameterModel { File = new ApiFileModel { Input = new ApiInputModel { FileSystem = TestPdf.WriteFile(damaged) } } };

            Assert.Equal(2, Process(parameters, out _).Document.Pages.Count);
        }

        [Fact]
        public void AMissingInputFileIsNotFound()
        {
            var parameters = new ApiParameterModel
            {
                File = new ApiFileModel { Input = new ApiInputModel { FileSystem = Path.Combine(Path.GetTempPath(), "signpro-tests-missing-" + Guid.NewGuid().ToString("N") + ".pdf") } }
            };

            Assert.Throws<FileNotFoundException>(() => Process(parameters, out _));
        }

        /// <summary>
        /// An HTTP server on 127.0.0.1: answers a GET with the document it was given, keeps what a
        /// PUT or POST sends, and records each request as method, path, Authorization and body text.
        /// </summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
            private readonly Task _serving;

            public LocalServer(byte[] document = null)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _serving = Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        string authorization = context.Request.Headers["Authorization"];
                        _requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + (authorization == null ? "" : " " + authorization) +
                                          (body.Length == 0 ? "" : " " + Encoding.UTF8.GetString(body.ToArray())));
                        if (context.Request.HttpMethod == "GET" && document != null)
                            context.Response.OutputStream.Write(document, 0, document.Length);
                        else if (body.Length > 0)
                            Uploaded = body.ToArray();
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public string[] Requests => _requests.ToArray();

            public byte[] Uploaded { get; private set; }

            public void Dispose()
            {
                _listener.Stop();
                _serving.Wait();
            }
        }
    }
}
