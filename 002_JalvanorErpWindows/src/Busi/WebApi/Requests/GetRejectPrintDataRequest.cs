/*
 * Binds the reject print endpoint. It is a GET that sends the order-number input as query
 * parameters and reads back main-plus-detail print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetRejectPrintDataRequest : ShellApiRequest<ShellPrintByOrderNosInput, ShellPrintMainDetailDto<RejectMainDto, RejectListDto>>
    {
        public override string Path => "/api/shell-data/print/reject";
        public override Method HttpMethod => Method.Get;
    }
}
