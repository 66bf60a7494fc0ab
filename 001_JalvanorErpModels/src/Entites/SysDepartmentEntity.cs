using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 系统部门实体
    /// <remarks>webapi项目SysDepartmentService</remarks>
    /// </summary>
    [Table(Name = "qwx_sys_department")]
    [Index("idx_department_tenant_id", "TenantId", false)]
    [Index("idx_department_parent_id", "ParentId", false)]
    [Index("idx_department_code", "DepartmentCode,TenantId", true)]

    public class SysDepartmentEntity : BaseEntity
    {
        /// <summary>
        /// 部门名称
        /// </summary>
        [Column(IsNullable = true, StringLength = 64)]
        [Required]
        [Description("部门名称")]
        public string DepartmentName { get; set; }

        /// <summary>
        /// 部门编码
        /// </summary>
        [Column(IsNullable = true, StringLength = 64)]
        [Required]
        [Description("部门编码")]
        public string DepartmentCode { get; set; }

        /// <summary>
        /// 上级部门ID，为null或0表示顶级部门
        /// </summary>
        [Column(IsNullable = true, StringLength = 36)]
        [Description("上级部门ID")]
        public string ParentId { get; set; }

        /// <summary>
        /// 部门负责人ID
        /// </summary>
        [Column(IsNullable = true, StringLength = 36)]
        [Description("部门负责人ID")]
        public string ManagerId { get; set; }

        /// <summary>
        /// 部门描述
        /// </summary>
        [Column(IsNullable = true, StringLength = 256)]
        [Description("部门描述")]
        public string Description { get; set; }

        /// <summary>
        /// 排序号，数值越小越靠前
        /// </summary>
        [Column(IsNullable = true)]
        [Description("排序号")]
        public int SortOrder { get; set; }
    }
}
