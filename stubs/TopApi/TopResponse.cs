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

    /// <summary>The outcome flags the trace-code API puts in every result (and at the top of some responses).</summary>
    public abstract class TopResult
    {
        public bool ResponseSuccess { get; set; }
        public bool Success { get; set; }
        public string MsgCode { get; set; }
        public string MsgInfo { get; set; }
    }

    /// <summary>A response that carries the outcome flags itself.</summary>
    public abstract class TopResultResponse : TopResponse
    {
        public bool ResponseSuccess { get; set; }
        public bool Success { get; set; }
        public string MsgCode { get; set; }
        public string MsgInfo { get; set; }
    }
}
