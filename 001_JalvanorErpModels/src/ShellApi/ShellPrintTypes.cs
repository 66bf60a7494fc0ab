/*
 * Plain data shapes for receipt printing: a sale receipt header with its detail lines, plus the
 * request and result types for finding a print template by module name and for starting a print
 * from order numbers, ids or goods codes. A detail row is tied to its header only through the
 * OrderNo value the two share. Every string field starts as an empty string and every list as a
 * new empty list, so a fresh object holds no null string or list. None of these types holds logic;
 * whoever fills them owns every value.
 */
using Jalvanor.Erp.Models.Common.Enums;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.ShellApi
{
    // ==================== 零售单模板（通用 + FreeSql 直连同源）====================

    /// <summary>零售单主信息行（与历史 SqliteColA-J 同字段，按 store_name 隔离）</summary>
    public class SaleReceiptMainDto
    {
        public string StoreName { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public string PosCode { get; set; } = string.Empty;
        public string CashierName { get; set; } = string.Empty;
        /// <summary>
        /// OrderTime is a value type with no initializer, so an unset instance holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public System.DateTime OrderTime { get; set; }
        public int ItemCount { get; set; }
        public int TotalQuantity { get; set; }
        /// <summary>
        /// Nothing here derives TotalAmt from TotalSaleAmt, TotalDiscountAmt and MolingAmt, so the
        /// code that fills the object must keep these totals consistent with one another.
        /// </summary>
        public decimal TotalSaleAmt { get; set; }
        public decimal TotalDiscountAmt { get; set; }
        public decimal MolingAmt { get; set; }
        public decimal TotalAmt { get; set; }
        /// <summary>支付方式（与 NerpsSales.PayType 同类型）</summary>
        public PayType PayType { get; set; }
        public decimal CashPayAmt { get; set; }
        public decimal ChangeAmt { get; set; }
        public decimal ElecPayAmt { get; set; }
        public decimal MemberCardPayAmt { get; set; }
        public decimal YbPayAmt { get; set; }
        public decimal MemberPointsAddAmt { get; set; }
        public decimal ReceivedAmt { get; set; }
        public string MemberNo { get; set; } = string.Empty;
        /// <summary>
        /// PayTypeName is a separate string from the PayType enum above, and neither is computed
        /// from the other.
        /// </summary>
        public string PayTypeName { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
        public string ChnTitle { get; set; } = string.Empty;
        public string EngTitle { get; set; } = string.Empty;
        public string AdMsg { get; set; } = string.Empty;
        public string ChnTailTag { get; set; } = string.Empty;
        public string EngTailTag { get; set; } = string.Empty;
        /// <summary>
        /// All trace codes arrive as one string; nothing in this type splits or checks them.
        /// </summary>
        public string TraceCodes { get; set; } = string.Empty;
        /// <summary>补打标记（由调用方在 RePrintFlag=1 时传 true）</summary>
        public bool IsReprint { get; set; }
    }

    /// <summary>零售单明细行（仅含模板用到的字段）</summary>
    public class SaleReceiptListDto
    {
        public string OrderNo { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string TradingUnit { get; set; } = string.Empty;
        public int Quantity { get; set; }
        /// <summary>
        /// SalePrice and Price are stored independently, and TotalAmt is not computed from either
        /// of them or from Quantity.
        /// </summary>
        public decimal SalePrice { get; set; }
        public decimal Price { get; set; }
        public decimal TotalAmt { get; set; }
        public string BatchNo { get; set; } = string.Empty;
        public string Aprvno { get; set; } = string.Empty;
        public string Factory { get; set; } = string.Empty;
        public string FactoryAddress { get; set; } = string.Empty;
        /// <summary>
        /// This is text, not a DateTime, so it is printed exactly as supplied and no date parsing
        /// happens here.
        /// </summary>
        public string UsefulDateEx { get; set; } = string.Empty;
    }

    /// <summary>微服务模板查找请求（与 ShellPrintApiClient.InvokeTemplate POST 体对齐）</summary>
    public class ShellPrintTemplateInput
    {
        public string ModuleName { get; set; } = string.Empty;
    }

    /// <summary>按单号集合触发打印的请求（与 SalePrint PrintOrderByOrderNoAsync 语义对齐）</summary>
    public class ShellPrintByOrderNosInput
    {
        public List<string> OrderNos { get; set; } = new();
    }

    /// <summary>按送货单/请求 Id 集合触发打印的请求（与 SaleGet PrintOrderByOrderNoAsync(long, long?) 语义对齐）</summary>
    public class ShellPrintByIdsInput
    {
        public List<string> Ids { get; set; } = new();
    }

    /// <summary>按商品编码集合触发打印的请求（与 ChinDrug PrintWithGoodCodes 语义对齐）</summary>
    public class ShellPrintByGoodCodesInput
    {
        public List<string> GoodCodes { get; set; } = new();
    }

    /// <summary>模板查询结果（微服务从 publish/M1/templates 的 {ModuleName}.xml 读出 TemplateFileName；超时/异常 → Found=false）</summary>
    public class ShellPrintTemplateDto
    {
        public bool Found { get; set; }
        /// <summary>
        /// When Found is false, this keeps its empty default unless the sender sets it.
        /// </summary>
        public string TemplateFileName { get; set; } = string.Empty;
    }

    /// <summary>按上层单主信息集合触发打印的请求（无明细，微服务自行拼接印物内容）</summary>
    public class ShellPrintMainOnlyDto<TMain>
    {
        /// <summary>
        /// TMain has no constraint, so any header type can be carried; an empty list is the
        /// default.
        /// </summary>
        public List<TMain> Main { get; set; } = new();
    }
}
