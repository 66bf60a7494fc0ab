namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 养护方式类型
    /// </summary>
    public enum MtStyle
    {
        /// <summary>
        /// 常规养护
        /// </summary>
        CommonMaintain=1,  

        /// <summary>
        /// 重点养护
        /// </summary>
        MajorMaintain=2,  

        /// <summary>
        /// 长期养护
        /// </summary>
        LongTimeMaintain=3  
    }
}
