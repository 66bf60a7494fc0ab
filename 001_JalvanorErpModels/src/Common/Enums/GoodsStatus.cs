namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 商品状态
    /// </summary>
    public enum GoodsStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 未审核
        /// </summary>
        UnAudit = 0,
        /// <summary>
        /// 已禁用
        /// </summary>
        Disabled = 2,
        /// <summary>
        /// 已删除
        /// </summary>
        Deleted = -1,
        /// <summary>
        /// 禁止使用
        /// </summary>
        Banned = 3,
        /// <summary>
        /// 审核拒绝（一品多规首营审核）
        /// </summary>
        Rejected = 4,

        /// <summary>不再使用（同 Deleted）</summary>
        NotUsing = Deleted,
        /// <summary>新商品，未启用（同 UnAudit）</summary>
        New = UnAudit,
        /// <summary>使用中、已审核（同 Normal）</summary>
        Approved = Normal,
        /// <summary>使用中（同 Normal）</summary>
        活跃 = Normal,

        /// <summary>同 Normal</summary>
        Active = Normal,
        /// <summary>同 Normal</summary>
        Available = Normal,
        /// <summary>同 Normal</summary>
        Using = Normal,
        /// <summary>同 Normal</summary>
        InUse = Normal,
        /// <summary>同 UnAudit</summary>
        Created = UnAudit,
        /// <summary>同 Deleted</summary>
        DontUse = Deleted,
        /// <summary>同 Banned</summary>
        BanUse = Banned,
        /// <summary>不再使用（同 Deleted，GoodsEditQixie 的状态标签）</summary>
        None = Deleted
    }
}
