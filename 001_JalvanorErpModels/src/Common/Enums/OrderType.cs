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
        TradeChenghuolv = CHL,
        /// <summary>要货登记单（同 QHDJ，单号前缀 QH）</summary>
        AdjustCost = QHDJ,

        /// <summary>销售单（同 XS）</summary>
        Sale = XS,
        /// <summary>销售出库（同 XS）</summary>
        SaleOut = XS,
        /// <summary>销售出库（同 XS）</summary>
        SalesOut = XS,
        /// <summary>追溯码：销售出库（同 XS）</summary>
        SA007 = XS,
        /// <summary>零售退货（同 TR）</summary>
        Refund = TR,
        /// <summary>销售退入，批次库存增加（同 TR）</summary>
        BuyReject = TR,
        /// <summary>采购入库（同 RK）</summary>
        BuyIn = RK,
        /// <summary>采购入库（同 RK）</summary>
        采购入库 = RK,
        /// <summary>追溯码：采购入库（同 RK）</summary>
        AtBuyin = RK,
        /// <summary>追溯码：采购入库回抓的下级码（同 RK，OrderType=3）</summary>
        DownloadChile = RK,
        /// <summary>追溯码：采购入库（同 RK）</summary>
        RTT013 = RK,
        /// <summary>采购退出，批次库存减少（同 TC）</summary>
        SaleReject = TC,
        /// <summary>追溯码：采购退出（同 TC）</summary>
        AtSalertn = TC,
        /// <summary>追溯码：采购退出（同 TC）</summary>
        RTT014 = TC,
        /// <summary>盘点单（同 PD）</summary>
        InventoryCert = PD,
        /// <summary>复盘子单（同 PD）</summary>
        InventoryAdd = PD,
        /// <summary>复盘子单（同 PD）</summary>
        InventoryAdjustment = PD,
        /// <summary>拆零单（同 CHL）</summary>
        ChaiLing = CHL,
        /// <summary>销毁出库单（同 XH）</summary>
        BadProductOut = XH,
        /// <summary>销毁出库单（同 XH）</summary>
        销毁 = XH,
        /// <summary>销毁出库单（同 XH）</summary>
        DOC_XH = XH,
        /// <summary>报损/报溢（损溢单，同 SY）</summary>
        BadProductReject = SY,
        /// <summary>报损/报溢（损溢单，同 SY）</summary>
        DOC_SY = SY,
        /// <summary>不按单据类型筛选（同 None = -1）</summary>
        NULL = None,

        /// <summary>
        /// 组装入库
        /// </summary>
        AssemblyIn = 22,
        /// <summary>
        /// 生产入库
        /// </summary>
        ProductIn = 23,
        /// <summary>
        /// 出库单（批次库存减少）
        /// </summary>
        Order = 24,
        /// <summary>
        /// 追溯码：其他入库
        /// </summary>
        OtherIN = 25,
        /// <summary>
        /// 追溯码：其他出库
        /// </summary>
        OtherOUT = 26,
        /// <summary>
        /// 追溯码：入库（BP011）
        /// </summary>
        BP011 = 27,
        /// <summary>
        /// 追溯码：出库（SA022）
        /// </summary>
        SA022 = 28,

        /// <summary>
        /// 拒收单
        /// </summary>
        PurchaseRefuse = 29,

        /// <summary>
        /// 销售/发货（单据类型名称页面各异，独立取值）
        /// </summary>
        Sales = 30,

        /// <summary>
        /// 换货（POS 退换货占用追溯码时判定；本系统尚无换货单据，独立取值）
        /// </summary>
        Exchange = 31,

        /// <summary>销售退货（同 TR）</summary>
        XT = TR,

        /// <summary>同 CG</summary>
        PurchaseOrder = CG,
        /// <summary>同 CG</summary>
        PO = CG,
        /// <summary>采购入库（同 RK）：移动端入库单的单号、追溯码与码统计用它</summary>
        Cg = RK,
        /// <summary>同 CG</summary>
        采购订单 = CG,
        /// <summary>同 CG</summary>
        采购单 = CG,
        /// <summary>同 SH</summary>
        PurchaseReceive = SH,
        /// <summary>同 SH</summary>
        PurchaseReceipt = SH,
        /// <summary>同 SH</summary>
        Receipt = SH,
        /// <summary>同 SH</summary>
        Receivingorder = SH,
        /// <summary>同 SH</summary>
        TakeoverOrder = SH,
        /// <summary>同 SH</summary>
        接管单 = SH,
        /// <summary>同 RK</summary>
        WarehouseEntry = RK,
        /// <summary>同 RK</summary>
        Intostore = RK,
        /// <summary>同 RK</summary>
        Instock = RK,
        /// <summary>同 RK</summary>
        InStock = RK,
        /// <summary>同 RK</summary>
        In_Purchase = RK,
        /// <summary>同 RK</summary>
        CostStockIn = RK,
        /// <summary>同 RK</summary>
        入库单 = RK,
        /// <summary>同 RK</summary>
        采购入库单 = RK,
        /// <summary>同 RK</summary>
        进货单 = RK,
        /// <summary>同 TC</summary>
        PurchaseReturn = TC,
        /// <summary>同 TC</summary>
        Purchasereturn = TC,
        /// <summary>同 TC</summary>
        Retreat = TC,
        /// <summary>同 TC</summary>
        Out_Purchase = TC,
        /// <summary>同 TC</summary>
        PurRtnout = TC,
        /// <summary>同 TC</summary>
        Rtnout = TC,
        /// <summary>同 TC</summary>
        Rtn = TC,
        /// <summary>同 TC</summary>
        采购退出 = TC,
        /// <summary>同 TC</summary>
        采购退货单 = TC,
        /// <summary>同 XS</summary>
        SalesOrder = XS,
        /// <summary>同 XS</summary>
        SaleOrder = XS,
        /// <summary>同 XS</summary>
        StockOut = XS,
        /// <summary>同 XS</summary>
        Out_Sales = XS,
        /// <summary>同 XS</summary>
        PosSale = XS,
        /// <summary>同 XS</summary>
        POS零售 = XS,
        /// <summary>同 XS</summary>
        零售订单 = XS,
        /// <summary>同 XS</summary>
        销售出库 = XS,
        /// <summary>同 TR</summary>
        SalesReturn = TR,
        /// <summary>同 TR</summary>
        SaleReturn = TR,
        /// <summary>同 TR</summary>
        ReturnIn = TR,
        /// <summary>同 TR</summary>
        RestockIn = TR,
        /// <summary>同 TR</summary>
        In_SalesReturn = TR,
        /// <summary>同 TR</summary>
        ReturnSaleOrder = TR,
        /// <summary>同 TR</summary>
        销售退回 = TR,
        /// <summary>同 PD</summary>
        InventoryCount = PD,
        /// <summary>同 PD</summary>
        Check = PD,
        /// <summary>同 XH</summary>
        ClearanceStock = XH,
        /// <summary>同 XH</summary>
        Destory = XH,
        /// <summary>同 XH</summary>
        Destroy = XH,
        /// <summary>同 XH</summary>
        Demageassembly = XH,
        /// <summary>同 XH</summary>
        Out_Destroy = XH,
        /// <summary>同 XH</summary>
        StockDestroy = XH,
        /// <summary>同 FH</summary>
        Dispatch = FH,
        /// <summary>同 FH</summary>
        Issue = FH,
        /// <summary>同 FH</summary>
        Sendorder = FH,
        /// <summary>同 FHTR</summary>
        DispatchBack = FHTR,
        /// <summary>同 FHTR</summary>
        IssueReturn = FHTR,
        /// <summary>同 FHTR</summary>
        Rejectedorder = FHTR,
        /// <summary>同 FHTR</summary>
        SalesSaleReturn = FHTR,
        /// <summary>同 TJD</summary>
        PriceAdjustment = TJD,
        /// <summary>同 TJD</summary>
        CostChange = TJD,
        /// <summary>同 TJD</summary>
        FlushRetailBalance = TJD,
        /// <summary>同 CHL</summary>
        DisassembleGoods = CHL,
        /// <summary>同 CHL</summary>
        Chailing = CHL,
        /// <summary>同 CHL</summary>
        Unpacking = CHL,
        /// <summary>同 CHL</summary>
        BreakageChange = CHL,
        /// <summary>同 CHL</summary>
        拆零 = CHL,
        /// <summary>同 SY</summary>
        CheckProfitAndLoss = SY,
        /// <summary>同 SY</summary>
        报损报溢单 = SY,
        /// <summary>同 DR</summary>
        ImportData = DR,
        /// <summary>同 DR</summary>
        Importmoncode = DR,
        /// <summary>同 YH</summary>
        养护单 = YH,
        /// <summary>同 PurchaseRefuse</summary>
        Refuse = PurchaseRefuse,
        /// <summary>同 TR</summary>
        批发订单 = TR,
        /// <summary>同 TR</summary>
        SALM = TR,
        /// <summary>同 TR</summary>
        ReturnProduct = TR,
        /// <summary>同 TC</summary>
        出库单 = TC,
        /// <summary>同 TC</summary>
        PURM = TC,
        /// <summary>同 TC</summary>
        GoodsReturn = TC,
        /// <summary>同 XH</summary>
        销后单 = XH,
        /// <summary>同 RK</summary>
        PUR = RK,
        /// <summary>同 RK</summary>
        PurchaseEntry = RK,
        /// <summary>同 XS</summary>
        SAL = XS,
        /// <summary>同 None</summary>
        NONE = None,
        /// <summary>同 PurchaseRefuse</summary>
        PurchaseReject = PurchaseRefuse,
        /// <summary>同 XJ</summary>
        RFQ = XJ,
        /// <summary>同 CHL</summary>
        ChaiLingFenBaZhuang = CHL,
        /// <summary>同 CG</summary>
        StoreInPurchaseOrder = CG,
        /// <summary>同 SH</summary>
        StoreInTakeoverOrder = SH,
        /// <summary>同 CX</summary>
        PromotionGoodsDiscount = CX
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
