/*
 * Records one change to a member's points in qwx_base_member_integral_changerecord. It keeps the
 * amount changed, the points before and after, an expiry time, the change type, the business
 * document number and time, the operator and till, and how many of the points have been consumed.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Description("会员积分记录")]
    [Table(Name = "qwx_base_member_integral_changerecord")]
    public class MemberIntegralChangeRecordEntity : BaseEntity
    {
        /// <summary>
        /// The member Guid is stored as 36-character text through MapType string and defaults to
        /// Guid.Empty.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("会员ID")]
        public Guid MemberId { get; set; } = Guid.Empty;
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("会员编号")]
        public string MemberCode { get; set; } = string.Empty;
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("姓名")]
        public string MemberName { get; set; } = string.Empty;
        /// <summary>
        /// ChangeIntegral has no initializer and so starts at 0; like PreIntegral and AfterIntegral
        /// it keeps four decimal places.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("调整积分")]
        public decimal ChangeIntegral { get; set; }
        /// <summary>
        /// PreIntegral and AfterIntegral are independent snapshots; this class does not derive one
        /// from the other.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal PreIntegral { get; set; } = 0;
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        public decimal AfterIntegral { get; set; } = 0;
        /// <summary>
        /// ExpireTime is nullable, but the initializer sets a fixed constant, so a record built
        /// without setting it gets that value instead of null.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("积分有效期")]
        public DateTime? ExpireTime { get; set; }=  new DateTime(2099, 01, 01, 0, 0, 00);
        [Column(DbType = "varchar(256)", IsNullable = true)]
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// The change type is stored as an int through MapType and defaults to
        /// IntegralRecordType.System.
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("调整类型")]
        public IntegralRecordType ChangeType { get; set; } = IntegralRecordType.System;
        /// <summary>
        /// BusiOrderNo holds up to 64 characters; the nullable BusiOrderTime below stays null until
        /// set.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("业务单据号")]
        public string BusiOrderNo { get; set; } = string.Empty;
        /// <summary>
        /// 调整时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("调整时间")]
        public DateTime? BusiOrderTime { get; set; } 
        /// <summary>
        /// OperatorId and OperatorName have no initializer and stay null unless assigned.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string OperatorId { get; set; }
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string OperatorName { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("款台号")]
        public string PosCode { get; set; } = string.Empty;
        /// <summary>
        /// 已消耗的积分数
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("已消耗的积分数")]
        public decimal ConsumedIntegral { get; set; }
    }
}
