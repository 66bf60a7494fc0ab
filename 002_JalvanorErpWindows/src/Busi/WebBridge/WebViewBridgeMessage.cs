/*
 * Carries one request or reply across the WebView bridge, serialised with the lower-camel JSON
 * names set by the attributes. Ok and Fail build replies that echo the request id and action so
 * the page can match each reply to its request. Ok leaves Error empty and Fail leaves Payload
 * empty.
 */
using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Windows.Busi.WebBridge
{
    /// <summary>
    /// WebView 桥接消息
    /// </summary>
    public class WebViewBridgeMessage
    {
        #region 属性
        /// <summary>
        /// 请求Id
        /// </summary>
        [JsonProperty("requestId")]
        public string RequestId { get; set; } = string.Empty;

        /// <summary>
        /// 动作名称
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// 是否处理成功
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; } = false;

        /// <summary>
        /// 载荷
        /// </summary>
        [JsonProperty("payload")]
        public string Payload { get; set; } = string.Empty;

        /// <summary>
        /// 错误信息
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; } = string.Empty;
        #endregion
        #region 方法

        /// <summary>
        /// 创建成功响应
        /// </summary>
        public static WebViewBridgeMessage Ok(string requestId, string action, string payload)
        {
            // Payload is already a serialised JSON string, so it travels as a string field rather
            // than a nested object.
            return new WebViewBridgeMessage
            {
                RequestId = requestId,
                Action = action,
                Success = true,
                Payload = payload
            };
        }

        /// <summary>
        /// 创建失败响应
        /// </summary>
        public static WebViewBridgeMessage Fail(string requestId, string action, string error)
        {
            // Error carries either the literal "cancelled" or an exception message, as produced by
            // the bridge handlers.
            return new WebViewBridgeMessage
            {
                RequestId = requestId,
                Action = action,
                Success = false,
                Error = error
            };
        }
        #endregion
    }
}
