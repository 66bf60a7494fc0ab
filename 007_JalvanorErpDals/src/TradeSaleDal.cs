/*
 * Validates and stores retail sale orders for a tenant. VerifySaleInfo checks the input's shape,
 * then each line's expiry, and compares line quantities to summed batch stock when the
 * SaleCanNgtvStk setting is false. CreateSaleInfo repeats only the shape checks, then writes
 * everything in one unit of work: main and line rows, the optional prescription row, scanned
 * codes, goods batch records, member settlement and the Yb report queue entry. Any exception
 * inside it rolls the whole unit back and is rethrown. The injected services are set once in the
 * constructor and shared by both paths.
 */
using Jalvanor.Erp.Dals.Repository.Member;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Mapster;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// Collaborators used while saving a sale; the constructor rejects a null for any of them,
        /// so they are never null afterwards.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        private readonly IGoodsBatchRepositoryService BatchRepo;
        private readonly IMoncodeStatusRepositoryService MoncodeStatusRepo;
        private readonly IMoncodeRepositoryService MoncodeRepoService;
        private readonly IYbReportEnqueueService YbReportEnqueue;
        private readonly IMemberRepository MemberRepo;

        public TradeSaleDal(ICurrentUser currentUser, IGoodsBatchRepositoryService batchRepo,
             IMoncodeStatusRepositoryService moncodeStatusRepo,
             IMoncodeRepositoryService moncodeRepoService
            , IYbReportEnqueueService ybReportEnqueue
            , IMemberRepository memberRepo
            )
        {
            this.CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            BatchRepo = batchRepo ?? throw new ArgumentNullException(nameof(batchRepo));
            MoncodeStatusRepo = moncodeStatusRepo ??
                throw new ArgumentNullException(nameof(moncodeStatusRepo));
            MoncodeRepoService = moncodeRepoService ??
                throw new ArgumentNullException(nameof(moncodeRepoService));
            YbReportEnqueue = ybReportEnqueue ?? throw new ArgumentNullException(nameof(ybReportEnqueue));
            MemberRepo = memberRepo ?? throw new ArgumentNullException(nameof(memberRepo));
        }


        /// <summary>
        /// 校验销售明细数据的有效性
        /// </summary>
        public bool VerifySaleInfo(CreateSaleinfoParam input)
        {
            // Failures throw a plain Exception rather than returning false, so the method only
            // ever returns true.
            if (input?.SaleInfo == null)
            {
                throw new Exception("CreateSaleInfo：无效的输入参数");
            }
            if (input.SaleInfo.Main == null)
            {
                throw new Exception("Main：无效的主单信息");
            }
            if (input.SaleInfo.Details == null || input.SaleInfo.Details.Count == 0)
            {
                throw new Exception("Details：无效销售明细信息");
            }

            var main = input.SaleInfo.Main;
            var details = input.SaleInfo.Details;
            // The setting's value decides whether the stock check below runs: false means a sale
            // may not exceed stock.
            var isAllowSale = GetSetting<bool>(input, DbConstDefinitionDataParamCode.SaleCanNgtvStk);

            //校验有效期
            foreach (var item in details)
            {
                // A default UsefulDate (DateTime.MinValue) means no expiry and is skipped; any set
                // date earlier than now fails the whole order on the first such line.
                if (item.UsefulDate > DateTime.MinValue && item.UsefulDate < DateTime.Now)
                {
                    // The message's label comes from IsAllowChaiLing, while the stock query
                    // matches on IsChaiLing.
                    var msg = item.IsAllowChaiLing ? "拆零" : "非拆零";
                    throw new Exception($"商品已超出有效期！\r\n商品信息：[{item.GoodCode}]" +
                                                        $"{item.GoodName}({msg})，销售数量:{item.Quantity}");
                }
            }

            //如果不允许销售负库存的
            if (isAllowSale == false)
            {
                //校验库存数量
                foreach (var item in details)
                {
                    //库存表里的数据
                    var queryBatch = Orm.Select<GoodsBatchEntity>()
                        .UseTenant(input)
                        .Where(it => it.GoodCode == item.GoodCode
                                    && it.BatchNo == item.BatchNo
                                    && it.IsChaiLing == item.IsChaiLing)
                        .ToList();
                    //销售的库存总数
                    var stockQuantity = queryBatch.Sum(it => it.StockQuantity);

                    // Stock is summed over every batch row with the same goods code, batch number
                    // and IsChaiLing; rows of 2 and 3 give 5, so a line of 6 throws. Each line is
                    // compared to that total on its own, so two lines of 4 from the same batch
                    // both pass against 5.
                    if (stockQuantity < item.Quantity)
                    {
                        var msg = item.IsAllowChaiLing ? "拆零" : "非拆零";
                        throw new Exception($"库存中的商品数量不足！\r\n商品信息：[{item.GoodCode}]" +
                                                        $"{item.GoodName}({msg})，" +
                                                        $"销售数量:{item.Quantity},库存数量:{stockQuantity}");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 创建商品的销售明细数据并更新库存表
        /// </summary>
        public SaleInfoDto CreateSaleInfo(CreateSaleinfoParam input)
        {
            // The same shape checks as VerifySaleInfo; expiry and stock are not checked in this
            // method's own body.
            if (input?.SaleInfo == null)
            {
                throw new Exception("CreateSaleInfo：无效的输入参数");
            }
            if (input.SaleInfo.Main == null)
            {
                throw new Exception("Main：无效的主单信息");
            }
            if (input.SaleInfo.Details == null || input.SaleInfo.Details.Count == 0)
            {
                throw new Exception("Details：无效销售明细信息");
            }

            var main = input.SaleInfo.Main;
            var details = input.SaleInfo.Details;
            // Captured into locals so the query lambdas below compare against plain values.
            var orderNo = main.OrderNo;
            var mainId = main.Id;

            // Every write below goes through this unit of work, so none of them is kept unless
            // Commit is reached.
            using (var unitOfWork = FreeSqlDbContextExtensions.CreateUnitOfWork(Orm))
            {
                try
                {
                    //判断是否已经存在相同的单号记录
                    if (Orm.Select<TradeSaleMainEntity>()
                                    .UseTenant(input)
                                    .Any(it => it.OrderNo == orderNo))
                    {
                        throw new Exception("订单编号已存在," + orderNo + "！");
                    }

                    //先删除已有的
                    unitOfWork.Orm.Delete<TradeSaleMainEntity>().UseTenant(input)
                            .Where(it => it.Id == mainId).ExecuteAffrows();
                    unitOfWork.Orm.Delete<TradeSaleListEntity>().UseTenant(input)
                            .Where(it => it.OrderNo == orderNo).ExecuteAffrows();

                    //转化为实体
                    var mainEn = MapToMainEntity(main);
                    // Line entities get their Price from the DTO first; it is overwritten just
                    // below when a Moling amount is set.
                    var listEnlist = details.Select(MapToListEntity).ToList();
                    foreach (var item in listEnlist)
                    {
                        // Price becomes (TotalAmt - MolingAmt) / Quantity rounded to 4 places:
                        // TotalAmt 10.00, MolingAmt 0.10, Quantity 3 gives 9.90 / 3 = 3.3000. The
                        // Quantity check keeps a zero line from dividing by zero.
                        if (item.MolingAmt != 0 && item.Quantity != 0)
                        {
                            item.Price = Math.Round((item.TotalAmt - item.MolingAmt) / item.Quantity, 4);
                        }
                    }

                    //计算提成金额
                    CalcSaleCommission(input, mainEn, listEnlist);

                    //插入
                    unitOfWork.Orm.Insert(mainEn).ExecuteAffrows();
                    // Main row is inserted before its lines; both use the mapped Ids from the
                    // DTOs.
                    unitOfWork.Orm.Insert(listEnlist).ExecuteAffrows();

                    //销售的处方单信息
                    if (input.SaleInfo.RcpInfo != null)
                    {
                        //先删除
                        unitOfWork.Orm.Delete<TradeRcpforsaleEntity>().UseTenant(input)
                                   .Where(it => it.SaleOrderNo == orderNo).ExecuteAffrows();
                        //再插入
                        unitOfWork.Orm.Insert(input.SaleInfo.RcpInfo.Adapt<TradeRcpforsaleEntity>()).ExecuteAffrows();
                    }

                    //保存销售扫的电子监管码
                    SaveSaleMoncodes(unitOfWork, input, mainEn, details);

                    #region 去库存表更新库存

                    // One batch record per sale line, passed the main entity, OrderType.Sale and
                    // AuditStatus.Audited, inside the same unit of work.
                    foreach (var enItem in listEnlist)
                    {
                        BatchRepo.CreateGoodsBatchRecord<TradeSaleMainEntity, TradeSaleListEntity>(unitOfWork, input,
                            mainEn, enItem, OrderType.Sale, AuditStatus.Audited);
                    }

                    #endregion 去库存表更新库存

                    //会员结算
                    SettleMemberForSale(unitOfWork, input, mainEn);

                    //医保上报入队
                    YbReportEnqueue.EnqueueIfNeeded(unitOfWork, mainEn.TenantId, mainEn.OrderNo, OrderType.Sale, null);

                    unitOfWork.Commit();
                    // The flag is set only after a successful commit; on failure it keeps whatever
                    // value it had.
                    input.SaleInfo.IsSuccessed = true;
                }
                catch (Exception ex)
                {
                    // Undoes every write made through the unit of work before the exception leaves
                    // the method.
                    unitOfWork.Rollback();
                    throw ex;
                }
            }
            // Returns the caller's own SaleInfo object, now carrying any code Ids and fields
            // filled in while saving, not rows read back from the database.
            return input.SaleInfo;
        }

        /// <summary>
        /// Saves the codes scanned on each sale line as approved sale codes of this order,
        /// replacing any stored for it; returns look them up by order, goods and batch (see
        /// SaveReturnMoncodes).
        /// </summary>
        private void SaveSaleMoncodes(FreeSql.IUnitOfWork uow, CreateSaleinfoParam input, TradeSaleMainEntity main, List<SaleListDto> details)
        {
            var monCodes = new List<TradeMoncodeEntity>();
            foreach (var detail in details)
            {
                // Lines without a code list, or null lines, add nothing.
                if (detail?.MonCodeList == null) continue;
                foreach (var item in detail.MonCodeList)
                {
                    // Blank or null code entries are skipped instead of being saved empty.
                    if (item == null || string.IsNullOrEmpty(item.MonCode)) continue;
                    // The code objects are modified in place, so new Ids and the order fields set
                    // below are visible to the caller afterwards.
                    if (item.Id == Guid.Empty) item.Id = Guid.NewGuid();
                    item.TenantId = input.TenantId;
                    item.OrderNo = main.OrderNo;
                    item.OrderType = OrderType.Sale;
                    item.OrderTime = main.OrderTime;
                    // The code links to its sale line by the line Id in string form.
                    item.ListId = detail.Id.ToString();
                    // Goods code, batch number and IsChaiLing are copied from the line so the code
                    // can be found later without joining to the line row.
                    item.GoodCode = detail.GoodCode;
                    item.BatchNo = detail.BatchNo;
                    item.IsChaiLing = detail.IsChaiLing;
                    monCodes.Add(item);
                }
            }
            // With no usable codes, Save is never called, so this method touches no stored codes
            // of the order.
            if (monCodes.Count == 0) return;
            // Options save the codes under this order as a sale, stamped with the order time and
            // forced to Approved status, with DeleteMode ByOrderAndType and WriteMap false.
            MoncodeRepoService.Save(uow, monCodes, new MoncodeSaveOptions
            {
                TenantId = input.TenantId,
                OrderNo = main.OrderNo,
                OrderType = OrderType.Sale,
                OperationTime = main.OrderTime,
                DeleteMode = MoncodeDeleteMode.ByOrderAndType,
                WriteMap = false,
                ForceAuditStatus = AuditStatus.Approved,
                SyncStatus = true,
            });
        }


        /// <summary>
        /// Copies the DTO field by field; a DTO field not listed here is not stored on the main
        /// row.
        /// </summary>
        private static TradeSaleMainEntity MapToMainEntity(SaleMainDto m) => new TradeSaleMainEntity
        {
            Id = m.Id,
            TenantId = m.TenantId,
            IsDeleted = m.IsDeleted,
            CreatorId = m.CreatorId,
            CreatorName = m.CreatorName,
            CreationTime = m.CreationTime,
            LastModifierId = m.LastModifierId,
            OrderType = m.OrderType,
            OrderNo = m.OrderNo,
            OrderTime = m.OrderTime,
            SupplierId = m.SupplierId,
            TotalSaleAmt = m.TotalSaleAmt,
            DiscountAmt = m.DiscountAmt,
            TotalDiscountAmt = m.TotalDiscountAmt,
            TotalDueAmt = m.TotalDueAmt,
            TotalAmt = m.TotalAmt,
            MolingAmt = m.MolingAmt,
            OrderDiscountRate = m.OrderDiscountRate,
            OrderDiscountAmt = m.OrderDiscountAmt,
            TotalCostAmt = m.TotalCostAmt,
            GrossProfit = m.GrossProfit,
            CommissionAmt = m.CommissionAmt,
            CashPayAmt = m.CashPayAmt,
            ChangeAmt = m.ChangeAmt,
            ElecPayAmt = m.ElecPayAmt,
            ElecTransactionNo = m.ElecTransactionNo,
            MemberCardPayAmt = m.MemberCardPayAmt,
            MemberNo = m.MemberNo,
            MemberPointsDeductAmt = m.MemberPointsDeductAmt,
            MemberPointsAddAmt = m.MemberPointsAddAmt,
            YbPayAmt = m.YbPayAmt,
            YbPerPayAmt = m.YbPerPayAmt,
            IsYbSettlement = m.IsYbSettlement,
            MsgID = m.MsgID,
            YbPsnNo = m.YbPsnNo,
            YbSetlId = m.YbSetlId,
            YbMdtrtId = m.YbMdtrtId,
            YbProofState = m.YbProofState,
            PromotionId = m.PromotionId,
            CashierId = m.CashierId,
            PromoterId = m.PromoterId,
            IsReturned = m.IsReturned,
            ReturnOrderNo = m.ReturnOrderNo,
            RxNo = m.RxNo,
            CustomerName = m.CustomerName,
            CustomerMobile = m.CustomerMobile,
            CustomerIdCard = m.CustomerIdCard,
            PosCode = m.PosCode,
            Remark = m.Remark,
            SaleType = m.SaleType,
            PayType = m.PayType
        };

        /// <summary>
        /// Copies each line DTO field by field; Price is taken as sent and may be replaced in
        /// CreateSaleInfo when MolingAmt is non-zero.
        /// </summary>
        private static TradeSaleListEntity MapToListEntity(SaleListDto d) => new TradeSaleListEntity
        {
            Id = d.Id,
            TenantId = d.TenantId,
            IsDeleted = d.IsDeleted,
            CreatorId = d.CreatorId,
            CreatorName = d.CreatorName,
            CreationTime = d.CreationTime,
            LastModifierId = d.LastModifierId,
            OrderNo = d.OrderNo,
            GoodCode = d.GoodCode,
            BatchNo = d.BatchNo,
            IsChaiLing = d.IsChaiLing,
            TradingUnit = d.TradingUnit,
            Quantity = d.Quantity,
            CostPrice = d.CostPrice,
            MftDate = d.MftDate,
            UsefulDate = d.UsefulDate,
            MftDateEx = d.MftDateEx,
            UsefulDateEx = d.UsefulDateEx,
            SupplierId = d.SupplierId,
            Index = d.Index,
            SalePrice = d.SalePrice,
            TotalSaleAmt = d.TotalSaleAmt,
            UITempPrice = d.UITempPrice,
            Price = d.Price,
            TotalAmt = d.TotalAmt,
            TotalDiscountAmt = d.TotalDiscountAmt,
            PromotionId = d.PromotionId,
            PromotionDiscount = d.PromotionDiscount,
            PromotionDiscountAmt = d.PromotionDiscountAmt,
            OrderDiscountRate = d.OrderDiscountRate,
            OrderDiscountAmt = d.OrderDiscountAmt,
            MolingAmt = d.MolingAmt,
            TotalCostAmt = d.TotalCostAmt,
            GrossProfit = d.GrossProfit,
            CommissionAmt = d.CommissionAmt,
            Remark = d.Remark
        };
    }
}
