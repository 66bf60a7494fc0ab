namespace Jalvanor.Erp.Models.Dtos.Payment
{
    /// <summary>
    /// 汇福支付（扫码付下单）结果
    /// </summary>
    public class HuifuPayResultDto
    {
        /// <summary>
        /// 交易状态：S=交易成功，F=交易失败，P=交易处理中，I=交易可疑
        /// </summary>
        public string TransStat { get; set; } = string.Empty;

        /// <summary>
        /// 应答码，00000000 表示成功
        /// </summary>
        public string RespCode { get; set; } = string.Empty;

        /// <summary>
        /// 应答信息
        /// </summary>
        public string RespDesc { get; set; } = string.Empty;

        /// <summary>
        /// 银联/三代返回的应答信息
        /// </summary>
        public string BankMessage { get; set; } = string.Empty;

        /// <summary>
        /// 我方代理公司发送机构请求流水号
        /// </summary>
        public string ReqSeqId { get; set; } = string.Empty;

        /// <summary>
        /// 我方代理公司发送机构请求日期（yyyyMMdd）
        /// </summary>
        public string ReqDate { get; set; } = string.Empty;

        /// <summary>
        /// 汇付全局流水号
        /// </summary>
        public string HfSeqId { get; set; } = string.Empty;

        /// <summary>
        /// 交易金额
        /// </summary>
        public decimal TransAmt { get; set; }

        /// <summary>
        /// 结算金额
        /// </summary>
        public decimal SettlementAmt { get; set; }

        /// <summary>
        /// 手续费
        /// </summary>
        public decimal FeeAmount { get; set; }

        /// <summary>
        /// 我方代理公司发送机构交易订单号
        /// </summary>
        public string OutTransId { get; set; } = string.Empty;

        /// <summary>
        /// 商户交易凭证号
        /// </summary>
        public string PartyOrderId { get; set; } = string.Empty;

        /// <summary>
        /// 交易类型：1=支付宝，2=微信，3=云闪付
        /// </summary>
        public string TradeType { get; set; } = string.Empty;

        /// <summary>
        /// 支付渠道：1=微信，2=支付宝，3=云闪付
        /// </summary>
        public string PayChannel { get; set; } = string.Empty;

        /// <summary>
        /// 交易完成时间
        /// </summary>
        public string EndTime { get; set; } = string.Empty;

        /// <summary>
        /// 二维码内容（扫码付款时返回）
        /// </summary>
        public string QrCode { get; set; } = string.Empty;

        /// <summary>
        /// 业务提示消息（来自 BusinessException,前端 toast 用此字段;
        /// 系统异常路径下空,本字段作为前端用于"网络超时"/"对账错误"等系统故障的提示文案）
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 透传层失败(网络 N / 解析 E / 系统 error_code 负数等),调试字段
        /// PMS 不解释,仅展示/落日志;和 IsUnknown 状态组合走对账:
        /// 空 = 调用到达接口层,接口回复见 IsSuccess/IsFailed/IsProcessing/IsUnknown
        /// 非空 = 请求链路本身没到(网络/解析/系统),状态被强制为 I,前端统一 toast 提示重试或改用其它支付
        /// </summary>
        public string TransportError { get; set; } = string.Empty;

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess => TransStat == "S";

        /// <summary>
        /// 是否处理中
        /// </summary>
        public bool IsProcessing => TransStat == "P" || TransStat == "I";

        /// <summary>
        /// 是否失败
        /// </summary>
        public bool IsFailed => TransStat == "F";

        /// <summary>
        /// 是否状态未知（汇付返回了业务数据但 TransStat 不属于 S/P/I/F 已知值,需走对账;
        /// 链路层失败属另一类问题,看 TransportError 字段,前端应先判 TransportError 再判 IsUnknown）
        /// </summary>
        public bool IsUnknown => !IsSuccess && !IsProcessing && !IsFailed;
    }
}
