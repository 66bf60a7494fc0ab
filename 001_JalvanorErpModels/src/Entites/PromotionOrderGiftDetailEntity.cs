using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 订单礼赠/明细表
    /// </summary>
    [Table(Name = "qwx_base_promotion_order_gift_detail")]
    public class PromotionOrderGiftDetailEntity : BaseEntity
    {
        /// <summary>
        /// 订单号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string OrderNo { get; set; }

        /// <summary>
        /// 订单金额最小值
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal MinOrderAmount { get; set; }


        /// <summary>
        /// 赠品总价值
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal GiftTotalValue { get; set; }

        /// <summary>
        /// 促销Id
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PromotionId { get; set; } = string.Empty;

        /// <summary>
        /// 选择商品编码
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string GiftGoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 赠送数量
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        public int GiftQuantity { get; set; } = 1;

        //查询列
        /// <summary>
        /// 促销名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        public string PromotionName => PromotionInfo.PromotionName;

        /// <summary>
        /// 促销类型
        /// </summary>
        [Column(MapType = typeof(int), IsIgnore = true, IsNullable = true)]
        public PromotionType PromotionType => PromotionInfo.PromotionType;

        /// <summary>
        /// 立即生效
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public bool IsExecute => PromotionInfo.IsExecute;
        /// <summary>
        /// 开始日期
        /// </summary>
        [Column(DbType = "datetime", IsIgnore = true, IsNullable = true)]
        public DateTime StartDate => PromotionInfo.StartDate;

        /// <summary>
        /// 结束日期
        /// </summary>
        [Column(DbType = "datetime", IsIgnore = true, IsNullable = true)]
        public DateTime EndDate => PromotionInfo.EndDate;

        /// <summary>
        /// 是否全时段
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public bool IsTimePromotion => PromotionInfo.IsAllTime;

        /// <summary>
        /// 起始时间
        /// </summary>
        [Column(DbType = "varchar(20)", IsIgnore = true, IsNullable = true)]
        public string StartTime => PromotionInfo.StartTime;

        /// <summary>
        /// 结束时间
        /// </summary>
        [Column(DbType = "varchar(20)", IsIgnore = true, IsNullable = true)]
        public string EndTime => PromotionInfo.EndTime;

        /// <summary>
        /// 月促销日
        /// </summary>
        [Column(DbType = "varchar(128)", IsIgnore = true, IsNullable = true)]
        public string MonthPromotion => PromotionInfo.MonthPromotionDays;

        /// <summary>
        /// 周促销日
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        public string WeekPromotion => PromotionInfo.WeekPromotionDays;

        /// <summary>
        /// 订单礼赠
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public bool IsBillGift => PromotionInfo.IsBillGift;

        /// <summary>
        /// 限制销售商品组
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public bool IsSetGoodList => PromotionInfo.IsSetGoodsList;

        /// <summary>
        /// 限制销售条件设置
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public int SpecialRestrictionType => PromotionInfo.SpecialRestrictionType;

        /// <summary>
        /// 活动组合价
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsIgnore = true, IsNullable = true)]
        public decimal TotalPrice => PromotionInfo.TotalPrice;

        /// <summary>
        /// 促销信息
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        public virtual PromotionMainEntity PromotionInfo { get; set; } = new PromotionMainEntity();
    }
}
