/*
 * Groups three inbound trade flows behind one class, each a pass-through to its own Dal. Purchase
 * orders go to TradePurchaseDal, takeover orders to TradeTakeoverDal and buy-in orders to
 * TradeBuyinDal. Each flow offers saving, auditing and paged queries for headers, details and
 * search info. Purchase and takeover flows also look up details by order numbers, and the takeover
 * flow adds a re-audit step. Buy-in save and audit exist twice: synchronous wrappers that block on
 * the Dal's async method, and Task-returning versions that hand back the Dal's task directly.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Newtonsoft.Json;
namespace Jalvanor.Erp.Blls

{
    /// <summary>
    /// Holds only the three Dals, set once in the constructor, so there is no state shared between
    /// calls in this layer.
    /// </summary>
    public class TradeBuyinBll
    {
        /// <summary>
        /// Buy-in orders; only its async methods are called for save and audit, with the
        /// synchronous public methods blocking on them.
        /// </summary>
        private readonly TradeBuyinDal Buyindal;
        /// <summary>
        /// Target of every purchase-order method: save, header and detail lists, lookup by order
        /// numbers, audit and search info.
        /// </summary>
        private readonly TradePurchaseDal Purchasedal;
        /// <summary>
        /// Target of every takeover-order method, including both AuditTakeover and ReAuditTakeover,
        /// which take the same AuditTakeoverParam.
        /// </summary>
        private readonly TradeTakeoverDal Takeoverdal;
        /// <summary>
        /// Each Dal is null-checked separately, so the ArgumentNullException names the exact
        /// missing parameter, e.g. "purchaseDal".
        /// </summary>
        public TradeBuyinBll(TradeBuyinDal buyinDal, TradePurchaseDal purchaseDal, TradeTakeoverDal takeoverDal)
        {
            // The checks run in parameter order: if buyinDal and takeoverDal are both null, the
            // exception reports buyinDal.
            Buyindal = buyinDal ?? throw new ArgumentNullException(nameof(buyinDal));
            Purchasedal = purchaseDal ?? throw new ArgumentNullException(nameof(purchaseDal));
            Takeoverdal = takeoverDal ?? throw new ArgumentNullException(nameof(takeoverDal));
        }

        /// <summary>
        /// 保存采购订单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PurchaseInfoDto SavePurchaseOrder(CreatePurchaseParam input)
            => Purchasedal.SavePurchaseOrder(input);

        /// <summary>
        /// 获取采购订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<PurchaseMainDto> GetPurchaseMainList(GetPurchaseMainParam input)
            => Purchasedal.GetPurchaseMainList(input);

        /// <summary>
        /// 获取采购单明细列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<PurchaseListDto> GetPurchaseDetailList(GetPurchaseListParam input)
            => Purchasedal.GetPurchaseDetailList(input);

        /// <summary>
        /// 由采购单号查询对应的采购订单明细列表
        /// </summary>
        /// <returns></returns>
        public PageList<PurchaseListDto> GetPurchaseDetailListByOrderNos(GetPurchaseListParam input)
            => Purchasedal.GetPurchaseDetailListByOrderNos(input);

        /// <summary>
        /// 采购单审核
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PurchaseMainDto AuditPurchase(BaseAuditParam<PurchaseMainDto> input)
            => Purchasedal.AuditPurchase(input);

        /// <summary>
        /// 获取采购信息列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<PurchaseSearchInfoDto> GetPurchaseInfoList(GetPurchaseMainParam input)
            => Purchasedal.GetPurchaseInfoList(input);

        /// <summary>
        /// 保存退货订单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public TakeoverInfoDto SaveTakeoverOrder(CreateTakeoverParam input)
            => Takeoverdal.SaveTakeoverOrder(input);

        /// <summary>
        /// 退货单审核
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public TakeoverMainDto AuditTakeover(AuditTakeoverParam input)
            => Takeoverdal.AuditTakeover(input);

        /// <summary>
        /// 退货单复审
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public TakeoverMainDto ReAuditTakeover(AuditTakeoverParam input)
            => Takeoverdal.ReAuditTakeover(input);

        /// <summary>
        /// 获取退货订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<TakeoverMainDto> GetTakeoverMainList(GetTakeoverMainParam input)
            => Takeoverdal.GetTakeoverMainList(input);

        /// <summary>
        /// 获取退货明细列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<TakeoverListDto> GetTakeoverDetailList(GetTakeoverDetailListParam input)
            => Takeoverdal.GetTakeoverDetailList(input);

        /// <summary>
        /// 由退货单单号查询对应的退货订单明细列表
        /// </summary>
        /// <returns></returns>
        public PageList<TakeoverListDto> GetTakeoverDetailListByOrderNos(GetTakeoverDetailListParam input)
            => Takeoverdal.GetTakeoverDetailListByOrderNos(input);

        /// <summary>
        /// 获取退货信息列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<TakeoverSearchInfoDto> GetTakeoverInfoList(GetTakeoverMainParam input)
            => Takeoverdal.GetTakeoverInfoList(input);

        /// <summary>
        /// 保存进货订单
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public BuyinInfoDto SaveBuyinOrder(CreateBuyinParam input)
            => Buyindal.SaveBuyinOrderAsync(input).GetAwaiter().GetResult();

        /// <summary>
        /// The synchronous SaveBuyinOrder blocks on this same Dal call with
        /// GetAwaiter().GetResult(), which rethrows the original exception rather than an
        /// AggregateException but ties up the calling thread and can deadlock under a
        /// single-threaded synchronization context; async callers should use this version, which
        /// returns the Dal's task without awaiting it.
        /// </summary>
        public Task<BuyinInfoDto> SaveBuyinOrderAsync(CreateBuyinParam input)
            => Buyindal.SaveBuyinOrderAsync(input);

        /// <summary>
        /// 进货单审核
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public BuyinInfoDto AuditBuyinOrder(AuditBuyinParam input)
            => Buyindal.AuditBuyinOrderAsync(input).GetAwaiter().GetResult();

        /// <summary>
        /// Task counterpart of AuditBuyinOrder, with the same trade-off as the save pair: this one
        /// does not block, the synchronous one does.
        /// </summary>
        public Task<BuyinInfoDto> AuditBuyinOrderAsync(AuditBuyinParam input)
            => Buyindal.AuditBuyinOrderAsync(input);

        /// <summary>
        /// 获取进货订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<BuyinMainDto> GetBuyinMainList(GetBuyinMainListParam input)
            => Buyindal.GetBuyinMainList(input);

        /// <summary>
        /// 获取进货明细列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<BuyinListDto> GetBuyinDetailList(GetBuyinDetailListParam input)
            => Buyindal.GetBuyinDetailList(input);

        /// <summary>
        /// Takes the same GetBuyinMainListParam as GetBuyinMainList but returns BuyinSearchInfoDto
        /// rows instead of headers; what differs between the two is decided by the Dal's query.
        /// </summary>
        public PageList<BuyinSearchInfoDto> GetBuyinInfoList(GetBuyinMainListParam input)
            => Buyindal.GetBuyinInfoList(input);
    }
}
