/*
 * Runs goods, warehouse, supplier and mobile-API flows against the shared SalesSideDb database,
 * using the same container setup that RunNormalMode uses. The constructor builds that container
 * and opens one scope, and Get resolves every DAL, BLL and service from that scope. Each test
 * therefore sees scoped services shared within itself, and xUnit's new class instance per test
 * gives it a fresh scope. The tests write rows through those services and read them back through
 * the same services, or through Fsql directly. The two page tests go another way: one renders a
 * page through bUnit, and the other drives a page's private lifecycle methods by reflection.
 */
using System.Reflection;
using Bunit;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Areas.DataPort;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers.Mobile;
using Jalvanor.Erp.Windows.Service.Pages.Management.Goods;
using Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.GoodsSuppliers;

/// <summary>
/// Goods, warehouses/shelves and suppliers, through the DALs their pages call (GoodsEditQita, GoodsList, GoodsFirstApproval,
/// WarehouseManage, BatchShelfManage, SupplierEdit, SupplierFirstApproval*), the import wizard's service (供货商资料) and the
/// mobile goods API, as RunNormalMode's container hands them out.
/// </summary>
[Collection("SalesSideDb")]
public sealed class GoodsWarehouseSupplierTests : IDisposable
{
    private readonly SalesSideDb db;
    /// <summary>
    /// The root provider owns the singletons; the scope below owns the scoped services handed out
    /// by Get.
    /// </summary>
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;

    public GoodsWarehouseSupplierTests(SalesSideDb db)
    {
        this.db = db;
        var services = new ServiceCollection().AddLogging();
        // The configuration is empty, so any registration that reads settings gets no values from
        // here.
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        // Registered after the normal-mode services, so resolving ICurrentUser yields the test
        // database's user, and every DAL that stamps or filters by the current user works under
        // that tenant.
        services.AddSingleton<ICurrentUser>(db.User);
        root = services.BuildServiceProvider();
        scope = root.CreateScope();
    }

    public void Dispose()
    {
        // The scope is disposed before the root provider that created it.
        scope.Dispose();
        root.Dispose();
    }

    /// <summary>
    /// Resolves from the scope rather than the root, so scoped services resolve within this test's
    /// scope, and repeated calls inside one test share that scope.
    /// </summary>
    private T Get<T>() where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// A NavigationManager that can exist outside a Blazor circuit. It starts on the supplier edit
    /// page, and a navigation only records the new absolute address in Uri, which lets the test
    /// read where the page went.
    /// </summary>
    private sealed class Navigation : NavigationManager
    {
        public Navigation() => Initialize("http://127.0.0.1/", "http://127.0.0.1/management/supplier/edit");
        protected override void NavigateToCore(string uri, NavigationOptions options) => Uri = ToAbsoluteUri(uri).ToString();
    }

    [Fact]
    public void Goods_CreatedByTheEditPage_IsFoundByItsPinyinCode_CountedByType_AndFirstApproved()
    {
        var fsql = OrmDb.Instance.Fsql;
        var dal = Get<GoodsBaseinfoDal>();
        // GoodsEditQita: code from CreateGoodCode, DoCode = PinyinHelper.GetFirstLetters(name) (健胃消食片 → JWXSP).
        var code = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        // Saved with a hand-made DoCode, as the edit page would produce it, so the keyword search
        // below has a pinyin code to match.
        var entity = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "健胃消食片", DoCode = "JWXSP", Unit = "盒", GoodType = GoodsType.BaoJianPin, State = GoodsStatus.Available };
        dal.CreateGoodsBaseinfoEntity(entity);

