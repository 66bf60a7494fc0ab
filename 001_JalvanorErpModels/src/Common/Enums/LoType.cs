namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 损溢类型
    /// </summary>
    public enum LoType
    {
        /// <summary>
        /// 损
        /// </summary>
        Breakage = 0,

        /// <summary>
        /// 益
        /// </summary>
        Overflow = 1
    }
}
