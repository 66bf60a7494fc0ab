/*
 * Takes payments, shows payment QR codes, checks status, closes orders, refunds and lists bill
 * files through the aggregated payment gateway, keeping local payment and refund rows in step with
 * each call. Every gateway operation runs in the same order: load the cached merchant config,
 * check it with IsConfigUsable, unprotect the private key, build a snake_case business dictionary,
 * post it through ApiClient, then map the response with BuildResult or BuildRefundResult. Payment
 * and refund rows are written before the post and updated after it, so a timeout still leaves a
 * row that QueryAsync, RefundQueryAsync or ConfirmManuallyAsync can settle later. A failed
 * validation returns early through Fail or FailRefund, before any row is written or request sent.
 */
using System.Globalization;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Payment;
using Jalvanor.Erp.Models.Entites;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Windows.Service.Services.Payment;

/// <summary>
/// 汇付天下聚合支付 - 统一控制类（微信/支付宝/云闪付 被扫 + 云聚合动态码）。
/// </summary>
public class HuifuPayService
{
    /// <summary>
    /// Dependencies are set once in the constructor, which throws ArgumentNullException for any
    /// null argument, and are never reassigned.
    /// </summary>
    private readonly PayMerchantConfigDal ConfigDal;
    private readonly PayTransactionDal TransactionDal;
    private readonly HuifuApiClient ApiClient;
    private readonly ICurrentUser CurrentUser;
    private readonly ISystemContext SystemContext;
    private readonly ILogger<HuifuPayService> Logger;

    /// <summary>
    /// Holds whatever the first GetConfigAsync call read, including null. ConfigLoaded tells "not
    /// loaded yet" apart from "loaded as null", so a missing or changed config is not read again
    /// for the lifetime of this instance.
    /// </summary>
    private PayMerchantConfigEntity? CachedConfig;
    private bool ConfigLoaded;

    public HuifuPayService(
        PayMerchantConfigDal configDal,
        PayTransactionDal transactionDal,
        HuifuApiClient apiClient,
        ICurrentUser currentUser,
        ISystemContext systemContext,
        ILogger<HuifuPayService> logger)
    {
        ConfigDal = configDal ?? throw new ArgumentNullException(nameof(configDal));
        TransactionDal = transactionDal ?? throw new ArgumentNullException(nameof(transactionDal));
        ApiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Reads the config from ConfigDal on the first call and returns the cached value on every
    /// later call. Every gateway operation here and the fallback path of TestConnectionAsync go
    /// through it.
    /// </summary>
    public async Task<PayMerchantConfigEntity?> GetConfigAsync()
    {
        if (ConfigLoaded) return CachedConfig;
        CachedConfig = await ConfigDal.GetConfigAsync().ConfigureAwait(false);
        ConfigLoaded = true;
        return CachedConfig;
    }

    /// <summary>聚合支付是否已启用且凭据完整</summary>
    public async Task<bool> IsEnabledAsync()
    {
        var config = await GetConfigAsync().ConfigureAwait(false);
        return IsConfigUsable(config);
    }

    /// <summary>
    /// A config counts as usable only if it exists, is Enabled, and SysId, ProductId, HuifuId,
    /// PrivateKey and HuifuPublicKey are all non-blank. If any one of them is whitespace, every
    /// payment, query, close, refund and bill call stops before touching the gateway.
    /// </summary>
    private static bool IsConfigUsable(PayMerchantConfigEntity? config)
    {
        return config != null
               && config.Enabled
               && !string.IsNullOrWhiteSpace(config.SysId)
               && !string.IsNullOrWhiteSpace(config.ProductId)
               && !string.IsNullOrWhiteSpace(config.HuifuId)
               && !string.IsNullOrWhiteSpace(config.PrivateKey)
               && !string.IsNullOrWhiteSpace(config.HuifuPublicKey);
    }

    /// <summary>条码被扫收款（支持微信/支付宝/云闪付付款码）</summary>
    public async Task<HuifuPayResultDto> MicropayAsync(string orderNo, decimal amount, string authCode, string posCode, CancellationToken cancellationToken = default)
    {
        // Checks run from cheapest to most costly: config, amount, auth code, duplicate lookup,
        // key unprotect. Any failure returns before a transaction row is created.
        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            return Fail("聚合支付未启用或凭据未配置完整，请到「系统设置 → 聚合支付」检查");
        }

        // Zero and negative amounts are rejected here, so no row is ever created for them.
        if (amount <= 0)
        {
            return Fail("收款金额必须大于 0");
        }

        // The trade type and channel come from the scanned auth code itself. A code that matches
        // no known channel is rejected before any database write.
        if (!HuifuPayConst.TryResolveMicropayChannel(authCode, out var tradeType, out var payChannel))
        {
            return Fail("无法识别付款码，请确认扫的是微信/支付宝/云闪付的付款码");
        }

        // 防重复收款：同一销售单号只允许一笔成功收款
        var existed = await TransactionDal.GetSuccessByOrderNoAsync(orderNo, includeManualConfirm: true).ConfigureAwait(false);
        // includeManualConfirm is true, so a payment a cashier confirmed by hand also blocks a
        // second collection on the same order.
        if (existed != null)
        {
            return Fail($"本单已有一笔成功的扫码收款 ¥{existed.TransAmt:N2}（{HuifuPayConst.GetChannelName(existed.PayChannel)}），"
                        + "禁止重复收款；请直接确认收款完成交易，如有疑问先到「支付流水」核实");
        }

        // config is non-null here because IsConfigUsable already checked it. An empty unprotect
        // result means the stored key could not be recovered, and the payment stops before a row
        // is written.
        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            return Fail("商户私钥读取失败，请到「系统设置 → 聚合支付」重新配置私钥");
        }

