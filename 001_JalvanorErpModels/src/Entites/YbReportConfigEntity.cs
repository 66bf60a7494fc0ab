using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 医保进销存上报地区参数
    /// </summary>
    [Description("医保进销存上报地区参数")]
    [Table(Name = "qwx_yb_report_config")]
    [Index("idx_yb_rptcfg_area", "TenantId, AreaCode", true)]
    public class YbReportConfigEntity : BaseEntity
    {
        #region 基本参数
        /// <summary>
        /// 上报地区码
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        [Description("上报地区码")]
        public string AreaCode { get; set; } = string.Empty;

        /// <summary>
        /// 上报地区名称
        /// </summary>
        [Column(DbType = "varchar(50)", IsNullable = true)]
        [Description("上报地区名称")]
        public string AreaName { get; set; } = string.Empty;
        /// <summary>
        /// 是否启用
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        [Description("是否启用")]
        public bool Enabled { get; set; }
        #endregion

        #region 接口地址
        /// <summary>
        /// 上报接口地址
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("上报接口地址")]
        public string Url { get; set; } = string.Empty;

        /// <summary>
        /// AppSecret
        /// </summary>
        [Column(DbType = "varchar(200)", IsNullable = true)]
        [Description("AppSecret")]
        public string AppSecret { get; set; } = string.Empty;

        /// <summary>
        /// AppServiceSign(SM2私钥)
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("AppServiceSign(SM2私钥)")]
        public string AppServiceSign { get; set; } = string.Empty;
        #endregion

        #region 增量游标
        /// <summary>
        /// 采购购进上报游标
        /// </summary>
        [Column(IsNullable = true)]
        [Description("采购购进上报游标")]
        public DateTime? BuyHistoryDate { get; set; }
        /// <summary>
        /// 销售上报游标
        /// </summary>
        [Column(IsNullable = true)]
        [Description("销售上报游标")]
        public DateTime? SaleHistoryDate { get; set; }
        /// <summary>
        /// 销售退入上报游标
        /// </summary>
        [Column(IsNullable = true)]
        [Description("销售退入上报游标")]
        public DateTime? RSaleHistoryDate { get; set; }
        /// <summary>
        /// 采购退出上报游标
        /// </summary>
        [Column(IsNullable = true)]
        [Description("采购退出上报游标")]
        public DateTime? RBuyHistoryDate { get; set; }
        #endregion
    }
}
