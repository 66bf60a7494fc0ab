/*
 * Defines the member master record stored in qwx_base_memeber through FreeSql. It holds identity
 * and contact details, stored balances (Balance and GiftBalance) and points figures (initial,
 * total, used and current). It also holds the level and discount rate, the card number, tags,
 * registering store, referrer, consumption totals and the most recent purchase, redemption and
 * recharge times. The class only declares columns, so keeping the points and balance figures
 * consistent is left to the code that writes them. Amounts and points use decimal(26,4). The three
 * last-activity times are nullable and stay null until set.
 */
using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{

    /// <summary>
    /// The Table attribute fixes the physical name, so renaming the class leaves the table
    /// unchanged, while editing the name string would point the entity at a different table.
    /// Birthday is a non-nullable DateTime and falls back to DateTime.MinValue when unset. Sex and
    /// MemberLevel are plain ints with no declared link to another table. CertType is stored as an
    /// int through MapType. DiscountRate defaults to 0 here, while
    /// MemberLevelConfigEntity.DiscountRate defaults to 1.0.
    /// </summary>
    [Description("会员信息")]
    [Table(Name = "qwx_base_memeber")]
    public class MemberEntity : BaseEntity
    {
        /// <summary>
        /// MemberCode holds up to 36 characters and starts as an empty string, so a new member is
        /// written with "" rather than null even though the column allows null. The same pattern of
        /// empty-string defaults on nullable varchar columns runs through the class. Keep it in
        /// mind when searching for missing values, since both null and "" can appear.
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("会员编码")]
        public string MemberCode { get; set; } = string.Empty; /// <summary>
        /// 会员姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("会员姓名")]
        public string MemberName { get; set; } = string.Empty;
        /// <summary>
        /// 性别
        /// </summary>
        [Column(IsNullable = true)]
        [Description("性别")]
        public int Sex { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        [Column(IsNullable = true)]
        [Description("生日")]
        public DateTime Birthday { get; set; }
        /// <summary>
        /// 快捷码
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("快捷码")]
        public string MemberDoCode { get; set; } = string.Empty;
        /// <summary>
        /// 证件类型
        /// </summary>
        [Column(MapType = typeof(int), IsNullable = true)]
        [Description("证件类型")]
        public CertType CertType { get; set; }
        /// <summary>
        /// 证件号码
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("证件号码")]
        public string CertNo { get; set; } = string.Empty;
        /// <summary>
        /// 充值余额
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("充值余额")]
        public decimal Balance { get; set; } = 0;
        /// <summary>
        /// 会员等级
        /// </summary>
        [Column(IsNullable = true)]
        [Description("会员等级")]
        public int MemberLevel { get; set; }
        /// <summary>
        /// 打折比率
        /// </summary>
        [Column(DbType = "decimal(10,4)" , IsNullable = true)]
        [Description("打折比率")]
        public decimal DiscountRate { get; set; } = 0;
        /// <summary>
        /// 地址
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("地址")]
        public string Address { get; set; } = string.Empty;
        /// <summary>
        /// 联系电话
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        [Description("联系电话")]
        public string Phone { get; set; } = string.Empty;
        /// <summary>
        /// 初始积分
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("初始积分")]
        public decimal InitialIntegral { get; set; } = 0;
        /// <summary>
        /// 累计积分
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("累计积分")]
        public decimal TotalIntegral { get; set; } = 0;
        /// <summary>
        /// 已兑积分
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("已兑积分")]
        public decimal UsedIntegral { get; set; } = 0;
        /// <summary>
        /// 现有积分
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("现有积分")]
        public decimal CurrIntegral { get; set; } = 0;
        /// <summary>
        /// 卡号
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("卡号")]
        public string CardNo { get; set; } = string.Empty;
        /// <summary>
        /// 最近消费时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最近消费时间")]
        public DateTime? LastBuyTime { get; set; }
        /// <summary>
        /// 最近兑奖时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最近兑奖时间")]
        public DateTime? LastConversionTime { get; set; }
        /// <summary>
        /// 会员密码
        /// </summary>
        [Column(DbType = "varchar(18)", IsNullable = true)]
        [Description("会员密码")]
        public string PassWord { get; set; } = string.Empty;
        /// <summary>
        /// 最近充值时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("最近充值时间")]
        public DateTime? LastRechargeTime { get; set; }

        /// <summary>
        /// 会员标签
        /// </summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("会员标签")]
        public string Tags { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        [Column( DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// 注册门店
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("注册门店")]
        public string RegisterStore { get; set; } = string.Empty;
        /// <summary>
        /// 累计消费金额
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("累计消费金额")]
        public decimal TotalConsumeAmt { get; set; } = 0;
        /// <summary>
        /// 赠送余额
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("赠送余额")]
        public decimal GiftBalance { get; set; } = 0;
        /// <summary>
        /// 推荐人
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("推荐人")]
        public string ReferrerName { get; set; } = string.Empty;
        /// <summary>
        /// 消费次数
        /// </summary>
        [Column(IsNullable = true)]
        [Description("消费次数")]
        public int ConsumeCount { get; set; }
    }
}
