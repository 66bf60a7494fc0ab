/*
 * Provides the shared data-access base for the ERP's data-access classes. The non-generic BaseDal
 * reads through a static FreeSql instance from OrmDb, while its cross-document helpers write
 * through the caller's unit of work. It covers four jobs: stamping tenant and creator fields on
 * new entities, building order numbers from a process-wide counter, reading JSON settings with a
 * built-in fallback, and keeping purchase, takeover and buy-in documents linked or blocking audit
 * changes. The generic BaseDal<TEntity> adds thin async CRUD wrappers over an injected repository
 * and hides the static Orm with that repository's instance.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    public class BaseDal
    {
        /// <summary>
        /// Shared by every instance and every subclass in the process, so order numbers from all
        /// data-access objects draw from one counter.
        /// </summary>
        private static int OrderNoSequence;

        /// <summary>
        /// Code inside BaseDal always uses this static instance. Code in BaseDal&lt;TEntity&gt; and
        /// its subclasses instead resolves Orm to Repo.Orm.
        /// </summary>
        protected static IFreeSql Orm => OrmDb.Instance.Fsql;


        /// <summary>
        /// Duck-types the new entity by interface. Only entities implementing ITenant or ICreator
        /// are stamped, and any other T comes back with default values. CreationTime is local
        /// server time.
        /// </summary>
        protected virtual T Create<T>(BaseParam input) where T : class, new()
        {
            var entity = new T();

            if (entity is ITenant tnt)
            {
                tnt.TenantId = input.TenantId;
            }
            if (entity is ICreator creator)
            {
                creator.CreatorId = input.CreatorId;
                creator.CreatorName = input.CreatorName;
                creator.CreationTime = DateTime.Now;

                creator.LastModifierId = input.LastModifierId;
            }
            return entity;
        }
        /// <summary>
        /// Builds the number as prefix, trimmed PosId (if any), the yyyyMMddHHmmss local time, then
        /// a four-digit serial. Types without a fixed prefix fall back to their enum member name.
        /// </summary>
        public string CreateOrderNo(CreateOrdernoParam input)
        {
            var orderType = input?.OrderType;
            string prefix = "";
            if (OrderType.Purchase == orderType) prefix = "CG";
            else if (OrderType.Takeover == orderType) prefix = "SH";
            else if (OrderType.Buyin == orderType) prefix = "RK";
            else if (OrderType.Allin == orderType) prefix = "TC";
            else if (OrderType.Saleout == orderType) prefix = "XS";
            else if (OrderType.Rtnin == orderType) prefix = "TR";
            else if (OrderType.Transfer == orderType) prefix = "XH";
            else if (OrderType.Distout == orderType) prefix = "FH";
            else if (OrderType.ST0013 == orderType) prefix = "CX";
            else if (OrderType.ST0014 == orderType) prefix = "YH";
            else if (OrderType.Inventory == orderType) prefix = "PD";
            else if (OrderType.AdjustCost == orderType) prefix = "QH";
            else if (OrderType.TradeJiagonghetong == orderType) prefix = "TJD";
            else if (OrderType.TradeChenghuolv == orderType) prefix = "CHL";
            else prefix = Enum.GetName(typeof(OrderType), orderType);

            // Masking with int.MaxValue clears the sign bit after the counter wraps, so the modulo
            // below never sees a negative number.
            var seq = Interlocked.Increment(ref OrderNoSequence) & int.MaxValue;
            // Maps the counter into 1000..9999. For example, seq 1 gives 1001, seq 8999 gives
            // 9999, seq 9000 gives 1000 and seq 9001 gives 1001 again.
            var serial = seq % 9000 + 1000;
            var posPrefix = string.IsNullOrWhiteSpace(input?.PosId) ? "" : input.PosId.Trim();
            return prefix + posPrefix + DateTime.Now.ToString("yyyyMMddHHmmss") + serial;
        }
        /// <summary>
        /// A tenant's stored row wins. If none matches the code (and the PosId when one is given),
        /// the built-in definition's JSON is used instead. If neither exists, default(T) is
        /// returned.
        /// </summary>
        protected virtual T GetSetting<T>(BaseParam input, string Code, string PosId = "")
        {
            var param = Orm.Select<DataParamEntity>()
                .UseTenant(input)
                .Where(it => it.Code == Code)
            .WhereIf(!string.IsNullOrWhiteSpace(PosId), it => it.PosId == PosId)
            .ToOne<DataParamDto>();

            // ToOne returns null when no row matches, which is what triggers the fallback.
            if (param == null)
            {
                var entity = DbConstDefinitionDataParam.AllDataParams.FirstOrDefault(it => it.Code == Code);
                if (entity != null && entity.Value != null)
                    return JsonConvert.DeserializeObject<T>(entity.Value);
                else
                    return default(T);

            }
            else
            {
                return JsonConvert.DeserializeObject<T>(param.Value);
            }
        }

        /// <summary>
        /// Maintains back-links from upstream documents to the document being saved. It runs
        /// through the caller's unit of work, so the updates commit or roll back with it. Order
        /// types other than Takeover and Buyin leave everything unchanged.
        /// </summary>
        public void SetSourceBillOrderNo<T>(IRepositoryUnitOfWork uow, BaseParam input, T entity) where T : BaseTradeMainWithAuditEntity
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (entity.OrderType == OrderType.Takeover)
            {
                // If the runtime type does not match the declared OrderType, the method returns
                // without updating anything.
                if (!(entity is TradeTakeoverMainEntity takeover)) return;

                if (!string.IsNullOrWhiteSpace(takeover.PurchaseOrderNo))
                {
                    uow.Orm.Update<TradePurchaseMainEntity>().UseTenant(input)
                        .Set(it => it.TakeoverOrderNo, entity.OrderNo)
                        .Set(it => it.ExtractSourceOrder, entity.OrderNo)   // 采购订单「来源单据」= 对应收货单号
                        .Where(it => it.OrderNo == takeover.PurchaseOrderNo)
                        .ExecuteAffrows();
                }
                else
                {
                    // When the takeover no longer names a purchase order, any purchase order still
                    // pointing at this takeover is unlinked. A cleared reference therefore does
                    // not leave a stale link behind.
                    uow.Orm.Update<TradePurchaseMainEntity>().UseTenant(input)
                        .Set(it => it.TakeoverOrderNo, "")
                        .Set(it => it.ExtractSourceOrder, "")
                        .Where(it => it.TakeoverOrderNo == takeover.OrderNo)
                        .ExecuteAffrows();
                }
            }
            else if (entity.OrderType == OrderType.Buyin)
            {
                if (!(entity is TradeBuyinMainEntity order)) return;

                if (!string.IsNullOrWhiteSpace(order.TakeoverOrderNo))
                {
                    uow.Orm.Update<TradeTakeoverMainEntity>().UseTenant(input)
                        .Set(it => it.BuyinOrderNo, entity.OrderNo)
                        .Set(it => it.ExtractSourceOrder, entity.OrderNo)   // 收货单「来源单据」= 对应入库单号
                        .Where(it => it.OrderNo == order.TakeoverOrderNo)
                        .ExecuteAffrows();
                }
                else
                {
                	// Same unlink pattern for the takeover side: takeovers still pointing at this
                	// buy-in are cleared.
                	uow.Orm.Update<TradeTakeoverMainEntity>().UseTenant(input)
                        .Set(it => it.BuyinOrderNo, "")
                        .Set(it => it.ExtractSourceOrder, "")
                        .Where(it => it.BuyinOrderNo == order.OrderNo)
                        .ExecuteAffrows();
                }
                    

                // Each buy-in links to both its takeover and its purchase order, so the two
                // updates are independent. Running one does not skip the other.
                if (!string.IsNullOrWhiteSpace(order.PurchaseOrderNo))
                {
                    
                    uow.Orm.Update<TradePurchaseMainEntity>().UseTenant(input)
                        .Set(it => it.BuyinOrderNo, entity.OrderNo)
                        .Set(it => it.ExtractSourceOrder, entity.OrderNo)   // 采购订单「来源单据」= 对应入库单号
                        .Where(it => it.OrderNo == order.PurchaseOrderNo)
                        .ExecuteAffrows();
                }
                else
                {
                    uow.Orm.Update<TradePurchaseMainEntity>().UseTenant(input)
                        .Set(it => it.BuyinOrderNo, "")
                        .Set(it => it.ExtractSourceOrder, "")
                        .Where(it => it.BuyinOrderNo == order.OrderNo)
                        .ExecuteAffrows();
                }
            }
        }

        /// <summary>
        /// 反审核前的关联单据门禁。
        /// 规则（严格禁止）：关联的入库单 / 收货单 / 退货单任何一方已审核，则本方不允许反审核。
        /// 要处理这种情况请走正向的红冲单/退货单流程。
        /// </summary>
        /// <param name="takeoverOrderNo">关联的收货单号，可能为空</param>
        /// <param name="buyinOrderNo">关联的入库单号，可能为空</param>
        /// <param name="rtnoutOrderNo">关联的退货单号，可能为空</param>
        /// <exception cref="InvalidOperationException">任一方已审核时抛出</exception>
        public void EnsureCanRevokeAudit(IRepositoryUnitOfWork uow, BaseParam input, string takeoverOrderNo, string buyinOrderNo, string rtnoutOrderNo)
        {
            // Each non-blank document number is checked on its own, and all blockers are collected
            // before a single exception is thrown.
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (input == null) throw new ArgumentNullException(nameof(input));

            var blocked = new List<string>();

            if (!string.IsNullOrWhiteSpace(buyinOrderNo))
            {
                // Casting to nullable makes a missing row come back as null rather than the enum's
                // default value. A document that does not exist therefore does not block.
                var lowerAudit = uow.Orm.Select<TradeBuyinMainEntity>().UseTenant(input)
                    .Where(it => it.OrderNo == buyinOrderNo)
                    .ToOne(it => (AuditStatus?)it.AuditStatus);
                if (lowerAudit.HasValue && lowerAudit.Value == AuditStatus.Y)
                    blocked.Add($"入库单【{buyinOrderNo}】");
            }

            if (!string.IsNullOrWhiteSpace(takeoverOrderNo))
            {
                var upperAudit = uow.Orm.Select<TradeTakeoverMainEntity>().UseTenant(input)
                    .Where(it => it.OrderNo == takeoverOrderNo)
                    .ToOne(it => (AuditStatus?)it.AuditStatus);
                if (upperAudit.HasValue && upperAudit.Value == AuditStatus.Y)
                    blocked.Add($"收货单【{takeoverOrderNo}】");
            }

            if (!string.IsNullOrWhiteSpace(rtnoutOrderNo))
            {
                var upperAudit = uow.Orm.Select<TradeRtnoutMainEntity>().UseTenant(input)
                    .Where(it => it.OrderNo == rtnoutOrderNo)
                    .ToOne(it => (AuditStatus?)it.AuditStatus);
                if (upperAudit.HasValue && upperAudit.Value == AuditStatus.Y)
                    blocked.Add($"退货单【{rtnoutOrderNo}】");
            }

            if (blocked.Count > 0)
                throw new InvalidOperationException($"无法操作：下游 {string.Join(" / ", blocked)} 已审核完成。已审核的库存变更不允许反审核/删除上游单据，请通过红冲单/退货单等正向单据补救。");
        }

        /// <summary>
        /// 订单/订货审核前的商品启用校验。商品状态由用户在商品资料中维护：<br/>
        /// State=-1 不再使用 / 0 新商品(未启用) / 1 使用中 / 2 禁止使用。<br/>
        /// 只有「使用中」才可参与订单/订货审核；商品编码不存在也判不通过。
        /// </summary>
        public void EnsureGoodsUsableForTrade(IRepositoryUnitOfWork uow, BaseParam input, IEnumerable<string> goodCodes, string orderDesc)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (input == null) throw new ArgumentNullException(nameof(input));

            // Normalises the input: null becomes empty, blank codes are dropped and duplicates
            // removed. For example, ["A","A"," ","B"] becomes ["A","B"].
            var codes = (goodCodes ?? Enumerable.Empty<string>()).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList();
            // With no usable codes, the method returns before any query runs.
            if (codes.Count == 0) return;

            var goods = uow.Orm.Select<GoodsBaseinfoEntity>().UseTenant(input)
                .Where(x => codes.Contains(x.GoodCode))
                .ToList(x => new { x.GoodCode, x.GoodName, x.State });
            // GroupBy with First tolerates duplicate GoodCode rows in the table, where
            // ToDictionary alone would throw.
            var goodMap = goods.GroupBy(x => x.GoodCode).ToDictionary(g => g.Key, g => g.First());

            var invalid = new List<string>();
            // For example, if A has State New and B has no row, both are reported and the message
            // counts 2.
            foreach (var code in codes)
            {
                if (!goodMap.TryGetValue(code, out var g)) { invalid.Add($"【{code}】商品编码不存在"); continue; }
                if (g.State != GoodsStatus.Normal) invalid.Add($"【{code} {g.GoodName}】状态为「{GetGoodsStatusText(g.State)}」");
            }

            if (invalid.Count > 0)
                throw new InvalidOperationException($"{orderDesc}审核失败：以下 {invalid.Count} 个商品不可购进，请先在商品资料中将其状态改为「使用中」后再审核：\r\n" + string.Join("；\r\n", invalid));
        }

        /// <summary>
        /// Provides display text for the exception message. Unlisted enum values fall back to
        /// ToString, which gives the name or the number.
        /// </summary>
        private static string GetGoodsStatusText(GoodsStatus state)
        {
            switch (state)
            {
                case GoodsStatus.NotUsing: return "不再使用";
                case GoodsStatus.New: return "新商品(未启用)";
                case GoodsStatus.Normal: return "使用中";
                case GoodsStatus.Banned: return "禁止使用";
                default: return state.ToString();
            }
        }
    }


    /// <summary>
    /// Subclasses supply a repository, and each method here delegates to it unchanged. The methods
    /// are virtual so that a subclass can add filtering or validation per entity.
    /// </summary>
    public abstract class BaseDal<TEntity> : BaseDal where TEntity : class, new()
    {
        protected readonly IRepositoryBase<TEntity> Repo;


        /// <summary>
        /// Hides the static BaseDal.Orm for code in this class and its subclasses, so their queries
        /// go through the repository's instance.
        /// </summary>
        protected IFreeSql Orm => Repo.Orm;

        protected BaseDal(IRepositoryBase<TEntity> repo)
        {
            // Fails at construction, so a later call cannot hit a null repository.
            Repo = repo ?? throw new ArgumentNullException(nameof(repo));
        }

        // ========== 查询 ==========

        public virtual Task<TEntity> GetByIdAsync(object id)
            => Repo.GetAsync(id);

        /// <summary>
        /// The predicate is passed to the repository as-is, with no tenant filter added here.
        /// </summary>
        public virtual Task<TEntity> FirstAsync(Expression<Func<TEntity, bool>> where)
            => Repo.FirstAsync(where);

        /// <summary>
        /// Passing null forwards a null predicate; how that is read is up to the repository.
        /// </summary>
        public virtual Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> where = null)
            => Repo.GetListAsync(where);

        public virtual Task<bool> AnyAsync(Expression<Func<TEntity, bool>> where)
            => Repo.AnyAsync(where);

        /// <summary>
        /// Returns long, unlike the write methods below, which return an int affected-row count.
        /// </summary>
        public virtual Task<long> CountAsync(Expression<Func<TEntity, bool>> where = null)
            => Repo.CountAsync(where);

        // ========== 写操作 ==========

        public virtual Task<int> InsertAsync(TEntity entity)
            => Repo.InsertAsync(entity);

        /// <summary>
        /// Forwards the whole list in one repository call.
        /// </summary>
        public virtual Task<int> InsertRangeAsync(List<TEntity> entities)
            => Repo.InsertRangeAsync(entities);

        /// <summary>
        /// Passes the entity as given; any change tracking is handled by the repository.
        /// </summary>
        public virtual Task<int> UpdateAsync(TEntity entity)
            => Repo.UpdateAsync(entity);

        /// <summary>
        /// Builds a set-based update from the two expressions, without loading entities first.
        /// </summary>
        public virtual Task<int> UpdateAsync(Expression<Func<TEntity, bool>> where, Expression<Func<TEntity, TEntity>> set)
            => Repo.UpdateAsync(where, set);

        /// <summary>
        /// Delete by key returns the affected-row count from the repository.
        /// </summary>
        public virtual Task<int> DeleteAsync(object id)
            => Repo.DeleteAsync(id);

        /// <summary>
        /// Delete by predicate also forwards the predicate unchanged, so any tenant restriction
        /// must be part of the expression.
        /// </summary>
        public virtual Task<int> DeleteAsync(Expression<Func<TEntity, bool>> where)
            => Repo.DeleteAsync(where);
    }
}
