/*
 * Fetches goods related to a given goods type, requesting the top three and leaving out the given
 * codes, and shows them as clickable chips. Clicking a chip reports the picked item to the parent.
 * The parent calls LoadAsync, which runs the data call on a worker thread, starts a one-shot
 * eight-second timer that clears the list again, and asks for a render. Clicking a chip removes it
 * from the list and raises OnSelect. ShouldRender compares snapshot fields against Visible and
 * Items, so a redraw follows a change in visibility or a list that is replaced, shrunk or grown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    public class PosRelatedGoods : ComponentBase, IDisposable
    {
        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public EventCallback<GoodsBaseinfoEntity> OnSelect { get; set; }

        /// <summary>
        /// Starts empty, so nothing is drawn until LoadAsync fills it. It is replaced as a whole on
        /// a load, on a failed load and by the timer, but a click shrinks it in place.
        /// </summary>
        private List<GoodsBaseinfoEntity> Items = new();

        private bool _snapVisible;

        private int _snapItemCount;

        private List<GoodsBaseinfoEntity>? _snapItems;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An empty list hides the whole panel, header included, even when Visible is true.
            if (Visible && Items.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "pos-related-goods pos-animate-in");
                builder.AddAttribute(2, "role", "region");
                builder.AddAttribute(3, "aria-label", "关联推荐商品");
                builder.AddMarkupContent(4,
                    "<div class=\"related-header\">" +
                    "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"var(--pos-accent-blue)\" stroke-width=\"2\" aria-hidden=\"true\">" +
                    "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle>" +
                    "<line x1=\"12\" y1=\"8\" x2=\"12\" y2=\"16\"></line>" +
                    "<line x1=\"8\" y1=\"12\" x2=\"16\" y2=\"12\"></line></svg>" +
                    "<span>搭配推荐</span></div>");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "related-items");
                foreach (var item in Items)
                {
                    builder.OpenElement(7, "button");
                    // Keying by Id lets the diff match the remaining chips after one is removed,
                    // instead of shifting content between buttons.
                    builder.SetKey(item.Id);
                    builder.AddAttribute(8, "class", "related-chip");
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSelectClick(item)));
                    builder.AddAttribute(10, "title", item.GoodName + " " + item.Spec + " ¥" + item.SalePrice.ToString("N2") + "/" + item.Unit);
                    builder.AddAttribute(11, "aria-label", "添加 " + item.GoodName + " ¥" + item.SalePrice.ToString("N2"));
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "related-name");
                    builder.AddContent(14, TruncateName(item.GoodName));
                    builder.CloseElement();
                    builder.OpenElement(15, "span");
                    builder.AddAttribute(16, "class", "related-price");
                    builder.AddContent(17, "¥");
                    builder.AddContent(18, item.SalePrice.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override bool ShouldRender()
        {
            // Renders only when visibility, the item list or the number of items changes, so edits
            // to the same list that keep the count the same stay off screen until one of these
            // changes; the snapshot is updated only when a render is let through.
            var shouldRender = _snapVisible != Visible || _snapItemCount != Items.Count || !ReferenceEquals(_snapItems, Items);
            if (shouldRender)
            {
                _snapVisible = Visible;
                _snapItemCount = Items.Count;
                _snapItems = Items;
            }
            return shouldRender;
        }

        [Inject]
        private Jalvanor.Erp.Dals.GoodsBaseinfoDal GoodsDal { get; set; } = default!;

        private GoodsType _lastGoodType;
        private List<string> _lastExcludeCodes = new();
        private Timer? _autoHideTimer;

        public async Task LoadAsync(GoodsType goodType, List<string> excludeGoodCodes)
        {
            _lastGoodType = goodType;
            _lastExcludeCodes = excludeGoodCodes ?? new List<string>();

            try
            {
                // Any exception from the data call leaves an empty list, which hides the panel
                // instead of failing the caller.
                Items = await Task.Run(() =>
                    GoodsDal.GetRelatedGoods(goodType, _lastExcludeCodes, top: 3));
            }
            catch
            {
                Items = new List<GoodsBaseinfoEntity>();
            }

            // 自动隐藏定时器：8秒后自动消失
            _autoHideTimer?.Dispose();
            // The previous timer is disposed just above, so each load restarts the countdown and
            // an older timer cannot clear the new list. The callback runs on a thread-pool thread,
            // so the clear is sent through InvokeAsync to the component's dispatcher.
            _autoHideTimer = new Timer(_ =>
            {
                InvokeAsync(() =>
                {
                    // A new list instance is assigned, so the reference check in ShouldRender lets
                    // the render through.
                    Items = new List<GoodsBaseinfoEntity>();
                    StateHasChanged();
                });
            }, null, 8000, Timeout.Infinite);

            StateHasChanged();
        }

        private async Task OnSelectClick(GoodsBaseinfoEntity item)
        {
            // 添加后移除该推荐项
            Items.Remove(item);
            // The item is removed before the callback runs, and the smaller count lets the render
            // after this click pass ShouldRender.
            await OnSelect.InvokeAsync(item);
        }

        private static string TruncateName(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            // Example: a 10-character name keeps its first 8 characters plus "..."; a name of 8 or
            // fewer characters is returned unchanged.
            return name.Length <= 8 ? name : name[..8] + "...";
        }

        public void Dispose()
        {
            // Stops a pending auto-hide so its callback is no longer scheduled after the component
            // goes away.
            _autoHideTimer?.Dispose();
        }
    }
}
