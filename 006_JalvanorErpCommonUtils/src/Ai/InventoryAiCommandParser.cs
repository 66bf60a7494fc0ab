/*
 * Turns one inventory-count command sentence into an InventoryAiAction by testing fixed keyword
 * rules in order, with no model call. Parse checks filter words, then the all-to-book phrase,
 * delete verbs, add verbs, a row reference, and finally a trailing quantity with a goods name; the
 * first rule that applies decides the type. The goods rows passed in are used only by
 * ResolveKeyword to turn a name into that row's code, and the caller applies the returned action.
 * Text that fits no rule yields Unknown with no error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.CommonUtils.Ai
{
    /// <summary>
    /// 盘点 AI 指令的动作类型（网页盘点单与移动端共用，两处的叫法互为别名）
    /// </summary>
    public enum InventoryAiActionType
    {
        /// <summary>未识别</summary>
        Unknown = 0,
        /// <summary>添加商品，如「添加 阿莫西林 3盒」</summary>
        AddGoods = 1,
        /// <summary>设置实盘数量，如「设置第3行实盘数量5」「阿莫西林 5盒」</summary>
        UpdateActualQty = 2,
        /// <summary>全部实盘设为账面数量</summary>
        ActuToBook = 3,
        /// <summary>删除行，如「删除第2行」「删除阿莫西林」</summary>
        DeleteItem = 4,
        /// <summary>切换明细筛选（diff / loss / gain / expiry / counted / uncounted / all）</summary>
        Filter = 5,
        /// <summary>
        /// These aliases share the values of the members above, so either name compares equal and
        /// casts to the same number.
        /// </summary>
        AddRow = AddGoods,
        SetActual = UpdateActualQty,
        SetActualAll = ActuToBook,
        DeleteRow = DeleteItem,
        SetFilter = Filter
    }

    /// <summary>
    /// 当前盘点明细的一行（行号从 1 开始），供指令按商品名/编码定位行
    /// </summary>
    public class InventoryAiGoodsContext
    {
        public int RowIndex { get; set; }
        public string GoodCode { get; set; }
        public string GoodName { get; set; }
    }

    /// <summary>
    /// 解析结果
    /// </summary>
    public class InventoryAiAction
    {
        public InventoryAiActionType Type { get; set; }
        /// <summary>
        /// Set for row-addressed commands; null when the command names goods instead.
        /// </summary>
        public int? RowIndex { get; set; }
        public string GoodsKeyword { get; set; }
        /// <summary>
        /// Null when no quantity was recognised.
        /// </summary>
        public int? Quantity { get; set; }
        public string FilterKey { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// 盘点指令的本地解析器（文字或语音转写），不调用外部模型。
    /// </summary>
    public class InventoryAiCommandParser
    {
        private static readonly Regex RowRegex = new(@"第\s*(\d+)\s*行");
        /// <summary>
        /// The number must end the text, optionally followed by one unit word, so "阿莫西林 5盒" gives 5
        /// while a number in the middle of the sentence is not taken.
        /// </summary>
        private static readonly Regex QtyRegex = new(@"(\d+)\s*(盒|瓶|支|袋|包|片|粒|个|件|板|盒子|罐|贴|只|张)?\s*$");

        public InventoryAiAction Parse(string text, List<InventoryAiGoodsContext> goods)
        {
            // Trailing full stops and exclamation marks, common in speech transcripts, are removed
            // so the end-anchored quantity pattern can still match.
            var cmd = (text ?? string.Empty).Trim().TrimEnd('。', '.', '!', '！');
            if (cmd.Length == 0) return new InventoryAiAction { Type = InventoryAiActionType.Unknown, ErrorMessage = "指令为空" };

            var rowMatch = RowRegex.Match(cmd);
            int? row = rowMatch.Success ? int.Parse(rowMatch.Groups[1].Value) : null;

            // Filter words are tested before every other rule, so any command containing 显示, even
            // one starting with 删除, becomes a filter. The first keyword found in the chain wins,
            // and no keyword gives "all".
            if (cmd.Contains("筛选") || cmd.Contains("只看") || cmd.Contains("显示"))
            {
                string key = cmd.Contains("差异") ? "diff" : cmd.Contains("盘亏") ? "loss" : cmd.Contains("盘盈") ? "gain"
                    : cmd.Contains("效期") ? "expiry" : cmd.Contains("未盘") ? "uncounted" : cmd.Contains("已盘") ? "counted" : "all";
                return new InventoryAiAction { Type = InventoryAiActionType.Filter, FilterKey = key };
            }

            // Needs 全部 at the start and 账面 anywhere, for example "全部实盘设为账面数量".
            if (cmd.StartsWith("全部") && cmd.Contains("账面"))
                return new InventoryAiAction { Type = InventoryAiActionType.ActuToBook };

            if (cmd.StartsWith("删除") || cmd.StartsWith("移除") || cmd.StartsWith("去掉"))
            {
                // A row number takes priority over a name. Otherwise the two-character verb is cut
                // off before resolving, so "删除阿莫西林" resolves "阿莫西林".
                var keyword = row.HasValue ? null : ResolveKeyword(cmd.Substring(2).Trim(), goods);
                return new InventoryAiAction { Type = InventoryAiActionType.DeleteItem, RowIndex = row, GoodsKeyword = keyword,
                    ErrorMessage = row.HasValue || !string.IsNullOrEmpty(keyword) ? null : "未识别要删除的商品" };
            }

            var qtyMatch = QtyRegex.Match(cmd);
            int? qty = qtyMatch.Success ? int.Parse(qtyMatch.Groups[1].Value) : null;
            // 行号里的数字不算数量：「设置第3行」没有数量
            if (qtyMatch.Success && rowMatch.Success && qtyMatch.Index < rowMatch.Index + rowMatch.Length) qty = null;

            if (cmd.StartsWith("添加") || cmd.StartsWith("增加") || cmd.StartsWith("新增"))
            {
                // The name is the text between the two-character verb and the quantity, so "添加
                // 阿莫西林 3盒" gives "阿莫西林" with 3. Without a quantity, the whole remainder is the
                // name.
                var name = (qtyMatch.Success ? cmd.Substring(2, qtyMatch.Index - 2) : cmd.Substring(2)).Trim();
                return new InventoryAiAction { Type = InventoryAiActionType.AddGoods, GoodsKeyword = name.Length == 0 ? null : name, Quantity = qty,
                    ErrorMessage = name.Length == 0 ? "未识别到商品名" : null };
            }

            // Any row reference not handled above means setting that row's actual count; a missing
            // quantity is reported rather than guessed.
            if (row.HasValue)
                return new InventoryAiAction { Type = InventoryAiActionType.UpdateActualQty, RowIndex = row, Quantity = qty,
                    ErrorMessage = qty.HasValue ? null : "无法解析数量" };

            if (qty.HasValue)
            {
                // Filler words are stripped from the text before the quantity, so "设置阿莫西林实盘数量为5"
                // leaves "阿莫西林".
                var rest = cmd.Substring(0, qtyMatch.Index).Replace("设置", "").Replace("实盘数量", "").Replace("实盘", "")
                    .Replace("数量", "").Replace("为", "").Replace("是", "").Trim();
                var keyword = ResolveKeyword(rest, goods);
                // A quantity without a usable name falls through to Unknown.
                if (!string.IsNullOrEmpty(keyword))
                    return new InventoryAiAction { Type = InventoryAiActionType.UpdateActualQty, GoodsKeyword = keyword, Quantity = qty };
            }

            return new InventoryAiAction { Type = InventoryAiActionType.Unknown, ErrorMessage = null };
        }

        /// <summary>
        /// 关键字能在当前明细里找到商品时返回该商品的编码（精确定位），否则原样返回关键字。
        /// </summary>
        private static string ResolveKeyword(string keyword, List<InventoryAiGoodsContext> goods)
        {
            if (string.IsNullOrEmpty(keyword)) return null;
            // Names match by containment in either direction, so the keyword may be part of a name
            // or a name part of the keyword. A code must match exactly, and the first row in list
            // order wins.
            var hit = goods?.FirstOrDefault(g => (!string.IsNullOrEmpty(g.GoodName) && (g.GoodName.Contains(keyword) || keyword.Contains(g.GoodName)))
                || g.GoodCode == keyword);
            // When nothing matches, or the list is null, the keyword itself is returned so the
            // caller still has text to search with.
            return hit?.GoodCode ?? keyword;
        }
    }
}
