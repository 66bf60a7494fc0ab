/*
 * Maps one row of the qwx_ybgood_western table through FreeSql attributes, with one string
 * property per column, keyed by med_list_codg. Each Column attribute fixes the database column
 * name, its maximum length and whether it may be null, and each Description attribute carries the
 * Chinese label for that column. Every column is a string, including counts, expiry values and
 * update time, so no type conversion or date parsing happens in this class, and callers must parse
 * values such as pac_cnt or updt_time themselves.
 */
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// The Table attribute binds the class to this table name, so renaming the class does not
    /// change which table FreeSql reads or writes.
    /// </summary>
    [Table(Name = "qwx_ybgood_western")]
    public class Yb1301Entity
    {
        /// <summary>
        /// This is the only primary-key column and identifies a row; inserting a second row with
        /// the same code conflicts on the key, and codes longer than 64 characters do not fit the
        /// column size.
        /// </summary>
        [Column(Name = "med_list_codg", StringLength = 64, IsPrimary = true), Description("医疗目录编码")]
        public string med_list_codg { get; set; }
        /// <summary>
        /// StringLength sets the column size FreeSql uses for each field, so the 500-character
        /// limit here is the longest in the entity, shared with reg_name, pacmatl and efcc_atd.
        /// </summary>
        [Column(Name = "drug_prodname", StringLength = 500, IsNullable = true), Description("药品商品名")]
        public string drug_prodname { get; set; }
        [Column(Name = "genname_codg", StringLength = 64, IsNullable = true), Description("通用名编号")]
        public string genname_codg { get; set; }
        [Column(Name = "drug_genname", StringLength = 128, IsNullable = true), Description("通用名称")]
        public string drug_genname { get; set; }
        [Column(Name = "chemname", StringLength = 128, IsNullable = true), Description("化学名称")]
        public string chemname { get; set; }
        [Column(Name = "alis", StringLength = 128, IsNullable = true), Description("别名")]
        public string alis { get; set; }
        [Column(Name = "reg_name", StringLength = 500, IsNullable = true), Description("注册名称")]
        public string reg_name { get; set; }
        /// <summary>
        /// gbcode is a nullable string of up to 64 characters, so rows without it remain valid and
        /// a lookup by this code can miss or match several rows, since it is not a key.
        /// </summary>
        [Column(Name = "gbcode", StringLength = 64, IsNullable = true), Description("药监本位码")]
        public string gbcode { get; set; }
        [Column(Name = "dosform", StringLength = 64, IsNullable = true), Description("药品剂型")]
        public string dosform { get; set; }
        [Column(Name = "drug_dosform_name", StringLength = 128, IsNullable = true), Description("药品剂型名称")]
        public string drug_dosform_name { get; set; }
        [Column(Name = "drug_category", StringLength = 64, IsNullable = true), Description("药品类别")]
        public string drug_category { get; set; }
        [Column(Name = "drug_categoryname", StringLength = 128, IsNullable = true), Description("药品类别名称")]
        public string drug_categoryname { get; set; }
        [Column(Name = "spec", StringLength = 128, IsNullable = true), Description("药品规格")]
        public string spec { get; set; }
        [Column(Name = "each_dos", StringLength = 64, IsNullable = true), Description("每次用量")]
        public string each_dos { get; set; }
        [Column(Name = "used_frqu", StringLength = 64, IsNullable = true), Description("使用频次")]
        public string used_frqu { get; set; }
        [Column(Name = "used_mtd", StringLength = 128, IsNullable = true), Description("用法")]
        public string used_mtd { get; set; }
        [Column(Name = "prodplac_type", StringLength = 32, IsNullable = true), Description("产地类别")]
        public string prodplac_type { get; set; }
        [Column(Name = "prodplac_name", StringLength = 256, IsNullable = true), Description("产地名称")]
        public string prodplac_name { get; set; }
        [Column(Name = "otc_flag", StringLength = 256, IsNullable = true), Description("非处方药标志")]
        public string otc_flag { get; set; }
        [Column(Name = "pacmatl", StringLength = 500, IsNullable = true), Description("包装材质")]
        public string pacmatl { get; set; }
        [Column(Name = "pacspec", StringLength = 128, IsNullable = true), Description("包装规格")]
        public string pacspec { get; set; }
        /// <summary>
        /// pac_cnt and min_pac_cnt are stored as strings, so numeric comparisons or arithmetic need
        /// parsing first, and empty or non-numeric text is possible.
        /// </summary>
        [Column(Name = "pac_cnt", StringLength = 32, IsNullable = true), Description("包装数量")]
        public string pac_cnt { get; set; }
        [Column(Name = "efcc_atd", StringLength = 500, IsNullable = true), Description("功能主治")]
        public string efcc_atd { get; set; }
        [Column(Name = "min_pac_cnt", StringLength = 32, IsNullable = true), Description("最小包装数量")]
        public string min_pac_cnt { get; set; }
        [Column(Name = "min_pacunt", StringLength = 32, IsNullable = true), Description("最小包装单位")]
        public string min_pacunt { get; set; }
        /// <summary>
        /// drug_expy, aprvno_expy and updt_time are strings of at most 32 characters, and no date
        /// type is imposed, so the stored format is whatever text was written.
        /// </summary>
        [Column(Name = "drug_expy", StringLength = 32, IsNullable = true), Description("药品有效期")]
        public string drug_expy { get; set; }
        /// <summary>
        /// vali_flag has the shortest limit in the entity, 10 characters, so any longer value does
        /// not fit the column.
        /// </summary>
        [Column(Name = "vali_flag", StringLength = 10, IsNullable = true), Description("有效标志")]
        public string vali_flag { get; set; }
        [Column(Name = "pinyin", StringLength = 32, IsNullable = true), Description("拼音助记码")]
        public string pinyin { get; set; }
        [Column(Name = "factory", StringLength = 256, IsNullable = true), Description("生产企业名称")]
        public string factory { get; set; }
        [Column(Name = "aprvno", StringLength = 128, IsNullable = true), Description("批准文号")]
        public string aprvno { get; set; }
        [Column(Name = "aprvno_expy", StringLength = 32, IsNullable = true), Description("批准文号有效期")]
        public string aprvno_expy { get; set; }
        [Column(Name = "updt_time", StringLength = 32, IsNullable = true), Description("数据更新时间")]
        public string updt_time { get; set; }
        /// <summary>
        /// ver and ver_name are plain nullable strings; the entity keeps no history, so a row holds
        /// only whichever version was last written with its key.
        /// </summary>
        [Column(Name = "ver", StringLength = 64, IsNullable = true), Description("版本号")]
        public string ver { get; set; }
        [Column(Name = "ver_name", StringLength = 128, IsNullable = true), Description("版本名称")]
        public string ver_name { get; set; }
        /// <summary>
        /// 最小制剂单位
        /// </summary>
        [Column(Name = "min_prepunt", StringLength = 60, IsNullable = true), Description("最小制剂单位")]
        public string min_prepunt { get; set; }
        /// <summary>
        /// 国家医保药品目录甲乙类标识
        /// </summary>
        [Column(Name = "drug_jytype", StringLength = 60, IsNullable = true), Description("国家医保药品目录甲乙类标识")]
        public string drug_jytype { get; set; }
    }
}
