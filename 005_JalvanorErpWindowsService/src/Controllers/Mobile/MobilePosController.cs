/*
 * Runs a phone-side emergency cash checkout. It checks the cart lines, then loads the tenant's
 * goods and saleable batches in two queries, and requires each line to fit inside its
 * earliest-expiring batch. It then builds a cash sale order whose header totals are sums over its
 * details. NewOrderAsync supplies the order object whose number and time are used throughout,
 * ICurrentUser supplies tenant and cashier, and SaleBll must first verify and then create the
 * order before a summary is returned. Every outcome, failures included, is sent as HTTP 200, with
 * the real status carried in the Code field.
 */
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System.Security.Claims;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile;

/// <summary>
/// 应急收银接口 v2026-08-14: 手机端 POS 应急收银
/// 实施: 拿购物车 -> 商品列表 + 数量 -> 校验批次库存 -> 调 SaleBll 校验并保存 -> 返回订单号 + 收款信息
/// </summary>
[ApiController]
[Route("api/mobile/pos")]
[Authorize(AuthenticationSchemes = "Bearer")]
public class MobilePosController : ControllerBase
{
    private readonly SaleBll SaleBll;
    private readonly OrderNoService OrderNoSvc;
    private readonly Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser;

    public MobilePosController(SaleBll saleBll, OrderNoService orderNoSvc, Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser currentUser)
    {
        SaleBll = saleBll ?? throw new ArgumentNullException(nameof(saleBll));
        OrderNoSvc = orderNoSvc ?? throw new ArgumentNullException(nameof(orderNoSvc));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
    }

