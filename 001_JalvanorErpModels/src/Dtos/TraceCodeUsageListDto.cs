using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 交易-商品经营码使用流水 列表 一条信息中可能包含多条流水
    /// </summary>
    public class TraceCodeUsageListDto : BaseDto
    {
        #region 1. 基础流水字段（从 TradeTraceCodeUsageList 分离）
        /// <summary>
        /// 单据类型（进销存业务类型）
        /// </summary>
        public OrderType OrderType { get; set; } = OrderType.None;

        /// <summary>
        /// 单据编号
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 单据时间
        /// </summary>
        public DateTime? OrderTime { get; set; }

        /// <summary>
        /// 交易明细ID
        /// </summary>
        public string ListId { get; set; } = string.Empty;
        #endregion

        #region 2. 商品&批号基础信息（双表共有）
        /// <summary>
        /// 商品码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;
        #endregion

        #region 3. 监管码/包装码层级信息
        /// <summary>
        /// 监管码
        /// </summary>
        public string MonCode { get; set; } = string.Empty;

        /// <summary>
        /// 本级包装码
        /// </summary>
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 父级包装码（新增）
        /// </summary>
        public string ParentCode { get; set; } = string.Empty;
        #endregion

        #region 4. 数量与状态
        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// 单据审核状态
        /// </summary>
        public AuditStatus AuditStatus { get; set; }

        /// <summary>
        /// 是否复核
        /// </summary>
        public bool IsVerify { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        public bool IsChaiLing { get; set; }

        /// <summary>     
        /// 【双表共有冗余字段】 主表审核状态 Trade_TradeMains.AuditStatus     
        /// 用于 筛选待审核商品经营码时限制 单据未审核不允许审核商品经营码
        /// </summary>     
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public bool ParentIsVerify { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public GoodsType? GoodType { get; set; }

        #endregion
        #region 5. 商品信息（展示用）
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家
        /// </summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 最小单位
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        #endregion
    }
}
