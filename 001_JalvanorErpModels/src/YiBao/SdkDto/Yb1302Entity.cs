using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 中药饮片数据
    /// </summary>
    [Table(Name = "qwx_ybgood_yinpian")]
    public class Yb1302Entity
    {
        /// <summary>
        /// 医疗目录编码
        /// </summary>
        [Column(Name = "med_list_codg", StringLength = 64, IsPrimary = true)]
        [Description("医疗目录编码")]
        public string med_list_codg { get; set; }

        /// <summary>
        /// 单味药名称
        /// </summary>
        [Column(Name = "drug_prodname", StringLength = 500, IsNullable = true)]
        [Description("单味药名称")]
        public string drug_prodname { get; set; }

        /// <summary>
        /// 常规用法
        /// </summary>
        [Column(Name = "used_mtd", StringLength = 64, IsNullable = true)]
        [Description("常规用法")]
        public string used_mtd { get; set; }

        /// <summary>
        /// 有效标志
        /// </summary>
        [Column(Name = "vali_flag", StringLength = 10, IsNullable = true)]
        [Description("有效标志")]
        public string vali_flag { get; set; }

        /// <summary>
        /// 数据更新时间
        /// </summary>
        [Column(Name = "updt_time", StringLength = 32, IsNullable = true)]
        [Description("数据更新时间")]
        public string updt_time { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [Column(Name = "ver", StringLength = 64, IsNullable = true)]
        [Description("版本号")]
        public string ver { get; set; }

        /// <summary>
        /// 版本名称
        /// </summary>
        [Column(Name = "ver_name", StringLength = 128, IsNullable = true)]
        [Description("版本名称")]
        public string ver_name { get; set; }

        /// <summary>
        /// 药材名称
        /// </summary>
        [Column(Name = "mlms_name", StringLength = 500, IsNullable = true)]
        [Description("药材名称")]
        public string mlms_name { get; set; }

        /// <summary>
        /// 功能主治
        /// </summary>
        [Column(Name = "efcc_atd", StringLength = 500, IsNullable = true)]
        [Description("功能主治")]
        public string efcc_atd { get; set; }
    }
}
