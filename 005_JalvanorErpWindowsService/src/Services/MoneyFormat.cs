namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 金额格式化统一服务，规范前后端展示
/// 金额最多 2 位小数，单价 4 位小数</summary>
public static class MoneyFormat
{
    /// <summary>金额格式化：¥1,234.56</summary>
    public static string Amount(decimal value) => $"¥{value:N2}";

    /// <summary>单价格式化：¥12.3456</summary>
    public static string Price(decimal value) => $"¥{value:N4}";

    /// <summary>百分比格式化：1234.56%</summary>
    public static string Percent(decimal value) => $"{value:N2}%";

    /// <summary>纯数字金额（无货币符号）：1,234.56</summary>
    public static string AmountNoSymbol(decimal value) => $"{value:N2}";

    /// <summary>纯数字单价（无货币符号）：12.3456</summary>
    public static string PriceNoSymbol(decimal value) => $"{value:N4}";
}
