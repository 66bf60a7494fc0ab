/*
 * Models a clearing application on top of its base entity: the clearing type, way and second-level
 * type codes, the fee period and settlement month, person-time and money totals, the application
 * event id, and apply and undo status. PrintApplay_ByAdmdvs extends it with insuplc_admdvs,
 * psn_type and insutype fields that each have an _id companion, and per-fund amounts paired with
 * counts. A print row therefore carries every base application value plus that breakdown.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保清算申请
    /// </summary>
    public class YbLiquidationApply : YbLiquidationApplyEntity
    {
        /// <summary>
        /// ID has no initialiser here, so it is null until set, unlike the GUID-initialised IDs of
        /// other classes in this namespace.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 清算类别
        /// 
        /// 1.次均分段计价点数法
        /// 2.按项目付费结算
        /// </summary>
        public string clr_type { get; set; }

        /// <summary>
        /// 清算类别名称
        /// 1.职工
        /// 2.城乡居民
        /// 4.离休
        /// 8.残军
        /// USM.特殊医疗救助
        /// 31.医药救助
        /// </summary>
        public string clr_type_name { get; set; }

        /// <summary>
        /// 清算方式
        /// 
        /// 1.后付费
        /// 2.预付费
        /// </summary>
        public string clr_way { get; set; }

        /// <summary>
        /// 二级清算类别
        /// 
        /// 11.普通住院
        /// 12.特殊病种门诊
        /// 21.门诊
        /// 41.零星报销
        /// 61.单病种
        /// FXX.结算年-辅助险结算
        /// </summary>
        public string clr_type_lv2 { get; set; }

        /// <summary>
        /// The period fields are plain strings, so neither their format nor a
        /// begndate-before-enddate order is checked here.
        /// </summary>
        public string begndate { get; set; }

        public string enddate { get; set; }

        public string setlym { get; set; }

        public int psntime { get; set; }

        public decimal medfee_sumamt { get; set; }

        public decimal med_sumfee { get; set; }

        public decimal fund_appy_sum { get; set; }

        public decimal cash_payamt { get; set; }

        public decimal acct_pay { get; set; }

        public decimal optins_pay_sumamt { get; set; }

        public string clr_appy_evt_id { get; set; }

        /// <summary>
        /// is_undo defaults to false and undotime, being nullable, defaults to null; nothing here
        /// keeps the two consistent with each other.
        /// </summary>
        public bool is_undo { get; set; }

        public DateTime applytime { get; set; }

        public DateTime? undotime { get; set; }

        public bool is_YD { get; set; }
    }

    public class PrintApplay_ByAdmdvs : YbLiquidationApply
    {
        public string insuplc_admdvs { get; set; }

        public int acct_pay_number { get; set; }

        public int fund_pay_number { get; set; }

        public string psn_type { get; set; }

        public string psn_type_id { get; set; }

        public string insutype { get; set; }

        public string insutype_id { get; set; }

        public decimal cvlserv_pay_amt { get; set; }

        public decimal hifp_pay_amt { get; set; }

        public decimal hifmi_pay_amt { get; set; }

        public decimal hifob_pay_amt { get; set; }

        public decimal maf_pay_amt { get; set; }

        public int cvlserv_pay_number { get; set; }

        public int hifp_pay_number { get; set; }

        public int hifmi_pay_number { get; set; }

        public int hifob_pay_number { get; set; }

        public int maf_pay_number { get; set; }
    }
}
