/*
 * Shows the tenant's purchase ABC ranking for a date window: initialization sets the window from
 * DateInitService, then LoadData queries PurchaseAnalyticsDal on a background thread and replaces
 * the table.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>ABC分类：所选时间范围（默认同采购分析）内按采购入库金额排名的商品及其分类（PurchaseAnalyticsDal.GetAbcAnalysis）。</summary>
public partial class PurchaseAbcAnalysis : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private PurchaseAnalyticsDal PurchaseAnalyticsDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    private DateTime? vStartTime;
    private DateTime? vEndTime;
    private List<PurchaseAbcItem> TableData = new();

    protected override async Task OnInitializedAsync()
    {
        vStartTime = DateInit.GetDefaultStart();
        vEndTime = DateInit.GetDefaultEnd();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            // The tenant id scopes the query; a null start or end date is passed to the DAL as it
            // is.
            TableData = await Task.Run(() => PurchaseAnalyticsDal.GetAbcAnalysis(CurrentUser.TenantId, vStartTime, vEndTime));
        }
        catch (Exception ex)
        {
            // A failed query leaves the previous rows in TableData and only reports the error.
            await Message.Error("加载ABC分类失败: " + ex.Message);
        }
    }
}
