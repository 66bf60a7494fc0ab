/*
 * Shows an editable list of import field mappings (display name, property name, required flag,
 * no-duplicates flag) that lives only in the component's memory. The page is built by hand with
 * RenderTreeBuilder: BuildRenderTree fills the list layout's search, button, table and pagination
 * slots from separate render methods and adds an edit modal beside it. Every view change goes
 * through ApplyFilter, which rebuilds FilteredData from TableData using vKeyword and then
 * refreshes the pager count. Add and edit work on a detached EditModel that OnSaveClick validates
 * and copies into TableData; delete asks for confirmation first. Each of these changes ends by
 * calling ApplyFilter so the table and pager stay in step with TableData.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Common
{
    [Route("/common/data-import-config")]
    public class DataImportConfigList : ComponentBase
    {
        /// <summary>
        /// Used for the save warning, the delete confirmation and the delete success message.
        /// </summary>
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// Master list of rows; it starts empty and only OnSaveClick (add or edit) and
        /// OnDeleteClick change it.
        /// </summary>
        private List<ImportDataOption> TableData = new();
        /// <summary>
        /// What the table shows; ApplyFilter replaces it with a new list each time, and the
        /// row-number column reads positions from it.
        /// </summary>
        private List<ImportDataOption> FilteredData = new();
        /// <summary>
        /// Bound both ways with the table; the table's SelectedRowsChanged callback replaces this
        /// list.
        /// </summary>
        private List<ImportDataOption> SelectedRows = new();
        /// <summary>
        /// ApplyFilter sets only TotalCount. PageIndex and PageSize go to the pagination bar and
        /// come back from it, but FilteredData is not cut into pages here.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
        /// <summary>
        /// Set by the layout's selection-mode callback and passed to the table as IsMultipleSelect.
        /// </summary>
        private bool vMultiSelect;
        /// <summary>
        /// Bound to the search box; typing only updates this field, and rows are filtered when
        /// Query or Reset runs ApplyFilter.
        /// </summary>
        private string vKeyword = "";
        private BootstrapBlazor.Components.Table<ImportDataOption>? dgvList;
        private bool Loading;

        /// <summary>
        /// Shows or hides the modal. Save clears it only after validation passes, and Cancel clears
        /// it directly.
        /// </summary>
        private bool EditVisible;
        /// <summary>
        /// Chooses the modal title and the branch OnSaveClick takes: append a new row, or write
        /// back to EditingItem.
        /// </summary>
        private bool IsAdd;
        /// <summary>
        /// The actual row object being edited, not a copy. It stays null until the first edit,
        /// which is why OnSaveClick checks it.
        /// </summary>
        private ImportDataOption EditingItem;
        /// <summary>
        /// Detached copy bound to the form, so typing in the modal leaves the table row unchanged
        /// until save; Cancel just drops it.
        /// </summary>
        private ImportDataOption EditModel = new();

        /// <summary>
        /// Sequence numbers must stay fixed for each call site so the renderer's diff can match
        /// frames between renders. Computing or reusing them would make Blazor treat frames as new
        /// and rebuild components.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">数据导入配置</div>");
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(6, "SearchContent", (RenderFragment)RenderSearchContent);
                frame.AddAttribute(26, "ButtonContent", (RenderFragment)RenderButtonContent);
                frame.AddAttribute(36, "TableContent", (RenderFragment)RenderTableContent);
                frame.AddAttribute(123, "PaginationContent", (RenderFragment)RenderPaginationContent);
                frame.CloseComponent();
            }));
            builder.CloseComponent();

            // The modal sits outside the frame and is always in the tree; only its Visible value
            // changes.
            builder.OpenComponent<AntDesign.Modal>(132);
            builder.AddAttribute(133, "Visible", EditVisible);
            builder.AddAttribute(134, "Title", IsAdd ? "新增配置项" : "编辑配置项");
            builder.AddAttribute(135, "Width", (OneOf.OneOf<string, double>)500d);
            // If validation fails, OnSaveClick returns before clearing EditVisible, so the modal
            // stays open with the user's input.
            builder.AddAttribute(136, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
            // Cancel only hides the modal. The leftover EditModel is harmless because OnAddClick
            // and OnEditClick both replace it before reopening.
            builder.AddAttribute(137, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditVisible = false));
            builder.AddAttribute(138, "ChildContent", (RenderFragment)RenderEditForm);
            builder.CloseComponent();
        }

        /// <summary>
        /// Fills the layout's search slot with a keyword box, a Query button and a Reset button.
        /// </summary>
        private void RenderSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");

            builder.OpenComponent<AntDesign.Input<string>>(9);
            builder.AddAttribute(10, "Placeholder", "请输入字段名称搜索");
            builder.AddAttribute(11, "Style", "width: 200px;");
            builder.AddAttribute(12, "Value", vKeyword);
            builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vKeyword = v));
            // ValueExpression goes with Value and ValueChanged, the usual Blazor two-way binding
            // trio, and tells the input which field it is bound to.
            builder.AddAttribute(14, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(16);
            builder.AddAttribute(17, "Type", "primary");
            builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(20, "查询")));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.Button>(22);
            builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(25, "重置")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Fills the button slot with a single Add button that opens the modal with an empty model.
        /// </summary>
        private void RenderButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "flex justify-start gap-2");
            builder.OpenComponent<AntDesign.Button>(29);
            builder.AddAttribute(30, "Type", "primary");
            builder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<AntDesign.Icon>(33);
                b.AddAttribute(34, "Type", "plus");
                b.CloseComponent();
                b.AddMarkupContent(35, "新增配置项");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The table's own pagination, toolbar, search and default buttons are off because the
        /// surrounding layout supplies those controls. Virtual scrolling uses the fixed 42px
        /// RowHeight to work out which rows to draw.
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<ImportDataOption>>(37);
            builder.AddAttribute(38, "Items", (IEnumerable<ImportDataOption>)FilteredData);
            builder.AddAttribute(39, "IsBordered", true);
            builder.AddAttribute(40, "ShowEmpty", true);
            builder.AddAttribute(41, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(42, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(43, "ShowToolbar", false);
            builder.AddAttribute(44, "ShowSearch", false);
            builder.AddAttribute(45, "ShowExtendButtons", false);
            builder.AddAttribute(46, "ShowDefaultButtons", false);
            builder.AddAttribute(47, "IsPagination", false);
            builder.AddAttribute(48, "ClickToSelect", true);
            builder.AddAttribute(49, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(50, "RowHeight", 42f);
            builder.AddAttribute(51, "SelectedRows", SelectedRows);
            builder.AddAttribute(52, "SelectedRowsChanged", EventCallback.Factory.Create<List<ImportDataOption>>(this, v => SelectedRows = v));
            builder.AddAttribute(53, "TableColumns", (RenderFragment<ImportDataOption>)RenderTableColumns);
            // Keeps a reference to the table instance in dgvList whenever it renders.
            builder.AddComponentReferenceCapture(121, r => dgvList = (BootstrapBlazor.Components.Table<ImportDataOption>)r);
            builder.CloseComponent();

            // The loading overlay is drawn after the table, inside the same slot.
            if (Loading)
            {
                builder.AddMarkupContent(122, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// The table calls this with a model instance to define its columns. Field and
        /// FieldExpression tell each column which property it binds and its value type, and
        /// Template, where given, replaces the default cell text.
        /// </summary>
        private RenderFragment RenderTableColumns(ImportDataOption context) => builder =>
        {
            // The row-number column binds EntityPropertyComment only to satisfy the column's
            // typing; its Template ignores that value.
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<ImportDataOption, string>>(54);
            builder.AddAttribute(55, "Text", "序号");
            builder.AddAttribute(56, "Width", (int?)60);
            builder.AddAttribute(57, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
            builder.AddAttribute(58, "Field", context.EntityPropertyComment);
            builder.AddAttribute(59, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.EntityPropertyComment = v));
            builder.AddAttribute(60, "FieldExpression", (Expression<Func<string>>)(() => context.EntityPropertyComment));
            builder.AddAttribute(61, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<ImportDataOption, string>>)(item => cell =>
            {
                // The number is the row's position in FilteredData plus one, so it follows the
                // filtered order. For example, with the keyword "Code" and two matches, they show
                // 1 and 2 whatever their positions in TableData. IndexOf compares with Equals and
                // scans the list for each cell.
                cell.AddContent(62, FilteredData.IndexOf(item.Row) + 1);
            }));
            builder.CloseComponent();

            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<ImportDataOption, string>>(64);
            builder.AddAttribute(65, "Text", "字段名(中文显示)");
            builder.AddAttribute(66, "Width", (int?)200);
            builder.AddAttribute(67, "Field", context.EntityPropertyComment);
            builder.AddAttribute(68, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.EntityPropertyComment = v));
            builder.AddAttribute(69, "FieldExpression", (Expression<Func<string>>)(() => context.EntityPropertyComment));
            builder.CloseComponent();

            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<ImportDataOption, string>>(71);
            builder.AddAttribute(72, "Text", "实体字段(属性名)");
            builder.AddAttribute(73, "Width", (int?)200);
            builder.AddAttribute(74, "Field", context.EntityPropertyName);
            builder.AddAttribute(75, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.EntityPropertyName = v));
            builder.AddAttribute(76, "FieldExpression", (Expression<Func<string>>)(() => context.EntityPropertyName));
            builder.CloseComponent();

            // Required rows get an "error"-coloured tag and the others a default tag; the unique
            // column below works the same way with "warning".
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<ImportDataOption, bool>>(78);
            builder.AddAttribute(79, "Text", "必须对照");
            builder.AddAttribute(80, "Width", (int?)100);
            builder.AddAttribute(81, "Field", context.IsRequest);
            builder.AddAttribute(82, "FieldChanged", EventCallback.Factory.Create<bool>(this, v => context.IsRequest = v));
            builder.AddAttribute(83, "FieldExpression", (Expression<Func<bool>>)(() => context.IsRequest));
            builder.AddAttribute(84, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<ImportDataOption, bool>>)(item => cell =>
            {
                cell.OpenComponent<AntDesign.Tag>(85);
                cell.AddAttribute(86, "Color", item.Row.IsRequest ? "error" : "default");
                cell.AddAttribute(87, "ChildContent", (RenderFragment)(t => t.AddContent(88, item.Row.IsRequest ? "必填" : "可选")));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<ImportDataOption, bool>>(90);
            builder.AddAttribute(91, "Text", "不允许重复");
            builder.AddAttribute(92, "Width", (int?)100);
            builder.AddAttribute(93, "Field", context.IsUnique);
            builder.AddAttribute(94, "FieldChanged", EventCallback.Factory.Create<bool>(this, v => context.IsUnique = v));
            builder.AddAttribute(95, "FieldExpression", (Expression<Func<bool>>)(() => context.IsUnique));
            builder.AddAttribute(96, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<ImportDataOption, bool>>)(item => cell =>
            {
                cell.OpenComponent<AntDesign.Tag>(97);
                cell.AddAttribute(98, "Color", item.Row.IsUnique ? "warning" : "default");
                cell.AddAttribute(99, "ChildContent", (RenderFragment)(t => t.AddContent(100, item.Row.IsUnique ? "唯一" : "否")));
                cell.CloseComponent();
            }));
            builder.CloseComponent();

            // Pinned by Fixed. Its Field binding only satisfies the column type, and the Template
            // draws edit and delete links instead of a value.
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<ImportDataOption, string>>(102);
            builder.AddAttribute(103, "Text", "操作");
            builder.AddAttribute(104, "Width", (int?)120);
            builder.AddAttribute(105, "Fixed", true);
            builder.AddAttribute(106, "Field", context.EntityPropertyComment);
            builder.AddAttribute(107, "FieldChanged", EventCallback.Factory.Create<string>(this, v => context.EntityPropertyComment = v));
            builder.AddAttribute(108, "FieldExpression", (Expression<Func<string>>)(() => context.EntityPropertyComment));
            builder.AddAttribute(109, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<ImportDataOption, string>>)(item => cell =>
            {
                cell.OpenElement(110, "div");
                cell.AddAttribute(111, "class", "action-btns");
                cell.OpenElement(112, "a");
                cell.AddAttribute(113, "class", "btn-action-edit");
                // Each lambda captures item.Row, so every link acts on the row it is drawn in.
                cell.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                cell.AddMarkupContent(115, "编辑");
                cell.CloseElement();
                cell.OpenElement(117, "a");
                cell.AddAttribute(118, "class", "btn-action-delete");
                cell.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                cell.AddMarkupContent(120, "删除");
                cell.CloseElement();
                cell.CloseElement();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Total is TotalCount from the last ApplyFilter, cast to int. A page change calls
        /// BindingDataSource, which runs the filter again.
        /// </summary>
        private void RenderPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(124);
            builder.AddAttribute(125, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(126, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(127, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(128, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            builder.AddAttribute(129, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(130, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        /// <summary>
        /// The Form gets EditModel as its Model, but each input binds straight to EditModel's
        /// fields rather than to the form context. The label and wrapper spans of 8 and 16 fill
        /// AntDesign's 24-column grid row.
        /// </summary>
        private void RenderEditForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AntDesign.Form<ImportDataOption>>(139);
            builder.AddAttribute(140, "Model", EditModel);
            builder.AddAttribute(141, "LabelColSpan", (OneOf.OneOf<string, int>)8);
            builder.AddAttribute(142, "WrapperColSpan", (OneOf.OneOf<string, int>)16);
            builder.AddAttribute(143, "ChildContent", (RenderFragment<ImportDataOption>)(context => form =>
            {
                form.OpenComponent<AntDesign.FormItem>(144);
                form.AddAttribute(145, "Label", "字段名(中文)");
                form.AddAttribute(146, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<AntDesign.Input<string>>(147);
                    item.AddAttribute(148, "Value", EditModel.EntityPropertyComment);
                    item.AddAttribute(149, "ValueChanged", EventCallback.Factory.Create<string>(this, v => EditModel.EntityPropertyComment = v));
                    item.AddAttribute(150, "ValueExpression", (Expression<Func<string>>)(() => EditModel.EntityPropertyComment));
                    item.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<AntDesign.FormItem>(152);
                form.AddAttribute(153, "Label", "实体属性名");
                form.AddAttribute(154, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<AntDesign.Input<string>>(155);
                    item.AddAttribute(156, "Value", EditModel.EntityPropertyName);
                    item.AddAttribute(157, "ValueChanged", EventCallback.Factory.Create<string>(this, v => EditModel.EntityPropertyName = v));
                    item.AddAttribute(158, "ValueExpression", (Expression<Func<string>>)(() => EditModel.EntityPropertyName));
                    item.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<AntDesign.FormItem>(160);
                form.AddAttribute(161, "Label", "必须对照");
                form.AddAttribute(162, "ChildContent", (RenderFragment)(item =>
                {
                    // The switches have no expression parameter, so only Checked and
                    // CheckedChanged keep EditModel in step.
                    item.OpenComponent<AntDesign.Switch>(163);
                    item.AddAttribute(164, "Checked", EditModel.IsRequest);
                    item.AddAttribute(165, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => EditModel.IsRequest = v));
                    item.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<AntDesign.FormItem>(167);
                form.AddAttribute(168, "Label", "不允许重复");
                form.AddAttribute(169, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<AntDesign.Switch>(170);
                    item.AddAttribute(171, "Checked", EditModel.IsUnique);
                    item.AddAttribute(172, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => EditModel.IsUnique = v));
                    item.CloseComponent();
                }));
                form.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// On first load TableData is empty, so the table starts empty with a TotalCount of 0.
        /// </summary>
        protected override void OnInitialized()
        {
            BindingDataSource();
        }

        /// <summary>
        /// Going back to page 1 keeps a smaller result from being shown at a page number beyond its
        /// size.
        /// </summary>
        private void OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            ApplyFilter();
        }

        /// <summary>
        /// Clearing the keyword before filtering makes ApplyFilter take the branch that copies
        /// every row.
        /// </summary>
        private void OnResetClick()
        {
            vKeyword = "";
            vPagerInfo.PageIndex = 1;
            ApplyFilter();
        }

        /// <summary>
        /// Page changes go through here, and it simply runs the filter again.
        /// </summary>
        private void BindingDataSource()
        {
            ApplyFilter();
        }

        /// <summary>
        /// A null, empty or all-whitespace keyword copies all of TableData. Otherwise a row matches
        /// if its comment or property name contains the keyword, with nulls treated as "".
        /// string.Contains is ordinal and case-sensitive, and the keyword is not trimmed: "Code"
        /// matches "ProductCode" but not "productcode", and " Code" needs a leading space in the
        /// text.
        /// </summary>
        private void ApplyFilter()
        {
            if (string.IsNullOrWhiteSpace(vKeyword))
            {
                FilteredData = TableData.ToList();
            }
            else
            {
                FilteredData = TableData.Where(x =>
                    (x.EntityPropertyComment ?? "").Contains(vKeyword) ||
                    (x.EntityPropertyName ?? "").Contains(vKeyword)).ToList();
            }
            // The pager total follows the filtered count, not the size of TableData.
            vPagerInfo.TotalCount = FilteredData.Count;
            // Requests a re-render so the table and the pagination bar pick up the new list and
            // count.
            StateHasChanged();
        }

        /// <summary>
        /// A fresh model keeps values from an earlier edit out of the add form. EditingItem is left
        /// as it was but is ignored while IsAdd is true.
        /// </summary>
        private void OnAddClick()
        {
            IsAdd = true;
            EditModel = new ImportDataOption();
            EditVisible = true;
        }

        /// <summary>
        /// Keeps the row reference for the write-back and copies its four fields into a new model.
        /// Edits in the modal therefore stay separate until save, and Cancel discards them.
        /// </summary>
        private void OnEditClick(ImportDataOption item)
        {
            IsAdd = false;
            EditingItem = item;
            EditModel = new ImportDataOption
            {
                EntityPropertyComment = item.EntityPropertyComment,
                EntityPropertyName = item.EntityPropertyName,
                IsRequest = item.IsRequest,
                IsUnique = item.IsUnique
            };
            EditVisible = true;
        }

        private async Task OnSaveClick()
        {
            // Both names must contain non-whitespace text. The flags are not checked, since false
            // is a valid value for each.
            if (string.IsNullOrWhiteSpace(EditModel.EntityPropertyComment) || string.IsNullOrWhiteSpace(EditModel.EntityPropertyName))
            { await Message.Warning("字段名和属性名不能为空"); return; }

            if (IsAdd)
            {
                // A new object is added instead of EditModel itself, so the list row and the form
                // model never share an instance.
                TableData.Add(new ImportDataOption
                {
                    EntityPropertyComment = EditModel.EntityPropertyComment,
                    EntityPropertyName = EditModel.EntityPropertyName,
                    IsRequest = EditModel.IsRequest,
                    IsUnique = EditModel.IsUnique
                });
            }
            else if (EditingItem != null)
            {
                // The fields are written into the same object held by TableData and FilteredData,
                // so the row updates in place without a list lookup.
                EditingItem.EntityPropertyComment = EditModel.EntityPropertyComment;
                EditingItem.EntityPropertyName = EditModel.EntityPropertyName;
                EditingItem.IsRequest = EditModel.IsRequest;
                EditingItem.IsUnique = EditModel.IsUnique;
            }
            // The filter runs again after saving, so an edited row that no longer matches the
            // keyword drops out of the view and a new row appears only if it matches.
            EditVisible = false;
            ApplyFilter();
        }

        /// <summary>
        /// The row is removed only when the confirmation returns true. List.Remove finds it by
        /// Equals, and FilteredData is then rebuilt so the table and count match before the success
        /// message shows.
        /// </summary>
        private async Task OnDeleteClick(ImportDataOption item)
        {
            if (await Message.ConfirmDeleteAsync($"确定删除「{item.EntityPropertyComment}」？", "确认删除"))
            { TableData.Remove(item); ApplyFilter(); await Message.Success("已删除"); }
        }

        /// <summary>
        /// The print callback finishes at once without doing anything.
        /// </summary>
        private Task OnPrint() => Task.CompletedTask;
    }
}
