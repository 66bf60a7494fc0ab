/*
 * Maps one order header to the qwx_trd_buyinmain table through FreeSql attributes, on top of the
 * inherited order and audit fields. The people involved are stored only by Id; their display names
 * are marked IsIgnore and never reach the table. A group of order-number columns links this header
 * to related orders, and BuyinOrderNo takes its value from the inherited OrderNo instead of
 * holding its own. The remaining columns hold timing, temperature, humidity and transport readings
 * as nullable values or short strings.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Table(Name = "qwx_trd_buyinmain")]
    public class TradeBuyinMainEntity : BaseTradeMainWithAuditEntity, IAttachmentContainer
    {
        /// <summary>
        /// Overrides the base default, so a new instance starts as OrderType.RK. MapType int stores
        /// the enum's numeric value, so renumbering OrderType members would change how existing
        /// rows read back.
        /// </summary>
        [Description("订单类型")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public override OrderType OrderType { get; set; } = OrderType.RK;

        /// <summary>
        /// decimal(26,4) keeps four fractional digits, so an amount such as 10.12345 cannot be
        /// stored at full precision.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("采购员Id")]
        public string PurchaserId { get; set; }
        /// <summary>
        /// IsIgnore keeps this name out of the table, so only PurchaserId is persisted. After a
        /// load the name stays null until code assigns it. TakeoverName and StoreManagerName below
        /// work the same way.
        /// </summary>
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("采购员")]
        public string PurchaserName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("收货员Id")]
        public string TakeoverId { get; set; }
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("收货员")]
        public string TakeoverName { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("库管员Id")]
        public string StoreManagerId { get; set; }
        [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
        [Description("库管员")]
        public string StoreManagerName { get; set; }

        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("订单备注")]
        public string Remark { get; set; }

        // --- 全链路闭环关联单号 ---
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的采购单号")]
        public string PurchaseOrderNo { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的收货/验收单号")]
        public string TakeoverOrderNo { get; set; }
        /// <summary>
        /// The getter and setter go straight to the inherited OrderNo, so this column carries the
        /// order's own number at save time. Because the setter is private, outside code can change
        /// the value only through OrderNo, not through this property.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的入库单号")]
        public string BuyinOrderNo { get => OrderNo; private set => OrderNo = value; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联的退货/验收单号")]
        public string RtnoutOrderNo { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("执行提取动作的单据编号")]
        public string ExtractSourceOrder { get; set; }

        /// <summary>
        /// These three times are nullable DateTime values, so an unknown time is stored as NULL
        /// rather than as a placeholder date.
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? KaiPiaoTime { get; set; }  // 开票时间
        [Column(IsNullable = true)]
        public DateTime? QiYunTime { get; set; }  // 启运时间
        [Column(IsNullable = true)]
        public DateTime? DaoHuoTime { get; set; }   // 到货时间

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("随货同行单号")]
        public string SuiHuoTongXingNo { get; set; }        // 随货同行单号

        // 温度字段
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("启运温度")]
        public string QiYunTemp { get; set; }
        /// <summary>
        /// Temperatures are kept as text of up to 32 characters, so the column enforces no numeric
        /// format or range. Humidity below uses decimal instead.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("到货温度")]
        public string DaoHuoTemp { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("途中温度最高")]
        public string TuZhongTempHigh { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("途中温度最低")]
        public string TuZhongTempLow { get; set; }

        // 湿度字段
        [Column(DbType = "decimal(5,2)", IsNullable = true)]
        [Description("启运湿度")]
        public decimal? QiYunHumidity { get; set; }    // 启运湿度
        /// <summary>
        /// decimal(5,2) allows three integer digits and two decimals, so the largest humidity
        /// either column can hold is 999.99.
        /// </summary>
        [Column(DbType = "decimal(5,2)", IsNullable = true)]
        [Description("到货湿度")]
        public decimal? DaoHuoHumidity { get; set; } // 到货湿度

        // 运输相关字段
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("运输工具")]
        public string YunshuTool { get; set; }       // 运输工具
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("运输工具编号")]
        public string YunshuToolNo { get; set; }      // 运输工具编号
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("启运地址")]
        public string QiYunAddress { get; set; }         // 启运地址
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("到货地址")]
        public string DaoHuoAddress { get; set; }    // 到货地址

        // 运输状态字段
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("运输是否密封")]
        public string IsYunshuMiBi { get; set; }  // 运输是否密封
        /// <summary>
        /// Like the sealing field above it, this yes/no value is stored as text of up to 32
        /// characters rather than as bool. Any check on it must match the exact strings that
        /// writers use.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("运输是否清洁")]
        public string IsYunshuQingJie { get; set; }// 运输是否清洁
    }
}
