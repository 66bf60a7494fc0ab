using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 会员交易记录查询参数（调用 ViewMemberAllRecord 视图）
    /// </summary>
    public class MemberRecordListParam
    {
        /// <summary>
        /// 会员ID（可选，不传则查全部会员）
        /// </summary>
        public Guid? MemberId { get; set; }

        /// <summary>
        /// 搜索关键词（查询交易号、备注等）
        /// </summary>
        public string Keyword { get; set; } = "";

        /// <summary>
        /// 变动类型：0=全部，1=增加(累计/充值/赠送/消费撤回)，2=减少(使用/有效期扣减/删除会员)
        /// </summary>
        public int? ChangeType { get; set; }

        /// <summary>
        /// 交易时间开始
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 交易时间结束
        /// </summary>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; } = 1;

        /// <summary>
        /// 每页数量
        /// </summary>
        public int PageSize { get; set; } = 20;
    }
}
