/*
 * Drives a list pager: it derives the page count from Total and PageSize, builds a compact row of
 * page numbers with null gaps for ellipses, and handles page and page-size changes. Each change
 * writes the new values into its own parameters, then raises PageSizeChanged, then
 * PageIndexChanged, then OnPageChanged. This order lets the bound values reach the parent before
 * it re-queries. In "all" mode the parent is sent a fixed large size, while the local size is set
 * to Total so the pager shows a single page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 列表页分页条组件
/// 可成块嵌入任意位置，支持页码跳转、每页条数切换、全部条目选项
/// </summary>
public partial class ListPagePagination : ComponentBase
{
    /// <summary>
    /// 当前页码（1-based）
    /// </summary>
    [Parameter] public int PageIndex { get; set; } = 1;

    /// <summary>
    /// 每页条目数
    /// </summary>
    [Parameter] public int PageSize { get; set; } = PagerInfo.DefaultListPageSize;

    /// <summary>
    /// 每页条目数绑定变更回调
    /// </summary>
    [Parameter] public EventCallback<int> PageSizeChanged { get; set; }

    /// <summary>
    /// 当前页码绑定变更回调
    /// </summary>
    [Parameter] public EventCallback<int> PageIndexChanged { get; set; }

    /// <summary>
    /// 总记录数
    /// </summary>
    [Parameter] public int Total { get; set; }

    /// <summary>
    /// 可选的每页条目数选项
    /// </summary>
    [Parameter] public int[] PageSizeOptions { get; set; } = new[] { 20, 30, 50, 100 };

    /// <summary>
    /// 是否显示“全部”选项
    /// </summary>
    [Parameter] public bool ShowAllOption { get; set; } = true;

    /// <summary>
    /// 分页变化回调（页码、每页条数变化后触发，用于重新查询）
    /// </summary>
    [Parameter] public EventCallback OnPageChanged { get; set; }

    // 当前选中的特殊状态：是否为“全部”
    private bool allPageSizeSelected;

    // 请求“全部”时通过 PageSizeChanged 传出的大值
    private const int MaxAllPageSizeRequest = 100_000;

    /// <summary>
    /// 计算总页数
    /// </summary>
    private int TotalPages
    {
        get
        {
            // A non-positive size, or a Total of 0, yields one page. For example, Total 45 with
            // PageSize 20 gives ceil(2.25) = 3 pages.
            if (PageSize <= 0) return 1;
            return Math.Max(1, (int)Math.Ceiling((double)Total / PageSize));
        }
    }

    /// <summary>
    /// 获取有效的每页条数选项（如果当前条数不在预设列表中，自动插入并排序）
    /// </summary>
    private IEnumerable<int> GetEffectivePageSizeOptions()
    {
        // For example, PageSize 25 with the default options lists 20, 25, 30, 50, 100. Sizes above
        // 500, and any size set while "all" is selected, are not inserted.
        if (PageSize > 0 &&
            PageSize <= 500 &&
            !allPageSizeSelected &&
            !PageSizeOptions.Contains(PageSize))
        {
            return PageSizeOptions.Append(PageSize).OrderBy(x => x);
        }

        return PageSizeOptions;
    }

    /// <summary>
    /// 页码跳转
    /// </summary>
    private async Task ChangePageAsync(int page)
    {
        // For example, with 3 pages a request for page 5 becomes 3; landing on the current page
        // raises no callbacks.
        var newPageIndex = Math.Clamp(page, 1, TotalPages);
        if (newPageIndex == PageIndex) return;

        PageIndex = newPageIndex;
        await PageIndexChanged.InvokeAsync(PageIndex);
        await OnPageChanged.InvokeAsync();
    }

    /// <summary>
    /// 切换每页条数
    /// </summary>
    private async Task ChangePageSizeAsync(int pageSize)
    {
        // Non-positive sizes are ignored, and selecting an explicit size ends "all" mode.
        if (pageSize <= 0) return;

        allPageSizeSelected = false;
        PageSize = pageSize;
        // Returns to page 1 because the old index may be past the new page count.
        PageIndex = 1;
        await PageSizeChanged.InvokeAsync(PageSize);
        await PageIndexChanged.InvokeAsync(PageIndex);
        await OnPageChanged.InvokeAsync();
    }

    /// <summary>
    /// 切换到“全部”模式（一次性显示所有记录）
    /// </summary>
    private async Task ChangeToAllPageSizeAsync()
    {
        // The flag keeps the Total-based local size out of the option list.
        allPageSizeSelected = true;
        // 本地每页条数设为总记录数
        PageSize = Math.Max(1, Total);
        PageIndex = 1;
        await PageSizeChanged.InvokeAsync(MaxAllPageSizeRequest);
        await PageIndexChanged.InvokeAsync(PageIndex);
        await OnPageChanged.InvokeAsync();
    }

    /// <summary>
    /// 获取页码列表（最多显示 7 个页码按钮，其余用省略号代替）
    /// </summary>
    private IEnumerable<int?> GetVisiblePageItems()
    {
        // Seven pages or fewer are all shown without ellipses.
        if (TotalPages <= 7)
        {
            return Enumerable.Range(1, TotalPages).Select(x => (int?)x);
        }

        var currentPage = Math.Clamp(PageIndex, 1, TotalPages);
        var pages = new List<int?> { 1 };

        int startPage;
        int endPage;

        // For example, page 2 of 10 gives 1, 2, 3, 4, gap, 10.
        if (currentPage <= 3)
        {
            startPage = 2;
            endPage = 4;
        }
        else if (currentPage >= TotalPages - 2)
        {
            // For example, page 9 of 10 gives 1, gap, 7, 8, 9, 10.
            startPage = TotalPages - 3;
            endPage = TotalPages - 1;
        }
        else
        {
            // For example, page 5 of 10 gives 1, gap, 4, 5, 6, gap, 10.
            startPage = currentPage - 1;
            endPage = currentPage + 1;
        }

        // A null entry stands for an ellipsis and is added only when pages between 1 and the
        // window are hidden.
        if (startPage > 2)
        {
            pages.Add(null);
        }

        for (var page = startPage; page <= endPage; page++)
        {
            pages.Add(page);
        }

        // A trailing gap is added only when pages between the window and the last page are hidden.
        if (endPage < TotalPages - 1)
        {
            pages.Add(null);
        }

        pages.Add(TotalPages);

        return pages;
    }
}
