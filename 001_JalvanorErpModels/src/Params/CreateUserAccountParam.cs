using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建用户账号参数模型
    /// </summary>
    public class CreateUserAccountParam : BaseParam
    {
        /// <summary>
        /// 用户账号信息
        /// </summary>
        public UserAccountDto UserAccount { get; set; }
    }
}
