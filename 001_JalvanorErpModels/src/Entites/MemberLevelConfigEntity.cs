/*
 * Holds one configurable member level per row in qwx_member_level_config. Each row has a numeric
 * code and a name, a description, and consumption and recharge thresholds for upgrading. It also
 * has a discount rate, a points multiplier, a sort order, a display colour and icon, and an
 * enabled flag. DiscountRate and PointsMultiplier default to 1.0, and IsEnabled defaults to true.
 * PointsMultiplier keeps two decimal places, so a value like 1.255 cannot be stored exactly, while
 * DiscountRate keeps four.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// No Index attribute is declared, so this mapping does not make LevelCode unique. Two rows
    /// with the same code can coexist unless other code prevents it. LevelColor defaults to the hex
    /// string "#8c8c8c".
    /// </summary>
    [Description("会员等级配置")]
    [Table(Name = "qwx_member_level_config")]
    public class MemberLevelConfigEntity : BaseEntity
    {
        /// <summary>
        /// 等级代码
        /// </summary>
        [Column(IsNullable = true)]
        [Description("等级代码")]
        public int LevelCode { get; set; } = 0;
        /// <summary>
        /// 等级名称
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("等级名称")]
        public string LevelName { get; set; } = string.Empty;
        /// <summary>
        /// 等级权益说明
        /// </summary>
        [Column(DbType = "varchar(255)", IsNullable = true)]
        [Description("等级权益说明")]
        public string LevelDesc { get; set; } = string.Empty;
        /// <summary>
        /// 升级所需消费金额
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("升级所需消费金额")]
        public decimal UpgradeConsumeAmt { get; set; } = 0;
        /// <summary>
        /// 升级所需充值金额
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("升级所需充值金额")]
        public decimal UpgradeRechargeAmt { get; set; } = 0;
        /// <summary>
        /// 折扣率
        /// </summary>
        [Column(DbType = "decimal(10,4)", IsNullable = true)]
        [Description("折扣率")]
        public decimal DiscountRate { get; set; } = 1.0m;
        /// <summary>
        /// 积分倍率
        /// </summary>
        [Column(DbType = "decimal(10,2)", IsNullable = true)]
        [Description("积分倍率")]
        public decimal PointsMultiplier { get; set; } = 1.0m;
        /// <summary>
        /// 排序
        /// </summary>
        [Column(IsNullable = true)]
        [Description("排序")]
        public int SortOrder { get; set; } = 0;
        /// <summary>
        /// 等级颜色
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("等级颜色")]
        public string LevelColor { get; set; } = "#8c8c8c";
        /// <summary>
        /// 等级图标
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("等级图标")]
        public string LevelIcon { get; set; } = string.Empty;
        /// <summary>
        /// 是否启用
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否启用")]
        public bool IsEnabled { get; set; } = true;
    }
}
