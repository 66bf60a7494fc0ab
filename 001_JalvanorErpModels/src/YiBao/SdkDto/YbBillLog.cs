using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保结算登记
    /// </summary>
    public class YbBillLog : YbBillLogEntity
    {
        /// <summary>
        /// A new GUID string is the default key for each settlement record. It stays unique per
        /// instance unless a caller assigns ID.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        public string ID
        {
            get => _id;
            set { _id = value; }
        }

        /// <summary>
        /// 业务编号
        /// </summary>
        public string SaleNo { get; set; }
        /// <summary>
        /// 医保计算费用时返回的结算编号
        /// </summary>
        public string SettlementNumber { get; set; }
        /// <summary>
        /// Raw response text from the settlement call, kept as-is alongside the parsed fields
        /// below.
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// Raw response text from the person-information query made for the same sale.
        /// </summary>
        public string PsnInfo_Response { get; set; }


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
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }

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
        /// Settlement id on the pharmacy's side, distinct from setl_id on the insurance side.
        /// </summary>
        public string medins_setl_id { get; set; }

        /// <summary>
        /// 是否存在冲正记录 0 否 1 是，冲正后为1
        /// </summary>
        public int refd_setl_flag { get; set; }

        /// <summary>
        /// 是否个人帐户共济
        /// </summary>
        public bool is_acct_mulaid { get; set; }

        /// <summary>
        /// 险种类型
        /// </summary>
        public string insutype { get; set; }

        /// <summary>
        /// 结算方式
        /// </summary>
        public string clr_type { get; set; }

        /// <summary>
        /// 结算经办机构
        /// </summary>
        public string clr_optins { get; set; }

        /// <summary>
        /// 业务办理结果
        /// </summary>
        public string stmt_rslt { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 商品备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 现金支付
        /// </summary>
        public string cash_payamt { get; set; }

        /// <summary>
        /// 处方状态
        /// </summary>
        public int YbProofState { get; set; }

        /// <summary>
        /// 参保地
        /// </summary>
        public string insuplc_admdvs { get; set; }

        /// <summary>
        /// 病种编码
        /// </summary>
        public string dise_codg { get; set; }

        /// <summary>
        /// 病种名称
        /// </summary>
        public string dise_name { get; set; }

        /// <summary>
        /// 医疗类别
        /// </summary>
        public string med_type { get; set; }
         
        /// <summary>
        /// 人员类型
        /// </summary>
        public string psn_type { get; set; }
        /// <summary>
        /// 人员姓名
        /// </summary>
        public string psn_name { get; set; }
        /// <summary>
        /// Integer state with no meaning given here. It defaults to 0.
        /// </summary>
        public int apply_state { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        public string cert_no { get; set; }

        /// <summary>
        /// The only amount in this class typed as decimal. All other amounts are strings, so they
        /// must be parsed before they can be summed with this one.
        /// </summary>
        public decimal optins_pay_sumamt { get; set; }

        /// <summary>
        /// 营业员
        /// </summary>
        public string emp_name { get; set; }

        /// <summary>
        /// 职工大额医疗费用补助
        /// </summary>
        public string hifp_pay { get; set; }

        /// <summary>
        /// 进入统筹金额（医药机构）
        /// </summary>
        public string pool_prop_selfpay { get; set; }

        /// <summary>
        /// 公务员医疗补助资金支出
        /// </summary>
        public string cvlserv_pay { get; set; }

        /// <summary>
        /// 企业补充医疗保险基金支出
        /// </summary>
        public string hifes_pay { get; set; }

        /// <summary>
        /// 居民大病保险资金支出
        /// </summary>
        public string hifmi_pay { get; set; }

        /// <summary>
        /// 城镇职工基本医疗保险（生育）基金支出（医药机构）
        /// </summary>
        public string hifob_pay { get; set; }

        /// <summary>
        /// 医疗救助基金支出（医药机构）
        /// </summary>
        public string maf_pay { get; set; }

        /// <summary>
        /// 其他资金支出（医药机构）
        /// </summary>
        public string oth_pay { get; set; }

        /// <summary>
        /// 个人应付总金额
        /// </summary>
        public string psn_part_amt { get; set; }

        /// <summary>
        /// 个人现金支付医疗费用总额
        /// </summary>
        public string psn_cash_pay { get; set; }

        /// <summary>
        /// 个人账户共济支付金额
        /// </summary>
        public string acct_mulaid_pay { get; set; }

        /// <summary>
        /// 城乡居民大病保险资金支出
        /// </summary>
        public string hifdm_pay { get; set; }

        /// <summary>
        /// 账户余额
        /// </summary>
        public string balc { get; set; }
        
        /// <summary>
        /// Sits next to balc. Both are strings exactly as returned.
        /// </summary>
        public string prebalc { get; set; }
        /// <summary>
        /// 清算方式
        /// </summary>
        public string clr_way { get; set; }

        /// <summary>
        /// 就诊凭证类型
        /// </summary>
        public string mdtrt_cert_type { get; set; }

        /// <summary>
        /// 签名串
        /// </summary>
        public string SecreKey { get; set; }
    }
}
