/*
 * Binds the takeover print endpoint. It is a GET that sends the order-number input as query
 * parameters and reads back main-plus-detail print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetTakeoverPrintDataRequest : ShellApiRequest<ShellPrintByOrderNosInput, ShellPrintMainDetailDto<TakeoverMainDto, TakeoverListDto>>
    {
        public override string Path => "/api/shell-data/print/takeover";
        public override Method HttpMethod => Method.Get;
    }
}
