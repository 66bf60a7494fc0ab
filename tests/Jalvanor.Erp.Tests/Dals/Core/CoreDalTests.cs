/*
 * Exercises the DALs behind the pages against the database OrmDb points at, using the parameter
 * objects the pages pass. The tests cover login by user code and tenant, goods creation with
 * search and duplicate codes, and a by-batch count sheet whose approval sets batch and goods
 * stock. They also check how the ORM's tenant handling reads the ambient audit context on insert,
 * select and update. The read-only licence flag is a static switch the test sets and resets in a
 * finally so later tests can write.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Goods;
using Jalvanor.Erp.Dals.Repository.SysUser;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Xunit;

namespace Jalvanor.Erp.Tests.Dals.Core;

/// <summary>
/// The data jobs the pages rest on, through the DALs on the database OrmDb is pointed at (tables
/// made by the ORM), with the parameter objects the pages pass.
/// </summary>
[Collection("SalesSideDb")]
public class CoreDalTests(SalesSideDb db)
{
    private const string Md5Of123456 = "E10ADC3949BA59ABBE56E057F20F883E";
    /// <summary>
    /// The one shared ORM instance; every DAL built here works on it.
    /// </summary>
    private readonly IFreeSql fsql = OrmDb.Instance.Fsql;
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own unit of work.
    /// </summary>
    private readonly JalvanorUnitOfWork uow = new(OrmDb.Instance.Fsql);

    private GoodsBaseinfoDal GoodsDal() => new(new GoodsBaseinfoRepository(fsql, uow), uow, db.User);

    private string OrderNo(OrderType type) => new BaseDal().CreateOrderNo(new CreateOrdernoParam { TenantId = db.TenantId, OrderType = type });

    /// <summary>
    /// Made a year ago and usable for another year, so the batch is neither expired nor near
    /// expiry.
    /// </summary>
    private static readonly DateTime Mft = DateTime.Today.AddYears(-1), Useful = DateTime.Today.AddYears(1);

    /// <summary>A goods item in 盒 with one batch "B1" of the given stock.</summary>
    private string AddGoodsWithBatch(int stock)
    {
        // The code comes from the DAL's own generator, so it is one the goods table doesn't hold
        // yet.
        var code = GoodsDal().CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", Unit = "盒", State = GoodsStatus.Normal, StockQuantity = stock }).ExecuteAffrows();
        // The batch holds the same stock as the goods row, so batch and total agree before any
        // count.
        fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "B1", StockQuantity = stock, CostPrice = 6m, MftDate = Mft, UsefulDate = Useful }).ExecuteAffrows();
        return code;
    }

    /// <summary>
    /// Reads the stock of the one batch AddGoodsWithBatch made for the code.
    /// </summary>
    private int BatchStock(string code) => fsql.Select<GoodsBatchEntity>().Where(x => x.GoodCode == code && x.BatchNo == "B1").First().StockQuantity;

    [Fact]
    public void SavedUser_LogsInByUserCode_OnlyInItsTenant()
    {
        var dal = new SysUserAccountDal(new SysUserAccountRepository(fsql, uow), uow, new SalesSideDb.TestSystemContext(db.TenantId));
        var code = dal.CreateUserCode(new CreateUserCodeParam { TenantId = db.TenantId });
        dal.SaveUserAccount(new CreateUserAccountParam { TenantId = db.TenantId, UserAccount = new UserAccountDto { Id = Guid.NewGuid(), TenantId = db.TenantId, UserCode = code, UserName = "王药师", LoginName = "wang", Password = Md5Of123456, State = true, IsSaler = true } });

        // The user code works as a login name, and the result is the account saved with login name
        // "wang".
        Assert.Equal("wang", dal.Login(new LoginParam { TenantId = db.TenantId, LoginName = code, Password = Md5Of123456 })?.LoginName);
        // The same credentials under another tenant find no user.
        Assert.Null(dal.Login(new LoginParam { TenantId = "another-tenant", LoginName = "wang", Password = Md5Of123456 }));
    }

    [Fact]
    public void Goods_IsSaved_FoundBySearch_AndItsCodeCannotBeTakenAgain()
    {
        var dal = GoodsDal();
        var code = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { GoodCode = code, GoodName = "蒙脱石散", Unit = "盒", GoodType = GoodsType.Pharmacy, State = GoodsStatus.New });

        var found = dal.GetGoodsBaseinfoListWithStats(new GetGoodsBaseinfoListParam { TenantId = db.TenantId, Keyword = "蒙脱石", ContainsZeroStock = true, PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } });
        Assert.Equal(code, Assert.Single(found.Page.Values).GoodCode);
        // Assert.Throws needs exactly Exception, not a subtype, for the second goods row on a
        // taken code.
        Assert.Throws<Exception>(() => dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { GoodCode = code, GoodName = "另一个", Unit = "盒" }));
    }

    [Fact]
    public void CountSheet_ByBatch_WhenApproved_SetsTheBatchToTheCountedStock()
    {
        var goods = AddGoodsWithBatch(10);
        var dal = new TradeInventoryDal(new RepositoryBase<TradeInventoryMainEntity>(fsql, uow), new GoodsBatchRepositoryService(uow), new AuditLogRepository(),
            new InventorySnapshotRepository(uow, new RepositoryBase<TradeInventorySnapshotEntity>(fsql, uow)), new InventorySuspectQuery(), new RepositoryBase<TradeInventorySignatureEntity>(fsql, uow), uow);
        var main = new InventoryMainDto { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = OrderNo(OrderType.Inventory), OrderTime = DateTime.Now, ResponsiblePersonId = db.User.Id.ToString() };
        // The line records 7 counted on a batch that holds 10.
        var line = new InventoryDetailDto { GoodCode = goods, BatchNo = "B1", TradingUnit = "盒", AfterQuantity = 7, CountStatus = CountStatus.已盘, MftDate = Mft, UsefulDate = Useful };
        dal.CreateInventoryMain(new CreateInventoryParam { TenantId = db.TenantId, Info = new InventoryInfoDto { Main = main, Details = new() { line } } });
        // Creating the sheet fills the passed line's PreQuantity with the batch's stock at the
        // time, 10 here.
        Assert.Equal(10, line.PreQuantity);

        main.AuditorId = db.User.Id.ToString();
        main.AuditorName = db.User.UserName;
        main.AuditTime = DateTime.Now;
        // Approval is what moves stock: the batch goes from 10 to the counted 7.
        dal.AuditInventoryMain(new AuditInventoryParam { TenantId = db.TenantId, Info = new InventoryInfoDto { Main = main, Details = new() { line } }, AuditStatus = AuditStatus.Approved });

        Assert.Equal(7, BatchStock(goods));
        // The goods row's total follows too; with one batch it also ends at 7.
        Assert.Equal(7, fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == goods).First().StockQuantity);
    }

    [Fact]
    public void TenantFilter_ShowsEachTenantOnlyItsOwnRows()
    {
        // "T" plus seven hex digits, eight characters in all.
        var code = "T" + Guid.NewGuid().ToString("N")[..7];
        foreach (var tenant in new[] { "tenant-a", "tenant-b" })
        {
            // No TenantId is set on the entity; each insert takes it from the pushed context, so
            // the two rows differ only in tenant.
            using (AmbientAuditContext.Push(new AuditContext("u1", "店员", tenant)))
                fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), GoodCode = code, GoodName = "维生素C片", Unit = "瓶" }).ExecuteAffrows();
        }

        // Under each tenant's context the same code's select yields just that tenant's row.
        using (AmbientAuditContext.Push(new AuditContext("u1", "店员", "tenant-a")))
            Assert.Equal("tenant-a", Assert.Single(fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == code).ToList()).TenantId);
        using (AmbientAuditContext.Push(new AuditContext("u1", "店员", "tenant-b")))
            Assert.Equal("tenant-b", Assert.Single(fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == code).ToList()).TenantId);
        // The signed-in user (the fixture's tenant) sees neither.
        Assert.Equal(0, fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == code).Count());
    }

    [Fact]
    public void Update_UnderTheAllZeroTenant_KeepsTheRowsTenant()
    {
        // The row is inserted with the fixture's tenant set explicitly.
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = "Z" + Guid.NewGuid().ToString("N")[..7], GoodName = "阿莫西林胶囊", Unit = "盒" };
        fsql.Insert(goods).ExecuteAffrows();
        goods.GoodName = "阿莫西林胶囊(0.25g)";
        // A job pushes SystemContext.TenantId, which is the all-zero id while no tenant is known.
        using (AmbientAuditContext.Push(new AuditContext(Guid.Empty.ToString(), "System", Guid.Empty.ToString())))
            fsql.Update<GoodsBaseinfoEntity>().SetSource(goods).ExecuteAffrows();

        Assert.Equal(db.TenantId, fsql.Select<GoodsBaseinfoEntity>().Where(x => x.Id == goods.Id).First()?.TenantId);
    }

    [Fact]
    public void ReadOnlyLicence_RefusesBusinessWrites_UntilLifted()
    {
        var dal = GoodsDal();
        var goods = new GoodsBaseinfoEntity { GoodCode = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId }), GoodName = "板蓝根颗粒", Unit = "袋" };
        // A static flag the whole process sees, so the finally clears it even when an assertion
        // fails.
        LicenseEnforcementState.IsReadOnly = true;
        try
        {
            Assert.Throws<LicenseReadOnlyException>(() => dal.CreateGoodsBaseinfoEntity(goods));
            // The refused write left no row behind.
            Assert.False(dal.IsGoodCodeExists(goods.GoodCode));
            // A stock batch and a suspended sale are business tables too (qwx_goods_ / qwx_trd_).
            Assert.Throws<LicenseReadOnlyException>(() => fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = goods.GoodCode, BatchNo = "B1" }).ExecuteAffrows());
            // A suspended POS sale row is refused as well, with no tenant set at all.
            Assert.Throws<LicenseReadOnlyException>(() => fsql.Insert(new PosSuspendMainEntity { SpdSeqNo = "S1" }).ExecuteAffrows());
        }
        finally
        {
            LicenseEnforcementState.IsReadOnly = false;
        }
        // With the flag cleared the same entity saves, showing the refusal came only from the
        // flag.
        dal.CreateGoodsBaseinfoEntity(goods);
        Assert.True(dal.IsGoodCodeExists(goods.GoodCode));
    }
}
