using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品药监/药品数据库中心药品信息缓存表。
    /// 以 GoodCode 跨表唯一关联本系统商品信息。
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "qwx_goods_baseinfo_yaojian")]
    [FreeSql.DataAnnotations.Index("uk_gbyj_tenant_goodcode", "TenantId, GoodCode", true)]
    public class GoodsBaseinfoYaojianEntity : BaseEntity
    {
        /// <summary>
        /// 关联商品码 qwx_goods_baseinfo.GoodCode
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(8)", IsNullable = false)]
        [System.ComponentModel.Description("关联商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 外部药监 drugId
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("外部药监 drugId")]
        public string ExternalDrugId { get; set; } = string.Empty;

        /// <summary>
        /// 批准文号
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(100)", IsNullable = true)]
        [System.ComponentModel.Description("批准文号")]
        public string ApprovalNumber { get; set; } = string.Empty;

        /// <summary>
        /// 药品名
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(200)", IsNullable = true)]
        [System.ComponentModel.Description("药品名")]
        public string DrugName { get; set; } = string.Empty;

        /// <summary>
        /// 商品名
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(200)", IsNullable = true)]
        [System.ComponentModel.Description("商品名")]
        public string GoodsName { get; set; } = string.Empty;

        /// <summary>
        /// 生产单位
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(200)", IsNullable = true)]
        [System.ComponentModel.Description("生产单位")]
        public string ProdCorpName { get; set; } = string.Empty;

        /// <summary>
        /// 剂型
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(100)", IsNullable = true)]
        [System.ComponentModel.Description("剂型")]
        public string Form { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(200)", IsNullable = true)]
        [System.ComponentModel.Description("规格")]
        public string Standard { get; set; } = string.Empty;

        /// <summary>
        /// 包装规格
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(200)", IsNullable = true)]
        [System.ComponentModel.Description("包装规格")]
        public string PackageNorm { get; set; } = string.Empty;

        /// <summary>
        /// 条码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("条码")]
        public string BarCode { get; set; } = string.Empty;

        /// <summary>
        /// OTC 标识
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(20)", IsNullable = true)]
        [System.ComponentModel.Description("OTC 标识")]
        public string IfOtc { get; set; } = string.Empty;

        /// <summary>
        /// 基药标识
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(20)", IsNullable = true)]
        [System.ComponentModel.Description("基药标识")]
        public string IfBaseDrug { get; set; } = string.Empty;

        /// <summary>
        /// 列表图相对路径
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(500)", IsNullable = true)]
        [System.ComponentModel.Description("列表图相对路径")]
        public string LogoPic { get; set; } = string.Empty;

        /// <summary>
        /// 最近一次同步时间
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("最近一次同步时间")]
        public DateTime? SyncedAt { get; set; }

        /// <summary>
        /// 同步来源
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [System.ComponentModel.Description("同步来源")]
        public string SyncSource { get; set; } = string.Empty;
    }
}