        // The attempt number changes on each retry for the same order, so each retry gets a fresh
        // request sequence id. For example, order "S123" on attempt 2 gives "S123R02".
        var attemptNo = await TransactionDal.GetNextAttemptNoAsync(orderNo).ConfigureAwait(false);
        // The request date uses local time and is stored with the row, because QueryAsync and
        // CloseAsync must send the same date and sequence id pair later.
        var reqDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var reqSeqId = BuildReqSeqId(orderNo, attemptNo);

        // TransStat starts empty and is filled only by ApplyResultAsync after the gateway answers.
        var transaction = new PayTransactionEntity
        {
            OrderNo = orderNo ?? string.Empty,
            ReqSeqId = reqSeqId,
            ReqDate = reqDate,
            HuifuId = config.HuifuId,
            TradeType = tradeType,
            PayChannel = payChannel,
            TransAmt = amount,
            TransStat = string.Empty,
            PosCode = posCode ?? string.Empty,
            CashierId = CurrentUser.UserCode ?? string.Empty,
        };
        // The row is saved before the post, so a timeout or crash during the call still leaves a
        // record keyed by ReqSeqId for a later query or manual confirm.
        await TransactionDal.CreateAsync(transaction).ConfigureAwait(false);

        // The amount is sent as invariant two-decimal text, so 12.5 becomes "12.50". method_expand
        // and terminal_device_data are JSON strings nested inside the body, not nested objects,
        // and the auth code is trimmed first.
        var bizContent = new Dictionary<string, object?>
        {
            ["req_date"] = reqDate,
            ["req_seq_id"] = reqSeqId,
            ["huifu_id"] = config.HuifuId,
            ["trade_type"] = tradeType,
            ["trans_amt"] = amount.ToString("0.00", CultureInfo.InvariantCulture),
            ["goods_desc"] = BuildGoodsDesc(orderNo),
            ["method_expand"] = JsonConvert.SerializeObject(new Dictionary<string, string> { ["auth_code"] = authCode.Trim() }),
            ["terminal_device_data"] = JsonConvert.SerializeObject(new Dictionary<string, string> { ["device_ip"] = GetLocalIpAddress() }),
        };
        // notify_url is added only when one is configured, and it is trimmed.
        if (!string.IsNullOrWhiteSpace(config.NotifyUrl))
        {
            bizContent["notify_url"] = config.NotifyUrl.Trim();
        }

        // The caller's cancellation token is passed to the post. Any outcome, including a
        // transport failure, is still mapped and written back below.
        var response = await ApiClient.PostAsync(config, "/v4/trade/payment/create", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        var result = BuildResult(response, reqSeqId, reqDate, tradeType, payChannel, amount);
        // The row is updated even when the result is unknown, so the transport error text ends up
        // in RespDesc.
        await ApplyResultAsync(transaction, result).ConfigureAwait(false);
        return result;
    }

    /// <summary>支付宝 Native 主扫（生成二维码）</summary>
    public async Task<HuifuPayResultDto> AlipayNativeAsync(string orderNo, decimal amount, string posCode, CancellationToken cancellationToken = default)
    {
        // Works like MicropayAsync, except that trade type "A_NATIVE" and channel "alipay" are
        // fixed and there is no auth code to parse.
        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            return Fail("聚合支付未启用或凭据未配置完整，请到「系统设置 → 聚合支付」检查");
        }

        if (amount <= 0)
        {
            return Fail("收款金额必须大于 0");
        }

