/*
 * Data shapes for the mobile member endpoints: the member profile, a recharge request and its
 * result, balance and points history with per-kind counts, the points plan list with status
 * counts, and a manual points adjustment. Every string starts empty and every list as a new
 * instance, so a JSON property missing from the body deserializes to that default rather than
 * null. The nullable dates and the nullable gift amount are the only members that can carry null.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 移动端会员信息
    /// </summary>
    public class MobileMemberDto
    {
        public string Id { get; set; } = "";
        public string MemberCode { get; set; } = "";
        public string MemberName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string CardNo { get; set; } = "";
        public decimal Balance { get; set; }
        /// <summary>
        /// Current and total points are separate values and nothing here ties CurrIntegral to
        /// TotalIntegral, so whoever fills the DTO sets both.
        /// </summary>
        public decimal CurrIntegral { get; set; }
        public decimal TotalIntegral { get; set; }
        public int MemberLevel { get; set; }
        public decimal TotalConsumeAmt { get; set; }
        /// <summary>
        /// Nullable, so an absent time serializes as null instead of DateTime's minimum value.
        /// </summary>
        public DateTime? LastBuyTime { get; set; }
        public DateTime? LastRechargeTime { get; set; }
    }

    /// <summary>
    /// 会员充值请求（赠送金额可空）
    /// </summary>
    public class MobileRechargeRequest
    {
        public decimal Amount { get; set; }
        public decimal? GiftAmount { get; set; }
        public string PayMethod { get; set; } = "";
        public string Remark { get; set; } = "";
    }

    /// <summary>
    /// 会员充值结果
    /// </summary>
    public class MobileRechargeResult
    {
        public string MemberId { get; set; } = "";
        /// <summary>
        /// Both ends of the balance change travel in the result, so a client can show before and
        /// after without reading the member again.
        /// </summary>
        public decimal BalanceBefore { get; set; }
        public decimal BalanceAfter { get; set; }
        public decimal Amount { get; set; }
        public string PayMethod { get; set; } = "";
    }

    /// <summary>
    /// 会员变动历史的一条（Kind = balance | integral）
    /// </summary>
    public class MobileMemberHistoryItemDto
    {
        public string Id { get; set; } = "";
        public string Kind { get; set; } = "";
        /// <summary>
        /// KindLabel, TypeText, ChangeText and AfterText are display strings sent next to the raw
        /// Kind, ChangeValue and AfterValue; the class does not derive one from the other.
        /// </summary>
        public string KindLabel { get; set; } = "";
        public string TypeText { get; set; } = "";
        public string RecordType { get; set; } = "";
        public decimal ChangeValue { get; set; }
        public string ChangeText { get; set; } = "";
        public decimal PreValue { get; set; }
        public decimal AfterValue { get; set; }
        public string AfterText { get; set; } = "";
        public DateTime? TradeTime { get; set; }
        public string Remark { get; set; } = "";
        public string OperatorName { get; set; } = "";
        public string OrderNo { get; set; } = "";
    }

    /// <summary>
    /// 会员变动历史结果
    /// </summary>
    public class MobileMemberHistoryResultDto
    {
        public List<MobileMemberHistoryItemDto> Items { get; set; } = new();
        /// <summary>
        /// The three counts are set independently of Items; nothing in the class keeps TotalCount
        /// equal to Items.Count or to BalanceCount plus IntegralCount.
        /// </summary>
        public int TotalCount { get; set; }
        public int BalanceCount { get; set; }
        public int IntegralCount { get; set; }
    }

    /// <summary>
    /// 积分方案（只读列表项）
    /// </summary>
    public class MobilePointsPlanItemDto
    {
        public string Id { get; set; } = "";
        public string PlanName { get; set; } = "";
        public string Content { get; set; } = "";
        /// <summary>
        /// IntegralQty is a float, unlike the decimal point fields of the member DTO;
        /// IntegralQtyText carries its display form.
        /// </summary>
        public float IntegralQty { get; set; }
        public string IntegralQtyText { get; set; } = "";
        public int PrizeMode { get; set; }
        public string PrizeModeText { get; set; } = "";
        public string PrizeDetail { get; set; } = "";
        public DateTime? PrizeStartTime { get; set; }
        public DateTime? PrizeEndTime { get; set; }
        public string DateRangeText { get; set; } = "";
        public bool IsLongTerm { get; set; }
        public string StatusText { get; set; } = "";
        public string StatusColor { get; set; } = "";
        public string StatusBg { get; set; } = "";
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// 积分方案列表结果（含各状态计数）
    /// </summary>
    public class MobilePointsPlanListResultDto
    {
        public List<MobilePointsPlanItemDto> Items { get; set; } = new();
        public int TotalCount { get; set; }
        public int ActiveCount { get; set; }
        public int UpcomingCount { get; set; }
        public int EndedCount { get; set; }
    }

    /// <summary>
    /// 手动调整积分请求（Delta 正为增加、负为扣减）
    /// </summary>
    public class MobileAdjustPointsRequest
    {
        public decimal Delta { get; set; }
        public string Reason { get; set; } = "";
    }
}
