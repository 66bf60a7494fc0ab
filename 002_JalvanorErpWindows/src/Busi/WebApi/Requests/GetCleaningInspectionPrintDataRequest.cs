/*
 * Binds the cleaning-inspection print endpoint. It is a GET that sends the ID input as query
 * parameters and reads back main-only print data with no detail rows.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetCleaningInspectionPrintDataRequest : ShellApiRequest<ShellPrintByIdsInput, ShellPrintMainOnlyDto<GspCleaningInspectionDto>>
    {
        public override string Path => "/api/shell-data/print/cleaning-inspection";
        public override Method HttpMethod => Method.Get;
    }
}
