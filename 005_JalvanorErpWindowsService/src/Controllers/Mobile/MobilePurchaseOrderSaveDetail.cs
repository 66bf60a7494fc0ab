namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 移动端采购订单保存明细行
/// </summary>
public class MobilePurchaseOrderSaveDetail
{
    /// <summary>明细ID（编辑时回传）</summary>
    public string? Id { get; set; }

    /// <summary>商品编码</summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>商品名称</summary>
    public string? GoodName { get; set; }

    /// <summary>规格</summary>
    public string? Spec { get; set; }

    /// <summary>单位</summary>
    public string? Unit { get; set; }

    /// <summary>采购数量</summary>
    public int Quantity { get; set; }

    /// <summary>单价</summary>
    public decimal Price { get; set; }
}
