/*
 * Holds the supplier list page's state and actions. It loads a keyword-filtered page of suppliers
 * through SupplierDal on the thread pool, works out status tags for each row, and handles search,
 * reset, navigation, delete and export. BindingDataSource is the one load path: initialization,
 * search, reset, a successful delete and page changes all call it, and it writes TableData and
 * vPagerInfo.TotalCount, which the markup reads. vPagerInfo is a single shared object, so the page
 * index and size set by the pager are what the next query sends. Export field metadata is fetched
 * on the first export click and kept for later openings.
 */
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;

public partial class SupplierList
{
    // 多选相关
    private bool vMultiSelect = false;
    /// <summary>
    /// Rows checked in the table. The table replaces this list through SelectedRowsChanged, and the
    /// export drawer reads the same list.
    /// </summary>
    private List<SupplierDto> SelectedRows = new List<SupplierDto>();
    private Table<SupplierDto> dgvList = default!;

    // 搜索关键词
    private string vKeyword = "";

    // 数据
    private List<SupplierDto> TableData = new List<SupplierDto>();
    /// <summary>
    /// The same object is handed to each query as its PagerInfo, so PageIndex and PageSize written
    /// by the pager take effect on the next load.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };

    // 导出抽屉
    private bool ExportVisible;
    private List<ImportFieldMeta> ExportFields = new();

    private void OnExportClick()
    {
        // Metadata is fetched only while the list is empty, so later clicks reuse it before
        // opening the drawer.
        if (ExportFields.Count == 0)
            ExportFields = DpImportService.GetFieldMetadata("Supplier");
        ExportVisible = true;
    }

