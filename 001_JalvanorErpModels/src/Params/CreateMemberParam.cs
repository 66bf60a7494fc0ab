using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建会员参数模型
    /// </summary>
    public class CreateMemberParam : BaseParam
    {
        /// <summary>
        /// 会员信息
        /// </summary>
        public MemberDto Member { get; set; }
    }
}
