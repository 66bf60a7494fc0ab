using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保重正日志表 (表:qwx_trd_ybchongzhenglog)
    /// </summary>
    [Table(Name = "qwx_trd_ybchongzhenglog")]
    public class YbChongzhengLogEntity
    {
        /// <summary>
        /// 主键ID (36位UUID)
        /// </summary>
        [Column(Name = "ID", StringLength = 36, IsPrimary = true)]
        [Description("主键")]
        public String ID { get; set; }

        /// <summary>
        /// 人员编号
        /// </summary>
        [Column(Name = "psn_no", StringLength = 64, IsNullable = true)]
        [Description("人员编号")]
        public String psn_no { get; set; }

        /// <summary>
        /// 原消息ID
        /// </summary>
        [Column(Name = "omsgid", StringLength = 64, IsNullable = true)]
        [Description("原消息ID")]
        public String omsgid { get; set; }

        /// <summary>
        /// 原接口号
        /// </summary>
        [Column(Name = "oinfno", StringLength = 16, IsNullable = true)]
        [Description("原接口号")]
        public String oinfno { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        [Column(Name = "time", StringLength = 32, IsNullable = true)]
        [Description("时间")]
        public String time { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        [Column(Name = "psn_name", StringLength = 64, IsNullable = true)]
        [Description("姓名")]
        public String psn_name { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        [Column(Name = "cert_no", StringLength = 32, IsNullable = true)]
        [Description("身份证号")]
        public String cert_no { get; set; }

        /// <summary>
        /// 结算时间
        /// </summary>
        [Column(Name = "setl_time", StringLength = 32, IsNullable = true)]
        [Description("结算时间")]
        public String setl_time { get; set; }

        /// <summary>
        /// 结算ID
        /// </summary>
        [Column(Name = "setl_id", StringLength = 64, IsNullable = true)]
        [Description("结算ID")]
        public String setl_id { get; set; }

        /// <summary>
        /// 就诊ID
        /// </summary>
        [Column(Name = "mdtrt_id", StringLength = 64, IsNullable = true)]
        [Description("就诊ID")]
        public String mdtrt_id { get; set; }

        /// <summary>
        /// 医疗费总额
        /// </summary>
        [Column(Name = "medfee_sumamt", StringLength = 32, IsNullable = true)]
        [Description("医疗费总额")]
        public String medfee_sumamt { get; set; }

        /// <summary>
        /// 基金支付总额
        /// </summary>
        [Column(Name = "fund_pay_sumamt", StringLength = 32, IsNullable = true)]
        [Description("基金支付总额")]
        public String fund_pay_sumamt { get; set; }

        /// <summary>
        /// 个人账户支出
        /// </summary>
        [Column(Name = "acct_pay", StringLength = 32, IsNullable = true)]
        [Description("个人账户支出")]
        public String acct_pay { get; set; }

        /// <summary>
        /// 现金支付金额
        /// </summary>
        [Column(Name = "cash_payamt", StringLength = 32, IsNullable = true)]
        [Description("现金支付金额")]
        public String cash_payamt { get; set; }

        /// <summary>
        /// 个人负担总金额
        /// </summary>
        [Column(Name = "psn_part_amt", StringLength = 32, IsNullable = true)]
        [Description("个人负担总金额")]
        public String psn_part_amt { get; set; }

        /// <summary>
        /// 个人现金支出
        /// </summary>
        [Column(Name = "psn_cash_pay", StringLength = 32, IsNullable = true)]
        [Description("个人现金支出")]
        public String psn_cash_pay { get; set; }

        /// <summary>
        /// 参保区划
        /// </summary>
        [Column(Name = "insuplc_admdvs", StringLength = 32, IsNullable = true)]
        [Description("参保区划")]
        public String insuplc_admdvs { get; set; }
    }
}
