using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// None of these strings has a default, so each is null until set. Password is carried in this
    /// object exactly as the caller gives it.
    /// </summary>
    public class GetUserAccountParam : BaseGetParam
    {
        /// <summary>
        /// 账户名称
        /// </summary>
        public string KeyWord { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 角色（为空不筛选）
        /// </summary>
        public Guid? RoleId { get; set; }
        /// <summary>
        /// 启用状态（为空不筛选）
        /// </summary>
        public bool? State { get; set; }
    }
}
