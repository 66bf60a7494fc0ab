/*
 * Holds a fixed catalog of five print modules and builds sample order data for previews. Each
 * module defines a key, a default title, default signature slots, head fields, and detail columns
 * with alignment, default width and whether a total is printed at the foot. The list is built
 * once, when the class is first used, and every caller of Modules or Get receives the same
 * instances, so changing one changes it everywhere. BuildSample fills its row, column-total and
 * head-value dictionaries under the same keys the modules declare, which is how a preview finds a
 * value for each column and field.
 */
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos.Print;

namespace Jalvanor.Erp.Windows.Service.Services.Print;

/// <summary>
/// 单据模块目录 — 物流管理 5 类单据各自的表头字段 / 明细列 / 默认签名位。
///
/// <para>★ 字段名必须和导出时往填充字典里写的 key 一一对应,否则模板会替换不出数据。</para>
/// </summary>
public static class DocumentModuleCatalog
{
    /// <summary>
    /// Built once at type initialization; the list and its module objects are mutable and shared by
    /// all callers.
    /// </summary>
    public static readonly List<DocModuleDef> Modules = BuildModules();

    /// <summary>
    /// Exact, case-sensitive match on the key. It returns null for an unknown key, and the first
    /// match if two modules ever shared a key.
    /// </summary>
    public static DocModuleDef? Get(string moduleKey)
        => Modules.FirstOrDefault(m => m.ModuleKey == moduleKey);

    /// <summary>
    /// Each builder returns a new module object. The name column of every module has default width
    /// 0, which the resolver passes on unchanged as an auto-fit width.
    /// </summary>
    private static List<DocModuleDef> BuildModules() => new()
    {
        BuildPurchase(),
        BuildTakeover(),
        BuildBuyin(),
        BuildRtnout(),
        BuildReject(),
    };

    // ------------------------------------------------------------------
    // 采购订单
    // ------------------------------------------------------------------
    private static DocModuleDef BuildPurchase() => new()
    {
        ModuleKey = ConstDefinition.PrintTemplateModulePurchase,
        DefaultTitle = "采购订单",
        DefaultSignSlots = new() { "制单人", "审核人", "供货商确认", "日期" },
        HeadFields = new()
        {
            new("OrderNo", "采购单号"),
            new("OrderTime", "采购日期"),
            new("SupplierName", "供货商"),
            new("PurchaserName", "采购人"),
            new("TotalAmt", "合计金额", DefaultShow: false),
            new("Remark", "备注", DefaultShow: false),
        },
        Columns = new()
        {
            new("GoodName", "商品名称", "left", 0, DefaultShow: true),
            new("Spec", "规格", "center", 96),
            new("Unit", "单位", "center", 40),
            new("Factory", "生产厂家", "left", 120),
            new("Aprvno", "批准文号", "left", 110, DefaultShow: false),
            new("Quantity", "数量", "center", 52, TotalAtFoot: true),
            new("Price", "单价", "right", 62),
            new("Amount", "金额", "right", 76, TotalAtFoot: true),
        },
    };

    // ------------------------------------------------------------------
    // 收货验收单
    // ------------------------------------------------------------------
    private static DocModuleDef BuildTakeover() => new()
    {
        ModuleKey = ConstDefinition.PrintTemplateModuleTakeover,
        DefaultTitle = "收货验收单",
        DefaultSignSlots = new() { "收货员", "验收员", "采购员", "日期" },
        HeadFields = new()
        {
            new("OrderNo", "收货单号"),
            new("DaoHuoTime", "到货日期"),
            new("SupplierName", "供货商"),
            new("PurchaseOrderNo", "订货单号"),
            new("PurchaserName", "采购员"),
            new("TakeoverName", "收货员"),
            new("SuiHuoTongXingNo", "随货同行单号", DefaultShow: false),
            new("Remark", "备注", DefaultShow: false),
        },
        Columns = new()
        {
            new("GoodName", "商品名称", "left", 0, DefaultShow: true),
            new("Spec", "规格", "center", 96),
            new("Unit", "单位", "center", 40),
            new("Factory", "生产厂家", "left", 120, DefaultShow: false),
            new("BatchNo", "批号", "center", 80, DefaultShow: false),
            new("Quantity", "到货数量", "center", 60, TotalAtFoot: true),
            new("Price", "单价", "right", 62),
            new("Amount", "金额", "right", 76, TotalAtFoot: true),
        },
    };

