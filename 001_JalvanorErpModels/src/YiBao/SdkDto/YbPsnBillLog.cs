namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Person-level view of a settlement. It adds the balances before and after settlement, gender,
    /// and display names for codes already in YbBillLog.
    /// </summary>
    public class YbPsnBillLog : YbBillLog
    {

        /// <summary>
        /// 结算前基金余额
        /// </summary>
        public string settlebefor_balc { get; set; }
        /// <summary>
        /// 结算后基金余额
        /// </summary>
        public string settleafer_balc { get; set; }

        /// <summary>
        /// 就诊凭证类型
        /// </summary>
        public string mdtrt_cert_type { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string gend { get; set; }

        /// <summary>
        /// 结算方式
        /// </summary>
        public string clr_type_name { get; set; }

        /// <summary>
        /// 结算经办机构
        /// </summary>
        public string clr_optins_name { get; set; }

        /// <summary>
        /// 参保地区
        /// </summary>
        public string insuplc_admdvs_name { get; set; }
    }
}
