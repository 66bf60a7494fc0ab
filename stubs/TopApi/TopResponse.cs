// Stand-in for the Taobao TOP SDK (not served): the base of every response (gateway error fields and the raw body).
using Newtonsoft.Json;

namespace Top.Api
{
    public abstract class TopResponse
    {
        [JsonProperty("code")] public string ErrCode { get; set; }
        [JsonProperty("msg")] public string ErrMsg { get; set; }
        [JsonProperty("sub_code")] public string SubErrCode { get; set; }
        [JsonProperty("sub_msg")] public string SubErrMsg { get; set; }

        /// <summary>The reply as the server sent it.</summary>
        [JsonIgnore] public string Body { get; set; }

        [JsonIgnore] public bool IsError => !string.IsNullOrEmpty(ErrCode) || !string.IsNullOrEmpty(SubErrCode);
    }
}
