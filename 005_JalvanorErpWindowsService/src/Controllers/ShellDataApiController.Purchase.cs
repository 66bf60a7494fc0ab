/*
 * Builds print data for purchase, takeover, buy-in, reject and return-out documents by order
 * number, and for goods first-approval tables by goods code. Each order endpoint hands ByOrderNos
 * two lambdas, one loading a main row and one loading its lines through that document's DAL, both
 * filtered to CurrentUser.TenantId and paged with PrintPager. ByOrderNos walks the requested
 * numbers and gathers everything into one main-detail DTO. The DALs come from the container per
 * request through [FromServices].
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.ShellApi;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// Shell 打印：采购、收货验收、入库、拒收、退货（按单号）与商品首营审批表（按商品编码），
/// 数据取自各单据页面所用的 DAL 查询（主表 + 明细）
/// </summary>
public partial class ShellDataApiController
{
    /// <summary>
    /// A property with a body builds a new PagerInfo on each read, so no query shares a pager
    /// object with another; every query asks for page 1 with a page size of 9999.
    /// </summary>
    private static PagerInfo PrintPager => new() { PageIndex = 1, PageSize = 9999 };

    /// <summary>
    /// The DAL query filters by OrderNo and the result is filtered again for an exact OrderNo
    /// match; FirstOrDefault gives null when nothing matches, which ByOrderNos treats as a missing
    /// order.
    /// </summary>
    [HttpGet("print/purchase")]
    public ActionResult<ShellPrintMainDetailDto<PurchaseMainDto, PurchaseListDto>> GetPurchasePrint([FromQuery] ShellPrintByOrderNosInput input, [FromServices] TradePurchaseDal dal)
        => ByOrderNos(input,
            no => dal.GetPurchaseMainList(new GetPurchaseMainParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.FirstOrDefault(m => m.OrderNo == no),
            no => dal.GetPurchaseDetailList(new GetPurchaseListParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.Where(d => d.OrderNo == no));

    [HttpGet("print/takeover")]
    public ActionResult<ShellPrintMainDetailDto<TakeoverMainDto, TakeoverListDto>> GetTakeoverPrint([FromQuery] ShellPrintByOrderNosInput input, [FromServices] TradeTakeoverDal dal)
        => ByOrderNos(input,
            no => dal.GetTakeoverMainList(new GetTakeoverMainParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.FirstOrDefault(m => m.OrderNo == no),
            no => dal.GetTakeoverDetailList(new GetTakeoverDetailListParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.Where(d => d.OrderNo == no));

    [HttpGet("print/buyin")]
    public ActionResult<ShellPrintMainDetailDto<BuyinMainDto, BuyinListDto>> GetBuyinPrint([FromQuery] ShellPrintByOrderNosInput input, [FromServices] TradeBuyinDal dal)
        => ByOrderNos(input,
            no => dal.GetBuyinMainList(new GetBuyinMainListParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.FirstOrDefault(m => m.OrderNo == no),
            no => dal.GetBuyinDetailList(new GetBuyinDetailListParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.Where(d => d.OrderNo == no));

    /// <summary>
    /// Reject and return-out detail queries take the shared BaseGetOrderDetailParam, and return-out
    /// main takes BaseGetOrderMainParam, instead of document-specific parameter types.
    /// </summary>
    [HttpGet("print/reject")]
    public ActionResult<ShellPrintMainDetailDto<RejectMainDto, RejectListDto>> GetRejectPrint([FromQuery] ShellPrintByOrderNosInput input, [FromServices] TradeRejectDal dal)
        => ByOrderNos(input,
            no => dal.GetRejectMainList(new GetRejectMainParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.FirstOrDefault(m => m.OrderNo == no),
            no => dal.GetRejectDetailList(new BaseGetOrderDetailParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.Where(d => d.OrderNo == no));

    [HttpGet("print/rtnout")]
    public ActionResult<ShellPrintMainDetailDto<RtnoutMainDto, RtnoutListDto>> GetRtnoutPrint([FromQuery] ShellPrintByOrderNosInput input, [FromServices] TradeRtnoutDal dal)
        => ByOrderNos(input,
            no => dal.GetRtnoutMainList(new BaseGetOrderMainParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.FirstOrDefault(m => m.OrderNo == no),
            no => dal.GetRtnoutDetailList(new BaseGetOrderDetailParam { TenantId = CurrentUser.TenantId, OrderNo = no, PagerInfo = PrintPager }).Values.Where(d => d.OrderNo == no));

    /// <summary>
    /// 商品首营审批表：每个商品编码取其最新一张表，没有表的编码不出现在结果里；
    /// 行如首营列表（GetGoodsFirstApvtableList）先取商品档案（名称、规格、批准文号、厂家、价格），再叠上审批表
    /// </summary>
    [HttpGet("print/goods-first-apv")]
    public ActionResult<ShellPrintMainOnlyDto<GoodsFirstApvtableDto>> GetGoodsFirstApvPrint([FromQuery] ShellPrintByGoodCodesInput input, [FromServices] GoodsFirstApvtableDal dal)
    {
        // Blank entries and duplicates go first, then each code costs two queries: the ByGoodCode
        // lookup drops codes with no approval table, and the list query supplies the row. Example:
        // ["G1", " ", "G1", "G2"] with no table for G2 yields one row, for G1. A list query that
        // returns nothing also drops out through the null filter.
        var main = (input?.GoodCodes ?? new List<string>()).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct()
            .Where(c => dal.GetGoodsFirstApvtableByGoodCode(new GetGoodsFirstApvtableParam { TenantId = CurrentUser.TenantId, GoodCode = c }) != null)
            .Select(c => dal.GetGoodsFirstApvtableList(new GetGoodsFirstApvtableParam { TenantId = CurrentUser.TenantId, GoodCode = c, IsYaoPinOnly = false, PagerInfo = PrintPager }).Values.FirstOrDefault())
            .Where(x => x != null).ToList();
        return new ShellPrintMainOnlyDto<GoodsFirstApvtableDto> { Main = main };
    }

    /// <summary>
    /// 按请求中的单号顺序取主表和明细；不存在的单号跳过，重复或空白的单号忽略
    /// </summary>
    private static ShellPrintMainDetailDto<TMain, TList> ByOrderNos<TMain, TList>(ShellPrintByOrderNosInput? input, Func<string, TMain?> main, Func<string, IEnumerable<TList>> lines)
        where TMain : class
    {
        // Example: OrderNos ["P1", "", "P1", "P9"] where P9 has no main row gives Main = [P1] and
        // Detail = P1's lines; the blank and the second P1 are never queried.
        var dto = new ShellPrintMainDetailDto<TMain, TList>();
        foreach (var no in (input?.OrderNos ?? new List<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct())
        {
            // Lines are queried only after the main row is found, so a missing order costs one
            // query and adds nothing.
            var m = main(no);
            if (m == null) continue;
            dto.Main.Add(m);
            // Detail is one flat list for all orders, appended in request order; each line is tied
            // to its main record only by its own OrderNo.
            dto.Detail.AddRange(lines(no));
        }
        return dto;
    }
}
