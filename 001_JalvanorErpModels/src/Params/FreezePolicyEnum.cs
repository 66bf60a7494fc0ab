namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点冻结策略
    /// </summary>
    public enum FreezePolicyEnum
    {
        /// <summary>不冻结（动态盘点）</summary>
        None = 0,
        /// <summary>分类冻结：仅冻结 CategoryFilter 指定分类</summary>
        CategoryScope = 1,
        /// <summary>分类冻结（同 CategoryScope）</summary>
        ByCategory = CategoryScope,
        /// <summary>整店冻结</summary>
        WholeStore = 2
    }
}
