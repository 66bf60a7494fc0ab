using FreeSql.DataAnnotations;
using System.ComponentModel;
using k = Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 批次启禁售操作日志表
    /// </summary>
    [Description("批次启禁售操作日志")]
    [Table(Name = "qwx_goods_batch_status_log")]
    public class GoodsBatchStatusLogEntity : k.BaseEntity
    {
        /// <summary>
        /// 关联批次Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("批次Id")]
        public string BatchId { get; set; } = string.Empty;

        /// <summary>
        /// 商品码
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 生产批号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("生产批号")]
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>
        /// 操作类型
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("操作类型")]
        public string OperType { get; set; } = string.Empty;

        /// <summary>
        /// 操作原因
        /// </summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("操作原因")]
        public string Reason { get; set; } = string.Empty;

        /// <summary>
        /// 操作后状态
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        [Description("操作后状态")]
        public bool NewStatus { get; set; }

        /// <summary>
        /// 是否拆零批次
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        [Description("是否拆零批次")]
        public bool IsChaiLing { get; set; }
    }
}
