namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 销售类型
    /// </summary>
    public enum SaleType
    {
        /// <summary>收银</summary>
        Cashier = 0,
        /// <summary>正常销售</summary>
        正常销售 = Cashier,
        /// <summary>处方销售</summary>
        Prescription = 1,
        /// <summary>处方单销售</summary>
        Form = Prescription,
        /// <summary>积分兑换</summary>
        Points = 2,
        /// <summary>拆零销售</summary>
        ZL = 3
    }
}
