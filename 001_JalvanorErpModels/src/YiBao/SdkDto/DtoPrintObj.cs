using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /*
     * 处方模板 需要的数据
     */
    class DtoPrint
    {
    }
    /// <summary>
    /// 我封装的字典获取数据
    /// </summary>
    public class print_detlcutinfo_2102 : detlcutinfo_2102
    {
        public string goodcode { get; set; }
        public string goodname { get; set; }
        public string goodstyle { get; set; }
        public string factory { get; set; }
        public string batchno { get; set; }
        public string aprvno { get; set; }
        public string factoryaddr { get; set; }
        public string usefuldate { get; set; }
    }
    /// <summary>
    /// 销售头
    /// </summary>

    public class print_salehead
    {
        /// <summary>
        /// Defaults to false, so a first print is assumed unless the caller sets it.
        /// </summary>
        public bool IsReprint { get; set; }

        /*
         * 5. TotalQuantity	处方头		decimal		总发药数量
            6. TraceCodes	处方头		String		所有的药品追溯码		[最大长度3000]
            3. SaleNo		处方头		String		销售单号		[最大长度32]
         */

        public decimal TotalQuantity { get; set; }

        /// <summary>
        /// These strings start out empty, so an unset value prints as blank rather than null. Per
        /// the comment above, TraceCodes is limited to 3000 characters and SaleNo to 32.
        /// </summary>
        public string SaleNo { get; set; } = string.Empty;

        public string CashierName { get; set; } = string.Empty;

        public string TraceCodes { get; set; } = string.Empty;
    }

    /// <summary>
    /// 药店信息
    /// </summary>

    public class print_entinfo
    {
        /* 药店的信息 医保上传的时候需要的字段 */

        /// <summary>
        /// 药店ID  对应 上传入参的entID
        /// </summary>
        public string MedicalInstitutionID { get; set; }

        /// <summary>
        /// 药店名称
        /// </summary>
        public string MedicalInstitutionName { get; set; }
    }

    /// <summary>
    /// Adds region and operator name to the store info used on a receipt.
    /// </summary>
    public class print_entinfo_Ex : print_entinfo
    {
        public string MdtrtareaAdmvs { get; set; }
        public string CountryOpterName { get; set; }
    }
    public class print_diseinfo
    {

        /*
         * 9. dise_code	处方头	Y	dise	String		病种编码		[最大长度20]
         10. dise_name	处方头	Y	dise	String		病种名称		[最大长度200]
         */

        public string dise_code { get; set; }

        /// <summary>
        /// Per the comment above, dise_name is limited to 200 characters and dise_code to 20.
        /// </summary>
        public string dise_name { get; set; }
    }
}
