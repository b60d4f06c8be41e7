// Stands in for the Microsoft Graph v4 client (Microsoft.Graph): a plain client of the drive-item
// REST calls the enterprise API makes (download a file's content, upload through an upload session).
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>Authenticates each request through the caller's delegate (which sets its headers).</summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            _authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request) => _authenticate(request);
    }

    public interface IHttpProvider
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }

    /// <summary>Sends requests with an HttpClient.</summary>
    public class HttpProvider : IHttpProvider
    {
        private static readonly HttpClient Client = new HttpClient();

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) => Client.SendAsync(request);
    }

    /// <summary>
    /// Unlike Graph's ServiceException, which also exposes the error body and status code, this
    /// stub's carries only a message and an inner exception.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// This DriveItem has no properties, unlike Graph's, so an item parsed from an upload response
    /// keeps none of its fields.
    /// </summary>
    public class DriveItem
    {
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }
    }

    public class UploadResult<T>
    {
        public T ItemResponse { get; set; }
    }

    public class GraphServiceClient
    {
        private const string BaseUrl = "https://graph.microsoft.com/v1.0";
        private readonly IAuthenticationProvider _authenticationProvider;
        private readonly IHttpProvider _httpProvider;

        public GraphServiceClient(IAuthenticationProvider authenticationProvider, IHttpProvider httpProvider = null)
        {
            _authenticationProvider = authenticationProvider;
            _httpProvider = httpProvider ?? new HttpProvider();
        }

        public UsersRequestBuilder Users => new UsersRequestBuilder(this);
        public DrivesRequestBuilder Drives => new DrivesRequestBuilder(this);

        /// <summary>Sends an authenticated request; a failure status becomes a ServiceException.</summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string relativeUrl)
        {
            var request = new HttpRequestMessage(method, BaseUrl + relativeUrl);
            if (_authenticationProvider != null)
                await _authenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
            HttpResponseMessage response;
            try
            {
                response = await _httpProvider.SendAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new ServiceException(e.Message, e);
            }
            if (!response.IsSuccessStatusCode)
                throw new ServiceException($"{(int)response.StatusCode} {response.ReasonPhrase}: {method} {request.RequestUri}");
            return response;
        }
    }

    public class UsersRequestBuilder
    {
        private readonly GraphServiceClient _client;

        internal UsersRequestBuilder(GraphServiceClient client) { _client = client; }

        public UserRequestBuilder this[string id] => new UserRequestBuilder(_client, "/users/" + Uri.EscapeDataString(id));
    }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal UserRequestBuilder(GraphServiceClient client, string url) { _client = client; _url = url; }

        public IDriveRequestBuilder Drive => new DriveRequestBuilder(_client, _url + "/drive");
    }

    public class DrivesRequestBuilder
    {
        private readonly GraphServiceClient _client;

        internal DrivesRequestBuilder(GraphServiceClient client) { _client = client; }

        public IDriveRequestBuilder this[string id] => new DriveRequestBuilder(_client, "/drives/" + Uri.EscapeDataString(id));
    }

    public interface IDriveRequestBuilder
    {
        DriveItemsRequestBuilder Items { get; }
    }

    internal class DriveRequestBuilder : IDriveRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveRequestBuilder(GraphServiceClient client, string url) { _client = client; _url = url; }

        public DriveItemsRequestBuilder Items => new DriveItemsRequestBuilder(_client, _url + "/items");
    }

    public class DriveItemsRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveItemsRequestBuilder(GraphServiceClient client, string url) { _client = client; _url = url; }

        public DriveItemRequestBuilder this[string id] => new DriveItemRequestBuilder(_client, _url + "/" + Uri.EscapeDataString(id));
    }

    public class DriveItemRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveItemRequestBuilder(GraphServiceClient client, string url) { _client = client; _url = url; }

        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(_client, _url + "/content");

        /// <summary>
        /// Unlike Graph's, this takes no item properties, sends no request body, and reads only
        /// uploadUrl; Graph's session also carries the expiry and the next expected ranges.
        /// </summary>
        public DriveItemCreateUploadSessionRequestBuilder CreateUploadSession() => new DriveItemCreateUploadSessionRequestBuilder(_client, _url + "/createUploadSession");
    }

    public class DriveItemContentRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveItemContentRequestBuilder(GraphServiceClient client, string url) { _client = client; _url = url; }

        public DriveItemContentRequest Request() => new DriveItemContentRequest(_client, _url);
    }

    public class DriveItemContentRequest
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveItemContentRequest(GraphServiceClient client, string url) { _client = client; _url = url; }

        /// <summary>The item's content, in a seekable stream.</summary>
        public async Task<Stream> GetAsync()
        {
            // Graph returns the response stream itself, but this stub first reads the whole body
            // into a MemoryStream, so the result is seekable and held fully in memory.
            HttpResponseMessage response = await _client.SendAsync(HttpMethod.Get, _url).ConfigureAwait(false);
            return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        }
    }

    public class DriveItemCreateUploadSessionRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveItemCreateUploadSessionRequestBuilder(GraphServiceClient client, string url) { _client = client; _url = url; }

        public DriveItemCreateUploadSessionRequest Request() => new DriveItemCreateUploadSessionRequest(_client, _url);
    }

    public class DriveItemCreateUploadSessionRequest
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal DriveItemCreateUploadSessionRequest(GraphServiceClient client, string url) { _client = client; _url = url; }

        public async Task<UploadSession> PostAsync()
        {
            HttpResponseMessage response = await _client.SendAsync(HttpMethod.Post, _url).ConfigureAwait(false);
            JObject json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            return new UploadSession
            {
                UploadUrl = (string)json["uploadUrl"]
            };
        }
    }

    /// <summary>Uploads a stream to an upload session in slices, each PUT with its Content-Range.</summary>
    public class LargeFileUploadTask<T> where T : class, new()
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly UploadSession _session;
        private readonly Stream _stream;
        private readonly int _maxSliceSize;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize = 5 * 1024 * 1024)
        {
            _session = uploadSession ?? throw new ArgumentNullException(nameof(uploadSession));
            _stream = uploadStream ?? throw new ArgumentNullException(nameof(uploadStream));
            _maxSliceSize = maxSliceSize;
        }

        /// <summary>
        /// Graph's UploadAsync retries a failed slice and follows the ranges the server expects
        /// next, but this stub has no retries: a failed slice throws at once.
        /// </summary>
        public async Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null)
        {
            if (_stream.CanSeek)
                _stream.Position = 0;
            long total = _stream.CanSeek ? _stream.Length : throw new ArgumentException("The stream must be seekable.");
            long sent = 0;
            var buffer = new byte[_maxSliceSize];
            string body = null;
            while (sent < total)
            {
                int count = await _stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, total - sent)).ConfigureAwait(false);
                var content = new ByteArrayContent(buffer, 0, count);
                content.Headers.ContentRange = new ContentRangeHeaderValue(sent, sent + count - 1, total);
                HttpResponseMessage response;
                try
                {
                    response = await Client.PutAsync(_session.UploadUrl, content).ConfigureAwait(false);
                }
                catch (HttpRequestException e)
                {
                    throw new ServiceException(e.Message, e);
                }
                if (!response.IsSuccessStatusCode)
                    throw new ServiceException($"{(int)response.StatusCode} {response.ReasonPhrase}: PUT {_session.UploadUrl}");
                sent += count;
                progress?.Report(sent);
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            return new UploadResult<T> { ItemResponse = string.IsNullOrEmpty(body) ? new T() : JObject.Parse(body).ToObject<T>() };
        }
    }
}
