/*
 * Hand-builds the render tree for a page inside ListPageLayout: a search bar with a query button,
 * a virtual-scrolling table of verinfos rows, and a loading overlay. Clicking the button sets
 * Loading and re-renders, then runs Si.VersionQuery on a worker thread with a parameter carrying
 * infno "1324" and the current user's SignNo. A reported error is shown through Message; otherwise
 * the returned list is turned into verinfos rows through a JSON round trip. Loading and TableData
 * are the state shared between the click handler and the render code, and the finally block always
 * clears Loading and re-renders.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 查询版本号列表
/// </summary>
public class YbPage1324 : ComponentBase
{
    [Inject]
    private ICurrentUser CurrentUser { get; set; } = default!;

    [Inject]
    private IMedicalSiService Si { get; set; } = default!;

    [Inject]
    private AppMessageService Message { get; set; } = default!;

    /// <summary>
    /// Set by OnSearchClick; read during rendering to put the button into its loading state and to
    /// add the overlay.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// Replaced with a new list on each successful query, never changed in place. The table's Items
    /// and the row-number column both read it.
    /// </summary>
    private List<verinfos> TableData = new List<verinfos>();

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position so Blazor's diff can match
    /// frames between renders. Giving two positions the same number would break that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPageLayout>(0);
        builder.AddAttribute(1, "SearchContent", (RenderFragment)(search =>
        {
            search.AddMarkupContent(2, "<span style=\"color: #64748b; font-size: 13px;\">查询医保中心版本号列表信息</span>\r\n            ");
            search.OpenComponent<AntDesign.Button>(3);
            search.AddAttribute(4, "Type", "primary");
            search.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            search.AddAttribute(6, "Loading", Loading);
            search.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(8, "查询");
            }));
            search.CloseComponent();
        }));
        // ButtonContent and PaginationContent get empty fragments, so those layout regions render
        // nothing.
        builder.AddAttribute(9, "ButtonContent", (RenderFragment)(_ => { }));
        builder.AddAttribute(10, "TableContent", (RenderFragment)(table =>
        {
            table.OpenComponent<Table<verinfos>>(11);
            table.AddAttribute(12, "Items", (IEnumerable<verinfos>)TableData);
            table.AddAttribute(13, "IsBordered", true);
            table.AddAttribute(14, "ShowEmpty", true);
            table.AddAttribute(15, "EmptyText", "未查询到相关数据");
            table.AddAttribute(16, "IsMultipleSelect", false);
            table.AddAttribute(17, "ShowToolbar", false);
            table.AddAttribute(18, "ShowSearch", false);
            table.AddAttribute(19, "ShowExtendButtons", false);
            table.AddAttribute(20, "ShowDefaultButtons", false);
            // Pagination is off and virtual scrolling is used at a fixed height of 600, so every
            // returned row sits in one scrolling list.
            table.AddAttribute(21, "IsPagination", false);
            table.AddAttribute(22, "ClickToSelect", true);
            table.AddAttribute(23, "ScrollMode", ScrollMode.Virtual);
            table.AddAttribute(24, "Height", (int?)600);
            table.AddAttribute(25, "TableColumns", (RenderFragment<verinfos>)(context => columns =>
            {
                columns.OpenComponent<TableColumn<verinfos, string>>(26);
                columns.AddAttribute(27, "Text", "序号");
                columns.AddAttribute(28, "Width", (int?)60);
                columns.AddAttribute(29, "Align", (Alignment?)Alignment.Center);
                // This column binds max_ver only to satisfy the column's field parameters; its
                // Template below replaces the cell content with a row number.
                columns.AddAttribute(30, "Field", context.max_ver);
                columns.AddAttribute(31, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.max_ver = value)));
                columns.AddAttribute(32, "FieldExpression", (Expression<Func<string>>)(() => context.max_ver));
                columns.AddAttribute(33, "Template", (RenderFragment<TableColumnContext<verinfos, string>>)(item => cell =>
                {
                    // IndexOf searches TableData linearly for each cell, so the third row shows 2
                    // + 1 = 3. The total cost grows with the square of the row count.
                    cell.AddContent(34, TableData.IndexOf(item.Row) + 1);
                }));
                columns.CloseComponent();
                columns.AddMarkupContent(35, "\r\n                    ");

                columns.OpenComponent<TableColumn<verinfos, string>>(36);
                columns.AddAttribute(37, "Text", "版本号");
                columns.AddAttribute(38, "Width", (int?)200);
                columns.AddAttribute(39, "Field", context.max_ver);
                columns.AddAttribute(40, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.max_ver = value)));
                columns.AddAttribute(41, "FieldExpression", (Expression<Func<string>>)(() => context.max_ver));
                columns.CloseComponent();
                columns.AddMarkupContent(42, "\r\n                    ");

                columns.OpenComponent<TableColumn<verinfos, string>>(43);
                columns.AddAttribute(44, "Text", "创建时间");
                columns.AddAttribute(45, "Width", (int?)200);
                columns.AddAttribute(46, "Field", context.crte_time);
                columns.AddAttribute(47, "FieldChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => context.crte_time = value)));
                columns.AddAttribute(48, "FieldExpression", (Expression<Func<string>>)(() => context.crte_time));
                columns.CloseComponent();
            }));
            table.CloseComponent();
            // The overlay is emitted after the table in the same fragment, and only while Loading
            // is true.
            if (Loading)
            {
                table.AddMarkupContent(49, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }));
        builder.AddAttribute(50, "PaginationContent", (RenderFragment)(_ => { }));
        builder.CloseComponent();
    }

    /// <summary>
    /// 查询按钮点击事件
    /// </summary>
    private async Task OnSearchClick()
    {
        Loading = true;
        // Re-renders before the long call so the button and overlay show the loading state while
        // the query runs.
        await InvokeAsync(StateHasChanged);
        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "1324";
            para.Input.sign_no = CurrentUser.SignNo;
            // VersionQuery is synchronous and takes para by ref; Task.Run keeps it off the render
            // thread. The lambda captures the local, so results written through the ref are
            // visible afterwards.
            await Task.Run(() =>
            {
                Si.VersionQuery(ref para);
            });


            // A non-empty Error means failure. The return skips the table update, so the previous
            // rows stay, but finally still clears Loading.
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error($"查询失败: {para.Output.Error}");
                return;
            }

            // The cast throws if listObject is not a List<dynamic>; the catch below reports that.
            // A null list yields an empty table.
            var outputList = (List<dynamic>)para.Output.listObject;
            if (outputList != null)
            {
                // Serializing and deserializing maps the dynamic items onto verinfos by property
                // name. A null result becomes an empty list.
                var jsonString = JsonConvert.SerializeObject(outputList);
                TableData = JsonConvert.DeserializeObject<List<verinfos>>(jsonString) ?? new List<verinfos>();
            }
            else
            {
                TableData = new List<verinfos>();
            }
        }
        catch (Exception ex)
        {
            // Any failure, including cast or JSON errors, is shown as a message and leaves
            // TableData unchanged.
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            // Runs after success, early return or exception alike, so the button never stays stuck
            // in loading.
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
