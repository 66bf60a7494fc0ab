/*
 * Shows a modal that either creates a local supplier from traceability-platform enterprise data or
 * links an existing local supplier to that platform RefEntId and copies over the fields the user
 * picks. OpenAsync is the entry point. It resets all per-session state and takes the mode from the
 * caller's prefill. It then fetches the platform enterprise detail, searches local suppliers by
 * the platform name, and either prefills SupplierForm or selects a candidate and builds the field
 * diff list. BuildRenderTree and its helpers draw everything by hand from these shared fields.
 * OnSaveClick either generates a code and saves SupplierForm, or sends the checked diffs to
 * UpdateSupplierRefEntId, then hides the modal and raises OnSupplierSaved with the saved DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Enums;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 供货商快速新增弹窗
/// 作用: 在追溯码比对时发现平台供货商本地不存在,可以即时新增(避免中断流程)
///
/// 工作流程(扫码防伪 RefEntId → 字段比对 → 用平台数据更新/创建本地供货商):
///  - OpenAsync(prefill) 时拿到平台 RefEntId + 企业名,模式由 prefill.ForcedMode 决定
///  - 弹窗内自动调 AliHealthApi.QueryGetByRefEntIdAsync(refEntId) 拿企业详情
///  - 根据企业名搜本地供货商:
///      * UpdateRefEntId 模式 → 默认选中同名(否则第 1 个)供货商,弹出字段差异清单,强制勾 RefEntId,让用户选多少字段用平台覆盖
///      * 找到多个 → 同上 + 下拉框选要更新的一个
///      * CreateNew 模式 → SupplierForm 预填平台数据,用户确认信用代码/企业类型等
///
/// 保存行为:
///  - CreateNew: 系统生成 SupplierCode,保存 RefEntId/EntId 等
///  - UpdateRefEntId: 走 SupplierDal.UpdateSupplierRefEntId(选中供货商 Id),按字段差异勾选逐字段覆盖:
///      * RefEntId  - 强制,覆盖匹配用的 RefEntId 字段
///      * SupplierName / CompanyName(简写) - 用企业名覆盖
///      * CocialCreditCode - 用平台 OrgCode 覆盖
///      * CompanyRegisterAddress + 省/市/区拆分 - 用平台企业地址覆盖
///      * SupplierType - 用平台 UserRoleTypeStr 覆盖
/// </summary>
public class SupplierQuickAddModal : ComponentBase
{
    #region UI状态变量
    /// <summary>
    /// Passed straight to the Modal. OpenAsync sets it true; cancel and a successful save set it
    /// false.
    /// </summary>
    private bool Visible;
    /// <summary>
    /// Drives the OK button's ConfirmLoading. OnSaveClick raises it and its finally block lowers it
    /// again, including after a validation warning returns early.
    /// </summary>
    private bool Saving;
    /// <summary>
    /// Decides the modal width and title, and whether the body shows the match section or the
    /// create form. OpenAsync is the only place that assigns it, so the mode holds for the whole
    /// session.
    /// </summary>
    private ModeType Mode = ModeType.CreateNew;
    /// <summary>
    /// RenderModalBody tests these three flags in the order loading, fetched, failed, so at most
    /// one status bar is shown at a time.
    /// </summary>
    private bool LoadingEntDetail;       // 正在调码上放心详情接口
    private bool EntDetailFetched;        // 已成功抓到详情
    private bool EntDetailFailed;          // 抓取失败
    /// <summary>
    /// Holds either the API's error message or the caught exception's message, and is printed
    /// inside the failure bar; it is only read while EntDetailFailed is true.
    /// </summary>
    private string EntDetailError = string.Empty;
    /// <summary>码上放心平台传来的企业详情(只读)</summary>
    private EntDetailItem PlatformData;
    #endregion

    #region 外部参数
    /// <summary>保存成功后回调,List 页面用于刷新列表</summary>
    [Parameter]
    public EventCallback<SupplierDto> OnSupplierSaved { get; set; }
    #endregion

    #region 表单数据
    /// <summary>CreateNew 模式下的新供货商表单数据(系统来源字段会在调平台详情后用平台数据预填)</summary>
    private SupplierDto SupplierForm = new SupplierDto();
    /// <summary>
    /// Platform enterprise name from the prefill. It is shown in the source bar, used as the local
    /// search keyword, and compared exactly for HasLocalNameMatch and for choosing the preferred
    /// candidate.
    /// </summary>
    private string SourceFromEntName = string.Empty;
    /// <summary>
    /// RefEntId from the prefill. It triggers the platform lookup, is the platform value of the
    /// forced RefEntId diff row, and is what the update writes as RefEntId, rather than
    /// PlatformData.RefEntId.
    /// </summary>
    private string SourceFromRefUserId = string.Empty;
    /// <summary>本地匹配到的供货商候选列表</summary>
    private List<SupplierDto> LocalCandidates = new List<SupplierDto>();
    /// <summary>本地是否已存在同名供货商 → 用于弹窗内黄字提醒"应改用 UpdateRefEntId"</summary>
    private bool HasLocalNameMatch;
    /// <summary>UpdateRefEntId 模式: 当前被选中要更新的本地供货商</summary>
    private SupplierDto SelectedLocalSupplier;
    /// <summary>UpdateRefEntId 模式: 字段差异清单(本地 vs 平台)</summary>
    private List<FieldDiff> Diffs = new List<FieldDiff>();
    #endregion

    #region 内部模式
    /// <summary>
    /// Value chosen by the caller. OpenAsync maps UpdateRefEntId to ModeType.UpdateRefEntId and any
    /// other value, including a null prefill, to CreateNew.
    /// </summary>
    public enum ForcedModeType
    {
        /// <summary>默认,新增一条供货商数据</summary>
        CreateNew,
        /// <summary>更新已有供货商的 RefEntId</summary>
        UpdateRefEntId,
    }

    /// <summary>当前实际模式</summary>
    public enum ModeType
    {
        /// <summary>
        /// Internal mode that rendering and saving branch on. The switch properties below give any
        /// value outside these two the create-mode text.
        /// </summary>
        CreateNew,
        UpdateRefEntId,
    }

    /// <summary>打开弹窗时由父组件传入的预填数据</summary>
    public class SupplierQuickPrefillData
    {
        /// <summary>追溯码平台上的企业名</summary>
        public string FromEntName { get; set; }
        /// <summary>追溯码平台上的 RefEntId</summary>
        public string FromRefUserId { get; set; }
        /// <summary>父组件指定的模式</summary>
        public ForcedModeType ForcedMode { get; set; }
    }

    /// <summary>UpdateRefEntId 模式下单个字段的差异项</summary>
    private class FieldDiff
    {
        /// <summary>字段键 (RefEntId / SupplierName / CocialCreditCode / CompanyRegisterAddress / SupplierType)</summary>
        public string FieldKey { get; set; } = string.Empty;
        /// <summary>字段中文名(用于界面显示)</summary>
        public string FieldLabel { get; set; } = string.Empty;
        /// <summary>本地当前值</summary>
        public string LocalValue { get; set; } = string.Empty;
        /// <summary>平台(码上放心)提供的值</summary>
        public string PlatformValue { get; set; } = string.Empty;
        /// <summary>是否勾选用平台值覆盖</summary>
        public bool UseOverwrite { get; set; }
        /// <summary>是否必选(只读 true,UI 禁用勾选)</summary>
        public bool Forced { get; set; }
    }
    #endregion

    // ---------- 注入服务 ----------
    [Inject] private ICurrentUser CurrentUser { get; set; }
    /// <summary>
    /// Shows the validation warnings and the success or error message in OnSaveClick; each call is
    /// awaited before the method moves on.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; }
    /// <summary>
    /// Its lookup returns a pair of detail item and error text; a null item is treated as a failed
    /// fetch and the text is shown to the user.
    /// </summary>
    [Inject] private AliHealthBlazorApiService AliHealthApi { get; set; }
    /// <summary>
    /// Every call to this DAL in the component is wrapped in Task.Run, so the database work runs
    /// off the calling thread while the UI awaits it.
    /// </summary>
    [Inject] private SupplierDal SupplierDal { get; set; }

    #region 界面渲染

    /// <summary>
    /// Inline icon styles reused by the warning and success bars so both look the same everywhere.
    /// </summary>
    private const string WarnIconStyle = "color:#faad14; margin-right:6px;";
    private const string SuccessIconStyle = "color:#52c41a; margin-right:6px;";

    /// <summary>
    /// Appended as raw markup next to the Modal in BuildRenderTree; the sq-* classes used by all
    /// the render helpers are defined only here.
    /// </summary>
    private const string ModalStyles = @"<style>
    .sq-source-bar {
        padding: 8px 12px;
        background: #f0f5ff;
        border: 1px solid #adc6ff;
        border-radius: 4px;
        margin-bottom: 14px;
        font-size: 13px;
        color: #1d39c4;
    }
    .sq-info-bar {
        padding: 8px 12px;
        background: #f0f5ff;
        border: 1px solid #adc6ff;
        border-radius: 4px;
        margin-bottom: 14px;
        font-size: 13px;
        color: #1d39c4;
    }
    .sq-loading-bar {
        padding: 8px 12px;
        background: #fafafa;
        border: 1px solid #e8e8e8;
        border-radius: 4px;
        margin-bottom: 14px;
        font-size: 13px;
        color: #595959;
        display: flex;
        align-items: center;
    }
    .sq-success-bar {
        padding: 8px 12px;
        background: #f6ffed;
        border: 1px solid #b7eb8f;
        border-radius: 4px;
        margin-bottom: 14px;
        font-size: 13px;
        color: #389e0d;
    }
    .sq-warn-bar {
        padding: 8px 12px;
        background: #fffbe6;
        border: 1px solid #ffe58f;
        border-radius: 4px;
        margin-bottom: 14px;
        font-size: 13px;
        color: #ad6800;
    }
    .sq-picker-bar {
        padding: 8px 12px;
        background: #fafafa;
        border: 1px solid #e8e8e8;
        border-radius: 4px;
        margin-bottom: 14px;
        font-size: 13px;
        display: flex;
        align-items: center;
        gap: 10px;
    }
    .sq-picker-label {
        color: #595959;
        flex-shrink: 0;
    }
    .sq-form-row-half {
        display: grid;
        grid-template-columns: 1fr 1fr;
        gap: 12px;
    }
    .sq-form-grid {
        display: flex;
        flex-direction: column;
        gap: 12px;
    }
    .sq-form-row {
        display: flex;
        flex-direction: column;
        gap: 4px;
    }
    .sq-label {
        font-size: 13px;
        color: #595959;
    }
    .sq-required::before {
        content: '*';
        color: #ff4d4f;
        margin-right: 4px;
    }
    .sq-tip-row {
        padding: 6px 0;
        font-size: 12px;
        color: #8c8c8c;
    }
    .sq-diff-header {
        font-size: 13px;
        color: #262626;
        margin-bottom: 8px;
        display: flex;
        align-items: center;
    }
    .sq-diff-hint {
        margin-left: 10px;
        font-size: 12px;
        color: #8c8c8c;
        font-weight: normal;
    }
    .sq-diff-table {
        width: 100%;
        border-collapse: collapse;
        font-size: 13px;
        border: 1px solid #e8e8e8;
    }
    .sq-diff-table th {
        background: #fafafa;
        padding: 8px 10px;
        text-align: left;
        border-bottom: 1px solid #e8e8e8;
        font-weight: 500;
        color: #595959;
    }
    .sq-diff-table td {
        padding: 8px 10px;
        border-bottom: 1px solid #f0f0f0;
        vertical-align: middle;
    }
    .sq-diff-table tr:last-child td {
        border-bottom: none;
    }
    .sq-diff-local {
        color: #8c8c8c;
    }
    .sq-diff-plat {
        color: #389e0d;
        font-weight: 500;
    }
</style>";

    /// <summary>
    /// Builds the tree in code instead of Razor markup: one AntDesign Modal whose attributes read
    /// the current state fields, with the body supplied by RenderModalBody. Sequence numbers are
    /// fixed literals so the renderer can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Update mode needs room for the four-column diff table, so it gets 720 instead of 540;
        // the double converts implicitly to the OneOf the Width parameter takes.
        OneOf<string, double> modalWidth = Mode == ModeType.UpdateRefEntId ? 720d : 540d;
        // The button captions go through nullable OneOf locals because that is the type OkText and
        // CancelText accept.
        OneOf<string, RenderFragment>? okText = SaveButtonText;
        OneOf<string, RenderFragment>? cancelText = "取消";

        builder.OpenComponent<Modal>(0);
        builder.AddAttribute(1, "Title", ModalTitle);
        builder.AddAttribute(2, "Visible", Visible);
        builder.AddAttribute(3, "Width", modalWidth);
        // Both callbacks are created with this component as receiver, so the component re-renders
        // after each handler's task completes.
        builder.AddAttribute(4, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
        builder.AddAttribute(5, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClick));
        builder.AddAttribute(6, "ConfirmLoading", Saving);
        // A click on the mask does not close the modal, so a stray click outside cannot throw away
        // the form or the diff choices.
        builder.AddAttribute(7, "MaskClosable", false);
        builder.AddAttribute(8, "OkText", okText);
        builder.AddAttribute(9, "CancelText", cancelText);
        // The body is a method-group RenderFragment, so it reads the current fields each time the
        // modal content renders.
        builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderModalBody);
        builder.CloseComponent();
        // The style block is a sibling of the Modal, emitted on every render of this component.
        builder.AddMarkupContent(11, ModalStyles);
    }

    /// <summary>弹窗主体: 来源提示 + 平台查询状态 + 按模式渲染匹配区或新增表单</summary>
    private void RenderModalBody(RenderTreeBuilder builder)
    {
        // The source bar appears only when a platform name was supplied. The RefEntId span inside
        // has its own blank check because a name can arrive without an id.
        if (!string.IsNullOrWhiteSpace(SourceFromEntName))
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sq-source-bar");
            RenderIcon(builder, 2, "cloud-download", "color:#1890ff; margin-right:6px;");
            builder.AddMarkupContent(3, "<span>来自追溯码 · </span>");
            builder.OpenElement(4, "b");
            builder.AddContent(5, SourceFromEntName);
            builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(SourceFromRefUserId))
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "style", "margin-left:10px; color:#8c8c8c;");
                builder.AddContent(8, "RefEntId: ");
                builder.AddContent(9, SourceFromRefUserId);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // While a lookup is running, neither the success bar nor the failure bar shows. When no
        // lookup was attempted because the RefEntId was blank, no status bar shows at all.
        if (LoadingEntDetail)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "sq-loading-bar");
            builder.OpenComponent<Spin>(12);
            builder.AddAttribute(13, "Size", "small");
            builder.CloseComponent();
            builder.AddMarkupContent(14, "<span style=\"margin-left:8px;\">正在从码上放心平台查询企业信息...</span>");
            builder.CloseElement();
        }
        else if (EntDetailFetched)
        {
            RenderStatusBar(builder, 15, "sq-success-bar", "check-circle", SuccessIconStyle, "<span>已从码上放心平台获取企业详情</span>");
        }
        else if (EntDetailFailed)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "sq-warn-bar");
            RenderIcon(builder, 18, "warning", WarnIconStyle);
            builder.OpenElement(19, "span");
            builder.AddContent(20, "未获取到码上放心企业详情（");
            builder.AddContent(21, EntDetailError);
            builder.AddContent(22, "）");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Only one of the two sections is emitted. Each one opens its own region, so both can
        // number their frames from zero.
        if (Mode == ModeType.UpdateRefEntId)
        {
            RenderUpdateSection(builder, 23);
        }
        else
        {
            RenderCreateForm(builder, 24);
        }
    }

    /// <summary>UpdateRefEntId 模式: 本地供货商选择 + 字段差异表</summary>
    private void RenderUpdateSection(RenderTreeBuilder builder, int sequence)
    {
        // A region starts a fresh sequence space, so the numbers inside this method only need to
        // be unique within it.
        builder.OpenRegion(sequence);
        // No candidates and no selection means the name search found nothing, failed, or was
        // skipped for a blank name; the user is pointed to creating instead.
        if (LocalCandidates.Count == 0 && SelectedLocalSupplier == null)
        {
            RenderStatusBar(builder, 0, "sq-warn-bar", "warning", WarnIconStyle, "<span>未找到匹配的本地供货商，请改用 <b>立即新增</b></span>");
        }
        else
        {
            // A dropdown appears only with two or more candidates. With exactly one, OpenAsync has
            // already selected it and the info bar names it.
            if (LocalCandidates.Count > 1)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "sq-picker-bar");
                builder.AddMarkupContent(3, "<span class=\"sq-picker-label\">匹配到本地:</span>");
                builder.OpenComponent<Select<string, string>>(4);
                // The Select is typed on string, so ids travel as Id.ToString(), and
                // OnLocalSupplierPickedAsync matches them back the same way.
                builder.AddAttribute(5, "Value", SelectedLocalSupplier?.Id.ToString() ?? string.Empty);
                builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, OnLocalSupplierPickedAsync));
                builder.AddAttribute(7, "Style", "flex:1; min-width:280px;");
                builder.AddAttribute(8, "SelectOptions", (RenderFragment)RenderSupplierOptions);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (SelectedLocalSupplier != null)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "sq-info-bar");
                RenderIcon(builder, 11, "info-circle", "color:#1890ff; margin-right:6px;");
                builder.OpenElement(12, "span");
                builder.AddContent(13, "已匹配到本地供货商: ");
                builder.OpenElement(14, "b");
                builder.AddContent(15, SelectedLocalSupplier.SupplierName);
                builder.CloseElement();
                builder.AddContent(16, "（编码 ");
                builder.AddContent(17, SelectedLocalSupplier.SupplierCode);
                builder.AddContent(18, "）");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The diff area needs a selected supplier, because RebuildDiffs compares against
            // SelectedLocalSupplier; without one the section ends after the picker or the info
            // bar.
            if (SelectedLocalSupplier != null)
            {
                if (Diffs.Count == 0)
                {
                    RenderStatusBar(builder, 19, "sq-success-bar", "check-circle", SuccessIconStyle, "<span>本地数据与平台数据一致，无需更新</span>");
                }
                else
                {
                    RenderDiffTable(builder, 20);
                }
            }
        }
        builder.CloseRegion();
    }

    /// <summary>多个本地候选时的下拉选项</summary>
    private void RenderSupplierOptions(RenderTreeBuilder builder)
    {
        // Every option reuses sequence 0 inside the loop, which the renderer accepts for repeated
        // frames coming from one loop.
        foreach (var supplier in LocalCandidates)
        {
            builder.OpenComponent<SelectOption<string, string>>(0);
            builder.AddAttribute(1, "Value", supplier.Id.ToString());
            // The label joins name and code so same-named suppliers can be told apart, for example
            // two entries named A with codes 001 and 002.
            builder.AddAttribute(2, "Label", supplier.SupplierName + "（编码 " + supplier.SupplierCode + "）");
            builder.CloseComponent();
        }
    }

    /// <summary>字段差异确认表(本地值 / 平台值 / 是否覆盖)</summary>
    private void RenderDiffTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sq-diff-header");
        RenderIcon(builder, 2, "diff", "margin-right:6px; color:#1890ff;");
        builder.AddMarkupContent(3, "<b>字段差异确认</b>\n<span class=\"sq-diff-hint\">勾选要用平台数据覆盖的字段（RefEntId 强制更新）</span>");
        builder.CloseElement();

        builder.OpenElement(4, "table");
        builder.AddAttribute(5, "class", "sq-diff-table");
        builder.AddMarkupContent(6, "<thead><tr><th style=\"width:90px;\">字段</th><th>本地值</th><th>平台值</th><th style=\"width:120px; text-align:center;\">用平台覆盖</th></tr></thead>");
        builder.OpenElement(7, "tbody");
        // One row per FieldDiff, in the order RebuildDiffs added them, which puts the forced
        // RefEntId row first.
        foreach (var diff in Diffs)
        {
            builder.OpenElement(8, "tr");

            builder.OpenElement(9, "td");
            builder.OpenElement(10, "b");
            builder.AddContent(11, diff.FieldLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "td");
            builder.AddAttribute(13, "class", "sq-diff-local");
            // A blank value shows the empty placeholder instead of an empty cell, so the user can
            // see when a local field was never filled.
            builder.AddContent(14, string.IsNullOrWhiteSpace(diff.LocalValue) ? "(空)" : diff.LocalValue);
            builder.CloseElement();

            builder.OpenElement(15, "td");
            builder.AddAttribute(16, "class", "sq-diff-plat");
            builder.AddContent(17, string.IsNullOrWhiteSpace(diff.PlatformValue) ? "(空)" : diff.PlatformValue);
            builder.CloseElement();

            builder.OpenElement(18, "td");
            builder.AddAttribute(19, "style", "text-align:center;");
            builder.OpenComponent<Checkbox>(20);
            builder.AddAttribute(21, "Checked", diff.UseOverwrite);
            // Forced rows are disabled here, and OnDiffCheckedChanged also ignores them, so the
            // RefEntId row cannot be unchecked either way.
            builder.AddAttribute(22, "Disabled", diff.Forced);
            // The lambda captures this iteration's diff object, so each checkbox writes
            // UseOverwrite on its own row and OnSaveClick later reads the same objects.
            builder.AddAttribute(23, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => OnDiffCheckedChanged(diff, value)));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>CreateNew 模式: 同名提醒 + 新增供货商表单</summary>
    private void RenderCreateForm(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        // The same-name warning stays hidden while the platform lookup runs and appears once
        // OpenAsync has finished the local search.
        if (HasLocalNameMatch && !LoadingEntDetail)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sq-warn-bar");
            RenderIcon(builder, 2, "warning", WarnIconStyle);
            builder.OpenElement(3, "span");
            builder.AddContent(4, "系统已存在同名供货商 ");
            builder.OpenElement(5, "b");
            builder.AddContent(6, SourceFromEntName);
            builder.CloseElement();
            builder.AddMarkupContent(7, "，建议改用 <b>立即匹配</b> 避免重复");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "sq-form-grid");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sq-form-row");
        // Each field gets a setter and an expression over the same SupplierForm property. The
        // lambdas reach SupplierForm through the field, so they keep writing to the new object
        // that OpenAsync assigns.
        RenderLabeledInput(builder, 12, "供货商名称", true, "必填",
            SupplierForm.SupplierName, v => SupplierForm.SupplierName = v, () => SupplierForm.SupplierName);
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "sq-form-row");
        RenderLabeledInput(builder, 15, "码上放心 RefEntId", true, "必填，来自追溯码平台",
            SupplierForm.RefEntId, v => SupplierForm.RefEntId = v, () => SupplierForm.RefEntId);
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "sq-form-row sq-form-row-half");
        builder.OpenElement(18, "div");
        RenderLabeledInput(builder, 19, "统一社会信用代码", false, "选填，来自平台",
            SupplierForm.CocialCreditCode, v => SupplierForm.CocialCreditCode = v, () => SupplierForm.CocialCreditCode);
        builder.CloseElement();
        builder.OpenElement(20, "div");
        RenderLabeledInput(builder, 21, "企业类型", false, "如 生产企业 / 批发企业",
            SupplierForm.SupplierType, v => SupplierForm.SupplierType = v, () => SupplierForm.SupplierType);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "sq-form-row");
        RenderLabeledInput(builder, 24, "企业地址", false, "选填，来自平台",
            SupplierForm.CompanyRegisterAddress, v => SupplierForm.CompanyRegisterAddress = v, () => SupplierForm.CompanyRegisterAddress);
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "sq-form-row sq-form-row-half");
        builder.OpenElement(27, "div");
        RenderLabeledInput(builder, 28, "联系人", false, "选填",
            SupplierForm.ContactPerson, v => SupplierForm.ContactPerson = v, () => SupplierForm.ContactPerson);
        builder.CloseElement();
        builder.OpenElement(29, "div");
        RenderLabeledInput(builder, 30, "联系电话", false, "选填",
            SupplierForm.ContactPersonPhone, v => SupplierForm.ContactPersonPhone = v, () => SupplierForm.ContactPersonPhone);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "sq-form-row sq-tip-row");
        RenderIcon(builder, 33, "info-circle", "color:#8c8c8c; margin-right:6px;");
        // Licence, legal-person and approval data are not on this form; the tip points the user to
        // the full supplier editor for them.
        builder.AddMarkupContent(34, "<span>许可证、法人、首营审批等可在 <b>供货商资料 → 编辑</b> 中补充</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>带图标和文字的提示条</summary>
    private static void RenderStatusBar(RenderTreeBuilder builder, int sequence, string cssClass, string iconType, string iconStyle, string textMarkup)
    {
        // The region lets a caller place the whole bar at a single sequence number without
        // clashing with its own numbering.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        RenderIcon(builder, 2, iconType, iconStyle);
        builder.AddMarkupContent(3, textMarkup);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared by every bar and section. The theme is fixed to outline; only the icon type and
    /// inline style vary per call.
    /// </summary>
    private static void RenderIcon(RenderTreeBuilder builder, int sequence, string type, string style)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Icon>(0);
        builder.AddAttribute(1, "Type", type);
        builder.AddAttribute(2, "Theme", "outline");
        builder.AddAttribute(3, "Style", style);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>表单行: 标签 + 双向绑定的输入框</summary>
    private void RenderLabeledInput(RenderTreeBuilder builder, int sequence, string label, bool required, string placeholder,
        string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        // The label adds the sq-required class for required fields, which draws the red asterisk
        // through the CSS ::before rule.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", required ? "sq-label sq-required" : "sq-label");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenComponent<Input<string>>(3);
        builder.AddAttribute(4, "Placeholder", placeholder);
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        // ValueExpression goes with Value and ValueChanged, following the usual two-way binding
        // pattern, so the Input knows which property it edits.
        builder.AddAttribute(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    #endregion

    #region UI辅助属性

    /// <summary>弹窗标题(根据模式动态变化)</summary>
    private string ModalTitle
    {
        // The default arm repeats the create title, so any unexpected Mode value reads as create
        // mode.
        get
        {
            return Mode switch
            {
                ModeType.CreateNew => "新增本地供货商 ← 码上放心",
                ModeType.UpdateRefEntId => "匹配本地供货商 → 同步码上放心信息",
                _ => "新增本地供货商 ← 码上放心",
            };
        }
    }

    /// <summary>保存按钮文案</summary>
    private string SaveButtonText
    {
        get
        {
            return Mode switch
            {
                ModeType.CreateNew => "保存并继续导入",
                ModeType.UpdateRefEntId => "保存并继续导入",
                _ => "保存并继续导入",
            };
        }
    }
    #endregion

    /// <summary>
    /// 打开弹窗
    /// 自动流程: 拿到 RefEntId → 调码上放心详情接口 → 按名搜本地 → 按模式填表单/算差异
    /// </summary>
    public async Task OpenAsync(SupplierQuickPrefillData prefill)
    {
        // Visible is raised and Saving cleared before anything is awaited, so the modal opens at
        // once with an enabled OK button.
        Visible = true;
        Saving = false;

        // A null prefill gives empty name and id, CreateNew mode, no platform lookup and no local
        // search, so the user gets a blank form.
        SourceFromEntName = prefill?.FromEntName ?? string.Empty;
        SourceFromRefUserId = prefill?.FromRefUserId ?? string.Empty;

        // 重置异步状态
        LoadingEntDetail = false;
        // Every piece of session state is cleared before the first render, so a reopened modal
        // never shows the previous supplier's platform data, candidates or diffs while the new
        // lookups run.
        EntDetailFetched = false;
        EntDetailFailed = false;
        EntDetailError = string.Empty;
        PlatformData = null;
        LocalCandidates = new List<SupplierDto>();
        SelectedLocalSupplier = null;
        Diffs = new List<FieldDiff>();
        HasLocalNameMatch = false;

        // 模式: 默认新增,父组件强制可走更新
        Mode = prefill?.ForcedMode == ForcedModeType.UpdateRefEntId
            ? ModeType.UpdateRefEntId
            : ModeType.CreateNew;

        // 先把当前供货商预填用空表单开始(平台信息回来后再覆盖)
        // 系统来源/行政区划等字段不在本弹窗填写和展示,后续由管理员通过"供货商编辑"补充
        SupplierForm = new SupplierDto()
        {
            SupplierName = SourceFromEntName,
            RefEntId = SourceFromRefUserId,

        };

        // This first render shows the modal with the prefilled name and RefEntId before the slower
        // platform and database calls start.
        await InvokeAsync(StateHasChanged);

        // ---- 第一步: 拿到 RefEntId 后先调码上放心详情接口获取完整企业信息 ----
        // 后续不管哪个模式,平台数据都是决定性依据
        if (!string.IsNullOrWhiteSpace(SourceFromRefUserId))
        {
            // Awaited before the local search so PlatformData is ready for prefilling or diffing.
            // A failure only sets the flags, and the flow goes on without platform data.
            await FetchEntDetailFromAliHealthAsync(SourceFromRefUserId);
        }

        // ---- 第二步: 按企业名搜本地供货商 ----
        await DetectLocalSuppliersAsync();

        // ---- 第三步: 根据模式 + 搜索结果填表单 ----
        if (Mode == ModeType.CreateNew)
        {
            // CreateNew: 用平台详情预填 SupplierForm 供用户确认/补充
            ApplyApiDataToCreateForm();
        }
        else
        {
            // UpdateRefEntId: 默认选第1个匹配(如果预选的 FromEntName 直接命中某个,优先那个)
            var preferred = LocalCandidates.FirstOrDefault(s =>
                !string.IsNullOrEmpty(SourceFromEntName) && s.SupplierName == SourceFromEntName);
            // An exact name match is preferred over list order. For example, a keyword search
            // returning "A Trading" then "A" selects "A" when the platform name is "A".
            if (preferred != null)
            {
                SelectedLocalSupplier = preferred;
            }
            else if (LocalCandidates.Count > 0)
            {
                SelectedLocalSupplier = LocalCandidates[0];
            }
            // With no candidates the selection stays null, RebuildDiffs leaves Diffs empty, and
            // the section shows the not-found bar.
            RebuildDiffs();
        }

        // Final render after both lookups, showing the prefilled form or the selected supplier
        // with its diff rows.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 调码上放心详情接口(AliHealthApi.QueryGetByRefEntIdAsync)
    /// 拿到平台的企业完整信息 → 这是后续所有对比/预填/保存的依据
    /// 失败: Failed=true,界面提示但不阻塞后续流程
    /// </summary>
    private async Task FetchEntDetailFromAliHealthAsync(string refEntId)
    {
        // The finally block always clears LoadingEntDetail and re-renders, whether the API returns
        // an item, returns null, or throws.
        try
        {
            // The loading flag is rendered before the call so the spinner bar appears during the
            // request.
            LoadingEntDetail = true;
            await InvokeAsync(StateHasChanged);

            // The result is deconstructed into the detail item and an error message; only a
            // non-null item counts as success.
            var (item, errMsg) = await AliHealthApi.QueryGetByRefEntIdAsync(refEntId);

            if (item != null)
            {
                PlatformData = item;
                EntDetailFetched = true;
                EntDetailFailed = false;
            }
            else
            {
                EntDetailFetched = false;
                EntDetailFailed = true;
                // Fallback text keeps the failure bar readable when the API returns neither an
                // item nor a message.
                EntDetailError = errMsg ?? "未知错误";
            }
        }
        catch (Exception ex)
        {
            EntDetailFetched = false;
            EntDetailFailed = true;
            // The exception is not rethrown; OpenAsync continues with PlatformData still null,
            // which later blocks saving in update mode.
            EntDetailError = ex.Message;
        }
        finally
        {
            LoadingEntDetail = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// 按供货商名称搜本地供货商(GetSupplierListBySupplierName → Keyword 匹配)
    /// 通过 LocalCandidates 返回匹配列表,HasLocalNameMatch 标识是否精确同名
    /// </summary>
    private async Task DetectLocalSuppliersAsync()
    {
        // A blank name skips the query entirely and leaves no candidates, which is also the result
        // for a null prefill.
        if (string.IsNullOrWhiteSpace(SourceFromEntName))
        {
            LocalCandidates = new List<SupplierDto>();
            HasLocalNameMatch = false;
            return;
        }

        try
        {
            // Only the first page of 10 is requested, so with more than 10 keyword hits the rest
            // never reach LocalCandidates or the dropdown.
            var param = new GetSupplierParam
            {
                Keyword = SourceFromEntName,
                PagerInfo = new Jalvanor.Erp.Models.PagerInfo { PageIndex = 1, PageSize = 10 },
            };
            // The DAL runs inside Task.Run, and a null result or null Values both end as an empty
            // candidate list.
            var result = await Task.Run(() => SupplierDal.GetSupplierListBySupplierName(param));
            LocalCandidates = result?.Values?.ToList() ?? new List<SupplierDto>();
            // Keyword search can return partial hits, but the warning flag needs exact,
            // case-sensitive equality with the platform name.
            HasLocalNameMatch = LocalCandidates.Any(s => s.SupplierName == SourceFromEntName);
        }
        catch
        {
            // Any search failure is swallowed and treated as no match, so the modal still opens in
            // a usable state.
            LocalCandidates = new List<SupplierDto>();
            HasLocalNameMatch = false;
        }
    }

    /// <summary>CreateNew 模式: 用详情接口返回的平台数据预填 SupplierForm</summary>
    private void ApplyApiDataToCreateForm()
    {
        // Without platform data the form keeps only the prefill's name and RefEntId from
        // OpenAsync.
        if (PlatformData == null) return;

        // 优先使用平台详情中的字段(信用代码/企业类型/地址/EntId 等都可一并填入)
        if (!string.IsNullOrWhiteSpace(PlatformData.EntName))
            SupplierForm.SupplierName = PlatformData.EntName;
        // Each guarded field is overwritten only by a non-blank platform value, so a blank
        // platform field leaves the prefill or default value in place.
        if (!string.IsNullOrWhiteSpace(PlatformData.RefEntId))
            SupplierForm.RefEntId = PlatformData.RefEntId;
        if (!string.IsNullOrWhiteSpace(PlatformData.EntId))
            SupplierForm.EntId = PlatformData.EntId;
        if (!string.IsNullOrWhiteSpace(PlatformData.Address))
            SupplierForm.CompanyRegisterAddress = PlatformData.Address;
        // 省/市/区/行政区号无条件覆盖(来源是平台权威数据,空则写 string.Empty)
        SupplierForm.CompanyRegisterAddressProvince = PlatformData.ProvinceName ?? string.Empty;
        // Unlike the fields above, these also overwrite when the platform value is null, turning
        // it into an empty string.
        SupplierForm.CompanyRegisterAddressCity = PlatformData.CityName ?? string.Empty;
        SupplierForm.CompanyRegisterAddressArea = PlatformData.AreaName ?? string.Empty;
        SupplierForm.CompanyRegisterAddressAreaCode = PlatformData.RegionCode ?? string.Empty;
        // The platform's OrgCode is what fills the credit-code field, both here and in the diff
        // table.
        if (!string.IsNullOrWhiteSpace(PlatformData.OrgCode))
            SupplierForm.CocialCreditCode = PlatformData.OrgCode;           // 信用代码
        if (!string.IsNullOrWhiteSpace(PlatformData.UserRoleTypeStr))
            SupplierForm.SupplierType = PlatformData.UserRoleTypeStr;

        // 简写/全称填充为名称
        SupplierForm.CompanyName = SupplierForm.SupplierName;
        // Both company names copy the final SupplierName. That is the platform EntName when it is
        // non-blank, otherwise the prefill name.
        SupplierForm.CompanyNameSimple = SupplierForm.SupplierName;
    }

    /// <summary>
    /// UpdateRefEntId 模式: 重算字段差异清单
    /// 基准: 当前选中的本地供货商(SelectedLocalSupplier)
    /// 对照: 平台数据(PlatformData) — 指引 EntName/OrgCode/Address/UserRoleTypeStr/RefEntId
    /// 字段过滤:
    ///   - RefEntId 始终列入且强制(必须能覆盖)
    ///   - 其他字段: 平台有值(非空白)且与本地值不一致时才列入差异
    /// </summary>
    private void RebuildDiffs()
    {
        // The list is always replaced rather than edited, so earlier checkbox choices do not carry
        // over; with no selection it stays empty.
        Diffs = new List<FieldDiff>();
        if (SelectedLocalSupplier == null) return;

        // Each tuple pairs a local value, null turned into an empty string, with its platform
        // source. RefEntId is compared against the prefill id, not against PlatformData.
        var fields = new List<(string Key, string Label, string Local, string Platform, bool Forced)>
        {
            ("RefEntId",          "RefEntId",         SelectedLocalSupplier.RefEntId ?? string.Empty,           SourceFromRefUserId,                                                                                        true),
            ("SupplierName",      "名称",             SelectedLocalSupplier.SupplierName ?? string.Empty,       PlatformData?.EntName          ?? string.Empty,                                                                    false),
            ("CocialCreditCode",  "信用代码",         SelectedLocalSupplier.CocialCreditCode ?? string.Empty,  PlatformData?.OrgCode          ?? string.Empty,                                                                    false),
            ("CompanyRegisterAddress", "企业地址",    SelectedLocalSupplier.CompanyRegisterAddress ?? string.Empty, PlatformData?.Address        ?? string.Empty,                                                                  false),
            ("SupplierType",      "企业类型",         SelectedLocalSupplier.SupplierType ?? string.Empty,         PlatformData?.UserRoleTypeStr  ?? string.Empty,                                                                    false),
        };

        // Filter example: local SupplierType "X" against platform "X" is skipped; a blank platform
        // address is skipped even when the local one is filled; the RefEntId row stays even when
        // both sides are equal.
        foreach (var f in fields)
        {
            // 强制行(RefEntId) 永远列入; 其他行: 平台值为非空白 且 与本地不同时才列入
            if (!f.Forced && string.IsNullOrWhiteSpace(f.Platform)) continue;
            // The comparison is exact, so a difference only in case or surrounding spaces still
            // produces a diff row.
            if (!f.Forced && (f.Local ?? string.Empty) == (f.Platform ?? string.Empty)) continue;

            // Non-forced rows start unchecked, so a platform value is written only when the user
            // checks its row.
            Diffs.Add(new FieldDiff
            {
                FieldKey = f.Key,
                FieldLabel = f.Label,
                LocalValue = f.Local,
                PlatformValue = f.Platform,
                UseOverwrite = f.Forced,  // 强制字段默认勾选
                Forced = f.Forced,
            });
        }
    }

    /// <summary>UpdateRefEntId 模式: 用户在下拉框切换要更新的本地供货商</summary>
    private async Task OnLocalSupplierPickedAsync(string supplierId)
    {
        // A blank value from the dropdown is ignored and the current selection and diffs are kept.
        if (string.IsNullOrWhiteSpace(supplierId)) return;
        // An id that matches no candidate sets the selection to null, which empties Diffs and
        // makes saving warn.
        SelectedLocalSupplier = LocalCandidates.FirstOrDefault(s => s.Id.ToString() == supplierId);
        // Switching suppliers recomputes the diff rows against the new one and discards the
        // checkbox choices made for the previous one.
        RebuildDiffs();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>UpdateRefEntId 模式: 用户勾选/取消某个字段的覆盖(被强制的字段不可取消)</summary>
    private void OnDiffCheckedChanged(FieldDiff diff, bool value)
    {
        // This repeats the Disabled guard on the checkbox, so a forced row's UseOverwrite stays
        // true even if the event still fires.
        if (diff.Forced) return; // 强制字段不允许取消
        diff.UseOverwrite = value;
    }

    /// <summary>取消按钮: 直接关闭弹窗</summary>
    private void OnCancelClick()
    {
        // Only hides the modal. The fields keep their values until the next OpenAsync resets them.
        Visible = false;
    }

    /// <summary>
    /// 确定按钮 — 根据模式调用不同接口:
    ///  - CreateNew: SupplierDal.CreateSupplierCode 生成 SupplierCode → SupplierDal.SaveSupplier 保存新供货商
    ///  - UpdateRefEntId:
    ///      * 以 PlatformData 为绝对依据(码上放心平台返回的企业信息)
    ///      * SupplierDal.UpdateSupplierRefEntId 按供货商 Id 更新,只在用户勾选的字段上覆盖平台值
    ///      * RefEntId 强制覆盖(防伪校验依据)
    /// </summary>
    private async Task OnSaveClick()
    {
        try
        {
            // Rendered at once so the OK button shows its loading state for the whole time the DAL
            // calls run.
            Saving = true;
            StateHasChanged();

            SupplierDto savedDto;

            if (Mode == ModeType.UpdateRefEntId)
            {
                // ---- UpdateRefEntId 模式: 匹配本地供货商 + 字段差异更新 ----
                if (SelectedLocalSupplier == null)
                {
                    // These early returns leave the modal open, and the finally block still clears
                    // Saving.
                    await Message.Warning("请先选择要匹配的本地供货商");
                    return;
                }
                // Update mode needs both loaded platform data and a RefEntId. After a failed
                // lookup the user can only cancel or reopen.
                if (PlatformData == null || string.IsNullOrWhiteSpace(SourceFromRefUserId))
                {
                    await Message.Warning("平台数据未加载完成，无法保存");
                    return;
                }

                // ① 构造 UpdateSupplierEntIdParam 基础(按 Id 更新)
                var updateParam = new UpdateSupplierEntIdParam
                {
                    Id = SelectedLocalSupplier.Id.ToString(),
                    RefEntId = SourceFromRefUserId,  // 强制
                    EntId = !string.IsNullOrWhiteSpace(PlatformData.EntId) ? PlatformData.EntId : null,
                };

                // ② 按用户勾选的字段差异,逐字段覆盖(平台值强制用,不透出用户输入)
                foreach (var diff in Diffs.Where(d => d.UseOverwrite && !d.Forced))
                {
                    // Only checked, non-forced rows reach this switch; RefEntId and EntId are
                    // already set on the parameter object above.
                    switch (diff.FieldKey)
                    {
                        case "SupplierName":
                            // A name overwrite also sets both company-name fields, which matches
                            // how create mode copies the name into them.
                            updateParam.SupplierName = diff.PlatformValue;
                            updateParam.CompanyName = diff.PlatformValue;
                            updateParam.CompanyNameSimple = diff.PlatformValue;
                            break;
                        case "CocialCreditCode":
                            updateParam.CocialCreditCode = diff.PlatformValue;
                            break;
                        case "CompanyRegisterAddress":
                            // 地址使用平台数据: 覆盖全称 + 覆盖省/市/区/行政区号
                            updateParam.CompanyRegisterAddress = diff.PlatformValue;
                            // An address overwrite also takes the province, city, area and region
                            // code straight from PlatformData, with null becoming an empty string.
                            updateParam.CompanyRegisterAddressProvince = PlatformData.ProvinceName ?? string.Empty;
                            updateParam.CompanyRegisterAddressCity = PlatformData.CityName ?? string.Empty;
                            updateParam.CompanyRegisterAddressArea = PlatformData.AreaName ?? string.Empty;
                            updateParam.CompanyRegisterAddressAreaCode = PlatformData.RegionCode ?? string.Empty;
                            break;
                        case "SupplierType":
                            updateParam.SupplierType = diff.PlatformValue;
                            break;
                    }
                }

                // The DTO returned by the DAL, not SelectedLocalSupplier, is used for the message
                // and passed to the callback.
                savedDto = await Task.Run(() => SupplierDal.UpdateSupplierRefEntId(updateParam));

                await Message.Success($"已匹配到供货商 [{savedDto.SupplierName}] 并同步平台信息");
            }
            else
            {
                // ---- CreateNew 模式: 新增本地供货商 ----
                // 必填校验
                if (string.IsNullOrWhiteSpace(SupplierForm.SupplierName))
                {
                    // Only the name and the RefEntId are required; every other form field may be
                    // blank.
                    await Message.Warning("请填写供货商名称");
                    return;
                }
                if (string.IsNullOrWhiteSpace(SupplierForm.RefEntId))
                {
                    await Message.Warning("请填写码上放心 RefEntId");
                    return;
                }

                // 生成供货商编码
                var codeParam = new CreateSupplierCodeParam();
                // The code is generated only after validation passes, immediately before the save,
                // and is written into SupplierForm.
                SupplierForm.SupplierCode = await Task.Run(() => SupplierDal.CreateSupplierCode(codeParam));

                // SupplierForm is saved as it stands, including the EntId and address parts
                // prefilled from the platform that the form does not show.
                var createParam = new CreateSupplierParam { Supplier = SupplierForm };
                savedDto = await Task.Run(() => SupplierDal.SaveSupplier(createParam));

                await Message.Success("已新增供货商: " + savedDto.SupplierName);
            }

            // 关闭弹窗 + 通知父组件刷新列表
            Visible = false;
            // Visible is cleared first, and then the parent receives the saved DTO, for example to
            // refresh its list.
            await OnSupplierSaved.InvokeAsync(savedDto);
        }
        catch (Exception ex)
        {
            // If either DAL call throws, Visible is still true, so the modal stays open with the
            // user's input for a retry.
            await Message.Error("保存失败: " + ex.Message);
        }
        finally
        {
            // Runs after success, validation returns and failures alike, so the OK button never
            // stays in its loading state.
            Saving = false;
            StateHasChanged();
        }
    }

    /// <summary>把勾选的字段差异直接写到本地选中的供货商对象上</summary>
    private void ApplyDiffsToLocalSupplier()
    {
        if (SelectedLocalSupplier == null) return;

        foreach (var diff in Diffs.Where(d => d.UseOverwrite))
        {
            switch (diff.FieldKey)
            {
                case "RefEntId":
                    SelectedLocalSupplier.RefEntId = diff.PlatformValue;
                    break;
                case "SupplierName":
                    SelectedLocalSupplier.SupplierName = diff.PlatformValue;
                    SelectedLocalSupplier.CompanyName = diff.PlatformValue;
                    SelectedLocalSupplier.CompanyNameSimple = diff.PlatformValue;
                    break;
                case "CocialCreditCode":
                    SelectedLocalSupplier.CocialCreditCode = diff.PlatformValue;
                    break;
                case "CompanyRegisterAddress":
                    SelectedLocalSupplier.CompanyRegisterAddress = diff.PlatformValue;
                    if (PlatformData == null) break;
                    SelectedLocalSupplier.CompanyRegisterAddressProvince = PlatformData.ProvinceName ?? string.Empty;
                    SelectedLocalSupplier.CompanyRegisterAddressCity = PlatformData.CityName ?? string.Empty;
                    SelectedLocalSupplier.CompanyRegisterAddressArea = PlatformData.AreaName ?? string.Empty;
                    SelectedLocalSupplier.CompanyRegisterAddressAreaCode = PlatformData.RegionCode ?? string.Empty;
                    break;
                case "SupplierType":
                    SelectedLocalSupplier.SupplierType = diff.PlatformValue;
                    break;
            }
        }
    }

}
