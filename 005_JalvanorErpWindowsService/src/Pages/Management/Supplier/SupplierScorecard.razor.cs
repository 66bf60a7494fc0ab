/*
 * Shows supplier scorecards for the current tenant, filtered by a keyword. LoadData runs the DAL
 * query on a background thread, both at start and after a reset, replacing the table on success
 * and showing an error message on failure.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Dals;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;

/// <summary>供货商评分：每个近期有采购订单的供货商一行（SupplierScorecardDal.GetScorecards）。</summary>
public partial class SupplierScorecard : ComponentBase
{
    [Inject]
    private ICurrentUser CurrentUser { get; set; }
    [Inject]
    private AppMessageService Message { get; set; }
    [Inject]
    private SupplierScorecardDal SupplierScorecardDal { get; set; }

    /// <summary>
    /// Starts as empty rather than null, so the first load passes an empty keyword.
    /// </summary>
    private string vKeyword = "";
    private List<SupplierScorecardDto> TableData = new();

    protected override async Task OnInitializedAsync() => await LoadData();

    private async Task LoadData()
    {
        try
        {
            TableData = await Task.Run(() => SupplierScorecardDal.GetScorecards(CurrentUser.TenantId, vKeyword));
        }
        catch (Exception ex)
        {
            await Message.Error("加载供货商评分失败: " + ex.Message);
        }
    }

    private async Task OnResetClick()
    {
        // Clears the keyword before reloading, so the reset lists every supplier the DAL returns
        // for the tenant.
        vKeyword = "";
        await LoadData();
    }
}
