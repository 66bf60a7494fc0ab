/*
 * Base record shape for the DTOs here: a Guid key, tenant id, creator and last-modifier fields,
 * creation and modification times, a data-source marker and a soft-delete flag. Every property is
 * virtual, so subclasses can override it. Implementing IBaseEntity lets code typed against that
 * interface handle any derived DTO. CreationTime is non-nullable and is DateTime.MinValue until
 * set, while LastModificationTime stays null until set.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.Dtos.Base
{
    /// <summary>
    /// FreeSql's DisableSyncStructure stops CodeFirst from creating or altering a table for this
    /// type. IsChecked is marked IsIgnore, so checkbox selection state is never read from or
    /// written to a column.
    /// </summary>
    [Table( DisableSyncStructure = true)]
    [Serializable]
    public class BaseDto : IBaseEntity
    {
        /// <summary>
        /// Id
        /// </summary>
        public virtual Guid Id { get; set; }


        /// <summary>
        /// 租户Id
        /// </summary>
        [System.ComponentModel.Description("租户Id")]
        public virtual string TenantId { get; set; }
        /// <summary>
        /// 创建人Id
        /// </summary>
        [System.ComponentModel.Description("创建人Id")]
        public virtual string CreatorId { get; set; }


        /// <summary>
        /// 创建人
        /// </summary>
        [System.ComponentModel.Description("创建人")]
        public virtual string CreatorName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [System.ComponentModel.Description("创建时间")]
        public virtual DateTime CreationTime { get; set; }

        /// <summary>
        /// 编辑人
        /// </summary>
        [System.ComponentModel.Description("编辑人")]
        public virtual string LastModifierId { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        [System.ComponentModel.Description("编辑时间")]
        public virtual DateTime? LastModificationTime { get; set; }

        /// <summary>
        /// 数据来源
        /// </summary>
        [System.ComponentModel.Description("数据来源")]
        public virtual string DataSyncStatus { get; set; }



        /// <summary>
        /// 删除标识
        /// </summary>
        [System.ComponentModel.Description("删除标识")]
        public virtual bool IsDeleted { get; set; }

        /// <summary>
        /// CheckBox选中标识
        /// </summary>
        [Column(IsIgnore = true)]
        [System.ComponentModel.Description("选中标识")]
        public virtual bool IsChecked { get; set; }
    }
}
