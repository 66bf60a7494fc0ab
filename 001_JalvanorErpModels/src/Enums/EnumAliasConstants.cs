using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Enums
{
    // Other names under which callers compare entity columns with members of the enums in
    // Jalvanor.Erp.Models.Common.Enums; each constant is the member it stands for.

    /// <summary>商品状态：使用中</summary>
    public static class EGoodState
    {
        public const GoodsStatus Enable = GoodsStatus.Normal;
    }

    /// <summary>单据审核状态：待审核</summary>
    public static class EAuditState
    {
        public const AuditStatus Pending = AuditStatus.UnAudit;
    }

    /// <summary>单据类型：销售</summary>
    public static class OrderTypeStatus
    {
        public const OrderType 销售 = OrderType.XS;
    }
}
