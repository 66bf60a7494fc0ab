/*
 * Each test gets its own MySQL-protocol database, which the constructor creates and Dispose drops,
 * and a FreeSql instance that creates each entity's table the first time it is used. The
 * constructor also sets up three things every test shares: CurdBefore records each statement in
 * sql, AuditValue stamps "T1" into an empty TenantId on insert, and a global ITenant filter
 * compares rows with the mutable tenant field. The tests then run CRUD, joins, paging, grouping,
 * raw SQL, units of work, DTO projection and a write-refusing hook against that one instance.
 */
using FreeSql;
using FreeSql.Aop;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Xunit;

namespace Jalvanor.Erp.Tests.FreeSql
{
    /// <summary>The ORM calls the DALs make, on a fresh MariaDB database whose tables come from the 001 entities (UseAutoSyncStructure).</summary>
    public sealed class FreeSqlOrmTests : IDisposable
    {
        /// <summary>
        /// Ends in ";" so the constructor can append "Initial Catalog=..." directly; the password
        /// comes from QWX_TEST_DB_PASSWORD when it is set and is "root" otherwise.
        /// </summary>
        static readonly string Server = "Data Source=127.0.0.1;port=3306;User Id=root;Password=" + (Environment.GetEnvironmentVariable("QWX_TEST_DB_PASSWORD") ?? "root") + ";CharSet=utf8;SslMode=none;Allow User Variables=True;";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own database, e.g.
        /// qwx_fsql_ followed by the first 12 hex digits of a fresh Guid.
        /// </summary>
        readonly string db = "qwx_fsql_" + Guid.NewGuid().ToString("N")[..12];
        readonly IFreeSql fsql;
        /// <summary>
        /// Holds one "CurdType table: SQL" entry per statement; tests search it to see which table
        /// a statement went to.
        /// </summary>
        readonly List<string> sql = new();
        /// <summary>
        /// An empty string switches the tenant filter off; a test that sets a tenant puts "" back
        /// afterwards.
        /// </summary>
        string tenant = "";

        public FreeSqlOrmTests()
        {
            // This connection names no catalog because the database does not exist yet; the
            // instance is built for this one statement only.
            new FreeSqlBuilder().UseConnectionString(DataType.MySql, Server, null).Build().Ado.ExecuteNonQuery($"CREATE DATABASE `{db}`");
            // UseAutoSyncStructure creates each entity's table on first use, so no schema script
            // is needed.
            fsql = new FreeSqlBuilder().UseConnectionString(DataType.MySql, Server + "Initial Catalog=" + db + ";", null).UseAutoSyncStructure(true).Build();
            fsql.Aop.CurdBefore += (s, e) => sql.Add($"{e.CurdType} {e.Table?.DbName}: {e.Sql}");
            fsql.Aop.AuditValue += (s, e) =>
            {
                // Fires only for inserts, only for TenantId, and only when the value is null or
                // empty, so Goods(...) rows, which leave TenantId unset, are stored under "T1".
                if (e.AuditValueType == AuditValueType.Insert && e.Property.Name == nameof(ITenant.TenantId) && string.IsNullOrEmpty(e.Value as string)) e.Value = "T1";
            };
            // The filter calls CurrentTenant() rather than holding a copied value, so it reads
            // tenant when each query runs: with "" every row passes, with "T2" only T2 rows do.
            fsql.GlobalFilter.Apply<ITenant>("Tenant", x => CurrentTenant() == "" || x.TenantId == CurrentTenant());
        }

        string CurrentTenant() => tenant;

        /// <summary>
        /// Dropping the whole database also removes every table that auto-sync created.
        /// </summary>
        public void Dispose() => fsql.Ado.ExecuteNonQuery($"DROP DATABASE `{db}`");

