/*
 * Maps the three payment tables: a per-merchant configuration row with channel identifiers, key
 * material, gateway and callback addresses; one row per payment request; and one row per refund
 * request. Payments and refunds share the same request serial, request date, merchant number and
 * one-letter status columns. Each refund points back at its payment through OrgReqSeqId,
 * OrgReqDate and OrgHfSeqId. Both flow tables carry a unique index on tenant plus ReqSeqId, so the
 * database rejects a second row that reuses a serial within one tenant.
 */
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    // ── 商户配置（分账 / 进件拿到的一整套配置）─────────────────────────────
    [Table(Name = "ralnelia_pay_merchant_config")]
    public class PayMerchantConfigEntity : BaseEntity
    {
        /// <summary>
        /// Stored as tinyint(1); a new row starts disabled because a bool defaults to false, while
        /// the string columns default to empty.
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        [Description("是否启用")]
        public bool Enabled { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("系统号")]
        public string SysId { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("产品号")]
        public string ProductId { get; set; } = string.Empty;

        /// <summary>汇付商户号（支付通道商户号）</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("商户号")]
        public string HuifuId { get; set; } = string.Empty;

        /// <summary>商户RSA私钥（PKCS#8 PEM），AES加密存储</summary>
        [Column(DbType = "varchar(4096)", IsNullable = true)]
        [Description("商户私钥(密文)")]
        public string PrivateKey { get; set; } = string.Empty;

        /// <summary>汇付RSA公钥（X509 PEM，验签用）</summary>
        [Column(DbType = "varchar(2048)", IsNullable = true)]
        [Description("汇付公钥")]
        public string HuifuPublicKey { get; set; } = string.Empty;

        /// <summary>汇付发给商户的交易公钥（加密 AesKey 用）</summary>
        [Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("本店交易公钥")]
        public string MerchPublicKey { get; set; } = string.Empty;

        /// <summary>
        /// Kept on each configuration row, so every merchant configuration can name its own gateway
        /// address.
        /// </summary>
        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("网关地址")]
        public string GatewayUrl { get; set; } = string.Empty;

        /// <summary>本服务对外暴露的异步通知地址（回调 URL）</summary>
        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("异步通知地址")]
        public string NotifyUrl { get; set; } = string.Empty;

        [Column(DbType = "varchar(255)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
    }

    // ── 支付交易流水 ─────────────────────────────────────────────────────
    [Table(Name = "ralnelia_pay_transaction")]
    [Index("uk_pay_tx_seq", "TenantId,ReqSeqId", true)]
    [Index("idx_pay_tx_order", "TenantId,OrderNo", false)]
    public class PayTransactionEntity : BaseEntity
    {
        /// <summary>销售单号</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("销售单号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>请求流水号（幂等键，商户侧唯一）</summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("请求流水号")]
        public string ReqSeqId { get; set; } = string.Empty;

        /// <summary>
        /// Eight-character date text rather than a datetime column; PayRefundEntity.OrgReqDate has
        /// the same width, so this value fits there unchanged.
        /// </summary>
        [Column(DbType = "varchar(8)", IsNullable = true)]
        [Description("请求日期")]
        public string ReqDate { get; set; } = string.Empty;

        /// <summary>
        /// Same 32-character width as HuifuId in the merchant configuration, so a configured
        /// merchant number fits here as is.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("商户号")]
        public string HuifuId { get; set; } = string.Empty;

        /// <summary>
        /// 交易类型：T_MICROPAYMENT(被扫/聚合) / T_JSAPI(JSAPI) /
        /// T_NATIVE(Native/扫码) / T_H5(H5) / T_APP(APP) / T_SCANCODE(主扫码)
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("交易类型")]
        public string TradeType { get; set; } = string.Empty;

        /// <summary>支付渠道：WECHAT / ALIPAY / CUPPAY / CASH 等</summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("支付渠道")]
        public string PayChannel { get; set; } = string.Empty;

        /// <summary>
        /// All money columns here use decimal(26,4): four decimal places and up to 22 integer
        /// digits, so 12.5 is stored as 12.5000.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("交易金额")]
        public decimal TransAmt { get; set; }

        /// <summary>
        /// A separate column from TransAmt; no relation between it, TransAmt and FeeAmount is
        /// enforced by this mapping.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("结算金额")]
        public decimal SettlementAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("手续费")]
        public decimal FeeAmount { get; set; }

        /// <summary>已退款金额（仅支付通道侧退款才写入）</summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("已退款金额")]
        public decimal RefundedAmt { get; set; }

        /// <summary>交易状态：I=处理中/P=成功/F=失败/C=取消/R=已退款/S=被扫付款码(待支付)</summary>
        [Column(DbType = "varchar(1)", IsNullable = true)]
        [Description("交易状态")]
        public string TransStat { get; set; } = string.Empty;

        /// <summary>汇付全局流水号</summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("汇付全局流水号")]
        public string HfSeqId { get; set; } = string.Empty;

        /// <summary>渠道交易单号（微信 transaction_id / 银联 queryId 等）</summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("渠道交易单号")]
        public string OutTransId { get; set; } = string.Empty;

        /// <summary>渠道商户单号（微信 out_trade_no 等）</summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("渠道商户单号")]
        public string PartyOrderId { get; set; } = string.Empty;

        /// <summary>
        /// Response code text of at most 16 characters; the longer text goes in RespDesc, up to
        /// 512.
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("响应码")]
        public string RespCode { get; set; } = string.Empty;

        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("响应信息")]
        public string RespDesc { get; set; } = string.Empty;

        /// <summary>人工确认标记：渠道掉单时人工确认成功</summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        [Description("人工确认")]
        public bool IsManualConfirm { get; set; }

        /// <summary>
        /// Nullable, so a row can hold no query time at all, which a plain DateTime could not
        /// express.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("最后查询时间")]
        public DateTime? LastQueryTime { get; set; }

        [Column(DbType = "varchar(255)", IsNullable = true)]
        [Description("通道返回描述")]
        public string BankMessage { get; set; } = string.Empty;

        /// <summary>
        /// Completion time kept as 14-character text rather than a datetime, so sorting or
        /// comparing it is textual.
        /// </summary>
        [Column(DbType = "varchar(14)", IsNullable = true)]
        [Description("支付完成时间")]
        public string EndTime { get; set; } = string.Empty;

        /// <summary>
        /// Up to 32 characters; PosTerminalEntity.PosId is at most three, so any counter number
        /// fits.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("款台号")]
        public string PosCode { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("收银员")]
        public string CashierId { get; set; } = string.Empty;
    }

    // ── 支付退款流水 ─────────────────────────────────────────────────────
    [Table(Name = "ralnelia_pay_refund")]
    [Index("uk_pay_refund_seq", "TenantId,ReqSeqId", true)]
    [Index("idx_pay_refund_org", "TenantId,OrgReqSeqId", false)]
    public class PayRefundEntity : BaseEntity
    {
        /// <summary>退货单号</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("退货单号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>原销售单号</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("原销售单号")]
        public string OrgOrderNo { get; set; } = string.Empty;

        /// <summary>退款请求流水号（幂等键，商户侧唯一）</summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("退款请求流水号")]
        public string ReqSeqId { get; set; } = string.Empty;

        /// <summary>
        /// Date of the refund request itself; the original payment's date is kept apart in
        /// OrgReqDate.
        /// </summary>
        [Column(DbType = "varchar(8)", IsNullable = true)]
        [Description("退款请求日期")]
        public string ReqDate { get; set; } = string.Empty;

        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("商户号")]
        public string HuifuId { get; set; } = string.Empty;

        /// <summary>
        /// Requested amount; ActualRefAmt is its own column, so a row can record a different amount
        /// actually returned.
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("申请退款金额")]
        public decimal OrdAmt { get; set; }

        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("实际退款金额")]
        public decimal ActualRefAmt { get; set; }

        /// <summary>
        /// Same 128-character width as PayTransactionEntity.ReqSeqId; the non-unique tenant plus
        /// OrgReqSeqId index lets several refunds reference one payment and makes finding them by
        /// that serial an indexed lookup.
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("原交易请求流水号")]
        public string OrgReqSeqId { get; set; } = string.Empty;

        [Column(DbType = "varchar(8)", IsNullable = true)]
        [Description("原交易请求日期")]
        public string OrgReqDate { get; set; } = string.Empty;

        /// <summary>
        /// Same width as PayTransactionEntity.HfSeqId, so the original payment's global serial fits
        /// unchanged.
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("原交易全局流水号")]
        public string OrgHfSeqId { get; set; } = string.Empty;

        /// <summary>退款状态：I处理中 / P成功 / F失败</summary>
        [Column(DbType = "varchar(1)", IsNullable = true)]
        [Description("退款状态")]
        public string TransStat { get; set; } = string.Empty;

        /// <summary>退款全局流水号</summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("退款全局流水号")]
        public string HfSeqId { get; set; } = string.Empty;

        /// <summary>
        /// The response columns mirror those of PayTransactionEntity with the same widths.
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("响应码")]
        public string RespCode { get; set; } = string.Empty;

        [Column(DbType = "varchar(512)", IsNullable = true)]
        [Description("响应信息")]
        public string RespDesc { get; set; } = string.Empty;

        [Column(DbType = "varchar(255)", IsNullable = true)]
        [Description("通道返回描述")]
        public string BankMessage { get; set; } = string.Empty;

        /// <summary>
        /// Cashier for the refund, with the same width as the payment's CashierId.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("收银员")]
        public string CashierId { get; set; } = string.Empty;
    }
}
