/*
 * Wraps an AntDesign DatePicker in a div, keeps a two-way bound Value, and adds a path for dates
 * typed as text. With MinValueAsEmpty and a DateTime or DateTime? TValue, rendering binds a
 * nullable picker that maps DateTime.MinValue to and from empty; otherwise it binds TValue
 * directly. DefaultNow fills an empty value with the current time once. After the first render,
 * unless the picker is disabled, a script module is imported and attached to the wrapper together
 * with a .NET reference that script uses to call CommitTextAsync; DisposeAsync detaches the module
 * and releases both references.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AntDesign;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using OneOf;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public partial class EditableDatePicker<TValue> : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The runtime is used only in OnAfterRenderAsync, to import and attach the script module.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get;
        set; }

    /// <summary>
    /// The reference is captured during render and handed to the script's attach and detach calls.
    /// </summary>
    private ElementReference WrapperRef;
    private DotNetObjectReference<EditableDatePicker<TValue>> DotNetRef;
    private IJSObjectReference Module;
    /// <summary>
    /// This flag is set before the default is applied, so DefaultNow acts at most once per
    /// instance, even if a later parameter set passes an empty value again.
    /// </summary>
    private bool DefaultNowApplied;
    /// <summary>
    /// The flag is checked after the import await and is set first thing in DisposeAsync.
    /// </summary>
    private bool Disposed;

    /// <summary>
    /// 当前值（双向绑定）。
    /// </summary>
    [Parameter]
    public TValue Value
    {
        get; set;
    }

    /// <summary>
    /// 值变化事件（双向绑定）。
    /// </summary>
    [Parameter]
    public EventCallback<TValue> ValueChanged
    {
        get; set;
    }

    /// <summary>
    /// 输入格式。
    /// </summary>
    [Parameter]
    public string Format { get; set; } = "yyyy-MM-dd";

    /// <summary>
    /// 选择器类型。
    /// </summary>
    [Parameter]
    public string Picker { get; set; } = "date";

    /// <summary>
    /// 是否禁用。
    /// </summary>
    [Parameter]
    public bool Disabled
    {
        get; set;
    }

    /// <summary>
    /// 是否显示时间。
    /// </summary>
    [Parameter]
    public bool ShowTime
    {
        get; set;
    }

    /// <summary>
    /// 容器样式（用于覆盖 .ant-picker 的宽度）。
    /// </summary>
    [Parameter]
    public string Style
    {
        get; set;
    }

    /// <summary>
    /// 容器 class。
    /// </summary>
    [Parameter]
    public string Class
    {
        get; set;
    }

    /// <summary>
    /// 占位提示。
    /// </summary>
    [Parameter]
    public string Placeholder
    {
        get; set;
    }

    /// <summary>
    /// 是否允许清除。
    /// </summary>
    [Parameter]
    public bool AllowClear
    {
        get; set;
    }

    /// <summary>
    /// 初始为空时（Value 是"空"值）是否自动把 Value 置为当前日期时间，
    /// 等价于"默认选中今天/当前时间"。
    /// </summary>
    [Parameter]
    public bool DefaultNow { get; set; }

    /// <summary>
    /// 为 true 且 TValue 为 DateTime 或 DateTime? 时，改用可空日期选择器渲染；
    /// 清空时 DateTime 类型回写 DateTime.MinValue。
    /// </summary>
    [Parameter]
    public bool MinValueAsEmpty { get; set; }

    /// <summary>
    /// Example: Style "width:200px;" gives "display:inline-block;width:200px;", while a blank Style
    /// gives full width.
    /// </summary>
    private string ContainerStyle => string.IsNullOrWhiteSpace(Style) ? "display:inline-block;width:100%;" : "display:inline-block;" + Style;

    private bool UseMinValueEmptyShim => MinValueAsEmpty && (typeof(TValue) == typeof(DateTime) || typeof(TValue) == typeof(DateTime?));

    /// <summary>Value as the nullable date the shim binds: DateTime.MinValue and null show as empty.</summary>
    private DateTime? ShimValue => Value is DateTime dt && dt != DateTime.MinValue ? dt : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "editable-datepicker");
        builder.AddAttribute(2, "style", ContainerStyle);
        builder.AddElementReferenceCapture(3, value => WrapperRef = value);
        // Both branches pass the same settings. They differ only in the picker's type argument,
        // the bound value and the change handler, and they use separate sequence numbers.
        if (UseMinValueEmptyShim)
        {
            builder.OpenComponent<DatePicker<DateTime?>>(4);
            builder.AddAttribute(5, "Value", ShimValue);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, OnShimValueChanged));
            builder.AddAttribute(7, "Format", Format);
            // Setting InputReadOnly to false keeps the input typeable.
            builder.AddAttribute(8, "InputReadOnly", false);
            // Disabled, ShowTime and Placeholder are cast to the OneOf union types that these
            // DatePicker parameters take.
            builder.AddAttribute(9, "Disabled", (OneOf<bool, bool[]>)Disabled);
            builder.AddAttribute(10, "ShowTime", (OneOf<bool, string>)ShowTime);
            builder.AddAttribute(11, "Picker", Picker);
            builder.AddAttribute(12, "AllowClear", AllowClear);
            builder.AddAttribute(13, "Class", Class);
            builder.AddAttribute(14, "Style", "width:100%;");
            builder.AddAttribute(15, "Placeholder", (OneOf<string, string[]>)Placeholder);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DatePicker<TValue>>(16);
            builder.AddAttribute(17, "Value", Value);
            builder.AddAttribute(18, "ValueChanged", EventCallback.Factory.Create<TValue>(this, OnValueChangedInternal));
            builder.AddAttribute(19, "Format", Format);
            builder.AddAttribute(20, "InputReadOnly", false);
            builder.AddAttribute(21, "Disabled", (OneOf<bool, bool[]>)Disabled);
            builder.AddAttribute(22, "ShowTime", (OneOf<bool, string>)ShowTime);
            builder.AddAttribute(23, "Picker", Picker);
            builder.AddAttribute(24, "AllowClear", AllowClear);
            builder.AddAttribute(25, "Class", Class);
            builder.AddAttribute(26, "Style", "width:100%;");
            builder.AddAttribute(27, "Placeholder", (OneOf<string, string[]>)Placeholder);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // This runs on every parameter set, but the flag and the emptiness check limit it to the
        // first time an empty value arrives.
        if (DefaultNow && !DefaultNowApplied && IsValueEmpty())
        {
            DefaultNowApplied = true;
            await ApplyDefaultNowAsync();
        }

        await base.OnParametersSetAsync();
    }

    private bool IsValueEmpty()
    {
        // DateTime? and DateTime both reduce to DateTime here. A null value counts as empty before
        // any type check runs.
        var targetType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        if (Value is null)
        {
            return true;
        }

        if (targetType == typeof(DateTime))
        {
            // default(DateTime) equals DateTime.MinValue, so a MinValue placeholder counts as
            // empty.
            return Value is DateTime dt && dt == default;
        }

        if (targetType == typeof(DateTimeOffset))
        {
            return Value is DateTimeOffset dto && dto == default;
        }

        // Any other TValue is never treated as empty, so DefaultNow has no effect on it.
        return false;
    }

    private async Task ApplyDefaultNowAsync()
    {
        var targetType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        TValue newValue;
        if (targetType == typeof(DateTime))
        {
            newValue = (TValue)(object)DateTime.Now;
        }
        else if (targetType == typeof(DateTimeOffset))
        {
            newValue = (TValue)(object)DateTimeOffset.Now;
        }
        else
        {
            // Unsupported types leave Value unchanged, and because DefaultNowApplied is already
            // set, this is not retried.
            return;
        }

        // Value is set locally first, so the picker shows the new time even when no parent binds
        // ValueChanged.
        Value = newValue;
        if (ValueChanged.HasDelegate)
        {
            await ValueChanged.InvokeAsync(newValue);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Disabled is read only on the first render, so a picker first rendered disabled never
        // gets the script attached later.
        if (firstRender && !Disabled)
        {
            try
            {
                // The reference is created before the import, so DisposeAsync can release it even
                // if the import or the attach throws.
                DotNetRef = DotNetObjectReference.Create(this);
                var module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/editable-datepicker.js");
                // 组件若在 await 期间已被销毁，则放弃当前导入。
                if (Disposed) { try { await module.DisposeAsync(); } catch { } return; }
                // Module is stored before the attach call, so if attach throws, DisposeAsync still
                // tries to detach and dispose it.
                Module = module;
                await Module.InvokeVoidAsync("attach", WrapperRef, DotNetRef);
            }
            catch (ObjectDisposedException)
            {
                // 渲染期间被销毁，忽略
            }
            catch (JSDisconnectedException)
            {
                // 页面已关闭，连接断开，忽略
            }
            catch (JSException)
            {
                // 其他 JS 互操作异常，忽略（不影响组件卸载）
            }
        }
    }

    private async Task OnShimValueChanged(DateTime? v)
    {
        // Example: clearing a DateTime-bound picker yields null, which becomes DateTime.MinValue,
        // and ShimValue then shows that as empty again. For a DateTime? TValue, null stays null.
        TValue converted = typeof(TValue) == typeof(DateTime)
            ? (TValue)(object)(v ?? DateTime.MinValue)
            : (v is DateTime dt ? (TValue)(object)dt : default!);
        await OnValueChangedInternal(converted);
    }

    private async Task OnValueChangedInternal(TValue v)
    {
        // Updating Value before the callback keeps the display correct even without a bound
        // ValueChanged.
        Value = v;
        if (ValueChanged.HasDelegate)
        {
            await ValueChanged.InvokeAsync(v);
        }
    }

    [JSInvokable]
    public async Task CommitTextAsync(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        DateTime? dt = null;
        // Text that matches Format exactly under the invariant culture is taken first. Otherwise a
        // general parse with the current culture is tried, and text that neither parse accepts is
        // ignored.
        if (DateTime.TryParseExact(text, Format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
        {
            dt = parsed;
        }
        else if (DateTime.TryParse(text, out var parsed2))
        {
            dt = parsed2;
        }

        if (dt is null)
        {
            return;
        }

        var targetType = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        TValue converted;
        if (targetType == typeof(DateTime))
        {
            converted = (TValue)(object)dt.Value;
        }
        else if (targetType == typeof(DateTimeOffset))
        {
            // A parsed value whose Kind is Unspecified takes the machine's local offset in this
            // constructor.
            converted = (TValue)(object)new DateTimeOffset(dt.Value);
        }
        else
        {
            return;
        }

        // If the parsed value equals the current one, the callback and the rerender are skipped.
        if (!EqualityComparer<TValue>.Default.Equals(Value, converted))
        {
            Value = converted;
            if (ValueChanged.HasDelegate)
            {
                await ValueChanged.InvokeAsync(converted);
            }

            // A call that comes from JavaScript is not a Blazor event handler, so the rerender has
            // to be requested explicitly.
            StateHasChanged();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // 先同步设 Disposed，使仍在等待导入的 OnAfterRenderAsync 放弃后续挂载。
        Disposed = true;

        // Module is null when the script was never attached, for example when the picker was first
        // rendered disabled or the import failed.
        if (Module is not null)
        {
            try
            {
                // Detach runs before the module is disposed, because the call needs a live module
                // reference.
                await Module.InvokeVoidAsync("detach", WrapperRef);
            }
            catch
            {
                // ignore（元素可能已从 DOM 移除）
            }

            try
            {
                await Module.DisposeAsync();
            }
            catch
            {
                // ignore
            }
        }

        // The reference is released last, after which the script can no longer call
        // CommitTextAsync. It is null when the first render was disabled.
        DotNetRef?.Dispose();
    }
}
