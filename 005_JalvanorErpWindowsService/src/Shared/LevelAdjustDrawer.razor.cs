/*
 * Renders an AntDesign drawer that changes one member's level to a code from 0 to 3, built by hand
 * with RenderTreeBuilder. When the drawer is shown for a member id, OnParametersSetAsync loads the
 * member and the level configs. BuildDrawerBody then draws the member card and one card per
 * EffectiveLevels entry, plus a before/after preview, reason pills and a remark box. Clicks only
 * change SelectedLevel, SelectedReason and Remark. OnSaveClick asks for confirmation, calls
 * UpdateMemberLevel, raises OnAdjusted and then closes through OnCloseClick. OnCloseClick clears
 * all state and asks the parent, via VisibleChanged, to hide the drawer.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 会员等级调整抽屉（仅负责调整等级，无充值无积分）
/// </summary>
public class LevelAdjustDrawer : ComponentBase
{
    /// <summary>
    /// Used for every error, warning, success toast and the save confirmation dialog.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private MemberDal MemberDal { get; set; } = default!;

    /// <summary>
    /// Visible and VisibleChanged form a two-way binding pair: the component never sets Visible
    /// itself and only asks the parent to change it.
    /// </summary>
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    /// <summary>
    /// Guid.Empty means no member, so nothing is loaded and the drawer body stays empty.
    /// </summary>
    [Parameter] public Guid MemberId { get; set; }
    /// <summary>
    /// Raised only after UpdateMemberLevel reports success, before the drawer asks to close.
    /// </summary>
    [Parameter] public EventCallback OnAdjusted { get; set; }

    /// <summary>
    /// Null means not loaded, a failed or empty load, or just closed; it selects spinner versus
    /// content and triggers a reload in OnParametersSetAsync.
    /// </summary>
    private MemberDto? Member;
    /// <summary>
    /// Starts empty, so names and options fall back to the defaults until configs load or if
    /// loading fails.
    /// </summary>
    private List<MemberLevelConfigEntity> LevelConfigs = new();
    private bool Saving;
    /// <summary>
    /// Set to the member's current level on load; while the two are equal, saving is disabled and
    /// no preview is drawn.
    /// </summary>
    private int SelectedLevel;
    private string SelectedReason = "";
    private string Remark = "";

    /// <summary>
    /// A chosen reason reaches the save only through Remark, which SelectReason fills while Remark
    /// is blank.
    /// </summary>
    private static readonly string[] ReasonOptions =
        { "累计消费升级", "活动赠送", "VIP客户", "降级处理", "其他" };

    private string DrawerTitle => Member == null ? "等级调整" : $"等级调整 - {Member.MemberName}";

    /// <summary>
    /// 等级选项数据（从等级配置动态获取，0-3）
    /// </summary>
    private List<LevelOption> EffectiveLevels
    {
        // Recomputed on every access, so each render rebuilds exactly four options, codes 0
        // through 3, and configs with other codes are ignored.
        get
        {
            var levels = new List<LevelOption>();
            for (int code = 0; code <= 3; code++)
            {
                // If several configs share a code, the first one wins.
                var config = LevelConfigs.FirstOrDefault(x => x.LevelCode == code);
                if (config != null)
                {
                    // Blank config names or descriptions use the defaults, but rate and multiplier
                    // come from the config as stored. For example, a code-2 config with an empty
                    // name and rate 0.88 shows the default code-2 name with discount 0.88.
                    levels.Add(new LevelOption(code,
                        string.IsNullOrEmpty(config.LevelName) ? GetDefaultName(code) : config.LevelName,
                        string.IsNullOrEmpty(config.LevelDesc) ? GetDefaultDesc(code) : config.LevelDesc,
                        config.DiscountRate,
                        config.PointsMultiplier));
                }
                else
                {
                    // With no config, the default discount is used and the points multiplier is
                    // fixed at 1.0.
                    levels.Add(new LevelOption(code, GetDefaultName(code), GetDefaultDesc(code),
                        GetDefaultDiscount(code), 1.0m));
                }
            }

            return levels;
        }
    }

    /// <summary>
    /// 等级选项记录
    /// </summary>
    private record LevelOption(int Code, string Name, string Desc, decimal DiscountRate, decimal PointsMultiplier);

    /// <summary>
    /// Sequence numbers are constant literals that Blazor uses to diff renders, so each must stay
    /// fixed at its position in the code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Drawer>(0);
        // The Drawer Title parameter is a OneOf, so the string is cast to that type explicitly.
        builder.AddAttribute(1, "Title", (OneOf<RenderFragment, string>)DrawerTitle);
        builder.AddAttribute(2, "Width", (object)520);
        builder.AddAttribute(3, "Visible", (object)Visible);
        // Closing from the drawer's own close control goes through OnCloseClick so that state is
        // reset as well.
        builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, new Func<Task>(OnCloseClick)));
        builder.AddAttribute(5, "Placement", "right");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildDrawerBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// 抽屉内容
    /// </summary>
    private void BuildDrawerBody(RenderTreeBuilder builder)
    {
        // The wrapper div is always emitted; its content appears only when a member id is set.
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "adjust-drawer-body");
        if (MemberId != Guid.Empty)
        {
            // Member stays null while loading, and also when the entity was not found or loading
            // threw, so the spinner branch below stays visible in those cases.
            if (Member != null)
            {
                // 会员信息卡片
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "adjust-drawer-member-card integral");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "adjust-drawer-member-info");
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "adjust-drawer-member-avatar");
                // A null or empty name gives false for the lifted comparison, so the avatar shows
                // "?"; otherwise it shows the first character.
                builder.AddContent(15, Member.MemberName?.Length > 0 ? Member.MemberName[0].ToString() : "?");
                builder.CloseElement();
                builder.OpenElement(17, "div");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "adjust-drawer-member-name");
                builder.AddContent(20, Member.MemberName);
                builder.CloseElement();
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "adjust-drawer-member-code");
                builder.AddContent(24, Member.MemberCode);
                builder.AddMarkupContent(25, " · 累计消费 ¥");
                // N2 formats with group separators and two decimals, following the current
                // culture.
                builder.AddContent(26, Member.TotalConsumeAmt.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "adjust-drawer-member-assets");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "adjust-drawer-member-asset");
                builder.AddMarkupContent(32, "<span class=\"adjust-drawer-member-asset-label\">当前等级</span>");
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "adjust-drawer-member-asset-value");
                builder.AddContent(35, GetLevelName(Member.MemberLevel));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // 等级卡片
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "adjust-drawer-section");
                builder.AddMarkupContent(38, "<div class=\"adjust-drawer-section-title\">调整为（点击等级卡片选择）</div>");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "member-level-cards");
                // Reusing the same sequence numbers on each loop pass is the normal Blazor pattern
                // for repeated content.
                foreach (var level in EffectiveLevels)
                {
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class",
                        "member-level-card " + GetLevelClass(level.Code) + " " + (SelectedLevel == level.Code ? "active" : ""));
                    builder.AddAttribute(43, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SetLevel(level.Code)));
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "member-level-card-name");
                    builder.AddContent(46, level.Name);
                    builder.CloseElement();
                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "member-level-card-desc");
                    if (!string.IsNullOrEmpty(level.Desc))
                    {
                        builder.OpenElement(50, "div");
                        builder.AddContent(51, level.Desc);
                        builder.CloseElement();
                    }

                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "style", "font-size:10px; color:#bfbfbf; margin-top:2px;");
                    builder.AddMarkupContent(54, "折扣 ");
                    // Discount is shown with two decimals and the multiplier with one, e.g. 0.95
                    // gives "0.95" and 1.5 gives "1.5".
                    builder.AddContent(55, level.DiscountRate.ToString("0.00"));
                    builder.AddMarkupContent(56, " · 积分 ×");
                    builder.AddContent(57, level.PointsMultiplier.ToString("0.0"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();

                // 调整预览
                if (SelectedLevel != Member.MemberLevel)
                {
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "adjust-drawer-preview");
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "adjust-drawer-preview-item");
                    builder.AddMarkupContent(62, "<div class=\"adjust-drawer-preview-label\">调整前</div>");
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "class", "adjust-drawer-preview-value");
                    builder.AddContent(65, GetLevelName(Member.MemberLevel));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "adjust-drawer-preview-arrow");
                    builder.OpenComponent<Icon>(69);
                    builder.AddAttribute(70, "Type", "arrow-right");
                    builder.AddAttribute(71, "Theme", "outline");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", "adjust-drawer-preview-item");
                    builder.AddMarkupContent(75, "<div class=\"adjust-drawer-preview-label\">调整后</div>");
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class",
                        "adjust-drawer-preview-value " + (SelectedLevel > Member.MemberLevel ? "increase" : "decrease"));
                    builder.AddContent(78, GetLevelName(SelectedLevel));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // 调整原因
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "adjust-drawer-section");
                builder.AddMarkupContent(81, "<div class=\"adjust-drawer-section-title\">调整原因</div>");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "member-pill-group");
                builder.AddAttribute(84, "style", "margin-bottom:12px;");
                // Each pill's handler captures its own reason string; the active class follows
                // SelectedReason.
                foreach (var reason in ReasonOptions)
                {
                    builder.OpenElement(85, "div");
                    builder.AddAttribute(86, "class", "member-pill-btn " + (SelectedReason == reason ? "active" : ""));
                    builder.AddAttribute(87, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectReason(reason)));
                    builder.AddContent(88, reason);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.OpenComponent<TextArea>(90);
                builder.AddAttribute(91, "Rows", (object)2u);
                builder.AddAttribute(92, "Placeholder", "可输入备注（选填）");
                builder.AddAttribute(93, "Style", "width:100%;");
                builder.AddAttribute(94, "Value", (object)Remark);
                // ValueChanged and ValueExpression together stand in for the binding that
                // @bind-Value would generate, keeping Remark and the TextArea in sync.
                builder.AddAttribute(95, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, new Action<string>(value => Remark = value)));
                builder.AddAttribute(96, "ValueExpression", (Expression<Func<string>>)(() => Remark));
                builder.CloseComponent();
                builder.CloseElement();

                // 底部按钮
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "adjust-drawer-footer");
                builder.OpenComponent<Button>(99);
                builder.AddAttribute(100, "Type", "primary");
                builder.AddAttribute(101, "Block", (object)true);
                builder.AddAttribute(102, "Loading", (object)Saving);
                builder.AddAttribute(103, "Size", "large");
                // Disabled while the level is unchanged; OnSaveClick repeats the check itself.
                builder.AddAttribute(104, "Disabled", (object)(SelectedLevel == Member.MemberLevel));
                builder.AddAttribute(105, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSaveClick)));
                builder.AddAttribute(106, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(107, "确认调整等级");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "style", "display:flex;align-items:center;justify-content:center;height:200px;");
                builder.OpenComponent<Spin>(110);
                builder.AddAttribute(111, "Size", "large");
                builder.AddAttribute(112, "Tip", "加载会员信息...");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// A load happens only when the drawer is visible with a member id and the loaded member is
    /// missing or has a different id, so repeated parameter sets for the same member do not
    /// refetch.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Visible && MemberId != Guid.Empty)
        {
            if (Member == null || Member.Id != MemberId)
            {
                await LoadMember();
            }
        }
    }

    /// <summary>
    /// 加载会员信息及等级配置
    /// </summary>
    private async Task LoadMember()
    {
        try
        {
            // The data call runs on the thread pool, and the await resumes on the component's
            // context before state is assigned.
            var entity = await Task.Run(() => MemberDal.GetMemberEntityById(MemberId));
            if (entity != null)
            {
                Member = entity.Adapt<MemberDto>();
                // Starting the selection at the current level keeps the save button disabled until
                // another card is clicked.
                SelectedLevel = Member.MemberLevel;
            }

            // Configs are fetched even when the member entity is null; a null result becomes an
            // empty list so lookups keep working.
            var configs = await Task.Run(() => MemberDal.GetLevelConfigs());
            LevelConfigs = configs ?? new List<MemberLevelConfigEntity>();
        }
        catch (Exception ex)
        {
            // A thrown exception is only reported. If it comes from the member fetch, neither
            // Member nor LevelConfigs is updated.
            await Message.Error("加载会员信息失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Any code outside 1–3, including 0, gets the normal style.
    /// </summary>
    private string GetLevelClass(int code) => code switch
    {
        1 => "level-silver",
        2 => "level-gold",
        3 => "level-platinum",
        _ => "level-normal"
    };

    /// <summary>
    /// 获取默认等级描述（无配置时使用）
    /// </summary>
    private static string GetDefaultDesc(int code) => code switch
    {
        1 => "9.5 折优惠",
        2 => "9.0 折优惠",
        3 => "8.5 折优惠",
        _ => "基础权益"
    };

    /// <summary>
    /// 获取默认折扣率（无配置时使用）
    /// </summary>
    private static decimal GetDefaultDiscount(int code) => code switch
    {
        1 => 0.95m,
        2 => 0.90m,
        3 => 0.85m,
        _ => 1.00m
    };

    /// <summary>
    /// 获取默认等级名称（无配置时使用）
    /// </summary>
    private static string GetDefaultName(int code) => code switch
    {
        1 => "银卡会员",
        2 => "金卡会员",
        3 => "铂金会员",
        _ => "普通会员"
    };

    /// <summary>
    /// 选择调整后等级
    /// </summary>
    private void SetLevel(int level)
    {
        // Only state changes here; the EventCallback raised by the click causes the re-render that
        // moves the active class and preview.
        SelectedLevel = level;
    }

    /// <summary>
    /// 选择调整原因（自动填充备注）
    /// </summary>
    private void SelectReason(string reason)
    {
        SelectedReason = reason;
        // The remark is prefilled only while blank, so typed text is kept. Clicking reason A and
        // then B leaves Remark as A while B is highlighted.
        if (string.IsNullOrWhiteSpace(Remark))
        {
            Remark = reason;
        }
    }

    /// <summary>
    /// 保存等级调整
    /// </summary>
    private async Task OnSaveClick()
    {
        // This repeats the disabled-button rule in case the handler runs anyway.
        if (Member == null) return;
        if (SelectedLevel == Member.MemberLevel)
        {
            await Message.Warning("请选择新的等级");
            return;
        }

        // Both level names resolve through GetLevelName, so configured names appear in the prompt;
        // cancelling leaves all state unchanged.
        var confirm = await Message.ConfirmAsync(
            $"确认将「{Member.MemberName}」从「{GetLevelName(Member.MemberLevel)}」调整为「{GetLevelName(SelectedLevel)}」？",
            "等级调整", "确认调整", "取消", "primary");
        if (!confirm) return;

        // Blazor re-renders at the handler's first yielding await, so the button shows its loading
        // state while the update runs.
        Saving = true;
        try
        {
            // Only id, level and Remark are sent; Member.Id matches MemberId because the member
            // was loaded by that id.
            var success = await Task.Run(() =>
                MemberDal.UpdateMemberLevel(new UpdateMemberLevelParam
                {
                    Id = Member.Id,
                    MemberLevel = SelectedLevel,
                    Remark = Remark
                }));

            // A false result is reported like an exception, and the drawer stays open with the
            // selection kept.
            if (success)
            {
                await Message.Success("等级调整成功");
                // The parent is notified before closing, while Member is still set.
                await OnAdjusted.InvokeAsync();
                // Closing after success clears the member, so the next open reloads fresh data.
                await OnCloseClick();
            }
            else
            {
                await Message.Error("等级调整失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error("等级调整失败: " + ex.Message);
        }
        finally
        {
            // Runs on success, failure and exception alike, so the button never stays in its
            // loading state.
            Saving = false;
        }
    }

    /// <summary>
    /// 关闭抽屉
    /// </summary>
    private async Task OnCloseClick()
    {
        // Clearing Member makes the next OnParametersSetAsync with Visible true reload, even for
        // the same member id.
        Member = null;
        SelectedLevel = 0;
        SelectedReason = "";
        Remark = "";
        // The drawer hides only once the parent applies false to Visible.
        await VisibleChanged.InvokeAsync(false);
    }

    private string GetLevelName(int level)
    {
        // Uses the first config with this code; a missing config or blank name falls back to
        // GetDefaultName, so with no configs loaded, code 2 gives the default code-2 name.
        var config = LevelConfigs.FirstOrDefault(x => x.LevelCode == level);
        if (config != null && !string.IsNullOrEmpty(config.LevelName))
            return config.LevelName;
        return GetDefaultName(level);
    }
}
