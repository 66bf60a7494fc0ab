/*
 * Plain data shapes with no behaviour that carry a return document between the mobile client and
 * the service: its header, its lines, the purchase orders and lines it can draw from with their
 * per-line source codes, and the save and audit requests with the save result. Response shapes
 * start strings at "" and lists as new instances, so a freshly built object serializes without
 * nulls there. Request shapes use nullable members, so a field the client leaves out binds as null
 * and whoever consumes them has to check for it. Lines tie back to purchase lines through
 * SourceBuyinListId.
 */
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    #region 移动端响应模型

    /// <summary>主表信息</summary>
    public class MobileRtnoutMain
    {
        public string Id { get; set; } = "";
        public string OrderNo { get; set; } = "";
        public DateTime OrderTime { get; set; }
        public string SupplierId { get; set; } = "";
        public string SupplierName { get; set; } = "";
        public string BuyinOrderNo { get; set; } = "";
        public string ReturnRsn { get; set; } = "";
        public string OperatorName { get; set; } = "";
        /// <summary>
        /// Raw status number; AuditStatusName next to it holds its display text, and both must be
        /// filled together because nothing here derives one from the other.
        /// </summary>
        public int AuditStatus { get; set; }
        public string AuditStatusName { get; set; } = "";
        /// <summary>
        /// Non-nullable, so a header that was never audited carries default(DateTime) unless the
        /// code filling it sets a value.
        /// </summary>
        public DateTime AuditTime { get; set; }
        public string AuditRemark { get; set; } = "";
        public decimal TotalAmt { get; set; }
        public int CodeCount { get; set; }
        public string Remark { get; set; } = "";
    }

    /// <summary>详情结果</summary>
    public class MobileRtnoutDetailResult
    {
        /// <summary>
        /// Initialized so a detail result always has a header object and a list, even when empty.
        /// </summary>
        public MobileRtnoutMain Main { get; set; } = new();
        public List<MobileRtnoutDetailLine> Details { get; set; } = new();
    }

    /// <summary>详情行（简化模型）</summary>
    public class MobileRtnoutDetailLine
    {
        public string Id { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string Spec { get; set; } = "";
        public string Unit { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public DateTime ExpireDate { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal TotalAmt { get; set; }
        public int MonCodeCount { get; set; }
        /// <summary>
        /// Links this return line to the purchase line it came from; it is the same key the save
        /// request sends back in MobileRtnoutSaveDetail.
        /// </summary>
        public string SourceBuyinListId { get; set; } = "";
    }

    /// <summary>进货单简要信息（可退货查询）</summary>
    public class MobileRtnoutReturnableBuyin
    {
        public string OrderNo { get; set; } = "";
        public DateTime OrderTime { get; set; }
        public string SupplierId { get; set; } = "";
        public string SupplierName { get; set; } = "";
        public int AuditStatus { get; set; }
        public string AuditStatusName { get; set; } = "";
        public decimal TotalAmt { get; set; }
        public string StoreManagerName { get; set; } = "";
        /// <summary>
        /// Buy-in, returned and remaining counts are stored as given; no arithmetic between them
        /// happens in this class, so the filler must keep them consistent with IsFullyReturned and
        /// ReturnProgressPercent.
        /// </summary>
        public int TotalBuyinQuantity { get; set; }
        public int ReturnedQuantity { get; set; }
        public int RemainingQuantity { get; set; }
        public bool IsFullyReturned { get; set; }
        public int ReturnProgressPercent { get; set; }
    }

    /// <summary>可退货商品明细</summary>
    public class MobileRtnoutReturnableDetail
    {
        public string Id { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string Spec { get; set; } = "";
        public string Unit { get; set; } = "";
        public string BatchNo { get; set; } = "";
        /// <summary>
        /// Codes attached to this purchase line, empty rather than null when there are none.
        /// </summary>
        public List<MobileRtnoutSourceCode> SourceCodes { get; set; } = new();
        public DateTime ExpireDate { get; set; }
        public decimal Price { get; set; }
        public int QualifiedQuantity { get; set; }
        public int ReturnedQuantity { get; set; }
        public int RemainingQuantity { get; set; }
        public bool IsFullyReturned { get; set; }
    }

    /// <summary>源码简要信息</summary>
    public class MobileRtnoutSourceCode
    {
        public string MonCode { get; set; } = "";
        public string CodeLevel { get; set; } = "";
        /// <summary>
        /// Package amount is held as text, not a number.
        /// </summary>
        public string PkgAmount { get; set; } = "";
    }

    /// <summary>保存请求</summary>
    public class MobileRtnoutSaveRequest
    {
        /// <summary>
        /// Both members are nullable, so a body that omits Main or Details arrives with null here.
        /// </summary>
        public MobileRtnoutSaveMain? Main { get; set; }
        public List<MobileRtnoutSaveDetail>? Details { get; set; }
        /// <summary>
        /// When the client does not send this flag the save happens without auditing.
        /// </summary>
        public bool SaveAndAudit { get; set; } = false;
    }

    /// <summary>保存主表</summary>
    public class MobileRtnoutSaveMain
    {
        /// <summary>
        /// Every header field is optional at binding time; a missing order number or time comes
        /// through as null.
        /// </summary>
        public string? OrderNo { get; set; }
        public DateTime? OrderTime { get; set; }
        public string? SupplierId { get; set; }
        public string? SupplierName { get; set; }
        public string? BuyinOrderNo { get; set; }
        public string? ReturnRsn { get; set; }
        public string? Remark { get; set; }
        public string? OperatorId { get; set; }
        public string? OperatorName { get; set; }
    }

    /// <summary>保存明细</summary>
    public class MobileRtnoutSaveDetail
    {
        public string? SourceBuyinListId { get; set; }
        public string? GoodCode { get; set; }
        public string? GoodName { get; set; }
        public string? Spec { get; set; }
        public string? Unit { get; set; }
        public string? BatchNo { get; set; }
        public DateTime? ExpireDate { get; set; }
        /// <summary>
        /// Price and Quantity are not nullable, so omitted values bind as 0 instead of null.
        /// </summary>
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Codes picked for this line; null when the client sends none.
        /// </summary>
        public List<string>? MonCodes { get; set; }
    }

    /// <summary>保存结果</summary>
    public class MobileRtnoutSaveResult
    {
        public string OrderNo { get; set; } = "";
        public int AuditStatus { get; set; }
        public string AuditStatusName { get; set; } = "";
    }

    /// <summary>审核请求</summary>
    public class MobileRtnoutAuditRequest
    {
        /// <summary>
        /// Not nullable, so a body without it binds as status 0.
        /// </summary>
        public int AuditStatus { get; set; }
        public string? AuditRemark { get; set; }
    }

    #endregion
}
