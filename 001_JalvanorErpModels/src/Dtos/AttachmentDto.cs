using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 附件Dto
    /// </summary>
    [Serializable]
    [Table(DisableSyncStructure = true)]
    [DataContract]
    public class AttachmentDto : BaseDto, IAttachmentContainer, ITenant
    {
        /// <summary>
        /// 业务类型名称
        /// </summary>
        [Description("业务类型名称")]
        public string BusiName { get; set; }
        /// <summary>
        /// 业务单据Id
        /// </summary>
        [Description("业务单据Id")]
        public string BusiId { get; set; }
        /// <summary>
        /// 业务单据编号
        /// </summary>
        [Description("业务单据编号")]
        public string BusiOrderNo { get; set; }
        /// <summary>
        /// 原始文件名
        /// </summary>
        [Description("原始文件名")]
        public string FileName { get; set; }
        /// <summary>
        /// 文件扩展名
        /// </summary>
        [Description("文件扩展名")]
        public string Extension { get; set; }
        /// <summary>
        /// 本地文件名
        /// </summary>
        [Description("本地文件名")]
        public string LocalFileName { get; set; }
        /// <summary>
        /// 文件存储路径
        /// </summary>
        [Description("文件存储路径")]
        public string LocalFileUrl { get; set; }
        /// <summary>
        /// 远程存储文件名
        /// </summary>
        [Description("远程存储文件名")]
        public string RemoteFileName { get; set; }
        /// <summary>
        /// 远程存储文件路径
        /// </summary>
        [Description("远程存储文件路径")]
        public string RemoteFileUrl { get; set; }
        /// <summary>
        /// 附件内容(Base64)
        /// </summary>
        [System.Obsolete("已弃用，请使用 StorageKey + IFileStorageService (LiteDB) 存取文件内容")]
        [Description("附件内容(Base64) [已弃用]")]
        public string FileContent { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        [Description("文件大小")]
        public long FileSize { get; set; }
        /// <summary>
        /// MIME类型
        /// </summary>
        [Description("MIME类型")]
        public string ContentType { get; set; }
        /// <summary>
        /// 存储标识
        /// </summary>
        [Description("存储标识")]
        public string StorageKey { get; set; }
    }
}
