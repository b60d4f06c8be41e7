// Stands in for the OAuth 1.0 request-signing library (OAuth.OAuthRequest): signs a request with
// HMAC-SHA1 as RFC 5849 lays down and writes the Authorization header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    public enum OAuthSignatureMethod
    {
        HmacSha1
    }

    /// <summary>A request signed with the consumer's key and secret (no token).</summary>
    public class OAuthRequest
    {
        private const string Unreserved = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";

        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string RequestUrl { get; set; }
        public string Method { get; set; } = "GET";
        public OAuthSignatureMethod SignatureMethod { get; set; } = OAuthSignatureMethod.HmacSha1;

        public static OAuthRequest ForRequestToken(string consumerKey, string consumerSecret) =>
            new OAuthRequest { ConsumerKey = consumerKey, ConsumerSecret = consumerSecret };

        /// <summary>The value of the Authorization header: "OAuth" and the signed oauth_ parameters.</summary>
        public string GetAuthorizationHeader()
        {
            if (string.IsNullOrEmpty(RequestUrl))
                throw new InvalidOperationException("RequestUrl is not set.");
            var uri = new Uri(RequestUrl);
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["oauth_consumer_key"] = ConsumerKey ?? string.Empty,
                ["oauth_nonce"] = Guid.NewGuid().ToString("N"),
                ["oauth_signature_method"] = "HMAC-SHA1",
                ["oauth_timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                ["oauth_version"] = "1.0"
            };

            // The base string takes the oauth_ parameters and those of the query, encoded, sorted by
            // name and then value.
            var parameters = oauth.Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value))).ToList();
            foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                parameters.Add(new KeyValuePair<string, string>(
                    Encode(Uri.UnescapeDataString(parts[0].Replace('+', ' '))),
                    Encode(parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty)));
            }
            string normalized = string.Join("&", parameters
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));

            string baseUri = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            string baseString = (Method ?? "GET").ToUpperInvariant() + "&" + Encode(baseUri) + "&" + Encode(normalized);
            string key = Encode(ConsumerSecret ?? string.Empty) + "&";
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));

            return "OAuth " + string.Join(",", oauth.Select(p => p.Key + "=\"" + Encode(p.Value) + "\""));
        }

        /// <summary>Percent-encoding of RFC 5849 section 3.6: UTF-8, all but the unreserved characters.</summary>
        internal static string Encode(string value)
        {
            var encoded = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (Unreserved.IndexOf((char)b) >= 0)
                    encoded.Append((char)b);
                else
                    encoded.Append('%').Append(b.ToString("X2"));
            }
            return encoded.ToString();
        }
    }
}
