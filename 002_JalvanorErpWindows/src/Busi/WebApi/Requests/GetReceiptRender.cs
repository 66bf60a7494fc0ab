/*
 * Defines the receipt-render call, whose input adds a receipt type code and a reprint flag to the
 * order-number input. As a GET, Execute flattens all of these properties, inherited ones included,
 * into query parameters. The flag is sent as "true" or "false", and a null ReceiptType is left out
 * entirely.
 */
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    /// <summary>
    /// 入参：扩展 ShellPrintByOrderNosInput，追加 receiptType + isReprint
    /// </summary>
    public class ReceiptRenderInput : ShellPrintByOrderNosInput
    {
        /// <summary>
        /// 收据类型码
        /// </summary>
        public string ReceiptType { get; set; }

        /// <summary>
        /// 是否补打
        /// </summary>
        public bool IsReprint { get; set; }
    }

    /// <summary>
    /// 通用收据渲染请求
    /// </summary>
    public class GetReceiptRenderRequest : ShellApiRequest<ReceiptRenderInput, ReceiptRenderResultDto>
    {
        public override string Path => "/api/shell-data/print/receipt-render";
        public override Method HttpMethod => Method.Get;
    }
}