        /// <summary>
        /// Leaves TenantId unset so that the AuditValue hook fills it in.
        /// </summary>
        static GoodsBaseinfoEntity Goods(string code, int stock) => new() { Id = Guid.NewGuid(), GoodCode = code, GoodName = "Name " + code, StockQuantity = stock };

        [Fact]
        public void Insert_select_update_delete_round_trip_with_audit_and_tenant_filter()
        {
            var g = Goods("G1", 5);
            Assert.Equal(1, fsql.Insert(g).ExecuteAffrows());
            // Shows the CurdBefore hook saw the insert and that it was aimed at the
            // qwx_goods_baseinfo table.
            Assert.Contains(sql, s => s.StartsWith("Insert qwx_goods_baseinfo"));

            var read = fsql.Select<GoodsBaseinfoEntity>().Where(x => x.Id == g.Id).ToOne();
            Assert.Equal(("G1", "T1"), (read.GoodCode, read.TenantId));
            // Goods never sets CreationTime, so a non-default value here had to be filled in on
            // the insert path.
            Assert.NotEqual(default, read.CreationTime);
            var idText = g.Id.ToString();
            // Id.ToString() inside the lambda becomes part of the SQL, and the comparison is with
            // a string built outside the query.
            Assert.Equal(1, fsql.Select<GoodsBaseinfoEntity>().Where(x => x.Id.ToString() == idText).Count());

            var update = fsql.Update<GoodsBaseinfoEntity>().Where(x => x.Id == g.Id);
            // An expression update that adds 2 to the stored value: stock 5 becomes 7.
            update.Set(x => x.StockQuantity + 2);
            update.Set(x => x.GoodName, "Renamed");
            // Both Set calls add to the same builder and go out as one UPDATE that affects the
            // single row.
            Assert.Equal(1, update.ExecuteAffrows());
            Assert.Equal((7, "Renamed"), fsql.Select<GoodsBaseinfoEntity>().Where(x => x.Id == g.Id).First(x => new { x.StockQuantity, x.GoodName }) is var r ? (r.StockQuantity, r.GoodName) : default);

            tenant = "T2";
            // The row carries TenantId "T1", so with tenant "T2" the filter hides it (0), while
            // DisableGlobalFilter shows it again (1).
            Assert.Equal(0, fsql.Select<GoodsBaseinfoEntity>().Count());
            Assert.Equal(1, fsql.Select<GoodsBaseinfoEntity>().DisableGlobalFilter().Count());
            // Reset so the delete and the Any check below can see the row.
            tenant = "";

            Assert.Equal(1, fsql.Delete<GoodsBaseinfoEntity>().Where(x => x.GoodCode == "G1").ExecuteAffrows());
            Assert.False(fsql.Select<GoodsBaseinfoEntity>().Any());
        }

