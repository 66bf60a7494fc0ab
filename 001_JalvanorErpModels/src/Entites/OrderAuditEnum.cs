namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 单据审核状态（按 AuditStatus 的取值比较）
    /// </summary>
    public enum OrderAuditEnum
    {
        /// <summary>未审核</summary>
        NoApproval = Common.Enums.AuditStatus.UnAudit,
        /// <summary>已审核</summary>
        Audited = Common.Enums.AuditStatus.AuditSuccessed
    }
}
