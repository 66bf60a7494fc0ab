using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建会员积分记录参数模型
    /// </summary>
    public class CreateMemberIntegralRecordParam : BaseParam
    {
        /// <summary>
        /// 会员积分记录信息
        /// </summary>
        public MemberIntegralRecordDto Model { get; set; }
    }
}
