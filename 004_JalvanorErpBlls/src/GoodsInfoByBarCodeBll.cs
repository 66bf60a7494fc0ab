using Jalvanor.Erp.Models.Dtos;
using Newtonsoft.Json;
using RestSharp;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// Looks up product data for a barcode from an online service. It holds no state, so one
    /// instance can be shared.
    /// </summary>
    public class GoodsInfoByBarCodeBll
    {
        public GoodBarCodeApiResult GetGoodsInfoByBarCode(string barcode)
        {
            // A new client is built on every call, so repeated lookups do not share a connection.
            // QWX_BARCODE_LOOKUP_URL, when set, replaces the service address.
            var options = new RestClientOptions(Environment.GetEnvironmentVariable("QWX_BARCODE_LOOKUP_URL") ?? "https://admin.barcode-lookup.example/");
            var  client = new RestClient(options);
            var  request = new RestRequest("GoodBarCode/GetGoodsInfo?code="+ barcode);
            var response = client.Execute(request);
            // Any non-success status, or no response at all, gives null. Callers must check for
            // null.
            if (response.IsSuccessStatusCode == true)
            {
                // The body is read as JSON in the shape of the result type.
                return JsonConvert.DeserializeObject<GoodBarCodeApiResult>(response.Content);
            }

            return null;
        }
    }
}
