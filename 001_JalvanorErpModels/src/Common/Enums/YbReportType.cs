namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 医保进销存上报类型
    /// </summary>
    public enum YbReportType
    {
        /// <summary>无</summary>
        None = 0,
        /// <summary>无</summary>
        NONE = None,
        /// <summary>盘存(3501)</summary>
        Inventory = 1,
        /// <summary>盘存(3501)</summary>
        INVENTORY = Inventory,
        /// <summary>库存变更(3502)</summary>
        StockChange = 2,
        /// <summary>库存变更(3502)</summary>
        CHANGE = StockChange,
        /// <summary>库存变更(3502)</summary>
        InventoryChange = StockChange,
        /// <summary>采购购进(3503)</summary>
        Buy = 3,
        /// <summary>采购购进(3503)</summary>
        PURCHASER = Buy,
        /// <summary>采购购进(3503)</summary>
        Purchase = Buy,
        /// <summary>采购退出(3504)</summary>
        RBuy = 4,
        /// <summary>采购退出(3504)</summary>
        PURCHASE_RETURN = RBuy,
        /// <summary>采购退出(3504)</summary>
        Refund = RBuy,
        /// <summary>销售(3505)</summary>
        Sale = 5,
        /// <summary>销售(3505)</summary>
        SALER = Sale,
        /// <summary>销售退入(3506)</summary>
        RSale = 6,
        /// <summary>销售退入(3506)</summary>
        SALRE_RETURN = RSale,
        /// <summary>销售退入(3506)</summary>
        SalesReturn = RSale,
        /// <summary>费用明细(4201)</summary>
        Feedetail = 7,
        /// <summary>费用明细(4201)</summary>
        FEE_DETAIL = Feedetail,
        /// <summary>费用明细(4201)</summary>
        FeeDetail = Feedetail
    }
}
