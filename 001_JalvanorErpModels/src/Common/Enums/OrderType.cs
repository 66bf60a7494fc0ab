namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 单据类型
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// 所有类型
        /// </summary>
        All = 0,
        /// <summary>
        /// 配置类型
        /// </summary>
        None = -1,
        /// <summary>
        /// 采购订单
        /// </summary>
        CG= 1,
        /// <summary>
        /// 采购验收单
        /// </summary>
        SH = 2,
        /// <summary>
        /// 采购入库单
        /// </summary>
        RK = 3,
        /// <summary>
        /// 采购退出单
        /// </summary>
        TC = 4,
        /// <summary>
        /// 销售单
        /// </summary>
        XS = 5,
        /// <summary>
        /// 销售退入单
        /// </summary>
        TR = 6,
        /// <summary>
        /// 盘点单
        /// </summary>
        PD = 7,
        /// <summary>
        /// 销毁出库单
        /// </summary>
        XH = 8,
        /// <summary>
        /// 发货单
        /// </summary>
        FH = 9,
        /// <summary>
        /// 发货退入单
        /// </summary>
        FHTR = 10,
        /// <summary>
        /// 促销单
        /// </summary>
        CX = 12,
        /// <summary>
        /// 中药养护单
        /// </summary>
        YH = 13,
        /// <summary>
        /// 交班单
        /// </summary>
        JS = 14,
        /// <summary>
        /// 要货登记单
        /// </summary>
        QHDJ = 15,
        /// <summary>
        /// 首营品种登记单
        /// </summary>
        SYSP = 16,
        /// <summary>
        /// 首营企业登记单
        /// </summary>
        SYQY = 17,
        /// <summary>
        /// 调价单
        /// </summary>
        TJD = 18,
        /// <summary>
        /// 拆零单
        /// </summary>
        CHL = 19,
        /// <summary>
        /// 询价单
        /// </summary>
        XJ = 11



    ,
        /// <summary>
        /// SY and DR follow XJ = 11. Values must stay unique, and 11 is already taken, so new
        /// entries start above 21.
        /// </summary>
        SY = 20,
    DR = 21,

        /// <summary>采购订单（同 CG，单号前缀 CG）</summary>
        Purchase = CG,
        /// <summary>采购验收单（同 SH，单号前缀 SH）</summary>
        Takeover = SH,
        /// <summary>采购入库单（同 RK，单号前缀 RK）</summary>
        Buyin = RK,
        /// <summary>采购退出单（同 TC，单号前缀 TC）</summary>
        Allin = TC,
        /// <summary>销售单（同 XS，单号前缀 XS）</summary>
        Saleout = XS,
        /// <summary>销售退入单（同 TR，单号前缀 TR）</summary>
        Rtnin = TR,
        /// <summary>销毁出库单（同 XH，单号前缀 XH）</summary>
        Transfer = XH,
        /// <summary>发货单（同 FH，单号前缀 FH）</summary>
        Distout = FH,
        /// <summary>促销单（同 CX，单号前缀 CX）</summary>
        ST0013 = CX,
        /// <summary>中药养护单（同 YH，单号前缀 YH）</summary>
        ST0014 = YH,
        /// <summary>盘点单（同 PD，单号前缀 PD）</summary>
        Inventory = PD,
        /// <summary>调价单（同 TJD，单号前缀 TJD）</summary>
        TradeJiagonghetong = TJD,
        /// <summary>拆零单（同 CHL，单号前缀 CHL）</summary>
        TradeChenghuolv = CHL
    }

    /// <summary>
    /// OrderType 枚举值对应的中文单据名（写入 SYS_TraceRecordLog.OrderTypeName 等业务
    /// 日志字段）。
    /// 不要往这里塞接口码 / 编码字段语义，那属于另一个层级。
    /// </summary>
    public static class OrderTypeDescription
    {
        /// <summary>
        /// There is a name here for each code, plus LO, which has no OrderType member.
        /// </summary>
        public const string CG = "采购订货单";
        public const string SH = "采购验收单";
        public const string RK = "入库单";
        public const string TC = "采购退出单";
        public const string XS = "销售单";
        public const string TR = "销售退入单";
        public const string SY = "损溢单";
        public const string XH = "销毁出库单";
        /// <summary>
        /// LO has a name here but no OrderType value.
        /// </summary>
        public const string LO = "损益单";
        public const string FH = "发货单";
        public const string FHTR = "发货退入单";
        public const string CX = "促销单";
        public const string YH = "养护单";
        public const string PD = "盘点单";
        public const string QHDJ = "要货登记单";
        public const string SYSP = "首营品种登记单";
        public const string SYQY = "首营企业登记单";
        public const string TJD = "成本价调价单";
        public const string CHL = "拆零单";
        public const string XJ = "采购询价单";
        public const string DR = "数据导入单";
    }
}
