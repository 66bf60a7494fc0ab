/*
 * Posts a YbcallLog record to the medical call-log endpoint. As a POST, Execute sends the record
 * serialized as a JSON body and deserializes a ShellApiAck reply.
 */
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    /// <summary>
    /// 写入医保调用日志（YbcallLog）。
    /// </summary>
    public class InsertYbCallLogRequest : ShellApiRequest<YbcallLog, ShellApiAck>
    {
        public override string Path => "/api/shell-data/medical/yb-calllog";
        public override RestSharp.Method HttpMethod => RestSharp.Method.Post;
    }
}
