/*
 * Holds the gateway address, API paths, and the bill, trade-type, channel, status and response
 * codes used to talk to the aggregated payment service. Three helpers work together on a code
 * scanned from the payer. TryResolveMicropayChannel maps the code's leading digits to a trade type
 * and a channel string. GetChannelName turns that channel string into a display name, and
 * SupportsClose decides from the trade type whether a close request may be sent.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// 汇付聚合支付 - HFPS-JAVA 2.0 常量（与官方 SDK HuiFuPayConst 对齐）
    /// 生产网关：https://api.huifu.com（无 use1 前缀）
    /// </summary>
    public static class HuifuPayConst
    {
        public const string ProductionGateway = "https://api.huifu.com";

        /// <summary>统一支付下单</summary>
        public const string PathCreate = "/v4/trade/payment/create";

        /// <summary>查询被扫交易</summary>
        public const string PathQuery = "/v4/trade/payment/scanpay/query";

        /// <summary>关单</summary>
        public const string PathClose = "/v2/trade/payment/scanpay/close";

        /// <summary>退款</summary>
        public const string PathRefund = "/v4/trade/payment/scanpay/refund";

        /// <summary>退款查询</summary>
        public const string PathRefundQuery = "/v4/trade/payment/scanpay/refundquery";

        /// <summary>下载对账单获取下载链接</summary>
        public const string PathFilequery = "/v2/trade/check/filequery";

        public const string BillTypeTrade = "TRADE_BILL";
        public const string BillTypeSettle = "SETTLE_BILL";
        public const string BillTypeWithdrawal = "WITHDRAWAL_BILL";

        /// <summary>微信被扫</summary>
        public const string TradeTypeWechatMicropay = "T_MICROPAY";
        /// <summary>支付宝被扫</summary>
        public const string TradeTypeAlipayMicropay = "A_MICROPAY";
        /// <summary>云闪付被扫</summary>
        public const string TradeTypeUnionpayMicropay = "U_MICROPAY";
        /// <summary>支付宝扫码下单</summary>
        public const string TradeTypeAlipayNative = "A_NATIVE";

        public const string ChannelWechat = "wechat";
        public const string ChannelAlipay = "alipay";
        public const string ChannelUnionpay = "unionpay";

        /// <summary>I-受理中 P-处理中 F-失败 S-成功</summary>
        public const string StatInit = "I";
        public const string StatProcessing = "P";
        public const string StatSuccess = "S";
        public const string StatFail = "F";

        public const string RespAccepted = "00000000";
        public const string RespProcessing = "00000100";

        /// <summary>SDK 调用链版本</summary>
        public const string SkillSourcePayment = "hfps/1.3.3";
        /// <summary>沙箱 SDK 标识</summary>
        public const string SkillSourceSandbox = "hfps/1.3.1;sandbox/1.0.1";

        /// <summary>
        /// Classifies the payer's scanned code by its first two digits after trimming whitespace.
        /// Both out values are cleared first, so they are defined on every false return. For
        /// example, " 134567 " trims to "134567", matches prefix "13" and yields T_MICROPAY and
        /// wechat. "2812..." yields A_MICROPAY and alipay, and "6200..." yields U_MICROPAY and
        /// unionpay. "1600..." or null returns false with both outputs empty.
        /// </summary>
        public static bool TryResolveMicropayChannel(string authCode, out string tradeType, out string payChannel)
        {
            tradeType = string.Empty;
            payChannel = string.Empty;
            if (string.IsNullOrWhiteSpace(authCode))
            {
                return false;
            }

            var code = authCode.Trim();
            // The three prefix sets do not overlap, so the order of these checks does not change
            // the result.
            if (code.StartsWith("10") || code.StartsWith("11") || code.StartsWith("12")
                || code.StartsWith("13") || code.StartsWith("14") || code.StartsWith("15"))
            {
                tradeType = TradeTypeWechatMicropay;
                payChannel = ChannelWechat;
                return true;
            }

            if (code.StartsWith("25") || code.StartsWith("26") || code.StartsWith("27")
                || code.StartsWith("28") || code.StartsWith("29") || code.StartsWith("30"))
            {
                tradeType = TradeTypeAlipayMicropay;
                payChannel = ChannelAlipay;
                return true;
            }

            if (code.StartsWith("62"))
            {
                tradeType = TradeTypeUnionpayMicropay;
                payChannel = ChannelUnionpay;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unknown values fall to the default label. This includes null and the empty channel left
        /// by a failed TryResolveMicropayChannel, because a switch on a null string matches no
        /// case.
        /// </summary>
        public static string GetChannelName(string payChannel)
        {
            switch (payChannel)
            {
                case ChannelWechat:
                    return "微信";
                case ChannelAlipay:
                    return "支付宝";
                case ChannelUnionpay:
                    return "云闪付";
                default:
                    return "聚合支付";
            }
        }

        /// <summary>交易类型是否支持关单</summary>
        public static bool SupportsClose(string tradeType)
        {
            // The comparison is exact and case-sensitive. U_MICROPAY, unknown values and null all
            // give false, so this method never treats the unionpay scanned trade as closable.
            return tradeType == TradeTypeWechatMicropay
                   || tradeType == TradeTypeAlipayMicropay
                   || tradeType == TradeTypeAlipayNative;
        }
    }
}
