/*
 * Converts a decimal amount into Chinese uppercase RMB text: an optional 负, the integer digits
 * with place units and 元, then 角 and 分, or 整 when there are no cents. EndsWithUnit keeps a 万 from
 * being written straight after 亿.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>数字金额 → 中文大写（人民币）</summary>
public static class DocMoneyText
{
    private static readonly string[] Digits = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
    private static readonly string[] IntUnits = { "", "拾", "佰", "仟", "万", "拾", "佰", "仟", "亿", "拾", "佰", "仟" };

    /// <summary>转大写人民币；超范围回退原数值文本</summary>
    /// <param name="amount">金额</param>
    public static string ToRmbUpper(decimal amount)
    {
        if (amount == 0) { return "零元整"; }
        bool negative = amount < 0;
        // Math.Round defaults to banker's rounding, so 2.345 becomes 2.34; the sign was saved
        // first.
        amount = Math.Abs(Math.Round(amount, 2));
        var intPart = (long)decimal.Truncate(amount);
        // For 12.34, intPart is 12 and frac is 34, giving j 3 (角) and f 4 (分).
        var frac = (int)((amount - intPart) * 100m);
        int j = frac / 10, f = frac % 10;
        var sb = new System.Text.StringBuilder();
        if (negative) { sb.Append("负"); }
        if (intPart > 0)
        {
            var s = intPart.ToString();
            bool zero = false;
            for (int i = 0; i < s.Length; i++)
            {
                int d = s[i] - '0';
                int index = s.Length - 1 - i;
                // Index is the digit's place from the right; 12 or more digits fall back to the N2
                // text of the absolute amount.
                if (index >= IntUnits.Length) { return amount.ToString("N2"); }
                // Zeros set a pending 零 that is written before the next nonzero digit; at places 4
                // and 8, 万 or 亿 is written instead. For 1005: 壹仟, two pending zeros, then 零伍.
                if (d == 0) { if (index == 8 || index == 4) { if (sb.Length > 0 && !EndsWithUnit(sb, index)) { sb.Append(IntUnits[index]); } zero = false; } else { zero = true; } }
                else { if (zero) { sb.Append("零"); zero = false; } sb.Append(Digits[d]).Append(IntUnits[index]); }
            }
            sb.Append("元");
        }
        if (j == 0 && f == 0) { sb.Append("整"); return sb.ToString(); }
        if (j > 0) { sb.Append(Digits[j]).Append("角"); }
        else if (intPart > 0 && f > 0) { sb.Append("零"); }
        if (f > 0) { sb.Append(Digits[f]).Append("分"); }
        return sb.ToString();
    }

    /// <summary>判断已写字符是否以节单位结尾（已写「万」「亿」时不再追加节单位）</summary>
    private static bool EndsWithUnit(System.Text.StringBuilder sb, int unitIndex)
    {
        if (sb.Length == 0) { return false; }
        var last = sb[sb.Length - 1];
        return unitIndex == 4 ? last == '万' || last == '亿' : last == '亿';
    }
}
