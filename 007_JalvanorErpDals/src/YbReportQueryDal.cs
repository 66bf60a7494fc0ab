/*
 * Reads order lines and inventory batches for a report and shapes each one into a YbReportLineDto.
 * Four queries take one order number and join the order's list rows to their main header, which
 * supplies the bill time, and to the goods base info, which supplies catalogue fields. Each of
 * them keeps only goods whose MedicalInsuranceCode is non-empty. A fifth query builds the same
 * shape from batch stock, and a last method groups an order's MonCode values by goods code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.Dtos.DataReport;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// The class is typed on the purchase list entity for the base repository, but the queries
    /// below go through Orm and also read other tables.
    /// </summary>
    public class YbReportQueryDal : BaseDal<TradeBuyinListEntity>
    {
        public YbReportQueryDal(Repository.IRepositoryBase<TradeBuyinListEntity> repo) : base(repo) { }

        /// <summary>
        /// Purchase lines take Quantity from QualifiedQuantity and BillTime from the header's
        /// AuditTime. Several rows for the same goods in one order each become their own DTO, and
        /// nothing is summed.
        /// </summary>
        public Task<List<YbReportLineDto>> GetBuyinLinesAsync(string orderNo)
            => Orm.Select<TradeBuyinListEntity, TradeBuyinMainEntity, GoodsBaseinfoEntity>()
                .LeftJoin((l, m, gb) => l.OrderNo == m.OrderNo)
                .LeftJoin((l, m, gb) => l.GoodCode == gb.GoodCode)
                .Where((l, m, gb) => l.OrderNo == orderNo && gb.MedicalInsuranceCode != "")
                .ToListAsync((l, m, gb) => new YbReportLineDto
                {
                    GoodCode = l.GoodCode, BatchNo = l.BatchNo,
                    Quantity = l.QualifiedQuantity, Price = l.Price,
                    MftDate = l.MftDate, UsefulDate = l.UsefulDate,
                    IsChaiLing = l.IsChaiLing, SupplierId = l.SupplierId,
                    OrderNo = l.OrderNo, BillTime = m.AuditTime, MedListCodg = gb.MedicalInsuranceCode,
                    GoodName = gb.GoodName, ProductName = gb.ProductName,
                    DrugType = gb.DrugType, GoodType = (int)gb.GoodType,
                    Aprvno = gb.Aprvno, Factory = gb.Factory, Spec = gb.Spec, Unit = gb.Unit,
                    GoodBarCode = gb.GoodBarCode
                });

        /// <summary>
        /// Works the same way as the purchase query, but over the return-out tables. Quantity comes
        /// from RtnoutQuantity, and BillTime again comes from the header's AuditTime.
        /// </summary>
        public Task<List<YbReportLineDto>> GetRtnoutLinesAsync(string orderNo)
            => Orm.Select<TradeRtnoutListEntity, TradeRtnoutMainEntity, GoodsBaseinfoEntity>()
                .LeftJoin((l, m, gb) => l.OrderNo == m.OrderNo)
                .LeftJoin((l, m, gb) => l.GoodCode == gb.GoodCode)
                .Where((l, m, gb) => l.OrderNo == orderNo && gb.MedicalInsuranceCode != "")
                .ToListAsync((l, m, gb) => new YbReportLineDto
                {
                    GoodCode = l.GoodCode, BatchNo = l.BatchNo,
                    Quantity = l.RtnoutQuantity, Price = l.Price,
                    MftDate = l.MftDate, UsefulDate = l.UsefulDate,
                    IsChaiLing = l.IsChaiLing, SupplierId = l.SupplierId,
                    OrderNo = l.OrderNo, BillTime = m.AuditTime, MedListCodg = gb.MedicalInsuranceCode,
                    GoodName = gb.GoodName, ProductName = gb.ProductName,
                    DrugType = gb.DrugType, GoodType = (int)gb.GoodType,
                    Aprvno = gb.Aprvno, Factory = gb.Factory, Spec = gb.Spec, Unit = gb.Unit,
                    GoodBarCode = gb.GoodBarCode
                });

        /// <summary>
        /// Sale lines differ from the two queries above in three ways. BillTime is the header's
        /// OrderTime, SupplierId is left unset, and the header's CashierName and settlement fields
        /// (IsYbSettlement, YbPsnNo, YbSetlId, YbMdtrtId) are repeated on every line of the order.
        /// </summary>
        public Task<List<YbReportLineDto>> GetSaleLinesAsync(string orderNo)
            => Orm.Select<TradeSaleListEntity, TradeSaleMainEntity, GoodsBaseinfoEntity>()
                .LeftJoin((l, m, gb) => l.OrderNo == m.OrderNo)
                .LeftJoin((l, m, gb) => l.GoodCode == gb.GoodCode)
                .Where((l, m, gb) => l.OrderNo == orderNo && gb.MedicalInsuranceCode != "")
                .ToListAsync((l, m, gb) => new YbReportLineDto
                {
                    GoodCode = l.GoodCode, BatchNo = l.BatchNo,
                    Quantity = l.Quantity, Price = l.Price,
                    MftDate = l.MftDate, UsefulDate = l.UsefulDate,
                    IsChaiLing = l.IsChaiLing, OrderNo = l.OrderNo, BillTime = m.OrderTime, MedListCodg = gb.MedicalInsuranceCode,
                    GoodName = gb.GoodName, ProductName = gb.ProductName,
                    DrugType = gb.DrugType, GoodType = (int)gb.GoodType,
                    Aprvno = gb.Aprvno, Factory = gb.Factory, Spec = gb.Spec, Unit = gb.Unit,
                    GoodBarCode = gb.GoodBarCode,
                    OperName = m.CashierName,
                    IsYbSettlement = m.IsYbSettlement,
                    YbPsnNo = m.YbPsnNo,
                    YbSetlId = m.YbSetlId,
                    YbMdtrtId = m.YbMdtrtId
                });

        /// <summary>
        /// Uses the same projection as the sale query, over the return-in tables. BillTime comes
        /// from OrderTime, and the header's settlement fields are copied onto each line.
        /// </summary>
        public Task<List<YbReportLineDto>> GetRtninLinesAsync(string orderNo)
            => Orm.Select<TradeRtninListEntity, TradeRtninMainEntity, GoodsBaseinfoEntity>()
                .LeftJoin((l, m, gb) => l.OrderNo == m.OrderNo)
                .LeftJoin((l, m, gb) => l.GoodCode == gb.GoodCode)
                .Where((l, m, gb) => l.OrderNo == orderNo && gb.MedicalInsuranceCode != "")
                .ToListAsync((l, m, gb) => new YbReportLineDto
                {
                    GoodCode = l.GoodCode, BatchNo = l.BatchNo,
                    Quantity = l.Quantity, Price = l.Price,
                    MftDate = l.MftDate, UsefulDate = l.UsefulDate,
                    IsChaiLing = l.IsChaiLing, OrderNo = l.OrderNo, BillTime = m.OrderTime, MedListCodg = gb.MedicalInsuranceCode,
                    GoodName = gb.GoodName, ProductName = gb.ProductName,
                    DrugType = gb.DrugType, GoodType = (int)gb.GoodType,
                    Aprvno = gb.Aprvno, Factory = gb.Factory, Spec = gb.Spec, Unit = gb.Unit,
                    GoodBarCode = gb.GoodBarCode,
                    OperName = m.CashierName,
                    IsYbSettlement = m.IsYbSettlement,
                    YbPsnNo = m.YbPsnNo,
                    YbSetlId = m.YbSetlId,
                    YbMdtrtId = m.YbMdtrtId
                });

        /// <summary>
        /// Takes no order number and returns every batch whose StockQuantity is zero or more, so
        /// zero-stock batches are included and negative ones are dropped. Price is the batch's
        /// LastBuyinPrice, and OrderNo and BillTime stay unset.
        /// </summary>
        public Task<List<YbReportLineDto>> GetInventorySnapshotLinesAsync()
            => Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                .LeftJoin((b, gb) => b.GoodCode == gb.GoodCode)
                .Where((b, gb) => b.StockQuantity >= 0 && gb.MedicalInsuranceCode != "")
                .ToListAsync((b, gb) => new YbReportLineDto
                {
                    GoodCode = b.GoodCode, BatchNo = b.BatchNo,
                    Quantity = b.StockQuantity, Price = b.LastBuyinPrice,
                    MftDate = b.MftDate, UsefulDate = b.UsefulDate,
                    IsChaiLing = b.IsChaiLing, SupplierId = b.SupplierId,
                    MedListCodg = gb.MedicalInsuranceCode,
                    GoodName = gb.GoodName, ProductName = gb.ProductName,
                    DrugType = gb.DrugType, GoodType = (int)gb.GoodType,
                    Aprvno = gb.Aprvno, Factory = gb.Factory, Spec = gb.Spec, Unit = gb.Unit,
                    GoodBarCode = gb.GoodBarCode
                });

        /// <summary>
        /// Returns an ILookup, so looking up a goods code that is not in the order gives an empty
        /// sequence instead of throwing.
        /// </summary>
        public async Task<ILookup<string, string>> GetMoncodesByOrderAsync(string orderNo)
        {
            // Rows with an empty MonCode are dropped in the query, and only GoodCode and MonCode
            // are fetched.
            var rows = await Orm.Select<TradeMoncodeEntity>()
                .Where(x => x.OrderNo == orderNo && x.MonCode != "")
                .ToListAsync(x => new { x.GoodCode, x.MonCode });
            // A null GoodCode is grouped under the empty-string key. For example, rows (G1,A),
            // (G1,B) and (null,C) give G1 → [A,B] and "" → [C].
            return rows.ToLookup(r => r.GoodCode ?? string.Empty, r => r.MonCode);
        }
    }
}
