/*
 * Request and response shapes for importing traceability-platform bills on mobile. They cover
 * suppliers and bills to preview, requests to link or create a supplier and to create goods, and a
 * match request. Its result lists each bill line with its codes and any matched goods, and a
 * generate request turns that match into a purchase or sales draft. All are plain property bags.
 * String and collection properties start non-null, so serialized output carries empty values
 * rather than null.
 */
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 平台进销预览：上游供应商（追溯平台）。
    /// </summary>
    public class MobileTraceImportSupplier
    {
        /// <summary>
        /// This is a Guid, whereas the request types below carry SupplierId as a string.
        /// </summary>
        public Guid Id { get; set; }
        public string SupplierCode { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public string EntId { get; set; } = string.Empty;
        public string RefEntId { get; set; } = string.Empty;
        public bool IsLinked { get; set; }
    }

    public class MobileTraceImportBill
    {
        public string BillCode { get; set; } = string.Empty;
        public string BillTime { get; set; } = string.Empty;
        /// <summary>出货方（供应商）。</summary>
        public string FromEntName { get; set; } = string.Empty;
        /// <summary>
        /// FromRefUserId also appears on the link and create-supplier requests, and both ref ids
        /// appear on the match and generate requests.
        /// </summary>
        public string FromRefUserId { get; set; } = string.Empty;
        public string ToRefUserId { get; set; } = string.Empty;
        public string PhysicName { get; set; } = string.Empty;
        public string ApprovalNo { get; set; } = string.Empty;
        public string ProduceBatchNo { get; set; } = string.Empty;
        /// <summary>
        /// Held as a count only, because this type carries no code list.
        /// </summary>
        public int CodeCount { get; set; }
        public string Status { get; set; } = string.Empty;
        public string StatusText { get; set; } = string.Empty;
    }

    public class MobileTraceImportCreateGoodsRequest
    {
        /// <summary>追溯平台品名。</summary>
        public string GoodName { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string ApprovalNo { get; set; } = string.Empty;
        public string PackageSpec { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so an omitted goods type can be told apart from 0.
        /// </summary>
        public int? GoodType { get; set; }
        public bool ForceCreate { get; set; }
    }

    public class MobileTraceImportCreateGoodsResult
    {
        public bool IsExisting { get; set; }
        public int ExistingCount { get; set; }
        /// <summary>
        /// Starts as an empty object, so Goods is non-null even when it is never assigned.
        /// </summary>
        public MobileTraceImportMatchedGoods Goods { get; set; } = new MobileTraceImportMatchedGoods();
    }

    public class MobileTraceImportLinkSupplierRequest
    {
        public string SupplierId { get; set; } = string.Empty;
        public string FromRefUserId { get; set; } = string.Empty;
        public string FromUserId { get; set; } = string.Empty;
    }

    public class MobileTraceImportCreateSupplierRequest
    {
        public string SupplierName { get; set; } = string.Empty;
        public string FromRefUserId { get; set; } = string.Empty;
        public string FromUserId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Carries the same bill and supplier keys as the generate request, which adds the target type,
    /// the manual choices and the verified codes.
    /// </summary>
    public class MobileTraceImportMatchRequest
    {
        public string BillCode { get; set; } = string.Empty;
        public string SupplierId { get; set; } = string.Empty;
        public string FromEntName { get; set; } = string.Empty;
        public string FromRefUserId { get; set; } = string.Empty;
        public string ToRefUserId { get; set; } = string.Empty;
    }

    /// <summary>
    /// When TargetType is absent from the incoming JSON, its initializer keeps it at buyin.
    /// </summary>
    public class MobileTraceImportGenerateRequest
    {
        public string BillCode { get; set; } = string.Empty;
        public string SupplierId { get; set; } = string.Empty;
        public string FromEntName { get; set; } = string.Empty;
        public string FromRefUserId { get; set; } = string.Empty;
        public string ToRefUserId { get; set; } = string.Empty;
        /// <summary>&lt;c&gt;buyin&lt;/c&gt; 采购草稿 / &lt;c&gt;sale&lt;/c&gt; 销售草稿。</summary>
        public string TargetType { get; set; } = "buyin";
        /// <summary>仅对审核结果里「待人工」行提交的选择；键须与业务行中的 <c>Index</c> 一致。</summary>
        public List<MobileTraceImportManualMatch> Matches { get; set; } = new List<MobileTraceImportManualMatch>();
        /// <summary>
        /// Starts as an empty list, so an omitted field gives an empty list rather than null.
        /// </summary>
        public List<string> VerifiedCodes { get; set; } = new List<string>();
        /// <summary>为 true 时跳过追溯码本地落库。</summary>
        public bool SkipDICodePersist { get; set; }
    }

    public class MobileTraceImportManualMatch
    {
        public int Index { get; set; }
        /// <summary>
        /// Uses the same Guid type as MobileTraceImportMatchedGoods.GoodsId.
        /// </summary>
        public Guid GoodsId { get; set; }
    }

    /// <summary>
    /// Groups the supplier check, the per-line items and the counts in Summary; all three start
    /// non-null.
    /// </summary>
    public class MobileTraceImportMatchResult
    {
        public MobileTraceImportSupplierCheck SupplierCheck { get; set; } = new MobileTraceImportSupplierCheck();
        public List<MobileTraceImportMatchItem> Items { get; set; } = new List<MobileTraceImportMatchItem>();
        public MobileTraceImportMatchSummary Summary { get; set; } = new MobileTraceImportMatchSummary();
    }

    public class MobileTraceImportSupplierCheck
    {
        public bool Ok { get; set; }
        public string Message { get; set; } = string.Empty;
    }

    public class MobileTraceImportMatchSummary
    {
        /// <summary>
        /// Total, AutoMatched and NeedManual are independent fields, and nothing in this type ties
        /// the last two to the first.
        /// </summary>
        public int Total { get; set; }
        public int AutoMatched { get; set; }
        public int NeedManual { get; set; }
    }

    public class MobileTraceImportMatchItem
    {
        public int Index { get; set; }
        public string PlatformName { get; set; } = string.Empty;
        public string ProdName { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string PackageSpec { get; set; } = string.Empty;
        public string ApprovalNo { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public string ProduceDate { get; set; } = string.Empty;
        public string ValidEndDate { get; set; } = string.Empty;
        public int CodeCount { get; set; }
        public List<MobileTraceImportCodeItem> Codes { get; set; } = new List<MobileTraceImportCodeItem>();
        /// <summary>
        /// Nullable, unlike the other nested objects, so a line can carry no matched goods.
        /// </summary>
        public MobileTraceImportMatchedGoods? Matched { get; set; }
        /// <summary>
        /// 匹配状态。
        /// </summary>
        public string MatchStatus { get; set; } = string.Empty;
        public string MatchRemark { get; set; } = string.Empty;
    }

    public class MobileTraceImportCodeItem
    {
        /// <summary>
        /// Each code has its own packaging level and PkgAmount, so the Codes list of one line can
        /// hold several levels.
        /// </summary>
        public int CodeLevel { get; set; }
        public string Code { get; set; } = string.Empty;
        public int PkgAmount { get; set; }
    }

    public class MobileTraceImportMatchedGoods
    {
        public Guid GoodsId { get; set; }
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
    }

    public class MobileTraceImportDraftResult
    {
        public string OrderId { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public string TargetType { get; set; } = string.Empty;
    }

    public class MobileTraceImportDictDefaults
    {
        /// <summary>
        /// All defaults are nullable strings, so an unset default stays null rather than becoming
        /// empty.
        /// </summary>
        public string? PackCase { get; set; }
        public string? FaceCase { get; set; }
        public string? QltyCase { get; set; }
        public string? VerifyRst { get; set; }
    }
}
