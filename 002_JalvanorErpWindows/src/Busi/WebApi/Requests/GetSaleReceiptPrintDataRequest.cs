/*
 * Binds the sale-receipt print endpoint. It is a GET that sends order numbers as query parameters
 * and reads back main-plus-detail print data.
 */
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetSaleReceiptPrintDataRequest : ShellApiRequest<ShellPrintByOrderNosInput, ShellPrintMainDetailDto<SaleReceiptMainDto, SaleReceiptListDto>>
    {
        public override string Path => "/api/shell-data/print/sale-receipt";
        public override Method HttpMethod => Method.Get;
    }
}
