/*
 * Turns a receipt config and sale data into a flat list of ReceiptLineDto entries (text,
 * separator, blank, logo, barcode, qrcode) plus print settings, with no printer I/O. RenderSale
 * replaces null inputs with defaults, computes the line width and large-font flag once, then calls
 * six section appenders in a fixed order. Every appender pushes onto the same list, so list order
 * is print order. Columns are formed only with spaces padded by ReceiptTextLayout display widths.
 * RenderSample sends built-in sample data through the same path, and the injected system context
 * supplies fallback store name, phone and address.
 */
using System.Text;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Models.ShellApi;

namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>
/// 小票渲染服务：根据配置（ReceiptConfigDto）与单据数据，生成统一的行结构（ReceiptLineDto 列表）。
/// 该渲染结果既可用于 ESC/POS 热敏打印机输出，也可由 ReceiptTemplateView 组件预览。
/// 渲染在 Service 层完成，保证熨板 UI、BLL 两侧始终看到同一份小票结果。
/// </summary>
public class ReceiptRenderService
{
    /// <summary>
    /// Every read goes through ?., so a null context only removes the store-name, phone and address
    /// fallbacks.
    /// </summary>
    private readonly ISystemContext SystemContext;

    public ReceiptRenderService(ISystemContext systemContext)
    {
        SystemContext = systemContext;
    }

    /// <summary>根据配置计算单行字符宽度（非等宽字符按 2 计）</summary>
    public static int GetCharsPerLine(ReceiptConfigDto cfg)
    {
        // A null config counts as narrow paper; any PaperWidth of 80 or more counts as wide.
        var wide = cfg != null && cfg.PaperWidth >= 80;
        // 字体大小：s=小，m=中，l=大
        if (string.Equals(cfg?.FontSize, "s", StringComparison.OrdinalIgnoreCase))
        {
            // Small font packs more columns: 64 wide or 42 narrow.
            return wide ? 64 : 42;
        }

        // Null, "m", "l" or any unrecognised FontSize lands here, e.g. PaperWidth 58 with "m"
        // gives 32.
        return wide ? 48 : 32; // m / l
    }

    /// <summary>是否大字（用于标题等）</summary>
    private static bool IsLargeFont(ReceiptConfigDto cfg)
        => string.Equals(cfg?.FontSize, "l", StringComparison.OrdinalIgnoreCase);

    /// <summary>销售小票渲染入口。isReturn=true 表示退货小票（金额/数量取反并加负号）。</summary>
    public ReceiptRenderResultDto RenderSale(ReceiptConfigDto cfg, SaleReceiptMainDto main, List<SaleReceiptListDto> details, bool isReturn = false)
    {
        // Defaults let the appenders dereference freely; an all-null call still emits the header
        // rule, the table header and its rules, and the footer rule.
        cfg ??= new ReceiptConfigDto();
        main ??= new SaleReceiptMainDto();
        details ??= new List<SaleReceiptListDto>();

        var w = GetCharsPerLine(cfg);
        var big = IsLargeFont(cfg);

        var lines = new List<ReceiptLineDto>();

        // 1. 门店抬头
        AppendHeader(lines, cfg, main, w, big);
        // 2. 单据号/时间/款台/收银员
        AppendOrderInfo(lines, cfg, main, w);
        // 3. 明细表
        AppendDetails(lines, cfg, main, details, w, isReturn);
        // 4. 合计/优惠/实收/支付方式/积分
        AppendSummary(lines, cfg, main, w, isReturn);
        // 5. 追溯码汇总（列表末尾）
        AppendTraceCodesAtTail(lines, cfg, main, w);
        // 6. 页脚/广告/条码/二维码
        AppendFooter(lines, cfg, main, w);

        // Print settings are clamped rather than rejected, e.g. CopyCount 0 becomes 1, CopyCount 9
        // becomes 5, and FeedLines -3 becomes 0.
        return new ReceiptRenderResultDto
        {
            Lines = lines,
            PaperWidth = cfg.PaperWidth,
            CharsPerLine = w,
            FontSize = cfg.FontSize,
            CopyCount = Math.Max(1, Math.Min(5, cfg.CopyCount)),
            FeedLines = Math.Max(0, Math.Min(10, cfg.FeedLines)),
            AutoCut = cfg.AutoCut,
            OpenCashDrawer = cfg.OpenCashDrawer,
            PrinterName = cfg.PrinterName ?? string.Empty,
            IsReprint = main.IsReprint,
        };
    }

