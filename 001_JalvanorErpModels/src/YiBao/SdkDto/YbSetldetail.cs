namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Flat settlement-detail report row. The settlement header fields are repeated on every
    /// prescription line, so one settlement yields several rows with the same setl_id.
    /// </summary>
    public class YbSetldetail
    {
        /// <summary>
        /// 序号
        /// </summary>

        public int num { get; set; }
        /// <summary>
        /// 结算日期
        /// </summary>
        public string setl_time { get; set; }
        /// <summary>
        /// 医保结算ID
        /// </summary>
        public string setl_id { get; set; }
        /// <summary>
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }

        /// <summary>
        /// Person name as stored with the settlement.
        /// </summary>
        public string psn_name { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string cert_no { get; set; }

        /// <summary>
        /// 是否包含已冲正结算信息，已冲正的在重新结算时，本字段置为0
        /// </summary>
        public int refd_setl_flag { get; set; }
        /// <summary>
        /// 参保行政区划
        /// </summary>
        public string insuplc_admdvs { get; set; }
        #region 处方明细
        /// <summary>
        /// 项目编码
        /// </summary>
        public string ProjectCode { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Payment { get; set; }

        /// <summary>
        /// 医疗费总额
        /// </summary>
        public decimal medfee_sumamt { get; set; }
        #endregion
        /// <summary>
        /// The store's own goods fields, as opposed to the insurance catalogue ProjectCode above.
        /// </summary>
        public string GoodCode { get; set; }
        public string Factory { get; set; }
        public string Unit { get; set; }
        public string Style { get; set; }
        /// <summary>
        /// 医药类别
        /// </summary>
        public string DoesType { get; set; }

        /// <summary>
        /// 结算方式
        /// </summary>
        public string clr_type { get; set; }

        /// <summary>
        /// 结算方式名称
        /// </summary>
        public string clr_type_name { get; set; }
    }
}
