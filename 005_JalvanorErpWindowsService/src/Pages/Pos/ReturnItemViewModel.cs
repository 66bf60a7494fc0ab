/*
 * Carries one returned item line as plain settable properties with no logic of its own; strings
 * start empty and the scanned-code list starts empty, so readers need no null checks there.
 */
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos
{
    public class ReturnItemViewModel
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public string SupplierId { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public int OriginalQty { get; set; }
        public int AlreadyReturnedQty { get; set; }
        /// <summary>
        /// Nothing in this class bounds ReturnQty against OriginalQty or AlreadyReturnedQty.
        /// </summary>
        public int ReturnQty { get; set; }
        public string TradingUnit { get; set; } = string.Empty;
        public decimal CostPrice { get; set; }
        public DateTime MftDate { get; set; }
        public DateTime UsefulDate { get; set; }
        public List<TradeMoncodeEntity> ScannedCodes { get; set; } = new();
        public string TraceCode { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other reference properties, this one defaults to null, so check it before
        /// use.
        /// </summary>
        public GoodsBaseinfoEntity? GoodsBaseinfo { get; set; }
    }
}
