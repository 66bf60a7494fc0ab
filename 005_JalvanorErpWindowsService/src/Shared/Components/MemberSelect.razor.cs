/*
 * Provides a member picker that shows the chosen member as read-only "code - name" text and lets
 * the user pick another one from a paged, keyword-searchable table in a modal. The chosen member's
 * Id goes out through Value and ValueChanged. When a parent passes a new Value in,
 * OnParametersSetAsync looks the member up to rebuild the text. loadedValue records which Value
 * the text belongs to, so the confirm and clear handlers set it along with Value and the parent's
 * echo of that value does not trigger a second lookup. Opening the modal, searching and paging all
 * go through LoadData, which fills tableData and total from MemberDal.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 会员选择组件
/// 支持：姓名、快捷码、卡号、手机号搜索
/// </summary>
public class MemberSelect : ComponentBase
{
    #region 注入服务

    /// <summary>
    /// Creates the query parameter object in LoadData before the keyword and paging are filled in.
    /// </summary>
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    /// <summary>
    /// Shows the load error and the empty-selection warning.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private MemberDal MemberDal { get; set; } = null!;

    #endregion

    #region 參數

    /// <summary>
    /// Id of the chosen member. hasValue and LoadDisplayText treat both null and Guid.Empty as no
    /// selection.
    /// </summary>
    [Parameter] public Guid? Value { get; set; }
    [Parameter] public EventCallback<Guid?> ValueChanged { get; set; }
    [Parameter] public string? Title { get; set; } = "选择会员";
    [Parameter] public bool AllowClear { get; set; } = true;

    #endregion

    #region 狀態

    /// <summary>
    /// Whether the modal is shown. OpenModal sets it, and cancel, close and confirm clear it.
    /// </summary>
    private bool visible;
    private string searchKeyword = "";
    /// <summary>
    /// Current page of search results. It is replaced only when a query returns a non-null result.
    /// </summary>
    private List<MemberDto> tableData = new();
    private bool loading;
    /// <summary>
    /// Page number sent as PageIndex. It is reset to 1 on every opening and every search.
    /// </summary>
    private int page = 1;
    private int pageSize = 10;
    /// <summary>
    /// Row count reported by the last query. It is shown as the total and passed to the pager.
    /// </summary>
    private int total = 0;
    /// <summary>
    /// Rows picked in the table. Confirm uses only the first one.
    /// </summary>
    private List<MemberDto> selectedRows = new();
    private string displayText = "";
    /// <summary>
    /// The Value that displayText was last built for. OnParametersSetAsync compares against it to
    /// skip repeat lookups.
    /// </summary>
    private Guid? loadedValue;
    /// <summary>
    /// Guid.Empty counts as no value, so the clear button stays hidden for it.
    /// </summary>
    private bool hasValue => Value.HasValue && Value.Value != Guid.Empty;

    #endregion

    #region 界面

    /// <summary>
    /// Builds the read-only text box, the select button, an optional clear button and the modal,
    /// all inside one wrapper div.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "member-select");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex gap-2");

        builder.OpenComponent<Input<string>>(4);
        builder.AddAttribute(5, "ReadOnly", true);
        builder.AddAttribute(6, "Placeholder", "请选择会员...");
        builder.AddAttribute(7, "Style", "flex: 1;");
        // The box only displays displayText. The text changes through the lookup, confirm and
        // clear handlers, and the ValueChanged/ValueExpression pair just keeps the binding in
        // step.
        builder.AddAttribute(8, "Value", displayText);
        builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { displayText = value; }));
        builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => displayText));
        builder.CloseComponent();

        builder.OpenComponent<Button>(12);
        builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenModal));
        builder.AddAttribute(14, "Type", "primary");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(16, "选择")));
        builder.CloseComponent();

        // The clear button appears only when clearing is allowed and a non-empty Id is set.
        if (AllowClear && hasValue)
        {
            builder.OpenComponent<Button>(17);
            builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearValue));
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(20, "清除")));
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.OpenComponent<Modal>(22);
        builder.AddAttribute(23, "Visible", visible);
        builder.AddAttribute(24, "Title", Title);
        builder.AddAttribute(25, "Width", (OneOf<string, double>)900d);
        // No footer is passed. Confirm, cancel and the pager are built inside BuildModalContent
        // instead.
        builder.AddAttribute(26, "Footer", (OneOf<string, RenderFragment>?)null);
        builder.AddAttribute(27, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => { visible = false; }));
        builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildModalContent);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the keyword box and search button, the result table, and a bottom bar holding the
    /// total, the confirm and cancel buttons and the pager.
    /// </summary>
    private void BuildModalContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "p-4");

        // 搜索栏
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "flex gap-2 mb-4");

        builder.OpenComponent<Input<string>>(33);
        builder.AddAttribute(34, "Placeholder", "请输入姓名/卡号/快捷码/手机号搜索");
        builder.AddAttribute(35, "Style", "flex: 1;");
        builder.AddAttribute(36, "Value", searchKeyword);
        // Typing only stores the keyword. Nothing is queried until the search button runs
        // SearchData.
        builder.AddAttribute(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { searchKeyword = value; }));
        builder.AddAttribute(38, "ValueExpression", (Expression<Func<string>>)(() => searchKeyword));
        builder.CloseComponent();

        builder.OpenComponent<Button>(40);
        builder.AddAttribute(41, "Type", "primary");
        builder.AddAttribute(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchData));
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(44, "查询")));
        builder.CloseComponent();

        builder.CloseElement();

        // 会员列表
        builder.OpenComponent<Table<MemberDto>>(46);
        builder.AddAttribute(47, "DataSource", (IEnumerable<MemberDto>)tableData);
        builder.AddAttribute(48, "Loading", loading);
        builder.AddAttribute(49, "SelectedRows", (IEnumerable<MemberDto>)selectedRows);
        builder.AddAttribute(50, "SelectedRowsChanged", EventCallback.Factory.Create<IEnumerable<MemberDto>>(this, OnSelectedRowChanged));
        builder.AddAttribute(52, "ScrollY", "400px");
        // BuildColumns builds the columns for each row from that row's MemberDto.
        builder.AddAttribute(53, "ChildContent", (RenderFragment<MemberDto>)(context => b => BuildColumns(b, context)));
        builder.CloseComponent();

        // 底部：合计、按钮、分页
        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "flex justify-between items-center mt-4");

        builder.OpenElement(105, "span");
        builder.AddMarkupContent(106, "共 ");
        builder.AddContent(107, total);
        builder.AddMarkupContent(108, " 条");
        builder.CloseElement();

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "flex gap-2");

        builder.OpenComponent<Button>(112);
        builder.AddAttribute(113, "Type", "primary");
        // Confirm stays disabled until a row is selected.
        builder.AddAttribute(114, "Disabled", selectedRows.Count == 0);
        builder.AddAttribute(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
        builder.AddAttribute(116, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(117, "确定")));
        builder.CloseComponent();

        builder.OpenComponent<Button>(119);
        builder.AddAttribute(120, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { visible = false; }));
        builder.AddAttribute(121, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(122, "取消")));
        builder.CloseComponent();

        builder.OpenComponent<Pagination>(124);
        builder.AddAttribute(125, "Current", page);
        builder.AddAttribute(126, "PageSize", pageSize);
        builder.AddAttribute(127, "Total", total);
        // Moving to another page keeps the current keyword and loads that page.
        builder.AddAttribute(128, "OnChange", EventCallback.Factory.Create<PaginationEventArgs>(this, async args =>
        {
            page = args.Page;
            await LoadData();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a radio-type selection column first, followed by one column per member field.
    /// </summary>
    private static void BuildColumns(RenderTreeBuilder builder, MemberDto context)
    {
        builder.OpenComponent<Selection>(54);
        builder.AddAttribute(55, "Type", "radio");
        builder.CloseComponent();

        builder.OpenComponent<Column<string>>(57);
        builder.AddAttribute(58, "Title", "会员编号");
        builder.AddAttribute(59, "Field", context.MemberCode);
        builder.AddAttribute(60, "Width", "100");
        builder.CloseComponent();

        builder.OpenComponent<Column<string>>(62);
        builder.AddAttribute(63, "Title", "姓名");
        builder.AddAttribute(64, "Field", context.MemberName);
        builder.AddAttribute(65, "Width", "100");
        builder.CloseComponent();

        builder.OpenComponent<Column<string>>(67);
        builder.AddAttribute(68, "Title", "快捷码");
        builder.AddAttribute(69, "Field", context.MemberDoCode);
        builder.AddAttribute(70, "Width", "100");
        builder.CloseComponent();

        builder.OpenComponent<Column<int>>(72);
        builder.AddAttribute(73, "Title", "性别");
        builder.AddAttribute(74, "Field", context.Sex);
        builder.AddAttribute(75, "Width", "60");
        // A Sex of 1 shows 男. Any other value, including 0, shows 女.
        builder.AddAttribute(76, "ChildContent", (RenderFragment)(b => b.AddContent(77, context.Sex == 1 ? "男" : "女")));
        builder.CloseComponent();

        builder.OpenComponent<Column<string>>(79);
        builder.AddAttribute(80, "Title", "卡号");
        builder.AddAttribute(81, "Field", context.CardNo);
        builder.AddAttribute(82, "Width", "120");
        builder.CloseComponent();

        builder.OpenComponent<Column<string>>(84);
        builder.AddAttribute(85, "Title", "手机号");
        builder.AddAttribute(86, "Field", context.Phone);
        builder.AddAttribute(87, "Width", "120");
        builder.CloseComponent();

        builder.OpenComponent<Column<decimal>>(89);
        builder.AddAttribute(90, "Title", "余额");
        builder.AddAttribute(91, "Field", context.Balance);
        builder.AddAttribute(92, "Width", "100");
        // Balance is shown with two decimals, so 12.5 becomes 12.50.
        builder.AddAttribute(93, "ChildContent", (RenderFragment)(b => b.AddContent(94, context.Balance.ToString("F2"))));
        builder.CloseComponent();

        builder.OpenComponent<Column<decimal>>(96);
        builder.AddAttribute(97, "Title", "积分");
        builder.AddAttribute(98, "Field", context.CurrIntegral);
        builder.AddAttribute(99, "Width", "80");
        // Points are shown with no decimals, so 12.6 becomes 13.
        builder.AddAttribute(100, "ChildContent", (RenderFragment)(b => b.AddContent(101, context.CurrIntegral.ToString("F0"))));
        builder.CloseComponent();
    }

    #endregion

    #region 生命週期

    /// <summary>
    /// The display text is looked up whenever the Value passed in differs from the one last
    /// looked up.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Equal values mean the text is already current. This includes the parent's echo after
        // confirm or clear, since both set loadedValue before raising ValueChanged.
        if (Value == loadedValue) return;
        loadedValue = Value;
        // The old text is cleared first, so an empty Id, a missing member or a failed lookup never
        // leaves the previous member showing.
        displayText = "";
        await LoadDisplayText();
    }

    #endregion

    #region 方法

    /// <summary>
    /// 加载显示文本（根据ID查询会员名称）
    /// </summary>
    private async Task LoadDisplayText()
    {
        // No lookup is made for null or Guid.Empty, so the text stays empty.
        if (Value.HasValue && Value.Value != Guid.Empty)
        {
            try
            {
                // Runs the lookup through Task.Run. A null member or any exception leaves the text
                // empty.
                var member = await Task.Run(() => MemberDal.GetMemberById(Value.Value));
                if (member != null)
                {
                    displayText = $"{member.MemberCode} - {member.MemberName}";
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// 打开选择弹窗
    /// </summary>
    private async Task OpenModal()
    {
        // Each opening starts fresh, with an empty keyword, the first page and nothing selected,
        // and then loads that page.
        visible = true;
        searchKeyword = "";
        page = 1;
        selectedRows = new();
        await LoadData();
    }

    /// <summary>
    /// 搜索
    /// </summary>
    private async Task SearchData()
    {
        // A new keyword starts again at page 1, so the query never asks for a page beyond the new
        // result count.
        page = 1;
        await LoadData();
    }

    /// <summary>
    /// 加载数据
    /// </summary>
    private async Task LoadData()
    {
        // loading drives the table spinner. The finally block resets it whether the query succeeds
        // or throws.
        loading = true;

        try
        {
            var param = ModelCreator.Create<GetMemberParam>();
            param.KeyWord = searchKeyword;
            // With page 2 and pageSize 10, this requests PageIndex 2 with PageSize 10.
            param.PagerInfo = new PagerInfo { PageIndex = page, PageSize = pageSize };

            var result = await Task.Run(() => MemberDal.GetMemberList(param));

            // A null result keeps the previous rows and total. A null Values list shows an empty
            // table.
            if (result != null)
            {
                tableData = result.Values ?? new List<MemberDto>();
                // TotalCount is cast to int for the total label and the pager.
                total = (int)result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            loading = false;
        }
    }

    /// <summary>
    /// 选中行变化
    /// </summary>
    private void OnSelectedRowChanged(IEnumerable<MemberDto> rows)
    {
        // Copied into a List so that the confirm button and handler can use Count and index 0.
        selectedRows = rows.ToList();
    }

    /// <summary>
    /// Takes the first selected row and stores its Id and its "code - name" text. It then marks
    /// that Id as loaded so the parent's echo does not query again, notifies the parent and closes
    /// the modal.
    /// </summary>
    private async Task OnConfirmClick()
    {
        if (selectedRows.Count == 0)
        {
            await Message.Warning("请先选择会员");
            return;
        }

        var member = selectedRows[0];
        Value = member.Id;
        loadedValue = Value;
        displayText = $"{member.MemberCode} - {member.MemberName}";
        await ValueChanged.InvokeAsync(Value);
        visible = false;
    }

    /// <summary>
    /// 清除会员选择
    /// </summary>
    private async Task ClearValue()
    {
        // Resets the value, the loaded marker and the text together, then tells the parent the
        // selection is now null.
        Value = null;
        loadedValue = null;
        displayText = "";
        await ValueChanged.InvokeAsync(null);
    }

    #endregion
}
