/*
 * Renders a drug search page as a Blazor component built by hand with RenderTreeBuilder, and lets
 * the user pick one drug to carry into the goods edit page. The search box, drug-type radio group,
 * table, selection buttons and pager are filled in as named fragments of a shared list layout.
 * Search and pager events both call BindingDataSource, which fills tableData and an estimated
 * TotalCount from NhsaService. Confirming or double-clicking a row reads the first entry of
 * SelectedRows and navigates away with that row's DrugStdCode in the query string.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Pages.Management.Goods;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    /// <summary>
    /// The page is served at this URL. The cancel and confirm actions leave it for sibling pages
    /// under /management/goods.
    /// </summary>
    [Route("/management/goods/load-drug")]
    public class GoodsLoadDrug : ComponentBase
    {
        /// <summary>
        /// Shows the success and error notices. Both calls are awaited before the code goes on.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }

        // 查询条件
        private string vKeyword = "";
        /// <summary>
        /// Sent to the search as its medcode argument, together with the keyword and the paging
        /// values.
        /// </summary>
        private string vDrugType = "X"; // X=西药, Z=中成药

        // 分页信息
        private PagerInfo vPagerInfo = new PagerInfo
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        // 数据列表
        private List<DrugInfoDto> tableData = new();
        /// <summary>
        /// Bound two-way to the table, and the table's change callback replaces the whole list.
        /// Each render reads it to decide whether the confirm button is enabled.
        /// </summary>
        private List<DrugInfoDto> SelectedRows = new();

        // 多选模式
        private bool vMultiSelect = false;

        // 加载状态
        private bool loading = false;

        #region 页面布局
        /// <summary>
        /// FrameContainer wraps ListPageLayout, and each layout slot gets one of the methods below
        /// as a RenderFragment. Each fragment writes into its own builder, so its sequence numbers
        /// only need to stay fixed within that method. Callbacks are created with this as the
        /// receiver, so ComponentBase re-renders after they run.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">商品加载-药品</div>");
                frame.OpenComponent<ListPageLayout>(3);
                // The layout reports the single/multi-select switch here. The new value reaches
                // the table as IsMultipleSelect on the next render.
                frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, new Func<Task>(OnPrint)));
                frame.AddAttribute(6, "SearchContent", (RenderFragment)RenderSearchContent);
                frame.AddAttribute(37, "ButtonContent", (RenderFragment)RenderButtonContent);
                frame.AddAttribute(54, "TableContent", (RenderFragment)RenderTableContent);
                frame.AddAttribute(159, "PaginationContent", (RenderFragment)RenderPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds the keyword input and drug-type radios two-way to vKeyword and vDrugType. Typing
        /// or switching type only updates the fields; a query runs only through the search button.
        /// </summary>
        private void RenderSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");

            builder.OpenComponent<AntDesign.Input<string>>(9);
            builder.AddAttribute(10, "Placeholder", "请输入药品名称/批准文号/生产企业");
            builder.AddAttribute(11, "Style", "flex: 1; min-width: 200px;");
            builder.AddAttribute(12, "Value", vKeyword);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            // ValueExpression is passed alongside Value and ValueChanged, as Blazor's two-way
            // binding convention expects for bound input components.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.RadioGroup<string>>(16);
            builder.AddAttribute(17, "Direction", "vertical");
            builder.AddAttribute(18, "Value", vDrugType);
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vDrugType = v));
            builder.AddAttribute(20, "ValueExpression", (Expression<Func<string>>)(() => vDrugType));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(group =>
            {
                group.OpenComponent<AntDesign.Radio<string>>(22);
                group.AddAttribute(23, "Value", "X");
                group.AddAttribute(24, "ChildContent", (RenderFragment)(radio => radio.AddContent(25, "西药")));
                group.CloseComponent();

                group.OpenComponent<AntDesign.Radio<string>>(27);
                group.AddAttribute(28, "Value", "Z");
                group.AddAttribute(29, "ChildContent", (RenderFragment)(radio => radio.AddContent(30, "中成药")));
                group.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(32);
            builder.AddAttribute(33, "Type", "primary");
            // A search always starts again at page 1 (see OnSearchClick).
            builder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(button => button.AddContent(36, "查询")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Holds the confirm and cancel buttons. Confirm stays disabled until the table has
        /// reported at least one selected row.
        /// </summary>
        private void RenderButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "flex justify-start gap-2");

            builder.OpenComponent<AntDesign.Button>(40);
            builder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSelectClick));
            builder.AddAttribute(42, "Disabled", !SelectedRows.Any());
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<AntDesign.Icon>(44);
                button.AddAttribute(45, "Type", "check");
                button.CloseComponent();
                button.AddContent(46, "确认选择");
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(48);
            builder.AddAttribute(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<AntDesign.Icon>(51);
                button.AddAttribute(52, "Type", "close");
                button.CloseComponent();
                button.AddContent(53, "取消");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Paging is done by the separate pager, so the table's own pagination is off. The table
        /// shows only the current tableData in a 600 px virtual-scroll area. Clicking a row selects
        /// it, and double-clicking goes straight to the confirm path.
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Table<DrugInfoDto>>(55);
            builder.AddAttribute(56, "Items", (IEnumerable<DrugInfoDto>)tableData);
            builder.AddAttribute(57, "IsBordered", true);
            builder.AddAttribute(58, "ShowEmpty", true);
            builder.AddAttribute(59, "EmptyText", "请输入查询条件搜索药品信息");
            builder.AddAttribute(60, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(61, "ShowToolbar", false);
            builder.AddAttribute(62, "ShowSearch", false);
            builder.AddAttribute(63, "ShowExtendButtons", false);
            builder.AddAttribute(64, "ShowDefaultButtons", false);
            builder.AddAttribute(65, "IsPagination", false);
            builder.AddAttribute(66, "ClickToSelect", true);
            builder.AddAttribute(67, "IsDoubleClickToEdit", "false");
            builder.AddAttribute(68, "OnDoubleClickRowCallback", new Func<DrugInfoDto, Task>(OnRowDoubleClick));
            builder.AddAttribute(69, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(70, "Height", (int?)600);
            builder.AddAttribute(71, "SelectedRows", SelectedRows);
            builder.AddAttribute(72, "SelectedRowsChanged", EventCallback.Factory.Create<List<DrugInfoDto>>(this, v => SelectedRows = v));
            // The table calls this with a row model, and RenderColumns binds every column to that
            // object's properties.
            builder.AddAttribute(73, "TableColumns", (RenderFragment<DrugInfoDto>)(context => columns => RenderColumns(columns, context)));
            builder.CloseComponent();

            // The overlay is drawn after the table, and only while BindingDataSource has loading
            // set to true.
            if (loading)
            {
                builder.AddMarkupContent(158, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Declares the eleven columns in display order. Nine columns show their bound field as
        /// text. The first and the listing-status columns replace the text with a custom template.
        /// </summary>
        private void RenderColumns(RenderTreeBuilder builder, DrugInfoDto context)
        {
            // 序号按当前页计算
            RenderColumn(builder, 74, "序号", 60, context.DrugStdCode, v => context.DrugStdCode = v, () => context.DrugStdCode,
                item => cell => cell.AddContent(0, tableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize),
                Alignment.Center);
            RenderColumn(builder, 84, "产品名称", 200, context.RegName, v => context.RegName = v, () => context.RegName);
            RenderColumn(builder, 91, "通用名称", 150, context.DrugGenname, v => context.DrugGenname = v, () => context.DrugGenname);
            RenderColumn(builder, 98, "规格", 120, context.DrugSpec, v => context.DrugSpec = v, () => context.DrugSpec);
            RenderColumn(builder, 105, "剂型", 80, context.DrugDosform, v => context.DrugDosform = v, () => context.DrugDosform);
            RenderColumn(builder, 112, "生产企业", 150, context.ProdentpName, v => context.ProdentpName = v, () => context.ProdentpName);
            RenderColumn(builder, 119, "批准文号", 140, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno);
            RenderColumn(builder, 126, "上市状态", 80, context.MktStas, v => context.MktStas = v, () => context.MktStas,
                item => cell =>
                {
                    cell.OpenComponent<AntDesign.Tag>(0);
                    // Only an exact match with the listed-status string shows green. Any other
                    // value, including an empty one, shows red.
                    cell.AddAttribute(1, "Color", item.Row.MktStas == "上市" ? "green" : "red");
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(3, item.Row.MktStas)));
                    cell.CloseComponent();
                });
            RenderColumn(builder, 138, "包装数量", 80, context.MinPacCnt, v => context.MinPacCnt = v, () => context.MinPacCnt);
            RenderColumn(builder, 145, "包装单位", 80, context.MinPacunt, v => context.MinPacunt = v, () => context.MinPacunt);
            RenderColumn(builder, 152, "医保代码", 120, context.MedListCodg, v => context.MedListCodg = v, () => context.MedListCodg);
        }

        /// <summary>
        /// Wraps each column in its own region so the fixed inner sequence numbers 0 to 7 can
        /// repeat across columns. The outer sequence keeps each column distinct. Align and Template
        /// are added only when given, which a region allows without shifting the other attributes.
        /// </summary>
        private void RenderColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            TType value, Action<TType> setValue, Expression<Func<TType>> valueExpression,
            RenderFragment<TableColumnContext<DrugInfoDto, TType>> template = null, Alignment? align = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TableColumn<DrugInfoDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            builder.AddAttribute(4, "Field", value);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(6, "FieldExpression", valueExpression);
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Passes the page state into ListPagePagination and writes the page index and size back
        /// through the Changed callbacks. OnPageChanged reloads from vPagerInfo, so it loads the
        /// new page only if those callbacks have already updated the values.
        /// </summary>
        private void RenderPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(160);
            builder.AddAttribute(161, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(162, "OnPageChanged", EventCallback.Factory.Create(this, new Func<Task>(OnPageChanged)));
            builder.AddAttribute(163, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(164, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            builder.AddAttribute(165, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(166, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }
        #endregion

        #region 搜索事件
        /// <summary>
        /// Setting page 1 before loading keeps a new keyword from being queried at whatever page
        /// the previous search had reached.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private async Task OnPageChanged()
        {
            await BindingDataSource();
        }

        /// <summary>
        /// Shared loader for search and paging; it replaces tableData and TotalCount as a unit. A
        /// blank or whitespace keyword clears both without calling the service or showing the
        /// overlay.
        /// </summary>
        private async Task BindingDataSource()
        {
            if (string.IsNullOrWhiteSpace(vKeyword))
            {
                tableData = new List<DrugInfoDto>();
                vPagerInfo.TotalCount = 0;
                return;
            }

            loading = true;
            // The overlay is rendered now, before the await below, so it shows while the query
            // runs.
            await InvokeAsync(StateHasChanged);
            try
            {
                var result = await NhsaService.SearchYaoPinAsync(vKeyword, vDrugType,
                    vPagerInfo.PageSize, vPagerInfo.PageIndex);

                if (result != null)
                {
                    tableData = result;
                    // The real total is not returned, so an estimate keeps the pager able to move
                    // forward. For example, page 1 with size 20 and any hits gives 1 * 20 + 10 =
                    // 30; no hits gives 0.
                    vPagerInfo.TotalCount = result.Count > 0 ? (vPagerInfo.PageIndex * vPagerInfo.PageSize) + 10 : 0;
                }
                else
                {
                    tableData = new List<DrugInfoDto>();
                    vPagerInfo.TotalCount = 0;
                }
            }
            catch (Exception ex)
            {
                // The error is shown and the table emptied. TotalCount keeps the value from the
                // previous load.
                await Message.Error($"查询失败: {ex.Message}");
                tableData = new List<DrugInfoDto>();
            }
            finally
            {
                // The re-render that ComponentBase performs after the event handler completes
                // shows the new rows and removes the overlay.
                loading = false;
            }
        }
        #endregion

        #region 双击事件
        /// <summary>
        /// Replaces any selection with just the double-clicked row and then runs the confirm logic.
        /// A double-click therefore acts like select-then-confirm, even in multi-select mode.
        /// </summary>
        private Task OnRowDoubleClick(DrugInfoDto item)
        {
            // 双击确认选择当前行
            SelectedRows = new() { item };
            OnSelectClick();
            return Task.CompletedTask;
        }
        #endregion

        #region 确认选择
        /// <summary>
        /// Uses only the first selected row, even when several are selected. With nothing selected,
        /// it does nothing.
        /// </summary>
        private async Task OnSelectClick()
        {
            var selected = SelectedRows.FirstOrDefault();
            if (selected != null)
            {
                await Message.Success($"已选择药品: {selected.RegName}");
                // 跳转到编辑页面并传递药品信息
                Navigation.NavigateTo($"/management/goods/edit?loadFromNhsa=true&drugStdCode={selected.DrugStdCode}", false, false);
            }
        }

        private void OnCancelClick()
        {
            // Returns to the goods list without a forced reload. The search state is not kept.
            Navigation.NavigateTo("/management/goods", false, false);
        }
        #endregion

        #region 打印
        /// <summary>
        /// Gives the layout's print action a completed task. The page has no other print behaviour.
        /// </summary>
        private Task OnPrint()
        {
            return Task.CompletedTask;
        }
        #endregion

        #region DTO
        /// <summary>
        /// The row model for the table and the search. Strings default to empty and MinPacCnt
        /// defaults to 0, so a row built without some fields still has values to bind and display.
        /// </summary>
        public class DrugInfoDto
        {
            public string DrugStdCode { get; set; } = "";
            public string RegName { get; set; } = "";
            public string DrugGenname { get; set; } = "";
            public string DrugSpec { get; set; } = "";
            public string DrugDosform { get; set; } = "";
            public string ProdentpName { get; set; } = "";
            public string Aprvno { get; set; } = "";
            public string MktStas { get; set; } = "";
            public int MinPacCnt { get; set; } = 0;
            public string MinPacunt { get; set; } = "";
            public string MedListCodg { get; set; } = "";
        }
        #endregion

        /// <summary>
        /// Resolves after a 500 ms delay with rows from a fixed list of five drugs. It keeps a row
        /// when RegName, Aprvno or ProdentpName contains the keyword, using ordinal, case-sensitive
        /// matching. The same filtered list is returned whatever the type and paging arguments are.
        /// </summary>
        public static class NhsaService
        {
            public static async Task<List<GoodsLoadDrug.DrugInfoDto>> SearchYaoPinAsync(
                string keyword, string medcode, int pageSize, int pageNo)
            {
                await Task.Delay(500);
                return new List<GoodsLoadDrug.DrugInfoDto>
                {
                    new GoodsLoadDrug.DrugInfoDto { DrugStdCode = "H12345678", RegName = "阿莫西林胶囊", DrugGenname = "阿莫西林", DrugSpec = "0.5g*24粒", DrugDosform = "胶囊剂", ProdentpName = "某某制药有限公司", Aprvno = "国药准字H12345678", MktStas = "上市", MinPacCnt = 24, MinPacunt = "盒", MedListCodg = "XP123A" },
                    new GoodsLoadDrug.DrugInfoDto { DrugStdCode = "Z23456789", RegName = "感冒灵颗粒", DrugGenname = "感冒灵", DrugSpec = "10g*9袋", DrugDosform = "颗粒剂", ProdentpName = "某某中药制药", Aprvno = "国药准字Z23456789", MktStas = "上市", MinPacCnt = 9, MinPacunt = "盒", MedListCodg = "ZC234B" },
                    new GoodsLoadDrug.DrugInfoDto { DrugStdCode = "H34567890", RegName = "布洛芬缓释胶囊", DrugGenname = "布洛芬", DrugSpec = "0.3g*20粒", DrugDosform = "胶囊剂", ProdentpName = "某某医药集团", Aprvno = "国药准字H34567890", MktStas = "上市", MinPacCnt = 20, MinPacunt = "盒", MedListCodg = "XP345C" },
                    new GoodsLoadDrug.DrugInfoDto { DrugStdCode = "H45678901", RegName = "头孢克肟分散片", DrugGenname = "头孢克肟", DrugSpec = "0.1g*6片", DrugDosform = "分散片", ProdentpName = "某某抗生素制药", Aprvno = "国药准字H45678901", MktStas = "上市", MinPacCnt = 6, MinPacunt = "盒", MedListCodg = "XP456D" },
                    new GoodsLoadDrug.DrugInfoDto { DrugStdCode = "Z56789012", RegName = "六味地黄丸", DrugGenname = "六味地黄丸", DrugSpec = "200丸/瓶", DrugDosform = "水蜜丸", ProdentpName = "某某中药厂", Aprvno = "国药准字Z56789012", MktStas = "上市", MinPacCnt = 1, MinPacunt = "瓶", MedListCodg = "ZC567E" },
                }.Where(m => m.RegName.Contains(keyword) || m.Aprvno.Contains(keyword) || m.ProdentpName.Contains(keyword)).ToList();
            }
        }
    }
}
