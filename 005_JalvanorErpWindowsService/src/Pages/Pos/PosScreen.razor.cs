/*
 * Customer-facing second-screen page that reads the terminal key from the query string, stores it
 * in the terminal context and subscribes to screen pushes under that key and to settings changes.
 * Each render reads the current display data and settings afresh, so both callbacks only need to
 * request a re-render. When the URL has no posId, the settings context follows the key of the most
 * recent push, while display data is still read under the empty key. A JavaScript tips module is
 * loaded after the first render and refreshed on later renders. Disposal removes both
 * subscriptions and releases the module.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// 顾客副屏页：纯展示，不掺和主收银的事。
///
/// 独立顶层路由：
///   /pos/screen?posId=POS-001    posId 缺省为空。
///
/// 实时刷新机制：
///   把本页注册为 PosSecondScreenService 的一个订阅者（按 posId 分桶），推送到达时
///   调 InvokeAsync(StateHasChanged) 重渲染。直接在不属于 Renderer 上下文的回调里调组件
///   方法但不 InvokeAsync，会抛"The current thread is not associated
///   with the Dispatcher"异常。
/// </summary>
[Route("/pos/screen")]
[Layout(typeof(PosLayout))]
public partial class PosScreen : ComponentBase, IAsyncDisposable
{
    [Inject] private PosSecondScreenService ScreenService { get; set; } = default!;
    [Inject] private PosSettingsService PosSettings { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private Jalvanor.Erp.Models.Common.Interfaces.IPosTerminalContext PosTerminalCtx { get; set; } = default!;

    private string PosId = string.Empty;

    /// <summary>已采纳的推送收银机键（副屏未带 posId 时使用）。</summary>
    private string AdoptedSettingsPosId = string.Empty;

    // ─── 小贴士 JS 模块 ───
    private ElementReference RootRef;
    private ElementReference CanvasRef, DotsRef;
    private IJSObjectReference? TipsModule;

    /// <summary>
    /// Re-fetched from the service on every access, so one render may call GetData several times;
    /// the key is always PosId, which is fixed after OnInitialized.
    /// </summary>
    private ScreenDisplayData Data => ScreenService.GetData(PosId);

    /// <summary>模板 key（default / minimal / event），驱动 data-template 属性切换视觉。</summary>
    private string TemplateKey => PosScreenTemplates.Get(PosSettings.Current.SecondScreenTemplate).Key;

    /// <summary>副屏是否显示价格。</summary>
    private bool ShowPrices => PosSettings.Current.ShowSecondScreenPrices;

    /// <summary>命名门店（标题）。</summary>
    private string StoreName => string.IsNullOrWhiteSpace(Data.StoreName) ? "示例药店" : Data.StoreName;

    // ─── 状态计算 ───

    /// <summary>副屏背景图相对路径。</summary>
    private string BackgroundUrl => PosSettings.Current.SecondScreenBackgroundUrl ?? "";

    /// <summary>群聊二维码相对路径。</summary>
    private string GroupQrUrl => PosSettings.Current.SecondScreenGroupQrUrl ?? "";

    /// <summary>收款码二维码相对路径。</summary>
    private string PayQrUrl => PosSettings.Current.SecondScreenPayQrUrl ?? "";

    /// <summary>是否有任何自定义二维码（群聊码或收款码均可控制显示）。</summary>
    private bool HasAnyQr => !string.IsNullOrEmpty(GroupQrUrl) || !string.IsNullOrEmpty(PayQrUrl);

    /// <summary>驱动 data-state 属性的状态键。</summary>
    private string StateKey => Data.State switch
    {
        ScreenDisplayState.Idle => "idle",
        ScreenDisplayState.Transaction => "transaction",
        ScreenDisplayState.Payment => "payment",
        ScreenDisplayState.Complete => "complete",
        _ => "idle",
    };

    /// <summary>温馨提示文案（标题, 第一行, 第二行），随副屏状态切换。</summary>
    private (string Title, string Line1, string Line2) WarmCopy => Data.State switch
    {
        ScreenDisplayState.Transaction => ("用药咨询", "如需用药指导，请咨询执业药师", "合理用药 · 健康生活"),
        ScreenDisplayState.Payment => ("专业健康 · 用心服务", "感谢您的信任与支持！", "祝您早日康复！"),
        ScreenDisplayState.Complete => ("关爱健康 · 呵护生活", "感谢您的光临！", "祝您身体健康！"),
        _ => ("关爱健康 · 呵护生活", "欢迎光临！", "祝您健康每一天！"),
    };

    protected override void OnInitialized()
    {
        // PosId 取 query ?posId=，缺省为空。
        try
        {
            // ParseQueryString accepts the leading '?' of the query, so a URL such as
            // "/pos/screen?posId=POS-001" yields PosId "POS-001"; a missing parameter gives null,
            // which falls back to empty.
            var q = System.Web.HttpUtility.ParseQueryString(Navigation.ToAbsoluteUri(Navigation.Uri).Query);
            PosId = q.Get("posId") ?? string.Empty;
        }
        catch { PosId = string.Empty; }
        // 把 URL 上的 posId 写进终端上下文，供 PosSettingsService 按收银机解析副屏设置。
        try { PosTerminalCtx.Set(PosId, string.Empty); } catch { }
        // The key passed here must match the one given to Unsubscribe in DisposeAsync; both use
        // PosId, which is not reassigned afterwards.
        ScreenService.Subscribe(PosId, OnScreenDataChanged);
        PosSettings.OnChanged += OnSettingsChanged;
    }

    /// <summary>
    /// 首次渲染后导入 js/pos-screen-tips.js 并初始化小贴士轮播；之后每次渲染刷新强调色。
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // The tip titles are collected up front and passed to init as a plain string
                // array.
                var tips = PosScreenContent.All.Select(x => x.Title).ToArray();
                TipsModule = await JS.InvokeAsync<IJSObjectReference>(
                    "import", "./js/pos-screen-tips.js");
                // The element references are only bound after the first render, which is why the
                // import and init happen here rather than in OnInitialized.
                await TipsModule.InvokeVoidAsync("init", CanvasRef, DotsRef, RootRef, tips);
            }
            else if (TipsModule is not null)
            {
                // Runs on every later render, including each one caused by a push or a settings
                // change.
                await TipsModule.InvokeVoidAsync("refreshAccent");
            }
        }
        catch
        {
            // JS 模块或渲染链路异常不阻断重绘
        }
    }

    /// <summary>
    /// 推送回调：必要时先采纳推送的收银机键，再在 Dispatcher 上下文中重渲染。
    /// </summary>
    private async void OnScreenDataChanged()
    {
        // Adoption runs before the re-render, so the render it triggers already sees settings for
        // the adopted key.
        AdoptSettingsBucketIfNeeded();
        try
        {
            // An async void method has no caller to observe failures, so any exception from the
            // dispatch is swallowed here.
            await InvokeAsync(StateHasChanged);
        }
        catch { /* ignore */ }
    }

    /// <summary>
    /// 副屏 PosId 为空时，采纳最近一次推送的收银机键作为设置上下文；为空或已采纳时不操作。
    /// </summary>
    private void AdoptSettingsBucketIfNeeded()
    {
        if (!string.IsNullOrEmpty(PosId))
            return;

        var bucket = ScreenService.LastPushPosId;
        // Repeated pushes from the same key are skipped: pushes from POS-001, POS-001 and then
        // POS-002 adopt POS-001 once and then switch to POS-002.
        if (string.IsNullOrEmpty(bucket) || bucket == AdoptedSettingsPosId)
            return;

        // The handler is detached while the context is switched, so any OnChanged raised during
        // Set does not reach this page; the caller's own re-render covers the change.
        PosSettings.OnChanged -= OnSettingsChanged;
        AdoptedSettingsPosId = bucket;
        try
        {
            PosTerminalCtx.Set(bucket, string.Empty);
        }
        catch { }
        PosSettings.OnChanged += OnSettingsChanged;
    }

    /// <summary>Dispatcher 上下文中更新组件。<see cref="OnScreenDataChanged"/> 同理。</summary>
    private async void OnSettingsChanged()
    {
        try
        {
            await InvokeAsync(StateHasChanged);
        }
        catch { /* ignore */ }
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first stops further pushes from calling into a component that is being
        // torn down.
        ScreenService.Unsubscribe(PosId, OnScreenDataChanged);
        PosSettings.OnChanged -= OnSettingsChanged;
        try
        {
            if (TipsModule is not null)
            {
                // The module's own dispose is called before the reference is released, because the
                // reference cannot be used after DisposeAsync.
                await TipsModule.InvokeVoidAsync("dispose");
                await TipsModule.DisposeAsync();
            }
        }
        catch { }
    }

    // ─── UI 辅助 ───

    private static string ThumbKind(string? name)
    {
        name = name ?? string.Empty;
        // Checks run in order and the first match wins, so "胶囊" is tested before "片", and "口服液"
        // resolves to "liquid"; a null or unmatched name gives "box".
        if (name.Contains("口罩")) return "mask";
        if (name.Contains("胶囊")) return "capsule";
        if (name.Contains("液") || name.Contains("水") || name.Contains("乳") || name.Contains("浆")) return "liquid";
        if (name.Contains("膏") || name.Contains("贴")) return "patch";
        if (name.Contains("颗粒") || name.Contains("散") || name.Contains("冲剂")) return "granule";
        if (name.Contains("片") || name.Contains("丸")) return "pill";
        return "box";
    }
}
