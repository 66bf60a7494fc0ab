/*
 * Binds the purchase print endpoint. It is a GET that sends the order-number input as query
 * parameters and reads back main-plus-detail print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetPurchasePrintDataRequest : ShellApiRequest<ShellPrintByOrderNosInput, ShellPrintMainDetailDto<PurchaseMainDto, PurchaseListDto>>
    {
        public override string Path => "/api/shell-data/print/purchase";
        public override Method HttpMethod => Method.Get;
    }
}
