using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 保存库存报损参数
    /// </summary>
    public class StockLossSaveParam : BaseParam
    {
        /// <summary>
        /// 库存报损主表ID（新增时为null）
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>
        /// 商品本位码
        /// </summary>
        public string GoodStdCode { get; set; } = string.Empty;

        /// <summary>
        /// 业务类型
        /// </summary>
        public string Trdype { get; set; } = string.Empty;

        /// <summary>
        /// 所有库存上下波动数值
        /// </summary>
        public int AllStcAdjQty { get; set; }

        /// <summary>
        /// 拆零库存上下波动数值
        /// </summary>
        public int ChaiLingStcAdjQty { get; set; }

        /// <summary>
        /// 审核人ID
        /// </summary>
        public string AuditorId { get; set; } = string.Empty;

        /// <summary>
        /// 审核备注
        /// </summary>
        public string AuditRemark { get; set; } = string.Empty;
    }
}