        [Fact]
        public void Joins_paging_grouping_and_raw_sql()
        {
            var main = new TradeSaleMainEntity { OrderNo = "S1", TotalAmt = 30 };
            fsql.Insert(main).ExecuteAffrows();
            fsql.Insert(new[] { Goods("A", 1), Goods("B", 2) }).ExecuteAffrows();
            fsql.Insert(new List<TradeSaleListEntity>
            {
                new() { Id = Guid.NewGuid(), OrderNo = "S1", GoodCode = "A", BatchNo = "1", Quantity = 1 },
                new() { Id = Guid.NewGuid(), OrderNo = "S1", GoodCode = "A", BatchNo = "2", Quantity = 2 },
                new() { Id = Guid.NewGuid(), OrderNo = "S1", GoodCode = "B", BatchNo = "3", Quantity = 4 },
            }).ExecuteAffrows();

            // Left join on OrderNo; all three lines belong to S1, whose TotalAmt 30 passes > 10,
            // so all three come back sorted by BatchNo.
            var two = fsql.Select<TradeSaleListEntity, TradeSaleMainEntity>()
                .LeftJoin((d, m) => d.OrderNo == m.OrderNo)
                .Where((d, m) => m.TotalAmt > 10)
                .OrderBy((d, m) => d.BatchNo)
                .ToList((d, m) => new { d.BatchNo, m.TotalAmt });
            Assert.Equal(new[] { "1", "2", "3" }, two.Select(x => x.BatchNo));

            // Three-table query: inner join to the main row, left join to goods on GoodCode; only
            // B has stock 2, so only batch "3" qualifies.
            var three = fsql.Select<TradeSaleListEntity>()
                .From<TradeSaleMainEntity, GoodsBaseinfoEntity>((s, m, g) => s.InnerJoin(d => d.OrderNo == m.OrderNo).LeftJoin(d => d.GoodCode == g.GoodCode))
                .Where((d, m, g) => g.StockQuantity == 2)
                .ToList((d, m, g) => new { d.BatchNo, g.GoodName, m.OrderNo });
            Assert.Equal(("3", "Name B", "S1"), (three.Single().BatchNo, three.Single().GoodName, three.Single().OrderNo));

            // Count(out total) counts every row before paging (3); page 2 of size 2 holds only the
            // third row, batch "3".
            var page = fsql.Select<TradeSaleListEntity>().Count(out var total).Page(2, 2).OrderBy(x => x.BatchNo).ToList();
            Assert.Equal((3L, "3"), (total, page.Single().BatchNo));

            // A has two lines (quantity 1+2=3) and B has one, so Having Count() > 1 leaves only A.
            var groups = fsql.Select<TradeSaleListEntity>().GroupBy(x => x.GoodCode).Having(g => g.Count() > 1).ToList(g => new { g.Key, n = g.Count(), q = g.Sum(g.Value.Quantity) });
            Assert.Equal(("A", 2, 3m), (groups.Single().Key, groups.Single().n, groups.Single().q));

            // Raw WHERE text with ?name parameters filled from the anonymous object; both A lines
            // (quantity 1 and 2) are under 5.
            Assert.Equal(2, fsql.Select<TradeSaleListEntity>().Where("GoodCode = ?code AND Quantity < ?max", new { code = "A", max = 5 }).Count());
            Assert.Equal(1, fsql.Ado.ExecuteNonQuery("UPDATE qwx_trd_salelist SET Quantity = ?q WHERE BatchNo = ?b", new { q = 9, b = "3" }));
            // Reads the raw update back, this time passing the parameter from a dictionary instead
            // of an object.
            Assert.Equal(9, fsql.Ado.QuerySingle<int>("SELECT Quantity FROM qwx_trd_salelist WHERE BatchNo = ?b", new Dictionary<string, object> { ["b"] = "3" }));
        }

        [Fact]
        public void Unit_of_work_rolls_back_and_commits()
        {
            // The insert is visible inside the unit of work, but Rollback discards it, so the
            // count outside is 0.
            using (var uow = fsql.CreateUnitOfWork())
            {
                uow.Orm.Insert(Goods("U1", 1)).ExecuteAffrows();
                Assert.Equal(1, uow.Orm.Select<GoodsBaseinfoEntity>().Count());
                uow.Rollback();
            }
            Assert.Equal(0, fsql.Select<GoodsBaseinfoEntity>().Count());

            using (var uow = fsql.CreateUnitOfWork())
            {
                // Inserted through the root instance but tied to the unit of work's transaction,
                // so the row only persists once Commit runs.
                fsql.Insert(Goods("U2", 1)).WithTransaction(uow.GetOrBeginTransaction()).ExecuteAffrows();
                uow.Commit();
            }
            Assert.Equal("U2", fsql.Select<GoodsBaseinfoEntity>().First(x => x.GoodCode));
        }

