using Jalvanor.Erp.Models.Params.Common;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Params
{
    #region 部门管理参数
    /// <summary>
    /// 获取部门列表参数
    /// </summary>
    public class GetSysDepartmentParam : BaseGetParam
    {
        /// <summary>
        /// 部门名称
        /// </summary>
        [Description("部门名称")]
        public string? DepartmentName { get; set; }

        /// <summary>
        /// 部门编码
        /// </summary>
        [Description("部门编码")]
        public string? DepartmentCode { get; set; }

        /// <summary>
        /// 上级部门ID
        /// </summary>
        [Description("上级部门ID")]
        public string? ParentId { get; set; }

        /// <summary>
        /// 部门负责人ID
        /// </summary>
        [Description("部门负责人ID")]
        public string? ManagerId { get; set; }
    }
    #endregion
}