    /// <summary>供「页面小票预览」调用：根据配置与示例数据生成预览。</summary>
    public ReceiptRenderResultDto RenderSample(ReceiptConfigDto cfg, bool isReprint = false, bool isReturn = false)
    {
        // isReturn is passed twice because the sample data only changes the order number, while
        // signs and labels come from RenderSale.
        var (main, details) = BuildSampleData(isReprint, isReturn);
        return RenderSale(cfg, main, details, isReturn);
    }

    #region 段落渲染

    /// <summary>门店抬头：门店名称、电话、地址、大中标题、分隔条</summary>
    private void AppendHeader(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptMainDto main, int w, bool big)
    {
        if (cfg.ShowLogo)
        {
            // The logo line carries no text, so drawing it is left to whoever consumes the lines.
            lines.Add(new ReceiptLineDto { Type = "logo", Align = "center" });
        }

        // Precedence is config, then order, then enterprise name; whitespace-only values are
        // skipped.
        var storeName = FirstNonEmpty(cfg.StoreName, main.StoreName, SystemContext?.EntpInfo?.EntpName);
        if (!string.IsNullOrWhiteSpace(storeName))
        {
            // The store name and Chinese title are the only lines made double height, and only
            // when FontSize is "l".
            AddText(lines, ReceiptTextLayout.Center(storeName, w), bold: true, doubleHeight: big);
        }

        if (cfg.ShowTel)
        {
            // Contact-person phone wins over mobile.
            var tel = FirstNonEmpty(SystemContext?.EntpInfo?.ContactPersonPhone, SystemContext?.EntpInfo?.Mobile);
            if (!string.IsNullOrWhiteSpace(tel))
            {
                AddText(lines, ReceiptTextLayout.Center($"电话：{tel}", w));
            }
        }

        if (cfg.ShowAddress)
        {
            var addr = SystemContext?.EntpInfo?.RegAddress;
            if (!string.IsNullOrWhiteSpace(addr))
            {
                // The address is wrapped instead of truncated, and each segment is centred
                // separately.
                foreach (var seg in WrapByWidth(addr, w))
                {
                    AddText(lines, ReceiptTextLayout.Center(seg, w));
                }
            }
        }

        // One blank line goes before the titles, and only if at least one title will be printed.
        if (!string.IsNullOrWhiteSpace(cfg.ChnTitle) || !string.IsNullOrWhiteSpace(cfg.EngTitle))
        {
            lines.Add(new ReceiptLineDto { Type = "blank" });
        }

        if (!string.IsNullOrWhiteSpace(cfg.ChnTitle))
        {
            AddText(lines, ReceiptTextLayout.Center(cfg.ChnTitle, w), bold: true, doubleHeight: big);
        }

        if (!string.IsNullOrWhiteSpace(cfg.EngTitle))
        {
            AddText(lines, ReceiptTextLayout.Center(cfg.EngTitle, w));
        }

        // The header always ends with a separator, even when nothing above it was emitted.
        AddRule(lines);
    }

