/*
 * Draws an editable table of goods from an earlier sale, where the user picks how many of each to
 * return. Those choices are written straight into the ReturnItemViewModel objects of the Items
 * list the parent passed in. For each row, the returnable amount is the bought quantity minus the
 * quantity already returned. A checkbox sets the row to all of that amount or none, and a stepper
 * moves it by one within 0 and that limit. After each change, OnItemChanged tells the parent,
 * which reads the updated rows itself. ShouldRender redraws when the rows, their count or the
 * summed return quantity differ from the last snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    public class PosReturnItemGrid : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "return-items-list");
            builder.AddAttribute(2, "role", "table");
            builder.AddAttribute(3, "aria-label", "退货商品列表");
            builder.AddMarkupContent(4,
                "<div class=\"ri-header\" role=\"row\">" +
                "<span class=\"ri-col-check\" role=\"columnheader\"></span>" +
                "<span class=\"ri-col-name\">商品名称</span>" +
                "<span class=\"ri-col-spec\">规格</span>" +
                "<span class=\"ri-col-price\">原售价</span>" +
                "<span class=\"ri-col-bought\">购买数量</span>" +
                "<span class=\"ri-col-returned\">已退数量</span>" +
                "<span class=\"ri-col-qty\">本次退货</span>" +
                "<span class=\"ri-col-amount\">退款金额</span></div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ri-body");
            builder.AddAttribute(7, "role", "rowgroup");
            for (int i = 0; i < Items.Count; i++)
            {
                // The loop counter is copied because a for-loop variable is shared by all
                // iterations, so the click lambdas below would otherwise all see the final value
                // of i.
                var idx = i;
                var item = Items[idx];
                // Example: bought 5 and already returned 2 gives 3. Bought 5 and returned 5 gives
                // 0, which shows the fully returned text instead of a stepper.
                var canReturnQty = item.OriginalQty - item.AlreadyReturnedQty;
                // A row counts as selected whenever any quantity is set, whether by the checkbox
                // or by the stepper.
                var isChecked = item.ReturnQty > 0;

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "ri-row " + (isChecked ? "checked" : ""));
                builder.AddAttribute(10, "role", "row");
                builder.AddAttribute(11, "aria-label", item.GoodName + " 购买" + item.OriginalQty + "个 退货" + item.ReturnQty + "个");

                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "ri-col-check");
                builder.OpenElement(14, "label");
                builder.AddAttribute(15, "class", "return-checkbox");
                builder.OpenElement(16, "input");
                builder.AddAttribute(17, "type", "checkbox");
                builder.AddAttribute(18, "checked", isChecked);
                // Checkbox change events carry a bool; a missing value is read as unchecked.
                builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnToggleItemClick(idx, (bool)(e.Value ?? false))));
                builder.CloseElement();
                builder.AddMarkupContent(20, "<span class=\"return-checkmark\"></span>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "ri-col-name");
                builder.AddAttribute(23, "title", item.GoodName);
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "ri-name-main");
                builder.AddContent(26, item.GoodName);
                if (!string.IsNullOrEmpty(item.TraceCode))
                {
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "return-trace-badge");
                    builder.AddAttribute(29, "title", "追溯码: " + item.TraceCode);
                    builder.AddMarkupContent(30,
                        "<svg width=\"10\" height=\"10\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\">" +
                        "<rect x=\"3\" y=\"3\" width=\"7\" height=\"7\"></rect><rect x=\"14\" y=\"3\" width=\"7\" height=\"7\"></rect>" +
                        "<rect x=\"3\" y=\"14\" width=\"7\" height=\"7\"></rect><rect x=\"14\" y=\"14\" width=\"7\" height=\"7\"></rect></svg>" +
                        "\n                                追溯\n                            ");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "ri-name-meta");
                if (!string.IsNullOrEmpty(item.BatchNo))
                {
                    builder.OpenElement(33, "span");
                    builder.AddAttribute(34, "title", "批号");
                    builder.AddContent(35, "批:");
                    builder.AddContent(36, item.BatchNo);
                    builder.CloseElement();
                }
                // Rows whose date is left at its default get no expiry span.
                if (item.UsefulDate != default && item.UsefulDate > DateTime.MinValue)
                {
                    // Example, with today as reference: a date today or earlier is marked expired,
                    // one two months ahead is marked near expiry, and one six months ahead gets no
                    // extra class. Expired is tested first because an expired date also meets the
                    // near-expiry test.
                    var isExpired = item.UsefulDate <= DateTime.Now;
                    var isNear = item.UsefulDate <= DateTime.Now.AddMonths(3);
                    builder.OpenElement(37, "span");
                    builder.AddAttribute(38, "class", isExpired ? "ri-expired" : isNear ? "ri-near-expiry" : "");
                    builder.AddAttribute(39, "title", "有效期至 " + item.UsefulDate.ToString("yyyy-MM-dd"));
                    builder.AddContent(40, "\n                                效:");
                    builder.AddContent(41, item.UsefulDate.ToString("yyyy-MM-dd"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "ri-col-spec");
                builder.AddContent(44, item.Spec);
                builder.CloseElement();

                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "ri-col-price");
                builder.AddContent(47, "¥");
                builder.AddContent(48, item.Price.ToString("N2"));
                builder.CloseElement();

                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "ri-col-bought");
                builder.AddContent(51, item.OriginalQty);
                builder.CloseElement();

                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "ri-col-returned");
                // A row with nothing returned yet shows a plain 0 in its own style.
                if (item.AlreadyReturnedQty > 0)
                {
                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "class", "already-returned");
                    builder.AddContent(56, item.AlreadyReturnedQty);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(57, "<span class=\"no-return\">0</span>");
                }
                builder.CloseElement();

                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "ri-col-qty");
                // Stops clicks inside this cell from bubbling to ancestor elements.
                builder.AddEventStopPropagationAttribute(60, "onclick", true);
                if (canReturnQty > 0)
                {
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "qty-stepper");
                    builder.OpenElement(63, "button");
                    builder.AddAttribute(64, "class", "qty-btn qty-minus");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnQtyChange(idx, -1)));
                    // Minus is disabled at zero and plus at the returnable limit; OnQtyChange also
                    // clamps to the same range.
                    builder.AddAttribute(66, "disabled", item.ReturnQty <= 0);
                    builder.AddContent(67, "-");
                    builder.CloseElement();
                    builder.OpenElement(68, "span");
                    builder.AddAttribute(69, "class", "qty-value");
                    builder.AddContent(70, item.ReturnQty);
                    builder.CloseElement();
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "qty-btn qty-plus");
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnQtyChange(idx, 1)));
                    builder.AddAttribute(74, "disabled", item.ReturnQty >= canReturnQty);
                    builder.AddContent(75, "+");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(76, "<span class=\"fully-returned\">已全退</span>");
                }
                builder.CloseElement();

                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "ri-col-amount");
                // Unselected rows show a dash instead of an amount.
                if (item.ReturnQty > 0)
                {
                    builder.OpenElement(79, "strong");
                    builder.AddContent(80, "¥");
                    // The refund shown is the unit price times the quantity, for example 12.50 × 3
                    // = 37.50, formatted with two decimals.
                    builder.AddContent(81, (item.Price * item.ReturnQty).ToString("N2"));
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(82, "<span class=\"return-zero\">-</span>");
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter]
        public List<ReturnItemViewModel> Items { get; set; } = new();

        [Parameter]
        public EventCallback OnItemChanged { get; set; }

        private void OnToggleItemClick(int index, bool isChecked)
        {
            // Indexes come from closures made at render time, so an index outside the current
            // list, such as after the parent shortened it, is ignored.
            if (index < 0 || index >= Items.Count) return;
            var item = Items[index];
            var canReturnQty = item.OriginalQty - item.AlreadyReturnedQty;
            // Checking selects the whole returnable amount. Unchecking, or checking a row with
            // nothing left to return, sets 0.
            if (isChecked && canReturnQty > 0)
            {
                item.ReturnQty = canReturnQty;
            }
            else
            {
                item.ReturnQty = 0;
            }
            // The change is made on the parent's object in place; this call only signals that
            // something changed.
            OnItemChanged.InvokeAsync();
        }

        private void OnQtyChange(int index, int delta)
        {
            if (index < 0 || index >= Items.Count) return;
            var item = Items[index];
            var canReturnQty = item.OriginalQty - item.AlreadyReturnedQty;
            // Example with a limit of 3: 2 plus 1 gives 3, 3 plus 1 stays 3, and 0 minus 1 stays
            // 0.
            var newQty = Math.Clamp(item.ReturnQty + delta, 0, canReturnQty);
            item.ReturnQty = newQty;
            OnItemChanged.InvokeAsync();
        }

        /// <summary>
        /// Snapshot of the last rendered state, compared and replaced by ShouldRender.
        /// </summary>
        private int _prevCount;
        private int _prevTotalReturnQty;
        private List<ReturnItemViewModel> _prevItems = new();

        /// <summary>
        /// Redraws only when the rows themselves, the row count or total return quantity change, so changes that keep
        /// the total the same, such as one row going up while another goes down, do not redraw.
        /// </summary>
        protected override bool ShouldRender()
        {
            // Example: lowering one row from 3 to 2 drops the total by one and redraws. Pressing
            // plus at the limit leaves the total unchanged, so with the same rows and count
            // nothing is drawn.
            var currentTotal = Items.Sum(r => r.ReturnQty);
            if (Items.Count != _prevCount || currentTotal != _prevTotalReturnQty || !Items.SequenceEqual(_prevItems))
            {
                // A copy is kept, so rows later added to or removed from the parent's list still
                // differ from the snapshot even when Items is the same list object.
                _prevItems = Items.ToList();
                _prevCount = Items.Count;
                _prevTotalReturnQty = currentTotal;
                return true;
            }
            return false;
        }
    }
}
