using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// Marked with DisableSyncStructure so FreeSql never creates or alters a table for this type;
    /// it only carries query results for a held sale header. The Chinese summaries on each field
    /// are the labels used elsewhere, and the Description attributes repeat them for
    /// reflection-based display.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PosSuspendMainDto : ISoftDelete
    {
        /// <summary>
        /// 挂单流水号
        /// </summary>
        [Description("挂单流水号")]
        public string SpdSeqNo { get; set; }

        /// <summary>
        /// 挂单时间
        /// </summary>
        [Description("挂单时间")]
        public DateTime SpdTime { get; set; }

        /// <summary>
        /// 企业编码
        /// </summary>
        [Description("企业编码")]
        public string CorpCode { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        [Description("商品数量")]
        public int GoodQty { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        [Description("总金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 挂单收银机编号
        /// </summary>
        [Description("挂单收银机编号")]
        public string SpdRegisterNo { get; set; }

        /// <summary>
        /// 挂单原因
        /// </summary>
        [Description("挂单原因")]
        public string SpdRsn { get; set; }

        /// <summary>
        /// 会员编码
        /// </summary>
        [Description("会员编码")]
        public string MemberCode { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        [Description("会员姓名")]
        public string MemberName { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        [Description("会员卡号")]
        public string CardNo { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        [Description("操作员编码")]
        public string OperCode { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        [Description("操作员姓名")]
        public string OperName { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [Description("操作时间")]
        public DateTime OperTime { get; set; }

        /// <summary>
        /// 销售员编码
        /// </summary>
        [Description("销售员编码")]
        public string SalerCode { get; set; }

        /// <summary>
        /// 销售员姓名
        /// </summary>
        [Description("销售员姓名")]
        public string SalerName { get; set; }

        /// <summary>
        /// 解挂时间
        /// </summary>
        [Description("解挂时间")]
        public DateTime RmvSpdTime { get; set; }

        /// <summary>
        /// 解挂操作员编码
        /// </summary>
        [Description("解挂操作员编码")]
        public string RmvOperCode { get; set; }

        /// <summary>
        /// 解挂操作员名称
        /// </summary>
        [Description("解挂操作员名称")]
        public string RmvOperName { get; set; }

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        public bool IsDeleted { get; set; }

        #region 附加属性
        /// <summary>
        /// Line items of the held sale. This list is not initialised, so it is null until a caller
        /// assigns it, and code that walks it must check for null first.
        /// </summary>
        public List<PosSuspendlistDto> Detail { get; set; }

        /// <summary>
        /// A fresh Guid is generated for every new instance, including each one the serializer or
        /// ORM builds, so two copies of the same held sale compare as different unless this value
        /// is overwritten from the stored row. Do not treat it as a stable key unless it was loaded
        /// or set explicitly.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();
        #endregion
    }
    #region POS 今日统计

    /// <summary>
    /// POS 今日统计结果
    /// </summary>
    public class PosTodayStatsDto
    {
        /// <summary>
        /// 今日订单（交易单）数
        /// </summary>
        public int OrderCount { get; set; }

        /// <summary>
        /// 今日销售额
        /// </summary>
        public decimal SalesAmount { get; set; }

        /// <summary>
        /// 今日平均单价
        /// </summary>
        public decimal AveragePrice { get; set; }

        /// <summary>
        /// 今日退货单数
        /// </summary>
        public int ReturnCount { get; set; }

        /// <summary>
        /// 昨日订单数
        /// </summary>
        public int YesterdayOrderCount { get; set; }

        /// <summary>
        /// 昨日销售额
        /// </summary>
        public decimal YesterdaySalesAmount { get; set; }

        /// <summary>
        /// 昨日平均单价
        /// </summary>
        public decimal YesterdayAveragePrice { get; set; }

        /// <summary>
        /// 昨日退货单数
        /// </summary>
        public int YesterdayReturnCount { get; set; }

        /// <summary>
        /// 今日现金总额
        /// </summary>
        public decimal CashAmount { get; set; }

        /// <summary>
        /// 今日电子支付总额
        /// </summary>
        public decimal ElecAmount { get; set; }

        /// <summary>
        /// 今日医保支付总额
        /// </summary>
        public decimal YbAmount { get; set; }

        /// <summary>
        /// 今日会员卡/储值卡支付总额
        /// </summary>
        public decimal MemberCardAmount { get; set; }

        /// <summary>
        /// 今日热销商品
        /// </summary>
        public List<PosTodayTopGoodItem> TopGoods { get; set; } = new List<PosTodayTopGoodItem>();
    }

    /// <summary>
    /// 热销商品项
    /// </summary>
    public class PosTodayTopGoodItem
    {
        /// <summary>
        /// 商品通用名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal Amount { get; set; }
    }

    #endregion
}
