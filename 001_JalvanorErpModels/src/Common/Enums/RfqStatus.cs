namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 询价单状态（按整数存储）
    /// </summary>
    public enum RfqStatus
    {
        /// <summary>草稿</summary>
        Draft = 0,
        /// <summary>已发出</summary>
        Issued = 1,
        /// <summary>报价中</summary>
        Quoting = 2,
        /// <summary>报价中</summary>
        Collecting = Quoting,
        /// <summary>已选定供货商</summary>
        Selected = 3,
        /// <summary>已生成PO</summary>
        Converted = 4,
        /// <summary>已生成PO</summary>
        Generated = Converted,
        /// <summary>已取消</summary>
        Cancelled = 5
    }
}
