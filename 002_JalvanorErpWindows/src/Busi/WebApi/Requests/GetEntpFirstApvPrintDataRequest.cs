/*
 * Binds the entp-first-apv print endpoint. It is a GET that sends IDs as query parameters and
 * returns main-only data typed as SupplierDto.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetEntpFirstApvPrintDataRequest : ShellApiRequest<ShellPrintByIdsInput, ShellPrintMainOnlyDto<SupplierDto>>
    {
        public override string Path => "/api/shell-data/print/entp-first-apv";
        public override Method HttpMethod => Method.Get;
    }
}
