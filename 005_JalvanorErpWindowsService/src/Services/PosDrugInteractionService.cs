/*
 * Screens a goods item being added against each item already in the cart for known interaction
 * pairs and same-name duplicates. It returns one DrugInteractionWarning for each rule that fires.
 * Matching is keyword based: a rule looks for its keywords as case-insensitive substrings of the
 * product name, which falls back to the goods name. Each rule is tested in both directions, so the
 * order in which the two items were added does not matter. DrugInteractionWarning carries the
 * pair, level and text for display, and LevelCss picks its style.
 */
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Windows.Service.Services;

public class PosDrugInteractionService
{
    /// <summary>
    /// 检查新商品与购物车中已有商品的药品相互作用
    /// </summary>
    public List<DrugInteractionWarning> Check(
        Erp.Models.Entites.GoodsBaseinfoEntity newGoods,
        List<Erp.Models.Dtos.SaleListDto> cartItems)
    {
        // Null goods, a null cart or an empty cart give an empty list. Every cart item is checked
        // against every rule, so one item can add more than one warning.
        var warnings = new List<DrugInteractionWarning>();
        if (newGoods is null || cartItems is null || cartItems.Count == 0)
            return warnings;

        var newGoodName = newGoods.GoodName ?? string.Empty;
        // Names fall back to the goods name and then to empty, so ContainsAny never sees null. The
        // product name decides every rule, while the goods name only labels the warning.
        var newProductName = newGoods.ProductName ?? newGoodName;

        foreach (var cartItem in cartItems)
        {
            var cartGoodName = cartItem.GoodName ?? string.Empty;
            var cartProductName = cartItem.ProductName ?? cartGoodName;

            // 头孢类 + 含酒精药品
            if ((ContainsAny(newProductName, "头孢", "cef") && ContainsAny(cartProductName, "藿香正气水", "十滴水", "含酒精")) ||
                (ContainsAny(cartProductName, "头孢", "cef") && ContainsAny(newProductName, "藿香正气水", "十滴水", "含酒精")))
            {
                // Whichever side matched, DrugA is the goods being added and DrugB is the cart
                // item. Because matching ignores case, a Latin product name such as Cefuroxime
                // matches the cef keyword.
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "禁忌",
                    Description = "头孢类药物与含酒精制剂合用可引起双硫仑样反应(面红、心悸、呼吸困难)"
                });
            }

