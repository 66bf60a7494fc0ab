/*
 * A hand-built Blazor page that takes a person number, a visit number and a settlement ID, sends
 * them to the injected IMedicalSiService as interface "100001", and lists the returned rows in a
 * BootstrapBlazor table inside ListPageLayout. The three text inputs write straight into string
 * fields through ValueChanged callbacks. The query button runs OnSearchClick, which validates the
 * fields, raises Loading, makes the call on a worker thread, and then replaces TableData.
 * TableData feeds both the table's Items and the row-number column, so each query assigns a new
 * list instead of changing the old one.
 */
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.YiBao.SdkDto.Standard;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

public class YbPage100001 : ComponentBase
{
    /// <summary>
    /// Supplies the SignNo that is copied into every request.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private IMedicalSiService Si { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private string vPsnNo = "";
    private string vMdtrtId = "";
    private string vSetlId = "";
    /// <summary>
    /// Drives the query button's busy state and the overlay under the table; it is raised before
    /// the service call and cleared in the finally block.
    /// </summary>
    private bool Loading = false;
    private List<DtoResult_100001> TableData = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ListPageLayout>(0);
        builder.AddAttribute(1, "SearchContent", (RenderFragment)RenderSearchContent);
        // An empty fragment is passed so the layout's button slot still receives a value.
        builder.AddAttribute(2, "ButtonContent", (RenderFragment)(_ => { }));
        builder.AddAttribute(3, "TableContent", (RenderFragment)RenderTableContent);
        builder.CloseComponent();
    }

    private void RenderSearchContent(RenderTreeBuilder builder)
    {
        AddSearchField(builder, 0, "人员编号:", "请输入人员编号", vPsnNo, v => vPsnNo = v, () => vPsnNo);
        AddSearchField(builder, 1, "就诊编号:", "请输入就诊编号", vMdtrtId, v => vMdtrtId = v, () => vMdtrtId);
        AddSearchField(builder, 2, "结算ID:", "请输入结算ID", vSetlId, v => vSetlId = v, () => vSetlId);

        builder.OpenComponent<AntDesign.Button>(3);
        builder.AddAttribute(4, "Type", "primary");
        // An EventCallback created with this as receiver makes Blazor re-render the page after the
        // handler finishes; OnResetClick relies on that because it never calls StateHasChanged
        // itself.
        builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(6, "Loading", Loading);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(8);
        builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "重置")));
        builder.CloseComponent();
    }

    private void AddSearchField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value, Action<string> setter, Expression<Func<string>> expression)
    {
        // Each region gives its field a separate sequence space, so all three calls can reuse the
        // inner numbers 0 to 8 without confusing the diff.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "search-field");
        // The label is written as raw markup, not as escaped text, so callers must pass
        // markup-ready strings; here they are fixed literals.
        builder.AddMarkupContent(2, $"<span class=\"search-field-label\">{label}</span>");
        builder.OpenComponent<AntDesign.Input<string>>(3);
        builder.AddAttribute(4, "Placeholder", placeholder);
        builder.AddAttribute(5, "Style", "width: 180px;");
        builder.AddAttribute(6, "Value", value);
        // ValueChanged together with ValueExpression does by hand what @bind-Value does in markup;
        // the Input component needs the expression to identify the bound field.
        builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.AddAttribute(8, "ValueExpression", expression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderTableContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Table<DtoResult_100001>>(0);
        builder.AddAttribute(1, "Items", (IEnumerable<DtoResult_100001>)TableData);
        builder.AddAttribute(2, "IsBordered", true);
        builder.AddAttribute(3, "ShowEmpty", true);
        builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
        builder.AddAttribute(5, "IsMultipleSelect", false);
        builder.AddAttribute(6, "ShowToolbar", false);
        builder.AddAttribute(7, "ShowSearch", false);
        builder.AddAttribute(8, "ShowExtendButtons", false);
        builder.AddAttribute(9, "ShowDefaultButtons", false);
        builder.AddAttribute(10, "IsPagination", false);
        builder.AddAttribute(11, "ClickToSelect", true);
        builder.AddAttribute(12, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(13, "Height", (int?)600);
        // For each row the table hands in that row's object, and RenderColumns binds every column
        // to a property of that object.
        builder.AddAttribute(14, "TableColumns", (RenderFragment<DtoResult_100001>)(context => columns => RenderColumns(columns, context)));
        builder.CloseComponent();

        // The overlay is appended after the table only while a query is running.
        if (Loading)
        {
            builder.AddMarkupContent(15, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
        }
    }

    private void RenderColumns(RenderTreeBuilder builder, DtoResult_100001 context)
    {
        // This column binds setlId only because a typed field is required; its template ignores
        // that field and shows the row's 1-based position, so the third item (IndexOf 2) shows 3.
        AddColumn(builder, 0, "序号", 60, Alignment.Center, context.setlId, v => context.setlId = v, () => context.setlId,
            item => b => b.AddContent(0, TableData.IndexOf(item.Row) + 1));
        AddColumn(builder, 1, "结算ID", 180, null, context.setlId, v => context.setlId = v, () => context.setlId);
        AddColumn(builder, 2, "就诊编号", 180, null, context.mdtrtId, v => context.mdtrtId = v, () => context.mdtrtId);
        AddColumn(builder, 3, "人员编号", 140, null, context.psnNo, v => context.psnNo = v, () => context.psnNo);
        AddColumn(builder, 4, "政策项编码", 160, null, context.polItemCode, v => context.polItemCode = v, () => context.polItemCode);
        AddColumn(builder, 5, "政策项名称", 200, null, context.polItemName, v => context.polItemName = v, () => context.polItemName);
        // Amount and ratio columns use a template so their string values are shown through
        // FormatAmount.
        AddColumn(builder, 6, "自付金额", 120, Alignment.Right, context.selfPayAmt, v => context.selfPayAmt = v, () => context.selfPayAmt,
            AmountTemplate(row => row.selfPayAmt));
        AddColumn(builder, 7, "自付比例", 120, Alignment.Right, context.selfPayProp, v => context.selfPayProp = v, () => context.selfPayProp,
            AmountTemplate(row => row.selfPayProp));
        AddColumn(builder, 8, "基金支付金额", 130, Alignment.Right, context.fundPayAmt, v => context.fundPayAmt = v, () => context.fundPayAmt,
            AmountTemplate(row => row.fundPayAmt));
        AddColumn(builder, 9, "基金支付比例", 130, Alignment.Right, context.fundPayProp, v => context.fundPayProp = v, () => context.fundPayProp,
            AmountTemplate(row => row.fundPayProp));
        AddColumn(builder, 10, "政策项支付合计", 150, Alignment.Right, context.polItemPaySum, v => context.polItemPaySum = v, () => context.polItemPaySum,
            AmountTemplate(row => row.polItemPaySum));
    }

    /// <summary>
    /// Builds a cell template that picks one string property from the row and formats it as an
    /// amount.
    /// </summary>
    private RenderFragment<TableColumnContext<DtoResult_100001, string>> AmountTemplate(Func<DtoResult_100001, string> selector)
    {
        return item => b => b.AddContent(0, FormatAmount(selector(item.Row)));
    }

    private void AddColumn(RenderTreeBuilder builder, int sequence, string text, int width, Alignment? align, string value, Action<string> setter, Expression<Func<string>> expression, RenderFragment<TableColumnContext<DtoResult_100001, string>>? template = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<DtoResult_100001, string>>(0);
        builder.AddAttribute(1, "Text", text);
        builder.AddAttribute(2, "Width", (int?)width);
        // Align is set only when given, so columns passed null keep the table's default alignment.
        if (align.HasValue)
        {
            builder.AddAttribute(3, "Align", align);
        }
        builder.AddAttribute(4, "Field", value);
        builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.AddAttribute(6, "FieldExpression", expression);
        // Without a template the column shows its Field value unchanged.
        if (template != null)
        {
            builder.AddAttribute(7, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // Button handlers
    private async Task OnSearchClick()
    {
        // Validate inputs
        if (string.IsNullOrWhiteSpace(vPsnNo))
        {
            await Message.Warning("人员编号不能为空");
            return;
        }
        // The checks run in order, and the first empty or whitespace-only field stops the query
        // with its own warning.
        if (string.IsNullOrWhiteSpace(vMdtrtId))
        {
            await Message.Warning("就诊编号不能为空");
            return;
        }
        if (string.IsNullOrWhiteSpace(vSetlId))
        {
            await Message.Warning("结算id不能为空");
            return;
        }

        Loading = true;
        // The re-render is forced here so the spinner appears before the long call starts.
        await InvokeAsync(StateHasChanged);

        try
        {
            var para = new SiInterfaceParameter();
            para.Input.infno = "100001";
            para.Input.sign_no = CurrentUser.SignNo;

            // All three values were already checked for blanks, so these lines only trim them.
            para.Person.PersonalCode = vPsnNo?.Trim() ?? string.Empty;
            para.Settlement.HospitalNumber = vMdtrtId?.Trim() ?? string.Empty;
            para.Settlement.SettlementNumber = vSetlId?.Trim() ?? string.Empty;
            // Task.Run keeps the synchronous service call off the render thread. Because the
            // lambda captures para, whatever the call writes into para through ref can be read
            // after the await.
            await Task.Run(() => Si.GetInformationRoute(ref para));

            // 检查是否有错误
            if (!string.IsNullOrEmpty(para.Output.Error))
            {
                await Message.Error($"查询失败: {para.Output.Error}");
                return;
            }

            // 解析返回数据
            if (para.Output.listObject != null)
            {
                // A JSON round trip turns the untyped listObject into typed rows. If the result is
                // null the table gets an empty list; if the shapes do not match, the exception
                // goes to the catch block and the old rows remain.
                var json = JsonConvert.SerializeObject(para.Output.listObject);
                TableData = JsonConvert.DeserializeObject<List<DtoResult_100001>>(json) ?? new List<DtoResult_100001>();
            }
            else
            {
                // A reply without listObject clears the table.
                TableData = new List<DtoResult_100001>();
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"查询失败: {ex.Message}");
        }
        finally
        {
            // Runs on every path, including validation-free early returns and exceptions, so the
            // spinner can never stay on.
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clears the fields and the table; the page re-renders afterwards because the click callback
    /// was created with this as receiver.
    /// </summary>
    private void OnResetClick()
    {
        vPsnNo = "";
        vMdtrtId = "";
        vSetlId = "";
        TableData = new List<DtoResult_100001>();
    }

    /// <summary>
    /// Parsing uses the current culture: "1234.5" becomes "1,234.50" with N2. A string that does
    /// not parse, including an empty one, is returned unchanged, and only null becomes "-".
    /// </summary>
    private string FormatAmount(string? amount)
    {
        if (decimal.TryParse(amount, out decimal value))
        {
            return value.ToString("N2");
        }
        return amount ?? "-";
    }
}
