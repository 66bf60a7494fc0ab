/*
 * Maps one bucket record of a drug batch to a FreeSql table: batch number, inbound date, quality
 * status, remaining quantity, two signer ids and the drug code are stored, while the drug name and
 * maker are held only in memory. GoodName and Factory are marked IsIgnore, so FreeSql neither
 * writes nor reads them, and whoever loads a row must fill them from the goods data matched by
 * GoodCode.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// Quantity and OrderTime are non-nullable C# types, so a new entity left unset is saved as 0
    /// and DateTime.MinValue. GoodCode is the only column here without IsNullable = true, and it
    /// starts as an empty string rather than null.
    /// </summary>
    [Table(Name = "qwx_gsp_clearupbucket")]
    public class GspClearupbucketEntity : BaseEntity
    {
        /// <summary>
        /// 批号
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; }
        /// <summary>
        ///  日期-入库日期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("日期")]
        public DateTime OrderTime { get; set; }
        /// <summary>
        ///  质量状况
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("质量状况")]
        public string QualityStatus { get; set; }
        /// <summary>
        ///  剩余数量-新增、移出、出库单都修改它
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("剩余数量")]
        public int Quantity { get; set; }
        /// <summary>
        ///  清斗人签字-质管人员 电子签名(but其它审批都这样干..)id
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("清斗人签字")]
        public string OperatorId { get; set; }
        /// <summary>
        ///  复核人签字 电子签名(but其它审批都这样干..)id
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("复核人签字")]
        public string ReOperatorId { get; set; }
        /// <summary>
        /// 药品信息-商品信息code
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public virtual string GoodCode { get; set; } = string.Empty;
        /// <summary>
        /// GoodName-药品名称
        /// </summary>
        [Column(IsIgnore = true)]
        public  string GoodName { get; set; } = string.Empty;
        /// <summary>
        /// Factory-药品厂家
        /// </summary>
        [Column(IsIgnore = true)]
        public string Factory { get; set; } = string.Empty;
    }
}
