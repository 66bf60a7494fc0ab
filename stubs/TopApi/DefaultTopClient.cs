// Stand-in for the Taobao TOP SDK (not served): the client. Builds the system parameters (method, app_key, timestamp,
// format, v=2.0, sign_method=md5), signs them with the application parameters (upper-hex MD5 of
// secret + sorted name+value pairs + secret), posts the lot to the server URL (a form; multipart when a file is sent)
// and reads the JSON reply `{"<method>_response": {...}}` or `{"error_response": {...}}` into the response object.
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Top.Api.Util;

namespace Top.Api
{
    public class DefaultTopClient
    {
        internal static readonly JsonSerializerSettings JsonSettings = new()
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        };

        private readonly string serverUrl;
        private readonly string appKey;
        private readonly string appSecret;
        private readonly string format;
        private int timeout = 20000;

        public DefaultTopClient(string serverUrl, string appKey, string appSecret, string format)
        {
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.appSecret = appSecret;
            this.format = format;
        }

        /// <summary>Request timeout in milliseconds.</summary>
        public void SetTimeout(int timeout) => this.timeout = timeout;

        /// <summary>
        /// The request is not validated before it is sent. The TOP SDK client calls
        /// request.Validate() first and, if a required parameter is missing, returns an error
        /// response without posting anything.
        /// </summary>
        public T Execute<T>(ITopRequest<T> request) where T : TopResponse
        {
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var p in request.GetParameters())
                if (p.Value != null) parameters[p.Key] = p.Value;
            parameters["method"] = request.GetApiName();
            parameters["app_key"] = appKey;
            parameters["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            parameters["format"] = format;
            parameters["v"] = "2.0";
            parameters["sign_method"] = "md5";
            parameters["sign"] = Sign(parameters, appSecret);

            using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) };
            HttpContent content;
            var files = (request as ITopUploadRequest<T>)?.GetFileParameters();
            if (files != null && files.Count > 0)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var p in parameters) multipart.Add(new StringContent(p.Value, Encoding.UTF8), p.Key);
                foreach (var f in files) multipart.Add(new ByteArrayContent(f.Value.GetContent()), f.Key, f.Value.GetFileName());
                content = multipart;
            }
            else
            {
                content = new FormUrlEncodedContent(parameters);
            }
            using var reply = http.PostAsync(serverUrl, content).GetAwaiter().GetResult();
            var body = reply.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            // The reply is always parsed as JSON, whatever format the client was constructed with.
            // The TOP SDK client reads a reply in xml format with an XML parser instead.
            return Parse<T>(body);
        }

        /// <summary>TOP md5 signature: upper-hex MD5(secret + name1value1name2value2… (names sorted) + secret).</summary>
        public static string Sign(IDictionary<string, string> parameters, string secret)
        {
            var text = new StringBuilder(secret);
            foreach (var p in parameters.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Key) && !string.IsNullOrEmpty(p.Value))
                                        .OrderBy(p => p.Key, StringComparer.Ordinal))
                text.Append(p.Key).Append(p.Value);
            text.Append(secret);
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text.ToString())));
        }

        private static T Parse<T>(string body) where T : TopResponse
        {
            var root = JObject.Parse(body);
            var inner = root.Properties().FirstOrDefault(p => p.Name.EndsWith("_response"))?.Value as JObject ?? root;
            var rsp = inner.ToObject<T>(JsonSerializer.Create(JsonSettings));
            rsp.Body = body;
            return rsp;
        }
    }
}
