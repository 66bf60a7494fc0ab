/*
 * Carries supplier reconciliation data in three shapes. The first is a per-supplier row with
 * purchase, return and payment totals. The second is a summary across suppliers, and the third is
 * a single ledger line for one supplier. The classes only hold values: no amount is derived from
 * another here, so any consistency between them depends on the code that fills them.
 */
using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    # region 供应商列表 DTO

    /// <summary>供应商列表项（供应商 + 聚合金额）</summary>
    public class ReconciliationSupplierDto
    {
        public Guid SupplierId { get; set; }
        public string SupplierCode { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public string ContactPerson { get; set; } = string.Empty;
        public string ContactPhone { get; set; } = string.Empty;
        /// <summary>
        /// BuyinTotal, ReturnTotal, NetPayable, PaidAmount and UnpaidAmount are independent
        /// setters, and no subtraction between them happens in this class.
        /// </summary>
        public decimal BuyinTotal { get; set; }
        public decimal ReturnTotal { get; set; }
        public decimal NetPayable { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal UnpaidAmount { get; set; }
        public int BuyinCount { get; set; }
        public int ReturnCount { get; set; }
        /// <summary>
        /// Both dates are nullable, so a supplier with no buy-in or no payment yet can leave them
        /// empty.
        /// </summary>
        public DateTime? LastBuyinDate { get; set; }
        public DateTime? LastPaymentDate { get; set; }
        public int AgingDays { get; set; }
        /// <summary>
        /// Status is a raw int whose meanings are not defined in this file.
        /// </summary>
        public int Status { get; set; }
        public long RowNumber { get; set; }
    }

    # endregion

    # region 汇总卡片 DTO

    /// <summary>顶部汇总卡片</summary>
    public class ReconciliationSummaryDto
    {
        public decimal TotalPayable { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal TotalUnpaid { get; set; }
        /// <summary>
        /// OverdueAmount and OverdueSupplierCount are stored as given; no overdue rule is applied
        /// here.
        /// </summary>
        public decimal OverdueAmount { get; set; }
        public int SupplierCount { get; set; }
        public int OverdueSupplierCount { get; set; }
    }

    # endregion

    # region 对账明细 DTO

    /// <summary>供应商对账明细单行</summary>
    public class ReconciliationDetailDto
    {
        public Guid Id { get; set; }
        public DateTime TransactionDate { get; set; }
        public int TypeCode { get; set; }
        public string TypeName { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public decimal PaymentAmount { get; set; }
        /// <summary>
        /// Balance is stored per line rather than summed from Amount and PaymentAmount in this
        /// class.
        /// </summary>
        public decimal Balance { get; set; }
        public string PaymentMethodName { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
        /// <summary>
        /// SettlementStatus is a byte, unlike the int TypeCode, so its values must fit in 0 to 255.
        /// </summary>
        public byte SettlementStatus { get; set; }
        public long RowNumber { get; set; }
    }

    # endregion
}
