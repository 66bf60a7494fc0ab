/*
 * Code-behind for a Blazor page that looks up practising medical staff through interface 5102 of
 * IMedicalSiService and shows the results in a paged table. A search resets to page 1 and calls
 * BindingDataSource. That method fills a SiInterfaceParameter from the filter fields and pager,
 * runs the service call, then copies the output rows into TableData and the total into vPagerInfo.
 * Reset restores the default filters without querying. Two helpers turn a category code into a
 * display label and a tag colour.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 5102 执业医疗人员查询服务
/// </summary>
public partial class YbPage5102 : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private IMedicalSiService Si { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    private string vDocName = "";
    private string vCertNo = "";
    /// <summary>
    /// Category "3" is the default here and is restored by OnResetClick, so the two values must
    /// stay in step.
    /// </summary>
    private string vPracPsnType = "3";
    private List<feedetail> TableData = new List<feedetail>();
    /// <summary>
    /// TotalCount starts at zero and is only set from the service's recordCounts after a query
    /// succeeds.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
    private bool Loading = false;

    private async Task BindingDataSource()
    {
        // An empty category stops before any call, so Loading never becomes true.
        if (string.IsNullOrWhiteSpace(vPracPsnType))
        {
            await Message.Warning("请选择执业人员分类");
            return;
        }

        Loading = true;
        // Re-renders now so the loading state shows while the service call is awaited.
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "5102";
            para.Input.sign_no = CurrentUser.SignNo;
            para.Query.page_num = vPagerInfo.PageIndex;
            para.Query.page_size = vPagerInfo.PageSize;
            para.Staff.DocName = vDocName?.Trim() ?? string.Empty;
            para.Person.INumber = vCertNo?.Trim() ?? string.Empty;
            para.Person.PersonCategory = vPracPsnType ?? string.Empty;

            // The service fills para.Output through the ref argument, and Task.Run runs it on a
            // worker thread.
            await Task.Run(() => Si.MedicalBoardPsnQuery(ref para));

            // An error returns before TableData and TotalCount change, so the previous rows stay
            // shown; finally still clears Loading.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error("查询失败: " + para.Output.Error);
                return;
            }

            if (para.Output.listObject != null)
            {
                // listObject has no fixed type, so a JSON round trip turns it into feedetail rows,
                // and a null result becomes an empty list.
                var json = JsonConvert.SerializeObject(para.Output.listObject);
                TableData = JsonConvert.DeserializeObject<List<feedetail>>(json) ?? new List<feedetail>();
            }
            else
            {
                TableData = new List<feedetail>();
            }

            vPagerInfo.TotalCount = para.Output.recordCounts;
        }
        catch (Exception ex)
        {
            await Message.Error("查询失败: " + ex.Message);
        }
        finally
        {
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnSearchClick()
    {
        // Each new search starts at page 1, so a page index from an earlier, larger result is not
        // reused.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        // Clears the filters and table but sends no query; the pager is replaced with a fresh
        // instance.
        vDocName = "";
        vCertNo = "";
        vPracPsnType = "3";
        TableData = new List<feedetail>();
        vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
        await Task.CompletedTask;
    }

    /// <summary>
    /// Unknown codes are shown as they are ("6" gives "6"), and only null gives "未知".
    /// </summary>
    private string GetPracTypeName(string type)
    {
        return type switch
        {
            "1" => "医师",
            "2" => "护士",
            "3" => "药师",
            "4" => "技师",
            "5" => "其他",
            _ => type ?? "未知"
        };
    }

    /// <summary>
    /// Code "5" and any unknown code share the "default" colour.
    /// </summary>
    private string GetPracTypeColor(string type)
    {
        return type switch
        {
            "1" => "blue",
            "2" => "green",
            "3" => "purple",
            "4" => "orange",
            "5" => "default",
            _ => "default"
        };
    }
}
