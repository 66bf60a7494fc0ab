using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb2704A
{
    /// <summary>
    /// 2704_A 结果
    /// </summary>
    public class DtoResult_2704_A
    {
        /// <summary>
        /// The list is null when the response has no data element. Check for null before iterating.
        /// </summary>
        public List<data> data { get; set; }
    }

    /// <summary>
    /// 2704_A 汇总数据结果
    /// </summary>
    public class data
    {
        /// <summary>
        /// 除报流水号
        /// </summary>
        public string fee_clr_id { get; set; }

        /// <summary>
        /// 清算申请事件ID
        /// </summary>
        public string clr_appy_evt_id { get; set; }

        /// <summary>
        /// 定点医药机构编码
        /// </summary>
        public string fixmedins_code { get; set; }

        /// <summary>
        /// 定点医药机构名称
        /// </summary>
        public string fixmedins_name { get; set; }

        /// <summary>
        /// 定点医药机构类型
        /// </summary>
        public string fixmedins_type { get; set; }

        /// <summary>
        /// 属地统筹区编号
        /// </summary>
        public string fix_blng_admdvs { get; set; }

        /// <summary>
        /// 清算经办机构
        /// </summary>
        public string fin_optins { get; set; }

        /// <summary>
        /// 清算申报经办机构
        /// </summary>
        public string clr_optins { get; set; }

        /// <summary>
        /// 险种类型
        /// 城镇居民：310
        /// 职工：390
        /// </summary>
        public string insutype { get; set; }

        /// <summary>
        /// 清算类别
        /// 1.次均分段计价点数法
        /// 2.按项目付费结算
        /// </summary>
        public string clr_type { get; set; }

        /// <summary>
        /// 二级清算类别
        /// 11.普通住院
        /// 12.特殊病种门诊
        /// 21.门诊
        /// 41.零星报销
        /// 61.单病种
        /// FXX.结算年-辅助险结算
        /// </summary>
        public string clr_type_lv2 { get; set; }

        /// <summary>
        /// 清算年月
        /// </summary>
        public string clr_ym { get; set; }

        /// <summary>
        /// 清算人次
        /// </summary>
        public string clr_psntime { get; set; }

        /// <summary>
        /// 医疗费总额
        /// </summary>
        public decimal? medfee_sumamt { get; set; }

        /// <summary>
        /// （现金）结算统筹基金支付金额合计
        /// </summary>
        public decimal? hi_agre_sumfee { get; set; }

        /// <summary>
        /// 基金申请合计【社统基金预付金额】
        /// </summary>
        public decimal? fund_appy_sum { get; set; }

        /// <summary>
        /// 定点医药机构统筹基金支出
        /// </summary>
        public decimal? dfr_amt { get; set; }

        /// <summary>
        /// 享受统筹基金政策的明细总计金额
        /// </summary>
        public decimal? det_sumamt { get; set; }

        /// <summary>
        /// 个人账户共济支付部分金额合计
        /// </summary>
        public decimal? dpst_sumamt { get; set; }

        /// <summary>
        /// 自费合计
        /// </summary>
        public decimal? sumamtdet_sumamt { get; set; }

        /// <summary>
        /// 实际拨付基金总额
        /// </summary>
        public decimal? act_dfr_amt { get; set; }

        /// <summary>
        /// 现金支付金额
        /// </summary>
        public decimal? cash_payamt { get; set; }

        /// <summary>
        /// 个人账户支付金额
        /// </summary>
        public decimal? acct_pay { get; set; }

        /// <summary>
        /// 费用起始日期
        /// </summary>
        public string begndate { get; set; }

        /// <summary>
        /// 费用结束日期
        /// </summary>
        public string enddate { get; set; }

        /// <summary>
        /// 有效医标识
        /// </summary>
        public string vali_flag { get; set; }

        /// <summary>
        /// 除报ID
        /// </summary>
        public string rid { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public string updt_time { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string crter_id { get; set; }

        /// <summary>
        /// 创建人姓名
        /// </summary>
        public string crter_name { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string crte_time { get; set; }

        /// <summary>
        /// 创建人经办机构
        /// </summary>
        public string crteoptins_no { get; set; }

        /// <summary>
        /// 经办人
        /// </summary>
        public string opter_id { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string opter_name { get; set; }

        /// <summary>
        /// 经办时间
        /// </summary>
        public string opt_time { get; set; }

        /// <summary>
        /// 经办机构
        /// </summary>
        public string optins_no { get; set; }

        /// <summary>
        /// 统筹区编号
        /// </summary>
        public string poolarea_no { get; set; }

        /// <summary>
        /// 清算
        /// </summary>
        public string clr_stas { get; set; }
    }
}
