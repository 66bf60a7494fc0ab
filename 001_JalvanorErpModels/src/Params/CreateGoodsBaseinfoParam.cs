using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建商品参数模型
    /// </summary>
    public class CreateGoodsBaseinfoParam : BaseParam
    {
        /// <summary>
        /// 商品基础信息
        /// </summary>
        public GoodsBaseinfoDto GoodsBaseinfo { get; set; }
    }
}
