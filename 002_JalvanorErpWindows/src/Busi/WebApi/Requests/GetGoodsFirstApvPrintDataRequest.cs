/*
 * Binds the goods-first-apv print endpoint. It is a GET keyed by the goods-code input, and it
 * reads back main-only print data without detail rows.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetGoodsFirstApvPrintDataRequest : ShellApiRequest<ShellPrintByGoodCodesInput, ShellPrintMainOnlyDto<GoodsFirstApvtableDto>>
    {
        public override string Path => "/api/shell-data/print/goods-first-apv";
        public override Method HttpMethod => Method.Get;
    }
}
