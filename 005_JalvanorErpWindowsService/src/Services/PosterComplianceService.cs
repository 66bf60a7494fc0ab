/*
 * Checks poster template text against a fixed table of forbidden advertising terms and exposes the
 * rule list shown beside the template editor. Callers can pull strings out of a Fabric canvas JSON
 * with ExtractTextsFromFabricJson, pair each with a location label, and pass them to Scan, which
 * returns one hit per term with a short context snippet. IsProductLevelPromotion and the warning
 * text support binding a template to a promotion. Nothing changes after construction, and the rule
 * and term lists are built once per instance.
 */
using System.Text.RegularExpressions;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 海报模板合规扫描服务（纯逻辑 + 静态规则，不碰 DAL）。
/// </summary>
public class PosterComplianceService
{
    /// <summary>模板级提示文案（前端直接绑定展示）。</summary>
    public string ProductPromotionSecondaryWarning => "⚠️ 此模板将绑定到商品促销方案。请确认所选商品 **不含处方药** —— 处方药参与任何形式的促销均违反《广告法》第十五条，可被处广告费用 3-5 倍罚款；情节严重的吊销药品经营许可证。";

    /// <summary>判断促销类型是否属于商品级（不含 CartLevel，购物车级促销无需选商品）。</summary>
    public bool IsProductLevelPromotion(PromotionType type) => type is
        PromotionType.PointsExchange or
        PromotionType.FullGift or
        PromotionType.FullDiscount or
        PromotionType.FullReduction;

    /// <summary>
    /// 对一组 {文本, 位置标签} 扫描违禁词；返回去重后的命中列表。
    /// </summary>
    public List<ComplianceHit> Scan(IEnumerable<ComplianceScanInput> texts)
    {
        // Keyed by term text ignoring case, so each term is reported once, and the first input
        // containing it supplies the location and snippet. Overlapping terms such as 包治 and 包治百病
        // each produce their own hit.
        var hits = new Dictionary<string, ComplianceHit>(StringComparer.OrdinalIgnoreCase);
        // A null sequence is treated as empty.
        foreach (var item in texts ?? Enumerable.Empty<ComplianceScanInput>())
        {
            // Null, empty and whitespace-only texts are skipped.
            if (string.IsNullOrWhiteSpace(item.Text)) continue;
            foreach (var term in ForbiddenTerms)
            {
                // Only the first occurrence in each text is used for the snippet.
                var idx = item.Text.IndexOf(term.Term, StringComparison.OrdinalIgnoreCase);
                if (idx < 0) continue;
                if (hits.ContainsKey(term.Term)) continue;
                hits[term.Term] = new ComplianceHit(term, item.Location, GetSnippet(item.Text, idx, term.Term.Length));
            }
        }
        // Sorted by category, then term, so the display order does not depend on input order.
        return hits.Values.OrderBy(h => h.Term.Category).ThenBy(h => h.Term.Term).ToList();
    }

    /// <summary>
    /// Keeps up to 8 characters on each side of the match and marks clipped ends with an ellipsis.
    /// For example, a 30-character text with a 2-character hit at index 10 gives start 2 and end
    /// 20, an 18-character slice with an ellipsis on both sides.
    /// </summary>
    private static string GetSnippet(string text, int idx, int len)
    {
        var start = Math.Max(0, idx - 8);
        var end = Math.Min(text.Length, idx + len + 8);
        var snippet = text.Substring(start, end - start);
        return (start > 0 ? "…" : "") + snippet + (end < text.Length ? "…" : "");
    }

    /// <summary>从 Fabric JSON 串里抽取所有文本对象的 text 字段（简易扫描，不依赖完整反序列化）。</summary>
    public List<string> ExtractTextsFromFabricJson(string fabricJson)
    {
        var list = new List<string>();
        if (string.IsNullOrWhiteSpace(fabricJson)) return list;
        // Matches any key named text (case-insensitive) anywhere in the string, with a quoted
        // value that may contain backslash escapes, so the object type and nesting depth are
        // ignored.
        foreach (Match m in Regex.Matches(fabricJson, "\"text\"\\s*:\\s*\"((?:\\\\.|[^\"\\\\])*)\"", RegexOptions.IgnoreCase))
        {
            if (!m.Success) continue;
            // Turns escape sequences in the captured value back into characters before the text is
            // scanned.
            var value = Regex.Unescape(m.Groups[1].Value);
            list.Add(value);
        }
        return list;
    }