    /// <summary>单据号/时间/款台/收银员/会员/重打标记</summary>
    private void AppendOrderInfo(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptMainDto main, int w)
    {
        // Tracks whether any line was written, so the closing separator is skipped and no empty
        // block sits between two rules.
        bool any = false;

        if (cfg.ShowOrderNo && !string.IsNullOrWhiteSpace(main.OrderNo))
        {
            AddText(lines, ReceiptTextLayout.Truncate($"单号：{main.OrderNo}", w, ".."));
            any = true;
        }

        // A default DateTime counts as missing. The time line is not truncated; its width of 25
        // fits the narrowest 32-column layout.
        if (cfg.ShowOrderTime && main.OrderTime != default)
        {
            AddText(lines, $"时间：{main.OrderTime:yyyy-MM-dd HH:mm:ss}");
            any = true;
        }

        // POS and cashier share one line, joined by four spaces and truncated as a whole.
        if (cfg.ShowPos || cfg.ShowCashier)
        {
            var parts = new List<string>();
            if (cfg.ShowPos && !string.IsNullOrWhiteSpace(main.PosCode))
            {
                parts.Add($"款台：{main.PosCode}");
            }

            if (cfg.ShowCashier && !string.IsNullOrWhiteSpace(main.CashierName))
            {
                parts.Add($"收银员：{main.CashierName}");
            }

            if (parts.Count > 0)
            {
                AddText(lines, ReceiptTextLayout.Truncate(string.Join("    ", parts), w, ".."));
                any = true;
            }
        }

        if (cfg.ShowMember && !string.IsNullOrWhiteSpace(main.MemberNo))
        {
            AddText(lines, ReceiptTextLayout.Truncate($"会员：{main.MemberNo}", w, ".."));
            any = true;
        }

        if (cfg.ShowReprintMark && main.IsReprint)
        {
            AddText(lines, ReceiptTextLayout.Center("*** 重 打 ***", w), bold: true);
            any = true;
        }

        if (any)
        {
            AddRule(lines);
        }
    }

    /// <summary>明细表：表头 + 每个商品行 + 商品级附加行（原价/批号/效期/批准文号/生产厂家/追溯码 inline）</summary>
    private void AppendDetails(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptMainDto main, List<SaleReceiptListDto> details, int w, bool isReturn)
    {
        // Only "one" gives one row per item; any other value gives the multi-row layout.
        var isOneLine = string.Equals(cfg.DetailLayout, "one", StringComparison.OrdinalIgnoreCase);

        // 数量/单价/金额 列宽：根据显示开关动态构造
        int colQty = 4;
        // A hidden column gets width 0, so the remaining columns shift right with no gap left
        // behind.
        int colPrice = cfg.ShowPrice ? 8 : 0;
        int colTotal = cfg.ShowAmount ? 9 : 0;

        // 表头
        var header = "品名" + (cfg.ShowSpec && !isOneLine ? "/规格" : string.Empty);
        // The header uses the same PadLeft widths as the item rows, so the column titles line up
        // over the numbers.
        var right = ReceiptTextLayout.PadLeft("数量", colQty)
                    + (cfg.ShowPrice ? ReceiptTextLayout.PadLeft("单价", colPrice) : string.Empty)
                    + (cfg.ShowAmount ? ReceiptTextLayout.PadLeft("金额", colTotal) : string.Empty);
        AddText(lines, ReceiptTextLayout.LeftRight(header, right, w));
        AddRule(lines);

        // The sign applies only to amounts. Quantity gets a literal "-" and price stays positive,
        // e.g. a return of 2 at 25.00 shows "  -2" and "-25.00".
        var sign = isReturn ? -1m : 1m;
        for (int i = 0; i < details.Count; i++)
        {
            var d = details[i];
            var qty = d.Quantity;
            var lineAmt = d.TotalAmt * sign;

            // 主行：品名（产地/剂型已合入 Spec）+ 数量 + 单价 + 金额
            var rightPart = ReceiptTextLayout.PadLeft((isReturn ? "-" : string.Empty) + qty, colQty)
                            + (cfg.ShowPrice ? ReceiptTextLayout.PadLeft(d.Price.ToString("0.00"), colPrice) : string.Empty)
                            + (cfg.ShowAmount ? ReceiptTextLayout.PadLeft(lineAmt.ToString("0.00"), colTotal) : string.Empty);

            if (isOneLine)
            {
                // 同行展示：品名占满剩余宽度并截断
                var leftMax = Math.Max(4, w - ReceiptTextLayout.Width(rightPart) - 1);
                var nameTrim = ReceiptTextLayout.Truncate(d.GoodName, leftMax, "..");
                AddText(lines, ReceiptTextLayout.PadRight(nameTrim, leftMax) + rightPart);
            }
            else
            {
                // In multi-row mode the name, the optional indented spec and the numbers each take
                // their own row; the numbers are right-aligned through LeftRight with an empty
                // left side.
                AddText(lines, ReceiptTextLayout.Truncate(d.GoodName, w, ".."));
                if (cfg.ShowSpec && !string.IsNullOrWhiteSpace(d.Spec))
                {
                    AddText(lines, ReceiptTextLayout.Truncate("  " + d.Spec, w, ".."));
                }

                AddText(lines, ReceiptTextLayout.LeftRight(string.Empty, rightPart, w));
            }

            // 原价与优惠差异：当单价低于原价时输出
            if (cfg.ShowOriginPrice && d.SalePrice > d.Price)
            {
                var diff = (d.SalePrice - d.Price) * (decimal)qty;
                AddText(lines, ReceiptTextLayout.LeftRight(string.Empty, $"原价 {d.SalePrice:0.00}  省 {diff:0.00}", w));
            }

            // 商品级附加（批号/有效期/批准文号/生产厂家）
            AppendDetailExtras(lines, cfg, d, w);

            // 追溯码 inline（仅首行末尾）
            if (cfg.ShowTraceCode && string.Equals(cfg.TraceCodePosition, "inline", StringComparison.OrdinalIgnoreCase))
            {
                AppendInlineTraceCodes(lines, main, isFirstDetail: (i == 0), w);
            }
        }

        // Closes the table even when there are no detail rows.
        AddRule(lines);
    }

