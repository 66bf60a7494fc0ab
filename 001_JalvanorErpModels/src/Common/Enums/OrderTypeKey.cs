namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 单号-规则键值
    /// 格式：{店号(3位)}{月份(2位)}{单据类型(2位)}{流水(4位)}
    /// 示例：11409130001
    /// </summary>
    public static class OrderTypeKey
    {
        // 采购类
        public const string CG = "CG"; // 采购订货单
        /// <summary>
        /// These keys feed the document number rules.
        /// </summary>
        public const string SH = "SH"; // 采购验收单
        public const string RK = "RK"; // 采购入库单
        public const string TC = "TC"; // 采购退出单

        // 销售类
        public const string XS = "XS"; // 销售单
        public const string TR = "TR"; // 销售退入单

        // 库存类
        public const string SY = "SY"; // 损溢单
        public const string XH = "XH"; // 销毁出库单
        public const string LO = "LO"; // 损益单

        // 发运类
        public const string FH = "FH"; // 发货单
        public const string FHTR = "FHTR"; // 发货退入单

        // 促销类
        public const string CX = "CX"; // 促销单

        // 养护类
        public const string YH = "YH"; // 养护单

        // 盘点类
        public const string PD = "PD"; // 盘点单

        // 系统类
        public const string QHDJ = "QH"; // 要货登记单
        /// <summary>
        /// QHDJ maps to the shorter key "QH". Every other key equals its constant name.
        /// </summary>
        public const string SYSP = "SYSP"; // 首营品种登记单
        public const string SYQY = "SYQY"; // 首营企业登记单
        public const string TJD = "TJD"; // 成本价调价单
        public const string CHL = "CHL"; // 拆零单
        public const string XJ = "XJ"; // 采购询价单
        /// <summary>
        /// BY has a key here but no OrderType value and no name in OrderTypeDescription.
        /// </summary>
        public const string BY = "BY"; // 报溢单
        public const string DR = "DR"; // 数据导入单
    }
}