    /// <summary>
    /// 快速结算: 购物车多行商品一次结算, 每行取最早效期批次出库, 仅支持现金
    /// 实收金额不得小于应收, 未传实收时按应收结算
    /// </summary>
    [HttpPost("quick")]
    public async Task<IActionResult> QuickCheckout([FromBody] QuickPosRequest request)
    {
        try
        {
            // These input checks run before any database access, and each failure returns Code 400
            // at once, so a bad cart never reaches the queries.
            if (request == null || request.Lines == null || request.Lines.Count == 0)
                return Ok(new MobileApiResult { Code = 400, Message = "购物车为空" });
            if (request.Lines.Any(l => string.IsNullOrWhiteSpace(l.GoodCode)))
                return Ok(new MobileApiResult { Code = 400, Message = "商品编码不能为空" });
            if (request.Lines.Any(l => l.Quantity <= 0))
                return Ok(new MobileApiResult { Code = 400, Message = "商品数量必须大于 0" });
            if (request.Lines.Any(l => l.Price < 0))
                return Ok(new MobileApiResult { Code = 400, Message = "单价不能为负" });

            var tenantId = CurrentUser.TenantId;

            // 1. 验证商品是否存在 (一次性查)
            var codes = request.Lines.Select(l => l.GoodCode.Trim()).Distinct().ToList();
            var goods = OrmDb.Instance.Fsql.Select<Models.Entites.GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => codes.Contains(g.GoodCode))
                .ToList();
            // The codes were trimmed and de-duplicated, so the count comparison treats repeated
            // cart codes once. For example, 3 distinct codes with 2 matches reports the single
            // code missing from the results.
            if (goods.Count != codes.Count)
            {
                var missing = codes.Except(goods.Select(g => g.GoodCode)).ToList();
                return Ok(new MobileApiResult { Code = 404, Message = "商品不存在: " + string.Join(",", missing) });
            }
            // The map is keyed by the stored GoodCode, and later lookups use the trimmed cart
            // code, which matched it in the query above.
            var goodsMap = goods.ToDictionary(g => g.GoodCode, g => g);

            // 2. 效期批次 + 库存校验
            // 可售批次: 未删除 + 启用 + 有库存 + 未过期 + 非拆零, 按效期升序
            var today = DateTime.Today;
            // GroupBy keeps the UsefulDate order inside each group, so element 0 of every list is
            // the earliest-expiring batch. Batches that expire today still count because the test
            // is >=. A null GoodCode groups under the empty string, which never equals a cart
            // code, since blank codes were rejected earlier.
            var batchesByGoodCode = OrmDb.Instance.Fsql.Select<Models.Entites.GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => b.IsDeleted == false)
                .Where(b => codes.Contains(b.GoodCode))
                .Where(b => b.Status == true)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate >= today)
                .Where(b => b.IsChaiLing == false)
                .OrderBy(b => b.UsefulDate)
                .ToList()
                .GroupBy(b => b.GoodCode ?? string.Empty)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var line in request.Lines)
            {
                var code = line.GoodCode.Trim();
                // goodsMap is not missing this code here, because the 404 check above required
                // every distinct code to match.
                if (!batchesByGoodCode.TryGetValue(code, out var batches) || batches.Count == 0)
                {
                    var goodName = goodsMap[code].GoodName ?? code;
                    return Ok(new MobileApiResult { Code = 400, Message = $"商品 {goodName} 无可销售批次 (库存为 0 或全部过期), 请先入库" });
                }
                var firstBatch = batches[0];
                // Stock must cover the whole line from that single batch. With batches of 3 and 10
                // and a line of 5, the line is rejected even though 13 are in stock.
                if (firstBatch.StockQuantity < line.Quantity)
                {
                    var goodName = goodsMap[code].GoodName ?? code;
                    return Ok(new MobileApiResult { Code = 400, Message = $"商品 {goodName} 最早效期批次 {firstBatch.BatchNo} 库存 {firstBatch.StockQuantity} 不足 {line.Quantity}, 应急收银暂不支持跨批次出库" });
                }
            }

            // 3. 构建订单
            var main = await OrderNoSvc.NewOrderAsync<SaleMainDto>(OrderType.SaleOrder);
            // main's OrderNo and OrderTime come from the object returned by NewOrderAsync. Each
            // detail and the final result copy them.
            main.SaleType = SaleType.ZL;
            main.PayType = PayType.Cash;  // 应急收银暂只支持现金
            main.CashierId = CurrentUser.UserCode;
            main.CashierName = CurrentUser.UserName;

            var details = new List<SaleListDto>();
            decimal totalAmt = 0;
            decimal totalCostAmt = 0;

            foreach (var line in request.Lines)
            {
                var code = line.GoodCode.Trim();
                var goods1 = goodsMap[code];
                // This is the same earliest batch the validation loop checked, so its stock
                // already covers line.Quantity.
                var batch = batchesByGoodCode[code][0]; // 最早过期批次
                // ✅ 单价用临时价(UITempPrice)优先, 否则用商品 SalePrice
                var unitPrice = line.Price > 0 ? line.Price : goods1.SalePrice;
                // A line Price of 0 falls back to the goods SalePrice. For example, Price 0,
                // SalePrice 12.5 and Quantity 2 give unitPrice 12.5 and lineTotal 25.
                var lineTotal = unitPrice * line.Quantity;
                // ✅ 档案售价优先, 档案售价为 0 时用成交单价兜底; 成本价取批次最近进价
                var unitSalePrice = goods1.SalePrice > 0 ? goods1.SalePrice : unitPrice;
                // Cost comes from the chosen batch's last purchase price. For example, 7 × 2 gives
                // lineCost 14.
                var costPrice = batch.LastBuyinPrice;
                var lineCost = costPrice * line.Quantity;

                // TotalSaleAmt uses the list price while TotalAmt uses the charged price. For list
                // 10, charged 8 and quantity 3, they are 30 and 24, and GrossProfit is 24 minus
                // the batch cost.
                var detail = new SaleListDto
                {
                    Id = Guid.NewGuid(),  // ✅ 后端生成, 防前端乱写
                    OrderNo = main.OrderNo,
                    OrderType = OrderType.SaleOrder,
                    OrderTime = main.OrderTime,
                    GoodCode = goods1.GoodCode ?? string.Empty,          // ✅ 用商品档案最新值, 防前端乱写
                    BatchNo = batch.BatchNo ?? string.Empty,
                    TradingUnit = goods1.Unit ?? string.Empty,           // ✅ 商品档案单位
                    Quantity = line.Quantity,
                    SalePrice = unitSalePrice,                           // ✅ 档案售价 (无则用成交单价)
                    UITempPrice = unitPrice,                             // ✅ 临时价, 审计用
                    Price = unitPrice,                                   // ✅ 成交单价
                    TotalSaleAmt = unitSalePrice * line.Quantity,        // ✅ 应收额按档案售价
                    TotalAmt = lineTotal,
                    CostPrice = costPrice,
                    TotalCostAmt = lineCost,
                    GrossProfit = lineTotal - lineCost,
                    IsChaiLing = false,                                  // ✅ 应急收银不支持拆零
                    Remark = string.Empty,
                    MftDate = batch.MftDate,                             // ✅ 用该批次的生产日期
                    UsefulDate = batch.UsefulDate,                       // ✅ 用该批次的失效日期
                };
                details.Add(detail);
                // Running sums that feed the header fields below. They match the per-detail
                // TotalAmt and TotalCostAmt values.
                totalAmt += lineTotal;
                totalCostAmt += lineCost;
            }

            // 主表金额按明细聚合写入
            main.TotalSaleAmt = details.Sum(d => d.TotalSaleAmt);
            main.TotalAmt = totalAmt;
            // The amount due equals the charged total, because no header-level discount is
            // applied.
            main.TotalDueAmt = totalAmt;
            main.TotalCostAmt = totalCostAmt;
            main.GrossProfit = totalAmt - totalCostAmt;

            // 实收金额: 前端传入 > 0 用传值, ≤0 默认应收 (避免 0 元结算)
            var cashReceived = request.CashReceived > 0 ? request.CashReceived : totalAmt;
            // Cash of 0 or less becomes the total. For a total of 37.5, cash 0 settles at 37.5
            // with change 0, cash 50 gives change 12.5, and cash 30 is rejected here.
            if (cashReceived < totalAmt)
                return Ok(new MobileApiResult { Code = 400, Message = $"实收金额 {cashReceived:0.00} 小于应收 {totalAmt:0.00}" });

            main.CashPayAmt = cashReceived;
            main.ChangeAmt = Math.Max(0, cashReceived - totalAmt);
            // A blank remark gets a fixed default, and any other remark is stored trimmed.
            main.Remark = string.IsNullOrWhiteSpace(request.Remark) ? "应急收银(手机端)" : request.Remark.Trim();

            // 4. 调 SaleBll 校验并保存 (业务一致性 = 桌面端开票)
            var saleInfoDto = new SaleInfoDto { Main = main, Details = details };

            var param = new CreateSaleinfoParam
            {
                TenantId = tenantId,
                SaleInfo = saleInfoDto,
            };

            // The synchronous SaleBll calls run on the thread pool. Verification must pass before
            // CreateSaleInfo runs, so a rejected order is never saved and yields Code 422.
            var verified = await Task.Run(() => SaleBll.VerifySaleInfo(param));
            if (!verified)
            {
                return Ok(new MobileApiResult { Code = 422, Message = "订单校验失败, 请检查商品是否有效或库存是否充足" });
            }

            var result = await Task.Run(() => SaleBll.CreateSaleInfo(param));
            // A null result or IsSuccessed false both map to Code 500. Only a successful save
            // reaches the summary below.
            if (result == null || !result.IsSuccessed)
            {
                return Ok(new MobileApiResult { Code = 500, Message = "保存订单失败" });
            }

            // ItemCount counts cart lines, not distinct goods, and TotalQuantity sums the line
            // quantities.
            return Ok(new MobileApiResult<QuickPosResult>
            {
                Code = 200,
                Data = new QuickPosResult
                {
                    OrderNo = main.OrderNo ?? string.Empty,
                    OrderTime = main.OrderTime,
                    TotalAmt = totalAmt,
                    CashReceived = cashReceived,
                    ChangeAmt = main.ChangeAmt,
                    ItemCount = details.Count,
                    TotalQuantity = details.Sum(d => d.Quantity),
                    CashierName = main.CashierName ?? string.Empty
                }
            });
        }
        catch (Exception ex)
        {
            // Any exception, including ones from the queries, NewOrderAsync or SaleBll, becomes
            // Code 500 with the exception message appended.
            return Ok(new MobileApiResult { Code = 500, Message = "应急收银失败: " + ex.Message });
        }
    }

}

/// <summary>
/// Body of the quick checkout request. A CashReceived of 0 or less means pay exactly the total, and
/// a blank Remark is replaced with the default text.
/// </summary>
public class QuickPosRequest
{
    public List<QuickPosLine> Lines { get; set; } = new();
    public string Remark { get; set; } = string.Empty;
    public decimal CashReceived { get; set; }
}

/// <summary>
/// One cart line. GoodCode is trimmed before lookup, Quantity must be above 0, and a Price of 0
/// means charge the goods SalePrice.
/// </summary>
public class QuickPosLine
{
    public string GoodCode { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal Price { get; set; }
}

/// <summary>
/// Summary returned after a successful save. ChangeAmt is CashReceived minus TotalAmt, never below
/// 0.
/// </summary>
public class QuickPosResult
{
    public string OrderNo { get; set; } = string.Empty;
    public DateTime OrderTime { get; set; }
    public decimal TotalAmt { get; set; }
    public decimal CashReceived { get; set; }
    public decimal ChangeAmt { get; set; }
    public int ItemCount { get; set; }
    public int TotalQuantity { get; set; }
    public string CashierName { get; set; } = string.Empty;
}
