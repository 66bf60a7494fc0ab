namespace Jalvanor.Erp.Models.Utility
{
    // The columns that hold Chinese text and sort by pinyin; callers name them with nameof.

    /// <summary>商品目录（编码、名称、单位）</summary>
    public class Yl010259
    {
        public string GoodCode { get; set; }
        public string GoodName { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>交易明细的商品信息</summary>
    public class TradeDetail
    {
        public string Factory { get; set; }
        public string FactoryAddr { get; set; }
        public string ApvNo { get; set; }
        public string DoesType { get; set; }
        public string ProductName { get; set; }
    }

    /// <summary>单据公共信息</summary>
    public class OrderBase
    {
        public string ProjectCode { get; set; }
    }
}
