/*
 * Tests the stock, destruction, correction, shelf and stocktake paths through the services the
 * program registers. The constructor builds a real AspectCore-proxied container for each test
 * instance, so [Transaction] and other interceptors run as they do in the program. It also opens
 * one scope, which Get resolves from, and pushes an ambient audit context that Dispose releases
 * along with the scope and the root provider. Each test seeds goods and batches through FreeSql
 * and drives the same DAL, controller or page calls a user would trigger. It then reads stock
 * straight from the tables. The helpers CreateCheck, SaveAndPost, Count and Post replay a
 * stocktake sheet's create, count, save and approve steps in that order.
 */
using AspectCore.Extensions.DependencyInjection;
using Bunit;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Jalvanor.Erp.Windows.Service.Pages.Management.Inventory;
using Jalvanor.Erp.Windows.Service.Quartz;
using Jalvanor.Erp.Windows.Service.Services;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl.Matchers;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Inventory;

/// <summary>
/// Warnings, destruction, inventory correction, shelf moves and stocktakes (the list's sheets, 重新同步批次库存, a partial sheet's
/// batches from the batch drawer, the mobile full stocktake) through the services RunNormalMode registers, in the container the
/// program builds ([Transaction] runs through AspectCore's proxies); stock checked before and after.
/// </summary>
[Collection("SalesSideDb")]
public sealed class StockAndStocktakeTests : IDisposable
{
    /// <summary>
    /// The fixture supplies the tenant id and the user, which the container and the seeding both
    /// use.
    /// </summary>
    private readonly SalesSideDb db;
    private readonly IServiceProvider root;
    /// <summary>
    /// Every Get call resolves from this one scope, so scoped registrations give the same instance
    /// throughout a test; only the concurrency test opens a second scope.
    /// </summary>
    private readonly IServiceScope scope;
    /// <summary>
    /// This handle comes from AmbientAuditContext.Push and is disposed first in Dispose.
    /// </summary>
    private readonly IDisposable audit;
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;

    public StockAndStocktakeTests(SalesSideDb db)
    {
        this.db = db;
        var services = new ServiceCollection().AddLogging();
        // An empty configuration is passed, so the services get no configured values from it.
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        // These singletons are added after the program's registrations; GetRequiredService returns
        // the last registration, so the fixture's tenant and user are the ones resolved.
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        // The provider comes from AspectCore's DynamicProxyServiceProviderFactory, so resolved
        // services are proxies whose interceptors run around each call.
        root = new DynamicProxyServiceProviderFactory().CreateServiceProvider(services);
        scope = root.CreateScope();
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
    }

    public void Dispose()
    {
        // Disposal runs in reverse order of creation: the audit context, then the scope, then the
        // root provider.
        audit.Dispose();
        scope.Dispose();
        (root as IDisposable)?.Dispose();
    }

