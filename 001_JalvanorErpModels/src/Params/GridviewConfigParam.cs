using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 获取 DataGridView 列配置参数
    /// </summary>
    public class GetGridviewConfigParam : ITenant
    {
        /// <summary>
        /// 租户ID（免费版传空）
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// 表格名称：Store_Manage_Menu / Sys_User_Menu
        /// </summary>
        public string DgvName { get; set; }
    }

    /// <summary>
    /// 更新 DataGridView 列配置参数
    /// </summary>
    public class UpdateGridviewConfigParam : ITenant
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// 表格名称
        /// </summary>
        public string DgvName { get; set; }

        /// <summary>
        /// 列配置列表
        /// </summary>
        public List<CustomMisSysGridviewConfig> Configs { get; set; }
    }
}
