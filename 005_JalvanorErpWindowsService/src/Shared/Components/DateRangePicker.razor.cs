/*
 * Wraps an AntDesign RangePicker as a two-way bound start/end date pair. OnParametersSet copies
 * StartValue and EndValue into RangeValue, the array the picker shows. Changes from the picker and
 * text typed into its inputs both go through CommitRangeAsync. It moves the start to midnight and
 * the end to 23:59:59, writes back any changed end, and then raises OnChanged. After the first
 * render a JS module is imported and attached to the wrapper element with a .NET object reference,
 * so it can call CommitRangeTextAsync. DisposeAsync detaches the module and releases it and that
 * reference.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using OneOf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 日期区间输入组件(封装 AntDesign RangePicker + 预设区间 + 可手输)。
    ///
    /// ★ RangePicker 的 InputReadOnly 固定为 false,允许用户手动键入日期;
    ///   Format 同时用于显示与解析,日期模式默认 "yyyy-MM-dd"。
    ///
    /// ★ 预设:用 Ranges 字典做 AntDesign 自带预设按钮;Start 取当日 00:00:00、End 取当日 23:59:59,
    ///   确保查询「包含结束当天」。
    ///
    /// ★ 手输刷新:首次渲染后加载 JS 模块挂接到容器,由其把输入框文本转发到 .NET
    ///   CommitRangeTextAsync 自解析并触发 OnChanged。
    /// </summary>
    public class DateRangePicker : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Used only in OnAfterRenderAsync to import the daterange-picker.js module.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>开始日期(DateTime)</summary>
        [Parameter] public DateTime? StartValue { get; set; }
        /// <summary>
        /// Raised from CommitRangeAsync only when the normalized start differs from the current
        /// StartValue.
        /// </summary>
        [Parameter] public EventCallback<DateTime?> StartValueChanged { get; set; }

        /// <summary>结束日期(DateTime)</summary>
        [Parameter] public DateTime? EndValue { get; set; }
        [Parameter] public EventCallback<DateTime?> EndValueChanged { get; set; }

        /// <summary>任一端时间变化后的回调(读取 StartValue / EndValue 重查)</summary>
        [Parameter] public EventCallback OnChanged { get; set; }

        /// <summary>是否显示时间</summary>
        [Parameter] public bool ShowTime { get; set; }

        /// <summary>显示格式(日期模式默认 yyyy-MM-dd;其他场景可显式覆盖)</summary>
        [Parameter] public string Format { get; set; }

        /// <summary>实际 Format(用于显示与解析)</summary>
        private string EffectiveFormat
        {
            get
            {
                // An explicit Format takes precedence even when ShowTime is set. It is also the
                // exact pattern CommitRangeTextAsync tries first when parsing typed text.
                if (!string.IsNullOrWhiteSpace(Format))
                    return Format;
                return ShowTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd";
            }
        }

        /// <summary>Ranges 预设按钮</summary>
        private Dictionary<string, DateTime?[]> PresetRanges => BuildPresets();

        /// <summary>文本框水印(对应 AntDesign RangePicker.Placeholder,长度 2 = [start, end])</summary>
        [Parameter] public string StartPlaceholder { get; set; } = "开始日期";
        /// <summary>
        /// Index 0 of PlaceholderArray is the start input and index 1 the end input. The array is
        /// rebuilt on each render.
        /// </summary>
        [Parameter] public string EndPlaceholder { get; set; } = "结束日期";
        private string[] PlaceholderArray => new[] { StartPlaceholder, EndPlaceholder };

        /// <summary>允许清除</summary>
        [Parameter] public bool AllowClear { get; set; } = false;

        /// <summary>禁用</summary>
        [Parameter] public bool Disabled { get; set; }

        /// <summary>容器样式(宽度等)。不传时按 ShowTime 使用默认宽度</summary>
        [Parameter] public string Style { get; set; }

        /// <summary>容器附加的 CSS 类（SaleProfitList 传入）</summary>
        [Parameter] public string Class { get; set; }

        /// <summary>
        /// The picker's view value. Every assignment in this class replaces it with a new
        /// two-element array instead of mutating it.
        /// </summary>
        private DateTime?[] RangeValue = new DateTime?[2];

        private string ContainerStyle
        {
            get
            {
                // 容器使用 inline-flex 并垂直居中
                const string flex = "display:inline-flex;vertical-align:middle;";
                // A caller Style replaces the default width completely and is appended after the
                // flex prefix.
                if (!string.IsNullOrWhiteSpace(Style))
                    return $"{flex}{Style}";
                // 未指定样式时按是否显示时间给出默认宽度
                return $"{flex}width:{(ShowTime ? "400px" : "290px")};";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // For example, ShowTime true and Class "x" give "jalvanor-daterange with-time x".
            builder.AddAttribute(1, "class", "jalvanor-daterange" + (ShowTime ? " with-time" : "") + (string.IsNullOrWhiteSpace(Class) ? "" : " " + Class));
            builder.AddAttribute(2, "style", ContainerStyle);
            // WrapperRef is only valid after rendering, which is why attach and detach run from
            // OnAfterRenderAsync and DisposeAsync.
            builder.AddElementReferenceCapture(3, value => WrapperRef = value);
            builder.OpenComponent<RangePicker<DateTime?[]>>(4);
            builder.AddAttribute(5, "Value", RangeValue);
            builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<DateTime?[]>(this, OnRangeChangedAsync));
            builder.AddAttribute(7, "Format", EffectiveFormat);
            builder.AddAttribute(8, "Picker", "date");
            // ShowTime, Placeholder and Disabled are typed as OneOf unions on RangePicker, so the
            // plain values are cast to match.
            builder.AddAttribute(9, "ShowTime", (OneOf<bool, string>)ShowTime);
            builder.AddAttribute(10, "AllowClear", AllowClear);
            builder.AddAttribute(11, "InputReadOnly", false);
            // PresetRanges calls BuildPresets on every render, so "today" in the presets tracks
            // the current date.
            builder.AddAttribute(12, "Ranges", PresetRanges);
            builder.AddAttribute(13, "Placeholder", (OneOf<string, string[]>)PlaceholderArray);
            builder.AddAttribute(14, "Disabled", (OneOf<bool, bool[]>)Disabled);
            builder.AddAttribute(15, "Style", "width:100%;");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// RangeValue is rebuilt only when it no longer matches the bound parameters. When they
        /// match, the same array is passed back to the picker.
        /// </summary>
        protected override void OnParametersSet()
        {
            // 仅当外部值与当前视图值不等时才重建 RangeValue
            if (RangeValue == null
                || RangeValue.Length != 2
                || !NullableDateEquals(RangeValue[0], StartValue)
                || !NullableDateEquals(RangeValue[1], EndValue))
            {
                RangeValue = new DateTime?[] { StartValue, EndValue };
            }
        }

        /// <summary>
        /// Two nulls compare equal and null never equals a value. Non-null values are compared with
        /// DateTime equality.
        /// </summary>
        private static bool NullableDateEquals(DateTime? a, DateTime? b) => EqualityComparer<DateTime?>.Default.Equals(a, b);

        // ───────── 预设区间语义:日期级闭区间(含结束当天整天) ─────────
        // 结束日取"当天 23:59:59",起始日取当天 00:00:00。
        // 所有预设按钮与读回调统一走这两个归一化方法。
        private static DateTime StartOfDay(DateTime d) => d.Date;
        /// <summary>
        /// Any time on a given day maps to that day at 23:59:59. With the start at 00:00:00, the
        /// range is inclusive of the whole end day.
        /// </summary>
        private static DateTime EndOfDay(DateTime d) => d.Date.AddDays(1).AddSeconds(-1);

        /// <summary>预设区间(Ranges 字典,AntDesign 自带按钮)</summary>
        private Dictionary<string, DateTime?[]> BuildPresets()
        {
            // R applies the same start/end normalization that CommitRangeAsync uses.
            DateTime?[] R(DateTime s, DateTime f) => new DateTime?[] { StartOfDay(s), EndOfDay(f) };

            var today = DateTime.Today;
            // DayOfWeek 0=Sunday;转为"本周起始日=周一"的偏移
            var dow = (int)today.DayOfWeek;
            // Sunday is moved to 7 so the week starts on Monday. On Wednesday dow is 3 and
            // weekStart is today minus 2. On Sunday weekStart is today minus 6.
            if (dow == 0) dow = 7;
            var weekStart = today.AddDays(-(dow - 1));

            var startOfYear = new DateTime(today.Year, 1, 1);
            var monthStart = new DateTime(today.Year, today.Month, 1);

            // Spans count both ends. For example, "近7天" runs from today minus 6 through today,
            // which is 7 days.
            return new Dictionary<string, DateTime?[]>
            {
                ["近7天"] = R(today.AddDays(-6), today),
                ["近30天"] = R(today.AddDays(-29), today),
                ["本周"] = R(weekStart, today),
                ["本月"] = R(monthStart, today),
                ["本年度"] = R(startOfYear, today)
            };
        }

        // ───────── 区间变更 ─────────
        private async Task OnRangeChangedAsync(DateTime?[] value)
        {
            // RangePicker 值变更时,拆出两端交给 CommitRangeAsync
            var start = value != null && value.Length > 0 ? value[0] : null;
            // A null array or a missing element becomes null, so a cleared picker commits an empty
            // range.
            var end = value != null && value.Length > 1 ? value[1] : null;
            await CommitRangeAsync(start, end);
        }

        /// <summary>
        /// Both the picker path and the typed-text path end here.
        /// </summary>
        private async Task CommitRangeAsync(DateTime? rawStart, DateTime? rawEnd)
        {
            // ★ 归一化:① 开始 → 当日 00:00:00(StartOfDay);② 结束 → 当日 23:59:59(EndOfDay)
            var start = rawStart.HasValue ? (DateTime?)StartOfDay(rawStart.Value) : null;
            var end = rawEnd.HasValue   ? (DateTime?)EndOfDay(rawEnd.Value)     : null;

            // 先同步更新本组件的视图值
            RangeValue = new DateTime?[] { start, end };

            // Each end is compared after normalization, so a re-selection that lands on the same
            // day raises no Changed callback.
            if (!NullableDateEquals(StartValue, start))
            {
                StartValue = start;
                if (StartValueChanged.HasDelegate)
                    await StartValueChanged.InvokeAsync(start);
            }
            if (!NullableDateEquals(EndValue, end))
            {
                EndValue = end;
                if (EndValueChanged.HasDelegate)
                    await EndValueChanged.InvokeAsync(end);
            }
            // OnChanged fires on every commit, even when neither end changed.
            if (OnChanged.HasDelegate)
                await OnChanged.InvokeAsync();
        }

        /// <summary>
        /// Runs only on the first render and only if not disabled at that moment. A picker that is
        /// enabled later never gets the typed-text hook.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // ★ 手输刷新:首次渲染后加载 JS 模块(daterange-picker.js)并挂接到容器,
            // 由其把输入框文本转发到 .NET 自解析
            if (firstRender && !Disabled)
            {
                try
                {
                    // DotNetRef is created before the import awaits, so DisposeAsync can release
                    // it even if disposal happens mid-import.
                    DotNetRef = DotNetObjectReference.Create(this);
                    var m = await JS.InvokeAsync<IJSObjectReference>("import", "./js/daterange-picker.js");
                    // 组件已在加载期间释放时不再挂接,直接释放模块
                    if (Disposed)
                    {
                        // If the component was disposed during the import, the module is released
                        // and never attached.
                        try { await m.DisposeAsync(); } catch { }
                        return;
                    }
                    // Module is assigned only after the Disposed check, so DisposeAsync only
                    // detaches modules that were attached.
                    Module = m;
                    await m.InvokeVoidAsync("attach", WrapperRef, DotNetRef);
                }
                catch (ObjectDisposedException) { }        // 异步 attach 与 Dispose 竞态(组件在 await 期间已移除)
                catch (JSDisconnectedException) { }
                catch (JSException) { }
            }
        }

        /// <summary>供 daterange-picker.js 回调:两端各自解析文本(index 0=Start 输入框 / 1=End 输入框),
        /// 经 CommitRangeAsync 自解析并刷新视图(无需整条文本匹配格式)。</summary>
        [JSInvokable]
        public async Task CommitRangeTextAsync(int index, string text)
        {
            // Blank text is ignored, so clearing an input by keyboard does not clear the bound
            // value here.
            if (string.IsNullOrWhiteSpace(text)) return;   // 无文本时不处理
            DateTime? parsed = null;
            // 自解析:先按 EffectiveFormat 精确匹配,再退化为通用 DateTime.TryParse(手输灵活)
            DateTime parsedV;
            // The exact parse uses InvariantCulture. The fallback TryParse uses the current
            // culture, so loosely typed text can still be accepted.
            if (DateTime.TryParseExact(text, EffectiveFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedV))
                parsed = parsedV;
            else if (DateTime.TryParse(text, out var parsedV2))
                parsed = parsedV2;
            if (!parsed.HasValue) return;

            // The end not being edited keeps its current, already normalized value from
            // RangeValue.
            DateTime? s = RangeValue != null && RangeValue.Length > 0 ? RangeValue[0] : null;
            DateTime? e = RangeValue != null && RangeValue.Length > 1 ? RangeValue[1] : null;
            if (index == 0) s = parsed;   // Start 端
            else            e = parsed;   // End 端
            // The typed value is then normalized like a picked one. For example, a typed end time
            // of 10:00 becomes 23:59:59 of that day.
            await CommitRangeAsync(s, e);
            // This call arrives from JS rather than through a Blazor event handler, so a re-render
            // is requested explicitly.
            StateHasChanged();
        }

        private bool Disposed = false;
        private ElementReference WrapperRef;
        private DotNetObjectReference<DateRangePicker> DotNetRef;
        private IJSObjectReference Module;

        public async ValueTask DisposeAsync()
        {
            // Disposed is set first so that an OnAfterRenderAsync still awaiting the import sees
            // it.
            Disposed = true;
            if (Module != null)
            {
                // Detach runs before the module is disposed. Both are wrapped because the JS side
                // may already be gone.
                try { await Module.InvokeVoidAsync("detach", WrapperRef); } catch { }
                try { await Module.DisposeAsync(); } catch { }
            }
            DotNetRef?.Dispose();
        }
    }
}
