namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 供应商状态（按整数存储）
    /// </summary>
    public enum SupplierStatus
    {
        /// <summary>未审核</summary>
        Audit = 0,
        /// <summary>未审核</summary>
        未审核 = Audit,
        /// <summary>未审核</summary>
        Pending = Audit,
        /// <summary>未审核</summary>
        NotUse = Audit,
        /// <summary>申请中</summary>
        Apply = Audit,
        /// <summary>使用中</summary>
        Normal = 1,
        /// <summary>使用中</summary>
        使用中 = Normal,
        /// <summary>使用中</summary>
        InUse = Normal,
        /// <summary>使用中</summary>
        Used = Normal,
        /// <summary>审核通过</summary>
        Verifyok = Normal,
        /// <summary>禁止使用</summary>
        Blocked = 2,
        /// <summary>禁止使用</summary>
        禁止使用 = Blocked,
        /// <summary>禁止使用</summary>
        Banned = Blocked,
        /// <summary>禁止使用</summary>
        BanUse = Blocked,
        /// <summary>审核不通过</summary>
        Verifyfail = Blocked,
        /// <summary>停用</summary>
        OnlyStop = 3
    }
}
