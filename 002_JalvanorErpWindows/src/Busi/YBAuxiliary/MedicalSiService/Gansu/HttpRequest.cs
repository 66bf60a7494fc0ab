/*
 * Holds the method, URL, headers and body of one gateway call. Signer then adds its date, host and
 * Authorization headers to it and builds the HttpWebRequest from it.
 */
using System;
using System.Net;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.Gansu
{
    /// <summary>
    /// 待签名的 API 网关请求（APIG「SDK-HMAC-SHA256」签名方式）：方法、地址、请求头与正文，交给 <see cref="Signer"/> 签名。
    /// </summary>
    public class HttpRequest
    {
        public string method;
        public Uri url;
        public WebHeaderCollection headers = new WebHeaderCollection();
        public string body = string.Empty;

        public HttpRequest(string method, Uri url, WebHeaderCollection headers, string body)
        {
            this.method = method;
            this.url = url;
            // A null headers argument keeps the empty collection from the initializer, so Signer
            // has a collection it can add to.
            if (headers != null)
            {
                this.headers = headers;
            }

            // A null body becomes empty, which hashes the same as sending no body.
            this.body = body ?? string.Empty;
        }
    }
}
