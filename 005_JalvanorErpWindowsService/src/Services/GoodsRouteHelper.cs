using System;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// 商品详情路由助手：根据商品类型拼装对应编辑页的路由。
    ///
    /// <list type="bullet">
    ///   <item>西药 / 中成药 / 中药材 / 中药饮片 → <c>/management/goods/edit[/{uid}][?type=N]</c></item>
    ///   <item>器械 → <c>/management/goods/edit-qixie[/{uid}]</c></item>
    ///   <item>保健品 / 食品 / 饮料 / 化妆品 / 消杀 / 其他 → <c>/management/goods/edit-qita[/{uid}]</c></item>
    ///   <item>未知 / 占位 → <c>/management/goods/edit[/{uid}]</c></item>
    /// </list>
    ///
    /// 路由段尾（<c>/{uid}</c>）存在 → 编辑；缺省 → 新建。
    /// 新建时把类型作为查询参数带上。
    /// </summary>
    public static class GoodsRouteHelper
    {
        /// <summary>构造商品详情路由。<paramref name="id"/> 为空表示新建。</summary>
        public static string RouteOf(GoodsType type, Guid? id = null)
        {
            // Unlisted enum values fall through to the generic edit page rather than throwing.
            var page = type switch
            {
                GoodsType.Qixie => "/management/goods/edit-qixie",
                GoodsType.XiYao
                or GoodsType.ZhongChengYao
                or GoodsType.ZhongYaoCai
                or GoodsType.ZhongYaoYinPian => "/management/goods/edit",
                GoodsType.Baojianpin
                or GoodsType.Shipin
                or GoodsType.Yinliao
                or GoodsType.Huazhuangpin
                or GoodsType.Xiaoji
                or GoodsType.Qita => "/management/goods/edit-qita",
                GoodsType.None or GoodsType.UnKnow => "/management/goods/edit",
                _ => "/management/goods/edit",
            };
            // With an id the type is never appended, so editing relies on the page loading the
            // type itself.
            if (id.HasValue) return $"{page}/{id}";

            // 新建时携带类型信息（None / UnKnow 除外）
            return type switch
            {
                GoodsType.None or GoodsType.UnKnow => page,
                _ => $"{page}?type={(int)type}",
            };
        }
    }
}
