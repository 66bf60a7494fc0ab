/*
 * Maps one row of table qwx_base_company through FreeSql attributes: a varchar(36) string key, an
 * optional company name, and a unit type stored as an int column.
 */
using FreeSql.DataAnnotations;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 往来单位基础信息
    /// </summary>
    [Description("往来单位基础信息")]
    [Table(Name = "qwx_base_company")]
    public class CompanyBaseinfoEntity
    {
        [Column(DbType = "varchar(36)", IsPrimary = true)]
        public string Id { get; set; }

        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("企业名称")]
        public string CompanyName { get; set; }

        /// <summary>
        /// MapType int stores the enum's number, so Supplier is saved as 1, and renumbering a
        /// member changes what existing rows mean.
        /// </summary>
        [Column(MapType = typeof(int))]
        [Description("单位类型")]
        public CompanyType CompanyType { get; set; }
    }

    /// <summary>
    /// 往来单位类型
    /// </summary>
    public enum CompanyType
    {
        /// <summary>供应商</summary>
        Supplier = 1
    }
}
