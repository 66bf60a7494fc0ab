using System;
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 药品图片特征向量实体
    /// </summary>
    [Table(Name = "qwx_goods_image_feature")]
    public class GoodsImageFeatureEntity : ITenant, ICreator
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        [Column(IsPrimary = true)]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 商户ID
        /// </summary>
        [Column(IsNullable = true)]
        public string TenantId { get; set; } = "";

        /// <summary>
        /// 商品编码
        /// </summary>
        [Column(IsNullable = true, StringLength = 64)]
        public string GoodCode { get; set; } = "";

        /// <summary>
        /// 商品名称
        /// </summary>
        [Column(IsNullable = true, StringLength = 128)]
        public string GoodName { get; set; } = "";

        /// <summary>
        /// 特征向量(JSON数组序列化)
        /// </summary>
        [Column(IsNullable = true, StringLength = -1)]
        public string FeatureVector { get; set; } = "";

        /// <summary>
        /// 图片路径
        /// </summary>
        [Column(IsNullable = true, StringLength = 500)]
        public string ImagePath { get; set; } = "";

        /// <summary>
        /// 创建用户ID
        /// </summary>
        [Column(IsNullable = true)]
        public string CreatorId { get; set; } = "";

        /// <summary>
        /// 创建用户姓名
        /// </summary>
        [Column(IsNullable = true)]
        public string CreatorName { get; set; } = "";

        /// <summary>
        /// 创建时间
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime CreationTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 更改人ID
        /// </summary>
        [Column(IsNullable = true)]
        public string LastModifierId { get; set; } = "";

        /// <summary>
        /// 更改时间
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? LastModificationTime { get; set; } = DateTime.Now;
    }
}
