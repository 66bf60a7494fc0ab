/*
 * FreeSql entity for the table qwx_ybgood_manbingbeian, holding one 门慢 filing per row. A row
 * records the person number, the visit serial number and insurance type, the 门慢门特 disease code
 * with its category and sub-category names, the region code, the hospital confirmation and start
 * dates, and the diagnosing doctor. ID is the only primary key. Every other column is nullable and
 * is not unique, so the same person and disease code can appear in several rows as long as their
 * IDs differ. Dates are stored as strings of up to 32 characters, so nothing here parses or checks
 * them.
 */
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 门慢备案
    /// </summary>
    [Table(Name = "qwx_ybgood_manbingbeian")]
    public class Yb2503Entity
    {
        /// <summary>
        /// The class gives ID no starting value, so it stays null until the caller sets it. The log
        /// classes in this namespace that seed a Guid do not do that here. The 64-character limit
        /// leaves room for a 36-character Guid string.
        /// </summary>
        [Column(Name = "ID", StringLength = 64, IsPrimary = true)]
        [Description("ID")]
        public string ID { get; set; }

        /// <summary>
        /// 人员编号
        /// </summary>
        [Column(Name = "psn_no", StringLength = 64, IsNullable = true)]
        [Description("人员编号")]
        public string psn_no { get; set; }

        /// <summary>
        /// 就诊事件流水号
        /// </summary>
        [Column(Name = "trt_dcla_detl_sn", StringLength = 64, IsNullable = true)]
        [Description("就诊事件流水号")]
        public string trt_dcla_detl_sn { get; set; }

        /// <summary>
        /// 险种类型
        /// </summary>
        [Column(Name = "insutype", StringLength = 32, IsNullable = true)]
        [Description("险种类型")]
        public string insutype { get; set; }

        /// <summary>
        /// 门慢门特病种目录代码
        /// </summary>
        [Column(Name = "opsp_dise_code", StringLength = 64, IsNullable = true)]
        [Description("门慢门特病种目录代码")]
        public string opsp_dise_code { get; set; }

        /// <summary>
        /// 门慢门特病种大类名称
        /// </summary>
        [Column(Name = "opsp_dise_bigname", StringLength = 300, IsNullable = true)]
        [Description("门慢门特病种大类名称")]
        public string opsp_dise_bigname { get; set; }

        /// <summary>
        /// 门慢门特病种细分类名称
        /// </summary>
        [Column(Name = "opsp_dise_smallname", StringLength = 300, IsNullable = true)]
        [Description("门慢门特病种细分类名称")]
        public string opsp_dise_smallname { get; set; }

        /// <summary>
        /// 医保区划
        /// </summary>
        [Column(Name = "admdvs", StringLength = 32, IsNullable = true)]
        [Description("医保区划")]
        public string admdvs { get; set; }

        /// <summary>
        /// 医院认定日期
        /// </summary>
        [Column(Name = "hosp_ide_date", StringLength = 32, IsNullable = true)]
        [Description("医院认定日期")]
        public string hosp_ide_date { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        [Column(Name = "begndate", StringLength = 32, IsNullable = true)]
        [Description("开始日期")]
        public string begndate { get; set; }

        /// <summary>
        /// 门慢门特病种名称
        /// </summary>
        [Column(Name = "opsp_dise_name", StringLength = 300, IsNullable = true)]
        [Description("门慢门特病种名称")]
        public string opsp_dise_name { get; set; }

        /// <summary>
        /// 门慢门特病种大类代码
        /// </summary>
        [Column(Name = "opsp_dise_bigcode", StringLength = 64, IsNullable = true)]
        [Description("门慢门特病种大类代码")]
        public string opsp_dise_bigcode { get; set; }

        /// <summary>
        /// 诊断医生代码
        /// </summary>
        [Column(Name = "diag_dr_codg", StringLength = 64, IsNullable = true)]
        [Description("诊断医生代码")]
        public string diag_dr_codg { get; set; }

        /// <summary>
        /// 诊断医生姓名
        /// </summary>
        [Column(Name = "diag_dr_name", StringLength = 128, IsNullable = true)]
        [Description("诊断医生姓名")]
        public string diag_dr_name { get; set; }
    }
}
