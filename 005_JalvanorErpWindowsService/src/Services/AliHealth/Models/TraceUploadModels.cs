/*
 * Plain data holders with no behaviour of their own: the classes only carry properties for a
 * trace-code detail, a bill list row, a parsed trace-code row with its per-code breakdown, a bill
 * detail with its code items, a bill search row and a node entry. Non-nullable strings start as
 * empty strings and lists start empty, so readers of those members need no null checks. The
 * classes built from nullable strings instead leave every text member null until something sets
 * it.
 */
namespace Jalvanor.Erp.Windows.Service.Services.AliHealth.Models
{
    /// <summary>追溯码详情结果</summary>
    public class TraceCodeDetail
    {
        /// <summary>追溯码</summary>
        public string Code { get; set; } = string.Empty;

        /// <summary>药品名称</summary>
        public string DrugName { get; set; } = string.Empty;

        /// <summary>批准文号</summary>
        public string ApprovalNo { get; set; } = string.Empty;

        /// <summary>生产批号</summary>
        public string ProduceBatchNo { get; set; } = string.Empty;

        /// <summary>有效期</summary>
        public string ValidEndDate { get; set; } = string.Empty;

        /// <summary>包装规格</summary>
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>生产企业</summary>
        public string ProduceEntName { get; set; } = string.Empty;

        /// <summary>码状态</summary>
        public string CodeStatus { get; set; } = string.Empty;

        /// <summary>包装层级</summary>
        public string PackageLevel { get; set; } = string.Empty;
    }

    /// <summary>出入库单记录行</summary>
    public class UpOutBillRow
    {
        /// <summary>
        /// Every bill field, counts and dates included, is kept as a nullable string, so a caller
        /// that needs a number or a time must parse it and handle null or malformed text itself.
        /// </summary>
        public string? BillCode { get; set; }
        public string? BillOutId { get; set; }
        public string? BillTime { get; set; }
        public string? BillType { get; set; }
        public string? FromEntName { get; set; }
        public string? ToEntName { get; set; }
        public string? FromRefUserId { get; set; }
        public string? ToRefUserId { get; set; }
        public string? PhysicName { get; set; }
        public string? ApprovalNo { get; set; }
        public string? ProduceBatchNo { get; set; }
        public string? CodeCount { get; set; }
        public string? ProduceDate { get; set; }
        public string? ValidEndDate { get; set; }
        public string? Status { get; set; }
        /// <summary>
        /// Defaults to false, so a newly built row starts unselected.
        /// </summary>
        public bool IsChecked { get; set; } = false;
    }

    /// <summary>普通药品追溯码解析结果行</summary>
    public class TraceCodeMatchItem
    {
        /// <summary>
        /// Row position as set by whoever builds the list; it defaults to 0, so an unassigned row
        /// also reports 0.
        /// </summary>
        public int RowIndex { get; set; }
        public string? PhysicName { get; set; }
        public string? ProdName { get; set; }
        public string? ApprovalNo { get; set; }
        public string? ProduceBatchNo { get; set; }
        public string? ProduceDate { get; set; }
        public string? ValidEndDate { get; set; }
        public string? TraceCode { get; set; }
        /// <summary>
        /// Kept as text like the other quantities here; only CodeLevel and PkgAmount below are
        /// ints, and both default to 1 rather than 0.
        /// </summary>
        public string? CodeCount { get; set; }
        public string? PackageSpec { get; set; }
        public string? LeastPkgAmount { get; set; }
        public string? LeastPrepnAmount { get; set; }
        public string? ProductEntName { get; set; }

        /// <summary>匹配状态</summary>
        public string? MatchStatus { get; set; }
        public string? GoodCode { get; set; }

        /// <summary>匹配的商品</summary>
        public Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto? MatchedGoods { get; set; }
        /// <summary>
        /// A text field separate from MatchedGoods; nothing in this class keeps the two in step, so
        /// the name and the object can differ unless the code that sets one also sets the other.
        /// </summary>
        public string? MatchedGoodsName { get; set; }
        public string? Actions { get; set; }

        /// <summary>换码策略</summary>
        public DICodeSwapPolicy? SwapPolicy { get; set; }

        /// <summary>换码前旧商品ID</summary>
        public Guid? PreviousGoodsId { get; set; }

        /// <summary>码的包装级别</summary>
        public int CodeLevel { get; set; } = 1;

        /// <summary>包装数量</summary>
        public int PkgAmount { get; set; } = 1;

        /// <summary>码信息列表</summary>
        public List<CodeInfoItem> CodeInfoList { get; set; } = new();
    }

    /// <summary>码信息列表项</summary>
    public class CodeInfoItem
    {
        /// <summary>追溯码</summary>
        public string? Code { get; set; }
        /// <summary>码包装级别</summary>
        public string? CodeLevel { get; set; }
        /// <summary>包装数量</summary>
        public string? PkgAmount { get; set; }
        /// <summary>中包装数量</summary>
        public string? PrepnAmount { get; set; }
        /// <summary>中包装规格</summary>
        public string? PrepnSpec { get; set; }
    }

    /// <summary>QueryUpBill 出库单详情</summary>
    public class UpBillDetailResult
    {
        /// <summary>
        /// BillType is numeric here while BillCode and Status start as empty strings, so an unset
        /// detail reads as an empty code with type 0.
        /// </summary>
        public string BillCode { get; set; } = string.Empty;
        public long BillType { get; set; }
        public string Status { get; set; } = string.Empty;

        /// <summary>item_code_list</summary>
        public List<UpBillCodeItem> Codes { get; set; } = new();
    }

    /// <summary>QueryUpBill → item_code_list 项</summary>
    public class UpBillCodeItem
    {
        /// <summary>
        /// Text fields start empty rather than null, so an item whose values were never filled
        /// still compares as an empty string.
        /// </summary>
        public string Code { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public string ProcessInfo { get; set; } = string.Empty;
    }

    /// <summary>SearchBillByTraceCode 出入库单查询条目（列表行）</summary>
    public class SearchBillItem
    {
        /// <summary>
        /// BillType is a long, as in UpBillDetailResult, while the time and party names stay
        /// strings defaulting to empty.
        /// </summary>
        public long BillType { get; set; }
        public string BillCode { get; set; } = string.Empty;
        public string BillTime { get; set; } = string.Empty;
        public string FromEntName { get; set; } = string.Empty;
        public string ToEntName { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
    }

    /// <summary>节点列表基础项</summary>
    public class PartsItem
    {
        /// <summary>
        /// Both identifiers and the name start as empty strings, so an entry built without them
        /// carries blanks rather than nulls.
        /// </summary>
        public string RefEntId { get; set; } = string.Empty;
        public string EntId { get; set; } = string.Empty;
        public string EntName { get; set; } = string.Empty;
    }
}
