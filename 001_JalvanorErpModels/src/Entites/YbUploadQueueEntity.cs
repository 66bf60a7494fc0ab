using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 医保进销存上报队列
    /// </summary>
    [Description("医保进销存上报队列")]
    [Table(Name = "qwx_yb_upload_queue")]
    [Index("idx_yb_rptq_status", "TenantId, UploadStatus, ReportType", false)]
    [Index("idx_yb_rptq_bill", "TenantId, BillCode, ReportType", false)]
    public class YbUploadQueueEntity : BaseEntity
    {
        /// <summary>
        /// 报文类型(infno)
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("报文类型(infno)")]
        public YbReportType ReportType { get; set; }

        /// <summary>
        /// 单据时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("单据时间")]
        public DateTime? BillTime { get; set; }
        /// <summary>
        /// 上报时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("上报时间")]
        public DateTime? ReportTime { get; set; }

        /// <summary>
        /// 上报地区码
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        [Description("上报地区码")]
        public string AreaCode { get; set; } = string.Empty;

        /// <summary>
        /// 业务单据类型
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("业务单据类型")]
        public OrderType OrderType { get; set; } = OrderType.None;

        /// <summary>
        /// 单据编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("单据编号")]
        public string BillCode { get; set; } = string.Empty;

        /// <summary>
        /// 上报状态
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        [Description("上报状态")]
        public string UploadStatus { get; set; } = "pending";

        /// <summary>
        /// 重试次数
        /// </summary>
        [Column(IsNullable = true)]
        [Description("重试次数")]
        public int? RetryCount { get; set; } = 0;

        /// <summary>
        /// 上报结果/失败原因
        /// </summary>
        [Column(DbType = "text", IsNullable = true)]
        [Description("上报结果/失败原因")]
        public string ErrorMsg { get; set; } = string.Empty;

        /// <summary>
        /// 平台单据标识
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("平台单据标识")]
        public string PlatformBillId { get; set; } = string.Empty;
    }
}
