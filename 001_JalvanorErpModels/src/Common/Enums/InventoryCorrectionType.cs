using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 盘点校正方式类型
    /// </summary>
    public enum InventoryCorrectionType
    {
        /// <summary>
        /// 单选
        /// </summary>
        [Description("单选校正")]
        Single=1,  

        /// <summary>
        /// 多选
        /// </summary>
        [Description("多选校正")]
        Multi = 2,

        /// <summary>
        /// 全选
        /// </summary>
        [Description("全部校正")]
        All = 3
    }
}
