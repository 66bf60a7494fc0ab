/*
 * A Blazor page, built by hand with RenderTreeBuilder, that loads a supplier list when it starts
 * and records what the user picks or types into an on-screen log. Each input writes straight back
 * to a private field through a ValueChanged callback. The button and Enter handlers then read
 * those fields and append lines to LogLines. Text entered with Enter also goes into TokenList,
 * which is drawn as closable tags. Because every callback is created against this component, each
 * handler ends with a re-render that shows the updated fields and lists.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

[Route("/management/settings/test")]
public class TestPage : ComponentBase
{
    [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject] private SupplierDal SupplierDal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!; 

    /// <summary>
    /// Starts empty and is replaced only when LoadSuppliers gets a non-null result, so the select
    /// shows no options until then, or at all if loading fails.
    /// </summary>
    private List<SupplierOption> SupplierOptions = new();

    // 查询条件
    private DateTime? vQueryStartTime;
    private DateTime? vQueryEndTime;
    /// <summary>
    /// Stays null until a supplier is chosen; OnSearch prints the placeholder text in place of a
    /// null value.
    /// </summary>
    private string vSupplierId;

    // 订单时间
    private DateTime? vOrderStartTime;
    private DateTime? vOrderEndTime;

    // 输入文本和日志
    private string vInputText = "";
    /// <summary>
    /// Both lists only change in the handlers below and are drawn in insertion order; LogLines is
    /// only ever appended to.
    /// </summary>
    private List<string> LogLines = new();
    private List<string> TokenList = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Wraps each picker in a region so its inner sequence numbers 0–6 are scoped to that
        // region. Callers pass the starting numbers 8, 17, 49 and 58 and leave gaps after each, so
        // the outer literal numbers never collide with the picker's.
        void DatePicker(RenderTreeBuilder b, int sequence, string placeholder, DateTime? value, Action<DateTime?> setValue)
        {
            b.OpenRegion(sequence);
            b.OpenComponent<EditableDatePicker<DateTime?>>(0);
            b.AddAttribute(1, "Placeholder", placeholder);
            b.AddAttribute(2, "Style", "width: 180px;");
            b.AddAttribute(3, "ShowTime", true);
            b.AddAttribute(4, "Format", "yyyy-MM-dd HH:mm:ss");
            b.AddAttribute(5, "Value", value);
            // Creating the callback with this as receiver makes the page re-render after setValue
            // stores the new date.
            b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
            b.CloseComponent();
            b.CloseRegion();
        }

        // Sequence numbers are fixed literals so the renderer can diff frames by position;
        // renumbering or computing them at runtime would defeat that. Loops reuse the same numbers
        // on every iteration, which is allowed.
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(2, "<div class=\"page-title\">开发测试</div>");

            // 查询条件
            content.OpenElement(3, "div");
            content.AddAttribute(4, "style", "margin: 16px; padding: 16px; background: #f8fafd; border-radius: 8px;");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "style", "display: flex; align-items: center; gap: 16px; flex-wrap: wrap;");
            content.AddMarkupContent(7, "<span style=\"font-size: 14px; color: #333; white-space: nowrap;\">查询时间</span>");
            DatePicker(content, 8, "开始时间", vQueryStartTime, v => vQueryStartTime = v);
            content.AddMarkupContent(16, "<span style=\"color: #999;\">~</span>");
            DatePicker(content, 17, "结束时间", vQueryEndTime, v => vQueryEndTime = v);

            content.OpenComponent<Select<string, SupplierOption>>(25);
            content.AddAttribute(26, "DataSource", (IEnumerable<SupplierOption>)SupplierOptions);
            // These strings must match the property names of SupplierOption; the select looks the
            // properties up by these names.
            content.AddAttribute(27, "ValueName", "Id");
            content.AddAttribute(28, "LabelName", "SupplierName");
            content.AddAttribute(29, "Placeholder", "供货商");
            content.AddAttribute(30, "AllowClear", true);
            content.AddAttribute(31, "ShowSearch", true);
            content.AddAttribute(32, "Style", "width: 220px;");
            content.AddAttribute(33, "EnableSearch", true);
            content.AddAttribute(34, "Value", vSupplierId);
            content.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vSupplierId = v));
            // Together with Value and ValueChanged, this reproduces what @bind-Value generates, so
            // the component knows which field it is bound to.
            content.AddAttribute(36, "ValueExpression", (Expression<Func<string>>)(() => vSupplierId));
            content.CloseComponent();

            content.OpenComponent<Button>(38);
            content.AddAttribute(39, "Type", "primary");
            content.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearch));
            content.AddAttribute(41, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(42, "查 询")));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            // 订单时间、检查更新、Token 与日志
            content.OpenElement(44, "div");
            content.AddAttribute(45, "style", "margin: 0 16px 16px; padding: 24px; background: #fff; border-radius: 8px; border: 1px solid #e8e8e8;");
            content.OpenElement(46, "div");
            content.AddAttribute(47, "style", "display: flex; align-items: center; gap: 12px; margin-bottom: 24px;");
            content.AddMarkupContent(48, "<div style=\"background: #d4e5f5; color: #000; padding: 4px 12px; border-radius: 4px; font-size: 14px; min-width: 80px; text-align: center;\">\r\n                订单时间\r\n            </div>");
            DatePicker(content, 49, "开始时间", vOrderStartTime, v => vOrderStartTime = v);
            content.AddMarkupContent(57, "<span style=\"color: #999;\">~</span>");
            DatePicker(content, 58, "结束时间", vOrderEndTime, v => vOrderEndTime = v);
            content.CloseElement();

            content.OpenElement(66, "div");
            content.AddAttribute(67, "style", "margin-bottom: 24px;");
            content.OpenComponent<Button>(68);
            content.AddAttribute(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCheckUpdate));
            content.AddAttribute(70, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(71, "检查更新")));
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(73, "div");
            content.AddAttribute(74, "style", "display: flex; gap: 24px;");
            content.OpenElement(75, "div");
            content.AddAttribute(76, "style", "flex: 1;");
            content.OpenElement(77, "div");
            content.AddAttribute(78, "style", "margin-bottom: 12px;");
            content.AddMarkupContent(79, "<label style=\"display: block; margin-bottom: 4px; font-size: 13px; color: #666;\">输入文本 (按 Enter 添加)</label>");
            content.OpenComponent<Input<string>>(80);
            content.AddAttribute(81, "Placeholder", "输入文本后按 Enter...");
            content.AddAttribute(82, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTextEnter));
            content.AddAttribute(83, "Style", "width: 100%;");
            content.AddAttribute(84, "Value", vInputText);
            content.AddAttribute(85, "ValueChanged", EventCallback.Factory.Create<string>(this, v => vInputText = v));
            content.AddAttribute(86, "ValueExpression", (Expression<Func<string>>)(() => vInputText));
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(88, "div");
            content.AddAttribute(89, "style", "margin-bottom: 12px;");
            content.AddMarkupContent(90, "<label style=\"display: block; margin-bottom: 4px; font-size: 13px; color: #666;\">Token 列表</label>");
            content.OpenElement(91, "div");
            content.AddAttribute(92, "style", "min-height: 36px; padding: 4px 8px; border: 1px solid #d9d9d9; border-radius: 6px; display: flex; flex-wrap: wrap; gap: 6px; align-items: center;");
            // Each iteration gets its own token variable, so each tag's close callback removes the
            // string that tag shows.
            foreach (var token in TokenList)
            {
                content.OpenComponent<Tag>(93);
                content.AddAttribute(94, "Closable", true);
                content.AddAttribute(95, "OnClose", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveToken(token)));
                content.AddAttribute(96, "Color", "blue");
                content.AddAttribute(97, "ChildContent", (RenderFragment)(b => b.AddContent(98, token)));
                content.CloseComponent();
            }
            // The placeholder is added only when no tags were rendered, so the two branches never
            // show together.
            if (TokenList.Count == 0)
            {
                content.AddMarkupContent(99, "<span style=\"color: #bfbfbf; font-size: 13px;\">暂无 Token</span>");
            }
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(101, "div");
            content.AddAttribute(102, "style", "flex: 1;");
            content.AddMarkupContent(103, "<label style=\"display: block; margin-bottom: 4px; font-size: 13px; color: #666;\">日志输出</label>");
            content.OpenElement(104, "div");
            content.AddAttribute(105, "style", "height: 350px; overflow-y: auto; padding: 12px; border: 1px solid #d9d9d9; border-radius: 6px; background: #fafafa; font-family: Consolas, monospace; font-size: 13px; white-space: pre-wrap; line-height: 1.6;");
            // The log box has a fixed height with overflow scrolling, so a long log scrolls
            // instead of growing the page.
            if (LogLines.Count == 0)
            {
                content.AddMarkupContent(106, "<span style=\"color: #bfbfbf;\">暂无日志...</span>");
            }
            else
            {
                foreach (var line in LogLines)
                {
                    content.OpenElement(107, "div");
                    content.AddContent(108, line);
                    content.CloseElement();
                }
            }
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Suppliers are loaded once; the first render happens before the await finishes, so the select
    /// can briefly be empty.
    /// </summary>
    protected override async Task OnInitializedAsync()
    { 
        await LoadSuppliers();
    }

    private async Task LoadSuppliers()
    {
        // Any exception from building the parameters or querying is swallowed, and SupplierOptions
        // keeps its previous value.
        try
        {
            // With an empty keyword, page index 1 and page size 200, only the first 200 suppliers
            // that GetSupplierList returns reach the select.
            var param = ModelCreator.Create<GetSupplierParam>();
            param.Keyword = "";
            param.PagerInfo = new Models.PagerInfo
            {
                PageIndex = 1,
                PageSize = 200
            };
            // Task.Run puts the DAL call on a thread-pool thread, and the result is awaited back
            // into the component.
            var list = await Task.Run(()=> SupplierDal.GetSupplierList(param));
            if (list?.Values != null)
            {
                // Id is converted to a string because the Select is typed Select<string,
                // SupplierOption> and vSupplierId is a string.
                SupplierOptions = list.Values
                    .Select(s => new SupplierOption
                    {
                        Id = s.Id.ToString(),
                        SupplierName = s.SupplierName
                    })
                    .ToList();
            }
        }
        catch { }
    }

    /// <summary>
    /// Builds one log line from the three query fields. Each missing value is replaced by the
    /// placeholder text, and set dates use the yyyy-MM-dd HH:mm:ss format.
    /// </summary>
    private async Task OnSearch()
    {
        string log = $"[查询] 查询时间: {vQueryStartTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "未选择"} ~ {vQueryEndTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "未选择"}, " +
                     $"供货商: {vSupplierId ?? "未选择"}";
        LogLines.Add(log);
        // The line is added before this await, so it is already in LogLines when the page
        // re-renders.
        await Message.Info("查询条件已记录到日志");
    }

    /// <summary>
    /// Blazor renders once when an async handler first yields and again when it finishes, so the
    /// first line may show before Message.Info completes and the second after.
    /// </summary>
    private async Task OnCheckUpdate()
    {
        LogLines.Add("[检查更新] 正在检查...");
        await Message.Info("没有可以更新的版本。");
        LogLines.Add("[检查更新] 没有可以更新的版本。");
    }

    /// <summary>
    /// Input that is empty or only whitespace is ignored and left in the box. Otherwise the trimmed
    /// text is always logged but added to TokenList only once. For example, entering "  abc " logs
    /// "abc" and adds an "abc" tag; entering "abc" again logs a second line but leaves one tag.
    /// </summary>
    private void OnTextEnter()
    {
        // 用户按下 Enter 键时触发
        if (string.IsNullOrWhiteSpace(vInputText))
            return;

        var token = vInputText.Trim();
        LogLines.Add(token);

        // List.Contains uses default string equality, which is case-sensitive, so "abc" and "ABC"
        // become two separate tags.
        if (!TokenList.Contains(token))
            TokenList.Add(token);

        // Clearing the field empties the bound Input on the next render, which follows this
        // handler.
        vInputText = "";
    }

    private void RemoveToken(string token)
    {
        // Tokens are kept distinct, so removing the first match removes that tag; a string that is
        // not in the list leaves it unchanged.
        TokenList.Remove(token);
    }

    /// <summary>
    /// The Select's data item, holding the supplier id as text and the label shown to the user.
    /// </summary>
    private class SupplierOption
    {
        public string Id { get; set; } = "";
        public string SupplierName { get; set; } = "";
    }
}
