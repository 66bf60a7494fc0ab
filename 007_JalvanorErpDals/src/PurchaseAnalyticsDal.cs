using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Built without a repository, unlike PurchaseAgreementDal.
    /// </summary>
    public partial class PurchaseAnalyticsDal : BaseDal
    {
        public PurchaseAnalyticsDal() { }

        /// <summary>
        /// ABC分类: goods ranked by their amount on the audited purchase-in orders of [start, end], with share and
        /// cumulative share (%); class A while the cumulative share is within 70%, B within 90%, C after.
        /// </summary>
        public List<PurchaseAbcItem> GetAbcAnalysis(string tenantId, DateTime? start, DateTime? end)
        {
            var orderNos = Orders(tenantId, start, end).Select(o => o.OrderNo).ToList();
            var lines = orderNos.Count == 0 ? new List<GoodsLine>() : Orm.Select<TradeBuyinListEntity, GoodsBaseinfoEntity>()
                .LeftJoin((l, g) => l.GoodCode == g.GoodCode && l.TenantId == g.TenantId)
                .Where((l, g) => l.TenantId == tenantId && orderNos.Contains(l.OrderNo))
                .ToList((l, g) => new GoodsLine { GoodCode = l.GoodCode, GoodName = g.GoodName, Spec = g.Spec, Unit = g.Unit, TotalAmt = l.TotalAmt });
            var total = lines.Sum(l => l.TotalAmt);
            decimal cumulative = 0;
            return lines.GroupBy(l => l.GoodCode).Select(g => new PurchaseAbcItem { GoodCode = g.Key, GoodName = g.First().GoodName, Spec = g.First().Spec, Unit = g.First().Unit, Amount = g.Sum(l => l.TotalAmt) })
                .OrderByDescending(x => x.Amount).ToList()
                .Select((x, i) =>
                {
                    x.Rank = i + 1;
                    x.Share = total > 0 ? x.Amount / total * 100 : 0;
                    x.CumulativeShare = cumulative += x.Share;
                    x.AbcClass = cumulative <= 70 ? "A" : cumulative <= 90 ? "B" : "C";
                    return x;
                }).ToList();
        }
    }

    /// <summary>ABC分类 row: one goods with its purchase-in amount, share and cumulative share (%) and class.</summary>
    public class PurchaseAbcItem
    {
        public int Rank { get; set; }
        public string GoodCode { get; set; }
        public string GoodName { get; set; }
        public string Spec { get; set; }
        public string Unit { get; set; }
        public decimal Amount { get; set; }
        public decimal Share { get; set; }
        public decimal CumulativeShare { get; set; }
        public string AbcClass { get; set; }
    }
}
