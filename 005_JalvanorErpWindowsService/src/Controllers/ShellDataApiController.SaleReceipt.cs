/*
 * Serves sale-receipt print data to the shell. GetSaleReceipt returns raw header and line rows,
 * while GetReceiptRender builds the same data and passes one order to ReceiptRenderer. Both go
 * through BuildSaleReceiptData, which reads sale headers joined to cashier accounts, sale lines
 * joined to goods info, the receipt template config and trace codes, then fills each header's
 * derived fields from its lines. Every query is limited to the controller's TenantIds, and sale
 * headers and lines skip soft-deleted rows. A separate endpoint stores medical-insurance call logs
 * posted by the shell.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalvanor.Erp.Windows.Service.Services.Print;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// 壳内业务数据
/// </summary>
public partial class ShellDataApiController : ControllerBase
{
    [HttpGet("print/sale-receipt")]
    public ActionResult<ShellPrintMainDetailDto<SaleReceiptMainDto, SaleReceiptListDto>> GetSaleReceipt(
        [FromQuery] ShellPrintByOrderNosInput input)
    {
        // A null input or null OrderNos becomes an empty list, so the builder returns an empty
        // result instead of failing.
        return BuildSaleReceiptData(input?.OrderNos ?? new List<string>());
    }

    /// <summary>
    /// Unknown order numbers simply yield no rows, and an empty list returns an empty DTO without
    /// touching the database.
    /// </summary>
    private ShellPrintMainDetailDto<SaleReceiptMainDto, SaleReceiptListDto> BuildSaleReceiptData(List<string> orderNos)
    {
        orderNos = orderNos ?? new List<string>();
        if (orderNos.Count == 0)
        {
            return new ShellPrintMainDetailDto<SaleReceiptMainDto, SaleReceiptListDto>();
        }

        // Captured once and reused by each query below.
        var tenant = TenantIds;
        var mainData = Fsql.Select<Models.Entites.TradeSaleMainEntity>()
            .Where(m => tenant.Contains(m.TenantId) && m.IsDeleted == false)
            .Where(m => orderNos.Contains(m.OrderNo))
            .From<Models.Entites.UserAccountEntity>(null)
            .LeftJoin((m, ua) => (m.CashierId == ua.UserCode || Guid.Parse(m.CashierId) == ua.Id) && ua.TenantId == m.TenantId)
            .ToList((m, ua) => new SaleReceiptMainDto
            {
                OrderNo = m.OrderNo,
                OrderTime = m.OrderTime,
                PosCode = m.PosCode ?? string.Empty,
                CashierName = ua == null ? string.Empty : ua.UserName ?? string.Empty,
                MemberNo = m.MemberNo ?? string.Empty,
                TotalSaleAmt = m.TotalSaleAmt,
                TotalDiscountAmt = m.TotalDiscountAmt,
                MolingAmt = m.MolingAmt,
                TotalAmt = m.TotalAmt,
                PayType = m.PayType,
                CashPayAmt = m.CashPayAmt,
                ChangeAmt = m.ChangeAmt,
                ElecPayAmt = m.ElecPayAmt,
                MemberCardPayAmt = m.MemberCardPayAmt,
                YbPayAmt = m.YbPayAmt,
                MemberPointsAddAmt = m.MemberPointsAddAmt,
                Remark = m.Remark ?? string.Empty
            });

        // Goods are joined by GoodCode alone, and missing goods give empty name, spec, approval
        // and factory fields. Lines of all requested orders come back in one list ordered by Index
        // and are split per order later.
        var detailData = Fsql.Select<Models.Entites.TradeSaleListEntity>()
            .Where(l => tenant.Contains(l.TenantId) && l.IsDeleted == false)
            .Where(l => orderNos.Contains(l.OrderNo))
            .From<Models.Entites.GoodsBaseinfoEntity>(null)
            .LeftJoin((l, g) => l.GoodCode == g.GoodCode)
            .OrderBy((l, g) => l.Index)
            .ToList(
                (l, g) =>
                    new SaleReceiptListDto
                    {
                        OrderNo = l.OrderNo,
                        TradingUnit = l.TradingUnit ?? string.Empty,
                        BatchNo = l.BatchNo ?? string.Empty,
                        Quantity = l.Quantity,
                        SalePrice = l.SalePrice,
                        Price = l.Price,
                        TotalAmt = l.TotalAmt,
                        UsefulDateEx = l.UsefulDateEx ?? string.Empty,
                        GoodName = g == null ? string.Empty : g.GoodName ?? string.Empty,
                        Spec = g == null ? string.Empty : g.Spec ?? string.Empty,
                        Aprvno = g == null ? string.Empty : g.Aprvno ?? string.Empty,
                        Factory = g == null ? string.Empty : g.Factory ?? string.Empty,
                        FactoryAddress = g == null ? string.Empty : g.FactoryAddress ?? string.Empty
                    }
            );

        // Prefers the full enterprise name, then the short name, then empty when no enterprise
        // info is loaded.
        var storeName = SystemContext.EntpInfo?.EntpName;
        if (string.IsNullOrWhiteSpace(storeName))
        {
            storeName = SystemContext.EntpInfo?.EntpNameSimple ?? string.Empty;
        }

        var chnTitle = string.Empty;
        var engTitle = string.Empty;
        var adMsg = string.Empty;
        var chnTail = string.Empty;
        var engTail = string.Empty;
        // Any failure reading the sale template is swallowed, which leaves titles, ad message and
        // tail tags empty so the data is still returned.
        try
        {
            var retailCfg = ReceiptTemplateBll.GetConfig(ConstDefinition.ReceiptTypeSale);
            chnTitle = retailCfg?.ChnTitle ?? string.Empty;
            engTitle = retailCfg?.EngTitle ?? string.Empty;
            adMsg = retailCfg?.AdMsg ?? string.Empty;
            chnTail = retailCfg?.ChnTailTag ?? string.Empty;
            engTail = retailCfg?.EngTailTag ?? string.Empty;
        }
        catch
        {
            // ignore
        }

        // With no configured Chinese title, the store name is printed as the title.
        if (string.IsNullOrWhiteSpace(chnTitle))
        {
            chnTitle = storeName;
        }

        // Maps order number to a printable block of trace codes. Orders without codes are absent
        // and get an empty string below.
        var traceByOrderNo = new Dictionary<string, string>();
        try
        {
            // Only code rows with the order type and audit status values shown here are read. A
            // query failure leaves the map empty.
            var monCodes = Fsql.Select<Models.Entites.TradeMoncodeEntity>()
                .Where(c => tenant.Contains(c.TenantId) && orderNos.Contains(c.OrderNo) && (int)c.OrderType == 5 && (int)c.AuditStatus == 1)
                .ToList(c => new { c.OrderNo, c.MonCode });

            // Blank codes are dropped and duplicates collapsed per order. Codes A, A, B give the
            // label line followed by A and B, each on its own CRLF-separated line.
            foreach (var g in monCodes.Where(c => !string.IsNullOrWhiteSpace(c.MonCode)).GroupBy(c => c.OrderNo))
            {
                var codes = g.Select(c => c.MonCode).Distinct().ToList();
                traceByOrderNo[g.Key] = "追溯码：\r\n" + string.Join("\r\n", codes);
            }
        }
        catch
        {
            // ignore
        }

        foreach (var m in mainData)
        {
            m.StoreName = storeName;
            m.PayTypeName = GetPayTypeName(m.PayType);
            // ItemCount counts lines and TotalQuantity sums their quantities, so lines of quantity
            // 3 and 1 give 2 and 4.
            m.ItemCount = detailData.Count(d => d.OrderNo == m.OrderNo);
            m.TotalQuantity = detailData.Where(d => d.OrderNo == m.OrderNo).Sum(d => d.Quantity);
            // TotalAmt 95 with ChangeAmt 5 gives a received amount of 100.
            m.ReceivedAmt = m.TotalAmt + m.ChangeAmt;
            m.ChnTitle = chnTitle;
            m.EngTitle = engTitle;
            m.AdMsg = adMsg;
            m.ChnTailTag = chnTail;
            m.EngTailTag = engTail;
            m.TraceCodes = traceByOrderNo.TryGetValue(m.OrderNo, out var t) ? t : string.Empty;
        }

        return new ShellPrintMainDetailDto<SaleReceiptMainDto, SaleReceiptListDto>
        {
            Main = mainData,
            Detail = detailData
        };
    }

    [HttpGet("print/receipt-render")]
    public ActionResult<Jalvanor.Erp.Models.Dtos.Print.ReceiptRenderResultDto> GetReceiptRender(
        [FromQuery] ShellPrintByOrderNosInput input,
        [FromQuery] string? receiptType = null,
        [FromQuery] bool isReprint = false)
    {
        // Unlike GetSaleReceipt, an empty order list is a 400 here rather than an empty result.
        var orderNos = input?.OrderNos ?? new List<string>();
        if (orderNos.Count == 0)
        {
            return BadRequest(new ApiResult<string>("OrderNos 必填"));
        }

        var data = BuildSaleReceiptData(orderNos);
        // Only the first returned header is rendered, even when several order numbers are passed.
        var main = data?.Main?.FirstOrDefault();
        if (main == null)
        {
            return NotFound(new ApiResult<string>("没有可打印的销售单"));
        }

        // A blank type defaults to the sale template. Only the sale-return type switches the
        // renderer into return mode.
        if (string.IsNullOrWhiteSpace(receiptType))
        {
            receiptType = ConstDefinition.ReceiptTypeSale;
        }

        var isSaleReturn = receiptType == ConstDefinition.ReceiptTypeSaleReturn;
        main.IsReprint = isReprint;
        // The builder returns lines for every requested order, so they are narrowed to the chosen
        // one.
        var items = data?.Detail?.Where(d => d.OrderNo == main.OrderNo).ToList() ?? new List<SaleReceiptListDto>();
        // Unlike in the builder, a failure reading this config is not caught here.
        var cfg = ReceiptTemplateBll.GetConfig(receiptType);
        return ReceiptRenderer.RenderSale(cfg, main, items, isSaleReturn);
    }

    /// <summary>
    /// The 云闪付 type prints as 收款码, and any value not listed prints as 其它.
    /// </summary>
    private static string GetPayTypeName(Models.Common.Enums.PayType payType) =>
        payType switch
        {
            Models.Common.Enums.PayType.现金 => "现金",
            Models.Common.Enums.PayType.会员卡 => "会员卡",
            Models.Common.Enums.PayType.云闪付 => "收款码",
            Models.Common.Enums.PayType.医保 => "医保",
            Models.Common.Enums.PayType.银行卡 => "银行卡",
            _ => "其它"
        };

    [HttpPost("medical/yb-calllog")]
    public ActionResult<ShellApiAck> InsertYbCallLog([FromBody] System.Text.Json.JsonElement? body)
    {
        // YbcallLog repeats its base entity's members in lower case (oinfno / Oinfno …), which the web JSON options
        // (case-insensitive) refuse as colliding names (500 on every post): the body the shell's Newtonsoft wrote is read back with Newtonsoft.
        var dto = body is { ValueKind: System.Text.Json.JsonValueKind.Object } json ? Newtonsoft.Json.JsonConvert.DeserializeObject<YbcallLog>(json.GetRawText()) : null;
        // A missing body, a non-object JSON value or a literal null all end here.
        if (dto == null)
        {
            return new ShellApiAck {Ok = false, Error = "empty body"};
        }

        var ok = YbCallLogDal.Insert(dto);
        return new ShellApiAck {Ok = ok};
    }

    /// <summary>
    /// Drops entries that fail to parse as well as Guid.Empty. Null input gives an empty list.
    /// </summary>
    private static List<Guid> ParseGuids(List<string>? ids)
    {
        if (ids == null)
        {
            return new List<Guid>();
        }

        var list = new List<Guid>(ids.Count);
        foreach (var s in ids)
        {
            if (Guid.TryParse(s, out var id) && id != Guid.Empty)
            {
                list.Add(id);
            }
        }

        return list;
    }
}