    // ------------------------------------------------------------------
    // 入库单
    // ------------------------------------------------------------------
    private static DocModuleDef BuildBuyin() => new()
    {
        ModuleKey = ConstDefinition.PrintTemplateModuleBuyin,
        DefaultTitle = "入库单",
        DefaultSignSlots = new() { "验收员", "库管员", "采购员", "日期" },
        HeadFields = new()
        {
            new("OrderNo", "入库单号"),
            new("OrderTime", "入库时间"),
            new("SupplierName", "供货商"),
            new("PurchaseOrderNo", "订货单号", DefaultShow: false),
            new("PurchaserName", "采购员"),
            new("StoreManagerName", "库管员"),
            new("Remark", "备注", DefaultShow: false),
        },
        Columns = new()
        {
            new("GoodName", "商品名称", "left", 0, DefaultShow: true),
            new("Dosform", "剂型", "center", 46, DefaultShow: false),
            new("Spec", "规格", "center", 90),
            new("Unit", "单位", "center", 38),
            new("Aprvno", "批准文号", "left", 104, DefaultShow: false),
            new("Factory", "生产厂家", "left", 110),
            new("BatchNo", "批号", "center", 74),
            new("MftDate", "生产日期", "center", 70, DefaultShow: false),
            new("UsefulDate", "有效期", "center", 70),
            new("Quantity", "合格数量", "center", 60, TotalAtFoot: true),
            new("Price", "单价", "right", 58, DefaultShow: false),
            new("Amount", "金额", "right", 70, DefaultShow: false, TotalAtFoot: true),
            new("VerifyRst", "验收结论", "center", 60),
            new("UnQualifiedQuantity", "不合格数量", "center", 66, DefaultShow: false),
            new("UnqlfRsn", "不合格原因", "left", 80, DefaultShow: false),
        },
    };

    // ------------------------------------------------------------------
    // 退货单
    // ------------------------------------------------------------------
    private static DocModuleDef BuildRtnout() => new()
    {
        ModuleKey = ConstDefinition.PrintTemplateModuleRtnout,
        DefaultTitle = "退货单",
        DefaultSignSlots = new() { "制单人", "审核人", "供货商确认", "日期" },
        HeadFields = new()
        {
            new("OrderNo", "退货单号"),
            new("OrderTime", "退货时间"),
            new("SupplierName", "供货商"),
            new("BuyinOrderNo", "原入库单号"),
            new("RtnOperatorName", "操作员"),
            new("HandlerName", "经手人", DefaultShow: false),
            new("ReturnRsn", "退货原因"),
            new("Remark", "备注", DefaultShow: false),
        },
        Columns = new()
        {
            new("GoodName", "商品名称", "left", 0, DefaultShow: true),
            new("Spec", "规格", "center", 96),
            new("Unit", "单位", "center", 40),
            new("Factory", "生产厂家", "left", 116, DefaultShow: false),
            new("BatchNo", "批号", "center", 80),
            new("Quantity", "退货数量", "center", 60, TotalAtFoot: true),
            new("Price", "单价", "right", 62),
            new("Amount", "金额", "right", 76, TotalAtFoot: true),
        },
    };

    // ------------------------------------------------------------------
    // 拒收单
    // ------------------------------------------------------------------
    private static DocModuleDef BuildReject() => new()
    {
        ModuleKey = ConstDefinition.PrintTemplateModuleReject,
        DefaultTitle = "拒收单",
        DefaultSignSlots = new() { "经手人", "复核人", "供货商确认", "日期" },
        HeadFields = new()
        {
            new("OrderNo", "拒收单号"),
            new("OrderTime", "拒收时间"),
            new("SupplierName", "供货商"),
            new("TakeoverOrderNo", "收货单号"),
            new("HandlerName", "经手人"),
            new("Remark", "备注", DefaultShow: false),
        },
        Columns = new()
        {
            new("GoodName", "商品名称", "left", 0, DefaultShow: true),
            new("Spec", "规格", "center", 96),
            new("Unit", "单位", "center", 40),
            new("Factory", "生产厂家", "left", 110, DefaultShow: false),
            new("RecvQuantity", "到货数量", "center", 60, DefaultShow: false),
            new("Quantity", "拒收数量", "center", 60, TotalAtFoot: true),
            new("UnqlfRsn", "拒收原因", "left", 110),
            new("Price", "单价", "right", 58),
            new("Amount", "金额", "right", 70, TotalAtFoot: true),
        },
    };