        [Fact]
        public void Dto_projection_over_a_join_takes_same_named_columns_from_the_main_table_plus_the_listed_ones()
        {
            var main = new TradeSaleMainEntity { Id = Guid.NewGuid(), OrderNo = "S9", TotalAmt = 12, CashierId = "U1", Remark = "sale" };
            fsql.Insert(main).ExecuteAffrows();
            fsql.Insert(new UserAccountEntity { Id = Guid.NewGuid(), UserCode = "U1", UserName = "Ann", Remark = "user" }).ExecuteAffrows();
            var q = fsql.Select<TradeSaleMainEntity, UserAccountEntity>().LeftJoin((m, u) => m.CashierId == u.UserCode);

            // Only CashierName is listed, yet Id, OrderNo, TotalAmt and Remark come back filled
            // from the main table; Remark is "sale", not the user's "user".
            var dto = q.First((m, u) => new Jalvanor.Erp.Models.Dtos.SaleMainDto { CashierName = u.UserName });
            Assert.Equal((main.Id, "S9", 12m, "sale", "Ann"), (dto.Id, dto.OrderNo, dto.TotalAmt, dto.Remark, dto.CashierName));
            // When the projection is the entity itself with only OrderNo listed, TotalAmt is not
            // filled and stays 0.
            Assert.Equal(0m, q.First((m, u) => new TradeSaleMainEntity { OrderNo = m.OrderNo }).TotalAmt);
        }

        [Fact]
        public void Join_on_parsed_guid_or_order_no_pairs_each_line_with_its_own_plan_under_the_tenant_filter()
        {
            var plans = new[] { "P1", "P2" }.Select(no => new PromotionMainEntity { Id = Guid.NewGuid(), OrderNo = no, PromotionType = Jalvanor.Erp.Models.Common.Enums.PromotionType.SingleSpecialOffer }).ToArray();
            fsql.Insert(plans).ExecuteAffrows();
            // Each detail stores its plan's Guid as text in PromotionId and gets GoodCode "GP1" or
            // "GP2".
            fsql.Insert(plans.Select(m => new PromotionGoodsSpecialPriceDetailEntity { Id = Guid.NewGuid(), PromotionId = m.Id.ToString(), OrderNo = m.OrderNo, GoodCode = "G" + m.OrderNo }).ToList()).ExecuteAffrows();
            // The insert hook stamped every row "T1", so the filter off ("") and tenant "T1" must
            // both return the same two pairs.
            foreach (var t in new[] { "", "T1" })
            {
                tenant = t;
                // The join parses the text Guid and also allows an OrderNo match; in both cases a
                // line matches only its own plan, never the other one.
                var rows = fsql.Select<PromotionGoodsSpecialPriceDetailEntity, PromotionMainEntity>()
                    .LeftJoin((d, m) => Guid.Parse(d.PromotionId) == m.Id || d.OrderNo == m.OrderNo)
                    .Where((d, m) => m.PromotionType == Jalvanor.Erp.Models.Common.Enums.PromotionType.SingleSpecialOffer)
                    .ToList((d, m) => new { d.GoodCode, m.OrderNo });
                // Sorted first so the check does not depend on the order in which rows come back.
                Assert.Equal(new[] { ("GP1", "P1"), ("GP2", "P2") }, rows.Select(r => (r.GoodCode, r.OrderNo)).OrderBy(r => r).ToArray());
            }
        }

        [Fact]
        public void CurdBefore_can_refuse_a_write()
        {
            // Added after the constructor's logging hook; it lets selects through and throws for
            // any other statement before it runs.
            fsql.Aop.CurdBefore += (s, e) => { if (e.CurdType != CurdType.Select) throw new InvalidOperationException("read only: " + e.Table.DbName); };
            var ex = Assert.Throws<InvalidOperationException>(() => fsql.Insert(Goods("R", 1)).ExecuteAffrows());
            Assert.Equal("read only: qwx_goods_baseinfo", ex.Message);
            // Count is 0, so the refused insert never reached the database.
            Assert.Equal(0, fsql.Select<GoodsBaseinfoEntity>().Count());
        }
    }
}
