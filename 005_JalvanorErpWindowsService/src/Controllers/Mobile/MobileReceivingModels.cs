/*
 * Holds the plain data shapes used by the mobile receiving code: an order header and its lines,
 * trace code lists, request bodies for confirming, inspecting, rejecting, stocking in, uploading
 * trace codes and submitting, and small result and count objects. MobileReceivingDetail pairs one
 * header with its line list, and the confirm and inspection request items point back at lines
 * through a DetailId string. None of the classes hold logic. Every string property starts as an
 * empty string and every list starts as an empty list, so a freshly built object has no null
 * members except the three nullable strings on MobileRejectRequest.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    // ==================== 收货单主表 ====================

    /// <summary>
    /// 移动端收货单主表
    /// </summary>
    public class MobileReceivingMain
    {
        /// <summary>
        /// The key is carried as GUID text in a string, like the line Id and each DetailId, whereas
        /// TraceCodeItem.GoodId is a real Guid, so comparing them needs a conversion.
        /// </summary>
        public string Id { get; set; } = "";             // GUID 主键
        public string OrderNo { get; set; } = "";         // 订单编号
        public string SupplierName { get; set; } = "";   // 供应商名称
        public string SupplierId { get; set; } = "";      // 供应商编号
        /// <summary>
        /// No default is assigned, so an unset order time stays at DateTime.MinValue.
        /// </summary>
        public DateTime OrderTime { get; set; }            // 订单时间
        /// <summary>
        /// Status and StatusName are filled separately, and nothing in this class keeps the code
        /// and the name in step.
        /// </summary>
        public int Status { get; set; }                   // 状态码
        public string StatusName { get; set; } = "";       // 状态名称
        public string Remark { get; set; } = "";           // 备注
        public decimal TotalAmt { get; set; }            // 总金额
        public string PurchaseOrderNo { get; set; } = ""; // 采购订单号
        public string BuyinOrderNo { get; set; } = "";     // 入库订单号
        public string RejectOrderNo { get; set; } = "";     // 退货/拒收订单号
        /// <summary>
        /// ItemCount is a stored number, not computed from any list, so it only matches a Details
        /// count if whoever fills it sets both.
        /// </summary>
        public int ItemCount { get; set; }                // 明细行数
    }

    // ==================== 追溯码验证 ====================

    public class MobileReceivingTraceCodes
    {
        /// <summary>
        /// Total, Verified and Truncated are set on their own; nothing here ties them to
        /// Items.Count.
        /// </summary>
        public int Total { get; set; }
        public int Verified { get; set; }
        public bool Truncated { get; set; }
        public List<MobileReceivingTraceCodeItem> Items { get; set; } = new List<MobileReceivingTraceCodeItem>();
    }

    public class MobileReceivingTraceCodeItem
    {
        public bool IsVerify { get; set; }          // 是否已验证
        public string MonCode { get; set; } = "";    // 追溯码
        public string GoodName { get; set; } = "";   // 商品名称
        public string BatchNo { get; set; } = "";    // 批次号
        public string CodeLevel { get; set; } = "";  // 编码层级
    }

    public class MobileReceivingDetail
    {
        /// <summary>
        /// The header is pre-built, so OrderInfo is never null on a new object even before it is
        /// filled.
        /// </summary>
        public MobileReceivingMain OrderInfo { get; set; } = new MobileReceivingMain();
        public List<MobileReceivingItem> Details { get; set; } = new List<MobileReceivingItem>();
    }

    // ==================== 收货单明细 ====================

    public class MobileReceivingItem
    {
        public string Id { get; set; } = "";            // GUID 明细ID
        public string GoodId { get; set; } = "";         // 商品ID
        public string GoodName { get; set; } = "";      // 商品名称
        public string GoodCode { get; set; } = "";       // 商品编码
        public string Spec { get; set; } = "";           // 规格
        public string Unit { get; set; } = "";           // 单位
        public string BatchNo { get; set; } = "";        // 批次号
        public DateTime ExpiryDate { get; set; }           // 有效期截止
        /// <summary>
        /// Line quantities are whole numbers here, while confirm and inspection request items carry
        /// decimal quantities, so values must be converted between the two.
        /// </summary>
        public int Quantity { get; set; }               // 数量
        public int PurchaseQuantity { get; set; }       // 采购数量
        public int RecvQuantity { get; set; }           // 实收数量
        public int QualifiedQuantity { get; set; }       // 合格数量
        public int UnQualifiedQuantity { get; set; }     // 不合格数量
        public decimal Price { get; set; }               // 单价
    }

    public class MobileStockInRequest
    {
        public string MainId { get; set; } = "";
        public string Remark { get; set; } = "";
    }

    public class MobileConfirmReceiveRequest
    {
        public string MainId { get; set; } = "";
        public string Remark { get; set; } = "";
        public List<MobileConfirmReceiveItem> Items { get; set; } = new List<MobileConfirmReceiveItem>();
    }

    public class MobileConfirmReceiveItem
    {
        public string DetailId { get; set; } = "";        // GUID
        /// <summary>
        /// A decimal received quantity keeps any fraction sent in the request; converting it to the
        /// int RecvQuantity on a line drops that fraction.
        /// </summary>
        public decimal RecvQuantity { get; set; }
        public string Remark { get; set; } = "";
    }

    public class MobileInspectionRequest
    {
        public bool Passed { get; set; }
        public string Remark { get; set; } = "";
        public List<MobileInspectionItem> Items { get; set; } = new List<MobileInspectionItem>();
    }

    public class MobileInspectionItem
    {
        public string DetailId { get; set; } = "";              // GUID
        /// <summary>
        /// Qualified and unqualified amounts are two separate decimals; no rule in this class makes
        /// them add up to the received quantity.
        /// </summary>
        public decimal QualifiedQuantity { get; set; }
        public decimal UnQualifiedQuantity { get; set; }
        public string PackCase { get; set; } = "";
        public string FaceCase { get; set; } = "";
        public string QltyCase { get; set; } = "";
        public string VerifyRst { get; set; } = "";
        public string UnqlfRsn { get; set; } = "";
    }

    public class MobileRejectRequest
    {
        /// <summary>
        /// Lines to reject are listed by id strings, and an empty list is the default.
        /// </summary>
        public List<string> RejectItemIds { get; set; } = new List<string>();
        /// <summary>
        /// Both reason fields are nullable with no default, so either one, or both, may arrive as
        /// null.
        /// </summary>
        public string? RejectReason { get; set; }   // 兼用字段: RejectReason
        public string? Reason { get; set; }         // 兼用字段: Reason
        public string? Remark { get; set; }
    }

    public class MobilePendingCounts
    {
        public int PendingReceive { get; set; }
        public int PendingInspect { get; set; }
        public int PendingStockIn { get; set; }
    }

    // ==================== 追溯码上传 ====================

    public class UploadTraceCodesRequest
    {
        public List<TraceCodeItem> Items { get; set; } = new List<TraceCodeItem>();
    }

    public class TraceCodeItem
    {
        public string BatchNo { get; set; } = "";    // 批次号
        public string TraceCode { get; set; } = "";  // 追溯码
        public Guid GoodId { get; set; }              // 商品ID
        public DateTime ScannedAt { get; set; }       // 扫描时间
    }

    public class UploadTraceCodesResult
    {
        public int ReceivedCount { get; set; }
        public int SavedCount { get; set; }
        public int FailedCount { get; set; }
        /// <summary>
        /// The three counts are independent integers; nothing here forces SavedCount plus
        /// FailedCount to equal ReceivedCount.
        /// </summary>
        public bool PendingPersist { get; set; }   // 是否延时存储
    }

    public class UploadPhotoResult
    {
        public string Url { get; set; } = "";
        public string FileName { get; set; } = "";
        /// <summary>
        /// Size is a long, so file lengths beyond the int range still fit.
        /// </summary>
        public long Size { get; set; }
    }

    public class SubmitReceivingRequest
    {
        /// <summary>
        /// AuditStatus is a bare int code like MobileReceivingMain.Status, and no mapping from code
        /// to name is given in this class.
        /// </summary>
        public int AuditStatus { get; set; }  // 提交核对时更新的状态
        public string Remark { get; set; } = "";
    }
}
