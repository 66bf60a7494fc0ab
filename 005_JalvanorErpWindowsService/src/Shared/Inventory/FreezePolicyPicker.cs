/*
 * Offers the three freeze policies as a radio group with a name and a hint for each. The choice
 * goes back through the Value and ValueChanged pair so a parent can bind it two-way.
 * BuildRenderTree calls RenderOption once per policy, and each radio's change handler goes through
 * OnChange.
 */
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Inventory
{
    public class FreezePolicyPicker : ComponentBase
    {
        private const string PickerStyle = @"<style>
    .freeze-picker { display: flex; flex-direction: column; gap: 8px; }
    .fp-row label { display: flex; align-items: center; gap: 8px; cursor: pointer; padding: 6px 10px; border-radius: 4px; transition: background 0.15s; }
    .fp-row label:hover { background: #f0f5ff; }
    .fp-row input[type=radio] { accent-color: #1677ff; }
    .fp-name { font-weight: 600; color: #262626; }
    .fp-hint { font-size: 12px; color: #8c8c8c; }
</style>";

        [Parameter]
        public FreezePolicyEnum Value { get; set; }

        [Parameter]
        public EventCallback<FreezePolicyEnum> ValueChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "freeze-picker");
            RenderOption(builder, 2, FreezePolicyEnum.None, "None", "不冻结", "盘点期间 POS/进销存正常出入库（动态盘点）");
            RenderOption(builder, 3, FreezePolicyEnum.CategoryScope, "CategoryScope", "分类冻结", "仅冻结 CategoryFilter 指定分类的商品，其它正常销售");
            RenderOption(builder, 4, FreezePolicyEnum.WholeStore, "WholeStore", "整店冻结", "本店全部商品停止出入库（年度大盘）");
            builder.CloseElement();
            builder.AddMarkupContent(5, PickerStyle);
        }

        /// <summary>
        /// OpenRegion gives each option its own sequence space, so the helper reuses 0 to 14 on
        /// every call while the caller's sequence argument (2, 3, 4) keeps the options apart.
        /// </summary>
        private void RenderOption(RenderTreeBuilder builder, int sequence, FreezePolicyEnum policy, string value, string name, string hint)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fp-row");
            builder.OpenElement(2, "label");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "radio");
            // A shared name makes the browser treat the three inputs as one group, so checking one
            // unchecks the others.
            builder.AddAttribute(5, "name", "freezePolicy");
            builder.AddAttribute(6, "value", value);
            // Checked follows Value, so when a parent changes Value the selection moves on the
            // next render.
            builder.AddAttribute(7, "checked", Value == policy);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => OnChange(policy)));
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "fp-name");
            builder.AddContent(11, name);
            builder.CloseElement();
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "fp-hint");
            builder.AddContent(14, hint);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Value is set locally before notifying, so the radio stays on the new policy even if the
        /// parent does not write it back.
        /// </summary>
        private async Task OnChange(FreezePolicyEnum v)
        {
            Value = v;
            await ValueChanged.InvokeAsync(v);
        }
    }
}