    /// <summary>海报门店版合规铁律清单（前端固定展示 + "我已知晓并承诺"复选）。</summary>
    public IReadOnlyList<ComplianceRule> BannerRules { get; } = new List<ComplianceRule>
    {
        new("处方药严禁在海报、朋友圈、店门口等大众媒介做任何促销宣传", "仅可在国家卫健委和药监局共同指定的医学/药学专业刊物上发布广告", "《广告法》第十五条"),
        new("处方药严禁买药送药、积分兑换、组合套餐、礼品卡、优惠券等任何形式的促销", "包括变相促销（抽奖/赠品/答题等）", "《药品广告审查发布标准》"),
        new("非处方药（OTC）海报必须标注 OTC 标识 + “请按药品说明书或在药师指导下使用”", "缺少标识或指导语将被认定为违法广告", "《药品广告审查办法》"),
        new("严禁使用违禁词：治愈、包治百病、必备、热销抢购、0 元、首选、无毒副作用 等", "保存模板时系统会扫描并阻断违规内容", "《广告法》第九条 / 第十六条 / 第十七条"),
        new("不得直接或间接怂恿任意/过量购买；不得宣传具体疗效；价格不得标 0 元", "违反可被处广告费用 3-5 倍罚款，情节严重的吊销药品经营许可证", "《广告法》第十六条 / 《价格法》"),
    };

    /// <summary>违禁词库。</summary>
    public IReadOnlyList<ForbiddenTerm> ForbiddenTerms { get; } = new List<ForbiddenTerm>
    {
        // 绝对化用语 / 夸大疗效
        new("治愈", "绝对化用语", "夸大疗效，属于绝对化用语"),
        new("根治", "绝对化用语", "夸大疗效，属于绝对化用语"),
        new("包治", "绝对化用语", "夸大疗效，属于绝对化用语"),
        new("包治百病", "绝对化用语", "夸大疗效，属于绝对化用语"),
        new("药到病除", "绝对化用语", "夸大疗效"),
        new("无效退款", "绝对化用语", "暗示包治，违反《广告法》第十六条"),
        new("100%", "绝对化用语", "绝对化承诺，违反《广告法》第九条"),
        new("百分之百", "绝对化用语", "绝对化承诺"),
        new("最有效", "绝对化用语", "顶级用语"),
        new("最好", "绝对化用语", "顶级用语"),
        new("第一", "绝对化用语", "顶级用语"),
        new("首选", "绝对化用语", "顶级用语"),
        new("唯一", "绝对化用语", "绝对化用语"),
        new("绝对", "绝对化用语", "绝对化用语"),
        // 安全性误导
        new("无副作用", "安全性误导", "暗示绝对安全，违反药品广告标准"),
        new("无毒副作用", "安全性误导", "暗示绝对安全"),
        new("纯天然", "安全性误导", "可能误导安全认知"),
        // 权威背书
        new("国家级", "权威背书", "违反《广告法》第九条"),
        new("国家级新药", "权威背书", "禁用权威背书表述"),
        // 怂恿购买
        new("家庭必备", "怂恿购买", "怂恿任意购买，违反药品广告审查标准"),
        new("必备良药", "怂恿购买", "怂恿任意购买"),
        new("人人必备", "怂恿购买", "怂恿任意购买"),
        new("热销抢购", "怂恿购买", "怂恿冲动消费"),
        new("抢购", "怂恿购买", "怂恿冲动消费"),
        new("限时抢", "怂恿购买", "怂恿冲动消费"),
        new("指定用药", "怂恿购买", "暗示官方背书"),
        new("疗效最好", "怂恿购买", "比较性表述"),
        new("效果最佳", "怂恿购买", "比较性表述"),
        // 价格违规
        new("0元", "价格违规", "禁止 0 元/免费促销药品"),
        new("0 元", "价格违规", "禁止 0 元/免费促销药品"),
        new("零元", "价格违规", "禁止 0 元/免费促销药品"),
        new("免费送药", "价格违规", "禁止以免费名义促销药品"),
        new("买药送药", "价格违规", "禁止处方药买赠促销"),
    };
}

/// <summary>合规铁律条目。</summary>
public record ComplianceRule(string Title, string Detail, string LawRef);

/// <summary>违禁词条目。</summary>
public record ForbiddenTerm(string Term, string Category, string Reason);

/// <summary>扫描输入（文本 + 位置标签，如 "字段：药品名称"）。</summary>
public record ComplianceScanInput(string Text, string Location);

/// <summary>扫描命中结果。</summary>
public record ComplianceHit(ForbiddenTerm Term, string Location, string Snippet);
