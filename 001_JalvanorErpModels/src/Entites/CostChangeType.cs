namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 成本价变更类型
    /// </summary>
    public enum CostChangeType
    {
        /// <summary>单据变更</summary>
        ByOrderChanged = 0,
        /// <summary>手动调整</summary>
        Manual = 1,
        /// <summary>采购入库</summary>
        Buyin = 2,
        /// <summary>采购入库（同 Buyin）</summary>
        PurchaseIntostore = Buyin,
        /// <summary>期初导入</summary>
        Import = 3,
        /// <summary>期初导入（同 Import）</summary>
        InitialImport = Import,
        /// <summary>拆零</summary>
        Chailing = 4
    }
}
