/*
 * Code-behind for a modal that asks whether to move one DI code from its current goods to new
 * goods. OpenAsync stores the code, package level, both goods and the other DI codes, then shows
 * the modal through the shared Visible flag. Each button hides it and raises OnConfirmed with a
 * DICodeSwapPolicy, or OnCancelled.
 */
using AntDesign;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// DI 码换绑定商品确认弹窗
    ///
    /// 当追溯条码扫码发现已绑定到「其他商品」时弹出。
    /// 三选一：
    /// - SingleOnly：只把这一个 DI 码从原商品移到新商品（原商品其他 DI 码保留）—— 推荐
    /// - ClearOldGoods：把这个 DI 码从原商品移到新商品 + 清空原商品全部 DI 绑定
    /// - Cancel：取消操作，不切换
    /// </summary>
    public partial class DICodeSwapConfirmModal
    {
        [Parameter] public string DICode { get; set; } = string.Empty;
        [Parameter] public int PackageLevel { get; set; } = 1;
        [Parameter] public GoodsBaseinfoDto OldGoods { get; set; }
        [Parameter] public GoodsBaseinfoDto NewGoods { get; set; }
        [Parameter] public System.Collections.Generic.List<GoodsDICodeMappingItemDto> OtherDICodes { get; set; }
        [Parameter] public EventCallback<DICodeSwapPolicy> OnConfirmed { get; set; }
        [Parameter] public EventCallback OnCancelled { get; set; }

        private bool Visible;

        public async Task OpenAsync(string diCode, int packageLevel, GoodsBaseinfoDto oldGoods, GoodsBaseinfoDto newGoods,
            System.Collections.Generic.List<GoodsDICodeMappingItemDto> otherDICodes)
        {
            DICode = diCode;
            PackageLevel = packageLevel;
            OldGoods = oldGoods;
            NewGoods = newGoods;
            // A null list becomes an empty one, so OtherDICodes is not null after opening.
            OtherDICodes = otherDICodes ?? new System.Collections.Generic.List<GoodsDICodeMappingItemDto>();
            Visible = true;
            // InvokeAsync runs the re-render on the component's dispatcher, so callers outside its
            // render context can open it.
            await InvokeAsync(StateHasChanged);
        }

        public void Close()
        {
            // Only clears the flag; no re-render is requested here.
            Visible = false;
        }

        private async Task OnSingleOnlyClick()
        {
            // Hidden before the callback runs, and when no handler is bound the modal simply
            // closes.
            Visible = false;
            if (OnConfirmed.HasDelegate)
            {
                await OnConfirmed.InvokeAsync(DICodeSwapPolicy.SingleOnly);
            }
        }

        private async Task OnClearOldGoodsClick()
        {
            Visible = false;
            if (OnConfirmed.HasDelegate)
            {
                await OnConfirmed.InvokeAsync(DICodeSwapPolicy.ClearOldGoods);
            }
        }

        private async Task OnCancelClick()
        {
            Visible = false;
            if (OnCancelled.HasDelegate)
            {
                await OnCancelled.InvokeAsync();
            }
        }

        /// <summary>
        /// Maps level to a label, e.g. 2 gives "中箱", while 4 falls through to "L4".
        /// </summary>
        private static string LevelText(int level) => level switch
        {
            1 => "小盒",
            2 => "中箱",
            3 => "大箱",
            _ => $"L{level}"
        };
    }
}