    /// <summary>单行商品明细之后的附加信息（批次/效期/批准文号/生产厂家）</summary>
    private void AppendDetailExtras(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptListDto d, int w)
    {
        // Batch number and expiry share one indented line, shown when either is present.
        if (cfg.ShowBatchNo || cfg.ShowUsefulDate)
        {
            var parts = new List<string>();
            if (cfg.ShowBatchNo && !string.IsNullOrWhiteSpace(d.BatchNo))
            {
                parts.Add($"批号:{d.BatchNo}");
            }

            if (cfg.ShowUsefulDate && !string.IsNullOrWhiteSpace(d.UsefulDateEx))
            {
                parts.Add($"效期:{d.UsefulDateEx}");
            }

            if (parts.Count > 0)
            {
                AddText(lines, ReceiptTextLayout.Truncate("  " + string.Join("  ", parts), w, ".."));
            }
        }

        if (cfg.ShowAprvno && !string.IsNullOrWhiteSpace(d.Aprvno))
        {
            AddText(lines, ReceiptTextLayout.Truncate("  文号:" + d.Aprvno, w, ".."));
        }

        if (cfg.ShowFactory && !string.IsNullOrWhiteSpace(d.Factory))
        {
            AddText(lines, ReceiptTextLayout.Truncate("  厂家:" + d.Factory, w, ".."));
        }
    }

