/*
 * Adds audit fields to the order header: auditor id, audit time, remark and an AuditStatus,
 * through IOrderAuditLog. AuditorName is excluded from column mapping, so only the id is stored
 * and the name has to be filled separately.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos.Base
{
    /// <summary>
    /// AuditTime is non-nullable, so an order that has not been audited holds DateTime.MinValue.
    /// </summary>
    [Table( DisableSyncStructure = true)]
    public class BaseOrderMainWithAuditDto : BaseOrderMainDto, IOrderAuditLog
    {
        /// <summary>
        /// 审核人Id
        /// </summary>
        [Description("审核人Id")]
        public virtual string AuditorId { get; set; }


        /// <summary>
        /// 审核人
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("审核人")]
        public virtual string AuditorName { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        [Description("审核时间")]
        public virtual DateTime AuditTime { get; set; }
        /// <summary>
        /// 审核意见
        /// </summary>
        [Description("审核意见")]
        public virtual string AuditRemark { get; set; }

        /// <summary>
        /// 单据审核状态
        /// </summary>
        [Description("单据审核状态")]
        public virtual AuditStatus AuditStatus { get; set; }
    }
}
