using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 部门 DTO
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SysDepartmentDto : BaseDto
    {
        /// <summary>部门名称</summary>
        [Description("部门名称")]
        public string DepartmentName { get; set; }

        /// <summary>部门编码</summary>
        [Description("部门编码")]
        public string DepartmentCode { get; set; }

        /// <summary>上级部门ID</summary>
        [Description("上级部门ID")]
        public string ParentId { get; set; }

        /// <summary>部门负责人ID</summary>
        [Description("部门负责人ID")]
        public string ManagerId { get; set; }

        /// <summary>部门描述</summary>
        [Description("部门描述")]
        public string Description { get; set; }

        /// <summary>排序号</summary>
        [Description("排序号")]
        public int SortOrder { get; set; }

        /// <summary>上级部门名称 — 冗余，查询时填充</summary>
        [Description("上级部门名称")]
        public string ParentName { get; set; }

        /// <summary>部门负责人姓名 — 冗余，查询时填充</summary>
        [Description("部门负责人姓名")]
        public string ManagerName { get; set; }

        /// <summary>该部门下的用户数量 — 查询时计算</summary>
        [Description("用户数量")]
        public int UserCount { get; set; }

        /// <summary>子部门数量 — 查询时计算</summary>
        [Description("子部门数量")]
        public int ChildCount { get; set; }
    }
}
