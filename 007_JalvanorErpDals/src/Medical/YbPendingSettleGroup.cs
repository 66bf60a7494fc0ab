namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// YbBillLog 按 clr_type 分组的待结算聚合行（中心节点未走对账链路）。
    /// 用于对账发送阶段把"已自费登记上传成功但未 serviceclrtype"的单据暴露成待结算项。
    /// </summary>
    public class YbPendingSettleGroup
    {
        /// <summary>本次待结算对账序列号（聚合键）</summary>
        public string ClrType { get; set; } = "";

        /// <summary>计数（笔数）</summary>
        public int Psntime { get; set; }

        /// <summary>医疗费总额</summary>
        public decimal MedfeeSumamt { get; set; }

        /// <summary>统筹基金支付合计</summary>
        public decimal FundAppySum { get; set; }

        /// <summary>个人账户支付金额</summary>
        public decimal AcctPay { get; set; }

        /// <summary>实际支付（现金部分）</summary>
        public decimal CashPayamt { get; set; }
    }
}