    // ------------------------------------------------------------------
    // 构造样例数据。字段名按各模块真实填充字典。
    // ------------------------------------------------------------------
    public static DocOrderData BuildSample(DocModuleDef module)
    {
        // Four fixed sample goods, used by every module. Each row carries a value for every column
        // key that any module declares, so any column a user turns on shows something.
        var items = new[]
        {
            (Name: "阿莫西林胶囊", Spec: "0.25g*24粒/盒", Unit: "盒", Factory: "广东华南药业", Aprvno: "国药准字H44021518", Dosform: "胶囊剂", Batch: "20250312", Mft: "2025-03-12", Useful: "2027-03-11", Qty: 120m, Price: 12.50m),
            (Name: "感冒灵颗粒", Spec: "10g*9袋/盒", Unit: "盒", Factory: "华润三九医药", Aprvno: "国药准字Z44020036", Dosform: "颗粒剂", Batch: "20251108", Mft: "2025-11-08", Useful: "2028-11-07", Qty: 80m, Price: 18.00m),
            (Name: "布洛芬缓释胶囊", Spec: "0.3g*20粒/盒", Unit: "盒", Factory: "中美天津史克", Aprvno: "国药准字H10900089", Dosform: "胶囊剂", Batch: "20250620", Mft: "2025-06-20", Useful: "2027-06-19", Qty: 60m, Price: 21.80m),
            (Name: "板蓝根颗粒", Spec: "10g*20袋/盒", Unit: "盒", Factory: "广州白云山", Aprvno: "国药准字Z44020675", Dosform: "颗粒剂", Batch: "20250915", Mft: "2025-09-15", Useful: "2027-09-14", Qty: 100m, Price: 15.60m),
        };

        // Every module gets the same sample order number; it is also copied into the OrderNo head
        // value below.
        var data = new DocOrderData { OrderNo = "CG20260801-0007" };
        decimal totQty = 0, totAmt = 0;

        foreach (var it in items)
        {
            // Amounts are decimal, so nothing is rounded before formatting: 120 × 12.50 = 1500.00
            // and 60 × 21.80 = 1308.00.
            var amt = it.Qty * it.Price;
            // The running totals over the four rows end at quantity 360 (120+80+60+100) and amount
            // 5808.00 (1500+1440+1308+1560).
            totQty += it.Qty;
            totAmt += amt;

            // Each row is a key-to-text dictionary with numbers already formatted. Quantities use
            // 0.## (120 → "120", 12.5 → "12.5"). Money uses N2, which adds group separators for
            // the current culture (5808 → "5,808.00" under comma grouping).
            data.Rows.Add(new Dictionary<string, string>
            {
                ["GoodName"] = it.Name,
                ["Spec"] = it.Spec,
                ["Unit"] = it.Unit,
                ["Factory"] = it.Factory,
                ["Aprvno"] = it.Aprvno,
                ["Dosform"] = it.Dosform,
                ["BatchNo"] = it.Batch,
                ["MftDate"] = it.Mft,
                ["UsefulDate"] = it.Useful,
                ["Quantity"] = it.Qty.ToString("0.##"),
                ["RecvQuantity"] = it.Qty.ToString("0.##"),
                ["UnQualifiedQuantity"] = "0",
                ["Price"] = it.Price.ToString("N2"),
                ["Amount"] = amt.ToString("N2"),
                ["VerifyRst"] = "合格",
                ["UnqlfRsn"] = string.Empty,
            });
        }

        // Set after the loop so they cover all rows. The decimal totals go to the numeric
        // properties, while ColumnTotals holds the same totals as text for the footer.
        data.ItemCount = items.Length;
        data.TotalQuantity = totQty;
        data.TotalAmount = totAmt;
        // Only Quantity and Amount get foot totals, matching the columns flagged TotalAtFoot in
        // every module.
        data.ColumnTotals["Quantity"] = totQty.ToString("0.##");
        data.ColumnTotals["Amount"] = totAmt.ToString("N2");

        // Read once, so every date head field in this sample shows the same day.
        var date = DateTime.Now;
        // Values are filled for every head field of the module, including ones hidden by default,
        // so a config that turns them on still has data.
        foreach (var f in module.HeadFields)
        {
            switch (f.Key)
            {
                // The head order number mirrors data.OrderNo, so the head and the document number
                // match.
                case "OrderNo": data.HeadValues[f.Key] = data.OrderNo; break;
                case "OrderTime":
                // OrderTime and DaoHuoTime share one branch, formatted as yyyy-MM-dd.
                case "DaoHuoTime": data.HeadValues[f.Key] = date.ToString("yyyy-MM-dd"); break;
                case "SupplierName": data.HeadValues[f.Key] = "华润广东医药有限公司"; break;
                // TotalAmt reuses the amount total from the rows, so the head and the footer
                // agree.
                case "TotalAmt": data.HeadValues[f.Key] = totAmt.ToString("N2"); break;
                case "PurchaseOrderNo": data.HeadValues[f.Key] = "CG20260730-0003"; break;
                case "BuyinOrderNo": data.HeadValues[f.Key] = "RK20260730-0005"; break;
                case "TakeoverOrderNo": data.HeadValues[f.Key] = "SH20260730-0004"; break;
                case "ReturnRsn": data.HeadValues[f.Key] = "近效期退货"; break;
                case "SuiHuoTongXingNo": data.HeadValues[f.Key] = "SHTX-20260801-012"; break;
                case "Remark": data.HeadValues[f.Key] = "样例数据仅供预览"; break;
                // Any key not listed above gets the same placeholder name, for example
                // PurchaserName, TakeoverName, StoreManagerName, RtnOperatorName and HandlerName.
                // A new head field added to a module lands here unless it is given its own case.
                default: data.HeadValues[f.Key] = "李静"; break;
            }
        }

        return data;
    }
}
