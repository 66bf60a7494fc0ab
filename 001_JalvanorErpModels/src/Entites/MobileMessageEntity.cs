using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{

    /// <summary>
    /// 移动端消息
    /// </summary>
    [Description("移动端消息")]
    [Table(Name = "qwx_mobile_message")]
    public class MobileMessageEntity: BaseEntity
    {
        /// <summary>
        /// 接收者用户Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("接收者用户Id")]
        public string TargetUserId { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("标题")]
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// 内容 (HTML)
        /// </summary>
        [Column(DbType = "text", IsNullable = true)]
        [Description("内容 (HTML)")]
        public string ContentHtml { get; set; } = string.Empty;
        /// <summary>
        /// 消息类型
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("消息类型")]
        public string MessageType { get; set; } = string.Empty;
        /// <summary>
        /// 严重度
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("严重度")]
        public string Severity { get; set; } = "Info";
        /// <summary>
        /// 关联业务Id
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("关联业务Id")]
        public string RefId { get; set; }
        /// <summary>
        /// 是否已读
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否已读")]
        public bool IsRead { get; set; }
    }
}
