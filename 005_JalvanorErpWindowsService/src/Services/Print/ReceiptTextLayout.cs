/*
 * Measures strings in printer columns, counting CJK and fullwidth characters as 2 and everything
 * else as 1, and builds truncated, padded, centred and two-ended strings from those widths.
 * Truncate is the primitive behind Center and LeftRight. The padding helpers only add spaces and
 * never shorten text.
 */
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>
/// 小票文本排版辅助：按“显示宽度”裁剪 / 两端对齐 / 居中
/// 在等宽打印机上，汉字等宽字符按 2 计，ASCII 按 1 计。
/// 该规则在 Service 层与 Blazor 预览两边共用，确保"渲染结果=最终打印结果"。
/// </summary>
public static class ReceiptTextLayout
{
    /// <summary>单字符显示宽度（汉字/全角=2，其余=1）</summary>
    public static int CharWidth(char c)
    {
        // 基本 ASCII
        if (c < 0x80)
        {
            return 1;
        }

        // CJK 兼容范围约略判断
        if ((c >= 0x1100 && c <= 0x115F) ||
            (c >= 0x2E80 && c <= 0xA4CF) ||
            (c >= 0xAC00 && c <= 0xD7A3) ||
            (c >= 0xF900 && c <= 0xFAFF) ||
            (c >= 0xFE30 && c <= 0xFE6F) ||
            (c >= 0xFF00 && c <= 0xFF60) ||
            (c >= 0xFFE0 && c <= 0xFFE6))
        {
            return 2;
        }

        return 1;
    }

    /// <summary>获取整个字符串的显示宽度</summary>
    public static int Width(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0;
        }

        int w = 0;
        foreach (var c in s)
        {
            w += CharWidth(c);
        }

        return w;
    }

    /// <summary>按显示宽度裁剪字符串，超出部分用省略号替代</summary>
    public static string Truncate(string s, int maxWidth, string ellipsis = "..")
    {
        if (string.IsNullOrEmpty(s) || maxWidth <= 0)
        {
            // Null or empty input, or a width of zero or less, gives an empty string.
            return string.Empty;
        }

        if (Width(s) <= maxWidth)
        {
            return s;
        }

        // Room is reserved for the ellipsis, and copying stops at the first character that does
        // not fit, e.g. width 12 cut to 10 gives target 8, four CJK characters and "..". With
        // maxWidth 1 the result is just "..", which is wider than maxWidth.
        int target = Math.Max(0, maxWidth - Width(ellipsis));
        var sb = new StringBuilder();
        int used = 0;
        foreach (var c in s)
        {
            var cw = CharWidth(c);
            if (used + cw > target)
            {
                break;
            }

            sb.Append(c);
            used += cw;
        }

        return sb.Append(ellipsis).ToString();
    }

    /// <summary>左对齐并按显示宽度补齐空格到 width 字符</summary>
    public static string PadRight(string s, int width)
    {
        int pad = width - Width(s);
        return pad > 0 ? s + new string(' ', pad) : s;
    }

    /// <summary>右对齐并按显示宽度补齐空格到 width 字符（常用于数量/金额等纯右值）</summary>
    public static string PadLeft(string s, int width)
    {
        int pad = width - Width(s);
        return pad > 0 ? new string(' ', pad) + s : s;
    }

    /// <summary>单行居中</summary>
    public static string Center(string s, int lineWidth)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }

        s = Truncate(s, lineWidth);
        // An odd spare column goes on the right, e.g. width 7 text in a 32-column line gets 12
        // leading spaces.
        int left = (lineWidth - Width(s)) / 2;
        return left > 0 ? new string(' ', left) + s : s;
    }

    /// <summary>两端对齐：左侧为内容，右侧为内容，中间用空格补到 lineWidth</summary>
    public static string LeftRight(string left, string right, int lineWidth)
    {
        left ??= string.Empty;
        right ??= string.Empty;
        int rw = Width(right);
        // The right side wins: if it fills the line, the left text is dropped entirely.
        if (rw >= lineWidth)
        {
            return Truncate(right, lineWidth);
        }

        // 左侧允许占用的空间 = 行宽 - 右侧宽度 - 至少 1 个分隔
        left = Truncate(left, lineWidth - rw - 1);
        int gap = lineWidth - Width(left) - rw;
        if (gap < 1)
        {
            gap = 1;
        }

        return left + new string(' ', gap) + right;
    }

    /// <summary>整行分隔符字符（默认 '-'）</summary>
    public static string Rule(int lineWidth, char ch = '-') => new(ch, Math.Max(0, lineWidth));
}
