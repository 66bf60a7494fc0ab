namespace Jalvanor.Erp.Models.Dtos.Payment
{
    /// <summary>
    /// 汇福扫码付退款结果
    /// </summary>
    public class HuifuRefundResultDto
    {
        /// <summary>
        /// 交易状态：S=交易成功，F=交易失败，P=交易处理中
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
        /// 订单退款金额
        /// </summary>
        public decimal OrdAmt { get; set; }

        /// <summary>
        /// 原交易实际退款金额
        /// </summary>
        public decimal ActualRefAmt { get; set; }

        /// <summary>
        /// 业务提示消息
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 透传层失败(网络 N / 解析 E / 系统 error_code 负数等),调试字段,
        /// PMS 不解释,仅展示/落日志
        /// </summary>
        public string TransportError { get; set; } = string.Empty;

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess => TransStat == "S";

        /// <summary>
        /// 是否处理中（P = 退款处理中，已下单给汇付但汇付尚未返回终态;
        /// 收银台应识别此状态并引导用户等异步通知/后续对账,而不是简单报"失败"）
        /// </summary>
        public bool IsProcessing => TransStat == "P";

        /// <summary>
        /// 是否失败
        /// </summary>
        public bool IsFailed => TransStat == "F";

        /// <summary>
        /// 是否状态未知（汇付返回了业务数据但 TransStat 不属于 P/S/F 已知集,需走人工/异步确认）
        /// </summary>
        public bool IsUnknown => !IsSuccess && !IsProcessing && !IsFailed;
    }
}
