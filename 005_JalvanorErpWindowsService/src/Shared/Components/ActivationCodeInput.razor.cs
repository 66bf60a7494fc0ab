using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 4×4 授权码分体输入框：统一的"激活码输入体验"，自动大写 / 过滤非法字符 / 4 位一段自动跳焦点。
    ///
    /// 状态真源仍然是 parent 的 Code 字符串（16 位，不含分隔符），
    /// 本组件只是把它拆成 4 段，让每段独立响应键入；所有提交 / 校验 / 读取都继续只看 parent 的字符串，不改契约。
    ///
    /// 输入清洗规则（任何路径最终都会过一次 CleanCode 清洗）：
    /// - 只保留 A-Z、a-z 和 0-9（其它字符直接丢弃）
    /// - 全部转大写（样式上也有 text-transform:uppercase）
    /// - 长度限制 16
    /// - 粘贴支持：用户在任意段粘贴带 `-` 的整串也能正确切段
    ///
    /// 焦点跳转：
    /// - 用户在当前段输入满 4 位时焦点自动跳到下一段（最后一段不跳）
    /// - 用户在当前段按 Backspace 且当前段为空时焦点跳回上一段
    ///
    /// 键盘续跳：
    /// - 用户按 Enter 触发 OnEnterPressed 回调（让 parent 组件可以触发"立即授权 / 保存"等动作）
    /// </summary>
    public partial class ActivationCodeInput : ComponentBase
    {
        [Parameter] public string Value { get; set; } = string.Empty;
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public bool Disabled { get; set; }
        /// <summary>用户按 Enter 时触发（通常用来接 sureAuthorize / sureServerConfig 等动作）</summary>
        [Parameter] public EventCallback OnEnterPressed { get; set; }

        private readonly string[] Segments = new[] { string.Empty, string.Empty, string.Empty, string.Empty };
        private readonly ElementReference[] SegmentRefs = new ElementReference[4];

        private string LastEmitted = string.Empty;

        protected override void OnParametersSet()
        {
            // parent 注入新的 Value（例如 SetAuthorizationCode 从库里读出来 / 切换账号），
            // 只在变化时重新切片，避免 oninput 回写进入死循环。
            var clean = CleanCode(Value ?? string.Empty);
            if (!string.Equals(clean, LastEmitted, StringComparison.Ordinal))
            {
                Distribute(clean);
                LastEmitted = clean;
            }
        }

        /// <summary>对外暴露：让 parent 可以在「打开弹窗时」把焦点扔到第一个空段上</summary>
        public async Task FocusFirstEmptyAsync()
        {
            // Default to the last segment when all four are full, so a complete code still gets a
            // focus target.
            var targetIndex = 3;
            for (var i = 0; i < 4; i++)
            {
                if (Segments[i].Length < 4)
                {
                    targetIndex = i;
                    break;
                }
            }
            try { await SegmentRefs[targetIndex].FocusAsync(); }
            catch { /* 组件卸载或未渲染时 focus 会抛错，忽略即可 */ }
        }

        private async Task OnSegmentInput(int index, ChangeEventArgs e)
        {
            var raw = e.Value?.ToString() ?? string.Empty;
            var clean = CleanCode(raw);

            // A paste of 16 or more cleaned characters replaces every segment, whatever box it
            // landed in; characters past 16 are dropped.
            if (clean.Length >= 16)
            {
                // 粘贴进来超过 16 位，直接分发并把焦点停在最后一段
                Distribute(clean.Substring(0, 16));
            }
            else if (clean.Length > 4)
            {
                // 在某段中途黏贴了一段较长的内容（含 -）。把剩余拼到此段起往后顺延。
                var leading = string.Concat(Segments.Take(index));
                // Segments before this box are kept and the pasted text flows on from here, so
                // pasting "ABCDEFGH" into box 1 with box 0 = "WXYZ" gives WXYZ-ABCD-EFGH-"".
                Distribute(leading + clean);
            }
            else
            {
                // Only this box changes for input of up to 4 characters; later boxes are not
                // shifted.
                Segments[index] = clean;
            }

            // Emit before the DOM resync so LastEmitted already matches when the parent feeds the
            // value back, and OnParametersSet does not redistribute.
            await EmitAsync();
            await ForceEditedBoxDomSyncAsync(index, raw);

            // After a multi-segment paste the focus goes to the first box that is not full, rather
            // than to the next box.
            if (clean.Length > 4)
            {
                await FocusFirstEmptyAsync();
            }
            else if (Segments[index].Length == 4 && index < 3)
            {
                // 当前段输完 → 跳下一段
                try { await SegmentRefs[index + 1].FocusAsync(); }
                catch { /* 忽略 */ }
            }
        }

        /// <summary>
        /// 强制把"正在编辑中的那一段"的 DOM 显示值重置为 Segments[index]。
        ///
        /// 为什么需要这一步：Blazor Server 上，用户在 input 里通过 IME / 输入法选字 / 快速粘贴时，
        /// 偶尔会出现「Blazor 这边已经把真实值写回、但浏览器那边 input 元素的显示值没跟着更新」的现象。
        /// 由于组件内的值在两次渲染之间没有变化，Blazor 不会重新写 input.value，DOM 仍旧停在用户原始键入的那个值上。
        ///
        /// 手段：先把 Segments[index] 设成 raw（用户真实输入的清洗前快照）并重渲；
        /// 再紧接着把 Segments[index] 还原为清洗后的 target，再次触发一次 state change ——
        /// 此时 Blazor 比对出差异，把 input.value 设为 target。
        /// 两次 render 之间有一次 await Task.Yield()，确保第一份 raw 有机会真正刷到浏览器。
        /// </summary>
        private async Task ForceEditedBoxDomSyncAsync(int index, string domRaw)
        {
            // Segments[index] already holds the cleaned text here; raw is the text the browser
            // showed before cleaning, e.g. "ab-" against "AB".
            var target = Segments[index];
            if (string.Equals(domRaw, target, StringComparison.Ordinal))
            {
                return; // 双方一致，本次 render 已刷到 DOM，不需要额外抖动
            }

            // Rendering raw first makes the next render see a difference, so Blazor writes the
            // cleaned value into input.value.
            Segments[index] = domRaw;
            StateHasChanged();

            await Task.Yield(); // 给 server→browser diff frame 一个刷新窗口

            Segments[index] = target;
            StateHasChanged();
        }

        private async Task OnSegmentKeyDown(int index, KeyboardEventArgs e)
        {
            // Enter is handled before Backspace and returns, so it never moves focus.
            if (e.Key == "Enter")
            {
                if (OnEnterPressed.HasDelegate)
                {
                    await OnEnterPressed.InvokeAsync();
                }
                return;
            }

            // Backspace 时当前段为空且还有前一段，
            // 把焦点提到前一段；让用户能顺着 Backspace 一路回退而不需要先手动点回去
            if (e.Key == "Backspace" && Segments[index].Length == 0 && index > 0)
            {
                try { await SegmentRefs[index - 1].FocusAsync(); }
                catch { /* 忽略 */ }
            }
        }

        private void Distribute(string clean)
        {
            // Input longer than 16 is cut; a shorter input leaves trailing segments partial or
            // empty, e.g. 6 characters give "ABCD", "EF", "", "".
            var text = clean.Length > 16 ? clean.Substring(0, 16) : clean;
            for (var i = 0; i < 4; i++)
            {
                var start = i * 4;
                Segments[i] = start < text.Length
                    ? text.Substring(start, Math.Min(4, text.Length - start))
                    : string.Empty;
            }
        }

        private async Task EmitAsync()
        {
            // Set before invoking the callback so the echoed Value is recognised as this
            // component's own output.
            LastEmitted = Combined();
            await ValueChanged.InvokeAsync(LastEmitted);
        }

        private string Combined()
            => string.Concat(Segments);

        private static string CleanCode(string raw)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return string.Empty;
            }
            var buffer = new System.Collections.Generic.List<char>(raw.Length);
            foreach (var ch in raw)
            {
                // Only ASCII letters and digits pass; full-width or accented characters and
                // separators such as '-' are dropped.
                if (ch is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9'))
                {
                    // ToUpperInvariant keeps the uppercasing independent of the server culture.
                    buffer.Add(char.ToUpperInvariant(ch));
                }
            }
            return new string(buffer.ToArray());
        }
    }
}
