using AspectCore.Extensions.DependencyInjection;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Jalvanor.Erp.Windows.Service.Services;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.Inventory;

/// <summary>
/// The stocktake list's sheets (InventoryApiDal.CreateCheck), the stocktake page's 重新同步批次库存, a partial sheet's
/// batches from the batch drawer, and BatchShelfManage's shelf move, through the services RunNormalMode registers.
/// </summary>
[Collection("SalesSideDb")]
public sealed class StocktakeSheetTests : IDisposable
{
    private readonly SalesSideDb db;
    private readonly IServiceProvider root;
    private readonly IServiceScope scope;
    private readonly IDisposable audit;
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;

    public StocktakeSheetTests(SalesSideDb db)
    {
        this.db = db;
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<ISystemContext>(new SalesSideDb.TestSystemContext(db.TenantId)).AddSingleton<ICurrentUser>(db.User);
        root = new DynamicProxyServiceProviderFactory().CreateServiceProvider(services);
        scope = root.CreateScope();
        audit = AmbientAuditContext.Push(db.User.ToAuditContext());
    }

    public void Dispose()
    {
        audit.Dispose();
        scope.Dispose();
        (root as IDisposable)?.Dispose();
    }

    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>A goods item with one batch of <paramref name="stock"/> boxes.</summary>
    private string AddGoods(string name, int stock)
    {
        var code = "S" + Guid.NewGuid().ToString("N")[..7];
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = name, Unit = "盒", ChaiLingUnit = "片",
            GoodType = GoodsType.XiYao, State = GoodsStatus.Normal, StockQuantity = stock }).ExecuteAffrows();
        fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B1", StockQuantity = stock, CostPrice = 5m,
            Status = true, MftDate = DateTime.Today.AddYears(-1), UsefulDate = DateTime.Today.AddYears(1) }).ExecuteAffrows();
        return code;
    }

    private int BatchStock(string code) => fsql.Select<GoodsBatchEntity>().Where(x => x.GoodCode == code && x.BatchNo == "B1").First().StockQuantity;

    /// <summary>The list's 新建; CreateCheck numbers sheets by the second, so a second another sheet took is waited out.</summary>
    private Guid CreateCheck(string inventoryType)
    {
        while (fsql.Select<TradeInventoryMainEntity>().Any(m => m.OrderNo == $"PD{DateTime.Now:yyyyMMddHHmmss}")) Thread.Sleep(50);
        return Get<InventoryApiDal>().CreateCheck(inventoryType, null);
    }

    /// <summary>InventoryCheckEdit's 保存盘点单 (the sheet as the page loads it, counted by <paramref name="count"/>), then its 审核通过.</summary>
    private List<InventoryDetailDto> SaveAndPost(Guid id, Action<List<InventoryDetailDto>> count, bool post = true)
    {
        var (main, details) = Get<InventoryApiDal>().GetCheckDetailAsDto(id);
        count(details);
        main.ResponsiblePersonId = db.User.Id.ToString();
        var save = Get<ModelCreatorService>().Create<CreateInventoryParam>();
        save.Info = new InventoryInfoDto { Main = main, Details = details };
        Get<TradeInventoryDal>().CreateInventoryMain(save);
        if (post)
        {
            var param = Get<ModelCreatorService>().Create<AuditInventoryParam>();
            (main, details) = Get<InventoryApiDal>().GetCheckDetailAsDto(id);
            (main.AuditorId, main.AuditTime) = (db.User.Id.ToString(), DateTime.Now);
            param.Info = new InventoryInfoDto { Main = main, Details = details };
            param.AuditStatus = AuditStatus.Approved;
            Get<TradeInventoryDal>().AuditInventoryMain(param);
        }
        return Get<InventoryApiDal>().GetCheckDetailAsDto(id).detailList;
    }

    private static void Count(List<InventoryDetailDto> details, string code, int found)
    {
        var line = details.Single(d => d.GoodCode == code);
        (line.AfterQuantity, line.CountStatus) = (found, CountStatus.Yes);
    }

    [Fact]
    public void FullSheet_FromTheList_CountedAndPosted_MovesTheBatch()
    {
        var code = AddGoods("阿莫西林胶囊", 10);
        var id = CreateCheck("全盘");
        Assert.Contains(Get<InventoryApiDal>().GetCheckList(null, DateTime.Today, DateTime.Today, 1, 50).items, m => m.Id == id);

        var line = SaveAndPost(id, d => Count(d, code, 7)).Single(d => d.GoodCode == code);

        Assert.Equal(("B1", "盒", 10, 7), (line.BatchNo, line.TradingUnit, line.PreQuantity, line.AfterQuantity));
        Assert.Equal(7, BatchStock(code));
    }

    [Fact]
    public async Task GoodsLevelSheet_Resynced_CountsAndPosts_ForGoodsWithStock()
    {
        var code = AddGoods("感冒灵颗粒", 6);
        var mobile = ActivatorUtilities.CreateInstance<MobileInventoryController>(scope.ServiceProvider);
        var created = ((MobileApiResult<MobileCreateInventoryResult>)((OkObjectResult)await mobile.Create(new MobileCreateInventoryRequest(), Get<ISchedulerFactory>())).Value!).Data!;
        var id = Guid.Parse(created.Id);
        Assert.Equal("", Get<InventoryApiDal>().GetCheckDetailAsDto(id).detailList.Single(d => d.GoodCode == code).BatchNo);

        Assert.True(Get<InventoryApiDal>().ResyncCheckBatches(id) > 0);
        SaveAndPost(id, d => Count(d, code, 9));

        Assert.Equal(9, BatchStock(code));
        Assert.Equal(AuditStatus.Approved, fsql.Select<TradeInventoryMainEntity>().Where(m => m.Id == id).First().AuditStatus);
    }

    [Fact]
    public void PartialSheet_BatchFromTheDrawer_IsSaved()
    {
        var code = AddGoods("板蓝根颗粒", 4);
        var id = CreateCheck("临时清点");
        var batch = Assert.Single(Get<GoodsBatchDal>().GetGoodsBatchList(new GetGoodsBatchinfoListParam { TenantId = db.TenantId, Keyword = code }).Values);

        // As the page's OnBatchAdded fills the line.
        var saved = SaveAndPost(id, d => d.Add(new InventoryDetailDto { Id = Guid.NewGuid(), GoodCode = code, BatchNo = batch.BatchNo, TradingUnit = batch.GoodsUnit,
            MftDate = batch.MftDate, UsefulDate = batch.UsefulDate, PreQuantity = batch.StockQuantity, AfterQuantity = 3, CountStatus = CountStatus.Yes, Round = 1 }), post: false);

        Assert.Equal(("B1", "盒", 3), (saved.Single().BatchNo, saved.Single().TradingUnit, saved.Single().AfterQuantity));
    }

    [Fact]
    public void ShelfMove_EditedRowTakesTheNewShelf()
    {
        var code = AddGoods("维C银翘片", 5);
        var q = new BaseGetParam { TenantId = db.TenantId };
        var dal = Get<BatchShelfRelationDal>();
        string Shelf(string shelfCode)
        {
            var shelf = new WarehouseShelfEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, ShelfCode = shelfCode, ShelfName = shelfCode };
            Get<WarehouseShelfDal>().Insert(shelf);
            return shelf.Id.ToString();
        }
        dal.SaveOrUpdate(new BatchShelfRelationEntity { TenantId = db.TenantId, GoodCode = code, BatchNo = "B1", ShelfId = Shelf("A-" + code), ShelfCode = "A-" + code, Quantity = 5, IsPrimary = true });
        var row = Assert.Single(dal.GetByGoodAndBatch(q, code, "B1"));

        // BatchShelfManage's 编辑: the row's form with another shelf picked.
        dal.SaveOrUpdate(new BatchShelfRelationEntity { Id = row.Id, TenantId = db.TenantId, GoodCode = code, BatchNo = "B1", ShelfId = Shelf("B-" + code), ShelfCode = "B-" + code, Quantity = 5, IsPrimary = true });

        Assert.Equal(row.Id, Assert.Single(dal.GetByGoodAndBatch(q, code, "B1")).Id);
        Assert.Equal("B-" + code, dal.ResolveShelf(q, code, "B1").ShelfCode);
    }
}