    /// <summary>合计区：品种数/总数量/商品合计/优惠/抹零/实收/支付方式/找零/积分</summary>
    private void AppendSummary(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptMainDto main, int w, bool isReturn)
    {
        var sign = isReturn ? -1m : 1m;

        // 第一组：统计
        if (cfg.ShowItemCount)
        {
            // Item count and total quantity are not sign-adjusted for returns.
            AddText(lines, ReceiptTextLayout.LeftRight(
                $"品种数：{main.ItemCount}",
                $"总数量：{main.TotalQuantity}",
                w));
        }

        if (cfg.ShowGoodsTotal)
        {
            AddText(lines, ReceiptTextLayout.LeftRight("商品合计：", (main.TotalSaleAmt * sign).ToString("0.00"), w));
        }

        // 第二组：优惠/抹零
        if (cfg.ShowDiscount && main.TotalDiscountAmt != 0)
        {
            // Discount and rounding amounts are printed negated and hidden when zero, e.g. a 7.20
            // discount shows -7.20 on a sale and 7.20 on a return.
            AddText(lines, ReceiptTextLayout.LeftRight("优惠金额：", (-main.TotalDiscountAmt * sign).ToString("0.00"), w));
        }

        if (cfg.ShowMoling && main.MolingAmt != 0)
        {
            AddText(lines, ReceiptTextLayout.LeftRight("抹零：", (-main.MolingAmt * sign).ToString("0.00"), w));
        }

        // 第三组：实收/支付方式/找零
        if (cfg.ShowPayAmount)
        {
            // Only the amount line is bold; its label switches to refund wording for returns.
            AddText(lines, ReceiptTextLayout.LeftRight(
                isReturn ? "退款金额：" : "实收金额：",
                (main.TotalAmt * sign).ToString("0.00"), w), bold: true);
        }

        // The first of pay type, cash, insurance pay or points to appear emits the single
        // separator that opens the pay block; the later ones check this flag.
        bool payBlockHasLine = false;

        if (cfg.ShowPayType && !string.IsNullOrWhiteSpace(main.PayTypeName))
        {
            AddRule(lines);
            payBlockHasLine = true;
            AddText(lines, ReceiptTextLayout.LeftRight("支付方式：", main.PayTypeName, w));
        }

        if (cfg.ShowCashChange && main.CashPayAmt != 0)
        {
            if (!payBlockHasLine)
            {
                AddRule(lines);
                payBlockHasLine = true;
            }

            // Cash and change are printed unsigned, even on returns.
            AddText(lines, ReceiptTextLayout.LeftRight("现金：", main.CashPayAmt.ToString("0.00"), w));
            if (main.ChangeAmt != 0)
            {
                AddText(lines, ReceiptTextLayout.LeftRight("找零：", main.ChangeAmt.ToString("0.00"), w));
            }
        }

        if (cfg.ShowYbPay && main.YbPayAmt != 0)
        {
            if (!payBlockHasLine)
            {
                AddRule(lines);
                payBlockHasLine = true;
            }

            AddText(lines, ReceiptTextLayout.LeftRight("医保支付：", main.YbPayAmt.ToString("0.00"), w));
        }

        // 第四组：积分
        if (cfg.ShowPoints && !isReturn && main.MemberPointsAddAmt != 0)
        {
            if (!payBlockHasLine)
            {
                AddRule(lines);
                payBlockHasLine = true;
            }

            AddText(lines, ReceiptTextLayout.LeftRight("本次积分：", main.MemberPointsAddAmt.ToString("0.##"), w));
        }

        // 第五组：备注
        if (cfg.ShowRemark && !string.IsNullOrWhiteSpace(main.Remark))
        {
            // The remark is wrapped and left-aligned, not centred, so long remarks are never cut.
            foreach (var seg in WrapByWidth($"备注：{main.Remark}", w))
            {
                AddText(lines, seg);
            }
        }
    }

