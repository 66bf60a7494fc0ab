using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保监管超标上报对照表 (表:qwx_trd_ybmoncodereport)
    /// </summary>
    [Table(Name = "qwx_trd_ybmoncodereport")]
    public class YbMoncodeReportEntity
    {
        /// <summary>
        /// 主键ID (36位UUID)
        /// </summary>
        [Column(Name = "Id", StringLength = 36, IsPrimary = true)]
        [Description("主键")]
        public String Id { get; set; }

        /// <summary>
        /// 追溯申报事件ID
        /// </summary>
        [Column(Name = "trac_appy_evt_id", StringLength = 64, IsNullable = true)]
        [Description("追溯申报事件ID")]
        public String trac_appy_evt_id { get; set; }

        /// <summary>
        /// 医疗目录编码
        /// </summary>
        [Column(Name = "med_list_codg", StringLength = 64, IsNullable = true)]
        [Description("医疗目录编码")]
        public String med_list_codg { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        [Column(Name = "GoodCode", StringLength = 32, IsNullable = true)]
        [Description("商品编码")]
        public String GoodCode { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        [Column(Name = "BatchNo", StringLength = 64, IsNullable = true)]
        [Description("批次号")]
        public String BatchNo { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [Column(Name = "begntime", StringLength = 32, IsNullable = true)]
        [Description("开始时间")]
        public String begntime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [Column(Name = "endtime", StringLength = 32, IsNullable = true)]
        [Description("结束时间")]
        public String endtime { get; set; }

        /// <summary>
        /// 上报时间
        /// </summary>
        [Column(Name = "ReportTime", StringLength = 32, IsNullable = true)]
        [Description("上报时间")]
        public String ReportTime { get; set; }
    }
}
