namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 盘点类型
    /// </summary>
    public enum InventoryTypeEnum
    {
        /// <summary>全盘：有库存或从未盘点的批次</summary>
        ABC = 0,
        /// <summary>分类盘点</summary>
        SpecialCategory = 1,
        /// <summary>循环抽盘</summary>
        CyclingSample = 2,
        /// <summary>分区盘点</summary>
        LocationCov = 3
    }
}
