using System.Collections;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>
/// 单据打印数据：按模块 + 单号取主表与明细（与各单据页面同一 DAL 查询），
/// 按 DocumentModuleCatalog 的字段名填成表头取值 / 明细行 / 合计。
/// 金额列 = 数量 × 单价；日期按 yyyy-MM-dd，金额/单价两位小数。
/// </summary>
public class DocumentPrintDataService
{
    private readonly ICurrentUser CurrentUser;
    private readonly ISystemContext SystemContext;
    private readonly IServiceProvider Services;

    public DocumentPrintDataService(ICurrentUser currentUser, ISystemContext systemContext, IServiceProvider services)
    {
        CurrentUser = currentUser;
        SystemContext = systemContext;
        Services = services;
    }

    /// <summary>当前门店名称（企业注册信息里的企业名）。</summary>
    public string StoreName => SystemContext?.EntpInfo?.EntpName ?? string.Empty;

    /// <summary>按单号顺序取单据；不存在的单号跳过。</summary>
    public List<DocOrderData> Load(string module, List<string> orderNos)
    {
        // An unknown module throws rather than returning an empty list, so the caller learns the
        // module has no print definition.
        var def = DocumentModuleCatalog.Get(module) ?? throw new InvalidOperationException($"模块「{module}」尚未接入新版单据打印");
        // One large page, so a single call returns all rows for one order number.
        var pager = new PagerInfo { PageIndex = 1, PageSize = 9999 };
        var tenantId = CurrentUser.TenantId;
        // Each branch binds a query that returns one order's main record and its lines.
        Func<string, (object? Main, IEnumerable Lines)> query;
        if (module == ConstDefinition.PrintTemplateModulePurchase)
        {
            var dal = Dal<TradePurchaseDal>();
            // Results are matched again on the exact OrderNo, so only this order's main record and
            // lines are used.
            query = no => (dal.GetPurchaseMainList(new GetPurchaseMainParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.FirstOrDefault(m => m.OrderNo == no),
                dal.GetPurchaseDetailList(new GetPurchaseListParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.Where(d => d.OrderNo == no));
        }
        else if (module == ConstDefinition.PrintTemplateModuleTakeover)
        {
            var dal = Dal<TradeTakeoverDal>();
            query = no => (dal.GetTakeoverMainList(new GetTakeoverMainParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.FirstOrDefault(m => m.OrderNo == no),
                dal.GetTakeoverDetailList(new GetTakeoverDetailListParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.Where(d => d.OrderNo == no));
        }
        else if (module == ConstDefinition.PrintTemplateModuleBuyin)
        {
            var dal = Dal<TradeBuyinDal>();
            query = no => (dal.GetBuyinMainList(new GetBuyinMainListParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.FirstOrDefault(m => m.OrderNo == no),
                dal.GetBuyinDetailList(new GetBuyinDetailListParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.Where(d => d.OrderNo == no));
        }
        else if (module == ConstDefinition.PrintTemplateModuleRtnout)
        {
            var dal = Dal<TradeRtnoutDal>();
            query = no => (dal.GetRtnoutMainList(new BaseGetOrderMainParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.FirstOrDefault(m => m.OrderNo == no),
                dal.GetRtnoutDetailList(new BaseGetOrderDetailParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.Where(d => d.OrderNo == no));
        }
        else
        {
            // Every module not matched above falls through to the reject DAL.
            var dal = Dal<TradeRejectDal>();
            query = no => (dal.GetRejectMainList(new GetRejectMainParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.FirstOrDefault(m => m.OrderNo == no),
                dal.GetRejectDetailList(new BaseGetOrderDetailParam { TenantId = tenantId, OrderNo = no, PagerInfo = pager }).Values.Where(d => d.OrderNo == no));
        }

        var result = new List<DocOrderData>();
        // Output follows the order of orderNos; a repeated number yields a repeated entry.
        foreach (var no in orderNos)
        {
            var (main, lines) = query(no);
            if (main == null) continue;
            result.Add(Fill(def, no, main, lines));
        }
        return result;
    }

    /// <summary>
    /// Only the DAL for the module being printed is resolved from the container.
    /// </summary>
    private T Dal<T>() where T : notnull => (T)Services.GetService(typeof(T))!;

    private static DocOrderData Fill(DocModuleDef def, string orderNo, object main, IEnumerable lines)
    {
        var data = new DocOrderData { OrderNo = orderNo };
        foreach (var f in def.HeadFields)
            data.HeadValues[f.Key] = Text(Read(main, f.Key), f.Key);

        foreach (var line in lines)
        {
            // A missing or null Quantity or Price counts as 0. Example: qty 3, price 12.5 → Amount
            // "37.50".
            var qty = Convert.ToDecimal(Read(line, "Quantity") ?? 0m);
            var amt = qty * Convert.ToDecimal(Read(line, "Price") ?? 0m);
            var row = new Dictionary<string, string>();
            // The "Amount" column always shows qty × price, never a stored amount property.
            foreach (var c in def.Columns)
                row[c.Key] = c.Key == "Amount" ? amt.ToString("N2") : Text(Read(line, c.Key), c.Key);
            data.Rows.Add(row);
            data.TotalQuantity += qty;
            data.TotalAmount += amt;
        }

        data.ItemCount = data.Rows.Count;
        // Totals cover every line, e.g. 2 + 1.5 → "3.5"; "0.##" drops trailing zeros.
        data.ColumnTotals["Quantity"] = data.TotalQuantity.ToString("0.##");
        data.ColumnTotals["Amount"] = data.TotalAmount.ToString("N2");
        return data;
    }

    /// <summary>
    /// Looks up a property by name; a name the type lacks reads as null and prints as empty.
    /// </summary>
    private static object? Read(object source, string name) => source.GetType().GetProperty(name)?.GetValue(source);

    /// <summary>
    /// Keys containing "Quantity" keep up to two decimals without padding. Other decimals use N2
    /// with group separators, e.g. 1234.5 → "1,234.50" under the current culture.
    /// </summary>
    private static string Text(object? value, string key) => value switch
    {
        null => string.Empty,
        DateTime d => d.ToString("yyyy-MM-dd"),
        decimal m => key.Contains("Quantity") ? m.ToString("0.##") : m.ToString("N2"),
        _ => value.ToString() ?? string.Empty
    };
}