    /// <summary>追溯码汇总（小票末尾），每个码单独一行</summary>
    private void AppendTraceCodesAtTail(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptMainDto main, int w)
    {
        // Both tail and inline output need ShowTraceCode; a position other than "tail" or "inline"
        // suppresses the codes entirely.
        if (!cfg.ShowTraceCode || !string.Equals(cfg.TraceCodePosition, "tail", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var codes = SplitTraceCodes(main.TraceCodes);
        // With no codes, neither the separator nor the caption is written.
        if (codes.Count == 0)
        {
            return;
        }

        AddRule(lines);
        AddText(lines, "药品追溯码：");
        foreach (var code in codes)
        {
            AddText(lines, ReceiptTextLayout.Truncate(" " + code, w, ".."));
        }
    }

    /// <summary>追溯码 inline（仅第一个商品明细末尾附上）</summary>
    private static void AppendInlineTraceCodes(List<ReceiptLineDto> lines, SaleReceiptMainDto main, bool isFirstDetail, int w)
    {
        // Only the first detail carries the codes, which keeps them from repeating under every
        // item.
        if (!isFirstDetail)
        {
            return;
        }

        var codes = SplitTraceCodes(main.TraceCodes);
        if (codes.Count == 0)
        {
            return;
        }

        foreach (var code in codes)
        {
            AddText(lines, ReceiptTextLayout.Truncate("  码:" + code, w, ".."));
        }
    }

    /// <summary>把单据含结果串拆成独立的追溯码列表</summary>
    private static List<string> SplitTraceCodes(string traceCodes)
    {
        if (string.IsNullOrWhiteSpace(traceCodes))
        {
            return new List<string>();
        }

        // Splits on CR/LF, trims, drops blanks and any line starting with "追溯码". The sample string
        // "追溯码：\n…" yields its three numeric codes.
        return traceCodes
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => x.Length > 0)
            .Where(x => !x.StartsWith("追溯码", StringComparison.Ordinal)) // 兼容出现“追溯码:xxx”前缀
            .ToList();
    }

    /// <summary>页脚/广告语/条码/二维码</summary>
    private void AppendFooter(List<ReceiptLineDto> lines, ReceiptConfigDto cfg, SaleReceiptMainDto main, int w)
    {
        // The footer always opens with a separator, even when the summary section wrote nothing.
        AddRule(lines);

        if (!string.IsNullOrWhiteSpace(cfg.AdMsg))
        {
            foreach (var seg in WrapByWidth(cfg.AdMsg, w))
            {
                AddText(lines, ReceiptTextLayout.Center(seg, w));
            }
        }

        if (!string.IsNullOrWhiteSpace(cfg.ChnTailTag))
        {
            foreach (var seg in WrapByWidth(cfg.ChnTailTag, w))
            {
                AddText(lines, ReceiptTextLayout.Center(seg, w));
            }
        }

        if (!string.IsNullOrWhiteSpace(cfg.EngTailTag))
        {
            AddText(lines, ReceiptTextLayout.Center(cfg.EngTailTag, w));
        }

        if (cfg.ShowBarcode && !string.IsNullOrWhiteSpace(main.OrderNo))
        {
            // The barcode encodes the order number; turning it into an image is left to the
            // consumer.
            lines.Add(new ReceiptLineDto { Type = "barcode", Text = main.OrderNo, Align = "center" });
        }

        if (cfg.ShowQrCode && !string.IsNullOrWhiteSpace(cfg.QrCodeContent))
        {
            lines.Add(new ReceiptLineDto { Type = "qrcode", Text = cfg.QrCodeContent, Align = "center" });
            if (!string.IsNullOrWhiteSpace(cfg.QrCodeCaption))
            {
                // The caption is printed only together with a QR code.
                AddText(lines, ReceiptTextLayout.Center(cfg.QrCodeCaption, w));
            }
        }
    }

    #endregion

    #region 辅助

    private static void AddText(List<ReceiptLineDto> lines, string text, bool bold = false, bool doubleHeight = false)
    {
        // Null text is stored as empty, so consumers never see a null Text on a text line.
        lines.Add(new ReceiptLineDto { Type = "text", Text = text ?? string.Empty, Bold = bold, DoubleHeight = doubleHeight });
    }

    private static void AddRule(List<ReceiptLineDto> lines)
    {
        lines.Add(new ReceiptLineDto { Type = "separator" });
    }

    private static string FirstNonEmpty(params string[] candidates)
        => candidates?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;

    /// <summary>按字符显示宽度强制断行（地址等较长文本使用）</summary>
    private static IEnumerable<string> WrapByWidth(string text, int width)
    {
        // Segments are produced lazily. Null or empty text yields nothing; a width of zero or less
        // yields the text unchanged as one segment.
        if (string.IsNullOrEmpty(text))
        {
            yield break;
        }

        if (width <= 0)
        {
            yield return text;
            yield break;
        }

        var sb = new StringBuilder();
        int used = 0;
        foreach (var c in text)
        {
            var cw = ReceiptTextLayout.CharWidth(c);
            // A wide character that does not fit starts a new segment and is never split, e.g.
            // width 4 and "AB汉字" gives "AB汉" and then "字".
            if (used + cw > width)
            {
                yield return sb.ToString();
                sb.Clear();
                used = 0;
            }

            sb.Append(c);
            used += cw;
        }

        if (sb.Length > 0)
        {
            yield return sb.ToString();
        }
    }

    /// <summary>生成示例单据，仅用于 RenderSample 预览场景</summary>
    private (SaleReceiptMainDto main, List<SaleReceiptListDto> details) BuildSampleData(bool isReprint, bool isReturn)
    {
        var details = new List<SaleReceiptListDto>
        {
            new()
            {
                GoodName = "阿莫西林胶囊",
                Spec = "0.25g*24粒/盒",
                TradingUnit = "盒",
                BatchNo = "20250312",
                UsefulDateEx = "2027-03",
                Quantity = 2,
                SalePrice = 15.00m,
                Price = 12.50m,
                TotalAmt = 25.00m,
                Aprvno = "国药准字H44021518",
                Factory = "广东华南药业集团有限公司",
            },
            new()
            {
                GoodName = "感冒灵颗粒",
                Spec = "10g*9袋/盒",
                TradingUnit = "盒",
                BatchNo = "20251108",
                UsefulDateEx = "2028-11",
                Quantity = 1,
                SalePrice = 18.00m,
                Price = 18.00m,
                TotalAmt = 18.00m,
                Aprvno = "国药准字Z44020036",
                Factory = "华润三九医药股份有限公司",
            },
            new()
            {
                GoodName = "布洛芬缓释胶囊",
                Spec = "0.3g*20粒/盒",
                TradingUnit = "盒",
                BatchNo = "20250620",
                UsefulDateEx = "2027-06",
                Quantity = 1,
                SalePrice = 24.00m,
                Price = 21.80m,
                TotalAmt = 21.80m,
                Aprvno = "国药准字H10900089",
                Factory = "中美天津史克制药有限公司",
            },
        };

        // Worked sample: goods total 15*2+18+24=72.00, actual 25+18+21.80=64.80, rounding 0.30, so
        // the amount paid is 64.50.
        var goodsTotal = details.Sum(x => x.SalePrice * x.Quantity);
        var actualTotal = details.Sum(x => x.TotalAmt);
        var moling = 0.30m;
        var finalPay = actualTotal - moling;
        // Ceiling(64.50/10)*10+20 = 70+20 = 90 cash, which gives change 25.50, a discount of
        // 72.00-64.80=7.20 and Floor(64.50)=64 points.
        var cash = Math.Ceiling(finalPay / 10m) * 10 + 20; // 应付向上取整到十位后再多付 20
        var change = cash - finalPay;

        var main = new SaleReceiptMainDto
        {
            StoreName = FirstNonEmpty(SystemContext?.EntpInfo?.EntpName, "示例药店"),
            OrderNo = isReturn ? "TH20260801093012001" : "XS20260801093012001",
            OrderTime = new DateTime(2026, 8, 1, 9, 30, 12),
            PosCode = "01",
            CashierName = "张三",
            MemberNo = "138****5678",
            ItemCount = details.Count,
            TotalQuantity = details.Sum(x => x.Quantity),
            TotalSaleAmt = goodsTotal,
            TotalDiscountAmt = goodsTotal - actualTotal,
            MolingAmt = moling,
            TotalAmt = finalPay,
            PayTypeName = "现金",
            CashPayAmt = cash,
            ChangeAmt = change,
            MemberPointsAddAmt = Math.Floor(finalPay),
            Remark = string.Empty,
            IsReprint = isReprint,
            TraceCodes = "追溯码：\n81234567890123456789\n81234567890123456790\n81234567890123456791",
        };

        return (main, details);
    }

    #endregion
}
