using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 移动端交接班记录实体
    /// </summary>
    [Description("移动端交接班记录")]
    [Table(Name = "qwx_mobile_shift_handover")]
    public class ShiftHandoverEntity : BaseEntity
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ShiftHandoverEntity() { }

        /// <summary>
        /// 交班用户Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("交班用户Id")]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// 交班用户名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("交班用户名")]
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// 班次开始时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("班次开始时间")]
        public DateTime? ShiftStart { get; set; }

        /// <summary>
        /// 班次结束时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("班次结束时间")]
        public DateTime? ShiftEnd { get; set; }

        /// <summary>
        /// 现金收款
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("现金收款")]
        public decimal CashAmount { get; set; }

        /// <summary>
        /// 刷卡收款
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("刷卡收款")]
        public decimal CardAmount { get; set; }

        /// <summary>
        /// 扫码收款(微信+支付宝)
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("扫码收款")]
        public decimal QrAmount { get; set; }

        /// <summary>
        /// 合计收款
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("合计收款")]
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string? Remark { get; set; }
    }
}
