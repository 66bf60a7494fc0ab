/*
 * Serves the fixed customer-display content: every card is a literal Item in one of seven static
 * arrays, and All merges three standing arrays with the seasonal pair picked from the current
 * month. Nothing is cached, so each read of All builds a new list and picks the season again from
 * the local clock. A display that keeps reading it therefore moves to the next season's cards at a
 * month boundary without a restart. Adding a card only means appending to the right array.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// POS 顾客广告牌的<b>静态内容库</b>。
///
/// 内容分类：
///   - GSP 类：处方药、近效期标识、追溯码扫码、执业药师咨询、明码标价、投诉、退换货等
///   - 用药安全类：合理用药提示
///   - 健康常识类：通用医学科普（高血压、糖尿病、饮水等）
///   - 应季提醒类：按月份切换
///
/// 所有字面量直接写在本文件中，不依赖任何外部数据源。
/// 需要扩展或定制时修改对应的内容数组。
/// </summary>
public static class PosScreenContent
{
    /// <summary>
    /// Category groups the cards for logic, while each Item's CategoryLabel holds the shown text;
    /// all four seasonal arrays share Seasonal but carry different labels, such as 春季提醒 and 冬季提醒.
    /// </summary>
    public enum Category
    {
        /// <summary>GSP / 合规类：处方药、追溯码、明码标价、投诉渠道</summary>
        Gsp,
        /// <summary>用药指南类：合理用药提示</summary>
        Medication,
        /// <summary>健康常识类：通用医学科普</summary>
        Health,
        /// <summary>应时提醒类：根据月份动态切换</summary>
        Seasonal,
    }

    /// <summary>
    /// One card; the four string properties default to null!, so every entry must set all of them,
    /// and init fixes the values once the array initialiser has built the card.
    /// </summary>
    public class Item
    {
        public Category Category { get; init; }
        public string CategoryLabel { get; init; } = null!;
        public string Title { get; init; } = null!;
        public string Body { get; init; } = null!;
        public string Icon { get; init; } = null!;
    }

    /// <summary>
    /// Maps the month to a season in three-month bands: 3–5 spring, 6–8 summer, 9–11 autumn, and
    /// anything else, that is December, January and February, falls to winter. It returns the
    /// shared array itself rather than a copy.
    /// </summary>
    static Item[] CurrentSeasonal()
    {
        // DateTime.Now is local machine time, so the season follows the till's clock and time
        // zone; for example a month of 12 fails all three tests and returns WinterItems.
        int m = DateTime.Now.Month;
        if (m >= 3 && m <= 5) return SpringItems;
        if (m >= 6 && m <= 8) return SummerItems;
        if (m >= 9 && m <= 11) return AutumnItems;
        return WinterItems;
    }

    /// <summary>
    /// Order is fixed: compliance, then medication, then health, then the seasonal cards, so the
    /// seasonal cards always come last in the list.
    /// </summary>
    public static IReadOnlyList<Item> All
    {
        get
        {
            // The capacity is exact while each season array holds two cards: 8 + 8 + 8 + 2 gives
            // 26; a larger seasonal array only makes the list grow once, nothing breaks.
            var list = new List<Item>(GspItems.Length + MedicationItems.Length + HealthItems.Length + 2);
            list.AddRange(GspItems);
            list.AddRange(MedicationItems);
            list.AddRange(HealthItems);
            // Only the current season is added, so at any moment just two of the eight seasonal
            // cards appear.
            list.AddRange(CurrentSeasonal());
            return list;
        }
    }

    // ========== GSP / 合规类 ==========
    static readonly Item[] GspItems =
    [
        new()
        {
            // Every compliance card uses the same label 购药指南; keep Category and CategoryLabel
            // paired when adding cards here.
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "📋",
            Title = "处方药凭医师处方销售",
            Body = "购买处方药请出示医师签字的有效处方，本店执业药师将免费为您审核用药安全。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "🔴",
            Title = "近效期药品醒目标识",
            Body = "效期 6 个月以内的药品已用红色标识贴出，购买前请仔细查看有效期。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "🧾",
            Title = "电子追溯码扫码可查",
            Body = "本店出售的药品均带追溯码，您可在国家药品追溯平台扫码验证来源与流向。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "👨‍⚕",
            Title = "执业药师免费咨询",
            Body = "营业时间内执业药师全程在岗，提供免费用药咨询、用法指导和合理用药建议。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "💰",
            Title = "药品明码标价 实价销售",
            Body = "依据《价格法》本店药品全部明码标价，按标价销售，不另外加价。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "📞",
            Title = "12331 药品投诉举报",
            Body = "如发现药品质量、价格或服务问题，可拨打全国药品投诉举报热线 12331。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "🧾",
            Title = "请索取购物凭证",
            Body = "购药请索取发票或小票，凭证是您维权的重要依据，保留 30 天以上可办理质量问题换货。",
        },
        new()
        {
            Category = Category.Gsp, CategoryLabel = "购药指南",
            Icon = "🛡",
            Title = "质量问题免费换货",
            Body = "若发现药品包装破损、说明书缺失、异物等质量问题，凭购物凭证可免费办理换货。",
        },
    ];

    // ========== 用药安全类 ==========
    static readonly Item[] MedicationItems =
    [
        new()
        {
            // Eight medication-safety cards, all with Category.Medication and the label 用药安全.
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "📖",
            Title = "服药前请阅读说明书",
            Body = "仔细查看用法用量、禁忌、不良反应和相互作用，按说明书或医嘱用药。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "⏱",
            Title = "多药同服间隔 30 分钟",
            Body = "中西药、不同剂型药品同服时，建议间隔 30 分钟以上，减少相互作用。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "👶",
            Title = "儿童用药按体重计算",
            Body = "儿童肝肾发育未完善，剂量须严格按体重 / 年龄计算，禁止减半使用成人药。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "🚫",
            Title = "服药期间忌酒",
            Body = "酒精会影响多数药物代谢，头孢类、降糖药、安眠药同酒精合用风险极高。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "💊",
            Title = "抗生素须按疗程",
            Body = "感染症状缓解不等于痊愈，自行停药易致耐药菌产生，请按医嘱服完整个疗程。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "🌡",
            Title = "药品避光防潮存放",
            Body = "药品请存于阴凉干燥处，部分药品需冷藏（2-8℃），过高温度会失效甚至变质。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "♻",
            Title = "过期药品回收处理",
            Body = "过期药品请勿随意丢弃，可带至本店参与回收，避免污染环境或误服误用。",
        },
        new()
        {
            Category = Category.Medication, CategoryLabel = "用药安全",
            Icon = "🤰",
            Title = "孕期用药须谨慎",
            Body = "孕妇、哺乳期女性用药前请咨询医师或执业药师，部分药品可能影响胎儿。",
        },
    ];

    // ========== 健康常识类：普适医学科普 ==========
    static readonly Item[] HealthItems =
    [
        new()
        {
            // Eight general health cards, all with Category.Health and the label 健康常识.
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "💧",
            Title = "每日饮水 1500-2000ml",
            Body = "充足饮水有助于代谢和肾脏健康，少量多次饮用，不要等到口渴才喝。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "🥗",
            Title = "高血压患者低盐饮食",
            Body = "成人每日盐摄入建议 ≤ 5g，少吃腌制食品和加工肉类，多吃新鲜蔬果。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "🩸",
            Title = "糖尿病监测血糖",
            Body = "定期监测空腹和餐后 2 小时血糖，注意控制主食、糖分及饮食结构。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "🏃",
            Title = "每天 30 分钟有氧运动",
            Body = "快走、慢跑、骑车、游泳均可，每周至少 5 天，能有效降低慢性病风险。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "🌙",
            Title = "每晚 7-8 小时优质睡眠",
            Body = "成人睡眠不足会降低免疫力、影响代谢，建议 23 点前入睡，避免熬夜。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "☀",
            Title = "适量补充维生素 D",
            Body = "缺乏维 D 影响钙吸收，建议每日户外晒太阳 15-30 分钟，必要时补充制剂。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "🧓",
            Title = "老年人定期体检",
            Body = "60 岁以上建议每年体检 1 次，重点筛查血压、血糖、血脂和肿瘤标志物。",
        },
        new()
        {
            Category = Category.Health, CategoryLabel = "健康常识",
            Icon = "🚭",
            Title = "戒烟限酒益处多",
            Body = "戒烟后心血管和肺癌风险逐年下降；男性每日酒精 ≤ 25g，女性 ≤ 15g。",
        },
    ];

    // ========== 应时应季类：按月份轮播 ==========
    static readonly Item[] SpringItems =
    [
        new()
        {
            // Each seasonal array holds two cards; the +2 in All's capacity assumes that size.
            Category = Category.Seasonal, CategoryLabel = "春季提醒",
            Icon = "🌸",
            Title = "春季过敏防护",
            Body = "花粉、柳絮高发期，过敏体质者外出佩戴口罩，必要时提前服抗过敏药。",
        },
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "春季提醒",
            Icon = "🌡",
            Title = "春捂秋冻有度",
            Body = "春季气温乍暖还寒，注意保暖，但不宜过度，逐步减衣有助适应季节变化。",
        },
    ];

    /// <summary>
    /// SummerItems is returned for months 6 to 8.
    /// </summary>
    static readonly Item[] SummerItems =
    [
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "夏季提醒",
            Icon = "🌞",
            Title = "夏季防中暑",
            Body = "高温下外出请遮阳、多饮水、备藿香正气水；中暑严重应立即就医。",
        },
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "夏季提醒",
            Icon = "🍉",
            Title = "夏季肠胃保护",
            Body = "贪凉饮冷易致腹泻，剩饭剩菜须冷藏；外出就餐选择卫生条件好的店家。",
        },
    ];

    /// <summary>
    /// AutumnItems is returned for months 9 to 11.
    /// </summary>
    static readonly Item[] AutumnItems =
    [
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "秋季提醒",
            Icon = "🍂",
            Title = "秋燥润肺",
            Body = "秋季干燥易咳嗽，可适量吃梨、银耳、百合等润燥食物，多饮温水。",
        },
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "秋季提醒",
            Icon = "💉",
            Title = "流感疫苗接种季",
            Body = "10-11 月是流感疫苗最佳接种期，老人、儿童、慢病患者建议优先接种。",
        },
    ];

    /// <summary>
    /// WinterItems is the fallback for every month outside 3 to 11.
    /// </summary>
    static readonly Item[] WinterItems =
    [
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "冬季提醒",
            Icon = "❄",
            Title = "冬季防寒保暖",
            Body = "心脑血管疾病高发，老年人注意头部、颈部和脚部保暖，避免清晨剧烈运动。",
        },
        new()
        {
            Category = Category.Seasonal, CategoryLabel = "冬季提醒",
            Icon = "🫁",
            Title = "冬季雾霾防护",
            Body = "雾霾天减少户外活动，佩戴 KN95 / N95 口罩，回家及时清洗口鼻。",
        },
    ];
}
