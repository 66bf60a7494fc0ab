using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 各省市医保地区码
    /// </summary>
    [Table(Name = "qwx_s_ybadmdvs", DisableSyncStructure = true)]
    public class YbAdmdvsEntity

    {
        /// <summary>
        /// Structure sync is disabled, so FreeSql maps onto an existing table and never creates or
        /// alters it. Property names must match the existing column names.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 行政区化
        /// </summary>
        public string ADMDVS { get; set; }

        /// <summary>
        /// 区化名称
        /// </summary>
        public string ADMDVS_NAME { get; set; }

        /// <summary>
        /// 医保层级
        /// </summary>
        public string ADMDVS_LV { get; set; }

        /// <summary>
        /// 上级行政区划代码
        /// </summary>
        public string UP_ADMDVS { get; set; }

        /// <summary>
        /// 医保层级名称
        /// </summary>
        public string ADMDVS_LV_NAME { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
    }
}
