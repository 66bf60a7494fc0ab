/*
 * Binds the drug-recall print endpoint. It is a GET that sends the ID input as query parameters
 * and reads back main-only print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetDrugRecallPrintDataRequest : ShellApiRequest<ShellPrintByIdsInput, ShellPrintMainOnlyDto<GspDrugRecallDto>>
    {
        public override string Path => "/api/shell-data/print/drug-recall";
        public override Method HttpMethod => Method.Get;
    }
}
