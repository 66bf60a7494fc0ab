/*
 * Maps one queued trace-code upload to qwx_trace_upload_queue through FreeSql attributes, as a
 * standalone class with no base entity. A row is either a retail upload, using OrderNo,
 * OriginalOrderNo, TraceCode, Quantity, SaleTime and IsReturn, or a bill upload, using BillCode,
 * BillTime, BillType, FromUserId, ToUserId, the TraceCodes JSON text and the platform reply
 * fields. UploadType holds the kind as the string Retail or InOutBill. Progress is kept in
 * UploadStatus, UploadTime, UploadResult and RetryCount. A new instance starts as a pending retail
 * item with zero counts, physic type 3 and OrderType.None.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 追溯码上报队列实体
    /// <para>
    /// 零售上报与出入库上报共用本表，按 <see cref="UploadType"/> 区分。
    /// </para>
    /// </summary>
    [Table(Name = "qwx_trace_upload_queue")]
    public class TraceUploadQueueEntity
    {
        /// <summary>
        /// Unlike the BaseEntity types in this namespace, the key is a plain string with no
        /// initializer, so a new instance has a null Id and the code that enqueues a row must
        /// assign it before the insert. The column is a non-nullable varchar(36) primary key, long
        /// enough for a Guid in its hyphenated 36-character form, and two rows with the same Id
        /// cannot both be stored. CreationTime also has no default, so it too must be set by the
        /// caller.
        /// </summary>
        [Description("主键ID")]
        [Column(DbType = "varchar(36)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// The tenant is declared directly here, not through ITenant as in
        /// CustomMisSysGridviewConfig, and the column takes up to 64 characters or null. Nothing in
        /// this class fills it: a new instance holds null until the caller sets it. Rows of both
        /// upload kinds carry this same field, so any grouping or filtering by tenant depends
        /// entirely on the value written when the row is enqueued.
        /// </summary>
        [Description("租户Id")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string TenantId { get; set; }

        /// <summary>
        /// 销售/退货订单号（零售流程）
        /// </summary>
        [Description("销售/退货订单号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string OrderNo { get; set; }

        /// <summary>
        /// 原始单号（退货场景指原销售单号）
        /// </summary>
        [Description("原始单号（退货场景指原销售单号）")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string OriginalOrderNo { get; set; } = "";

        /// <summary>
        /// 商品编码
        /// </summary>
        [Description("商品编码")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string GoodCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        [Column(DbType = "varchar(200)", IsNullable = true)]
        public string GoodName { get; set; }

        /// <summary>
        /// 商品批号
        /// </summary>
        [Description("商品批号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string BatchNo { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [Description("数量")]
        [Column(IsNullable = true)]
        public int? Quantity { get; set; } = 0;

        /// <summary>
        /// 追溯码
        /// </summary>
        [Description("追溯码")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string TraceCode { get; set; }

        /// <summary>
        /// 销售时间
        /// </summary>
        [Description("销售时间")]
        [Column(IsNullable = true)]
        public DateTime? SaleTime { get; set; }

        /// <summary>
        /// 是否退货
        /// </summary>
        [Description("是否退货")]
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool IsReturn { get; set; }

        // ==================== 上报状态 ====================
        /// <summary>
        /// 上报状态：pending（待上报） / success（成功） / failed（失败）
        /// </summary>
        [Description("上报状态：pending / success / failed")]
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string UploadStatus { get; set; } = "pending";

        /// <summary>
        /// 上报时间
        /// </summary>
        [Description("上报时间")]
        [Column(IsNullable = true)]
        public DateTime? UploadTime { get; set; }

        /// <summary>
        /// 上报结果（失败原因或返回报文）
        /// </summary>
        [Description("上报结果（失败原因或返回报文）")]
        [Column(DbType = "text", IsNullable = true)]
        public string UploadResult { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        [Description("重试次数")]
        [Column(IsNullable = true)]
        public int? RetryCount { get; set; } = 0;

        /// <summary>
        /// 入队时间
        /// </summary>
        [Description("入队时间")]
        [Column(IsNullable = true)]
        public DateTime? CreationTime { get; set; }

        // ==================== 出入库上报（InOutBill）专用字段 ====================
        // 队列类型：UploadType=Retail（零售） / InOutBill（出入库）。
        // BillCode/TraceCodes/FromUserId/ToUserId/BillTime 供出入库队列使用。

        /// <summary>
        /// 上报类型：Retail=零售，InOutBill=出入库
        /// </summary>
        [Description("上报类型：Retail=零售，InOutBill=出入库")]
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string UploadType { get; set; } = "Retail";

        /// <summary>
        /// 单据编号（出入库订单号）
        /// </summary>
        [Description("单据编号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string BillCode { get; set; }

        /// <summary>
        /// 单据时间（出入库单时间）
        /// </summary>
        [Description("单据时间")]
        [Column(IsNullable = true)]
        public DateTime? BillTime { get; set; }

        /// <summary>
        /// 单据类型：102=采购入库，202=退货出库，205=销毁出库
        /// </summary>
        [Description("单据类型：102=采购入库，202=退货出库，205=销毁出库")]
        [Column(IsNullable = true)]
        public int? BillType { get; set; } = 0;

        /// <summary>
        /// 发货企业 ent_id
        /// </summary>
        [Description("发货企业 ent_id")]
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string FromUserId { get; set; }

        /// <summary>
        /// 收货企业 ent_id
        /// </summary>
        [Description("收货企业 ent_id")]
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string ToUserId { get; set; }

        /// <summary>
        /// 追溯码 JSON 数组（出入库场景，多条码）
        /// </summary>
        [Description("追溯码 JSON 数组（出入库场景，多条码）")]
        [Column(DbType = "text", IsNullable = true)]
        public string TraceCodes { get; set; }

        /// <summary>
        /// 药品类型：2=特药，3=普药（出入库场景）
        /// </summary>
        [Description("药品类型：2=特药，3=普药")]
        [Column(IsNullable = true)]
        public int? PhysicType { get; set; } = 3;

        /// <summary>
        /// 平台返回的单据唯一标识
        /// </summary>
        [Description("平台返回的单据唯一标识")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PlatformBillId { get; set; }

        /// <summary>
        /// 平台处理完成时间（出入库批量）
        /// </summary>
        [Description("平台处理完成时间")]
        [Column(IsNullable = true)]
        public DateTime? ProcessTime { get; set; }

        /// <summary>
        /// 业务订单类型(RK/XS/TC/XH…)，标明队列条目来自哪种业务。
        /// </summary>
        [Description("业务订单类型(RK/XS/TC/XH…)")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public OrderType OrderType { get; set; } = OrderType.None;
    }
}
