using Newtonsoft.Json;
using RestSharp;

namespace Jalvanor.Erp.Blls.CustomRestClient
{
    /// <summary>
    /// Posts the input as JSON to BaseUrl + path and reads the reply body as TOut; a string reply is
    /// returned as it came. A non-success status, or no response at all, gives default (null).
    /// </summary>
    public class CustomRestServiceClient<TIn, TOut>
    {
        public string BaseUrl { get; set; }

        public TOut Execute(string path, TIn input)
        {
            using var client = new RestClient(new RestClientOptions(BaseUrl));
            var request = new RestRequest(path, Method.Post);
            request.AddStringBody(JsonConvert.SerializeObject(input), DataFormat.Json);
            var response = client.Execute(request);
            if (!response.IsSuccessStatusCode)
            {
                return default;
            }
            if (typeof(TOut) == typeof(string))
            {
                return (TOut)(object)response.Content;
            }
            return JsonConvert.DeserializeObject<TOut>(response.Content);
        }
    }
}
