using Jalvanor.Erp.Models.Common.Enums;
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 重复监管码商品Dto
    /// </summary>
    public class DuplicateMonCodeDto
    {
        /// <summary>
        /// 监管码
        /// </summary>
        public string MonCode { get; set; } = string.Empty;
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;
        /// <summary>
        /// 生产批号
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;
        /// <summary>
        /// 是否为拆零监管码
        /// </summary>
        public bool IsChaiLing { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string PackageSpec { get; set; } = string.Empty;
        /// <summary>
        /// 小票号
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;
        /// <summary>
        /// 订单时间
        /// </summary>
        public DateTime? OrderTime { get; set; }
        /// <summary>
        /// 最后操作类型
        /// </summary>
        public OrderType? LastOperationType { get; set; }
        /// <summary>
        /// 最后操作时间
        /// </summary>
        public DateTime? LastOperationTime { get; set; }
    }
}
