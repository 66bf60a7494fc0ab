/*
 * Carries a supplier's id and name with optional takeover and buy-in detail lists; every member is
 * nullable and starts as null.
 */
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Service.Services.AliHealth.Models
{
    public class TraceCodeImportResult
    {
        public string? SupplierId { get; set; }
        public string? SupplierName { get; set; }
        public List<TakeoverListDto>? TakeoverDetails { get; set; }
        public List<BuyinListDto>? BuyinDetails { get; set; }
    }
}
