/*
 * Holds the page state and runs the institution query. OnSearchClick sends the three filters with
 * the user's sign number under interface "1202" to the medical service, then turns the returned
 * list into MedOrgItem rows through a JSON round trip. OnResetClick clears the filters and the
 * rows. Rendering only reads these fields.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPage1202 : ComponentBase
    {
        private string vOrgCode = "";
        private string vOrgName = "";
        private string vOrgType = "";
        private bool Loading = false;
        private List<MedOrgItem> TableData = new();

        private async Task OnSearchClick()
        {
            // Re-rendering before the query makes the loading state visible while the call is
            // running.
            Loading = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var para = new SiInterfaceParameter();
                para.Input.infno = "1202";
                para.Input.sign_no = CurrentUser.SignNo;
                // Empty filters are sent as empty strings, not omitted.
                para.Obj = new DtoParam_1201 { fixmedins_code = vOrgCode, fixmedins_name = vOrgName, fixmedins_type = vOrgType };

                // The call runs on the thread pool. Passing para by ref lets the service fill
                // para.Output, which is read below.
                await Task.Run(() => Si.MedicalOrganization(ref para));

                // On a reported error the method returns early and TableData keeps its previous
                // rows. The finally block still clears Loading.
                if (!string.IsNullOrEmpty(para.Output.Error))
                {
                    await Message.Error("查询失败: " + para.Output.Error);
                    return;
                }

                if (para.Output.listObject != null)
                {
                    // listObject is untyped. Serializing and then deserializing it maps its keys
                    // onto MedOrgItem through the JsonProperty names, and a null result becomes an
                    // empty list.
                    var listJson = JsonConvert.SerializeObject(para.Output.listObject);
                    TableData = JsonConvert.DeserializeObject<List<MedOrgItem>>(listJson) ?? new List<MedOrgItem>();
                }
                else
                {
                    TableData = new List<MedOrgItem>();
                }
            }
            catch (System.Exception ex)
            {
                // An exception only shows a message, and the previous rows stay in place.
                await Message.Error("查询失败: " + ex.Message);
            }
            finally
            {
                // This runs on every path, including the early return, so the button and overlay
                // never stay stuck in the loading state.
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// No explicit re-render call is needed because the EventCallback that invokes this handler
        /// re-renders the component afterwards.
        /// </summary>
        private void OnResetClick()
        {
            vOrgCode = "";
            vOrgName = "";
            vOrgType = "";
            TableData = new List<MedOrgItem>();
        }

        /// <summary>
        /// Codes outside 1 to 5 are shown as they are, and a null code gets the fallback label.
        /// </summary>
        private static string GetOrgTypeName(string? type) => type switch
        {
            "1" => "医院",
            "2" => "药店",
            "3" => "康复",
            "4" => "假肢",
            "5" => "计生",
            _ => type ?? "未知"
        };

        /// <summary>
        /// Every property defaults to an empty string, so a missing JSON key yields "" instead of
        /// null. The dates are kept as the strings received.
        /// </summary>
        private class MedOrgItem
        {
            [JsonProperty("fixmedins_code")] public string FixmedinsCode { get; set; } = "";
            [JsonProperty("fixmedins_name")] public string FixmedinsName { get; set; } = "";
            [JsonProperty("fixmedins_type")] public string FixmedinsType { get; set; } = "";
            [JsonProperty("addr")] public string Addr { get; set; } = "";
            [JsonProperty("tel")] public string Tel { get; set; } = "";
            [JsonProperty("begndate")] public string Begndate { get; set; } = "";
            [JsonProperty("enddate")] public string Enddate { get; set; } = "";
        }
    }
}
