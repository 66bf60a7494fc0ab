/*
 * Builds a tenant's yearly purchase budget report and saves its monthly budget amounts. Budgets
 * live in DataParam rows whose codes join the prefix, the year and a two-digit month. Actual spend
 * comes from buy-in orders that passed audit in that year. GetYearlyBudget runs three queries
 * once, then groups the rows by month in memory into twelve items. ResolveStatus labels each item,
 * and the items are summed into year totals. SaveYearlyBudget writes the same code format back,
 * updating a month's row if it exists and inserting one if not.
 */
using System;
using System.Linq;
using FreeSql;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 采购预算数据访问层
    /// 直接访问采购明细表和订单表，实时计算预算执行情况
    /// 预算值存储在 DataParam 表
    /// </summary>
    public partial class PurchaseBudgetDal : BaseDal
    {
        /// <summary>
        /// Both the read path and the save path build codes from this prefix, so changing it
        /// orphans budgets that are already stored.
        /// </summary>
        private const string BudgetCodePrefix = "PurchaseBudget_";

        /// <summary>
        /// 获取年度预算执行情况
        /// </summary>
        public PurchaseBudgetDto GetYearlyBudget(string tenantId, int year)
        {
            // 1. 计算年份范围
            var startDate = new DateTime(year, 1, 1);
            // The end date is exclusive, so orders at any time on the last day of December still
            // fall inside the year.
            var endDate = startDate.AddYears(1);

            // 2. 从订单表查询该年已审核订单的总金额（按月统计）
            var buyins = Orm.Select<TradeBuyinMainEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.AuditStatus == AuditStatus.Passed)
                .Where(x => x.OrderTime >= startDate && x.OrderTime < endDate)
                .ToList(x => new
                {
                    x.OrderTime,
                    x.OrderNo,
                    x.TotalAmt,
                    x.SupplierId
                });

            // 3. 从 DataParam 查询各月预算值
            var budgetPrefix = $"{BudgetCodePrefix}{year}_";
            // The trailing underscore in the prefix stops one year's codes from matching a longer
            // year string; the rows are fetched once and matched per month in memory.
            var budgetParams = Orm.Select<DataParamEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.Code.StartsWith(budgetPrefix))
                .ToList(x => new { x.Code, x.Value });

            // 4. 从采购明细表查询该年已审核订单的物料明细
            var details = Orm.Select<TradeBuyinListEntity, TradeBuyinMainEntity>()
                .LeftJoin((l, m) => l.OrderNo == m.OrderNo)
                .Where((l, m) => m.TenantId == tenantId)
                .Where((l, m) => m.AuditStatus == AuditStatus.Passed)
                .Where((l, m) => m.OrderTime >= startDate && m.OrderTime < endDate)
                .ToList((l, m) => new
                {
                    m.OrderTime,
                    l.GoodCode
                });

            // 5. 组装12个月数据
            var months = Enumerable.Range(1, 12)
                .Select(month =>
                {
                    // For month 3 the key ends in "_03", matching the D2 format used when saving.
                    var key = $"{budgetPrefix}{month:D2}";
                    // A missing row or an unparsable value leaves budget at 0, which later yields
                    // status "Empty" and a Rate of 0.
                    decimal.TryParse(budgetParams.FirstOrDefault(x => x.Code == key)?.Value, out var budget);

                    // Grouping by Month alone is enough because the query already limited orders
                    // to the requested year.
                    var monthBuyins = buyins.Where(x => x.OrderTime.Month == month).ToList();
                    var actual = monthBuyins.Sum(x => x.TotalAmt);
                    var orderCount = monthBuyins.Count;

                    // 统计供应商数（去重）
                    var supplierCount = monthBuyins.Select(x => x.SupplierId).Distinct().Where(s => !string.IsNullOrEmpty(s)).Count();

                    // 统计物料种类（去重）
                    var skuCount = details
                        .Where(d => d.OrderTime.Month == month)
                        .Select(d => d.GoodCode)
                        .Distinct()
                        .Where(c => !string.IsNullOrEmpty(c))
                        .Count();

                    // With budget 1000 and actual 850, Rate is 85.0 and Remain is 150; with budget
                    // 0, Remain is the negated actual.
                    var item = new MonthlyBudgetItem
                    {
                        Month = month,
                        MonthLabel = $"{month}月",
                        Budget = budget,
                        Actual = actual,
                        Remain = budget - actual,
                        Rate = budget > 0 ? Math.Round(actual / budget * 100, 1) : 0,
                        OrderCount = orderCount,
                        SupplierCount = supplierCount,
                        SkuCount = skuCount
                    };

                    // Status is set after the initializer because ResolveStatus reads Rate, Budget
                    // and Actual from the finished item.
                    item.Status = ResolveStatus(item);
                    return item;
                }).ToList();

            // 6. 汇总年度数据
            var dto = new PurchaseBudgetDto
            {
                Year = year,
                Months = months,
                YearBudget = months.Sum(m => m.Budget),
                YearActual = months.Sum(m => m.Actual),
                CurrentMonth = (DateTime.Now.Year == year) ? DateTime.Now.Month : 0,
                BudgetSetMonths = months.Count(m => m.Budget > 0),
                OverBudgetMonths = months.Count(m => m.Status == "Over"),
                WarningMonths = months.Count(m => m.Status == "Warning")
            };

            // The year rate comes from the summed totals, not from averaging the monthly rates.
            dto.YearRate = dto.YearBudget > 0
                ? Math.Round(dto.YearActual / dto.YearBudget * 100, 1)
                : 0;
            dto.YearRemain = dto.YearBudget - dto.YearActual;

            // 当月数据
            if (dto.CurrentMonth >= 1 && dto.CurrentMonth <= 12)
            {
                // The range check guarantees a match, since months holds every month from 1 to 12;
                // for other years CurrentMonth is 0 and the current-month fields keep their
                // defaults.
                var currentItem = months.First(m => m.Month == dto.CurrentMonth);
                dto.CurrentMonthBudget = currentItem.Budget;
                dto.CurrentMonthActual = currentItem.Actual;
                dto.CurrentMonthRate = currentItem.Rate;
            }

            return dto;
        }

        /// <summary>
        /// 保存年度预算（写入 DataParam）
        /// </summary>
        public void SaveYearlyBudget(string tenantId, string operatorId, string operatorName, int year, decimal[] monthlyBudgets)
        {
            // All twelve values are required, so a partial update must resend the months it leaves
            // unchanged.
            if (monthlyBudgets == null || monthlyBudgets.Length != 12)
                throw new ArgumentException("必须提供 12 个月份的预算金额", nameof(monthlyBudgets));

            for (int i = 0; i < 12; i++)
            {
                var month = i + 1;
                // This must match the key format read in GetYearlyBudget, or saved values would
                // never be found.
                var key = $"{BudgetCodePrefix}{year}_{month:D2}";
                var value = monthlyBudgets[i];

                // 先查询是否已存在
                var existing = Orm.Select<DataParamEntity>()
                    .Where(x => x.TenantId == tenantId && x.Code == key)
                    .First();

                // Values are stored with format F0, so 1234.6 is saved as "1235" and reads back as
                // a whole number; updates leave Name and Comment unchanged.
                if (existing != null)
                {
                    // 更新
                    Orm.Update<DataParamEntity>()
                        .Set(x => x.Value, value.ToString("F0"))
                        .Set(x => x.LastModifierId, operatorId)
                        .Set(x => x.LastModificationTime, DateTime.Now)
                        .Where(x => x.Id == existing.Id)
                        .ExecuteAffrows();
                }
                else
                {
                    // 新增
                    Orm.Insert<DataParamEntity>(new DataParamEntity
                    {
                        Id = Guid.NewGuid(),
                        TenantId = tenantId,
                        Code = key,
                        Value = value.ToString("F0"),
                        Name = $"{year}年{month}月采购预算",
                        Comment = "由采购预算管理页面设置",
                        ValueDataType = "decimal",
                        CreatorId = operatorId,
                        CreatorName = operatorName,
                        CreationTime = DateTime.Now,
                        LastModifierId = operatorId,
                        LastModificationTime = DateTime.Now,
                        IsDeleted = false
                    }).ExecuteAffrows();
                }
            }
        }

        /// <summary>
        /// The checks run in order, so a month with no budget is "Empty" even if it has spending,
        /// and an unspent month with a budget is "Idle".
        /// </summary>
        private static string ResolveStatus(MonthlyBudgetItem item)
        {
            if (item.Budget <= 0)
                return "Empty";
            if (item.Actual <= 0)
                return "Idle";
            // Rate is already rounded to one decimal, so 100.04 becomes 100.0 and reports
            // "Warning", not "Over".
            if (item.Rate > 100)
                return "Over";
            // The band runs from 80 to 100 inclusive; budget 1000 with actual 850 gives Rate 85
            // and "Warning".
            if (item.Rate >= 80)
                return "Warning";
            return "Healthy";
        }
    }
}
