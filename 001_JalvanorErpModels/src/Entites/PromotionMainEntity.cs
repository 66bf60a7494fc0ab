using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 促销信息头表
    /// </summary>
    [Table(Name = "qwx_base_promotion_main")]
    public class PromotionMainEntity : BaseOrderMainWithAduitEntity
    {


        /// <summary>
        /// 促销名称
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PromotionName { get; set; } = string.Empty;

        /// <summary>
        /// 促销类型
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        public PromotionType PromotionType { get; set; }

        /// <summary>
        /// 立即生效
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsExecute { get; set; }

        /// <summary>
        /// 是否全日期
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsAllDate { get; set; } = true;

        /// <summary>
        /// 开始日期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime StartDate { get; set; } = DateTime.Today;

        /// <summary>
        /// 结束日期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime EndDate { get; set; } = DateTime.Parse("2099-01-01");

        /// <summary>
        /// 是否全时段
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsAllTime { get; set; } = true;

        /// <summary>
        /// 起始时间
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string EndTime { get; set; }

        /// <summary>
        /// 月促销日
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string MonthPromotionDays { get; set; } = string.Empty;

        /// <summary>
        /// 周促销日
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string WeekPromotionDays { get; set; } = string.Empty;

        /// <summary>
        /// 仅会员享受
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsMemberOnly { get; set; }

        /// <summary>
        /// 允许会员折扣
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsAllowMemberPrice { get; set; }

        /// <summary>
        /// 允许特价商品参与
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsAllowSpecialPrice { get; set; }

        /// <summary>
        /// 按批次促销
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsUseGoodsBatch { get; set; }

        /// <summary>
        /// 使用商品组合最低价格促销
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsUseMinPromotionPrice { get; set; }

        /// <summary>
        /// 订单礼赠
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsBillGift { get; set; }

        /// <summary>
        /// 限制销售商品组
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsSetGoodsList { get; set; }

        /// <summary>
        /// 限制销售条件设置
        /// </summary>
        [Column(IsNullable = true)]
        public int SpecialRestrictionType { get; set; }

        /// <summary>
        /// 活动组合价
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("创建人Id")]
        public virtual string OperatorId { get; set; } = string.Empty;

        /// <summary>
        /// 创建人
        /// </summary>
        [Column(IsIgnore = true, IsNullable = true)]
        [Description("创建人")]
        public virtual string OperatorName { get; set; }


    }
}
