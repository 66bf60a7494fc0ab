/*
 * Saves, audits, deletes and queries destroy orders. Each order is a main row, its detail lines
 * and per-line code rows, all keyed by tenant and order number. Saving validates the input, then
 * either creates the order (after clearing leftover rows by Id and number) or updates the main
 * fields and replaces every line and code. Lines are built before codes because codes link to the
 * detail Id assigned while building. Auditing follows a save and, for 已审核, writes a batch record
 * per line and updates code status. Audited orders refuse change and deletion, and the queries
 * page main or detail rows and combine them for a single order.
 */
using FreeSql;
using Mapster;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    public class TradeStockDestroyDal : BaseDal<TradeStockDestroyMainEntity>
    {
        /// <summary>
        /// Detail lines and code rows have their own repositories, while main rows go through the
        /// base class.
        /// </summary>
        private readonly IRepositoryBase<TradeStockDestroyListEntity> ListRepo;
        private readonly IRepositoryBase<TradeMoncodeEntity> MoncodeRepo;
        /// <summary>
        /// Supplies the FreeSql unit of work that the main-row update, the code saves and all audit
        /// steps use.
        /// </summary>
        private readonly IJalvanorUnitOfWork Uow;
        private readonly IGoodsBatchRepositoryService BatchRepo;
        private readonly IAuditLogRepository AuditRepo;
        private readonly IMoncodeStatusRepositoryService MoncodeStatusRepo;
        private readonly IMoncodeRepositoryService MoncodeRepoService;

        public TradeStockDestroyDal(
            IRepositoryBase<TradeStockDestroyMainEntity> repo,
            IRepositoryBase<TradeStockDestroyListEntity> listRepo,
            IRepositoryBase<TradeMoncodeEntity> moncodeRepo,
            IJalvanorUnitOfWork uow,
            IGoodsBatchRepositoryService batchRepo,
            IAuditLogRepository auditRepo,
            IMoncodeStatusRepositoryService moncodeStatusRepo,
            IMoncodeRepositoryService moncodeRepoService) : base(repo)
        {
            // Every injected dependency except repo, which goes straight to the base, is checked
            // here, so a missing one fails at construction rather than partway through a save.
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
            MoncodeRepo = moncodeRepo ?? throw new ArgumentNullException(nameof(moncodeRepo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            BatchRepo = batchRepo ?? throw new ArgumentNullException(nameof(batchRepo));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
            MoncodeStatusRepo = moncodeStatusRepo ?? throw new ArgumentNullException(nameof(moncodeStatusRepo));
            MoncodeRepoService = moncodeRepoService ?? throw new ArgumentNullException(nameof(moncodeRepoService));
        }

        /// <summary>保存销毁单（新建 / 修改）</summary>
        [Jalvanor.Erp.Dals.Repository.Transaction]
        public virtual async Task<StockDestroyInfoDto> SaveStockDestroyOrderAsync(CreateStockDestroyParam input)
        {
            // After this check Info, Main and Details are non-null for the rest of the save,
            // though Details may still be an empty list.
            VerifyParam(input);

            var tenantId = input.TenantId;
            var orderNo = input.Info.Main.OrderNo;
            // Whether the tenant already stores this order number picks the path: a new number
            // creates and a stored one updates, so saving the same number twice creates first and
            // updates second.
            var exist = await this.AnyAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            if (!exist)
            {
                await this.CreateOrderAsync(input);
            }
            else
            {
                await this.UpdateOrderAsync(input);
            }

            // The input is returned rather than reloaded, and the new detail and code Guids
            // assigned during the save are carried back in it.
            return input.Info;
        }

        /// <summary>保存并按需审核</summary>
        [Jalvanor.Erp.Dals.Repository.Transaction]
        public virtual async Task<StockDestroyInfoDto> SaveAndAuditStockDestroyAsync(
            CreateStockDestroyParam input, AuditStatus auditStatus)
        {
            // AuditOrder runs right after the save on the same input, so it sees the detail Ids
            // that the save wrote into the DTOs.
            await this.SaveStockDestroyOrderAsync(input);
            this.AuditOrder(input, auditStatus);
            return input.Info;
        }

        /// <summary>删除（主单 + 明细 + 码表）</summary>
        [Jalvanor.Erp.Dals.Repository.Transaction]
        public virtual async Task<bool> DeleteStockDestroyOrderAsync(string tenantId, string orderNo)
        {
            var main = await this.FirstAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            if (main == null) throw new Exception("销毁单不存在");
            // The audited check comes before any delete, so a refused call leaves all rows of the
            // order in place.
            if (main.AuditStatus == AuditStatus.已审核)
                throw new Exception("已审核的销毁单不允许删除（库存变更已生效，业务规则禁止反审核）");

            // Codes are limited to the 销毁 order type, so code rows of other order types that share
            // this number survive, and lines and the main row go next.
            await MoncodeRepo.DeleteAsync(it =>
                it.TenantId == tenantId
                && it.OrderNo == orderNo
                && it.OrderType == OrderType.销毁);

            await ListRepo.DeleteAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            await this.DeleteAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);

            // Every path that does not throw returns true.
            return true;
        }

        #region 私有方法

        private async Task CreateOrderAsync(CreateStockDestroyParam input)
        {
            // This repeats the caller's existence check and throws when the tenant already stores
            // the number.
            var exist = await this.AnyAsync(it =>
                it.TenantId == input.TenantId && it.OrderNo == input.Info.Main.OrderNo);
            if (exist)
                throw new Exception("订单编号已存在，" + input.Info.Main.OrderNo + "！");

            // The new order is not found by number at this point, but old rows that share its Id,
            // its order number in details, or destroy-type codes are cleared first. This keeps the
            // inserts below from colliding with leftovers. An audited row with that Id is rejected,
            // and the lines and codes under its previous number are cleared with it.
            var previous = await this.FirstAsync(it => it.TenantId == input.TenantId && it.Id == input.Info.Main.Id);
            // Since the number check passed, a row found here has this Id under a different
            // number. For example, row G stored as A and saved as B has its lines and codes under
            // A removed here, and row G itself is removed below.
            if (previous != null)
            {
                if (previous.AuditStatus == AuditStatus.已审核)
                    throw new Exception("销毁单已审核入账，不允许调整。单号：" + previous.OrderNo);
                var previousNo = previous.OrderNo;
                await ListRepo.DeleteAsync(it => it.TenantId == input.TenantId && it.OrderNo == previousNo);
                await MoncodeRepo.DeleteAsync(it => it.TenantId == input.TenantId
                    && it.OrderNo == previousNo
                    && it.OrderType == OrderType.销毁);
            }
            // The main row is deleted by Id whether or not previous was found, and when previous
            // was null this filter matches the same rows the lookup found.
            await this.DeleteAsync(it => it.TenantId == input.TenantId && it.Id == input.Info.Main.Id);
            // Lines and destroy codes under the new number are cleared even though no main row
            // carries it yet, which removes rows left without a main row.
            await ListRepo.DeleteAsync(it => it.TenantId == input.TenantId && it.OrderNo == input.Info.Main.OrderNo);
            await MoncodeRepo.DeleteAsync(it => it.TenantId == input.TenantId
                && it.OrderNo == input.Info.Main.OrderNo
                && it.OrderType == OrderType.销毁);

            // Defaults are applied to the DTO before mapping, so the entity gets empty strings and
            // an order time, and an empty order number throws here.
            EnsureMainDefaults(input.Info.Main);
            // Mapster copies the DTO into a new entity by matching property names.
            var main = input.Info.Main.Adapt<TradeStockDestroyMainEntity>();
            await this.InsertAsync(main);

            // Every line is validated before any line is inserted, and new Ids are written back to
            // the DTOs, which SaveMoncodeListAsync reads next, so this must come before the code
            // save.
            var details = BuildDetailEntities(input);
            // The list is empty only when every detail entry was null, and then no insert runs.
            if (details.Count > 0)
                await ListRepo.InsertRangeAsync(details);

            await SaveMoncodeListAsync(input);
        }

        private async Task UpdateOrderAsync(CreateStockDestroyParam input)
        {
            var tenantId = input.TenantId;
            var orderNo = input.Info.Main.OrderNo;

            var existing = await this.FirstAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            if (existing == null) throw new Exception("未查询到订单编号 " + orderNo);
            if (existing.AuditStatus == AuditStatus.已审核)
                throw new Exception("销毁单已审核入账，不允许调整。单号：" + orderNo);
            // Unlike the create path, an update requires at least one detail line.
            if (input.Info.Details == null || input.Info.Details.Count == 0)
                throw new Exception("销毁明细不能为空，\r\n单号：" + orderNo + "！");

            EnsureMainDefaults(input.Info.Main);
            // Only the listed columns change, so SupplierId, audit status, audit time, audit
            // remark and creator fields keep their stored values. The update runs synchronously on
            // the transaction that GetOrBeginTransaction returns, opening one if none is active,
            // and its row count is not used.
            Orm.Update<TradeStockDestroyMainEntity>()
                .UseTenant(input)
                .Set(it => it.OrderTime, input.Info.Main.OrderTime)
                .Set(it => it.StoreManagerId, input.Info.Main.StoreManagerId ?? string.Empty)
                .Set(it => it.AuditorId, input.Info.Main.AuditorId ?? string.Empty)
                .Set(it => it.WitnessId, input.Info.Main.WitnessId ?? string.Empty)
                .Set(it => it.DestroyReason, input.Info.Main.DestroyReason ?? string.Empty)
                .Set(it => it.DestroyMethod, input.Info.Main.DestroyMethod ?? string.Empty)
                .Set(it => it.DestroyLocation, input.Info.Main.DestroyLocation ?? string.Empty)
                .Set(it => it.Remark, input.Info.Main.Remark ?? string.Empty)
                .Set(it => it.SourceTag, input.Info.Main.SourceTag ?? string.Empty)
                .Set(it => it.TotalAmt, input.Info.Main.TotalAmt)
                .Where(it => it.TenantId == tenantId && it.OrderNo == orderNo)
                .WithTransaction(Uow.FreeSqlUnitOfWork.GetOrBeginTransaction(true))
                .ExecuteAffrows();

            // Lines and destroy codes for the number are deleted and then rebuilt from the input,
            // while codes of other order types are left alone.
            await ListRepo.DeleteAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            await MoncodeRepo.DeleteAsync(it => it.TenantId == tenantId
                && it.OrderNo == orderNo
                && it.OrderType == OrderType.销毁);

            var details = BuildDetailEntities(input);
            if (details.Count > 0)
                await ListRepo.InsertRangeAsync(details);

            await SaveMoncodeListAsync(input);
        }

        private async Task SaveMoncodeListAsync(CreateStockDestroyParam input)
        {
            // Null details and details without codes are skipped, so only lines carrying codes
            // reach the save service.
            foreach (var detail in input.Info.Details)
            {
                if (detail?.MonCodeList == null || detail.MonCodeList.Count == 0) continue;
                foreach (var item in detail.MonCodeList)
                {
                    // An empty Id gets a new Guid, and an Id the client supplied is kept.
                    if (item.Id == Guid.Empty) item.Id = Guid.NewGuid();
                    // Tenant, number, type and time are overwritten from the main DTO, so every
                    // code row matches its order whatever the client sent.
                    item.TenantId = input.TenantId;
                    item.OrderNo = input.Info.Main.OrderNo;
                    item.OrderType = OrderType.销毁;
                    item.OrderTime = input.Info.Main.OrderTime;
                    // The link from a code to its detail row is the string form of the detail Id.
                    // BuildDetailEntities assigns new Guids to the entities it maps and copies them
                    // back to the DTO, so a line saved without an Id links its codes to the new
                    // detail row.
                    item.ListId = detail.Id.ToString();
                    item.GoodCode = detail.GoodCode;
                    item.BatchNo = detail.BatchNo;
                    item.IsChaiLing = detail.IsChaiLing;
                    // Each save resets the code to 待审核, and an audit afterwards moves it on
                    // through UpdateAuditStatus.
                    item.AuditStatus = AuditStatus.待审核;
                    // Creator fields and creation time are filled only when empty or default,
                    // which keeps the values of codes saved earlier.
                    if (string.IsNullOrEmpty(item.CreatorId))
                        item.CreatorId = input.CreatorId;
                    if (string.IsNullOrEmpty(item.CreatorName))
                        item.CreatorName = input.CreatorName;
                    if (item.CreationTime == default(DateTime))
                        item.CreationTime = DateTime.Now;
                }

                // One save call runs per detail with codes, on the shared unit of work, and both
                // callers have already deleted this order's destroy codes before reaching this
                // point.
                await MoncodeRepoService.SaveAsync(Uow.FreeSqlUnitOfWork, detail.MonCodeList, new MoncodeSaveOptions
                {
                    TenantId = input.TenantId,
                    OrderNo = input.Info.Main.OrderNo,
                    OrderType = OrderType.销毁,
                    OperationTime = input.Info.Main.OrderTime,
                    DeleteMode = MoncodeDeleteMode.None,
                    WriteMap = false,
                    ForceAuditStatus = null,
                    SyncStatus = false
                });
            }
        }

        /// <summary>
        /// Validates each non-null detail DTO, maps it to a line entity with a fresh Id where
        /// needed and fills tenant, creator, number, index, unit and amount, throwing on the first
        /// invalid line.
        /// </summary>
        private System.Collections.Generic.List<TradeStockDestroyListEntity> BuildDetailEntities(
            CreateStockDestroyParam input)
        {
            var list = new System.Collections.Generic.List<TradeStockDestroyListEntity>();
            // Index counts from 1 over non-null lines only, so details [A, null, B] give A index 1
            // and B index 2.
            var index = 1;
            foreach (var detailDto in input.Info.Details)
            {
                if (detailDto == null) continue;
                // Checks run in the order code, batch number, quantity, and a quantity of 0 or
                // below is rejected.
                if (string.IsNullOrEmpty(detailDto.GoodCode))
                    throw new Exception("销毁明细缺少商品编码");
                if (string.IsNullOrEmpty(detailDto.BatchNo))
                    throw new Exception("商品 " + detailDto.GoodCode + " 销毁明细缺少批号");
                if (detailDto.Quantity <= 0)
                    throw new Exception("商品 " + detailDto.GoodCode + " 批号 " + detailDto.BatchNo + " 销毁数量必须大于 0");

                var entity = detailDto.Adapt<TradeStockDestroyListEntity>();
                if (entity.Id == Guid.Empty) entity.Id = Guid.NewGuid();
                // The Id is copied back to the DTO so the codes and the returned Info both carry
                // the line's stored Id.
                detailDto.Id = entity.Id;
                entity.TenantId = input.TenantId;
                entity.CreatorId = string.IsNullOrEmpty(entity.CreatorId) ? input.CreatorId : entity.CreatorId;
                entity.CreatorName = string.IsNullOrEmpty(entity.CreatorName) ? input.CreatorName : entity.CreatorName;
                entity.CreationTime = entity.CreationTime == default(DateTime) ? DateTime.Now : entity.CreationTime;
                // The order number is always taken from the main DTO, whatever the line DTO held.
                entity.OrderNo = input.Info.Main.OrderNo;
                entity.Index = index++;

                // An empty trading unit falls back to ChaiLingUnit when IsChaiLing is true and to
                // Unit otherwise.
                entity.TradingUnit = string.IsNullOrEmpty(entity.TradingUnit)
                    ? (detailDto.IsChaiLing ? detailDto.ChaiLingUnit : detailDto.Unit)
                    : entity.TradingUnit;
                // The amount is derived only when it is zero and the price is positive: Price 2.5
                // and Quantity 4 give 10, while a nonzero amount is kept as given.
                if (entity.TotalAmt == 0 && entity.Price > 0)
                    entity.TotalAmt = entity.Price * entity.Quantity;

                list.Add(entity);
            }
            return list;
        }

        /// <summary>
        /// Mutates the DTO in place by turning null strings into empty ones and a default OrderTime
        /// into the current time, then throws if the order number is empty.
        /// </summary>
        private static void EnsureMainDefaults(StockDestroyMainDto main)
        {
            main.SupplierId ??= string.Empty;
            main.Remark ??= string.Empty;
            main.DestroyReason ??= string.Empty;
            main.DestroyMethod ??= string.Empty;
            main.DestroyLocation ??= string.Empty;
            main.StoreManagerId ??= string.Empty;
            main.WitnessId ??= string.Empty;
            main.AuditorId ??= string.Empty;
            main.AuditRemark ??= string.Empty;
            main.SourceTag ??= string.Empty;
            if (main.OrderTime == default(DateTime)) main.OrderTime = DateTime.Now;
            if (string.IsNullOrEmpty(main.OrderNo))
                throw new Exception("销毁单缺少订单编号");
        }

        private void AuditOrder(CreateStockDestroyParam input, AuditStatus orderAuditStatus)
        {
            // Missing main or details and the 待审核 status end the audit silently without any
            // writes.
            if (input?.Info?.Main == null) return;
            if (input?.Info?.Details == null) return;
            if (orderAuditStatus == AuditStatus.待审核) return;
            // Any status other than 待审核 needs an auditor Id.
            if (string.IsNullOrEmpty(input.Info.Main.AuditorId))
                throw new Exception("无效的审核人信息！");

            var dbTran = Uow.FreeSqlUnitOfWork;

            // The main entity is built from the DTO rather than loaded, and its OrderType is set
            // to 销毁 for the audit and batch calls.
            var mainEntity = input.Info.Main.Adapt<TradeStockDestroyMainEntity>();
            mainEntity.OrderType = OrderType.销毁;

            // Audit runs for every status that reaches here, but only 已审核 goes on to the batch and
            // code steps.
            AuditRepo.Audit(dbTran, input, mainEntity, orderAuditStatus);

            if (orderAuditStatus != AuditStatus.已审核)
                return;

            foreach (var itemDto in input.Info.Details)
            {
                // Each line is rebuilt from its DTO, including the Id set during the save, and
                // empty tenant, creator and unit are filled the same way BuildDetailEntities fills
                // them.
                var listEntity = itemDto.Adapt<TradeStockDestroyListEntity>();
                listEntity.OrderNo = input.Info.Main.OrderNo;
                if (string.IsNullOrEmpty(listEntity.TenantId))
                    listEntity.TenantId = input.TenantId;
                if (string.IsNullOrEmpty(listEntity.CreatorId))
                    listEntity.CreatorId = input.CreatorId;
                if (string.IsNullOrEmpty(listEntity.TradingUnit))
                    listEntity.TradingUnit = itemDto.IsChaiLing ? itemDto.ChaiLingUnit : itemDto.Unit;

                // Each detail line gets one batch record call, passed the 销毁 type and the audit
                // status.
                BatchRepo.CreateGoodsBatchRecord(dbTran, input, mainEntity, listEntity, OrderType.销毁, orderAuditStatus);
            }

            // This updates the status of the order's destroy codes, which the save had just reset
            // to 待审核.
            MoncodeRepoService.UpdateAuditStatus(dbTran, input.TenantId, input.Info.Main.OrderNo, OrderType.销毁, orderAuditStatus);

            // Collects distinct non-empty codes across all lines, so two lines both listing X plus
            // one empty code give [X], and the sync runs only when at least one code remains.
            var monCodes = input.Info.Details
                .Where(d => d?.MonCodeList != null)
                .SelectMany(d => d.MonCodeList.Select(m => m.MonCode))
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();
            if (monCodes.Count > 0)
            {
                MoncodeStatusRepo.SyncLastOperation(dbTran, input.TenantId, monCodes, OrderType.销毁, input.Info.Main.OrderTime);
            }
        }

        /// <summary>
        /// Rejects a null input, Info, Main or Details with an ArgumentNullException before any
        /// database access.
        /// </summary>
        private static void VerifyParam(CreateStockDestroyParam input)
        {
            if (input?.Info == null)
                throw new ArgumentNullException(nameof(input), "无效的参数信息");
            if (input.Info.Main == null)
                throw new ArgumentNullException(nameof(input), "无效的主单信息");
            if (input.Info.Details == null)
                throw new ArgumentNullException(nameof(input), "无效的明细信息");
        }

        #endregion

        #region 查询

        /// <summary>
        /// Every filter is optional. OrderNo matches as a substring, Keyword is trimmed and
        /// searched in number or remark, and 全部 turns off the status filter. Paging fills
        /// totalCount, and the default order is newest OrderTime first.
        /// </summary>
        public PageList<StockDestroyMainDto> GetStockDestroyMainList(GetStockDestroyMainListParam input)
        {
            long totalCount = 0;

            var q = Orm.Select<TradeStockDestroyMainEntity>()
                .UseTenant(input)
                .WhereIf(input.StartTime != null, it => it.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, it => it.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), it => it.OrderNo.Contains(input.OrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.StoreManagerId),
                    it => it.StoreManagerId == input.StoreManagerId)
                .WhereIf(!string.IsNullOrWhiteSpace(input.DestroyReason),
                    it => it.DestroyReason == input.DestroyReason)
                .WhereIf(input.AuditStatus != AuditStatus.全部,
                    it => (int)it.AuditStatus == (int)input.AuditStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword),
                    it => it.OrderNo.Contains(input.Keyword.Trim()) || it.Remark.Contains(input.Keyword.Trim()))
                .UsePage(input, out totalCount)
                .UseOrderByDescendingDefault(it => it.OrderTime);

            // User accounts are joined three times by comparing the parsed stored Id string with
            // the account Id, a missing match gives an empty name, and SupplierName is always
            // empty.
            var result = q.From<UserAccountEntity, UserAccountEntity, UserAccountEntity>()
                .LeftJoin((m, sm, au, ws) => Guid.Parse(m.StoreManagerId) == sm.Id)
                .LeftJoin((m, sm, au, ws) => Guid.Parse(m.AuditorId) == au.Id)
                .LeftJoin((m, sm, au, ws) => Guid.Parse(m.WitnessId) == ws.Id)
                .ToList((m, storeManager, auditor, witness) => new StockDestroyMainDto
                {
                    Id = m.Id,
                    TenantId = m.TenantId,
                    CreatorId = m.CreatorId,
                    CreatorName = m.CreatorName,
                    CreationTime = m.CreationTime,
                    LastModifierId = m.LastModifierId,
                    LastModificationTime = m.LastModificationTime,
                    DataSyncStatus = m.DataSyncStatus,
                    IsDeleted = m.IsDeleted,
                    OrderType = m.OrderType,
                    OrderNo = m.OrderNo,
                    OrderTime = m.OrderTime,
                    SupplierId = m.SupplierId ?? string.Empty,
                    SupplierName = string.Empty,
                    AuditorId = m.AuditorId ?? string.Empty,
                    AuditorName = auditor == null ? string.Empty : auditor.UserName ?? string.Empty,
                    AuditTime = m.AuditTime,
                    AuditRemark = m.AuditRemark ?? string.Empty,
                    AuditStatus = m.AuditStatus,
                    TotalAmt = m.TotalAmt,
                    StoreManagerId = m.StoreManagerId ?? string.Empty,
                    StoreManagerName = storeManager == null ? string.Empty : storeManager.UserName ?? string.Empty,
                    WitnessId = m.WitnessId ?? string.Empty,
                    WitnessName = witness == null ? string.Empty : witness.UserName ?? string.Empty,
                    DestroyReason = m.DestroyReason ?? string.Empty,
                    DestroyMethod = m.DestroyMethod ?? string.Empty,
                    DestroyLocation = m.DestroyLocation ?? string.Empty,
                    Remark = m.Remark ?? string.Empty,
                    SourceTag = m.SourceTag ?? string.Empty
                });

            // TotalCount comes from the paging step rather than from the size of the returned
            // page.
            return new PageList<StockDestroyMainDto>(result, input)
            {
                TotalCount = totalCount
            };
        }

        public PageList<StockDestroyListDto> GetStockDestroyDetailList(GetStockDestroyDetailListParam input)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));

            long totalCount = 0;

            // Lines join main rows on OrderNo alone and goods info on GoodCode, both as left
            // joins.
            var q = Orm.Select<TradeStockDestroyListEntity>()
                .UseTenant(input)
                .From<TradeStockDestroyMainEntity, GoodsBaseinfoEntity>()
                .LeftJoin((d, m, g) => d.OrderNo == m.OrderNo)
                .LeftJoin((d, m, g) => d.GoodCode == g.GoodCode);

            // Time and status filters use the main row's fields, and unlike the main list, OrderNo
            // here must match exactly.
            if (input.StartTime.HasValue)
                q = q.Where((d, m, g) => m.OrderTime >= input.StartTime);
            if (input.EndTime.HasValue)
                q = q.Where((d, m, g) => m.OrderTime <= input.EndTime);
            if (!string.IsNullOrWhiteSpace(input.OrderNo))
                q = q.Where((d, m, g) => d.OrderNo == input.OrderNo);
            if (input.AuditStatus != AuditStatus.全部)
                q = q.Where((d, m, g) => (int)m.AuditStatus == (int)input.AuditStatus);
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                var kw = input.Keyword.Trim();
                // The trimmed keyword is searched in goods name, goods code and batch number.
                q = q.Where((d, m, g) => g.GoodName.Contains(kw) || g.GoodCode.Contains(kw) || d.BatchNo.Contains(kw));
            }

            // The default order is by the detail OrderNo, descending.
            var query = q.UsePage(input, out totalCount).UseOrderByDescendingDefault(it => it.t1.OrderNo);
            // Goods fields are empty and stock quantities are 0 when no goods row matches, and the
            // current stock figures come from goods info, not from the line.
            var result = query.ToList((d, m, g) => new StockDestroyListDto
            {
                Id = d.Id,
                TenantId = d.TenantId,
                CreatorId = d.CreatorId,
                CreatorName = d.CreatorName,
                CreationTime = d.CreationTime,
                LastModifierId = d.LastModifierId,
                LastModificationTime = d.LastModificationTime,
                DataSyncStatus = d.DataSyncStatus,
                IsDeleted = d.IsDeleted,
                OrderNo = d.OrderNo,
                GoodCode = d.GoodCode,
                BatchNo = d.BatchNo,
                IsChaiLing = d.IsChaiLing,
                TradingUnit = d.TradingUnit ?? string.Empty,
                Quantity = d.Quantity,
                Price = d.Price,
                TotalAmt = d.TotalAmt,
                CostPrice = d.CostPrice,
                MftDate = d.MftDate,
                UsefulDate = d.UsefulDate,
                MftDateEx = d.MftDateEx ?? string.Empty,
                UsefulDateEx = d.UsefulDateEx ?? string.Empty,
                SupplierId = d.SupplierId ?? string.Empty,
                Index = d.Index,
                DetailReason = d.DetailReason ?? string.Empty,
                OrderTime = m.OrderTime,
                MainAuditStatus = m.AuditStatus,
                GoodName = g == null ? string.Empty : g.GoodName ?? string.Empty,
                Spec = g == null ? string.Empty : g.Spec ?? string.Empty,
                Factory = g == null ? string.Empty : g.Factory ?? string.Empty,
                PackageSpec = g == null ? string.Empty : g.PackageSpec ?? string.Empty,
                Unit = g == null ? string.Empty : g.Unit ?? string.Empty,
                ChaiLingUnit = g == null ? string.Empty : g.ChaiLingUnit ?? string.Empty,
                CurrentStockQuantity = g == null ? 0 : g.StockQuantity,
                CurrentChaiLingStockQuantity = g == null ? 0 : g.ChaiLingStockQuantity
            });

            foreach (var item in result)
            {
                // A zero amount is derived for display only when price and quantity are both
                // positive, and nothing is written back.
                if (item.TotalAmt == 0 && item.Price > 0 && item.Quantity > 0)
                    item.TotalAmt = item.Quantity * item.Price;
                // One query per line loads its codes through the string form of the line Id, the
                // same link SaveMoncodeListAsync writes, limited to the 销毁 type.
                item.MonCodeList = Orm.Select<TradeMoncodeEntity>()
                    .UseTenant(input)
                    .Where(it => it.ListId == item.Id.ToString() && it.OrderType == OrderType.销毁)
                    .ToList();
            }

            return new PageList<StockDestroyListDto>(result, input)
            {
                TotalCount = totalCount
            };
        }

        public StockDestroyInfoDto GetStockDestroyByOrderNo(string tenantId, string orderNo)
        {
            // A blank order number returns null without querying.
            if (string.IsNullOrWhiteSpace(orderNo)) return null;
            // A single page of 9999 rows holds every candidate match, with no status filter
            // applied.
            var mainParam = new GetStockDestroyMainListParam
            {
                TenantId = tenantId,
                OrderNo = orderNo,
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 },
                AuditStatus = AuditStatus.全部
            };
            // The main list matches the order number with Contains, so the returned page is
            // searched for the order whose number equals this one.
            var main = this.GetStockDestroyMainList(mainParam)?.Values?.FirstOrDefault(m => m.OrderNo == orderNo);
            if (main == null) return null;

            var detailParam = new GetStockDestroyDetailListParam
            {
                TenantId = tenantId,
                OrderNo = orderNo,
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 },
                AuditStatus = AuditStatus.全部
            };
            // An exact-number detail query, with a null result replaced by an empty list so
            // Details is never null here.
            var details = this.GetStockDestroyDetailList(detailParam)?.Values
                          ?? new System.Collections.Generic.List<StockDestroyListDto>();

            return new StockDestroyInfoDto { Main = main, Details = details };
        }

        #endregion
    }
}
