/*
 * Maps a nullable goods type to a colour name for a tag control. Each known type gets its own
 * colour, while Qita, null and any unlisted value all get "default".
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>
    /// 商品类型颜色助手：得到 Bootstrap Blazor Tag 控件能识别的颜色名称。
    /// </summary>
    public static class GoodTypeColorHelper
    {
        /// <summary>
        /// A null argument matches none of the constant patterns, so it falls to the discard arm.
        /// </summary>
        public static string GetColor(GoodsType? goodType)
            => goodType switch
            {
                GoodsType.XiYao => "blue",
                GoodsType.ZhongChengYao => "green",
                GoodsType.ZhongYaoCai => "cyan",
                GoodsType.ZhongYaoYinPian => "lime",
                GoodsType.Qixie => "purple",
                GoodsType.Baojianpin => "orange",
                GoodsType.Shipin => "gold",
                GoodsType.Huazhuangpin => "magenta",
                GoodsType.Yinliao => "geekblue",
                GoodsType.Xiaoji => "volcano",
                GoodsType.Qita => "default",
                _ => "default",
            };
    }
}
