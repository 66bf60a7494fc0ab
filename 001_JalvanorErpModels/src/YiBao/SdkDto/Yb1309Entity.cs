using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 门慢、门特待遇认定病种
    /// </summary>
    [Table(Name = "qwx_ybgood_opspdise")]
    public class Yb1309Entity
    {
        /// <summary>
        /// 门慢门特病种目录代码
        /// </summary>
        [Column(Name = "opsp_dise_code", StringLength = 64, IsPrimary = true)]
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
        /// 病种内涵
        /// </summary>
        [Column(Name = "dise_content", StringLength = 128, IsNullable = true)]
        [Description("病种内涵")]
        public string dise_content { get; set; }

        /// <summary>
        /// 版本名称
        /// </summary>
        [Column(Name = "ver_name", StringLength = 128, IsNullable = true)]
        [Description("版本名称")]
        public string ver_name { get; set; }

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
    }
}
