/*
 * Builds POS return orders and, for sales settled with medical insurance, undoes the insurance
 * settlement before returning the whole order. CreateReturnOrderAsync turns the selected return
 * lines into a refund main record and detail rows. It splits the refund across the original
 * payment types with CalcRefundBreakdown, stores everything through one sale DAL call, then tries
 * an online refund of the collection-code share. ReturnMedicalWholeOrderAsync loads the original
 * sale, its insurance bill log, the quantities already returned and the sale's trace codes, builds
 * lines for the remaining quantities, calls the insurance undo, and only after it succeeds hands
 * those lines to CreateReturnOrderAsync. Most failures come back as ReturnOrderResult messages;
 * CreateReturnOrderAsync throws when no line has a positive return quantity.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Audit;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Dtos.Payment;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// POS退货服务
/// </summary>
public class PosReturnService
{
    /// <summary>
    /// Dependencies are injected once and never reassigned; the constructor rejects a null for any
    /// of them.
    /// </summary>
    private readonly TradeSaleDal SaleDal;
    private readonly ModelCreatorService ModelCreator;
    private readonly ICurrentUser CurrentUser;
    private readonly IPosTerminalContext PosTerminal;
    private readonly IMedicalSiService Si;
    private readonly Jalvanor.Erp.Dals.Medical.YbBillLogDal BillLogDal;
    private readonly TradeMoncodeDal MoncodeDal;
    private readonly Services.Payment.HuifuPayService PayService;

    public PosReturnService(
        TradeSaleDal saleDal,
        ModelCreatorService modelCreator,
        ICurrentUser currentUser,
        IPosTerminalContext posTerminal,
        IMedicalSiService si,
        Jalvanor.Erp.Dals.Medical.YbBillLogDal billLogDal,
        TradeMoncodeDal moncodeDal,
        Services.Payment.HuifuPayService payService)
    {
        // Each null check throws ArgumentNullException with the parameter name, so a missing
        // registration fails at construction rather than on first use.
        PayService = payService ?? throw new ArgumentNullException(nameof(payService));
        SaleDal = saleDal ?? throw new ArgumentNullException(nameof(saleDal));
        ModelCreator = modelCreator ?? throw new ArgumentNullException(nameof(modelCreator));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        PosTerminal = posTerminal ?? throw new ArgumentNullException(nameof(posTerminal));
        Si = si ?? throw new ArgumentNullException(nameof(si));
        BillLogDal = billLogDal ?? throw new ArgumentNullException(nameof(billLogDal));
        MoncodeDal = moncodeDal ?? throw new ArgumentNullException(nameof(moncodeDal));
    }

    /// <summary>
    /// 创建退货销售单
    /// </summary>
    /// <param name="originalOrder">原始销售订单</param>
    /// <param name="returnItems">退货商品明细</param>
    /// <param name="returnReason">退货原因</param>
    /// <returns>退货结果</returns>
    public async Task<ReturnOrderResult> CreateReturnOrderAsync(
        SaleSearchInfoDto originalOrder,
        List<Jalvanor.Erp.Windows.Service.Pages.Pos.ReturnItemViewModel> returnItems,
        string returnReason)
    {
        // Lines with zero or negative ReturnQty are dropped; if nothing remains the call throws
        // instead of writing an empty return order.
        var selectedItems = returnItems.Where(r => r.ReturnQty > 0).ToList();
        if (selectedItems.Count == 0)
        {   
            throw new InvalidOperationException("没有选择要退货的商品");
        }

        // Refund total is the plain sum of Price × ReturnQty, e.g. 2 × 12.50 + 1 × 8.00 = 33.00;
        // the same figure fills all three amount fields of the main record.
        var totalRefund = selectedItems.Sum(r => r.Price * r.ReturnQty);

        // 创建退货单主表
        var returnMain = await ModelCreator.CreateOrderMainAsync<SaleMainDto>(OrderType.Refund);
        returnMain.OrderType = OrderType.Refund;
        returnMain.TotalAmt = totalRefund;
        returnMain.TotalDueAmt = totalRefund;
        returnMain.TotalSaleAmt = totalRefund;
        returnMain.CashierId = CurrentUser.UserCode;
        returnMain.SaleType = SaleType.Form;

        // 创建退货单明细：detailScans 保存每条明细与其追溯码的对应关系
        var detailScans = new List<(SaleListDto Detail, List<TradeMoncodeEntity> Scans)>();
        // The lambda also fills detailScans as a side effect; the ToList below runs it exactly
        // once, so each detail appears in detailScans once and in the same order.
        var returnDetails = selectedItems.Select(r =>
        {
            var returnDetail = ModelCreator.Create<SaleListDto>();
            returnDetail.Id = Guid.NewGuid();
            returnDetail.OrderNo = returnMain.OrderNo;
            returnDetail.GoodCode = r.GoodCode;
            returnDetail.GoodName = r.GoodName;
            returnDetail.Spec = r.Spec;
            returnDetail.BatchNo = r.BatchNo;
            returnDetail.Price = r.Price;
            returnDetail.SalePrice = r.Price;
            returnDetail.Quantity = r.ReturnQty;
            returnDetail.TotalAmt = r.Price * r.ReturnQty;
            returnDetail.TotalSaleAmt = r.Price * r.ReturnQty;
            returnDetail.CostPrice = r.CostPrice;
            returnDetail.TotalCostAmt = r.CostPrice * r.ReturnQty;
            // Gross profit per line is sale total minus cost total, e.g. price 10, cost 6, qty 3 →
            // 30 − 18 = 12.
            returnDetail.GrossProfit = returnDetail.TotalAmt - returnDetail.TotalCostAmt;
            returnDetail.TradingUnit = r.TradingUnit;
            returnDetail.SupplierId = r.SupplierId;
            returnDetail.MftDate = r.MftDate;
            returnDetail.UsefulDate = r.UsefulDate;
            returnDetail.Remark = returnReason;
            // A null ScannedCodes becomes an empty list, so the later map step only has to check
            // Count.
            detailScans.Add((returnDetail, r.ScannedCodes ?? new List<TradeMoncodeEntity>()));
            return returnDetail;
        }).ToList();

        // 退款按付款方式折算：原单各方式占比 × 退款总额，用于写冲红单的 *PayAmt 列
        var refundBreakdown = CalcRefundBreakdown(originalOrder, totalRefund);

        // The synchronous DAL work runs on a thread-pool thread; its boolean is the only success
        // signal and gates the online refund.
        var success = await Task.Run(() =>
        {
            // Mapster copies matching properties from the DTO, and the assignments after it
            // override the fields that must differ for the stored refund record.
            var mainEntity = Mapster.TypeAdapter.Adapt<TradeRtninMainEntity>(returnMain);
            mainEntity.OrderType = OrderType.Refund;
            // 原单号写入Remark备查
            mainEntity.Remark = $"退货原因: {returnReason} | 原单号: {originalOrder.OrderNo}";
            mainEntity.OperCode = CurrentUser.UserCode;
            mainEntity.OperName = CurrentUser.UserName;
            mainEntity.OperTime = DateTime.Now;
            // When no terminal id is available the POS code is stored as an empty string.
            mainEntity.PosCode = PosTerminal?.PosId ?? string.Empty;

            // 按付款方式折算金额写入冲红单的 *PayAmt 列
            mainEntity.CashPayAmt = refundBreakdown.Where(r => r.PayType == "cash").Sum(r => r.Amount);
            mainEntity.ElecPayAmt = refundBreakdown.Where(r => r.PayType == "elec").Sum(r => r.Amount);
            mainEntity.YbPayAmt = refundBreakdown.Where(r => r.PayType == "yb").Sum(r => r.Amount);
            mainEntity.MemberCardPayAmt = refundBreakdown.Where(r => r.PayType == "member").Sum(r => r.Amount);
            mainEntity.MemberNo = originalOrder.MemberNo;

            var detailEntities = returnDetails.Select(d =>
            {
                var p = Mapster.TypeAdapter.Adapt<TradeRtninListEntity>(d);
                p.OrderNo = returnMain.OrderNo; // 退货单明细必须挂在退货单自己的单号下
                return p;
            }).ToList();

            // 追溯码按明细行 Id 归属传入
            var returnScansMap = new Dictionary<string, List<TradeMoncodeEntity>>();
            // Only detail rows that carry trace codes get an entry, keyed by the detail's Guid as
            // a string.
            foreach (var (detail, scans) in detailScans)
            {
                if (scans != null && scans.Count > 0)
                {
                    returnScansMap[detail.Id.ToString()] = scans;
                }
            }
            var param = ModelCreator.Create<BaseParam>();
            // The original order number is passed separately because the return rows are keyed by
            // the new order number; null is sent instead of an empty map when no row has codes.
            return SaleDal.CreateReturnOrder(param, mainEntity, detailEntities, originalOrder.OrderNo,
                returnScansMap.Count > 0 ? returnScansMap : null);
        });

        var result = new ReturnOrderResult
        {
            Success = success,
            ReturnOrderNo = returnMain.OrderNo,
            TotalRefund = totalRefund,
            RefundBreakdown = refundBreakdown
        };

        // 联机支付退款：冲红单落库成功后，对原单收款码部分原路退款；
        // 退款失败不影响冲红单的成功结果。
        if (success)
        {
            // Runs only after the return is stored; it writes its outcome into the same result
            // object instead of changing Success.
            await TryRefundElecAsync(originalOrder, result);
        }

        return result;
    }

    /// <summary>
    /// 冲红落库后的线上退款：仅原单收款码部分存在联机支付流水时才原路退款，
    /// 无联机流水时提示线下退还。
    /// </summary>
    private async Task TryRefundElecAsync(SaleSearchInfoDto originalOrder, ReturnOrderResult result)
    {
        // The amount refunded online is the collection-code share of the breakdown, not the
        // original sale's collection-code payment.
        var elecAmount = result.RefundBreakdown.Where(r => r.PayType == "elec").Sum(r => r.Amount);
        if (elecAmount <= 0) return; // 纯现金/医保/会员退款，无需调收款接口
        try
        {
            // When the payment service is disabled the method returns without a message, leaving
            // ElecRefundOk at its default.
            if (!await PayService.IsEnabledAsync()) return;

            // No successful online transaction for the original order means there is nothing to
            // refund through the payment channel, so the cashier is told to refund in person.
            var txn = await PayService.GetSuccessTransactionAsync(originalOrder.OrderNo, false);
            if (txn == null)
            {
                // 取不到可退流水：台牌码或人工确认收款
                result.ElecRefundMessage =
                    $"本单收款码金额 ¥{elecAmount:N2} 无联机支付记录（台牌码或人工确认收款），请线下退还给顾客";
                return;
            }

            // The refund is requested under the new return order number against the original
            // transaction, for the collection-code share only.
            var refund = await PayService.RefundAsync(result.ReturnOrderNo, txn, elecAmount);
            // ElecRefundOk is true only for a confirmed success; a refund still processing leaves
            // it false but gets its own message.
            result.ElecRefundOk = refund.IsSuccess;
            // 受理中不等于失败，避免提示误导收银员重复退款
            result.ElecRefundMessage = DescribeRefund(refund, elecAmount);
        }
        catch (Exception ex)
        {
            // 异常 = 结果未知，钱可能已原路退回
            result.ElecRefundMessage =
                $"线上退款结果未知（{ex.Message}），请到汇付控台核实 ¥{elecAmount:N2} 是否已退，确认没退再手工处理";
        }
    }

    /// <summary>
    /// 退款返回结果 → 收银员提示。
    /// </summary>
    private static string DescribeRefund(HuifuRefundResultDto refund, decimal amount)
    {
        // Checks run in a fixed order, success, processing, failed, so a response carrying several
        // flags gets the first matching message; anything else is treated as unknown.
        if (refund.IsSuccess) return $"收款码 ¥{amount:N2} 已原路退回";
        if (refund.IsProcessing)
            return $"收款码 ¥{amount:N2} 退款已受理、正在处理，请稍后在「系统设置 → 支付流水」确认结果——不要重复退款";
        if (refund.IsFailed) return $"线上退款失败（{refund.Message}），请到汇付控台手工退款 ¥{amount:N2}";
        return $"线上退款结果未知（{refund.Message}），请到汇付控台核实 ¥{amount:N2} 是否已退，确认没退再手工处理";
    }

    /// <summary>
    /// 医保退整单：原单有医保结算记录时，先调 2103 撤销医保结算，成功后再做 POS 退货，
    /// 并将原医保结算标记为已退款。
    /// 失败时返回 Success=false 与提示消息，由调用方提示到「退费 → 医保冲正」处理。
    /// </summary>
    public async Task<ReturnOrderResult> ReturnMedicalWholeOrderAsync(string saleNo, string reason)
    {
        // A null or blank sale number becomes empty and stops the flow before any query.
        saleNo = (saleNo ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(saleNo))
        {
            return new ReturnOrderResult { Success = false, ErrorMessage = $"缺少销售单号，无法退货" };
        }

        var param = ModelCreator.Create<BaseGetParam>();
        param.Keyword = saleNo;
        // The keyword search reads the first page of 20 hits, and only a hit whose OrderNo equals
        // the trimmed sale number exactly is accepted.
        param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 20 };
        var queryResult = await Task.Run(() => SaleDal.GetSaleinfoList(param));
        var originalOrder = queryResult?.Values?.FirstOrDefault(o => o.OrderNo == saleNo);
        if (originalOrder == null)
        {
            return new ReturnOrderResult { Success = false, ErrorMessage = $"未找到销售单 {saleNo}，无法退货" };
        }

        // 查询医保结算记录 — 关联原单 orderno 查 YbBillLog
        var ybBill = await Task.Run(() => BillLogDal.GetBySaleNo(saleNo));
        // Without a stored settlement record there are no settlement and visit ids to pass to the
        // undo call, so the return stops here.
        if (ybBill == null)
        {
            return new ReturnOrderResult
            {
                Success = false,
                ErrorMessage = $"未找到原医保结算记录，无法走 2103 撤销。" +
                    $"可能原因：医保结算未落库、原单已被冲正、或已退款。" +
                    $"可到「退费 → 医保冲正」检查后处理。"
            };
        }

        // 医保签到检查
        if (string.IsNullOrEmpty(CurrentUser.SignNo))
        {
            return new ReturnOrderResult
            {
                Success = false,
                ErrorMessage = "未完成医保签到，请先在收银主页执行医保签到后再退货"
            };
        }

        // 原单各明细已退数量（键为 GoodCode_BatchNo）
        var returnedMap = await Task.Run(() => SaleDal.GetReturnedQtyByOriginalOrder(saleNo))
            ?? new Dictionary<string, int>();

        // 原单销售环节追溯码映射
        var sourceCodeMap = await LoadSourceCodeMapAsync(saleNo);

        var returnedItems = (originalOrder.Details ?? new List<SaleListDto>()).Select(d =>
        {
            // Returned quantities are matched by good code plus batch, e.g. key "G1_B7" sold 5
            // with 2 returned → remain 3, which becomes the line's ReturnQty.
            var voKey = $"{d.GoodCode}_{d.BatchNo}";
            var rq = returnedMap.TryGetValue(voKey, out var q) ? q : 0;
            var remain = d.Quantity - rq;

            // 查原单销售环节追溯码（按商品批次匹配）
            var saleScans = sourceCodeMap.Values
                .Where(c => c.GoodCode == d.GoodCode && c.BatchNo == d.BatchNo)
                .ToList();

            return new Pages.Pos.ReturnItemViewModel
            {
                GoodCode = d.GoodCode,
                GoodName = d.GoodName,
                Spec = d.Spec,
                BatchNo = d.BatchNo,
                Price = d.Price,
                OriginalQty = d.Quantity,
                AlreadyReturnedQty = rq,
                ReturnQty = remain,
                CostPrice = d.CostPrice,
                SupplierId = d.SupplierId,
                MftDate = d.MftDate,
                UsefulDate = d.UsefulDate,
                TradingUnit = d.TradingUnit,
                ScannedCodes = saleScans
            };
        }).Where(i => i.ReturnQty > 0).ToList();

        if (returnedItems.Count == 0)
        {
            return new ReturnOrderResult { Success = false, ErrorMessage = "该单商品已全部退货，无可退商品" };
        }

        // 构造 2103 入参（取 YbBillLog 回写的结算流水与就诊流水）
        var para = new SiInterfaceParameter();
        para.SaleNo = saleNo;
        // Settlement, visit, person and insured-area values come from the stored bill log; missing
        // values are sent as empty strings.
        para.SettlementNumber = ybBill.setl_id ?? string.Empty;
        para.HospitalNumber = ybBill.mdtrt_id ?? string.Empty;
        para.PersonalCode = ybBill.psn_no ?? string.Empty;
        para.insuplc_admdvs = ybBill.insuplc_admdvs ?? string.Empty;
        para.Input.sign_no = CurrentUser.SignNo;
        // User id, name and tenant fall back to empty strings; an empty tenant later decides
        // whether the audit context is pushed.
        var uid = CurrentUser?.Id?.ToString() ?? string.Empty;
        var uname = CurrentUser?.UserName ?? string.Empty;
        var tid = CurrentUser?.TenantId ?? string.Empty;

        // 原单追溯码写入打印文本
        try
        {
            // The print text lists each distinct passed sale trace code of the original order, one
            // per line; any error leaves the text unset and the undo continues.
            var orderScans = await Task.Run(() => MoncodeDal.GetMonCodesByOrderNo(tid, saleNo));
            var allMon = (orderScans ?? new List<TradeMoncodeEntity>())
                .Where(c => c != null &&
                    c.OrderType == OrderType.Sale && c.AuditStatus == AuditStatus.Passed &&
                    !string.IsNullOrWhiteSpace(c.MonCode))
                .Select(c => c.MonCode).Distinct().ToList();
            para.PrintTraceCodesText = allMon.Count > 0
                ? "追溯码：\r\n" + string.Join("\r\n", allMon)
                : string.Empty;
        }
        catch
        {
            // 回填失败不阻断退费
        }

        try
        {
            // 医保接口同步执行耗时较长，放在 Task.Run 里避免阻塞 UI；有租户时带上审计上下文
            await Task.Run(() =>
            {
                // The audit context is pushed only when a tenant id exists and is disposed right
                // after the undo call returns.
                if (!string.IsNullOrEmpty(tid))
                {
                    using (AmbientAuditContext.Push(new AuditContext(uid, uname, tid)))
                    {
                        // The call reports through the ref parameter, filling para.Output.Error or
                        // para.Error instead of returning a value.
                        Si.CalcSaleDrugAmountUnDo(ref para);
                    }
                }
                else
                {
                    Si.CalcSaleDrugAmountUnDo(ref para);
                }
            });
        }
        catch (Exception ex)
        {
            // A thrown exception may mean the undo took effect remotely without a reply, so no POS
            // return is created and the user is pointed to the reversal screen.
            return new ReturnOrderResult
            {
                Success = false,
                ErrorMessage = $"医保撤销结算异常: {ex.Message}\n医保中心可能已生效但本地未拿到响应，请到「退费 → 医保冲正」检查后续处理。"
            };
        }

        // 判断撤销结果（Error 为空 = 成功）
        if (!string.IsNullOrEmpty(para.Output.Error) || !string.IsNullOrEmpty(para.Error))
        {
            // Output.Error is preferred when both error fields are set.
            var err = !string.IsNullOrEmpty(para.Output.Error) ? para.Output.Error : para.Error;
            return new ReturnOrderResult
            {
                Success = false,
                ErrorMessage = $"医保撤销结算失败: {err}\n可到「退费 → 医保冲正」检查后处理。"
            };
        }

        // 医保撤销成功 → 再做 POS 退单
        var posRet = await CreateReturnOrderAsync(originalOrder, returnedItems, reason);
        if (posRet.Success)
        {
            // 将原单医保结算标记为已退款，避免重复退费
            try
            {
                // Marks the bill log with flag 1 using the sale number and the log's
                // SettlementNumber; a failure is swallowed because both the undo and the return
                // have already completed.
                await Task.Run(() => BillLogDal.UpdateRefdSetlFlag(saleNo, ybBill.SettlementNumber, 1));
            }
            catch
            {
                // 写库失败不阻断主流程——医保撤销与 POS 退货均已完成
            }
        }

        return posRet;
    }

    /// <summary>
    /// 加载原单销售环节追溯码映射（追溯码 → Entity），过滤已被退货/换货占用的码。
    /// - 仅取销售 + 已审核 + 非空追溯码
    /// - 失败兜底返回空字典（不影响主流程）
    /// </summary>
    private async Task<Dictionary<string, TradeMoncodeEntity>> LoadSourceCodeMapAsync(string originalOrderNo)
    {
        try
        {
            // Every early exit and any exception yield an empty map, so callers simply see no
            // source codes.
            if (string.IsNullOrEmpty(originalOrderNo)) return new Dictionary<string, TradeMoncodeEntity>();
            var tid = CurrentUser.TenantId;
            var orderScans = await Task.Run(() => MoncodeDal.GetMonCodesByOrderNo(tid, originalOrderNo));
            if (orderScans == null || orderScans.Count == 0) return new Dictionary<string, TradeMoncodeEntity>();

            // 过滤：销售 + 已审核 + 非空追溯码
            var xsCodes = orderScans.Where(c => c != null &&
                c.OrderType == OrderType.Sale &&
                c.AuditStatus == AuditStatus.Passed &&
                !string.IsNullOrEmpty(c.MonCode)).ToList();
            if (xsCodes.Count == 0) return new Dictionary<string, TradeMoncodeEntity>();

            // 过滤：已被退货/换货占用的码
            var allMon = xsCodes.Select(c => c.MonCode).Distinct().ToList();
            // The occupancy check takes distinct codes, so each code is looked up once even if it
            // appears on several rows.
            var occupied = await Task.Run(() => GetOccupiedCodes(tid, allMon));

            // Codes still free are grouped by value and the first entity of each group is kept, so
            // duplicates collapse to one entry.
            return xsCodes.Where(c => !occupied.Contains(c.MonCode))
                .GroupBy(c => c.MonCode)
                .ToDictionary(g => g.Key, g => g.First());
        }
        catch
        {
            // 静默兜底
            return new Dictionary<string, TradeMoncodeEntity>();
        }
    }

    /// <summary>
    /// 查询指定 MonCodes 中已被退货/换货占用的码。
    /// </summary>
    private HashSet<string> GetOccupiedCodes(string tenantId, List<string> monCodes)
    {
        var occupied = new HashSet<string>();
        try
        {
            // One DAL lookup per code; a code with no map record counts as free.
            foreach (var monCode in monCodes)
            {
                var map = MoncodeDal.GetMapByMonCode(tenantId, monCode);
                if (map == null) continue;
                if (map.LastOperationType == OrderType.Refund ||
                    map.LastOperationType == OrderType.Exchange)
                {
                    occupied.Add(monCode);
                }
            }
        }
        catch
        {
            // 静默兜底——占用查询失败不应阻断退药主流程
        }
        // An exception mid-loop returns the codes marked so far, so later codes are treated as
        // free.
        return occupied;
    }

    /// <summary>
    /// 计算退款方式拆分：按原销售单各付款方式占比分摊退款总额。
    /// 例：原单 现金¥30 + 收款码¥70，退款 ¥50 → 现金 ¥15 + 收款码 ¥35。
    /// 原单总额为0时以退款总额作为分母。
    /// </summary>
    public static List<RefundMethodItem> CalcRefundBreakdown(SaleSearchInfoDto originalOrder, decimal refundTotal)
    {
        var items = new List<RefundMethodItem>();
        // A null order or a non-positive refund yields an empty list, which the callers treat as
        // zero for every payment type.
        if (originalOrder == null || refundTotal <= 0) return items;

        var origTotal = originalOrder.TotalAmt;
        // With a zero original total each share becomes roughly its original amount, e.g. total 0,
        // refund 20, cash 5 → cash 5.00, then the remainder 15.00 is added to the last item.
        if (origTotal <= 0) origTotal = refundTotal;

        var distributed = 0m;
        void TryAdd(string payType, string name, string icon, string css, string hint, decimal origAmt)
        {
            if (origAmt <= 0) return;
            // Each share is rounded to cents with Math.Round's default banker's rounding; types
            // with no original payment add no item.
            var share = Math.Round(refundTotal * (origAmt / origTotal), 2);
            items.Add(new RefundMethodItem { PayType = payType, Name = name, Icon = icon, CssClass = css, Hint = hint, Amount = share });
            distributed += share;
        }

        // Call order fixes item order, so the last item, which absorbs the rounding remainder, is
        // the last listed type that has a positive amount.
        TryAdd("cash", "现金", "¥", "rc-icon-cash", "直接退还现金", originalOrder.CashPayAmt);
        TryAdd("elec", "收款码", "⊞", "rc-icon-elec", "退回原收款方式", originalOrder.ElecPayAmt);
        TryAdd("yb", "医保", "⊕", "rc-icon-yb", "医保系统冲红", originalOrder.YbPayAmt);
        TryAdd("member", "会员卡", "♦", "rc-icon-member", "退回会员余额", originalOrder.MemberCardPayAmt);

        // 四舍五入残差补到最后一项，保证 ΣItems.Amount == refundTotal
        if (items.Count > 0 && distributed != refundTotal)
        {
            // Example: refund 10.00 over equal cash, code and member payments → 3.33 each, 9.99
            // distributed, member becomes 3.34.
            items[^1].Amount += (refundTotal - distributed);
        }
        return items;
    }
}
