/*
 * Runs several BLL classes directly against a MariaDB database created for each test instance,
 * building the BLLs and DALs by hand instead of through DI. The constructor creates the database,
 * points OrmDb at it, and clears OrmDb's cached instance by reflection so OrmDb.Instance is
 * rebuilt for it. Dispose drops the database. Each test pushes an ambient audit context for tenant
 * T1, and rows saved without a tenant id are still found under T1. The OrmDb collection turns off
 * parallel runs because OrmDb's state is process-wide.
 */
using System.Reflection;
using FreeSql;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Goods;
using Jalvanor.Erp.Dals.Repository.Supplier;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Xunit;

namespace Jalvanor.Erp.Tests.Blls
{
    /// <summary>The BLL jobs the web pages call, through OrmDb (tables made from the entities) on a fresh MariaDB database, tenant T1.</summary>
    [Collection("OrmDb")]
    public sealed class BllTests : IDisposable
    {
        const string Tenant = "T1";
        /// <summary>
        /// The password comes from QWX_TEST_DB_PASSWORD and falls back to "root" when the variable
        /// is unset.
        /// </summary>
        static readonly string Pwd = Environment.GetEnvironmentVariable("QWX_TEST_DB_PASSWORD") ?? "root";
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own database named
        /// with 12 hex characters from a GUID.
        /// </summary>
        readonly string db = "qwx_bll_" + Guid.NewGuid().ToString("N")[..12];
        readonly IFreeSql orm;

        /// <summary>Dependencies these jobs take but never call.</summary>
        public class NotCalled : DispatchProxy
        {
            /// <summary>
            /// Every call on a proxy of this type throws NotSupportedException naming the method,
            /// so a dependency used unexpectedly fails the test at once.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        public BllTests()
        {
            // A separate connection with no database in its string creates the new database before
            // OrmDb is pointed at it.
            new FreeSqlBuilder().UseConnectionString(DataType.MySql, $"Data Source=127.0.0.1;port=3306;User Id=root;Password={Pwd};SslMode=none;", null).Build()
                .Ado.ExecuteNonQuery($"CREATE DATABASE `{db}`");
            Assert.True(OrmDb.InitDbConnection(new DbConnectionSettingDto { Host = "127.0.0.1", Port = "3306", DataBase = db, User = "root", Password = Pwd }));
            // OrmDb is built once per process; a class with its own database builds it again.
            typeof(OrmDb).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
            // Read after the reset, so orm is the instance rebuilt for this test's database.
            orm = OrmDb.Instance.Fsql;
        }

        public void Dispose() => orm.Ado.ExecuteNonQuery($"DROP DATABASE `{db}`");

        /// <summary>
        /// The returned handle must stay undisposed for the test body; each test holds it in a
        /// using.
        /// </summary>
        static IDisposable AsTenant() => AmbientAuditContext.Push(new AuditContext("u1", "tester", Tenant));

        [Fact]
        public void Goods_DI_codes_merge_into_the_cached_column_and_replace_drops_the_rest()
        {
            using var _ = AsTenant();
            var uow = new JalvanorUnitOfWork(orm);
            var bll = new GoodsBaseinfoBll(new GoodsBaseinfoDal(new GoodsBaseinfoRepository(orm, uow), uow, DispatchProxy.Create<ICurrentUser, NotCalled>()), new GoodsTraceCodeMappingDal());
            var id = Guid.NewGuid();
            // The cached column starts as "A|B", the form the merge below has to parse.
            orm.Insert(new GoodsBaseinfoEntity { Id = id, GoodCode = "G1", GoodName = "G1", DICode = "A|B" }).ExecuteAffrows();
            string Column() => orm.Select<GoodsBaseinfoEntity>().Where(x => x.Id == id).First(x => x.DICode);

            // " b " is trimmed and matches B in the column, so it adds nothing new there, while C
            // is added. The column is rewritten comma-joined as "A,B,C". The mappings keep only
            // the passed codes, trimmed: "b" and "C".
            bll.UpsertGoodsDICodes(Tenant, id, new() { new() { DICode = " b " }, new() { DICode = "C", PackageLevel = 2, PackageQty = 10 } }, false);
            Assert.Equal("A,B,C", Column());
            Assert.Equal(new[] { "b", "C" }, bll.GetDICodeMappings(Tenant, id).Select(m => m.DICode));
            // A lookup matches on the code and the package level together. C at level 2 finds the
            // goods; C at level 0 does not.
            Assert.Equal(id, bll.GetCurrentMappingGoodsId(Tenant, "C", 2));
            Assert.Null(bll.GetCurrentMappingGoodsId(Tenant, "C", 0));

            // With replace set to true, only the new codes remain, both in the column and in the
            // mappings.
            bll.UpsertGoodsDICodes(Tenant, id, new() { new() { DICode = "D" } }, true);
            Assert.Equal("D", Column());
            Assert.Equal("D", Assert.Single(bll.GetDICodeMappings(Tenant, id)).DICode);
            // An empty tenant is rejected with ArgumentException even when the list is null.
            Assert.Throws<ArgumentException>(() => bll.UpsertGoodsDICodes("", id, null, true));
        }

