namespace Jalvanor.Erp.Models.Common.Enums
{
    // Other names under which callers compare entity columns with members of the enums above;
    // each constant is the enum member it stands for, so the column's type stays one enum.

    /// <summary>单据类型（零售/销售退货）</summary>
    public static class EnumOrderType
    {
        public const OrderType 零售 = OrderType.XS;
        public const OrderType 销售退货 = OrderType.TR;
    }

    /// <summary>单据审核状态</summary>
    public static class EnumAuditOrderStatus
    {
        public const AuditStatus 未审核 = AuditStatus.UnAudit;
    }

    /// <summary>单据审核状态</summary>
    public static class CommonAuditStatus
    {
        public const AuditStatus Audited = AuditStatus.AuditSuccessed;
    }

    /// <summary>商品状态：使用中</summary>
    public static class CommonState
    {
        public const GoodsStatus Enable = GoodsStatus.Normal;
        public const GoodsStatus Enabled = GoodsStatus.Normal;
    }

    /// <summary>商品状态：已审核（使用中）</summary>
    public static class ESaveState
    {
        public const GoodsStatus Check = GoodsStatus.Normal;
    }

    /// <summary>商品状态：有效（使用中）</summary>
    public static class GoodsState
    {
        public const GoodsStatus 有效 = GoodsStatus.Normal;
    }

    /// <summary>商品状态：正常（使用中）</summary>
    public static class EntityState
    {
        public const GoodsStatus Normal = GoodsStatus.Normal;
    }
}