        // GoodsList: the keyword matches the pinyin code, and the type bar counts it.
        var found = dal.GetGoodsBaseinfoListWithStats(new GetGoodsBaseinfoListParam { TenantId = db.TenantId, Keyword = "jwx", ContainsZeroStock = true, PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } });
        Assert.Equal(code, Assert.Single(found.Page.Values).GoodCode);
        // The type bar is expected to report exactly one 保健品 row for this keyword.
        Assert.Equal(1, found.TypeStats.Single(s => s.Name == "保健品").Count);

        // GoodsFirstApproval: approving registers the first approval.
        dal.FirstApprovalApprove(entity.Id);
        // Read back with Fsql rather than through the DAL, so the flag is checked in the stored
        // row itself.
        Assert.True(fsql.Select<GoodsBaseinfoEntity>().Where(x => x.Id == entity.Id).First().IsFirstApvRegistered);
    }

    /// <summary>
    /// Hosts the bUnit rendering; the base type is built from the shared database.
    /// </summary>
    private sealed class PageHost(SalesSideDb db) : NormalModePageContext(db);

    [Fact]
    public void FirstApprovalList_ShowsTheNumber_CodeAndName_OfAGoodsItem_EachInItsOwnColumn()
    {
        var dal = Get<GoodsBaseinfoDal>();
        var code = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Unit = "盒", GoodType = GoodsType.XiYao, State = GoodsStatus.Available });

        using var host = new PageHost(db);
        var page = host.Render<GoodsFirstApprovalList>();

        // The list loads asynchronously, so WaitForAssertion retries until the new code shows up
        // in a body row.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr"), r => r.TextContent.Contains(code)));
        var heads = page.FindAll("thead th").Select(th => th.TextContent.Trim()).ToList();
        // The first three headings are fixed in order; the action column must appear exactly once,
        // wherever it sits.
        Assert.Equal(new[] { "序号", "商品编码", "商品名称" }, heads.Take(3));
        Assert.Single(heads, "操作");
        var cells = page.FindAll("tbody tr").Single(r => r.TextContent.Contains(code)).QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToList();
        Assert.Equal((code, "阿莫西林胶囊"), (cells[1], cells[2]));
        // The first cell is the row's serial number, so only its digit form is checked, not its
        // value.
        Assert.Matches("^[0-9]+$", cells[0]);
    }

    [Fact]
    public void Warehouse_Zone_Shelf_ThenABatchShelvedThere_ResolvesToThatShelf()
    {
        var q = new BaseGetParam { TenantId = db.TenantId };
        var wh = new WarehouseEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, WarehouseCode = "W01", WarehouseName = "主仓" };
        // Insert returns the affected row count, so 1 means exactly one warehouse row was written.
        Assert.Equal(1, Get<WarehouseDal>().Insert(wh));
        Assert.True(Get<WarehouseDal>().ExistsCode(q, "W01"));
        // Child rows hold their parent ids as strings, so each link is made with Guid.ToString().
        var zone = new WarehouseZoneEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, WarehouseId = wh.Id.ToString(), WarehouseName = wh.WarehouseName, ZoneCode = "Z1", ZoneName = "常温区" };
        Get<WarehouseZoneDal>().Insert(zone);
        var shelf = new WarehouseShelfEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, ZoneId = zone.Id.ToString(), ZoneName = zone.ZoneName, WarehouseId = zone.WarehouseId, WarehouseName = wh.WarehouseName, ShelfCode = "A-01", ShelfName = "A架1层" };
        Get<WarehouseShelfDal>().Insert(shelf);
        Assert.Equal("Z1", Assert.Single(Get<WarehouseZoneDal>().GetActiveZonesByWarehouse(q, wh.Id.ToString())).ZoneCode);
        Assert.Equal("A-01", Assert.Single(Get<WarehouseShelfDal>().GetActiveShelvesByZone(q, zone.Id.ToString())).ShelfCode);

        // BatchShelfManage: the batch is put on the shelf as its primary shelf.
        var rel = Get<BatchShelfRelationDal>();
        // IsPrimary marks this relation as the batch's main shelf, which is what ResolveShelf is
        // expected to return for the goods code and batch number.
        rel.SaveOrUpdate(new BatchShelfRelationEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = "G9001", BatchNo = "B1", ShelfId = shelf.Id.ToString(), ShelfCode = shelf.ShelfCode, ShelfName = shelf.ShelfName, ZoneId = shelf.ZoneId, WarehouseId = shelf.WarehouseId, Quantity = 5, IsPrimary = true });
        var resolved = rel.ResolveShelf(q, "G9001", "B1");
        Assert.Equal((shelf.Id, "A-01"), (resolved.Id, resolved.ShelfCode));
    }

    [Fact]
    public void Supplier_SavedAsPending_IsListedForFirstApproval_ThenApproved()
    {
        var dal = Get<SupplierDal>();
        var supplier = new SupplierDto { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = "S9001", SupplierName = "华东医药" };
        dal.SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId, Supplier = supplier });
        // A second supplier with the same code but a new Id and name must be refused, and the
        // message must say the code is already taken.
        var ex = Assert.ThrowsAny<Exception>(() => dal.SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId, Supplier = new SupplierDto { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = "S9001", SupplierName = "另一家" } }));
        Assert.Contains("已经被占用", ex.Message);

        // The list is filtered by name keyword and by state; pending comes before approval,
        // approved after it.
        Assert.Contains(dal.GetFirstApprovalList(db.TenantId, "华东", "pending", 1, 20).List, s => s.Id == supplier.Id);
        // Approve returns the affected row count; the three pairs are passed as the page sends
        // them, each a view and a flag.
        Assert.Equal(1, dal.ApproveSupplier(supplier.Id, "同意", true, "同意", true, "同意", true));
        var approved = dal.GetSupplierById(supplier.Id);
        // Approval both sets IsFirstApv and moves DataStatus to Verifyok.
        Assert.Equal((true, SupplierStatus.Verifyok), (approved.IsFirstApv, approved.DataStatus));
        Assert.Contains(dal.GetFirstApprovalList(db.TenantId, "华东", "approved", 1, 20).List, s => s.Id == supplier.Id);
    }

    [Fact]
    public void MobileGoodsApi_FindsGoodsSavedByThePages_ByBarcodeAndKeyword()
    {
        var dal = Get<GoodsBaseinfoDal>();
        var code = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "布洛芬缓释胶囊", GoodBarCode = "6901234567892", Aprvno = "国药准字H10900089", Unit = "盒", GoodType = GoodsType.XiYao, State = GoodsStatus.Available });
        // The controller is not registered in the container, so ActivatorUtilities builds it and
        // fills its constructor from the scope.
        var api = ActivatorUtilities.CreateInstance<MobileGoodsController>(scope.ServiceProvider);

        // The barcode is padded with spaces, so the match only works if GetByBarcode trims its
        // input.
        var byBarcode = Assert.IsType<MobileApiResult<MobileGoodsInfo>>(Assert.IsType<OkObjectResult>(api.GetByBarcode(" 6901234567892 ")).Value);
        Assert.Equal((200, "布洛芬缓释胶囊"), (byBarcode.Code, byBarcode.Data.GoodName));
        // The keyword is only the tail of the approval number, so the search must match by
        // substring, not by whole value.
        var search = Assert.IsType<MobileApiResult<MobilePagedData<MobileGoodsInfo>>>(Assert.IsType<OkObjectResult>(api.Search("H10900089")).Value);
        Assert.Equal(code, Assert.Single(search.Data.Items).GoodCode);

        // A miss still comes back as 200 OK, with 404 in the result body's Code. A blank keyword
        // is reported the same way, with 400.
        Assert.Equal(404, Assert.IsType<MobileApiResult>(Assert.IsType<OkObjectResult>(api.GetByBarcode("0000000000000")).Value).Code);
        Assert.Equal(400, Assert.IsType<MobileApiResult>(Assert.IsType<OkObjectResult>(api.Search(" ")).Value).Code);
    }
    [Fact]
    public async Task DICodes_SavedByTheGoodsEditPage_MatchAPosScan_AndAReplaceDropsTheOldOnes()
    {
        var dal = Get<GoodsBaseinfoDal>();
        var goods = new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId }), GoodName = "阿莫西林胶囊", Unit = "盒", GoodType = GoodsType.XiYao, State = GoodsStatus.Available };
        dal.CreateGoodsBaseinfoEntity(goods);
        // GoodsEdit: after the save, UpsertGoodsDICodes(tenant, id, DICodeItems, true); the reload reads GetDICodeMappings.
        var bll = Get<GoodsBaseinfoBll>();
        // The second code is padded with spaces and carries a package quantity; the final true
        // replaces the existing mappings rather than adding to them.
        bll.UpsertGoodsDICodes(db.TenantId, goods.Id, [new() { DICode = "8123456", PackageLevel = 1 }, new() { DICode = " 8123457 ", PackageLevel = 2, PackageQty = 10 }], true);
        // The mappings are trimmed before comparing, so this holds whether or not the padding was
        // stored; order follows the input.
        Assert.Equal(["8123456", "8123457"], bll.GetDICodeMappings(db.TenantId, goods.Id).Select(m => m.DICode.Trim()));
        // The goods-level DI string is the codes joined by commas, with no padding.
        Assert.Equal("8123456,8123457", dal.GetDICodeByGoodsId(db.TenantId, goods.Id));
        // The POS scan box matches a DI code to the goods.
        var cart = Get<Jalvanor.Erp.Windows.Service.Services.PosCartService>();
        Assert.Equal(goods.GoodCode, await cart.TryMatchDICodeAsync("8123457"));

        // Replacing with a single code leaves only that mapping, so the earlier scan target no
        // longer matches and TryMatchDICodeAsync returns null.
        bll.UpsertGoodsDICodes(db.TenantId, goods.Id, [new() { DICode = "8123458" }], true);
        Assert.Equal("8123458", Assert.Single(bll.GetDICodeMappings(db.TenantId, goods.Id)).DICode);
        Assert.Null(await cart.TryMatchDICodeAsync("8123457"));
    }

    [Fact]
    public void InsuranceRow_SavedForAGoods_GivesTheGoodsRecordTheSameCode()
    {
        var dal = Get<GoodsBaseinfoDal>();
        var code = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "氨咖黄敏胶囊", Unit = "盒", GoodType = GoodsType.XiYao, State = GoodsStatus.Available });
        // GoodsEdit's 保存, after the goods update: the 医保信息 tab goes to the insurance row alone.
        Get<GoodsBaseinfoYibaoDal>().Save(new GoodsBaseinfoYibaoEntity { GoodCode = code, MedicalInsuranceCode = "XN02BEA123A001010100001" });
        var goods = OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>().Where(x => x.TenantId == db.TenantId && x.GoodCode == code).First();
        Assert.Equal("XN02BEA123A001010100001", goods.MedicalInsuranceCode);
    }

    [Fact]
    public void QuickAddModal_SavesUnderTheUsersTenant_AndRefusesTheSameApprovalNumberAndPack()
    {
        var dal = Get<GoodsBaseinfoDal>();
        // GoodsQuickAddModal.OnSaveClick: a form with no Id or tenant, a fresh code, SaveGoodsBaseinfo.
        GoodsBaseinfoDto Form() => new() { GoodCode = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId }), GoodName = "连花清瘟胶囊", ProductName = "连花清瘟胶囊", Aprvno = "国药准字Z20040063", Spec = "0.35g*24粒", Unit = "盒", PackageQty = 1, GoodType = GoodsType.ZhongChengYao };
        // The form has no Id or TenantId, so the tenant on the stored row must come from the
        // current user.
        var saved = dal.SaveGoodsBaseinfo(new CreateGoodsBaseinfoParam { GoodsBaseinfo = Form() });
        Assert.Equal(db.TenantId, OrmDb.Instance.Fsql.Select<GoodsBaseinfoEntity>().Where(x => x.GoodCode == saved.GoodCode).First().TenantId);
        // DetectDuplicateAsync finds it by its approval number; a second save of the same pack is refused.
        Assert.Equal(saved.GoodCode, Assert.Single(dal.GetGoodsBaseinfoListNoImage(new GetGoodsBaseinfoListParam { Aprvno = "国药准字Z20040063", PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 } }).Values).GoodCode);
        // The second save is refused on approval number and pack, even though its goods code is
        // new.
        Assert.Contains("禁止重复导入", Assert.ThrowsAny<Exception>(() => dal.SaveGoodsBaseinfo(new CreateGoodsBaseinfoParam { GoodsBaseinfo = Form() })).Message);
    }
    [Fact]
    public void SplitPack_SetOnTheGoodsEditPage_IsSplitOnTheChaiLingPage_AndOfferedByThePosWithTheGoodsNameAndPrice()
    {
        var fsql = OrmDb.Instance.Fsql;
        var dal = Get<GoodsBaseinfoDal>();
        // GoodsEdit's 包装与拆零 tab: allowed, 粒, 24 a box, 0.80 a piece.
        var code = dal.CreateGoodCode(new CreateGoodCodeParam { TenantId = db.TenantId });
        // Three boxes at 18 each; a box splits into 24 粒 sold at 0.80 a piece.
        dal.CreateGoodsBaseinfoEntity(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "头孢克肟胶囊", Unit = "盒", GoodType = GoodsType.XiYao, State = GoodsStatus.Available, SalePrice = 18m, IsAllowChaiLing = true, ChaiLingUnit = "粒", ChaiLingRate = 24, ChaiLingSalePrice = 0.8m, StockQuantity = 3 });
        // One batch holding the whole stock of 3, within its useful date and with Status true,
        // gives the split page a batch to pick.
        fsql.Insert(new GoodsBatchEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, BatchNo = "CL1", StockQuantity = 3, CostPrice = 12m, Status = true, UsefulDate = DateTime.Today.AddYears(1), MftDate = DateTime.Today.AddYears(-1) }).ExecuteAffrows();

        // GoodsChaiLingEdit: found by name, one box split (two people), then the POS 拆零 panel offers the boxes left to split.
        var bll = Get<GoodsChaiLingBll>();
        var picked = Assert.Single(bll.GetChaiLingableBatchesByKeyword("头孢", 50));
        Assert.Equal(("头孢克肟胶囊", 3), (picked.GoodName, picked.StockQuantity));
        // Splits 1 box of batch CL1, with two operator id and name pairs and an empty remark.
        Assert.True(bll.CreateChaiLing(code, "CL1", DateTime.Now, 1, "u1", "张三", "u2", "李四", "").Success);
        var (pos, total) = bll.GetSellableChaiLingPagedBatches("头孢", 1, 20);
        Assert.Equal(1, total);
        // After splitting one of 3 boxes, the POS panel offers 2 boxes left to split, at the piece
        // price and unit set on the goods.
        Assert.Equal(("头孢克肟胶囊", 2, 0.8m, "粒"), (pos[0].GoodName, pos[0].StockQuantity, pos[0].ChaiLingSalePrice, pos[0].ChaiLingUnit));
    }
    [Fact]
    public void SupplierAccount_CountsApprovedInsAndReturnsOfThePeriod_LessThePaymentsTheReconciliationPageRecords()
    {
        var fsql = OrmDb.Instance.Fsql;
        var dal = Get<SupplierDal>();
        var supplier = new SupplierDto { Id = Guid.NewGuid(), TenantId = db.TenantId, SupplierCode = "S9101", SupplierName = "九州通医药" };
        dal.SaveSupplier(new CreateSupplierParam { TenantId = db.TenantId, Supplier = supplier });
        // A local helper that writes a purchase-in header for this supplier, with an amount, an
        // audit status and an order time given in days before now.
        void In(string no, decimal amt, AuditStatus st, int daysAgo) => fsql.Insert(new TradeBuyinMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = no, SupplierId = supplier.Id.ToString(), TotalAmt = amt, AuditStatus = st, OrderTime = DateTime.Now.AddDays(-daysAgo) }).ExecuteAffrows();
        In("RK1", 100m, AuditStatus.Approved, 3);
        In("RK2", 50m, AuditStatus.Approved, 1);
        In("RK3", 999m, AuditStatus.Pending, 1);      // not approved: not owed
        In("RK4", 70m, AuditStatus.Approved, 90);     // before the period
        fsql.Insert(new TradeRtnoutMainEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, OrderNo = "TH1", SupplierId = supplier.Id.ToString(), TotalAmt = 30m, AuditStatus = AuditStatus.Approved, OrderTime = DateTime.Now.AddDays(-1) }).ExecuteAffrows();
        // 登记付款 on the page.
        dal.RecordPayment(db.TenantId, supplier.Id, supplier.SupplierName, supplier.SupplierCode, 40m, 1, "现金", "", "", "admin");

        // The period runs from 30 days back to a minute ahead, so orders stamped just now fall
        // inside it. The third argument, 0, is the status filter.
        var (items, total, sum) = dal.GetReconciliationList(db.TenantId, "九州", 0, DateTime.Today.AddDays(-30), DateTime.Now.AddMinutes(1), 1, 20);
        var row = Assert.Single(items);
        // Only the approved orders in the period count: RK1 100 + RK2 50 = 150 across 2 orders.
        // RK3 is pending and RK4 is 90 days old. 150 less the 30 return gives 120 net; less the 40
        // paid leaves 80 unpaid. The test expects status 1 for this row.
        Assert.Equal((150m, 2, 30m, 120m, 40m, 80m, 1), (row.BuyinTotal, row.BuyinCount, row.ReturnTotal, row.NetPayable, row.PaidAmount, row.UnpaidAmount, row.Status));
        // One matching supplier, and the summary's unpaid total equals that single row's 80.
        Assert.Equal((1L, 80m), (total, sum.TotalUnpaid));
        // Status filter 3 excludes this supplier, whose row has status 1.
        Assert.Empty(dal.GetReconciliationList(db.TenantId, "九州", 3, DateTime.Today.AddDays(-30), DateTime.Now.AddMinutes(1), 1, 20).Items);
    }

    [Fact]
    public async Task A_supplier_file_imports_the_good_row_and_refuses_the_row_without_a_name()
    {
        // The wizard's template for 供货商资料: a good row, and a row without the name.
        var result = await DataPortBackupPrintTests.ImportFilledTemplateAsync(Get<DataImportService>(), ImportTargetType.Supplier, "suppliers.xlsx",
            (2, "供货商编码", "I0001"), (2, "供货商名称", "上药控股有限公司"), (2, "企业联系电话", "021-12345678"), (3, "供货商编码", "I0002"));

        // The good row imports and the nameless row fails, and the failed row's error names the
        // missing column.
        Assert.Equal((1, 1), (result.SuccessCount, result.FailedCount));
        Assert.Contains("供货商名称", result.Rows.Single(r => r.Status == ImportRowStatus.Failed).ErrorMessage);
        // The supplier list page finds it.
        var listed = Assert.Single(Get<SupplierDal>().GetSupplierList(new GetSupplierParam { TenantId = db.TenantId, Keyword = "上药控股", PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } }).Values);
        // The template's 企业联系电话 column is expected to land in ContactPersonPhone.
        Assert.Equal(("I0001", "021-12345678"), (listed.SupplierCode, listed.ContactPersonPhone));
    }

    [Fact]
    public async Task A_supplier_saved_on_the_edit_page_is_found_by_its_short_code()
    {
        // The page's services; outside a circuit, the navigation and the messages (no AntDesign message service) are the test's.
        var page = new SupplierEdit();
        var (navigation, messages) = (new Navigation(), new AppMessageService());
        // Fills every non-public [Inject] property: the two the test owns are handed in directly,
        // and any other property comes from the scope. If an injected type is not registered,
        // GetRequiredService throws here.
        foreach (var p in typeof(SupplierEdit).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).Where(p => p.IsDefined(typeof(InjectAttribute))))
            p.SetValue(page, p.PropertyType == typeof(NavigationManager) ? navigation : p.PropertyType == typeof(AppMessageService) ? messages : scope.ServiceProvider.GetRequiredService(p.PropertyType));
        // Invokes a non-public page method by name and returns its Task so the test can await it.
        Task Call(string name) => (Task)typeof(SupplierEdit).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(page, null)!;
        // Run first, as Blazor would, so the page has its form object before the test fills it.
        await Call("OnInitializedAsync");
        // 新增 with the required fields filled and 简码 left empty.
        var form = (SupplierDto)typeof(SupplierEdit).GetField("SupplierForm", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page)!;
        (form.SupplierName, form.CocialCreditCode, form.BusinessLicenseNumber, form.LegalRepresentative) = ("国药控股湖北", "91420000MA4K000000", "鄂AA0270001", "张三");
        await Call("OnSaveClick");
        // A successful save navigates to the supplier list. On failure, the assert message lists
        // the page's messages so the cause is visible.
        Assert.True(navigation.Uri.EndsWith("/management/supplier"), string.Join("; ", messages.Messages.Select(m => m.Content)));

        var dal = Get<SupplierDal>();
        // The keyword lookup (SupplierDal.cs 493-508) and the supplier list's search both match the short code.
        var found = dal.GetSupplierByKeyword(new GetSupplierAccountParam { TenantId = db.TenantId, SupplierKeyword = "GYKGHB" });
        Assert.Equal(("国药控股湖北", "GYKGHB"), (found?.SupplierName, found?.SupplierDoCode));
        // The list search is expected to match a prefix of the short code and return the same
        // supplier.
        Assert.Equal(found.Id, Assert.Single(dal.GetSupplierList(new GetSupplierParam { TenantId = db.TenantId, Keyword = "GYKG", PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } }).Values).Id);
    }
}
