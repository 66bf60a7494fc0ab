namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 询价紧急程度
    /// </summary>
    public enum Urgency
    {
        /// <summary>低</summary>
        Low = 0,
        /// <summary>标准</summary>
        Normal = 1,
        /// <summary>标准</summary>
        Standard = Normal,
        /// <summary>紧急</summary>
        Urgent = 2
    }
}
