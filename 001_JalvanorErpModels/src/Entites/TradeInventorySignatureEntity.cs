using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 盘点签名链
    /// 三角色签字：盘点员(Editor)、复核员(Reviewer)、质量负责人(QAHead)
    /// </summary>
    [Serializable]
    [Description("盘点签名链")]
    [Table(Name = "qwx_trd_inventory_signature")]
    [Index("idx_inv_sig_orderno", "OrderNo,SignRole,TenantId", false)]
    [Index("idx_inv_sig_detail", "DetailId,TenantId", false)]
    [Index("idx_inv_sig_signer", "SignerId,SignTime", false)]
    public class TradeInventorySignatureEntity : BaseEntity
    {
        /// <summary>
        /// 盘点单编号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("盘点单编号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 明细Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("明细Id")]
        public string DetailId { get; set; }

        /// <summary>
        /// 签名角色：Editor(盘点员)/Reviewer(复核员)/QAHead(质量负责人)
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("签名角色")]
        public string SignRole { get; set; } = string.Empty;

        /// <summary>
        /// 签名人Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("签名人Id")]
        public string SignerId { get; set; } = string.Empty;

        /// <summary>
        /// 签名人姓名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("签名人姓名")]
        public string SignerName { get; set; } = string.Empty;

        /// <summary>
        /// 签名时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("签名时间")]
        public DateTime SignTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 签名图片（Base64）
        /// </summary>
        [Column(DbType = "mediumtext", IsNullable = true)]
        [Description("签名图片")]
        public string SignImage { get; set; }

        /// <summary>
        /// 客户端IP
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("客户端IP")]
        public string ClientIp { get; set; }

        /// <summary>
        /// 设备信息
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("设备信息")]
        public string DeviceInfo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; }
    }
}
