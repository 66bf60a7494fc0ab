/*
 * Binds the device-register print endpoint. It is a GET that sends the ID input as query
 * parameters and reads back main-only print data.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.ShellApi;
using RestSharp;

namespace Jalvanor.Erp.Windows.Busi.WebApi.Requests
{
    public class GetDeviceRegisterPrintDataRequest : ShellApiRequest<ShellPrintByIdsInput, ShellPrintMainOnlyDto<GspDeviceDto>>
    {
        public override string Path => "/api/shell-data/print/device-register";
        public override Method HttpMethod => Method.Get;
    }
}
