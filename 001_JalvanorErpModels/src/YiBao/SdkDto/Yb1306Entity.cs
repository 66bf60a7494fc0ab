using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医用耗材数据
    /// </summary>
    [Table(Name = "qwx_ybgood_consumables")]
    public class Yb1306Entity
    {
        /// <summary>
        /// 医疗目录编码
        /// </summary>
        [Column(Name = "med_list_codg", StringLength = 64, IsPrimary = true)]
        [Description("医疗目录编码")]
        public string med_list_codg { get; set; }

        /// <summary>
        /// 耗材名称
        /// </summary>
        [Column(Name = "drug_prodname", StringLength = 64, IsNullable = true)]
        [Description("耗材名称")]
        public string drug_prodname { get; set; }

        /// <summary>
        /// 医保通用名
        /// </summary>
        [Column(Name = "drug_genname", StringLength = 64, IsNullable = true)]
        [Description("医保通用名")]
        public string drug_genname { get; set; }

        /// <summary>
        /// 产品型号
        /// </summary>
        [Column(Name = "product_model", StringLength = 64, IsNullable = true)]
        [Description("产品型号")]
        public string product_model { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        [Column(Name = "spec", StringLength = 128, IsNullable = true)]
        [Description("规格")]
        public string spec { get; set; }

        /// <summary>
        /// 包装规格
        /// </summary>
        [Column(Name = "pacspec", StringLength = 128, IsNullable = true)]
        [Description("包装规格")]
        public string pacspec { get; set; }

        /// <summary>
        /// 包装数量
        /// </summary>
        [Column(Name = "pac_cnt", StringLength = 32, IsNullable = true)]
        [Description("包装数量")]
        public string pac_cnt { get; set; }

        /// <summary>
        /// 包装单位
        /// </summary>
        [Column(Name = "pacunt", StringLength = 32, IsNullable = true)]
        [Description("包装单位")]
        public string pacunt { get; set; }

        /// <summary>
        /// 产地类别
        /// </summary>
        [Column(Name = "prodplac_type", StringLength = 32, IsNullable = true)]
        [Description("产地类别")]
        public string prodplac_type { get; set; }

        /// <summary>
        /// 产地名称
        /// </summary>
        [Column(Name = "prodplac_name", StringLength = 256, IsNullable = true)]
        [Description("产地名称")]
        public string prodplac_name { get; set; }

        /// <summary>
        /// 产品有效期
        /// </summary>
        [Column(Name = "prod_expy", StringLength = 32, IsNullable = true)]
        [Description("产品有效期")]
        public string prod_expy { get; set; }

        /// <summary>
        /// 注册备案号
        /// </summary>
        [Column(Name = "registno", StringLength = 32, IsNullable = true)]
        [Description("注册备案号")]
        public string registno { get; set; }

        /// <summary>
        /// 注册有效期
        /// </summary>
        [Column(Name = "regist_expy", StringLength = 32, IsNullable = true)]
        [Description("注册有效期")]
        public string regist_expy { get; set; }

        /// <summary>
        /// 生产企业名称
        /// </summary>
        [Column(Name = "factory", StringLength = 256, IsNullable = true)]
        [Description("生产企业名称")]
        public string factory { get; set; }

        /// <summary>
        /// 生产地址
        /// </summary>
        [Column(Name = "factory_address", StringLength = 256, IsNullable = true)]
        [Description("生产地址")]
        public string factory_address { get; set; }

        /// <summary>
        /// 有效标志
        /// </summary>
        [Column(Name = "vali_flag", StringLength = 10, IsNullable = true)]
        [Description("有效标志")]
        public string vali_flag { get; set; }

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
    }
}