        [Fact]
        public void Tcm_formula_is_saved_with_its_items_found_for_reuse_and_marked_used()
        {
            using var _ = AsTenant();
            var bll = new TcmFormulaBll(new TcmFormulaDal());
            var id = bll.SaveFormula(new TcmFormulaDto { FormulaName = "四物汤", BuyerName = "张三", Items = { new() { GoodCode = "H1" }, new() { GoodCode = "H2" } } });

            // The keyword is a single character of the buyer name, so the reuse search has to
            // match part of a name.
            Assert.Equal(id, Assert.Single(bll.GetReuseList(new GetTcmFormulaParam { TenantId = Tenant, Keyword = "张" })).Id.ToString());
            bll.MarkFormulaUsed(id, 3);
            var saved = bll.GetFormulaDetail(id);
            Assert.Equal(new[] { "H1", "H2" }, saved.Items.Select(i => i.GoodCode));
            // Marking the formula used once with dose count 3 gives a usage count of 1 and a
            // default dose count of 3.
            Assert.Equal((1, 3), (saved.UsageCount, saved.DefaultDoseCount));
        }

        [Fact]
        public void Receipt_config_defaults_per_type_saves_and_resets()
        {
            using var _ = AsTenant();
            var bll = new PosReceiptTemplateBll(new PosReceiptTemplateDal());
            var type = ConstDefinition.ReceiptTypeSaleReturn;
            var config = bll.GetConfig(type);
            // Before anything is saved, the sale-return type returns its built-in default title.
            Assert.Equal("退货凭证", config.ChnTitle);

            config.ChnTitle = "退货单";
            bll.SaveConfig(type, config, "我的退货单");
            Assert.Equal("退货单", bll.GetConfig(type).ChnTitle);
            // The template name passed to SaveConfig is stored on that type's template row.
            Assert.Equal("我的退货单", bll.GetAllTemplates().Single(t => t.ReceiptType == type).TemplateName);

            bll.ResetToDefault(type);
            Assert.Equal("退货凭证", bll.GetConfig(type).ChnTitle);
        }

        [Fact]
        public void Document_config_saves_per_module_and_resets()
        {
            using var _ = AsTenant();
            var bll = new DocumentTemplateBll(new DocumentTemplateDal());
            bll.SaveConfig("purchase", new DocumentConfigDto { Paper = "a5l" });
            // Saving for one module leaves the others on their default paper.
            Assert.Equal(("a5l", "a4p"), (bll.GetConfig("purchase").Paper, bll.GetConfig("sale").Paper));
            bll.ResetToDefault("purchase");
            Assert.Equal("a4p", bll.GetConfig("purchase").Paper);
        }

        [Fact]
        public void Shelf_is_the_batch_shelf_else_the_goods_default_shelf()
        {
            using var _ = AsTenant();
            var bll = new BatchShelfRelationBll(new BatchShelfRelationDal());
            var shelf = new WarehouseShelfEntity { Id = Guid.NewGuid(), ShelfCode = "A-01" };
            orm.Insert(shelf).ExecuteAffrows();
            orm.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), GoodCode = "G1", GoodName = "G1", DefaultShelfId = shelf.Id.ToString() }).ExecuteAffrows();
            var input = new BaseGetParam { TenantId = Tenant };
            // With no batch relation for G1/B1, the goods' default shelf is used.
            Assert.Equal("A-01", bll.ResolveShelf(input, "G1", "B1").ShelfCode);

            bll.Insert(new BatchShelfRelationEntity { Id = Guid.NewGuid(), GoodCode = "G1", BatchNo = "B1", ShelfId = Guid.NewGuid().ToString(), ShelfCode = "B-02" });
            // Once a relation exists for the batch, its ShelfCode wins. That code comes from the
            // relation row itself, since its ShelfId points to no inserted shelf.
            Assert.Equal("B-02", bll.ResolveShelf(input, "G1", "B1").ShelfCode);
        }

        [Fact]
        public void Supplier_search_by_name_matches_the_whole_name()
        {
            using var _ = AsTenant();
            var uow = new JalvanorUnitOfWork(orm);
            var bll = new SupplierBll(new SupplierDal(new SupplierRepository(orm, uow), uow, DispatchProxy.Create<ISystemContext, NotCalled>()));
            // Both names contain the keyword, but only the exact full name should come back.
            orm.Insert(new[] { new SupplierEntity { Id = Guid.NewGuid(), SupplierCode = "S1", SupplierName = "华康医药" }, new SupplierEntity { Id = Guid.NewGuid(), SupplierCode = "S2", SupplierName = "华康医药二部" } }).ExecuteAffrows();

            var page = bll.GetSupplierListBySupplierName(new GetSupplierParam { TenantId = Tenant, Keyword = "华康医药" });
            Assert.Equal("华康医药", Assert.Single(page.Values).SupplierName);
        }
    }

    /// <summary>OrmDb is process-wide: its users run apart from each other.</summary>
    [CollectionDefinition("OrmDb", DisableParallelization = true)]
    public class OrmDbCollection { }
}
