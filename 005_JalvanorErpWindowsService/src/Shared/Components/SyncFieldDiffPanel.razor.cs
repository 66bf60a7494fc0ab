/*
 * Shows a table comparing each field's local value with its remote value, lets the user tick which
 * fields to overwrite, and hands the ticked keys to OnConfirm. The ticked state lives on the
 * DiffRow objects themselves. The row checkboxes and the three toolbar links (all, none, differing
 * only) therefore change the caller's Rows list in place, and each handler re-renders so the
 * footer count and button follow. A row counts as different when its values differ after null is
 * treated as empty. Differing rows get the sfd-diff style on the remote cell, and equal rows get
 * sfd-same. The footer shows ticked over total and disables confirm when nothing is ticked.
 * OnConfirmClick repeats that check before raising the callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 同步字段差异选择面板：展示本地字段与远端字段的并排对比，每行可勾选；
    /// 点「确认覆盖」回调已勾选字段的 key 集合。用于同步前决定要覆盖哪些字段。
    /// </summary>
    public class SyncFieldDiffPanel : ComponentBase
    {
        /// <summary>一行差异记录。</summary>
        public class DiffRow
        {
            /// <summary>字段唯一标识</summary>
            public string Key { get; set; } = "";
            /// <summary>字段显示名</summary>
            public string Label { get; set; } = "";
            /// <summary>本地当前值</summary>
            public string? LocalValue { get; set; } = "";
            /// <summary>远端同步值</summary>
            public string? RemoteValue { get; set; } = "";
            /// <summary>是否被选中（勾选后才会被覆盖。加默认值避免每次构造都要显式设置。）</summary>
            public bool Selected { get; set; } = true;
        }

        /// <summary>
        /// Rows are held by reference, so the Selected flags the panel toggles are visible to the
        /// caller's objects. Every DiffRow starts with Selected true, so confirming without
        /// touching anything passes every key.
        /// </summary>
        [Parameter] public List<DiffRow> Rows { get; set; } = new();
        /// <summary>
        /// Receives a set, so rows that share a Key produce a single entry.
        /// </summary>
        [Parameter] public EventCallback<HashSet<string>> OnConfirm { get; set; }
        [Parameter] public string ConfirmText { get; set; } = "确认覆盖";

        /// <summary>已勾选的数量</summary>
        private int SelectedCount => Rows.Count(r => r.Selected);

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "sfd-panel");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "sfd-toolbar");
            __builder.AddMarkupContent(4, "<span class=\"sfd-tip\">已勾选字段会<strong>覆盖</strong>本地值；未勾选字段保持不变。</span>\n        ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "sfd-links");
            __builder.OpenElement(7, "a");
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
            __builder.AddMarkupContent(9, "全选");
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n            ");
            __builder.OpenElement(11, "a");
            __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectNone));
            __builder.AddMarkupContent(13, "全不选");
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n            ");
            __builder.OpenElement(15, "a");
            __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectDiffOnly));
            __builder.AddMarkupContent(17, "仅选有差异");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\n\n    ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "sfd-tablewrap");
            __builder.OpenElement(21, "table");
            __builder.AddAttribute(22, "class", "table table-bordered sfd-table");
            __builder.AddMarkupContent(23, "<thead><tr><th style=\"width:56px; text-align:center;\">覆盖</th>\n                    <th style=\"width:150px;\">字段</th>\n                    <th>当前值（本地）</th>\n                    <th>同步值（远端）</th></tr></thead>\n            ");
            __builder.OpenElement(24, "tbody");
            // The loop reuses sequence numbers 25–42 for every row, so rows are matched on
            // re-render by their position in Rows.
            for (int i = 0; i < Rows.Count; i++)
            {
                // The lambda below must capture this per-row copy. Capturing i would see its final
                // value, Rows.Count, when clicked, and OnRowToggle would then ignore the click.
                int idx = i;
                var row = Rows[idx];
                // Uses ordinal comparison with null treated as "". So null vs "" is the same, but
                // "abc" vs "ABC" or a trailing space counts as different. SelectDiffOnly uses the
                // identical rule.
                bool isDiff = !string.Equals(row.LocalValue ?? "", row.RemoteValue ?? "");
                __builder.OpenElement(25, "tr");
                __builder.AddAttribute(26, "class", isDiff ? "" : "sfd-same");
                __builder.OpenElement(27, "td");
                __builder.AddAttribute(28, "style", "text-align:center;");
                __builder.OpenElement(29, "input");
                __builder.AddAttribute(30, "type", "checkbox");
                // The checked attribute reflects row.Selected on each render, and the onchange
                // handler below writes the user's change back into the row.
                __builder.AddAttribute(31, "checked", row.Selected);
                __builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnRowToggle(idx, e)));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(33, "\n                        ");
                __builder.OpenElement(34, "td");
                __builder.AddContent(35, row.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(36, "\n                        ");
                __builder.OpenElement(37, "td");
                // Null and empty both display as （空）, matching the comparison above, which also
                // treats them as equal.
                __builder.AddContent(38, string.IsNullOrEmpty(row.LocalValue) ? "（空）" : row.LocalValue);
                __builder.CloseElement();
                __builder.AddMarkupContent(39, "\n                        ");
                __builder.OpenElement(40, "td");
                __builder.AddAttribute(41, "class", isDiff ? "sfd-diff" : "");
                __builder.AddContent(42, string.IsNullOrEmpty(row.RemoteValue) ? "（空）" : row.RemoteValue);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\n\n    ");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "sfd-footer");
            __builder.OpenElement(46, "span");
            __builder.AddAttribute(47, "class", "sfd-count");
            __builder.AddMarkupContent(48, "已勾选 ");
            __builder.OpenElement(49, "b");
            // SelectedCount counts the Rows again on every render, so it reflects the latest
            // toggles without a separate stored counter.
            __builder.AddContent(50, SelectedCount);
            __builder.CloseElement();
            __builder.AddContent(51, " / ");
            __builder.AddContent(52, Rows.Count);
            __builder.AddMarkupContent(53, " 个字段");
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\n        ");
            __builder.OpenComponent<AntDesign.Button>(55);
            __builder.AddAttribute(56, "Type", "primary");
            // With no ticked rows, including an empty Rows list, the button is disabled.
            __builder.AddAttribute(57, "Disabled", SelectedCount == 0);
            __builder.AddAttribute(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmClick));
            __builder.AddAttribute(59, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(60, ConfirmText);
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\n\n");
            __builder.AddMarkupContent(62, "<style>\n    .sfd-panel { flex:1; display:flex; flex-direction:column; min-height:0; }\n    .sfd-toolbar { display:flex; justify-content:space-between; align-items:center; gap:16px;\n                   padding:10px 20px; border-bottom:1px solid var(--border-light, #d7e0dd); flex-shrink:0; }\n    .sfd-tip { font-size:13px; color:#5a6a66; }\n    .sfd-tip strong { color:#d4380d; }\n    .sfd-links { display:flex; gap:14px; white-space:nowrap; }\n    .sfd-links a { color:#1677ff; cursor:pointer; font-size:13px; }\n\n    .sfd-tablewrap { flex:1; overflow:auto; }\n    .sfd-table { margin:0; font-size:13px; width:100%; }\n    .sfd-table thead { background:var(--bg-well, #eef2f0); position:sticky; top:0; z-index:1; }\n    .sfd-table th { white-space:nowrap; }\n    .sfd-table td { word-break:break-all; }\n    .sfd-same { background:#fafafa; color:#8c8c8c; }\n    .sfd-diff { color:#d4380d; font-weight:500; }\n\n    .sfd-footer { display:flex; justify-content:flex-end; align-items:center; gap:16px;\n                  padding:10px 20px; border-top:1px solid var(--border-light, #d7e0dd); flex-shrink:0; }\n    .sfd-count { font-size:13px; color:#8c8c8c; }\n    .sfd-count b { color:#1677ff; }\n</style>");
        }

        #region 行级交互

        /// <summary>行级复选框 onchange 事件处理</summary>
        private void OnRowToggle(int idx, ChangeEventArgs e)
        {
            // Guards against an index that no longer exists, for example if Rows shrank after the
            // row was rendered.
            if (idx < 0 || idx >= Rows.Count) return;
            // A checkbox change carries a bool in e.Value, and a missing value is treated as
            // unticked.
            Rows[idx].Selected = (bool)(e.Value ?? false);
            StateHasChanged();
        }

        /// <summary>全选</summary>
        private void SelectAll()
        {
            foreach (var row in Rows)
                row.Selected = true;
            StateHasChanged();
        }

        /// <summary>全不选</summary>
        private void SelectNone()
        {
            foreach (var row in Rows)
                row.Selected = false;
            StateHasChanged();
        }

        /// <summary>仅勾选有差异的行（本地值与远端值不同）</summary>
        private void SelectDiffOnly()
        {
            // Ticks exactly the rows the table highlights as different, and unticks the rest.
            foreach (var row in Rows)
                row.Selected = !string.Equals(row.LocalValue ?? "", row.RemoteValue ?? "");
            StateHasChanged();
        }
        #endregion

        #region 确定

        private async Task OnConfirmClick()
        {
            // Builds the set from the rows ticked at click time. Duplicate keys collapse into one
            // entry.
            var selectedKeys = Rows
                .Where(r => r.Selected)
                .Select(r => r.Key)
                .ToHashSet();
            // Mirrors the disabled button, so OnConfirm is never raised with an empty set.
            if (selectedKeys.Count == 0) return;
            await OnConfirm.InvokeAsync(selectedKeys);
        }
        #endregion
    }
}
