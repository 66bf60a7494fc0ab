/*
 * Posts approved stock movements from trade documents onto goods batches and product base records,
 * working through the unit of work the caller passes in. CreateGoodsBatchRecord validates the
 * product and its unit, then calls CreateGoodsBatch. That method finds or creates the matching
 * batch and applies the quantity, cost and running totals for the order type. It writes a batch
 * change record and, if the cost moved, a cost change record, after which the product's stock
 * total and last purchase price are adjusted. SyncBaseinfoOnBatchToggle separately adds or removes
 * a whole batch's stock from the product totals. Every query is tenant-scoped through
 * UseTenant(input) and runs on the passed uow.Orm.
 */
using FreeSql;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// Stateless between calls: every method takes the unit of work and tenant parameter it should
    /// use, so all writes of one posting land on the caller's ORM session.
    /// </summary>
    public class GoodsBatchRepositoryService : BaseDal, IGoodsBatchRepositoryService
    {
        private readonly IJalvanorUnitOfWork Uow;
        /// <summary>
        /// Throws ArgumentNullException at construction rather than failing later on first use.
        /// </summary>
        public GoodsBatchRepositoryService(IJalvanorUnitOfWork uow) : base()
        {
            this.Uow = uow ?? throw new ArgumentNullException(nameof(uow));
        }

        /// <summary>
        /// Entry point for one detail line of a trade document. Only AuditStatus.Aproved does
        /// anything; any other status returns without touching the database. Errors are raised as
        /// plain Exception with the goods code in the message, leaving rollback to whoever owns the
        /// unit of work.
        /// </summary>
        public void CreateGoodsBatchRecord<TOrderMainEntity, TOrderDetailEntity>(IUnitOfWork uow, BaseParam input, TOrderMainEntity main, TOrderDetailEntity detail, OrderType odtype, AuditStatus auditstatus)
            where TOrderMainEntity : BaseTradeMainEntity
            where TOrderDetailEntity : BaseEntity, ITradeGoodsBatchDetail
        {
            // Idempotence guard: CreateGoodsBatch inserts a GoodsBatchChangeRecordEntity keyed by
            // detail Id, order type and IsChaiLing at the end of a successful posting, so finding
            // one that is not soft-deleted means this line was already applied and stock must not
            // move twice.
            if (auditstatus == AuditStatus.Aproved)
            {
                // 避免重复插入与重复库存处理
                var chk = uow.Orm.Select<GoodsBatchChangeRecordEntity>().UseTenant(input)
                        .Where(x => x.OrderListId == detail.Id && (int)x.OrderType == (int)odtype && x.IsChaiLing == detail.IsChaiLing && !x.IsDeleted);
                if (chk.Any())
                {
                    return;
                }

                // The product must resolve to exactly one row with State 1. Zero rows (unknown
                // code or not in that state) and more than one row each throw, because the later
                // stock updates match on GoodCode alone and need an unambiguous target.
                var glist = uow.Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                    .Where(x => x.GoodCode == detail.GoodCode && (int)x.State == 1).ToList();
                if (glist == null || glist.Count == 0)
                {
                    throw new Exception($"Error:CreateGoodsBatchRecord 【记录商品进出记录失败！无效商品（商品编码不存在或商品资料状态非可用），商品编号：{detail.GoodCode}】");
                }
                if (glist.Count > 1)
                {
                    throw new Exception($"Error:CreateGoodsBatchRecord 【记录商品进出记录失败！无法确定商品的有效性，商品编码对应多个商品信息。商品编号：{detail.GoodCode}】");
                }
                var gbase = glist[0];

                // The detail's trading unit must equal the product's Unit for normal lines, or its
                // ChaiLingUnit when IsChaiLing is set. A mismatch throws before any batch or stock
                // row is written.
                if (!detail.IsChaiLing && detail.TradingUnit != gbase.Unit)
                {
                    throw new Exception($"Error:CreateGoodsBatchRecord 【记录商品进出记录失败！商品单位不一致，商品编号：{detail.GoodCode}，当前使用单位：{detail.TradingUnit}，商品信息单位：{gbase.Unit}】");
                }
                if (detail.IsChaiLing && detail.TradingUnit != gbase.ChaiLingUnit)
                {
                    throw new Exception($"Error:CreateGoodsBatchRecord 【记录商品进出记录失败！商品单位不一致，商品编号：{detail.GoodCode}，当前使用单位：{detail.TradingUnit}，商品信息单位：{gbase.ChaiLingUnit}】");
                }

                // Batch handling runs before the product totals so that any batch validation
                // failure throws before the product stock below is changed in this call. The
                // returned batch entity is not used here.
                this.CreateGoodsBatch(uow, input, main, detail, odtype, auditstatus, gbase);

                //处理商品资料
                var nQuantity = detail.Quantity;//默认+ 只有 退货 、销毁、销售 - 特事特办吧

                // Sign rule for the product total: SaleReject, SaleOut, BadProductOut and Order
                // subtract the detail quantity; every other order type adds it as given. For
                // example, SaleOut of 5 makes nQuantity -5, while BadProductReject of -3 stays -3
                // and still lowers stock.
                if (odtype == OrderType.SaleReject || odtype == OrderType.SaleOut || odtype == OrderType.BadProductOut || odtype == OrderType.Order)
                {
                    nQuantity = 0 - nQuantity;
                }

                // The quantity goes to ChaiLingStockQuantity or StockQuantity according to the
                // detail's flag. This is an in-SQL increment, so concurrent postings are not
                // overwritten by a stale in-memory value.
                if (detail.IsChaiLing)
                {
                    uow.Orm.Update<GoodsBaseinfoEntity>().UseTenant(input)
                        .Set(x => x.ChaiLingStockQuantity + nQuantity)
                        .Where(x => x.GoodCode == detail.GoodCode)
                        .ExecuteAffrows();
                }
                else
                {
                    uow.Orm.Update<GoodsBaseinfoEntity>().UseTenant(input)
                        .Set(x => x.StockQuantity + nQuantity)
                        .Where(x => x.GoodCode == detail.GoodCode)
                        .ExecuteAffrows();
                }


                // Only purchase and assembly receipts refresh the product's last purchase price.
                // SetIf writes to exactly one of the two price columns, picked by IsChaiLing.
                if (odtype == OrderType.AssemblyIn || odtype == OrderType.BuyIn)
                {
                    //处理商品资料的进价信息
                    uow.Orm.Update<GoodsBaseinfoEntity>().UseTenant(input)
                        .SetIf(!detail.IsChaiLing, x => x.LastBuyinPrice, detail.Price)
                        .SetIf(detail.IsChaiLing, x => x.LastChaiLingBuyinPrice, detail.Price)
                        .Where(x => x.GoodCode == detail.GoodCode).ExecuteAffrows();
                }
            }
        }


        /// <summary>
        /// Applies one detail to its batch row and returns the batch as re-read after all updates.
        /// A batch is identified by goods code, batch number and IsChaiLing, and also by supplier
        /// when the detail carries one. Snapshots taken before and after the update feed the change
        /// record inserted at the end.
        /// </summary>
        private GoodsBatchEntity CreateGoodsBatch<TOrderMainEntity, TOrderDetailEntity>(
            IUnitOfWork uow, BaseParam input,
            TOrderMainEntity main, TOrderDetailEntity detail,
            OrderType odtype, AuditStatus auditstatus, GoodsBaseinfoEntity gbase)
        where TOrderMainEntity : BaseTradeMainEntity
        where TOrderDetailEntity : BaseEntity, ITradeGoodsBatchDetail
        {
            //处理商品批次
            var blselect = uow.Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .Where(x => x.GoodCode == detail.GoodCode && x.BatchNo == detail.BatchNo && x.IsChaiLing == detail.IsChaiLing);
            // With no supplier on the detail the supplier filter is left out. If the same code and
            // batch exist under several suppliers, the query then returns several rows and the
            // check below throws.
            if (!string.IsNullOrWhiteSpace(detail.SupplierId))
            {
                blselect = blselect.Where(x => x.SupplierId == detail.SupplierId);
            }
            var gblist = blselect.ToList();
            // More than one matching batch is ambiguous and aborts; zero matches is handled
            // further down, where a batch may be created.
            if (gblist != null && gblist.Count > 1)
            {
                throw new Exception($"Error:CreateGoodsBatch 【无效的商品批次信息，该商品批次存在多条库存记录，商品编码：{detail.GoodCode} 批号：{detail.BatchNo}】");
            }

            #region 处理批次变更记录

            // The Id produced by Create is saved and put back after ConvertExt, so mapping the
            // detail onto the record cannot replace it with the detail's own Id.
            var bchangeRec = this.Create<GoodsBatchChangeRecordEntity>(input);
            var bchangeRecId = bchangeRec.Id;
            bchangeRec = detail.ConvertExt(bchangeRec, TypeAdapterConfig.GlobalSettings);
            bchangeRec.Id = bchangeRecId;
            bchangeRec.OrderNo = main.OrderNo;
            bchangeRec.OrderTime = main.OrderTime;
            bchangeRec.OrderType = odtype;
            bchangeRec.OrderListId = detail.Id;
            bchangeRec.GoodCode = detail.GoodCode;
            bchangeRec.BatchNo = detail.BatchNo;
            bchangeRec.SupplierId = detail.SupplierId;
            // Supplier name is looked up by comparing the supplier Id as text with
            // detail.SupplierId. It falls back to an empty string when the detail has no supplier
            // or no supplier row matches.
            bchangeRec.SupplierName = string.IsNullOrWhiteSpace(detail.SupplierId) ? string.Empty : (uow.Orm.Select<SupplierEntity>().UseTenant(input).Where(s => s.Id.ToString() == detail.SupplierId).First()?.SupplierName ?? string.Empty);
            bchangeRec.LastModificationTime = DateTime.Now;
            bchangeRec.Price = detail.Price;
            bchangeRec.AfterQuantity = detail.Quantity;//只是初始信息，下读的操作或改变它
            bchangeRec.TotalAmt = detail.Price * detail.Quantity;//只是初始信息，下读的操作或改变它

            #endregion 处理批次变更记录

            #region 进出明细上的批次信息

            // Fresh entity used only if a new batch has to be inserted; it is replaced by the
            // stored row once the batch is re-queried.
            var bdetail = this.Create<GoodsBatchEntity>(input);


            #endregion 进出明细上的批次信息

            #region 现有批次记录

            // A missing batch may only be created by BuyIn, Inventory, ChaiLing or AssemblyIn. Any
            // other type that refers to a non-existent batch throws, so sales and outbound moves
            // can never invent stock.
            if (gblist == null || gblist.Count == 0)
            {
                if (odtype == OrderType.BuyIn
                    || odtype == OrderType.Inventory
                    || odtype == OrderType.ChaiLing
                    || odtype == OrderType.AssemblyIn) // 以上这些，才可以自动插入批次信息
                {
                    #region 附录值初始化

                    #region BaseEntity 值

                    bdetail.TenantId = detail.TenantId;
                    bdetail.CreatorId = detail.CreatorId;
                    bdetail.CreatorName = detail.CreatorName;
                    bdetail.CreationTime = DateTime.Now;
                    bdetail.LastModifierId = detail.CreatorId;
                    bdetail.LastModificationTime = DateTime.Now;
                    bdetail.DataSyncStatus = detail.DataSyncStatus;
                    bdetail.IsDeleted = false;

                    #endregion BaseEntity 值

                    bdetail.GoodCode = detail.GoodCode;
                    bdetail.BatchNo = detail.BatchNo;
                    bdetail.IsChaiLing = detail.IsChaiLing;
                    bdetail.SupplierId = detail.SupplierId;

                    // Dates are truncated to the day, matching the day-level comparison against
                    // existing batches further down.
                    bdetail.MftDate = detail.MftDate.Date;
                    bdetail.UsefulDate = detail.UsefulDate.Date;
                    // A new batch starts at zero stock; the order-type branch below then adds the
                    // incoming quantity through the same update path used for existing batches.
                    bdetail.StockQuantity = 0;
                    // Cost starts at zero except for ChaiLing, which carries the detail's
                    // CostPrice. For BuyIn the zero-stock branch below then sets cost from the
                    // purchase price.
                    bdetail.CostPrice = odtype == OrderType.ChaiLing ? detail.CostPrice : 0;//拆零入库时，需要记录成本价

                    #endregion 附录值初始化

                    //批次信息的 不能用Create方法，Create方法 租户ID 需要取input的。
                    // 特别注意，这是入库记录，要有TenantID
                    uow.Orm.Insert<GoodsBatchEntity>(bdetail).ExecuteAffrows();
                }
                else
                {
                    //其他情况也都不能再生成批次
                    throw new Exception($"Error:CreateGoodsBatch 【无效的商品批次信息，对应的商品批次不存在，商品：{gbase?.GoodName ?? detail.GoodCode} 批号：{detail.BatchNo}】");
                }
            }

            //通过生成单，生产入库单，才会创建相同批次记录，这样的批次，才可能与单据批次一致
            var nselect = uow.Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .Where(x => x.GoodCode == detail.GoodCode && x.BatchNo == detail.BatchNo && x.IsChaiLing == detail.IsChaiLing);
            // Re-query with the same filters so that a row just inserted and a pre-existing row
            // are treated the same way. Anything other than exactly one row aborts the posting.
            if (!string.IsNullOrWhiteSpace(detail.SupplierId))
            {
                nselect = nselect.Where(x => x.SupplierId == detail.SupplierId);
            }
            var nlist = nselect.ToList();

            if (nlist?.Count != 1)
            {
                throw new Exception($"Error:CreateGoodsBatch 【查询批次信息异常，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}】");
            }

            bdetail = nlist[0];

            // A stored default date means the batch never recorded that date, so the check is
            // skipped; otherwise the detail must match the batch's expiry and manufacture dates by
            // calendar day.
            if (bdetail.UsefulDate != default(DateTime) && detail.UsefulDate.Date != bdetail.UsefulDate.Date)
            {
                throw new Exception($"Error:CreateGoodsBatch 【有效期与现有库存有效期不一致，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}】");
            }
            if (bdetail.MftDate != default(DateTime) && detail.MftDate.Date != bdetail.MftDate.Date)
            {
                throw new Exception($"Error:CreateGoodsBatch 【生产日期与现有库存生产日期不一致，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}】");
            }

            // Pre-values come from the row as loaded, before any of the updates below, so the
            // change record shows the state the movement started from.
            bchangeRec.PreQuantity = bdetail.StockQuantity;//stock前数量
            bchangeRec.PreCostPrice = bdetail.CostPrice;//操作前商品库存数量 CostPrice
            bchangeRec.PreCostTotalAmt = bdetail.CostPrice * bdetail.StockQuantity;//操作前商品库存总金额 CostPrice=bdetail.CostPrice

            // 批次发生操作，则刷新 LastModificationTime 字段
            uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Set(x => x.LastModifierId, detail.CreatorId)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

            #endregion 现有批次记录

            #region NewQuantity...Update batch

            // From here each order type applies its own effect through SQL-side updates. The
            // in-memory bdetail keeps its pre-update values, which the cost calculations rely on.
            if (odtype == OrderType.BuyIn)
            {
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity + detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.LastBuyinPrice, detail.Price)
                .Set(x => x.LastBuyinTime, main.OrderTime)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                // Weighted average cost over old and new stock, using the quantity before this
                // purchase. Example: 10 units at 5.00 plus 30 bought at 7.00 gives (50 + 210) / 40
                // = 6.50.
                if (bdetail.StockQuantity > 0)
                {
                    decimal avg = bdetail.CostPrice;
                    decimal bq = (decimal)bdetail.StockQuantity;
                    decimal nprc = detail.Price;
                    decimal ncost = ((avg * bq) + (nprc * detail.Quantity)) / (bdetail.StockQuantity + detail.Quantity);
                    // 更新进货单价
                    uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                    .Set(x => x.CostPrice, ncost)
                    .Where(x => x.Id == bdetail.Id)
                    .ExecuteAffrows();
                }
                else if (bdetail.StockQuantity == 0)
                {
                    // 更新进货单价
                    uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                    .Set(x => x.CostPrice, detail.Price)
                    .Where(x => x.Id == bdetail.Id)
                    .ExecuteAffrows();
                }
                else
                {
                    // Negative starting stock still uses the weighted formula unless old plus new
                    // quantity is exactly zero, where it would divide by zero and the purchase
                    // price is used instead. Example: stock -5 at 4.00 plus 5 bought at 6.00 gives
                    // total 0, so cost becomes 6.00.
                    decimal avg = bdetail.CostPrice;
                    decimal bq = (decimal)bdetail.StockQuantity;
                    decimal nprc = detail.Price;
                    decimal ncost = (bdetail.StockQuantity + detail.Quantity) == 0 ? nprc : ((avg * bq) + (nprc * detail.Quantity)) / (bdetail.StockQuantity + detail.Quantity);
                    // 更新进货单价
                    uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                    .Set(x => x.CostPrice, ncost)
                    .Where(x => x.Id == bdetail.Id)
                    .ExecuteAffrows();
                }
                // The running purchase amount grows by the detail's TotalAmt, not by Price ×
                // Quantity recomputed here.
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(it => it.TotalBuyinAmt + detail.TotalAmt)
                .Where(it => it.Id == bdetail.Id)
                .ExecuteAffrows();
            }
            else if (odtype == OrderType.SaleOut)
            {
                // Sale lowers batch stock and adds to the running sale amount; the change record
                // stores the quantity as negative so its sign shows the direction.
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity - detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.LastSalePrice, detail.Price)
                .Set(x => x.LastSaleTime, main.OrderTime)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(it => it.TotalSaleAmt + detail.TotalAmt)
                .Where(it => it.Id == bdetail.Id)
                .ExecuteAffrows();

                bchangeRec.Quantity = -detail.Quantity;
                bchangeRec.TotalAmt = detail.Price * bchangeRec.Quantity;
            }
            else if (odtype == OrderType.SaleReject)
            {
                // Rejection on the sale side lowers stock and the purchase total, and refuses to
                // take more than the batch currently holds.
                if (detail.Quantity > bdetail.StockQuantity)
                {
                    throw new Exception($"Error:CreateGoodsBatch 【退出数量不能大于库存数量，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}】");
                }

                //库存减少
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity - detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(it => it.TotalBuyinAmt - detail.TotalAmt)
                .Where(it => it.Id == bdetail.Id)
                .ExecuteAffrows();

                bchangeRec.Quantity = -detail.Quantity;
                bchangeRec.TotalAmt = detail.Price * bchangeRec.Quantity;
            }
            else if (odtype == OrderType.BuyReject)
            {
                // BuyReject raises batch stock and lowers the running sale amount by the detail
                // total.
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity + detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(it => it.TotalSaleAmt - detail.TotalAmt)
                .Where(it => it.Id == bdetail.Id)
                .ExecuteAffrows();
            }
            else if (odtype == OrderType.Order)
            {
                // Order takes stock out of the batch and records a negative movement, but does not
                // touch sale price or sale totals.
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity - detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                bchangeRec.Quantity = -detail.Quantity;
                bchangeRec.TotalAmt = detail.Price * bchangeRec.Quantity;
            }
            else if (odtype == OrderType.Inventory)
            {
                // Inventory lines are applied only when the detail is a
                // TradeInventoryDetailEntity. The count's baseline must still match the batch:
                // current stock equals PreQuantity, and AfterQuantity equals PreQuantity plus the
                // signed Quantity. Example: stock 12, PreQuantity 12, Quantity -2, AfterQuantity
                // 10 passes and stock becomes 10; stock 11 at posting time throws.
                if (detail is TradeInventoryDetailEntity)
                {
                    var tde = detail as TradeInventoryDetailEntity;
                    if (tde != null)
                    {
                        //增加  更加严谨  存留两个批次二次盘存轮替扣减无法计算正确的库存。
                        if (bdetail.StockQuantity == tde.PreQuantity && tde.AfterQuantity == tde.PreQuantity + tde.Quantity)
                        {
                            uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                                .Set(x => x.StockQuantity + detail.Quantity)
                                .Where(x => x.Id == bdetail.Id)
                                .ExecuteAffrows();
                        }
                        else
                        {
                            throw new Exception($"Error:CreateGoodsBatch 批次库存校验失败，结存数量与库存数量无法匹配。" +
                                $"\r\n可能是盘点期间，批次库存发生了变化。请在盘点页面点击[重新同步批次库存]后重新尝试。" +
                                $"问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}");
                        }
                    }
                    else
                    {
                        throw new Exception($"Error:CreateGoodsBatch 【无效的盘点明细信息，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}】");
                    }
                }
            }
            else if (odtype == OrderType.BadProductOut)
            {
                // Write-off leaves batch stock unchanged and throws when more is requested than is
                // on hand; the message reports both figures.
                if (detail.Quantity > bdetail.StockQuantity)
                {
                    throw new Exception($"Error:{nameof(CreateGoodsBatch)} 【销毁数量不能大于库存数量，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}  当前库存：{bdetail.StockQuantity}  需销毁：{detail.Quantity}】");
                }

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity - detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                bchangeRec.Quantity = -detail.Quantity;
                bchangeRec.TotalAmt = detail.Price * bchangeRec.Quantity;
            }
            else if (odtype == OrderType.BadProductReject)
            {
                // Quantity is signed here: positive adds stock, negative removes it. Only removals
                // are checked against stock. Example: stock 3 with quantity -5 throws, while
                // quantity +5 is always accepted.
                if (detail.Quantity < 0
                    && Math.Abs(detail.Quantity) > bdetail.StockQuantity)
                {
                    throw new Exception($"Error:{nameof(CreateGoodsBatch)} 【报损数量不能大于库存数量，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}  当前库存：{bdetail.StockQuantity}  需报损：{Math.Abs(detail.Quantity)}】");
                }

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity + detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                bchangeRec.Quantity = detail.Quantity;
                bchangeRec.TotalAmt = detail.Price * bchangeRec.Quantity;
            }
            else if (odtype == OrderType.ProductIn)
            {
                // ProductIn only adds quantity; cost, prices and totals stay as they were.
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity + detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();
            }
            else if (odtype == OrderType.AssemblyIn)
            {
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity + detail.Quantity)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                // Assembly receipts overwrite the batch cost with the detail price instead of
                // averaging it with existing stock.
                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.CostPrice, detail.Price)
                .Set(x => x.LastBuyinPrice, detail.Price)
                .Set(x => x.LastBuyinTime, main.OrderTime)
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(it => it.TotalBuyinAmt + detail.TotalAmt)
                .Where(it => it.Id == bdetail.Id)
                .ExecuteAffrows();
            }
            else if (odtype == OrderType.ChaiLing)
            {
                // Same signed-quantity rule as BadProductReject: negative amounts are taken from
                // the batch and may not exceed its stock.
                if (detail.Quantity < 0
                    && Math.Abs(detail.Quantity) > bdetail.StockQuantity)
                {
                    throw new Exception($"Error:{nameof(CreateGoodsBatch)} 【拆零数量不能大于库存数量，问题商品：{gbase?.GoodName ?? detail.GoodCode}  批号：{detail.BatchNo}  当前库存：{bdetail.StockQuantity}  需扣减：{Math.Abs(detail.Quantity)}】");
                }

                uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                .Set(x => x.StockQuantity + detail.Quantity)//数量为负值 拆零所用
                .Where(x => x.Id == bdetail.Id)
                .ExecuteAffrows();
                
                //计算加权成本
                if (detail.IsChaiLing && bdetail.StockQuantity > 0 && detail.Quantity > 0 && bdetail.CostPrice != detail.CostPrice)
                {
                    // Weighted cost is recomputed only for an IsChaiLing batch that already held
                    // stock, received a positive quantity and had a different cost. Example: 20 at
                    // 1.00 plus 10 at 1.30 gives (20 + 13) / 30 = 1.10.
                    var cost = ((bdetail.CostPrice * bdetail.StockQuantity) + (detail.CostPrice * detail.Quantity)) / (bdetail.StockQuantity + detail.Quantity);
                    uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                        .Set(x => x.CostPrice, cost)
                        .Where(x => x.Id == bdetail.Id)
                        .ExecuteAffrows();
                }

                // The recorded quantity keeps the detail's sign, so a negative ChaiLing amount
                // shows up as a negative movement.
                bchangeRec.Quantity = detail.Quantity;
                bchangeRec.TotalAmt = detail.Price * detail.Quantity;
            }

            // Re-read because every change above was applied in SQL; the after-snapshot and the
            // returned entity must reflect the database row, not the stale bdetail.
            var bquantity = uow.Orm.Select<GoodsBatchEntity>().UseTenant(input)
                .Where(it => it.Id == bdetail.Id).ToOne();
            bchangeRec.AfterQuantity = bquantity.StockQuantity;//stock后数量
            //拓展记录
            bchangeRec.AfterCostPrice = bquantity.CostPrice;//操作后商品库存数量 CostPrice
            bchangeRec.AfterCostTotalAmt = bquantity.CostPrice * bquantity.StockQuantity;//操作后商品库存总金额 bq.CostPrice

            // A cost history row is written only when the stored cost actually changed, comparing
            // the value after all updates with the value loaded before them.
            if (bquantity.CostPrice != bdetail.CostPrice)
            {
                // Same Id save-and-restore as the batch change record, so the mapping from detail
                // cannot overwrite the new record's Id.
                var record = this.Create<GoodsBatchCostChangeRecordEntity>(input);
                var recordId = record.Id;
                record = detail.ConvertExt(record, TypeAdapterConfig.GlobalSettings);
                record.Id = recordId;
                record.OrderNo = main.OrderNo;
                record.OrderType = main.OrderType;
                record.OrderTime = main.OrderTime;
                record.GoodCode = detail.GoodCode;
                record.BatchNo = detail.BatchNo;
                record.IsChaiLing = detail.IsChaiLing;
                record.ChangeType = CostChangeType.ByOrderChanged;//生产时，变更的成本价==单据的成本价，也计为变更订单原因
                record.PreCost = bdetail.CostPrice;
                record.AfterCost = bquantity.CostPrice;
                
                uow.Orm.Insert<GoodsBatchCostChangeRecordEntity>(record).ExecuteAffrows();
            }


            //变更记录
            uow.Orm.Insert<GoodsBatchChangeRecordEntity>(bchangeRec).ExecuteAffrows();

            #endregion NewQuantity...Update batch

            return bquantity;
        }

        /// <summary>
        /// Keeps product totals consistent when a batch is switched on or off. Enabling adds the
        /// batch's whole current stock to the product, disabling subtracts it; the batch row itself
        /// is not modified here.
        /// </summary>
        public void SyncBaseinfoOnBatchToggle(IUnitOfWork uow, BaseParam input, GoodsBatchEntity batch, bool enabled)
        {
            if (uow is null)
            {
                throw new ArgumentNullException(nameof(uow));
            }
            if (batch is null)
            {
                throw new ArgumentNullException(nameof(batch));
            }
            // A batch without a goods code has no product row to adjust, so this is a silent no-op
            // rather than an error.
            if (string.IsNullOrEmpty(batch.GoodCode))
            {
                return;// 批次没有商品编码可同步
            }

            // Example: a batch holding 8 units gives delta +8 when enabled and -8 when disabled; a
            // batch at zero stock changes nothing and returns early.
            var delta = enabled ? batch.StockQuantity : -batch.StockQuantity;
            if (delta == 0)
            {
                return;// 没有数量变化就不用更新了
            }

            // The delta goes to the product total that matches the batch's flag, mirroring how
            // CreateGoodsBatchRecord chooses between StockQuantity and ChaiLingStockQuantity.
            if (!batch.IsChaiLing)
            {
                uow.Orm.Update<GoodsBaseinfoEntity>().UseTenant(input)
                    .Set(x => x.StockQuantity + delta)
                    .Where(x => x.GoodCode == batch.GoodCode)
                    .ExecuteAffrows();
            }
            else
            {
                uow.Orm.Update<GoodsBaseinfoEntity>().UseTenant(input)
                    .Set(x => x.ChaiLingStockQuantity + delta)
                    .Where(x => x.GoodCode == batch.GoodCode)
                    .ExecuteAffrows();
            }
        }

    }
}
