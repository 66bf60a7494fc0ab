using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 数据字典 Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class DatalibDto : BaseDto
    {
        /// <summary>
        /// 数据类型
        /// </summary>
        [Description("数据类型")]
        public string DataType { get; set; }

        /// <summary>
        /// 配置名
        /// </summary>
        [Description("配置名")]
        public string DataTypeName { get; set; } = string.Empty;

        /// <summary>
        /// 配置值
        /// </summary>
        [Description("配置值")]
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// 字典编码
        /// </summary>
        [Description("字典编码")]
        public string Code { get; set; }

        /// <summary>
        /// 用户是否可修改
        /// </summary>
        [Description("用户是否可修改")]
        public bool AllowEdit { get; set; } = true;

        /// <summary>
        /// 用户是否可删除
        /// </summary>
        [Description("用户是否可删除")]
        public bool AllowDelete { get; set; } = true;

        /// <summary>
        /// 配置关联的款台
        /// </summary>
        [Description("配置关联的款台Id")]
        public string PosId { get; set; } = string.Empty;

        /// <summary>
        /// 说明
        /// </summary>
        [Description("说明")]
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// 上一级数据Id
        /// </summary>
        [Description("上一级数据Id")]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        [Description("顺序号")]
        public int IndexNo { get; set; } = 0;

        /// <summary>
        /// 是否默认
        /// </summary>
        [Description("是否默认")]
        public bool IsDefault { get; set; } = false;
    }
}
