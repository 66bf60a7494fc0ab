/*
 * Fetches a document type's default print template with a GET, so Execute turns the template
 * input's public properties into query parameters.
 */
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    /// <summary>
    /// 获取单据类型的默认打印模板
    /// </summary>
    public class GetDefaultPrintTemplateRequest : ShellApiRequest<ShellPrintTemplateInput, ShellPrintTemplateDto>
    {
        public override string Path => "/api/shell-data/print/template-default";
        public override RestSharp.Method HttpMethod => RestSharp.Method.Get;
    }
}
