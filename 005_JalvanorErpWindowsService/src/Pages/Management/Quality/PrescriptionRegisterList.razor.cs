/*
 * Shows a paged list of prescription-register sale records filtered by keyword and date range.
 * Initialization, search and reset all end in BindingDataSource, which reads the shared filter
 * fields and vPagerInfo, queries SaleBll, and replaces tableData and the total count.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

[Route("/management/quality/prescription-register")]
public partial class PrescriptionRegisterList : ComponentBase
{
    [Inject] private DateInitService DateInit { get; set; } = null!;
    [Inject] private SaleBll SaleBll { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;

    private Table<RcpforsaleDto>? dgvList;
    private bool loading;
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    private string vKeyword = "";

    // 分页参数
    private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize, TotalCount = 0 };
    // 数据源
    private List<RcpforsaleDto> tableData = new List<RcpforsaleDto>();

    // 选中行
    private List<RcpforsaleDto> SelectedRows = new();

    /// <summary>
    /// 初始化数据
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // 设置默认查询日期（调用统一配置）
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();

        await BindingDataSource();
    }

    /// <summary>
    /// 加载处方登记数据
    /// </summary>
    /// <returns></returns>
    private async Task BindingDataSource()
    {
        // The flag is cleared in finally, so the loading state ends even when the query throws.
        loading = true;

        try
        {
            var input = new GetRcpforsaleParam
            {
                Keyword = vKeyword,
                StartTime = vStartDate,
                EndTime = vEndDate
            };
            // Only the page index and size are sent; TotalCount comes back from the query result.
            input.PagerInfo.PageIndex = vPagerInfo.PageIndex;
            input.PagerInfo.PageSize = vPagerInfo.PageSize;

            // Task.Run runs the synchronous Bll query on a thread-pool thread, so the component
            // awaits it instead of blocking.
            var result = await Task.Run(() => SaleBll.GetRcpforsaleList(input));

            // A null Values becomes an empty list, so the table binds to no rows rather than null.
            tableData = result.Values ?? new List<RcpforsaleDto>();
            vPagerInfo.TotalCount = result.TotalCount;
        }
        catch (Exception ex)
        {
            // On failure, tableData and TotalCount keep their previous values.
            await Message.Error("加载数据失败: " + ex.Message);
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// 查询点击
    /// </summary>
    /// <returns></returns>
    private async Task OnSearchClick()
    {
        // Going back to page 1 avoids asking for a page past the end of the new result, such as
        // page 5 when the filtered data fills only 2 pages.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>
    /// 重置点击
    /// </summary>
    /// <returns></returns>
    private async Task OnResetClick()
    {
        vKeyword = "";
        // Uses the same default dates as OnInitializedAsync, so a reset matches the page's first
        // load.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }
}