    /// <summary>
    /// Resolves from the test's single scope, not from root.
    /// </summary>
    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    private string AddGoods(string name, int warning, params (string batchNo, int stock, DateTime usefulDate)[] batches)
    {
        // "K" plus seven hex characters keeps this test's goods apart from every other row in the
        // shared database.
        var code = "K" + Guid.NewGuid().ToString("N")[..7];
        // The warning level is set per test, and the goods total starts as the sum of its batches.
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = name, Unit = "盒", GoodType = GoodsType.XiYao,
            State = GoodsStatus.Normal, WarningStockQuantity = warning, SalePrice = 12m, StockQuantity = batches.Sum(b => b.stock) }).ExecuteAffrows();
        // Each batch is dated as made two years ago, with its expiry given per batch so tests can
        // seed expired ones.
        foreach (var (batchNo, stock, usefulDate) in batches)
            fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = batchNo, StockQuantity = stock, CostPrice = 6m,
                Status = true, MftDate = DateTime.Today.AddYears(-2), UsefulDate = usefulDate }).ExecuteAffrows();
        return code;
    }

    private int BatchStock(string code, string batchNo) => fsql.Select<GoodsBatchEntity>().Where(x => x.GoodCode == code && x.BatchNo == batchNo && x.IsChaiLing == false).First().StockQuantity;
    /// <summary>
    /// Reads the goods-level total, which is kept separately from the batch rows.
    /// </summary>
    private int GoodsStock(string code) => fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == code).First().StockQuantity;

    /// <summary>The list's 新建; CreateCheck numbers sheets by the second, so a second another sheet took is waited out.</summary>
    private Guid CreateCheck(string inventoryType)
    {
        while (fsql.Select<TradeInventoryMainEntity>().Any(m => m.OrderNo == $"PD{DateTime.Now:yyyyMMddHHmmss}")) Thread.Sleep(50);
        // The loop above waits while a sheet numbered for the current second already exists, then
        // creates the sheet of the given type.
        return Get<InventoryApiDal>().CreateCheck(inventoryType, null);
    }

    /// <summary>InventoryCheckEdit's 审核通过: the sheet as the page loads it, then AuditInventoryMain.</summary>
    private void Post(Guid id)
    {
        // The sheet is loaded through the same call the edit page uses, so the audit sees the data
        // as the page holds it.
        var (main, details) = Get<InventoryApiDal>().GetCheckDetailAsDto(id);
        // The parameter comes from ModelCreatorService as the page gets it, and is then given the
        // loaded sheet with the auditor and audit time set.
        var param = Get<ModelCreatorService>().Create<AuditInventoryParam>();
        (main.AuditorId, main.AuditTime) = (db.User.Id.ToString(), DateTime.Now);
        param.Info = new InventoryInfoDto { Main = main, Details = details };
        param.AuditStatus = AuditStatus.Approved;
        Get<TradeInventoryDal>().AuditInventoryMain(param);
    }

    /// <summary>InventoryCheckEdit's 保存盘点单 (the sheet as the page loads it, counted by <paramref name="count"/>), then its 审核通过.</summary>
    private List<InventoryDetailDto> SaveAndPost(Guid id, Action<List<InventoryDetailDto>> count, bool post = true)
    {
        // The details are loaded fresh, changed in place by count, and saved back with a
        // responsible person set.
        var (main, details) = Get<InventoryApiDal>().GetCheckDetailAsDto(id);
        count(details);
        main.ResponsiblePersonId = db.User.Id.ToString();
        var save = Get<ModelCreatorService>().Create<CreateInventoryParam>();
        save.Info = new InventoryInfoDto { Main = main, Details = details };
        Get<TradeInventoryDal>().CreateInventoryMain(save);
        // With post false, the sheet is only saved; stock moves only when Post approves it.
        if (post) Post(id);
        // The lines are read back after the save, and after the post when there is one, so the
        // caller sees what was stored.
        return Get<InventoryApiDal>().GetCheckDetailAsDto(id).detailList;
    }

    private static void Count(List<InventoryDetailDto> details, string code, int found)
    {
        // Single throws unless the sheet has exactly one line for the goods.
        var line = details.Single(d => d.GoodCode == code);
        (line.AfterQuantity, line.CountStatus) = (found, CountStatus.Yes);
    }

    [Fact]
    public void Warnings_ListExpiredAndLowStockBatches_AndCountThem()
    {
        // W1 expired three days ago and holds 3, below the warning of 5. W2 holds 20 and runs a
        // year ahead.
        var code = AddGoods("维生素C片", 5, ("W1", 3, DateTime.Today.AddDays(-3)), ("W2", 20, DateTime.Today.AddYears(1)));
        var dal = Get<InventoryApiDal>();
        // The counts are taken before the checks so that rows other tests left behind cancel out;
        // only the difference is asserted.
        var before = dal.GetWarningCounts();

        // The name filter keeps other goods out, so only W1 is listed as expired, and W1 is also
        // the one low batch.
        Assert.Single(dal.GetWarningList("expired", "维生素C片", "", "", "", 3, 1, 20).items);
        Assert.Single(dal.GetWarningList("low", "维生素C片", "", "", "", 3, 1, 20).items);
        // One more low batch: W2 drops to 4 (below the warning level 5), and the count follows.
        fsql.Update<GoodsBatchEntity>().Set(x => x.StockQuantity, 4).Where(x => x.GoodCode == code && x.BatchNo == "W2").ExecuteAffrows();
        // W2, set to 4 by the update above, is now below 5 as well, so the low list holds 2.
        Assert.Equal(2, dal.GetWarningList("low", "维生素C片", "", "", "", 3, 1, 20).total);
        Assert.Equal(before.warning + 1, dal.GetWarningCounts().warning);
    }

    [Fact]
    public async Task Destruction_SavedAndApproved_LowersTheBatch_AndShowsInTheBatchRecords()
    {
        // A warning of 0 keeps the goods out of the low list. D1 holds 10 and expired yesterday.
        var code = AddGoods("过期头孢克肟片", 0, ("D1", 10, DateTime.Today.AddDays(-1)));
        // StockDestroyEdit's batch picker shows the batch under its goods' name and sale price.
        var picked = Assert.Single(Get<GoodsBatchDal>().GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = db.TenantId, Keyword = code }).Values);
        // The picked batch carries the goods' name and sale price alongside its batch number.
        Assert.Equal(("D1", "过期头孢克肟片", 12m), (picked.BatchNo, picked.GoodName, picked.SalePrice));
        // "XH" plus the time to the second and a random four-digit number keeps order numbers
        // apart between runs.
        var main = new StockDestroyMainDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = $"XH{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(1000, 9999)}",
            OrderTime = DateTime.Now, AuditorId = db.User.Id.ToString(), DestroyReason = "过期", DestroyMethod = "焚烧" };
        // Three boxes are destroyed at a cost price of 6.
        var line = new StockDestroyListDto { GoodCode = code, BatchNo = "D1", TradingUnit = "盒", Unit = "盒", Quantity = 3, Price = 6m,
            MftDate = DateTime.Today.AddYears(-2), UsefulDate = DateTime.Today.AddDays(-1) };
        var param = new CreateStockDestroyParam { TenantId = db.TenantId, CreatorId = db.User.Id.ToString(), CreatorName = db.User.UserName,
            Info = new StockDestroyInfoDto { Main = main, Details = new() { line } } };

        // As StockDestroyEdit's 保存并审核 does.
        await Get<TradeStockDestroyDal>().SaveAndAuditStockDestroyAsync(param, AuditStatus.Audited);

        // 10 - 3 = 7, on both the batch row and the goods total.
        Assert.Equal((7, 7), (BatchStock(code, "D1"), GoodsStock(code)));
        Assert.Equal(AuditStatus.Audited, Get<TradeStockDestroyDal>().GetStockDestroyByOrderNo(db.TenantId, main.OrderNo).Main.AuditStatus);
        // BatchRecordList: the destruction is a stock change of the batch.
        var record = Assert.Single(Get<GoodsBatchRecordDal>().GetGoodsBatchChangeRecordList(new GetGoodsBatchRecordParam { TenantId = db.TenantId, Keyword = code }).Values);
        // The batch record ties the change to the destruction order number, from 10 before to 7
        // after.
        Assert.Equal((main.OrderNo, "D1", 10, 7), (record.OrderNo, record.BatchNo, record.PreQuantity, record.AfterQuantity));
    }

    /// <summary>StockDestroyEdit's 保存 of a new line (no Id yet) with a scanned trace code: the saved line shows its code.</summary>
    [Fact]
    public async Task Destruction_NewLineWithATraceCode_ShowsTheCodeOnTheSavedLine()
    {
        var code = AddGoods("破损维生素C片", 0, ("D2", 10, DateTime.Today.AddYears(1)));
        // The sheet has no auditor, and it is saved only, not audited.
        var main = new StockDestroyMainDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = $"XH{DateTime.Now:yyyyMMddHHmmss}{Random.Shared.Next(1000, 9999)}",
            OrderTime = DateTime.Now, DestroyReason = "过期", DestroyMethod = "焚烧" };
        // The line has no Id, and one trace code with quantity 1 is attached.
        var line = new StockDestroyListDto { GoodCode = code, BatchNo = "D2", TradingUnit = "盒", Unit = "盒", Quantity = 1, Price = 6m,
            MonCodeList = new() { new TradeMoncodeEntity { MonCode = "81234567890123456789", Quantity = 1 } } };
        await Get<TradeStockDestroyDal>().SaveStockDestroyOrderAsync(new CreateStockDestroyParam { TenantId = db.TenantId, CreatorId = db.User.Id.ToString(),
            CreatorName = db.User.UserName, Info = new StockDestroyInfoDto { Main = main, Details = new() { line } } });

        // The sheet is read back by order number, and its single line must carry the same trace
        // code.
        var saved = Assert.Single(Get<TradeStockDestroyDal>().GetStockDestroyByOrderNo(db.TenantId, main.OrderNo).Details);
        Assert.Equal("81234567890123456789", Assert.Single(saved.MonCodeList).MonCode);
    }

    [Fact]
    public async Task Correction_PreviewsGoodsStockOffTheBatches_AndAppliesTheBatchTotal()
    {
        // The batches hold 6 + 4 = 10, while the goods total is set below to 13 so the two
        // disagree.
        var code = AddGoods("布洛芬缓释胶囊", 0, ("R1", 6, DateTime.Today.AddYears(1)), ("R2", 4, DateTime.Today.AddYears(1)));
        fsql.Update<GoodsBaseinfoEntity>().Set(x => x.StockQuantity, 13).Where(x => x.GoodCode == code).ExecuteAffrows();
        var dal = Get<InventoryCorrectionDal>();

        // The preview gives 13 before and 10 after, and marks the goods as not consistent.
        var diff = Assert.Single(await dal.PreviewAsync(new[] { code }));
        Assert.Equal((13, 10, false), (diff.PreStockQuantity, diff.AfterStockQuantity, diff.IsConsistent));
        // Applying the single difference returns 1.
        Assert.Equal(1, await dal.ApplyAsync(new() { diff }, InventoryCorrectionType.Single));

        Assert.Equal(10, GoodsStock(code));
        // A second preview finds the goods total equal to its batches.
        Assert.True(Assert.Single(await dal.PreviewAsync(new[] { code })).IsConsistent);
        // The record list is read unfiltered, so rows from other goods may appear; the check looks
        // for this code with its earlier total of 13.
        Assert.Contains(dal.GetRecordList(new GetInventoryCorrectionRecordParam()).Values, r => r.GoodCode == code && r.PreStockQuantity == 13);
    }

    [Fact]
    public void ShelfMove_SecondShelfMadePrimary_IsWhereTheBatchResolves()
    {
        var code = AddGoods("板蓝根颗粒", 0, ("M1", 8, DateTime.Today.AddYears(1)));
        // Every shelf-relation call here takes this tenant-only query parameter.
        var q = new BaseGetParam { TenantId = db.TenantId };
        var dal = Get<BatchShelfRelationDal>();
        // Shelve inserts a new shelf and a relation holding all 8 of batch M1 on it, marked
        // primary or not.
        BatchShelfRelationEntity Shelve(string shelfCode, bool primary)
        {
            var shelf = new WarehouseShelfEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, ShelfCode = shelfCode, ShelfName = shelfCode };
            Get<WarehouseShelfDal>().Insert(shelf);
            var rel = new BatchShelfRelationEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "M1", ShelfId = shelf.Id.ToString(),
                ShelfCode = shelfCode, ShelfName = shelfCode, Quantity = 8, IsPrimary = primary };
            dal.SaveOrUpdate(rel);
            return rel;
        }
        Shelve("A-" + code, true);
        var moved = Shelve("B-" + code, false);
        // While A is the primary shelf, the batch resolves to A even though B holds a row too.
        Assert.Equal("A-" + code, dal.ResolveShelf(q, code, "M1").ShelfCode);

        // BatchShelfManage's 设为主货位.
        dal.SetPrimary(q, code, "M1", moved.Id);

        // After SetPrimary with B's relation id, the batch resolves to B.
        Assert.Equal("B-" + code, dal.ResolveShelf(q, code, "M1").ShelfCode);
        // Exactly one relation of the batch is primary, so A lost the flag when B took it.
        Assert.Single(dal.GetByGoodAndBatch(q, code, "M1"), r => r.IsPrimary);
        // Moving the primary shelf leaves the batch stock at 8.
        Assert.Equal(8, BatchStock(code, "M1"));
    }

    [Fact]
    public async Task Stocktake_ExpandedByTheJob_CountedOnTheMobile_AndPostedFromTheSheet()
    {
        // More than 1000 goods: the mobile create hands the expansion to InventoryFullExpansionJob.
        var prefix = "F" + Guid.NewGuid().ToString("N")[..3];
        // 1001 filler goods, coded with the prefix and a four-digit index and given no batches,
        // push the tenant's goods count past 1000.
        fsql.Insert(Enumerable.Range(0, 1001).Select(i => new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = $"{prefix}{i:0000}",
            GoodName = "盘点填充" + i, Unit = "盒", State = GoodsStatus.Normal }).ToList()).ExecuteAffrows();
        // The counted goods have no batches at all, so their stock starts at 0.
        var code = AddGoods("藿香正气水", 0);
        // The finally block deletes the filler goods by prefix and resets Quartz's log provider,
        // whether or not the test passes.
        try
        {
            // The scheduler as the program builds it, with only the expansion job's own trigger left to fire.
            var scheduler = await Get<ISchedulerFactory>().GetScheduler();
            // Every trigger the program scheduled is removed before Start, so the only one that
            // can fire is the one Create adds for the expansion.
            foreach (var key in await scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.AnyGroup())) await scheduler.UnscheduleJob(key);
            await scheduler.Start();
            // The controller is built by ActivatorUtilities from the test scope, taking its
            // dependencies from there.
            var mobile = ActivatorUtilities.CreateInstance<MobileInventoryController>(scope.ServiceProvider);

            // The result is unwrapped from OkObjectResult to MobileApiResult to its Data; the
            // casts throw if Create returns anything other than Ok.
            var created = ((MobileApiResult<MobileCreateInventoryResult>)((OkObjectResult)await mobile.Create(new MobileCreateInventoryRequest(), Get<ISchedulerFactory>())).Value!).Data!;
            Assert.True(created.IsAsyncExpansion);
            var id = Guid.Parse(created.Id);
            TradeInventoryMainEntity main = null;
            // The sheet is polled every 200 ms for up to 60 seconds until its expansion status is
            // Completed or Failed; main keeps the last read.
            for (var deadline = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < deadline; await Task.Delay(200))
                if ((main = fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First()).ExpansionStatus is "Completed" or "Failed") break;
            // Shutdown(true) waits for running jobs to finish before returning.
            await scheduler.Shutdown(true);
            Assert.Equal(("Completed", 100), (main.ExpansionStatus, main.ExpansionProgress));
            var lines = fsql.Select<TradeInventoryDetailEntity>().Where(d => d.OrderNo == main.OrderNo).ToList();
            // The sheet gets one line for each goods item that Create reported in TotalGoods.
            Assert.Equal(created.TotalGoods, lines.Count);

            // Counted on the phone: 4 boxes found of a goods item with no stock on the books; then submitted.
            var line = lines.Single(d => d.GoodCode == code);
            // UpdateCount takes the line id and the 4 boxes found, and must answer with code 200.
            Assert.Equal(200, ((MobileApiResult)((OkObjectResult)mobile.UpdateCount(new MobileUpdateCountRequest { DetailId = line.Id.ToString(), ActualQty = 4 })).Value!).Code);
            Assert.Equal(200, ((MobileApiResult)((OkObjectResult)mobile.Submit(created.Id)).Value!).Code);
            // Submitting from the phone leaves the goods total at 0; stock moves only when the
            // sheet is approved.
            Assert.Equal(0, GoodsStock(code));

            // Posted from the sheet as InventoryCheckEdit's 审核通过 does.
            Post(id);

            Assert.Equal(AuditStatus.Approved, fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First().AuditStatus);
            // The goods total and the batch row read with an empty batch number both show 4,
            // counted from 0.
            Assert.Equal((4, 4), (GoodsStock(code), BatchStock(code, "")));
        }
        finally
        {
            // The filler goods are removed so that later tests do not see more than 1000 goods.
            fsql.Delete<GoodsBaseinfoEntity>().Where(g => g.GoodCode.StartsWith(prefix)).ExecuteAffrows();
            // Quartz logs through a static set to the logger factory of the container whose scheduler started (this test's,
            // disposed after it): a later test's ISchedulerFactory would be built logging into it.
            Quartz.Logging.LogContext.SetCurrentLogProvider(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
        }
    }

    /// <summary>全盘展开 (InventoryFullExpansionJob) where the database refuses one chunk of rows: the sheet ends Failed, not Completed with goods missing.</summary>
    [Fact]
    public async Task Stocktake_ExpansionWithAChunkRefused_EndsFailed()
    {
        // The goods have no batches; the check constraint below is named after their code.
        var code = AddGoods("盘点拒收", 0);
        // The sheet is inserted directly in the Pending expansion state that the job starts from.
        var main = new TradeInventoryMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = "PD" + Guid.NewGuid().ToString("N")[..10], OrderTime = DateTime.Now, ExpansionStatus = "Pending" };
        fsql.Insert(main).ExecuteAffrows();
        // The database error: this goods item's row is refused, and with it the chunk it is in.
        fsql.Ado.ExecuteNonQuery($"ALTER TABLE qwx_trd_inventorylist ADD CONSTRAINT refuse_{code} CHECK (GoodCode <> '{code}')");
        // The finally block drops the constraint so the detail table accepts these goods again for
        // later tests.
        try
        {
            // The job is built from the test scope's provider with a null logger and run without a
            // scheduler.
            var job = new InventoryFullExpansionJob(scope.ServiceProvider, Microsoft.Extensions.Logging.Abstractions.NullLogger<InventoryFullExpansionJob>.Instance);
            // The sheet id, tenant and order number go onto the trigger's job data under the job's
            // own keys. The cast to IOperableTrigger is needed to build the fired bundle.
            var trigger = (Quartz.Spi.IOperableTrigger)TriggerBuilder.Create().UsingJobData(InventoryFullExpansionJob.KeyMainId, main.Id.ToString())
                .UsingJobData(InventoryFullExpansionJob.KeyTenantId, db.TenantId).UsingJobData(InventoryFullExpansionJob.KeyOrderNo, main.OrderNo).Build();
            // The execution context is built by hand, with a null scheduler, and Execute is called
            // on the job directly.
            await job.Execute(new Quartz.Impl.JobExecutionContextImpl(null!, new Quartz.Spi.TriggerFiredBundle(JobBuilder.Create<InventoryFullExpansionJob>().Build(), trigger, null, false,
                DateTimeOffset.Now, null, null, null), job));
        }
        finally
        {
            fsql.Ado.ExecuteNonQuery($"ALTER TABLE qwx_trd_inventorylist DROP CONSTRAINT refuse_{code}");
        }

        // The sheet's status is read after the constraint is dropped.
        Assert.Equal("Failed", fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == main.Id).First().ExpansionStatus);
    }

    /// <summary>A sheet waiting for two recounts: both finish at the same time (the second while the first is still being written); the sheet completes.</summary>
    [Fact]
    public async Task Recount_TwoChildrenFinishingTogether_CompleteTheParent()
    {
        // The parent waits on two recount children, so ParentWaitingCount starts at 2.
        var parent = new TradeInventoryMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = "PD" + Guid.NewGuid().ToString("N")[..10], OrderTime = DateTime.Now,
            InventoryStatus = InventoryStatus.WaitingRecount, ParentWaitingCount = 2 };
        // Both children are in progress in round 2, numbered from the parent's order number and
        // pointing to the parent's id.
        var children = new[] { "-R2", "-R2-2" }.Select(suffix => new TradeInventoryMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = parent.OrderNo + suffix,
            OrderTime = DateTime.Now, InventoryStatus = InventoryStatus.Progress, ParentInventoryId = parent.Id.ToString(), InventoryRound = 2 }).ToList();
        fsql.Insert(parent).ExecuteAffrows();
        fsql.Insert(children).ExecuteAffrows();
        var input = new BaseParam { TenantId = db.TenantId };

        // The first child's completion runs in a request whose transaction is still open when the second one comes.
        using var first = root.CreateScope();
        // A separate scope from root gives the first completion its own unit of work and its own
        // transaction.
        var uow = first.ServiceProvider.GetRequiredService<IJalvanorUnitOfWork>();
        await uow.BeginTransactionAsync();
        await first.ServiceProvider.GetRequiredService<TradeInventoryDal>().OnRecountChildCompletedAsync(children[0].Id, input);
        // The second completion runs on another thread in the test's main scope while the first
        // transaction is still open.
        var second = Task.Run(() => Get<TradeInventoryDal>().OnRecountChildCompletedAsync(children[1].Id, input));
        // The one-second wait lets the second call start before the first commits.
        await Task.Delay(1000);
        await uow.CommitAsync();
        await second;

        var stored = fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == parent.Id).First();
        // Both completions count: the waiting count goes from 2 to 0, and the parent ends
        // InventoryCompleted.
        Assert.Equal((0, InventoryStatus.InventoryCompleted), (stored.ParentWaitingCount, stored.InventoryStatus));
    }

    [Fact]
    public void FullSheet_FromTheList_CountedAndPosted_MovesTheBatch()
    {
        var code = AddGoods("阿莫西林胶囊", 0, ("B1", 10, DateTime.Today.AddYears(1)));
        var id = CreateCheck("全盘");
        // The new sheet appears in the list for today's date range, on page 1 of 50.
        Assert.Contains(Get<InventoryApiDal>().GetCheckList(null, DateTime.Today, DateTime.Today, 1, 50).items, m => m.Id == id);

        var line = SaveAndPost(id, d => Count(d, code, 7)).Single(d => d.GoodCode == code);

        // The line keeps the batch, the unit and the 10 on the books, with 7 as the count.
        Assert.Equal(("B1", "盒", 10, 7), (line.BatchNo, line.TradingUnit, line.PreQuantity, line.AfterQuantity));
        // Approval sets batch B1 from 10 to 7.
        Assert.Equal(7, BatchStock(code, "B1"));
    }

    [Fact]
    public void TwoSheets_CreatedInTheSameSecond_GetTheirOwnNumbers()
    {
        var dal = Get<InventoryApiDal>();
        // Unlike the CreateCheck helper, these calls do not wait out the second, so both sheets
        // can fall in the same one.
        var first = dal.CreateCheck("临时清点", null);
        var second = dal.CreateCheck("临时清点", null);

        var numbers = fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == first || m.Id == second).ToList(m => m.OrderNo);
        // The two sheets must get two different order numbers.
        Assert.Equal(2, numbers.Distinct().Count());
    }

    /// <summary>A second tab still showing the posted sheet as not approved saves it again: refused, the posted count stays.</summary>
    [Fact]
    public void FullSheet_Posted_SavedAgainFromAStaleTab_IsRefused()
    {
        var code = AddGoods("布洛芬缓释胶囊", 0, ("B2", 10, DateTime.Today.AddYears(1)));
        var id = CreateCheck("全盘");
        // This copy of the sheet is loaded before it is posted, as a stale tab would hold it.
        var (main, details) = Get<InventoryApiDal>().GetCheckDetailAsDto(id);
        SaveAndPost(id, d => Count(d, code, 7));

        Count(details, code, 5);
        (main.ResponsiblePersonId, main.AuditStatus) = (db.User.Id.ToString(), AuditStatus.Pending);
        var save = Get<ModelCreatorService>().Create<CreateInventoryParam>();
        save.Info = new InventoryInfoDto { Main = main, Details = details };
        // Saving the stale copy with a count of 5 and a pending status must throw.
        Assert.ThrowsAny<Exception>(() => Get<TradeInventoryDal>().CreateInventoryMain(save));

        Assert.Equal(AuditStatus.Approved, fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First().AuditStatus);
        // The sheet stays approved, and the stored count stays at 7.
        Assert.Equal(7, Get<InventoryApiDal>().GetCheckDetailAsDto(id).detailList.Single(d => d.GoodCode == code).AfterQuantity);
    }

    /// <summary>盘点管理 after the web save (which leaves the sheet's status as it was): the counted sheet shows 盘点中.</summary>
    [Fact]
    public void FullSheet_CountedAndSavedOnTheWeb_ShowsCountingInTheList()
    {
        var code = AddGoods("布洛芬缓释胶囊", 0, ("B1", 5, DateTime.Today.AddYears(1)));
        var id = CreateCheck("全盘");
        // The sheet is saved with a count of 4 but not approved.
        SaveAndPost(id, d => Count(d, code, 4), post: false);
        var orderNo = fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First().OrderNo;

        using var pages = new ListPages(db);
        var list = pages.Render<InventoryCheckList>();
        // The list page is rendered through bUnit, and the check is retried until the sheet's row
        // shows "盘点中" in its first ".ant-tag".
        list.WaitForAssertion(() => Assert.Equal("盘点中", list.FindAll("tr").Single(r => r.TextContent.Contains(orderNo)).QuerySelector(".ant-tag")!.TextContent.Trim()));
    }

    /// <summary>
    /// ListPages is the page test context for NormalModePageContext, built from the fixture.
    /// </summary>
    private sealed class ListPages(SalesSideDb db) : NormalModePageContext(db);

    [Fact]
    public async Task GoodsLevelSheet_Resynced_CountsAndPosts_ForGoodsWithStock()
    {
        var code = AddGoods("感冒灵颗粒", 0, ("B1", 6, DateTime.Today.AddYears(1)));
        var mobile = ActivatorUtilities.CreateInstance<MobileInventoryController>(scope.ServiceProvider);
        var created = ((MobileApiResult<MobileCreateInventoryResult>)((OkObjectResult)await mobile.Create(new MobileCreateInventoryRequest(), Get<ISchedulerFactory>())).Value!).Data!;
        var id = Guid.Parse(created.Id);
        // The mobile sheet has a goods-level line for these goods, with no batch number.
        Assert.Equal("", Get<InventoryApiDal>().GetCheckDetailAsDto(id).detailList.Single(d => d.GoodCode == code).BatchNo);

        // The resync must report more than zero changes.
        Assert.True(Get<InventoryApiDal>().ResyncCheckBatches(id) > 0);
        SaveAndPost(id, d => Count(d, code, 9));

        // Approval sets batch B1 from 6 to 9.
        Assert.Equal(9, BatchStock(code, "B1"));
        Assert.Equal(AuditStatus.Approved, fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First().AuditStatus);
    }

    [Fact]
    public void PartialSheet_BatchFromTheDrawer_IsSaved()
    {
        var code = AddGoods("板蓝根颗粒", 0, ("B1", 4, DateTime.Today.AddYears(1)));
        var id = CreateCheck("临时清点");
        // The batch is looked up the way the drawer lists it, giving its unit, dates and stock.
        var batch = Assert.Single(Get<GoodsBatchDal>().GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = db.TenantId, Keyword = code }).Values);

        // As the page's OnBatchAdded fills the line.
        var saved = SaveAndPost(id, d => d.Add(new InventoryDetailDto { Id = Guid.NewGuid(), GoodCode = code, BatchNo = batch.BatchNo, TradingUnit = batch.GoodsUnit,
            MftDate = batch.MftDate, UsefulDate = batch.UsefulDate, PreQuantity = batch.StockQuantity, AfterQuantity = 3, CountStatus = CountStatus.Yes, Round = 1 }), post: false);

        // Single on the reloaded lines shows the sheet holds nothing but the added line.
        Assert.Equal(("B1", "盒", 3), (saved.Single().BatchNo, saved.Single().TradingUnit, saved.Single().AfterQuantity));
    }

    [Fact]
    public void ShelfMove_EditedRowTakesTheNewShelf()
    {
        var code = AddGoods("维C银翘片", 0, ("B1", 5, DateTime.Today.AddYears(1)));
        var q = new BaseGetParam { TenantId = db.TenantId };
        var dal = Get<BatchShelfRelationDal>();
        string Shelf(string shelfCode)
        {
            var shelf = new WarehouseShelfEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, ShelfCode = shelfCode, ShelfName = shelfCode };
            Get<WarehouseShelfDal>().Insert(shelf);
            return shelf.Id.ToString();
        }
        // The first save has no Id, so it adds the relation on shelf A.
        dal.SaveOrUpdate(new BatchShelfRelationEntity { TenantId = db.TenantId, GoodCode = code, BatchNo = "B1", ShelfId = Shelf("A-" + code), ShelfCode = "A-" + code, Quantity = 5, IsPrimary = true });
        var row = Assert.Single(dal.GetByGoodAndBatch(q, code, "B1"));

        // BatchShelfManage's 编辑: the row's form with another shelf picked.
        dal.SaveOrUpdate(new BatchShelfRelationEntity { Id = row.Id, TenantId = db.TenantId, GoodCode = code, BatchNo = "B1", ShelfId = Shelf("B-" + code), ShelfCode = "B-" + code, Quantity = 5, IsPrimary = true });

        // The edit keeps the same single row, with the same Id.
        Assert.Equal(row.Id, Assert.Single(dal.GetByGoodAndBatch(q, code, "B1")).Id);
        // The edited row now resolves the batch to shelf B.
        Assert.Equal("B-" + code, dal.ResolveShelf(q, code, "B1").ShelfCode);
    }

    /// <summary>仓库/区域/货位: a zone switched off (停用) stays in the tree under its warehouse, where it can be switched on again.</summary>
    [Fact]
    public void WarehouseTree_ShowsAnInactiveZone()
    {
        // Six hex characters tag the warehouse and zone names so that the markup checks find only
        // this test's nodes.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var wh = new WarehouseEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, WarehouseCode = "W" + tag, WarehouseName = "仓" + tag };
        Get<WarehouseDal>().Insert(wh);
        Get<WarehouseZoneDal>().Insert(new WarehouseZoneEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, WarehouseId = wh.Id.ToString(), WarehouseName = wh.WarehouseName,
            ZoneCode = "Z" + tag, ZoneName = "停用区" + tag, IsActive = false });

        using var pages = new ListPages(db);
        var page = pages.Render<Jalvanor.Erp.Windows.Service.Pages.Management.Warehouse.WarehouseManage>();
        page.WaitForAssertion(() => Assert.Contains("仓" + tag, page.Markup));
        // Clicking the warehouse's tree icon opens its node, which is where the zone is listed.
        page.FindAll(".wh-tree-item").Single(n => n.TextContent.Contains("仓" + tag)).QuerySelector(".wh-tree-icon")!.Click();

        // The inactive zone is shown under its warehouse once the node is open.
        page.WaitForAssertion(() => Assert.Contains("停用区" + tag, page.Markup));
    }
}
