/*
 * Renders one category button per stat item and reports the clicked item's selection value through
 * OnTypeSelected. The items come from ExternalStats when the parent passes them. Otherwise
 * OnInitializedAsync loads them once from GetGoodsTypeStats and replaces the "all" count with the
 * total of the first-approval list under its default parameters. ValueOf maps each item's Type
 * string to a selection value, and the button whose value equals SelectedType is drawn as primary.
 * The parent owns the selection: clicking does not change SelectedType here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Shared
{
    /// <summary>
    /// 商品品类栏：全部 / 各商品类型 / 未分类，带数量。选中值：null = 全部，0 = 未分类，其余 = (int)GoodsType。
    /// 未传 ExternalStats 时自行读取 GoodsBaseinfoDal.GetGoodsTypeStats()，其「全部」按商品首营列表（唯一不传的调用方）自己的筛选计数：
    /// 未选类型时仅药品（GetGoodsFirstApvtableParam.IsYaoPinOnly）。
    /// </summary>
    public class GoodsTypeSelector : ComponentBase
    {
        [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;
        [Inject] private GoodsFirstApvtableDal GoodsFirstApvtableDal { get; set; } = default!;
        [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;

        [Parameter] public int? SelectedType { get; set; }
        [Parameter] public List<GoodsTypeStatItem>? ExternalStats { get; set; }
        [Parameter] public EventCallback<int?> OnTypeSelected { get; set; }

        /// <summary>
        /// Filled only when ExternalStats is null at initialization; rendering uses ExternalStats
        /// instead whenever it is set.
        /// </summary>
        private List<GoodsTypeStatItem> ownStats = new();

        protected override async Task OnInitializedAsync()
        {
            if (ExternalStats == null)
            {
                ownStats = await Task.Run(() => GoodsBaseinfoDal.GetGoodsTypeStats());
                var param = ModelCreator.Create<GetGoodsFirstApvtableParam>();
                // A page size of 1 is enough because only TotalCount is read and the returned rows
                // are discarded.
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 };
                // The stats list must contain an item whose Type is "all", since First throws when
                // none exists.
                ownStats.First(s => s.Type == "all").Count = (int)(await Task.Run(() => GoodsFirstApvtableDal.GetGoodsFirstApvtableList(param))).TotalCount;
            }
        }

        /// <summary>统计项的 Type（"all" / "none" / GoodsType 名称）→ 选中值</summary>
        private static int? ValueOf(string type) => type switch
        {
            "all" => null,
            "none" => 0,
            _ => Enum.TryParse<GoodsType>(type, out var t) ? (int)t : null,
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "goods-type-selector");
            foreach (var item in ExternalStats ?? ownStats)
            {
                // The value is captured per loop pass, so each button's click sends its own item's
                // value; for example an item with Type "none" sends 0 and "all" sends null.
                var value = ValueOf(item.Type);
                builder.OpenComponent<AntDesign.Button>(2);
                // Keying by Type lets the renderer match buttons across renders when the list
                // changes order or length.
                builder.SetKey(item.Type);
                builder.AddAttribute(3, "Type", value == SelectedType ? "primary" : "default");
                builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTypeSelected.InvokeAsync(value)));
                // The caption is the name followed by the count in brackets, for example a Name of
                // X with Count 12 shows "X (12)".
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(b => b.AddContent(0, $"{item.Name} ({item.Count})")));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
