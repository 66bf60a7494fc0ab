/*
 * Stores images for goods in qwx_goods_baseinfo_image and links each row to a goods item only by
 * its GoodCode value. The tenant and code index is non-unique, so one goods code can have any
 * number of images. Nothing here checks that the code exists.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;
using System.Linq;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品图片表
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "qwx_goods_baseinfo_image")]
    [FreeSql.DataAnnotations.Index("idx_gbi_tenant_goodcode", "TenantId, GoodCode", false)]
    public class GoodsBaseinfoImageEntity : BaseEntity
    {
        [FreeSql.DataAnnotations.Column(DbType = "varchar(8)", IsNullable = false)]
        [Description("关联商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        [FreeSql.DataAnnotations.Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("图片地址")]
        public string ImageUrl { get; set; } = string.Empty;

        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("图片名称")]
        public string ImageName { get; set; } = string.Empty;

        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("图片类型")]
        public string ImageType { get; set; } = string.Empty;

        [FreeSql.DataAnnotations.Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("图片来源")]
        public string Source { get; set; } = string.Empty;

        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("证件编号")]
        public string LicenceCode { get; set; } = string.Empty;

        /// <summary>
        /// Starts at 0, so images whose order was never set all share the same value. Sorting by it
        /// is left to the query.
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("排序")]
        public int Sequence { get; set; }
    }
}
