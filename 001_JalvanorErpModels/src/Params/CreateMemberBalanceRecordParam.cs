using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建会员储值记录参数模型
    /// </summary>
    public class CreateMemberBalanceRecordParam : BaseParam
    {
        /// <summary>
        /// 会员储值记录信息
        /// </summary>
        public MemberBalanceRecordDto Model { get; set; }
    }
}