            // NSAIDs 互相拮抗
            if ((ContainsAny(newProductName, "布洛芬", "ibuprofen") && ContainsAny(cartProductName, "阿司匹林", "aspirin")) ||
                (ContainsAny(cartProductName, "布洛芬", "ibuprofen") && ContainsAny(newProductName, "阿司匹林", "aspirin")))
            {
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "慎用",
                    Description = "两种NSAIDs同服增加胃肠道出血风险"
                });
            }

            // 钙补充剂 + 抗生素(四环素类/氟喹诺酮类)
            if ((ContainsAny(newProductName, "钙片", "碳酸钙", "葡萄糖酸钙") &&
                 ContainsAny(cartProductName, "四环素", "多西环素", "左氧氟沙星", "莫西沙星", "环丙沙星", "诺氟沙星")) ||
                (ContainsAny(cartProductName, "钙片", "碳酸钙", "葡萄糖酸钙") &&
                 ContainsAny(newProductName, "四环素", "多西环素", "左氧氟沙星", "莫西沙星", "环丙沙星", "诺氟沙星")))
            {
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "慎用",
                    Description = "钙剂可螯合抗生素，降低抗菌效果。建议间隔2小时服用"
                });
            }

            // 甲硝唑 + 酒精
            if ((ContainsAny(newProductName, "甲硝唑", "替硝唑", "奥硝唑") &&
                 ContainsAny(cartProductName, "藿香正气水", "十滴水", "含酒精")) ||
                (ContainsAny(cartProductName, "甲硝唑", "替硝唑", "奥硝唑") &&
                 ContainsAny(newProductName, "藿香正气水", "十滴水", "含酒精")))
            {
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "禁忌",
                    Description = "硝基咪唑类与含酒精制剂合用可引起双硫仑样反应"
                });
            }

            // 维生素C + 维生素B12（大剂量VC可破坏B12）
            if ((ContainsAny(newProductName, "维生素C", "抗坏血酸") &&
                 ContainsAny(cartProductName, "维生素B12", "甲钴胺")) ||
                (ContainsAny(cartProductName, "维生素C", "抗坏血酸") &&
                 ContainsAny(newProductName, "维生素B12", "甲钴胺")))
            {
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "慎用",
                    Description = "维生素C可使维生素B12被氧化降解，降低疗效"
                });
            }

            // 降压药 + NSAIDs
            if ((ContainsAny(newProductName, "氨氯地平", "硝苯地平", "缬沙坦", "氯沙坦", "依那普利", "卡托普利") &&
                 ContainsAny(cartProductName, "布洛芬", "双氯芬酸", "吲哚美辛", "萘普生", "塞来昔布")) ||
                (ContainsAny(cartProductName, "氨氯地平", "硝苯地平", "缬沙坦", "氯沙坦", "依那普利", "卡托普利") &&
                 ContainsAny(newProductName, "布洛芬", "双氯芬酸", "吲哚美辛", "萘普生", "塞来昔布")))
            {
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "慎用",
                    Description = "NSAIDs可减弱降压药效果，长期合用需监测血压"
                });
            }

            // 华法林 + NSAIDs（出血风险）
            if ((ContainsAny(newProductName, "华法林", "warfarin") &&
                 ContainsAny(cartProductName, "布洛芬", "阿司匹林", "双氯芬酸", "吲哚美辛")) ||
                (ContainsAny(cartProductName, "华法林", "warfarin") &&
                 ContainsAny(newProductName, "布洛芬", "阿司匹林", "双氯芬酸", "吲哚美辛")))
            {
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "禁忌",
                    Description = "华法林与NSAIDs合用显著增加出血风险"
                });
            }

            // 同类药物重复（通用名相同且不同厂家）
            if (!string.IsNullOrEmpty(newProductName) && !string.IsNullOrEmpty(cartProductName) &&
                newProductName.Length > 2 && cartProductName.Length > 2 &&
                newProductName == cartProductName &&
                newGoods.GoodCode != cartItem.GoodCode)
            {
                // Requires identical product names longer than two characters and a different
                // GoodCode. The same goods added twice is not flagged, but two goods sharing a
                // product name are. When ProductName is null, identical goods names also match.
                warnings.Add(new DrugInteractionWarning
                {
                    DrugA = newGoodName,
                    DrugB = cartGoodName,
                    Level = "慎用",
                    Description = $"通用名相同（{newProductName}），可能为重复用药，请确认是否需要同时使用"
                });
            }
        }

        // Warnings follow cart order, and within each cart item they follow rule order.
        return warnings;
    }

    /// <summary>
    /// Returns at the first keyword found as a case-insensitive substring, and an empty keyword
    /// list gives false. Substring matching means a keyword also hits any longer name that contains
    /// it.
    /// </summary>
    private static bool ContainsAny(string text, params string[] keywords)
    {
        foreach (var kw in keywords)
        {
            if (text.Contains(kw, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }
}

/// <summary>
/// Display record for one fired rule; every warning built in Check sets DrugA to the goods being
/// added.
/// </summary>
public class DrugInteractionWarning
{
    public string DrugA { get; set; } = string.Empty;
    public string DrugB { get; set; } = string.Empty;
    public string Level { get; set; } = string.Empty; // 禁忌 / 慎用
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Only the exact level text used by the contraindication rules maps to the danger class. Any
    /// other value, including an empty level, gets the caution class.
    /// </summary>
    public string LevelCss => Level == "禁忌" ? "interaction-danger" : "interaction-caution";
}
