using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Birthday bounds are non-nullable and default to DateTime.MinValue when unset.
    /// </summary>
    public class GetMemberParam : BaseGetParam
    {
        /// <summary>
        /// 关键词
        /// </summary>
        public string KeyWord { get; set; }

        /// <summary>
        /// 生日起始
        /// </summary>
        public DateTime BirthDayStart { get; set; }

        /// <summary>
        /// 生日结束
        /// </summary>
        public DateTime BirthDayEnd { get; set; }

        /// <summary>
        /// 会员等级
        /// </summary>
        public int? MemberLevel { get; set; }
    }
}