        // The same duplicate guard as MicropayAsync, including rows a cashier confirmed by hand.
        var existed = await TransactionDal.GetSuccessByOrderNoAsync(orderNo, includeManualConfirm: true).ConfigureAwait(false);
        if (existed != null)
        {
            return Fail($"本单已有一笔成功的扫码收款 ¥{existed.TransAmt:N2}（{HuifuPayConst.GetChannelName(existed.PayChannel)}），禁止重复收款");
        }

        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            return Fail("商户私钥读取失败，请到「系统设置 → 聚合支付」重新配置私钥");
        }

        var attemptNo = await TransactionDal.GetNextAttemptNoAsync(orderNo).ConfigureAwait(false);
        var reqDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var reqSeqId = BuildReqSeqId(orderNo, attemptNo);

        var transaction = new PayTransactionEntity
        {
            OrderNo = orderNo ?? string.Empty,
            ReqSeqId = reqSeqId,
            ReqDate = reqDate,
            HuifuId = config.HuifuId,
            TradeType = "A_NATIVE",
            PayChannel = "alipay",
            TransAmt = amount,
            TransStat = string.Empty,
            PosCode = posCode ?? string.Empty,
            CashierId = CurrentUser.UserCode ?? string.Empty,
        };
        await TransactionDal.CreateAsync(transaction).ConfigureAwait(false);

        // merchant_order_no reuses the request sequence id, cut to 32 characters.
        var bizContent = new Dictionary<string, object?>
        {
            ["req_date"] = reqDate,
            ["req_seq_id"] = reqSeqId,
            ["huifu_id"] = config.HuifuId,
            ["trade_type"] = "A_NATIVE",
            ["trans_amt"] = amount.ToString("0.00", CultureInfo.InvariantCulture),
            ["goods_desc"] = BuildGoodsDesc(orderNo),
            ["method_expand"] = JsonConvert.SerializeObject(new Dictionary<string, string> { ["merchant_order_no"] = Truncate(reqSeqId, 32) }),
            ["terminal_device_data"] = JsonConvert.SerializeObject(new Dictionary<string, string> { ["device_ip"] = GetLocalIpAddress() }),
        };
        if (!string.IsNullOrWhiteSpace(config.NotifyUrl))
        {
            bizContent["notify_url"] = config.NotifyUrl.Trim();
        }

        var response = await ApiClient.PostAsync(config, "/v4/trade/payment/create", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        var result = BuildResult(response, reqSeqId, reqDate, "A_NATIVE", "alipay", amount);
        // The QR content is read only from a successful transport response. A missing qr_code key
        // gives an empty string.
        if (response.Ok)
        {
            // 支付宝主扫返回 qr_code（二维码内容）
            result.QrCode = Convert.ToString(response.Data["qr_code"]) ?? string.Empty;
        }

        // ApplyResultAsync does not copy QrCode, so the QR content lives only in the returned
        // result, not in the transaction row.
        await ApplyResultAsync(transaction, result).ConfigureAwait(false);
        return result;
    }

    /// <summary>通过本系统流水号查询交易状态</summary>
    public async Task<HuifuPayResultDto> QueryAsync(string reqSeqId, string reqDate, CancellationToken cancellationToken = default)
    {
        // The caller supplies the sequence id and date, which must match the original request. The
        // local row only supplies trade type, channel and amount to the result.
        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            return Fail("聚合支付未启用或凭据未配置完整");
        }

        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            return Fail("商户私钥读取失败");
        }

        // May be null, for example for a sequence id not created by this service. The query still
        // runs, but nothing is stored.
        var transaction = await TransactionDal.GetByReqSeqIdAsync(reqSeqId).ConfigureAwait(false);

        var bizContent = new Dictionary<string, object?>
        {
            ["huifu_id"] = config.HuifuId,
            ["req_seq_id"] = reqSeqId,
            ["req_date"] = reqDate,
        };

        var response = await ApiClient.PostAsync(config, "/v4/trade/payment/scanpay/query", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        // With no local row, the result starts with an empty trade type and channel and amount 0.
        // BuildResult then fills trade type and amount from the response when it carries them.
        var result = BuildResult(response, reqSeqId, reqDate, transaction?.TradeType ?? string.Empty, transaction?.PayChannel ?? string.Empty, transaction?.TransAmt ?? 0m);

        // 23000001 = 交易订单不存在（汇付侧从未收到该笔交易）：明确提示失败，提示重新扫码收款
        if (result.IsUnknown && result.RespCode == "23000001")
        {
            result.TransStat = "F";
            result.Message = "汇付无此交易记录，请重新扫码收款";
        }

        // A query is persisted only when a local row exists and the gateway answered, and that
        // row's stamp becomes the latest query time.
        if (transaction != null && response.Ok)
        {
            transaction.LastQueryTime = DateTime.Now;
            // ApplyResultAsync copies TransStat, so an answer overridden to "F" above is also
            // stored as "F" on the row. A 23000001 code can only occur here, because RespCode is
            // read only on a successful transport response.
            await ApplyResultAsync(transaction, result).ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>关单（未支付交易关闭，已支付交易不允许关单）</summary>
    public async Task<HuifuPayResultDto> CloseAsync(string orgReqSeqId, string orgReqDate, string tradeType, CancellationToken cancellationToken = default)
    {
        // Closing touches no local row; it only sends a close request for the original sequence id
        // and date.
        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            return Fail("聚合支付未启用或凭据未配置完整");
        }

        // Unsupported trade types are rejected before the key is unprotected or a request is sent.
        if (!HuifuPayConst.SupportsClose(tradeType))
        {
            return Fail("该交易类型不支持关单");
        }

        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            return Fail("商户私钥读取失败");
        }

        // The close request has its own identity: today's date and "C" plus 24 hex characters from
        // a new GUID, 25 characters in all. The original order is referenced through the org_
        // fields.
        var reqDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var bizContent = new Dictionary<string, object?>
        {
            ["req_date"] = reqDate,
            ["req_seq_id"] = "C" + Guid.NewGuid().ToString("N")[..24],
            ["huifu_id"] = config.HuifuId,
            ["org_req_date"] = orgReqDate,
            ["org_req_seq_id"] = orgReqSeqId,
        };

        var response = await ApiClient.PostAsync(config, "/v2/trade/payment/scanpay/close", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        // The result carries the original sequence id and date, with an empty channel and amount
        // 0, so TransAmt shows a value only if the response carries trans_amt.
        var result = BuildResult(response, orgReqSeqId, orgReqDate, tradeType, string.Empty, 0m);

        // Only the message is replaced when the original was already paid. The rest of the result
        // still reflects the gateway response.
        if (response.Ok && Convert.ToString(response.Data["org_trans_stat"]) == "S")
        {
            result.Message = "原交易已支付成功，无法关单；如需退款请走退货流程";
        }

        return result;
    }

    /// <summary>发起退款（需原交易为支付成功状态）</summary>
    public async Task<HuifuRefundResultDto> RefundAsync(string refundOrderNo, PayTransactionEntity? orgTransaction, decimal amount, CancellationToken cancellationToken = default)
    {
        // The original payment row is supplied by the caller, for example from
        // GetSuccessTransactionAsync. Without it no refund can be built.
        if (orgTransaction == null)
        {
            return FailRefund("未找到原支付流水，无法发起退款");
        }

        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            return FailRefund("聚合支付未启用或凭据未配置完整");
        }

        if (amount <= 0)
        {
            return FailRefund("退款金额必须大于 0");
        }

        // 累计可退校验：多次部分退总和不能超过原交易金额
        var alreadyRefunded = await TransactionDal.GetRefundedAmountAsync(orgTransaction.ReqSeqId).ConfigureAwait(false);
        // Equality is allowed. Example: original 100.00, already refunded 30.00, request 80.00
        // gives 110.00 > 100.00 and is rejected with a maximum of 70.00, while a request of 70.00
        // passes.
        if (alreadyRefunded + amount > orgTransaction.TransAmt)
        {
            return FailRefund($"退款金额超限：原交易 {orgTransaction.TransAmt:N2} 元，已退 {alreadyRefunded:N2} 元，本次最多可退 {orgTransaction.TransAmt - alreadyRefunded:N2} 元");
        }

        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            return FailRefund("商户私钥读取失败");
        }

        var reqDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        // 退款请求先落库（状态待确认），超时/5xx 这类"状态未知"可以用本地这条记录去退款查询接口核实
        var reqSeqId = BuildRefundReqSeqId(refundOrderNo);

        // The refund row links back to the original payment through its order number, sequence id,
        // date and gateway sequence id. TransStat stays empty until the gateway answers.
        var refund = new PayRefundEntity
        {
            OrderNo = refundOrderNo ?? string.Empty,
            OrgOrderNo = orgTransaction.OrderNo,
            ReqSeqId = reqSeqId,
            ReqDate = reqDate,
            HuifuId = config.HuifuId,
            OrgReqSeqId = orgTransaction.ReqSeqId,
            OrgReqDate = orgTransaction.ReqDate,
            OrgHfSeqId = orgTransaction.HfSeqId,
            OrdAmt = amount,
            TransStat = string.Empty,
            CashierId = CurrentUser.UserCode ?? string.Empty,
        };
        // The refund row is saved before the post, for the reason given above.
        await TransactionDal.CreateRefundAsync(refund).ConfigureAwait(false);

        var bizContent = new Dictionary<string, object?>
        {
            ["req_date"] = reqDate,
            ["req_seq_id"] = reqSeqId,
            ["huifu_id"] = config.HuifuId,
            ["ord_amt"] = amount.ToString("0.00", CultureInfo.InvariantCulture),
            ["org_req_date"] = orgTransaction.ReqDate,
            ["org_req_seq_id"] = orgTransaction.ReqSeqId,
        };
        if (!string.IsNullOrWhiteSpace(config.NotifyUrl))
        {
            bizContent["notify_url"] = config.NotifyUrl.Trim();
        }

        // The refund is posted against the original sequence id and date, not the original gateway
        // sequence id.
        var response = await ApiClient.PostAsync(config, "/v4/trade/payment/scanpay/refund", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        var result = BuildRefundResult(response, reqSeqId, reqDate, amount);

        // These fields are written back even after a transport failure, when BuildRefundResult has
        // left the response fields unset. Description and bank message are cut to 512 and 255
        // characters.
        refund.TransStat = result.TransStat;
        refund.HfSeqId = result.HfSeqId;
        refund.RespCode = result.RespCode;
        refund.RespDesc = Truncate(result.RespDesc, 512);
        refund.BankMessage = Truncate(result.BankMessage, 255);
        refund.ActualRefAmt = result.ActualRefAmt;
        await TransactionDal.SaveRefundAsync(refund).ConfigureAwait(false);

        // The original row's refunded total grows only on success. It uses the total read before
        // the call plus the actual amount, so a pending or unknown refund is counted later by
        // RefundQueryAsync.
        if (result.IsSuccess)
        {
            orgTransaction.RefundedAmt = alreadyRefunded + result.ActualRefAmt;
            await TransactionDal.SaveAsync(orgTransaction).ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>按"原销售单单号"查当前有效的支付成功流水</summary>
    public Task<PayTransactionEntity?> GetSuccessTransactionAsync(string saleOrderNo, bool includeManualConfirm = false)
    {
        // Passes straight to the DAL. The default leaves out rows a cashier confirmed by hand,
        // unlike the duplicate checks in the payment methods, which pass true.
        return TransactionDal.GetSuccessByOrderNoAsync(saleOrderNo, includeManualConfirm);
    }

    /// <summary>退款交易查询（发起退款超时/5xx 可用本流水的 req_seq_id 去查退款结果）</summary>
    public async Task<HuifuRefundResultDto> RefundQueryAsync(string refundReqSeqId, CancellationToken cancellationToken = default)
    {
        // The local refund row is looked up first. An unknown sequence id fails without calling
        // the gateway, and the stored sequence id, date and amount drive the query.
        var refund = await TransactionDal.GetRefundByReqSeqIdAsync(refundReqSeqId).ConfigureAwait(false);
        if (refund == null)
        {
            return FailRefund("未找到该退款流水");
        }

        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            return FailRefund("聚合支付未启用或凭据未配置完整");
        }

        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            return FailRefund("商户私钥读取失败");
        }

        // 按原退款请求的流水号和日期查询
        var bizContent = new Dictionary<string, object?>
        {
            ["huifu_id"] = config.HuifuId,
            ["org_req_seq_id"] = refund.ReqSeqId,
            ["org_req_date"] = refund.ReqDate,
        };

        var response = await ApiClient.PostAsync(config, "/v4/trade/payment/scanpay/refundquery", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        // The requested refund amount serves as the fallback actual amount when the response
        // carries none.
        var result = BuildRefundResult(response, refund.ReqSeqId, refund.ReqDate, refund.OrdAmt);

        // 23000001=交易不存在（发起退款根本没到汇付网关）
        if (result.IsUnknown && result.RespCode == "23000001")
        {
            result.TransStat = "F";
            result.Message = "汇付无此退款记录，退款未发起成功，请重新发起或到汇付控台处理";
        }

        // After a transport failure the stored refund row and the original payment are left
        // unchanged, and the unknown result is returned.
        if (!response.Ok)
        {
            return result;
        }

        refund.TransStat = result.TransStat;
        // An empty gateway sequence id in the query response keeps the one saved from the refund
        // call.
        refund.HfSeqId = string.IsNullOrEmpty(result.HfSeqId) ? refund.HfSeqId : result.HfSeqId;
        refund.RespCode = result.RespCode;
        refund.RespDesc = Truncate(result.RespDesc, 512);
        refund.BankMessage = Truncate(result.BankMessage, 255);
        // BuildRefundResult already falls back to OrdAmt, so this is positive whenever the stored
        // requested amount is.
        if (result.ActualRefAmt > 0)
        {
            refund.ActualRefAmt = result.ActualRefAmt;
        }

        await TransactionDal.SaveRefundAsync(refund).ConfigureAwait(false);

        // 把已退总额回写到原支付流水，后续累计可退校验才准确
        var orgTransaction = await TransactionDal.GetByReqSeqIdAsync(refund.OrgReqSeqId).ConfigureAwait(false);
        // The refunded total is recalculated from all stored refunds, not incremented. Repeated
        // queries of the same refund therefore do not count it twice.
        if (orgTransaction != null)
        {
            orgTransaction.RefundedAmt = await TransactionDal.GetRefundedAmountAsync(refund.OrgReqSeqId).ConfigureAwait(false);
            await TransactionDal.SaveAsync(orgTransaction).ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>对账单查询（取可下载文件列表）</summary>
    public async Task<HuifuBillQueryResultDto> FileQueryAsync(DateTime tradeDate, string? billType, CancellationToken cancellationToken = default)
    {
        // Ok stays at its initial value on every early return. It is set only after a successful
        // response code.
        var result = new HuifuBillQueryResultDto();
        var config = await GetConfigAsync().ConfigureAwait(false);
        if (!IsConfigUsable(config))
        {
            result.Message = "聚合支付未启用或凭据未配置完整";
            return result;
        }

        var privateKey = PayCredentialProtector.Unprotect(config!.PrivateKey);
        if (string.IsNullOrWhiteSpace(privateKey))
        {
            result.Message = "商户私钥读取失败";
            return result;
        }

        // The request sequence id is "BILL" plus a millisecond timestamp. The bill type defaults
        // to TRADE_BILL when blank. AddDays handles month and year rollover for the file date.
        var bizContent = new Dictionary<string, object?>
        {
            ["req_date"] = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
            ["req_seq_id"] = "BILL" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture),
            ["huifu_id"] = config.HuifuId,
            // 对账文件日期取交易日的次日
            ["file_date"] = tradeDate.AddDays(1).ToString("yyyyMMdd", CultureInfo.InvariantCulture),
            ["bill_type"] = string.IsNullOrWhiteSpace(billType) ? "TRADE_BILL" : billType,
        };

        var response = await ApiClient.PostAsync(config, "/v2/trade/check/filequery", bizContent, privateKey, cancellationToken).ConfigureAwait(false);
        if (!response.Ok)
        {
            result.Message = "对账单查询失败：" + response.Error;
            return result;
        }

        var respCode = Convert.ToString(response.Data["resp_code"]) ?? string.Empty;
        var respDesc = Convert.ToString(response.Data["resp_desc"]) ?? string.Empty;
        // Any response code other than "00000000" is reported as a failure, together with its code
        // and description.
        if (respCode != "00000000")
        {
            result.Message = "对账单查询失败（" + respCode + "）：" + respDesc;
            return result;
        }

        // Ready files are added before task entries, so when both lists hold the same download
        // URL, the file list entry is the one kept.
        AppendBillFiles(result, response.Data["file_details"], isTask: false);
        AppendBillFiles(result, response.Data["task_details"], isTask: true);

        result.Ok = true;
        if (result.Files.Count == 0)
        {
            // An empty list is still Ok; only the message explains that nothing is available.
            result.Message = "该日期没有可下载的对账文件（前一日无交易，或文件尚未生成——交易账单一般当日 12:00 后可取）";
        }

        return result;
    }

    /// <summary>
    /// Anything that is not an array is ignored, and so is each array item that is not an object.
    /// Alternate keys file_Name and data_date are accepted when the main keys are missing. TaskStat
    /// is filled only for task entries.
    /// </summary>
    private static void AppendBillFiles(HuifuBillQueryResultDto result, JToken? details, bool isTask)
    {
        if (details is not JArray array)
        {
            return;
        }

        foreach (var item in array)
        {
            if (item is not JObject obj)
            {
                continue;
            }

            var file = new HuifuBillFileDto
            {
                FileName = Convert.ToString(obj["file_name"] ?? obj["file_Name"]) ?? string.Empty,
                DownloadUrl = Convert.ToString(obj["download_url"]) ?? string.Empty,
                FileDate = Convert.ToString(obj["file_date"] ?? obj["data_date"]) ?? string.Empty,
                BillType = Convert.ToString(obj["bill_type"]) ?? string.Empty,
                TaskStat = isTask ? (Convert.ToString(obj["task_stat"]) ?? string.Empty) : string.Empty,
            };

            // 同一文件可能既在文件列表也在任务列表里，按下载地址去重
            var exists = false;
            foreach (var existed in result.Files)
            {
                // Entries with an empty download URL never match, so they are always added, even
                // when repeated.
                if (!string.IsNullOrEmpty(file.DownloadUrl) && existed.DownloadUrl == file.DownloadUrl)
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                result.Files.Add(file);
            }
        }
    }

    /// <summary>使用指定（或当前已保存）的商户凭据做一笔无副作用的查询来验证凭据是否正确</summary>
    public async Task<(bool Ok, string Message)> TestConnectionAsync(PayMerchantConfigEntity? config, string? plainPrivateKey, CancellationToken cancellationToken = default)
    {
        // When no config is passed, the saved config is used and its stored key is unprotected,
        // replacing any plainPrivateKey argument. When a config is passed, plainPrivateKey is used
        // as given. Enabled is not checked, so a config can be tested before it is switched on.
        if (config == null)
        {
            config = await GetConfigAsync().ConfigureAwait(false);
            plainPrivateKey = config == null ? string.Empty : PayCredentialProtector.Unprotect(config.PrivateKey);
        }

        if (config == null || string.IsNullOrWhiteSpace(config.SysId) || string.IsNullOrWhiteSpace(config.ProductId) || string.IsNullOrWhiteSpace(config.HuifuId))
        {
            return (false, "请先填写系统号、产品号和商户号");
        }

        if (string.IsNullOrWhiteSpace(plainPrivateKey))
        {
            return (false, "请先配置商户私钥");
        }

        if (string.IsNullOrWhiteSpace(config.HuifuPublicKey))
        {
            return (false, "请先配置汇付公钥，否则无法校验汇付返回的响应");
        }

        var reqDate = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        // The query uses a fresh "QWXTEST" plus millisecond timestamp sequence id, so it asks
        // about a transaction that should not exist and creates nothing.
        var bizContent = new Dictionary<string, object?>
        {
            ["huifu_id"] = config.HuifuId,
            ["req_seq_id"] = "QWXTEST" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture),
            ["req_date"] = reqDate,
        };

        var response = await ApiClient.PostAsync(config, "/v4/trade/payment/scanpay/query", bizContent, plainPrivateKey, cancellationToken).ConfigureAwait(false);
        // A transport failure, including one from response checking, is reported with the client's
        // error text.
        if (!response.Ok)
        {
            return (false, "连接失败：" + response.Error);
        }

        var respCode = Convert.ToString(response.Data["resp_code"]) ?? string.Empty;
        var respDesc = Convert.ToString(response.Data["resp_desc"]) ?? string.Empty;
        // A response code starting with "22" is reported as a product number problem. Every other
        // response code, including business errors, counts as a working connection.
        if (respCode.StartsWith("22", StringComparison.Ordinal))
        {
            return (false, $"凭据可用但产品号有问题 —— 汇付返回 {respCode}：{respDesc}");
        }

        // 查一笔并不存在的交易会返回业务错误，但响应能正常返回说明凭据正确
        return (true, "连接成功，凭据配置正确");
    }

    /// <summary>收银员兜底：长时间无结果时人工确认收款完成
    /// （汇付侧最终状态需在汇付控台或对账文件中核实）</summary>
    public async Task<bool> ConfirmManuallyAsync(string reqSeqId)
    {
        // No gateway call is made. The row is forced to "S" and flagged as confirmed by hand,
        // whatever its earlier status, so later duplicate checks that include such rows will block
        // another collection. It returns false only when the row is missing.
        var transaction = await TransactionDal.GetByReqSeqIdAsync(reqSeqId).ConfigureAwait(false);
        if (transaction == null)
        {
            return false;
        }

        transaction.TransStat = "S";
        transaction.IsManualConfirm = true;
        transaction.RespDesc = Truncate("收银员人工确认收款（汇付侧未返回终态）", 512);
        await TransactionDal.SaveAsync(transaction).ConfigureAwait(false);
        Logger.LogWarning("[汇付支付] 人工确认收款 req_seq_id={Seq} order={Order} amount={Amount}", reqSeqId, transaction.OrderNo, transaction.TransAmt);
        return true;
    }

    /// <summary>
    /// TransStat, RespCode, BankMessage, EndTime, SettlementAmt and FeeAmount are always
    /// overwritten. HfSeqId, OutTransId and PartyOrderId keep their earlier values when the new
    /// result has them empty, so a sparse later response cannot erase ids already saved.
    /// </summary>
    private async Task ApplyResultAsync(PayTransactionEntity transaction, HuifuPayResultDto result)
    {
        transaction.TransStat = result.TransStat;
        transaction.HfSeqId = string.IsNullOrEmpty(result.HfSeqId) ? transaction.HfSeqId : result.HfSeqId;
        transaction.OutTransId = string.IsNullOrEmpty(result.OutTransId) ? transaction.OutTransId : result.OutTransId;
        transaction.PartyOrderId = string.IsNullOrEmpty(result.PartyOrderId) ? transaction.PartyOrderId : result.PartyOrderId;
        transaction.RespCode = result.RespCode;
        // 状态未知的原因在传输错误里（RespDesc 为空），落进「原因」字段
        transaction.RespDesc = Truncate(string.IsNullOrEmpty(result.RespDesc) ? result.TransportError : result.RespDesc, 512);
        transaction.BankMessage = Truncate(result.BankMessage, 255);
        transaction.EndTime = result.EndTime;
        transaction.SettlementAmt = result.SettlementAmt;
        transaction.FeeAmount = result.FeeAmount;
        await TransactionDal.SaveAsync(transaction).ConfigureAwait(false);
    }

    /// <summary>
    /// The result starts from the caller's request values. On a transport failure only
    /// TransportError and Message are added, and the response fields and TransStat stay unset.
    /// </summary>
    private static HuifuPayResultDto BuildResult(HuifuApiResponse response, string reqSeqId, string reqDate, string tradeType, string payChannel, decimal amount)
    {
        var result = new HuifuPayResultDto
        {
            ReqSeqId = reqSeqId,
            ReqDate = reqDate,
            TradeType = tradeType,
            PayChannel = payChannel,
            TransAmt = amount,
        };

        if (!response.Ok)
        {
            // 传输层失败（网络/超时/5xx/验签不通过）一律视为【状态未知】，不能当成"支付失败"
            result.TransportError = response.Error;
            result.Message = response.Error;
            return result;
        }

        var data = response.Data;
        result.RespCode = Convert.ToString(data["resp_code"]) ?? string.Empty;
        result.RespDesc = Convert.ToString(data["resp_desc"]) ?? string.Empty;
        result.BankMessage = Convert.ToString(data["bank_message"]) ?? string.Empty;
        result.TransStat = Convert.ToString(data["trans_stat"]) ?? string.Empty;
        result.HfSeqId = Convert.ToString(data["hf_seq_id"]) ?? string.Empty;
        result.OutTransId = Convert.ToString(data["out_trans_id"]) ?? string.Empty;
        result.PartyOrderId = Convert.ToString(data["party_order_id"]) ?? string.Empty;
        result.EndTime = Convert.ToString(data["end_time"]) ?? string.Empty;
        result.SettlementAmt = ParseAmount(data["settlement_amt"]);
        // The fee comes from a JSON string nested in payment_fee, not from a top-level field.
        result.FeeAmount = ParseFeeAmount(data);

        // 响应带有交易类型时以响应为准
        var respTradeType = Convert.ToString(data["trade_type"]);
        if (!string.IsNullOrEmpty(respTradeType))
        {
            result.TradeType = respTradeType;
        }

        var respAmt = ParseAmount(data["trans_amt"]);
        // A positive amount in the response replaces the caller's amount. Zero, a missing value or
        // text that cannot be parsed keeps the request amount.
        if (respAmt > 0)
        {
            result.TransAmt = respAmt;
        }

        result.Message = BuildMessage(result);
        return result;
    }

    /// <summary>
    /// Success is checked first, then processing. Otherwise the reason prefers BankMessage over
    /// RespDesc, and the prefix depends on IsFailed, so a result that is neither failed nor
    /// processing reads as unknown.
    /// </summary>
    private static string BuildMessage(HuifuPayResultDto result)
    {
        if (result.IsSuccess)
        {
            return "收款成功";
        }

        if (result.IsProcessing)
        {
            return "支付处理中，正在确认结果…";
        }

        var reason = !string.IsNullOrWhiteSpace(result.BankMessage) ? result.BankMessage : result.RespDesc;
        if (string.IsNullOrWhiteSpace(reason))
        {
            return result.IsFailed ? "支付失败" : "支付状态未知";
        }

        return (result.IsFailed ? "支付失败：" : "支付状态未知：") + reason;
    }

    /// <summary>
    /// Mirrors BuildResult for refunds. The message always ends with a reason, falling back to
    /// advice to check the gateway console.
    /// </summary>
    private static HuifuRefundResultDto BuildRefundResult(HuifuApiResponse response, string reqSeqId, string reqDate, decimal amount)
    {
        var result = new HuifuRefundResultDto
        {
            ReqSeqId = reqSeqId,
            ReqDate = reqDate,
            OrdAmt = amount,
        };

        if (!response.Ok)
        {
            // 退款同样涉及资金，传输层失败一律视为状态未知，不能当"失败"
            result.TransportError = response.Error;
            result.Message = response.Error;
            return result;
        }

        var data = response.Data;
        result.RespCode = Convert.ToString(data["resp_code"]) ?? string.Empty;
        result.RespDesc = Convert.ToString(data["resp_desc"]) ?? string.Empty;
        result.BankMessage = Convert.ToString(data["bank_message"]) ?? string.Empty;
        result.TransStat = Convert.ToString(data["trans_stat"]) ?? string.Empty;
        result.HfSeqId = Convert.ToString(data["hf_seq_id"]) ?? string.Empty;
        // 未返回实际退款金额时按请求金额兜底
        var actualRefAmt = ParseAmount(data["actual_ref_amt"]);
        result.ActualRefAmt = actualRefAmt > 0 ? actualRefAmt : amount;

        if (result.IsSuccess)
        {
            result.Message = "退款成功";
        }
        else if (result.IsProcessing)
        {
            result.Message = "退款处理中，请稍后在「系统设置 → 支付流水」确认结果";
        }
        else
        {
            var reason = !string.IsNullOrWhiteSpace(result.BankMessage) ? result.BankMessage : result.RespDesc;
            result.Message = (result.IsFailed ? "退款失败：" : "退款状态未知：") + (string.IsNullOrWhiteSpace(reason) ? "请到汇付控台核实" : reason);
        }

        return result;
    }

    /// <summary>
    /// payment_fee is itself a JSON object in string form. A blank value, text that fails to parse,
    /// or a value that is not an object gives 0.
    /// </summary>
    private static decimal ParseFeeAmount(JObject data)
    {
        var paymentFee = Convert.ToString(data["payment_fee"]);
        if (string.IsNullOrWhiteSpace(paymentFee))
        {
            return 0m;
        }

        try
        {
            var arr = JObject.Parse(paymentFee);
            return ParseAmount(arr["fee_amount"]);
        }
        catch
        {
            return 0m;
        }
    }

    /// <summary>
    /// Parses with invariant culture and NumberStyles.Any, so "12.50" gives 12.50. Missing, blank
    /// or text that cannot be parsed, such as "abc", gives 0.
    /// </summary>
    private static decimal ParseAmount(JToken? token)
    {
        var value = Convert.ToString(token);
        if (string.IsNullOrWhiteSpace(value))
        {
            return 0m;
        }

        return decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : 0m;
    }

    /// <summary>
    /// A blank order number is replaced by "POS" plus a second timestamp. The attempt number is
    /// padded to at least two digits, so 3 gives "R03" and 123 gives "R123".
    /// </summary>
    private static string BuildReqSeqId(string orderNo, int attemptNo)
    {
        var prefix = string.IsNullOrWhiteSpace(orderNo)
            ? "POS" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
            : orderNo.Trim();
        return prefix + "R" + attemptNo.ToString("00", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The suffix "F" plus a nine-digit HHmmssfff time makes repeat refunds on the same order
    /// differ. For example, "T9" at 10:05:03.042 becomes "T9F100503042".
    /// </summary>
    private static string BuildRefundReqSeqId(string refundOrderNo)
    {
        var prefix = string.IsNullOrWhiteSpace(refundOrderNo)
            ? "RF" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
            : refundOrderNo.Trim();
        return prefix + "F" + DateTime.Now.ToString("HHmmssfff", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prefers the short enterprise name, then the full name, then a fixed prefix, and joins it to
    /// the order number. The text is cut to 128 characters.
    /// </summary>
    private string BuildGoodsDesc(string orderNo)
    {
        var entpName = SystemContext.EntpInfo?.EntpNameSimple;
        if (string.IsNullOrWhiteSpace(entpName))
        {
            entpName = SystemContext.EntpInfo?.EntpName;
        }

        var desc = string.IsNullOrWhiteSpace(entpName) ? "药品销售-" + orderNo : entpName + "-" + orderNo;
        return Truncate(desc, 128);
    }

    private static string GetLocalIpAddress()
    {
        try
        {
            var ip = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                            && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a));
            return ip?.ToString() ?? "127.0.0.1";
        }
        catch
        {
            return "127.0.0.1";
        }
    }

    /// <summary>
    /// Null or empty input gives an empty string. Length is counted in UTF-16 characters.
    /// </summary>
    private static string Truncate(string? value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return value.Length <= maxLength ? value : value[..maxLength];
    }

    /// <summary>
    /// A failure result carries only status, message and description. The request fields stay unset
    /// because these results come from checks made before any request exists.
    /// </summary>
    private static HuifuPayResultDto Fail(string message)
    {
        return new HuifuPayResultDto
        {
            TransStat = "F",
            Message = message,
            RespDesc = message,
        };
    }

    /// <summary>
    /// The refund counterpart of Fail, with the same message in both Message and RespDesc.
    /// </summary>
    private static HuifuRefundResultDto FailRefund(string message)
    {
        return new HuifuRefundResultDto
        {
            TransStat = "F",
            Message = message,
            RespDesc = message,
        };
    }
}
