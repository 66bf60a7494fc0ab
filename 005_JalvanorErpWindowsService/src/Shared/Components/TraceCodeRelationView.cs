/*
 * Displays the parent/child code relationship for one trace code. When the Code parameter changes,
 * LoadAsync builds a relation query, sends it through the injected API service, and stores the
 * result in private fields: the first returned model, its base info, its activation info, and a
 * flattened child code list. BuildRenderTree reads those fields and picks one of four states in a
 * fixed order: loading spinner, error result, empty placeholder, or the full view. The full view
 * has a header, a drug info grid, an optional activation grid, a child code table and a raw
 * response panel. A version counter ensures that only the latest request can write results or
 * clear the spinner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Top.Api.Request;
using Top.Api.Response;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 溯源 - 关联关系
    /// </summary>
    public class TraceCodeRelationView : ComponentBase
    {
        /// <summary>
        /// Class names are scoped under rel-*. The pill color classes must match the second value
        /// returned by MapStatus, because RenderChildren builds each class as rel-pill- plus that
        /// value. rel-grid lays out four columns per row, and rel-cell-wide takes two of them.
        /// </summary>
        private const string Styles = @"<style>
    .rel-loading { display: flex; justify-content: center; align-items: center; min-height: 200px; }

    .rel-hero {
        display: flex; align-items: center; justify-content: space-between; gap: 16px;
        padding: 12px 18px;
        background: linear-gradient(135deg, #006d75 0%, #08979c 55%, #13c2c2 100%);
        border-radius: 10px; color: #fff; margin-bottom: 10px;
    }
    .rel-hero-label { font-size: 11px; color: rgba(255,255,255,0.8); }
    .rel-hero-code { font-size: 18px; font-weight: 700; font-family: Consolas,'Source Code Pro',monospace; letter-spacing: 0.4px; word-break: break-all; line-height: 1.25; }
    .rel-hero-drug { margin-top: 3px; font-size: 13px; font-weight: 500; color: rgba(255,255,255,0.95); }
    .rel-hero-right { display: flex; gap: 16px; align-items: center; flex-shrink: 0; }
    .rel-stat { text-align: center; }
    .rel-stat-value { font-size: 22px; font-weight: 700; line-height: 1; }
    .rel-stat-label { font-size: 11px; color: rgba(255,255,255,0.85); margin-top: 4px; }
    .rel-stat-divider { width: 1px; height: 30px; background: rgba(255,255,255,0.3); }

    .rel-section { background: #fff; border: 1px solid #f0f0f0; border-radius: 8px; padding: 10px 14px; margin-bottom: 10px; }
    .rel-section-title { display: flex; align-items: center; gap: 6px; font-size: 13px; font-weight: 600; color: #1d2129; margin-bottom: 8px; }
    .rel-dot { width: 3px; height: 13px; background: #08979c; border-radius: 2px; }

    .rel-grid { display: grid; grid-template-columns: repeat(4, 1fr); gap: 5px 18px; }
    .rel-cell { display: flex; gap: 6px; font-size: 13px; line-height: 1.6; min-width: 0; }
    .rel-cell-wide { grid-column: span 2; }
    .rel-k { color: #86909c; flex-shrink: 0; min-width: 4.5em; }
    .rel-v { color: #1d2129; font-weight: 500; word-break: break-all; min-width: 0; }
    .rel-mono { font-family: Consolas,'Source Code Pro',monospace; font-size: 12px; }

    .rel-empty-inline { color: #bfbfbf; font-size: 13px; padding: 4px 0; }
    .rel-code-table { border: 1px solid #f0f0f0; border-radius: 6px; overflow: hidden; }
    .rel-code-head, .rel-code-row { display: grid; grid-template-columns: 60px 2fr 1fr 1fr 1fr; }
    .rel-code-head { background: #f8fafc; font-size: 12px; font-weight: 600; color: #4e5969; }
    .rel-code-head > div { padding: 6px 12px; }
    .rel-code-row > div { padding: 6px 12px; font-size: 12px; color: #1d2129; border-top: 1px solid #f0f0f0; display: flex; align-items: center; }
    .rel-code-row:nth-child(even) { background: #fafbfc; }

    .rel-pill { display: inline-block; padding: 1px 9px; border-radius: 10px; font-size: 12px; font-weight: 500; color: #fff; }
    .rel-pill-green { background: #52c41a; }
    .rel-pill-blue { background: #1890ff; }
    .rel-pill-orange { background: #fa8c16; }
    .rel-pill-red { background: #f5222d; }
    .rel-pill-gold { background: #faad14; }
    .rel-pill-gray { background: #8c8c8c; }
</style>";

        /// <summary>
        /// Holds the Code value that last triggered a load. OnParametersSetAsync compares against
        /// it, so a re-render with the same Code does not query again.
        /// </summary>
        private string LastCode;
        /// <summary>
        /// Incremented at the start of each LoadAsync. A load whose captured number no longer
        /// equals this one discards its response, so when two codes are set quickly the older reply
        /// cannot overwrite the newer result.
        /// </summary>
        private int LoadVersion;
        /// <summary>
        /// True from just before the request until the matching load finishes. BuildRenderTree
        /// checks it before anything else.
        /// </summary>
        private bool Loading;
        private string LoadError;
        /// <summary>
        /// Raw response text from the API service. It is stored even when the call reports an
        /// error, and it is handed to TraceApiResultPanel.
        /// </summary>
        private string RawJson;
        /// <summary>
        /// First entry of the result's model list. Null here selects the empty placeholder.
        /// </summary>
        private AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeRelationDtoDomain Model;
        private AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.BaseInfoDtoDomain Base;
        private AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeActiveInfoDtoDomain Active;
        /// <summary>
        /// Holds child codes from every returned model, not only the first, so the header count can
        /// exceed the first model's own relation list. It starts as an empty list so Count is
        /// usable before any load.
        /// </summary>
        private List<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeInfoDomain> Children = new List<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeInfoDomain>();

        [Parameter]
        public string Code { get; set; }

        [Inject]
        private AliHealthBlazorApiService ApiService { get; set; }

        [Inject]
        private AppMessageService Message { get; set; }

        /// <summary>
        /// The states are checked in a fixed order, so a pending load hides an earlier error, and
        /// an error hides any model left over from a previous load. Sequence numbers are fixed
        /// constants per call site, which lets Blazor's diffing match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Loading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "rel-loading");
                builder.OpenComponent<Spin>(2);
                builder.AddAttribute(3, "Spinning", true);
                builder.AddAttribute(4, "Tip", "查询关联关系中...");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(LoadError))
            {
                builder.OpenComponent<AntDesign.Result>(5);
                builder.AddAttribute(6, "Status", "warning");
                builder.AddAttribute(7, "Title", "查询关联关系失败");
                builder.AddAttribute(8, "SubTitle", LoadError);
                builder.CloseComponent();
            }
            else if (Model == null)
            {
                // Reached when the query succeeded but returned no model, and also before any load
                // has run (for example when Code is blank, in which case the quotes enclose
                // nothing). The text is wrapped in OneOf<string, bool?> and passed as object to
                // the Empty component's Description.
                OneOf.OneOf<string, bool?> description = "未查询到「" + Code + "」的关联关系（父码需先入库上传后才可查）";
                builder.OpenComponent<AntDesign.Empty>(9);
                builder.AddAttribute(10, "Description", (object)description);
                builder.CloseComponent();
            }
            else
            {
                // Each section sits in its own region, so the helper methods can number their
                // frames from zero without clashing with this method's numbers.
                builder.OpenRegion(11);
                RenderHero(builder);
                builder.CloseRegion();

                builder.OpenRegion(12);
                RenderDrugInfo(builder);
                builder.CloseRegion();

                // Activation data is optional in the response. Without it, both this section and
                // the header's activation counter are left out.
                if (Active != null)
                {
                    builder.OpenRegion(13);
                    RenderActiveInfo(builder);
                    builder.CloseRegion();
                }

                builder.OpenRegion(14);
                RenderChildren(builder);
                builder.CloseRegion();

                builder.OpenComponent<TraceApiResultPanel>(15);
                builder.AddAttribute(16, "RawJson", RawJson);
                builder.AddAttribute(17, "Error", LoadError);
                builder.CloseComponent();
            }

            // Emitted after whichever branch rendered, including the loading and error states, so
            // the rel-* classes are always present.
            builder.AddMarkupContent(18, Styles);
        }

        /// <summary>
        /// Header banner showing the requested Code as passed in (not trimmed), the drug name from
        /// the first base info entry, and counters on the right.
        /// </summary>
        private void RenderHero(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rel-hero");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rel-hero-left");
            builder.AddMarkupContent(4, "<div class=\"rel-hero-label\">父码</div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "rel-hero-code");
            builder.AddContent(7, Code);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "rel-hero-drug");
            // Null Base or a blank name shows an em dash, via V.
            builder.AddContent(10, V(Base?.PhysicName));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "rel-hero-right");
            // Counts the flattened child list. For example, two models with three and two
            // relations show 5.
            RenderStat(builder, 13, Children.Count, "子码数量");
            if (Active != null)
            {
                // The divider and second counter appear only when activation data exists.
                // RenderStat opens its own region, so the two counters stay apart at sequences 13
                // and 15.
                builder.AddMarkupContent(14, "<div class=\"rel-stat-divider\"></div>");
                RenderStat(builder, 15, Active.ActiveCount, "激活数量");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Every value goes through V, so a missing Base or a blank field shows an em dash instead
        /// of an empty cell.
        /// </summary>
        private void RenderDrugInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rel-section");
            builder.AddMarkupContent(2, "<div class=\"rel-section-title\"><span class=\"rel-dot\"></span>药品信息</div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rel-grid");
            RenderCell(builder, 5, "rel-cell", "药品名", V(Base?.PhysicName));
            RenderCell(builder, 6, "rel-cell", "批准文号", V(Base?.ApproveNo));
            RenderCell(builder, 7, "rel-cell", "包装规格", V(Base?.PkgSpec));
            RenderCell(builder, 8, "rel-cell", "制剂规格", V(Base?.PrepnSpec));
            RenderCell(builder, 9, "rel-cell", "包装比例", V(Base?.PkgRatio));
            RenderCell(builder, 10, "rel-cell", "生产批次", V(Base?.ProduceBatchNo));
            RenderCell(builder, 11, "rel-cell", "生产日期", V(Base?.ProduceDate));
            RenderCell(builder, 12, "rel-cell", "有效期至", V(Base?.ExprieDate));
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderActiveInfo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rel-section");
            builder.AddMarkupContent(2, "<div class=\"rel-section-title\"><span class=\"rel-dot\"></span>激活 / 上传信息</div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rel-grid");
            // Falls back to CrtDateString when ActiveDate is blank. If both are blank, V shows an
            // em dash.
            RenderCell(builder, 5, "rel-cell", "激活时间", V(string.IsNullOrWhiteSpace(Active.ActiveDate) ? Active.CrtDateString : Active.ActiveDate));
            // SmallNum and OtherNum are passed as they are, without V, and rendered by AddContent
            // through RenderCell's object parameter.
            RenderCell(builder, 6, "rel-cell", "小码数量", Active.SmallNum);
            RenderCell(builder, 7, "rel-cell", "最大包装", Active.OtherNum);
            // The combined classes make this cell span two of the grid's four columns, so the file
            // name gets half a row.
            RenderCell(builder, 8, "rel-cell rel-cell-wide", "上传文件", V(Active.UploadFileName));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The section title carries the count in full-width parentheses, e.g. （3）, or nothing when
        /// there are no children. In that case a gray note replaces the table.
        /// </summary>
        private void RenderChildren(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rel-section");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rel-section-title");
            builder.AddMarkupContent(4, "<span class=\"rel-dot\"></span>子码清单 ");
            builder.AddContent(5, Children.Count > 0 ? $"（{Children.Count}）" : "");
            builder.CloseElement();

            if (Children.Count == 0)
            {
                builder.AddMarkupContent(6, "<div class=\"rel-empty-inline\">该父码下无子码</div>");
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "rel-code-table");
                builder.AddMarkupContent(9, "<div class=\"rel-code-head\"><div>序号</div><div>子码</div><div>码状态</div><div>展示等级</div><div>包装等级</div></div>");

                // Row numbers start at 1 because index is incremented before it is rendered.
                var index = 0;
                foreach (var child in Children)
                {
                    index++;
                    // Converts the status code to a label and a color suffix. For example, "O"
                    // gives 已核销 with class rel-pill-orange, while an unrecognised non-blank code
                    // shows itself in gray.
                    var (text, color) = MapStatus(child.Status);

                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "rel-code-row");

                    builder.OpenElement(12, "div");
                    builder.AddContent(13, index);
                    builder.CloseElement();

                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "rel-mono");
                    builder.AddContent(16, V(child.Code));
                    builder.CloseElement();

                    builder.OpenElement(17, "div");
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "rel-pill rel-pill-" + color);
                    builder.AddContent(20, text);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(21, "div");
                    builder.AddContent(22, V(child.CodeLevel));
                    builder.CloseElement();

                    builder.OpenElement(23, "div");
                    builder.AddContent(24, V(child.CodePackLevel));
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The value is object, so both Children.Count and Active.ActiveCount render through
        /// AddContent. The caller's sequence opens a region, so the frames inside can restart at 0
        /// on each call.
        /// </summary>
        private static void RenderStat(RenderTreeBuilder builder, int sequence, object value, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rel-stat");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rel-stat-value");
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.AddMarkupContent(5, $"<div class=\"rel-stat-label\">{label}</div>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The label is written as raw markup, while the value goes through AddContent and is
        /// rendered as text. Callers pass fixed labels.
        /// </summary>
        private static void RenderCell(RenderTreeBuilder builder, int sequence, string cssClass, string label, object value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddMarkupContent(2, $"<span class=\"rel-k\">{label}</span>");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "rel-v");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A blank Code, or one equal to the last loaded value, leaves the current state untouched.
        /// LastCode is updated before the await, so a parameter set arriving during the load sees
        /// that code as already handled.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (!string.IsNullOrWhiteSpace(Code) && Code != LastCode)
            {
                LastCode = Code;
                await LoadAsync();
            }
        }

        private async Task LoadAsync()
        {
            // Captured before any await. It is compared after the request, and again in catch and
            // finally, to detect whether a newer load has started.
            var version = ++LoadVersion;
            // Without an enterprise id no request is made. The error is set and the method returns
            // before Loading or the previous results are touched, so the error branch is what
            // renders.
            if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
            {
                LoadError = "请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId";
                return;
            }

            // All previous results are cleared and a render is forced, so the spinner shows while
            // the request is in flight.
            Loading = true;
            LoadError = null;
            RawJson = null;
            Model = null;
            Base = null;
            Active = null;
            Children = new List<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeInfoDomain>();
            StateHasChanged();

            try
            {
                // Both the own and destination enterprise ids are the configured RefEntId. Only
                // the request's copy of Code is trimmed.
                var req = new AlibabaAlihealthDrugtraceTopLsydQueryRelationRequest
                {
                    RefEntId = ApiService.RefEntId,
                    DesRefEntId = ApiService.RefEntId,
                    Code = Code.Trim()
                };

                // The service returns the parsed response, the raw text and an error string as one
                // tuple.
                var (rsp, raw, err) = await ApiService.ExecuteAsync<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse>(req);
                // A newer load started during the await, so this result is dropped. The finally
                // block also skips, leaving Loading for the newer load to clear.
                if (version != LoadVersion)
                {
                    return;
                }
                RawJson = raw;

                if (err != null)
                {
                    LoadError = err;
                    return;
                }
                // A missing result, or ResponseSuccess being false, becomes an error formatted as
                // MsgCode：MsgInfo. With no result at all, the text is only the full-width colon.
                if (rsp?.Result == null || !rsp.Result.ResponseSuccess)
                {
                    LoadError = $"{rsp?.Result?.MsgCode}：{rsp?.Result?.MsgInfo}";
                    return;
                }

                // A null model list is treated as empty. Model then stays null and the empty
                // placeholder renders.
                var list = rsp.Result.ModelList ?? new List<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeRelationDtoDomain>();
                Model = list.FirstOrDefault();
                Base = Model?.BaseInfosDto?.BaseInfoList?.FirstOrDefault();
                Active = Model?.CodeActiveInfoDto;
                Children = list
                    .SelectMany(m => m.CodeRelationList ?? new List<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeInfoDomain>())
                    .ToList();
            }
            catch (System.Exception ex)
            {
                // Exceptions from a stale load are swallowed without touching state.
                if (version == LoadVersion)
                {
                    LoadError = ex.Message;
                }
            }
            finally
            {
                // Runs on the early returns inside try as well as on exceptions, so Loading is
                // cleared and the final state is rendered for the latest request.
                if (version == LoadVersion)
                {
                    Loading = false;
                    StateHasChanged();
                }
            }
        }

        /// <summary>码状态 code → 文案+配色</summary>
        private static (string Text, string Class) MapStatus(string s) => s switch
        {
            "A" => ("已激活", "green"),
            "I" => ("已核注", "blue"),
            "O" => ("已核销", "orange"),
            "X" => ("已销毁", "red"),
            "N" => ("已停用", "gray"),
            "C" => ("已注销", "red"),
            "E" => ("不存在", "gray"),
            "B" => ("申请未激活", "gold"),
            _ => (string.IsNullOrWhiteSpace(s) ? "未知" : s, "gray"),
        };

        /// <summary>
        /// Display fallback: null, empty or whitespace becomes an em dash (for example " " becomes
        /// —), and any other string is returned unchanged.
        /// </summary>
        private static string V(string s) => string.IsNullOrWhiteSpace(s) ? "—" : s;
    }
}
