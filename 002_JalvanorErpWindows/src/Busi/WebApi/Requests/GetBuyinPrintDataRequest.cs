/*
 * Binds the buyin print endpoint. It is a GET, so the input's public properties go into the query
 * string, and the JSON reply becomes main-plus-detail print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetBuyinPrintDataRequest : ShellApiRequest<ShellPrintByOrderNosInput, ShellPrintMainDetailDto<BuyinMainDto, BuyinListDto>>
    {
        public override string Path => "/api/shell-data/print/buyin";
        public override Method HttpMethod => Method.Get;
    }
}
