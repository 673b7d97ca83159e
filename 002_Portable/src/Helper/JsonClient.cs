/*
 * Each public method builds its content (none, a JSON body or a multipart file) and passes it to
 * Send, which sends it through one HttpClient shared by all calls and reads the reply as TRes.
 * Send reads the two static properties at the moment it sends, so a change to them applies to
 * every request sent after it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Portable.Helper
{
    /// <summary>
    /// JSON over HTTP for the ApiServices. Every request carries the session token and the device
    /// id. A failed connection, a timeout, a non-success HTTP status and a reply that is not the
    /// expected JSON all throw HttpRequestException.
    /// </summary>
    static class JsonClient
    {
        public static string AuthorizationToken { get; set; }
        public static string DeviceId { get; set; }

        private static readonly HttpClient client = new HttpClient();

        public static Task<TRes> Get<TRes>(Uri uri)
        {
            return Send<TRes>(HttpMethod.Get, uri, null);
        }

        public static Task<TRes> Post<TReq, TRes>(TReq body, Uri uri)
        {
            return Send<TRes>(HttpMethod.Post, uri, ToJson(body));
        }

        public static Task<TRes> Put<TReq, TRes>(TReq body, Uri uri)
        {
            return Send<TRes>(HttpMethod.Put, uri, ToJson(body));
        }

        public static Task<TRes> Delete<TReq, TRes>(TReq body, Uri uri)
        {
            return Send<TRes>(HttpMethod.Delete, uri, ToJson(body));
        }

        /// <summary>
        /// Uploads the bytes as one file of a multipart form.
        /// </summary>
        public static Task<TRes> PostFile<TRes>(byte[] file, Uri uri)
        {
            var content = new MultipartFormDataContent();
            // The part is named "file" and given the file name "log.txt", whatever the bytes hold.
            content.Add(new ByteArrayContent(file), "file", "log.txt");
            return Send<TRes>(HttpMethod.Post, uri, content);
        }

        private static HttpContent ToJson(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private static async Task<TRes> Send<TRes>(HttpMethod method, Uri uri, HttpContent content)
        {
            var request = new HttpRequestMessage(method, uri) { Content = content };
            // A null token still sends the header, as "Bearer " with nothing after it.
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + AuthorizationToken);
            request.Headers.TryAddWithoutValidation("DeviceId", DeviceId);

            try
            {
                using (var response = await client.SendAsync(request))
                {
                    // A non-success status throws HttpRequestException here, which passes the
                    // catch below unchanged.
                    response.EnsureSuccessStatusCode();
                    var result = JsonConvert.DeserializeObject<TRes>(await response.Content.ReadAsStringAsync());
                    // An empty body or the JSON literal null deserializes to null; throwing a JSON
                    // exception here lets the catch below report it as HttpRequestException.
                    if (result == null) throw new JsonSerializationException("Empty reply from " + uri);
                    return result;
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is JsonException)
            {
                // HttpClient reports a timeout as OperationCanceledException, so wrapping it and
                // JSON errors leaves callers one exception type to catch.
                throw new HttpRequestException(e.Message, e);
            }
        }
    }
}
