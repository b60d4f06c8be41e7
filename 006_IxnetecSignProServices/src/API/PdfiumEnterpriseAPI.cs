/*
 * Opens a PDF for API-driven signing and sends it on once signing is done, provided the licence
 * allows API use. ProcessAPIParameters decodes base64 JSON into ApiParameterModel and loads the
 * input from a path, an HTTP GET download or a Microsoft Graph download. It repairs the PDF
 * through PDFEngine, adds fields from text tags or from the parameters, then saves to memory and
 * reloads. FinishAPI and FinishAPIAsync save the result to the first output target that is set,
 * then upload the log. The field _isSigned links the steps: OpenDocument sets it, and the
 * in-memory save reads it to choose incremental or full saving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using Ixnetec.SignPro.Models;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Services.Exceptions;
using Ixnetec.SignPro.Services.Helpers;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.Signatures;
using IxnetecPDFSDK;
using DrawingImage = System.Drawing.Image;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;

namespace Ixnetec.SignPro.Services.API
{
    /// <summary>
    /// Implements IEnterpriseAPI for PdfDocumentModel on Pdfium. ProcessAPIParameters must run
    /// before FinishAPI or FinishAPIAsync, which save a model it produced.
    /// </summary>
    public class PdfiumEnterpriseAPI : IEnterpriseAPI<PdfDocumentModel>
    {
        private readonly ILicenseService _licenseService;
        private readonly ISignatureReader<PdfDocument> _signatureReader;
        /// <summary>
        /// Holds the signed state found by the most recent OpenDocument call on this instance. Each
        /// model built here receives it, and ProcessAPIParameters uses it to choose save flags.
        /// </summary>
        private bool _isSigned;

        public PdfiumEnterpriseAPI(ILicenseService licenseService, ISignatureReader<PdfDocument> signatureReader)
        {
            _licenseService = licenseService;
            _signatureReader = signatureReader;
        }

        /// <summary>
        /// Process the API parameters
        /// </summary>
        /// <param name="base64JsonApi">Base 64 encoded json string</param>
        /// <param name="apiParameters">Output API parameters for later use</param>
        /// <returns>SignPro document model</returns>
        public PdfDocumentModel ProcessAPIParameters(string base64JsonApi, out ApiParameterModel apiParameters)
        {
            // Only these three licence statuses allow access. Any other status falls through to
            // the "API Access Prohibited" exception, before the input is checked for null.
            if (_licenseService.LicenceStatus == LicenceStatus.FullAPI ||
                _licenseService.LicenceStatus == LicenceStatus.LiteAPI ||
                _licenseService.LicenceStatus == LicenceStatus.Evaluation)
            {
                if (base64JsonApi == null)
                {
                    throw new ArgumentNullException(nameof(base64JsonApi));
                }
                // The order is required. Parsing yields the parameters, OpenDocument sets
                // _isSigned, and pre-processing adds the fields before the in-memory save reads
                // _isSigned.
                apiParameters = ParseJSON(base64JsonApi);
                PdfDocumentModel document = OpenDocument(apiParameters);
                PreProcessDocument(ref document, apiParameters);
                
                // Save the document in memory - then reload it to make sure the document on disk would work if the API is cancelled
                MemoryStream tempStream = new MemoryStream();
                // A signed document is saved incrementally, so its existing bytes and signatures
                // stay intact and changes are appended. An unsigned one is rewritten in full with
                // its font streams. The combined flags are cast by numeric value to the Patagames
                // enum.
                document.Document.Save(tempStream, (Patagames.Pdf.Enums.SaveFlags)(_isSigned? SaveFlags.Incremental : SaveFlags.IncludeFontStreams | SaveFlags.NoIncremental));
                PDFEngine pdfEngine = new PDFEngine();

                // The user password from the parameters is passed as it stands, so a missing one
                // arrives here as null. OpenDocument, by contrast, replaces a missing password
                // with an empty string.
                pdfEngine.LoadDocument(tempStream, apiParameters.File.Authentication?.PdfUserPassword);

                
                // The returned model wraps a fresh load of the saved bytes, not the pre-processed
                // instance. It carries the password as a SecureString and the signed flag from
                // OpenDocument.
                var doc = new PdfDocumentModel(
                    PdfDocument.Load(tempStream, new PdfForms(), apiParameters.File.Authentication?.PdfUserPassword, true), 
                    SecureStringHelper.StringToSecureString(apiParameters.File.Authentication?.PdfUserPassword),
                    _isSigned);

                // The font is embedded into the reloaded document that is returned, not into the
                // one saved to memory above.
                if (apiParameters.Configuration.EmbedFonts) {
                    EmbedUnicodeFont(doc.Document);
                }
                return doc;
            }
            throw new EnterpriseApiException("API Access Prohibited");
        }


        /// <summary>
        /// Reuses an embedded font whose dictionary already holds the marker key. Otherwise it
        /// reads CODE2000.TTF, embeds it and sets marker = 1 in its dictionary, so a later call
        /// finds that font instead of embedding a second copy. In both cases the font becomes the
        /// document's substitution font.
        /// </summary>
        private void EmbedUnicodeFont(PdfDocument document) {
            string fontMarker = "SignPro4UnicodeFont";
            var font = FindFontByMarker(document, fontMarker);
            if (font == null) {

                // The path is resolved against the application base directory. If the file is
                // missing, File.ReadAllBytes throws, and the exception leaves
                // ProcessAPIParameters.
                var myBuf = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $@"Resources\Fonts\CODE2000.TTF"));

                font = PdfFont.CreateEmbeddedFont(document, myBuf, Patagames.Pdf.Enums.FontCharSet.OEM_CHARSET, false);
                font.Dictionary[fontMarker] = PdfTypeNumber.Create(1);
            }
            Patagames.Pdf.Pdfium.FPDFDOC_SetSubstitutionFont(document.Handle, font.Handle);
        }


        /// <summary>
        /// Walks every cross-reference entry, resolves it through the indirect object list and
        /// skips anything that is not a dictionary. It returns the first dictionary holding the
        /// marker key, wrapped as a PdfFont. It returns null when nothing matches. The try covers
        /// the whole loop, so a FontNotFoundException also ends the search with null.
        /// </summary>
        private PdfFont FindFontByMarker(PdfDocument doc, string marker) {
            try {
                PdfIndirectList lst = PdfIndirectList.FromPdfDocument(doc);
                foreach (PdfCrossRefItem reference in PdfCrossReferenceTable.FromPdfDocument(doc))
                {
                    var item = lst[reference.ObjectNumber];
                    if (item != null) {
                        if (!item.Is<PdfTypeDictionary>()) continue;
                        PdfTypeDictionary dic = item.As<PdfTypeDictionary>(true);
                        
                        if (dic.ContainsKey(marker)) {
                            return PdfFont.CreateFont(doc, dic);
                        }
                    }
                }
            } catch(FontNotFoundException) {
                return null;
            }
            return null;
        }


        /// <summary>
        /// Save the document to the output given by the API
        /// </summary>
        /// <param name="document">Document model</param>
        /// <param name="apiParameters">Parameters from the API</param>
        /// <param name="logFile">Logfile (for uploading)</param>
        /// <returns>Task</returns>
        public async Task FinishAPIAsync(PdfDocumentModel document, ApiParameterModel apiParameters, FileStream logFile, SaveFlags saveFlags)
        {
            // The caller's SaveFlags value is cast to the Patagames enum by number, so the two
            // enums must share values.
            var saveFlagsObj = (Patagames.Pdf.Enums.SaveFlags)saveFlags;

            // Only one output target is used, in this order: file path, then HTTP POST or PUT,
            // then Graph. With none set, an exception is thrown and the log is not uploaded.
            if (!string.IsNullOrEmpty(apiParameters.File.Output.FileSystem))
            {
                try 
                {
                    document.Document.Save(apiParameters.File.Output.FileSystem, saveFlagsObj);
                }
                catch(IOException exIO) when (exIO.HResult == -2147024864) 
                {
                    throw new EnterpriseApiException(exIO.Message, exIO);
                }
            } 
            else if (!string.IsNullOrEmpty(apiParameters.File.Output.HttpPost) || !string.IsNullOrEmpty(apiParameters.File.Output.HttpPut))
            {
                // The whole document is saved into memory so it can be sent as a single request
                // body.
                using (var ms = new MemoryStream())
                {
                    document.Document.Save(ms, saveFlagsObj);
                    using (WebClient httpClient = new WebClient())
                    {
                        // Basic credentials are "user:password" encoded as ISO-8859-1 and then
                        // base64. For example, "a:b" gives the bytes 61 3A 62 and the header
                        // "Basic YTpi". A user name with an empty password is rejected before
                        // anything is sent.
                        if (!string.IsNullOrEmpty(apiParameters.File?.Authentication?.HttpUser))
                        {
                            if (string.IsNullOrEmpty(apiParameters.File?.Authentication?.HttpPassword))
                            {
                                throw new EnterpriseApiException("HTTP Username set without password");
                            }
                            var httpUser = apiParameters.File?.Authentication?.HttpUser;
                            var httpPass = apiParameters.File?.Authentication?.HttpPassword;
                            var userPassBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes($"{httpUser}:{httpPass}");
                            var base64Auth = Convert.ToBase64String(userPassBytes);
                            httpClient.Headers.Add("Authorization", $"Basic {base64Auth}");
                        }
                        // A raw AuthorizationHeader value is added under the same header name, on
                        // top of any Basic credentials added above.
                        if (!string.IsNullOrEmpty(apiParameters.File?.Authentication?.AuthorizationHeader))
                        {
                            httpClient.Headers.Add("Authorization", apiParameters.File?.Authentication?.AuthorizationHeader);
                        }

                        try 
                        {
                            // POST wins when HttpPost is set, even if HttpPut is also set.
                            // UploadData without a method argument sends a POST.
                            if (!string.IsNullOrEmpty(apiParameters.File.Output.HttpPost)) 
                            {
                                await httpClient.UploadDataTaskAsync(apiParameters.File.Output.HttpPost, ms.ToArray());
                            } else 
                            {
                                await httpClient.UploadDataTaskAsync(apiParameters.File.Output.HttpPut, "PUT", ms.ToArray());
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new EnterpriseApiException(ex.Message, ex);
                        }
                    }
                }
            } 
            else if (!string.IsNullOrEmpty(apiParameters.File.Output.MicrosoftGraph?.DocumentId))
            {
                // The upload reads the stream that Save just wrote.
                using (var ms = new MemoryStream())
                {
                    document.Document.Save(ms, saveFlagsObj);
                    await MSGraphUploadFileAsync(ms, apiParameters);
                }
            } 
            else 
            {
                throw new EnterpriseApiException("No API File Output Specified");
            }

            // Runs only after the save or upload succeeded, because every failure above throws
            // first.
            UploadLog(apiParameters, logFile);
        }

        /// <summary>
        /// The synchronous twin of FinishAPIAsync, with two differences. HTTP upload errors are not
        /// wrapped in EnterpriseApiException. A Graph output target throws NotImplementedException
        /// instead of uploading.
        /// </summary>
        public void FinishAPI(PdfDocumentModel document, ApiParameterModel apiParameters, FileStream logFile, SaveFlags saveFlags)
        {
            var saveFlagsObj = (Patagames.Pdf.Enums.SaveFlags)saveFlags;

            if (!string.IsNullOrEmpty(apiParameters.File.Output.FileSystem))
            {
                try 
                {
                    document.Document.Save(apiParameters.File.Output.FileSystem, saveFlagsObj);
                }
                catch(IOException exIO) when (exIO.HResult == -2147024864) 
                {
                    throw new EnterpriseApiException(exIO.Message, exIO);
                }
            } 
            else if (!string.IsNullOrEmpty(apiParameters.File.Output.HttpPost) || !string.IsNullOrEmpty(apiParameters.File.Output.HttpPut))
            {
                using (var ms = new MemoryStream())
                {
                    document.Document.Save(ms, saveFlagsObj);
                    using (WebClient httpClient = new WebClient())
                    {
                        if (!string.IsNullOrEmpty(apiParameters.File?.Authentication?.HttpUser))
                        {
                            if (string.IsNullOrEmpty(apiParameters.File?.Authentication?.HttpPassword))
                            {
                                throw new EnterpriseApiException("HTTP Username set without password");
                            }
                            var httpUser = apiParameters.File?.Authentication?.HttpUser;
                            var httpPass = apiParameters.File?.Authentication?.HttpPassword;
                            var userPassBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes($"{httpUser}:{httpPass}");
                            var base64Auth = Convert.ToBase64String(userPassBytes);
                            httpClient.Headers.Add("Authorization", $"Basic {base64Auth}");
                        }
                        if (!string.IsNullOrEmpty(apiParameters.File?.Authentication?.AuthorizationHeader))
                        {
                            httpClient.Headers.Add("Authorization", apiParameters.File?.Authentication?.AuthorizationHeader);
                        }
                
                        if (!string.IsNullOrEmpty(apiParameters.File.Output.HttpPost)) 
                        {
                            httpClient.UploadData(apiParameters.File.Output.HttpPost, ms.ToArray());
                        } else 
                        {
                            httpClient.UploadData(apiParameters.File.Output.HttpPut, "PUT", ms.ToArray());
                        }
                    }
                }
            } 
            else if (!string.IsNullOrEmpty(apiParameters.File.Output.MicrosoftGraph?.DocumentId))
            {
                // A Graph target is detected here but not handled. Callers that need Graph output
                // must use FinishAPIAsync.
                throw new NotImplementedException("Synchronous upload not supported");
            } 
            else 
            {
                throw new EnterpriseApiException("No API File Output Specified");
            }

            UploadLog(apiParameters, logFile);
        }


        /// <summary>
        /// Does nothing unless the log stream, the parameters and ErrorHandlerUrl are all present.
        /// It reads up to the stream's length with a single Read from the current position, then
        /// posts those bytes to ErrorHandlerUrl.
        /// </summary>
        private void UploadLog(ApiParameterModel apiParameters, FileStream logFile) {
            if (logFile != null && apiParameters != null) {
                if (apiParameters.Configuration?.ErrorHandlerUrl != null) {
                    using (var httpClient = new WebClient()) {
                        byte[] logBuffer = new byte[logFile.Length];
                        logFile.Read(logBuffer, 0, logBuffer.Length);
                        httpClient.UploadData(apiParameters.Configuration.ErrorHandlerUrl, logBuffer);
                    }

                }
            }
        }

        /// <summary>
        /// Resolves the input to a local path: a given file path, or a temp file downloaded by HTTP
        /// GET or from Graph. Any failure while resolving is rethrown as "Error opening File" with
        /// the cause as inner exception. This includes the "No File Input specified" case.
        /// </summary>
        private PdfDocumentModel OpenDocument(ApiParameterModel apiParameters)
        {
            string pdfFile;
            try
            {
                if (!string.IsNullOrEmpty(apiParameters.File.Input.FileSystem))
                {
                    pdfFile = apiParameters.File.Input.FileSystem;
                }
                else if (!string.IsNullOrEmpty(apiParameters.File.Input.HttpGet))
                {
                    pdfFile = HttpGetFile(apiParameters);
                }
                else if (!string.IsNullOrEmpty(apiParameters.File.Input.MicrosoftGraph?.DocumentId))
                {
                    pdfFile = MSGraphGetFile(apiParameters);
                }
                else
                {
                    throw new EnterpriseApiException("No File Input specified");
                }
            } 
            catch (Exception ex) 
            {
                throw new EnterpriseApiException("Error opening File", ex);
            }
            
            // A null or empty user password is normalised to "", and that value is used for both
            // the repair engine and the Pdfium load.
            string pdfPassword = string.IsNullOrEmpty(apiParameters.File.Authentication?.PdfUserPassword) ? "" : apiParameters.File.Authentication?.PdfUserPassword;

            // The whole file is copied into memory, so the file handle is released before
            // PDFEngine and Pdfium read the bytes.
            MemoryStream pdfStream = new MemoryStream();
            using (FileStream fs = new FileStream(pdfFile, FileMode.Open, FileAccess.Read)) {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
                pdfStream.Write(buffer, 0, (int)fs.Length);
            }

            // PDFEngine attempts a repair. When it returns non-empty bytes, those replace the
            // original. Otherwise the original stream is rewound to its start so Pdfium reads it
            // from the beginning.
            PDFEngine pdfEngine = new PDFEngine();
            pdfEngine.LoadDocument(pdfStream, pdfPassword);
            byte[] repairedPDF = pdfEngine.repairDocument();

            if (repairedPDF?.Length != 0)
            {
                pdfStream = new MemoryStream(repairedPDF);
            } else {
                pdfStream.Seek(0, SeekOrigin.Begin);
            }

            // The signed state comes from PDFEngine after the repair call and is stored in the
            // field for ProcessAPIParameters.
            _isSigned = pdfEngine.isSigned();

            return new PdfDocumentModel(
                PdfDocument.Load(pdfStream, new PdfForms(), pdfPassword, true), 
                SecureStringHelper.StringToSecureString(pdfPassword),
                _isSigned);
        }


        /// <summary>
        /// Get the file via HTTP GET
        /// </summary>
        /// <param name="apiParameters">Parameters from the API</param>
        /// <returns>Temp filename of the downloaded file</returns>
        private static string HttpGetFile(ApiParameterModel apiParameters) {
            // Path.GetTempFileName creates an empty temp file, and the response body is written
            // into it. The path is returned to OpenDocument, which reads it as a local file.
            var pdfFile = Path.GetTempFileName();
            using(var httpStream = File.OpenWrite(pdfFile)) {
                HttpWebRequest httpRequest = WebRequest.Create(apiParameters.File.Input.HttpGet) as HttpWebRequest;
                // Basic credentials and the raw AuthorizationHeader follow the same rules as in
                // the upload path. A user name without a password throws before the request is
                // sent.
                if (!string.IsNullOrEmpty(apiParameters.File?.Authentication?.HttpUser))
                {
                    if (string.IsNullOrEmpty(apiParameters.File?.Authentication?.HttpPassword))
                    {
                        throw new EnterpriseApiException("HTTP Username set without password");
                    }
                    var httpUser = apiParameters.File.Authentication.HttpUser;
                    var httpPass = apiParameters.File.Authentication.HttpPassword;
                    var userPassBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes($"{httpUser}:{httpPass}");
                    var base64Auth = Convert.ToBase64String(userPassBytes);
                    httpRequest?.Headers.Add("Authorization", $"Basic { base64Auth }");
                }
                if (!string.IsNullOrEmpty(apiParameters.File?.Authentication?.AuthorizationHeader)) 
                {
                    httpRequest?.Headers.Add("Authorization", apiParameters.File?.Authentication?.AuthorizationHeader);
                }
                // Any status other than 200 OK throws. For example, a 204 response is rejected
                // even though it is a success code.
                var httpResponse = httpRequest?.GetResponse() as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode != HttpStatusCode.OK)
                {
                    throw new EnterpriseApiException($"Error downloading PDF from HTTP (Status code: {httpResponse.StatusCode})");
                }
                // The response body is streamed into the temp file.
                httpResponse?.GetResponseStream()?.CopyTo(httpStream);
                httpStream.Close();
            }

            return pdfFile;
        }


        /// <summary>
        /// Get the file from MS graph
        /// </summary>
        /// <param name="apiParameters">Parameters from the API</param>
        /// <returns>Temp filename of the downloaded file</returns>
        private static string MSGraphGetFile(ApiParameterModel apiParameters) {
            // Downloads the drive item's content by blocking on the async Graph call. The returned
            // stream is rewound before copying into the temp file, whose path is returned.
            var pdfFile = Path.GetTempFileName();
            using(var httpStream = File.OpenWrite(pdfFile)) {
                var pdfBufferStream = RequestBuilderBase(apiParameters.File.Authentication.GraphAccessToken, apiParameters.File.Input.MicrosoftGraph).Items[apiParameters.File.Input.MicrosoftGraph?.DocumentId].Content.Request().GetAsync().GetAwaiter().GetResult();
                pdfBufferStream.Seek(0, SeekOrigin.Begin);
                pdfBufferStream.CopyTo(httpStream);
                httpStream.Close();
            }

            return pdfFile;
        }


        /// <summary>
        /// Upload file to MS Graph endpoint
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <param name="apiParameters">Parameters from the API</param>
        /// <returns></returns>
        private static async Task MSGraphUploadFileAsync(Stream stream, ApiParameterModel apiParameters) {
            // Opens an upload session for the target drive item. LargeFileUploadTask then sends
            // the stream in slices of at most 320 × 1024 = 327,680 bytes. A 1,048,576-byte file,
            // for example, goes as three full slices (983,040 bytes) plus one of 65,536.
            var uploadSession = await RequestBuilderBase(apiParameters.File.Authentication.GraphAccessToken, apiParameters.File.Output.MicrosoftGraph).Items[apiParameters.File.Output.MicrosoftGraph?.DocumentId]
                                            .CreateUploadSession()
                                            .Request().PostAsync();
            int maxChunkSize = 320 * 1024; // 320 KB
            var largeFileUploadTask = new Microsoft.Graph.LargeFileUploadTask<Microsoft.Graph.DriveItem>(uploadSession, stream, maxChunkSize);

            // The progress callback is empty; UploadAsync simply takes it as a parameter.
            IProgress<long> progress = new Progress<long>(prog => {
            });

            try
            {
                // A Graph ServiceException is rethrown with its full text in the message and no
                // inner exception. Other exceptions propagate unchanged.
                await largeFileUploadTask.UploadAsync(progress);
            }
            catch (Microsoft.Graph.ServiceException exServiceUnknown)
            {
                throw new EnterpriseApiException($"Error uploading: {exServiceUnknown}");
            }
        }

        /// <summary>
        /// Each call builds a new GraphServiceClient whose authentication delegate sets the Bearer
        /// token on every request. The drive is chosen by UserEmail first, then by DriveId, and
        /// with neither set an exception is thrown. An empty token is rejected before any client is
        /// created.
        /// </summary>
        private static Microsoft.Graph.IDriveRequestBuilder RequestBuilderBase(string accessToken, MicrosoftGraphModel msGraph) {
            if (string.IsNullOrEmpty(accessToken)) {
                throw new EnterpriseApiException("AccessToken not supplied");
            }

            var graphClient = new Microsoft.Graph.GraphServiceClient(new Microsoft.Graph.DelegateAuthenticationProvider((requestMessage) => {
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                return Task.FromResult(0);
            }), null);

            Microsoft.Graph.IDriveRequestBuilder drive = null;

            if (!string.IsNullOrEmpty(msGraph.UserEmail))
            {
                drive = graphClient.Users[msGraph.UserEmail].Drive;
            }
            else if (!string.IsNullOrEmpty(msGraph.DriveId))
            {
                drive = graphClient.Drives[msGraph.DriveId];
            }
            else
            {
                throw new EnterpriseApiException("No user email or drive Id specified");
            }

            return drive;
        }


        /// <summary>
        /// Prepare the uploaded PDF document for sharing
        /// </summary>
        /// <param name="document">Document model</param>
        /// <param name="apiParameters">Parameters from the API</param>
        private void PreProcessDocument(ref PdfDocumentModel document, ApiParameterModel apiParameters)
        {
            if (apiParameters.Configuration.ProcessTextTags)
            {
                TextTagsHelper.ProcessSignatureTextTags(document.Document);
                TextTagsHelper.ProcessInitialsTextTags(document.Document);

                TextTagsHelper.ProcessTextFieldTextTags(ref document);
                TextTagsHelper.ProcessCheckboxTextTags(ref document);
                TextTagsHelper.ProcessRadiobuttonTextTags(ref document);
                TextTagsHelper.ProcessDateFieldTextTags(ref document);
            }
            else
            {
                ApiHelper.ProcessSignatureFromApi(document.Document, apiParameters);
                ApiHelper.ProcessInitialsFromApi(document.Document, apiParameters);

                ApiHelper.ProcessTextFieldsFromApi(ref document, apiParameters);
                ApiHelper.ProcessCheckBoxesFromApi(ref document, apiParameters);
                ApiHelper.ProcessRadioButtonsFromApi(ref document, apiParameters);
                ApiHelper.ProcessDateFieldsFromApi(ref document, apiParameters);
            }
        }

        /// <summary>
        /// Decode the base64 encoded JSON
        /// </summary>
        /// <param name="base64JsonApiArguments">Base64 JSON encoded from the request</param>
        /// <returns>Params object made from the JSON</returns>
        private ApiParameterModel ParseJSON(string base64JsonApiArguments)
        {
            var jsonSerializationOptions = new JsonSerializerSettings() { 
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            return JsonConvert.DeserializeObject<ApiParameterModel>(Encoding.UTF8.GetString(Convert.FromBase64String(base64JsonApiArguments)), jsonSerializationOptions);
        }
    }
}