    private async Task<List<SupplierDto>> LoadAllSuppliersForExport()
    {
        var p = ModelCreator.Create<GetSupplierParam>();
        // Asks for one first page of size 999999 with no keyword, which returns up to that many
        // suppliers in a single call, whatever the screen's filter and paging.
        p.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 999999 };
        var result = await Task.Run(() => SupplierDal.GetSupplierList(p));
        // A null result becomes an empty list, so the drawer never receives null.
        return result?.Values ?? new List<SupplierDto>();
    }

    /// <summary>
    /// Set while BindingDataSource runs; the markup draws a loading overlay over the table while it
    /// is true.
    /// </summary>
    private bool Loading = false;

    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetSupplierParam>();
            // The keyword is upper-cased before querying, and a null keyword is sent as an empty
            // string.
            param.Keyword = vKeyword?.ToUpper() ?? "";
            param.PagerInfo = vPagerInfo;
            var result = await Task.Run(() => SupplierDal.GetSupplierList(param));
            // A null result leaves the previous rows and total on screen.
            if (result != null)
            {
                TableData = result.Values ?? new List<SupplierDto>();
                vPagerInfo.TotalCount = result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // Failures are shown as a message and not rethrown; the finally block still clears
            // Loading.
            await Message.Error($"加载失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// 生命周期状态颜色
    /// </summary>
    private string GetStatusColor(SupplierStatus status) => status switch
    {
        SupplierStatus.InUse => "green",
        SupplierStatus.Pending => "orange",
        SupplierStatus.Banned => "red",
        _ => "default"
    };

    /// <summary>
    /// 生命周期状态文本
    /// </summary>
    private string GetStatusText(SupplierStatus status) => status switch
    {
        SupplierStatus.InUse => "使用中",
        SupplierStatus.Pending => "未审核",
        SupplierStatus.Banned => "禁止使用",
        _ => "未知"
    };

    /// <summary>
    /// 计算供应商资质状态汇总（取最差状态：expired > expiring > normal > none）
    /// </summary>
    private (string Status, string Summary) GetQualificationStatus(SupplierDto item)
    {
        // Reads the clock on each call, so a row's status can change between renders without a
        // reload.
        var now = DateTime.Now;
        // A date is expiring if it is at most 30 days ahead. For example, a date 20 days away is
        // flagged; one 45 days away is not.
        var warningDays = 30;

        var expiredItems = new List<string>();
        var expiringItems = new List<string>();

        CheckDate(item.PermitValidityDate, "经营许可证", now, warningDays, expiredItems, expiringItems);
        CheckDate(item.LicenseExpiryDate, "药品经营许可证", now, warningDays, expiredItems, expiringItems);
        CheckNullableDate(item.GspLicenseValidity, "GSP证书", now, warningDays, expiredItems, expiringItems);
        CheckNullableDate(item.DrugTradeLicenseValidity, "药品经营许可证", now, warningDays, expiredItems, expiringItems);
        CheckNullableDate(item.DrugProductLicenseValidity, "药品生产许可证", now, warningDays, expiredItems, expiringItems);
        CheckNullableDate(item.ShpTradeLicenseValidity, "食品经营许可证", now, warningDays, expiredItems, expiringItems);
        CheckNullableDate(item.GmpLicenseValidity, "GMP证书", now, warningDays, expiredItems, expiringItems);

        // The worst state wins: one expired certificate makes the row expired even if others are
        // only expiring. Labels are joined in the order they were checked.
        if (expiredItems.Count > 0)
            return ("expired", string.Join("、", expiredItems) + "已过期");
        if (expiringItems.Count > 0)
            return ("expiring", string.Join("、", expiringItems) + "即将过期");
        // A row with no dates at all is "none", which renders as a dash, not as normal.
        if (HasAnyDate(item))
            return ("normal", "正常");
        return ("none", "");
    }

    private void CheckDate(DateTime date, string label, DateTime now, int warningDays,
        List<string> expiredItems, List<string> expiringItems)
    {
        // For non-nullable dates, default(DateTime) counts as not set, matching the HasValue check
        // on the nullable ones.
        if (date == default) return;
        // Only a date strictly before now is expired. A date later today goes on to the day-count
        // test and lands in expiring.
        if (date < now)
            expiredItems.Add(label);
        else if ((date - now).TotalDays <= warningDays)
            expiringItems.Add(label);
    }

    private void CheckNullableDate(DateTime? date, string label, DateTime now, int warningDays,
        List<string> expiredItems, List<string> expiringItems)
    {
        if (!date.HasValue) return;
        if (date.Value < now)
            expiredItems.Add(label);
        else if ((date.Value - now).TotalDays <= warningDays)
            expiringItems.Add(label);
    }

    private bool HasAnyDate(SupplierDto item)
    {
        return item.PermitValidityDate != default ||
               item.LicenseExpiryDate != default ||
               item.GspLicenseValidity.HasValue ||
               item.DrugTradeLicenseValidity.HasValue ||
               item.DrugProductLicenseValidity.HasValue ||
               item.ShpTradeLicenseValidity.HasValue ||
               item.GmpLicenseValidity.HasValue;
    }

    /// <summary>
    /// 搜索
    /// </summary>
    private async Task OnSearchClick()
    {
        // Search restarts at page 1. The keyword is already held in vKeyword through the input
        // binding.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 重置
    /// </summary>
    private async Task OnResetClick()
    {
        // Clears the keyword and returns to page 1; the page size is kept.
        vKeyword = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 新增 - 跳转到编辑页面
    /// </summary>
    private void OnAddClick()
    {
        Navigation.NavigateTo("/management/supplier/edit", false, false);
    }

    /// <summary>
    /// 编辑 - 跳转到编辑页面
    /// </summary>
    private void OnEditClick(SupplierDto item)
    {
        Navigation.NavigateTo($"/management/supplier/edit/{item.Id}", false, false);
    }

    /// <summary>
    /// 查看详情 - 跳转到详情页面
    /// </summary>
    private void OnDetailClick(SupplierDto item)
    {
        // Detail reuses the edit route, adding readonly=true in the query string.
        Navigation.NavigateTo($"/management/supplier/edit/{item.Id}?readonly=true", false, false);
    }
    /// <summary>
    /// 删除
    /// </summary>
    private async Task OnDeleteClick(SupplierDto item)
    {
        // Returns without deleting if the user declines the confirmation.
        if (!await Message.ConfirmDeleteAsync($"确定删除供货商「{item.SupplierName}」？", "确认删除"))
            return;

        try
        {
            // The reload after a soft delete runs only if the delete did not throw, so a failure
            // leaves the list as it was.
            await Task.Run(() => SupplierDal.SoftDeleteSupplier(item.Id));
            await Message.Success("删除成功");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 打印
    /// </summary>
    private Task OnPrint()
    {
        return Task.CompletedTask;
    }
}
