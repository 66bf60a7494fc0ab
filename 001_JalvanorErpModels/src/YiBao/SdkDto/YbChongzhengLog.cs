using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Reversal record for an insurance settlement. It carries the same message ids and amount
    /// fields as a call log, plus the settlement ids being reversed. All amounts are kept as
    /// strings, as received, so any arithmetic has to parse them first.
    /// </summary>
    public class YbChongzhengLog
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string as its key. A caller that sets ID replaces
        /// it, so two objects can share a key only if one is assigned explicitly.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        public string ID
        {
            get => _id;
            set { _id = value; }
        }

        /// <summary>
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }

        /// <summary>
        /// 通讯报文ID
        /// </summary>
        public string omsgid { get; set; }

        /// <summary>
        /// 除重信息编号
        /// </summary>
        public string oinfno { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string psn_name { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string cert_no { get; set; }

        /// <summary>
        /// 结算时间
        /// </summary>
        public string setl_time { get; set; }

        /// <summary>
        /// 医保结算ID
        /// </summary>
        public string setl_id { get; set; }

        /// <summary>
        /// 就诊ID
        /// </summary>
        public string mdtrt_id { get; set; }

        /// <summary>
        /// 医疗费总额
        /// </summary>
        public string medfee_sumamt { get; set; }

        /// <summary>
        /// 基金支付总额
        /// </summary>
        public string fund_pay_sumamt { get; set; }

        /// <summary>
        /// 个人账户支付金额
        /// </summary>
        public string acct_pay { get; set; }

        /// <summary>
        /// 现金支付金额
        /// </summary>
        public string cash_payamt { get; set; }

        /// <summary>
        /// 个人负担累计
        /// </summary>
        public string psn_part_amt { get; set; }

        /// <summary>
        /// 个人现金支付医疗费用总额
        /// </summary>
        public string psn_cash_pay { get; set; }

        /// <summary>
        /// 参保行政区划
        /// </summary>
        public string insuplc_admdvs { get; set; }
    }
}
