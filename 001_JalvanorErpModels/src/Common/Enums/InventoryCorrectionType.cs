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
        All = 3,

        /// <summary>多选（同 Multi）</summary>
        Multiple = Multi,

        /// <summary>全部商品（同 All）</summary>
        Full = All,

        /// <summary>校正预览：按整包装为准（值 1，同 Single）</summary>
        InstallInitialByPacket = Single,

        /// <summary>校正预览：新增库存，对全部商品（值 3，同 All）</summary>
        NewBatchInventory = All
    }
}
