using Jalvanor.Erp.Models.YiBao.SdkDto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    public partial class PosOperatorListModal
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// A null list shows the empty notice, the same as an empty one.
        /// </summary>
        [Parameter] public List<trtinfo> List { get; set; } = new();

        private async Task OnCloseClick() => await OnClose.InvokeAsync();
        /// <summary>
        /// Clicks inside the dialog stop propagation, so only clicks on the overlay itself close
        /// it.
        /// </summary>
        private async Task OnOverlayClick() => await OnClose.InvokeAsync();

        /// <summary>
        /// Unknown codes are shown as the raw code, and null or empty shows "—". 390100 and
        /// 390200 show distinct names, so those two funds can be told apart in the table.
        /// </summary>
        private static string MapFundPayType(string? code) => code switch
        {
            "310100" => "城镇职工统筹基金",
            "310200" => "城镇职工个人账户基金",
            "320100" => "公务员医疗补助基金",
            "330100" => "大额医疗费用补助基金",
            "340100" => "离休人员医疗保障基金",
            "350100" => "一至六级残疾军人医疗补助基金",
            "390100" => "城乡居民基本医疗保险基金",
            "390200" => "城乡居民大病医疗保险基金",
            "610100" => "医疗救助基金",
            _ => string.IsNullOrEmpty(code) ? "—" : code
        };
    }
}
