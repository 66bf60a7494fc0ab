/*
 * Binds the rtnout print endpoint. It is a GET that sends the order-number input as query
 * parameters and reads back main-plus-detail print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetRtnoutPrintDataRequest : ShellApiRequest<ShellPrintByOrderNosInput, ShellPrintMainDetailDto<RtnoutMainDto, RtnoutListDto>>
    {
        public override string Path => "/api/shell-data/print/rtnout";
        public override Method HttpMethod => Method.Get;
    }
}
