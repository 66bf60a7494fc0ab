/*
 * Defines the back-end menu tree as fixed data and derives permission lookups from it. BuildGroups
 * creates groups that either stand alone with their own path or hold pages. Each page carries a
 * code, a label, a route path, a set of action flags and sometimes a section label. Groups stores
 * that tree, and AllPagesCache flattens it once into the page list that ResolvePageByUrl scans.
 * ActionCode turns a page code plus one action into a permission string through ActionDefs.
 * ResolvePageByUrl strips the query and keeps the page whose path matches the most leading URL
 * segments, as scored by MatchSegmentCount, or returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Models.Common.Definitions;

/// <summary>
/// Everything here is static and built during type initialisation; nothing in this class changes
/// the tree or the cached list afterwards, so page changes belong in BuildGroups.
/// </summary>
public static class MenuPermissionCatalog
{
    /// <summary>
    /// 菜单树（药店场景），与前端 mock-navigation 对齐。
    /// Section 分组仅作前端视觉，后端按 Group/Page/Action 三级鉴权。
    /// </summary>
    private static IReadOnlyList<MenuGroupDef> BuildGroups() => new List<MenuGroupDef>
    {
        new("Dashboard", "工作台", "dashboard", path: "/dashboard", pages: null),

        new("Goods", "基础资料", "dataset", null,
        [
            new MenuPageDef("Goods.List", "商品列表", "/management/goods", MenuAction.Add | MenuAction.Edit | MenuAction.Delete | MenuAction.Import | MenuAction.Export, "商品资料"),
            new MenuPageDef("Goods.FirstApproval", "商品首营", "/management/goods/first-approval",       MenuAction.Add | MenuAction.Edit | MenuAction.Audit  | MenuAction.Delete, "商品资料"),
            new MenuPageDef("Goods.ImageRegister", "商品图库", "/management/goods/image-register",       MenuAction.Add | MenuAction.Edit | MenuAction.Delete, "商品资料"),
            new MenuPageDef("Goods.ImageRecognize", "图像识别", "/management/goods/image-recognize",      MenuAction.None, "商品资料"),
            new MenuPageDef("Goods.Warehouse", "仓库/区域/货位","/management/warehouse/manage",            MenuAction.Add | MenuAction.Edit | MenuAction.Delete, "商品资料"),
            new MenuPageDef("Supplier.List", "供货商列表",        "/management/supplier",                   MenuAction.Add | MenuAction.Edit | MenuAction.Delete | MenuAction.Import | MenuAction.Export, "供货商资料"),
            new MenuPageDef("Supplier.FirstApproval", "供货商首营","/management/supplier/first-approval",     MenuAction.Add | MenuAction.Edit | MenuAction.Audit  | MenuAction.Delete, "供货商资料"),
            new MenuPageDef("Supplier.Scorecard", "供货商评分",   "/management/supplier/scorecard",          MenuAction.None, "供货商资料"),
            new MenuPageDef("Supplier.Account", "对账付款",       "/management/supplier/account",            MenuAction.Edit, "供货商资料")
        ]),

        new("Purchase", "采购管理", "shopping_cart", null,
        [
            new MenuPageDef("Purchase.Shortage", "缺货登记", "/management/inventory/shortage", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            // 多源寻价要求采购询价单，必须是独立可授权页面（原隐藏于 Purchase.Order 按钮）。
            new MenuPageDef("Purchase.Rfq", "采购询价单", "/management/purchase/rfq", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Purchase.Order", "采购订单", "/management/purchase", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Purchase.Receive", "采购收货与验收", "/management/purchase-receive", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Purchase.In", "采购入库单", "/management/purchase-in", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Purchase.Reject", "采购拒收单", "/management/purchase-reject", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Purchase.Return", "采购退货单", "/management/purchase-return", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete)
        ]),

            new("Inventory", "库存管理", "inventory_2", null,
        [
            new MenuPageDef("Inventory.Query", "库存查询", "/management/inventory", MenuAction.Export),
            new MenuPageDef("Inventory.Warning", "库存预警", "/management/inventory/warning"),
            new MenuPageDef("Inventory.Sale", "零售查询", "/management/inventory/sale", MenuAction.Export),
            new MenuPageDef("Inventory.Check", "盘点管理", "/management/inventory/check", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Inventory.LossGain", "损益管理", "/management/inventory/lossgain", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Inventory.Destroy", "销毁管理", "/management/inventory/destroy", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Inventory.ChaiLing", "商品拆零", "/management/inventory/chailing", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Inventory.CostChange", "成本变更", "/management/inventory/cost-change", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Inventory.BatchRecord", "批次变更记录", "/management/inventory/batch-record"),
            // 按批次汇总视图（batchrecord_subtotal_report）：批量复盘入口，须独立可授权。
            new MenuPageDef("Inventory.BatchRecordSubtotal", "批次变更汇总", "/management/inventory/batch-record-subtotal"),
            new MenuPageDef("Inventory.TraceCode", "追溯码映射查询", "/management/inventory/trace-code"),
            new MenuPageDef("Inventory.TraceCodeUsage", "追溯码使用记录", "/management/inventory/trace-code-usage"),
            new MenuPageDef("Inventory.BatchShelf", "批次货位管理", "/management/warehouse/batch-shelf", MenuAction.Edit),
            // 订正记录（inventory_turning_error 异常库存）：审计视图，与 BatchRecord/CorrectionRecord 同级独立可授权。
            new MenuPageDef("Inventory.CorrectionRecord", "库存校正记录", "/management/inventory/correction-record")
        ]),

        new("Member", "会员管理", "groups", null,
        [
            new MenuPageDef("Member.List", "会员列表", "/management/member", MenuAction.Add | MenuAction.Edit | MenuAction.Delete | MenuAction.Import | MenuAction.Export),
            new MenuPageDef("Member.LevelConfig", "等级设置", "/management/member/level-config", MenuAction.Edit),
            new MenuPageDef("Member.IntegralPlan", "积分方案", "/management/member/integral-plan", MenuAction.Edit),
            // 充值/余额记录与积分记录：详情频繁使用并单独下钻，须独立可授权（原隐藏于会员列表按钮）。
            new MenuPageDef("Member.BalanceRecord", "余额记录", "/management/member/balance-record"),
            new MenuPageDef("Member.IntegralRecord", "积分记录", "/management/member/integral-record")
        ]),

        new("Quality", "质量管理", "verified", null,
        [
            new MenuPageDef("Quality.Training", "年度培训计划", "/management/quality/training", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.StaffTraining", "员工培训记录", "/management/quality/staff-training", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.StaffMedical", "员工体检记录", "/management/quality/staff-medical", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.DeviceRegister", "仪器设备登记", "/management/quality/device-register", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.DeviceMaintenance", "设备养护记录", "/management/quality/device-maintenance", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.Sanitation", "清洁卫生检查", "/management/quality/sanitation", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.TempHumidity", "温湿度记录", "/management/quality/temp-humidity", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.Display", "陈列检查", "/management/quality/display", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.DisplayPlan", "陈列养护计划", "/management/quality/display-plan", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.QingDou", "中药清斗记录", "/management/quality/qingdou", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.ZhuangDou", "中药装斗记录", "/management/quality/zhuangdou", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.ReceivingRecord", "收货及验收记录", "/management/quality/receiving-record"),
            new MenuPageDef("Quality.DefectiveDrug", "不合格药品档案", "/management/quality/defective-drug", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Quality.QualityFile", "药品质量档案", "/management/quality/quality-file", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.DrugMaintenance", "药品养护管理", "/management/quality/drug-maintenance", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.BatchProhibition", "批次启禁售", "/management/quality/batch-prohibition", MenuAction.Edit),
            new MenuPageDef("Quality.AfterSales", "售后服务记录", "/management/quality/after-sales", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.DrugRecall", "药品召回记录", "/management/quality/drug-recall", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Quality.Documents", "质量体系文件", "/management/quality/documents", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            // 原嵌在处方单与处方采集上传成组按钮里，批次级详情是常见操作 —— 单独拆出。
            new MenuPageDef("Quality.RcpRegister", "处方登记查询", "/management/quality/prescription-register", MenuAction.Export),
            new MenuPageDef("Quality.TcmFormula", "中药方剂档案", "/management/quality/tcm-formula", MenuAction.Export),
            // 采购审计追踪（原嵌于采购上传 Analysis 分组下），与采购上传权限解耦，独立可授权
            new MenuPageDef("Analysis.AuditLog", "采购审计日志", "/management/purchase/audit-log")
        ]),

        new("Medical", "医保服务", "health_and_safety", null,
        [
            new MenuPageDef("Medical.Settings", "医保设置", "/management/settings/medical-insurance", MenuAction.Edit),
            // 医保签到/考勤、刷卡交易、对账清算已补齐演示页，挂上导航避免死链
            new MenuPageDef("Medical.SignIn", "签到及药师考勤", "/management/yb/login-logout")
            ,new MenuPageDef("Medical.PosTradeArchive", "医保刷卡信息", "/management/yb/pos-trade-archive")
            ,new MenuPageDef("Medical.Settlement", "医保对账清算", "/management/yb/settlement-center")
            ,new MenuPageDef("Medical.ReportQueue", "进销存上报队列", "/management/medical/report-queue")
            ,new MenuPageDef("Medical.AcctMualidChongZheng", "账户共济冲正", "/management/yb/acct-mualid-chongzheng")
            ,new MenuPageDef("Medical.DownloadAll", "医保目录下载", "/management/yb/download-all")
            ,new MenuPageDef("Medical.Comparison", "医保目录对照上传", "/management/yb/comparison")
            ,new MenuPageDef("Medical.StockTraceArchive", "库存追溯档案", "/management/yb/stock-trace-archive")
            ,new MenuPageDef("Medical.OtherQuery", "其它辅助查询", "/management/yb/other-query")
            ,new MenuPageDef("Medical.InterfaceTest", "接口调用测试", "/management/yb/interface-test")
        ]),

        new("Trace", "码上放心", "qr_code_scanner", null,
        [
            new MenuPageDef("Trace.Settings", "码上放心设置", "/management/trace/settings", MenuAction.Edit)
            // 往来单位查询：补真实页（StoreFinishUnit 网格关联药品查询）
            ,new MenuPageDef("Trace.UploadQueue", "上报队列查询", "/management/trace/upload-queue")
            ,new MenuPageDef("Trace.DownloadQueue", "下载队列查询", "/management/trace/download-queue")
            ,new MenuPageDef("Trace.SupplierQuery", "往来单位查询", "/management/trace/supplier-query")
            // 出入库查询：补真实页（在途出入库/异常码/上传结果三页签）
            ,new MenuPageDef("Trace.Parts", "出入库查询", "/management/trace/parts")
            // 追溯接口演示页（销售记录/单条追溯需单据入口参数，各自带入口页）
            ,new MenuPageDef("Trace.RetailSearchbill", "零售单查询", "/management/trace/retail-searchbill")
            ,new MenuPageDef("Trace.QueryBillStatus", "上传单据状态查询", "/management/trace/querybillstatus")
            ,new MenuPageDef("Trace.ListUpOut", "上游出库单", "/management/trace/listupout")
            ,new MenuPageDef("Trace.ListBillProcessPartSuccess", "部分失败码明细", "/management/trace/listbillprocesspartsuccess")
            ,new MenuPageDef("Trace.QueryCodeDetail", "追溯码信息查询", "/management/trace/querycodedetail")
            ,new MenuPageDef("Trace.QueryCodeActive", "码激活状态", "/management/trace/querycodeactive")
            ,new MenuPageDef("Trace.ServiceGetEndDate", "服务截止时间", "/management/trace/servicegetenddate")
        ]),

            new("Promotion", "促销方案", "sell", null,
        [
            new MenuPageDef("Promotion.Overview", "促销总览", "/management/promotion"),
            new MenuPageDef("Promotion.SingleSpecial", "单商品特价", "/management/promotion/single-special", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Promotion.SingleDiscount", "单商品满减", "/management/promotion/single-discount", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Promotion.SingleGift", "单商品满赠", "/management/promotion/single-gift", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Promotion.OrderDiscount", "整单满减", "/management/promotion/order-discount", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Promotion.OrderGift", "整单满赠", "/management/promotion/order-gift", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Promotion.Combo", "组合促销", "/management/promotion/combo", MenuAction.Add | MenuAction.Edit | MenuAction.Audit | MenuAction.Delete),
            new MenuPageDef("Promotion.Poster", "促销海报", "/management/promotion/poster")
        ]),

            new("Analysis", "经营分析", "analytics", null,
        [
            new MenuPageDef("Analysis.InventoryWarning", "预警", "/management/inventory/warning", MenuAction.None, "进销存"),
            new MenuPageDef("Analysis.GoodsPurchaseSale", "商品进销记录", "/management/analysis/goods-purchase-sale", MenuAction.Export, "进销存"),
            new MenuPageDef("Analysis.SupplierPurchaseSale", "供货商进销记录", "/management/analysis/supplier-purchase-sale", MenuAction.Export, "进销存"),
            new MenuPageDef("Analysis.SaleRecord", "销售记录", "/management/analysis/sale-record", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.BestSelling", "畅销排行", "/management/analysis/best-selling", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.WorstSelling", "滞销排行", "/management/analysis/worst-selling", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.SaleProfit", "销售利润", "/management/analysis/sale-profit", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.MemberSale", "会员消费记录", "/management/analysis/member-sale", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.ChaiLingSale", "拆零销售", "/management/analysis/chailing-sale", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.DailySale", "日销售分析", "/management/analysis/daily-sale", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.ShiftHandover", "交接班记录", "/management/analysis/shift-handover", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.SalesCommission", "销售提成", "/management/analysis/sales-commission", MenuAction.Export, "销售分析"),
            new MenuPageDef("Analysis.PurchaseBoard", "采购看板", "/management/purchase/analytics", MenuAction.None, "采购分析"),
            new MenuPageDef("Analysis.PurchaseAnalysis", "采购分析", "/management/analysis/purchase-analysis", MenuAction.Export, "采购分析"),
            new MenuPageDef("Analysis.PriceTrend", "价格趋势", "/management/purchase/price-trend", MenuAction.None, "采购分析"),
            new MenuPageDef("Analysis.AbcAnalysis", "ABC分类", "/management/purchase/abc-analysis", MenuAction.None, "采购分析"),
            new MenuPageDef("Analysis.Replenishment", "智能补货", "/management/purchase/replenishment", MenuAction.None, "采购运营"),
            new MenuPageDef("Analysis.PurchasePlan", "采购计划", "/management/purchase/plan", MenuAction.None, "采购运营"),
            new MenuPageDef("Analysis.SupplierCompare", "供货商比价", "/management/purchase/supplier-compare", MenuAction.None, "采购运营"),
            new MenuPageDef("Analysis.Anomaly", "异常检测", "/management/purchase/anomaly", MenuAction.None, "采购运营"),
            new MenuPageDef("Analysis.Agreements", "协议价管理", "/management/purchase/agreements", MenuAction.None, "采购财务"),
            new MenuPageDef("Analysis.Budget", "预算管理", "/management/purchase/budget", MenuAction.None, "采购财务"),
            new MenuPageDef("Analysis.ReturnAnalysis", "采购退货分析", "/management/purchase/return-analysis", MenuAction.None, "采购辅助")
        ]),

        new("Ai", "AI 助手", "smart_toy", null,
        [
            new MenuPageDef("Ai.Assistant", "智能对话", "/management/ai/assistant"),
            new MenuPageDef("Ai.KnowledgeBase", "知识库", "/management/ai/knowledge-base", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Ai.Settings", "AI 设置", "/management/ai/settings", MenuAction.Edit)
        ]),

            new("Settings", "系统设置", "settings", null,
        [
            new MenuPageDef("Settings.SystemParam", "系统参数", "/management/settings/system-param", MenuAction.Edit),
            new MenuPageDef("Settings.Role", "角色管理", "/management/settings/role", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Settings.User", "用户管理", "/management/settings/user", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Settings.Dictionary", "字典表设置", "/management/settings/dictionary", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("Settings.Backup", "数据库备份", "/management/settings/backup"),
            new MenuPageDef("Settings.AccountSet", "账套管理", "/management/settings/account-set"),
            new MenuPageDef("Settings.Attachment", "附件管理", "/management/settings/attachment", MenuAction.Delete),
            new MenuPageDef("Settings.Enterprise", "企业信息", "/management/settings/enterprise", MenuAction.Edit),
            new MenuPageDef("Settings.Device", "设备信息", "/management/settings/device"),
            new MenuPageDef("Settings.PosTerminal", "款台管理", "/management/settings/pos-terminal", MenuAction.Edit),
            new MenuPageDef("Settings.ReceiptTemplate", "小票模板", "/management/settings/receipt-template", MenuAction.Edit),
            new MenuPageDef("Settings.PaymentOnboard", "聚合支付", "/management/settings/payment/onboard"),
            new MenuPageDef("Settings.PaymentFlow", "支付流水", "/management/settings/payment-flow"),
            new MenuPageDef("Settings.SystemLog", "系统日志", "/management/settings/system-log"),
            new MenuPageDef("Settings.About", "关于系统", "/management/settings/about")
        ]),

        new("DataPort", "数据导入", "import_export", null,
        [
            new MenuPageDef("DataPort.Import", "数据导入", "/management/data-port/import", MenuAction.Import),
            new MenuPageDef("DataPort.History", "导入历史", "/management/data-port/history"),
            new MenuPageDef("DataPort.Templates", "映射模板", "/management/data-port/templates", MenuAction.Add | MenuAction.Edit | MenuAction.Delete),
            new MenuPageDef("DataPort.DataSources", "数据源管理", "/management/data-port/datasources", MenuAction.Add | MenuAction.Edit | MenuAction.Delete)
        ])
    };

    /// <summary>
    /// Static initialisers run in source order, so this property must stay above AllPagesCache. If
    /// it were moved below, Groups would still be null when the cache is built and type
    /// initialisation would fail.
    /// </summary>
    public static IReadOnlyList<MenuGroupDef> Groups { get; } = BuildGroups();

    /// <summary>
    /// Keeps group order and page order from BuildGroups, which ResolvePageByUrl relies on to break
    /// ties. A group whose IsLeaf is true contributes one page built from only its code, name and
    /// path; any other group contributes its Pages entries unchanged. The list is built once, and
    /// AllPages hands out this same instance, so hot-path lookups never rebuild it.
    /// </summary>
    private static readonly List<MenuPageDef> AllPagesCache = Groups.SelectMany(g => g.IsLeaf ? new[] { new MenuPageDef(g.Code, g.Name, g.Path) } : g.Pages).ToList();

    /// <summary>
    /// 注册的菜单页面（动作按钮未实现，但叶子 Group 已实现且有 Path，应计入注册）。
    /// <para>
    /// 原先只从 Groups→Pages 摊平，叶子 Group（Dashboard 工作台）的 Group.Code /
    /// Path 不在任何 Page 条目里，导致右侧子菜单里它的条目（如“工作台”的 /dashboard）
    /// 按路径反查不到 → 没有权限 → 整个条目被过滤、永远悬浮不出（图二现象）。
    /// 现把叶子 Group 当作一个零动作 Page 一并注册。
    /// </para>
    /// </summary>
    // 静态缓存而非每次重建：AccessDecisionService.Super.IsAuthorized 热路径
    // （随 smartMenu/taskStatus/myComplete 等高频接口触发）会反复枚举全量菜单。
    public static IReadOnlyList<MenuPageDef> AllPages => AllPagesCache;

    /// <summary>动作级授权码（供 RequireMenuPermission 细粒度控制）。</summary>
    public static readonly (MenuAction Action, string Code, string Label)[] ActionDefs =
    [
        (MenuAction.Add,    "Add",    "新增"),
        (MenuAction.Edit,   "Edit",   "编辑"),
        (MenuAction.Audit,  "Audit",  "审核"),
        (MenuAction.Delete, "Delete", "删除"),
        (MenuAction.Import, "Import", "导入"),
        (MenuAction.Export, "Export", "导出"),
    ];

    /// <summary>由 pageCode + 动作 → 生成细粒度权限码。</summary>
    public static string ActionCode(string pageCode, MenuAction action)
    {
        // Array.Find returns the default tuple when no entry has exactly this action, which leaves
        // Code null. The six entries do not include MenuAction.None, so None never matches, and
        // neither does any value that equals none of the six.
        var def = Array.Find(ActionDefs, d => d.Action == action);
        // Page code and action code are joined with a colon. Example: ("Goods.List",
        // MenuAction.Edit) gives "Goods.List:Edit", while an action with no entry falls back to
        // the bare page code, so the result equals the page-level code.
        return def.Code is not null ? $"{pageCode}:{def.Code}" : pageCode;
    }

    /// <summary>
    /// 请求 URI → 菜单 Page，用于全局权限门禁。
    /// <para>
    /// 测试模式下 menu_code 入库的是 MenuPageDef.Code（形如 "Dict.Index"），
    /// 而实际访问 URI 是 "/management/settings/dictionary"，二者不一致，
    /// <see cref="IAccessDecisionService.IsAuthorized"/> 负责的控制器+动作反查方案无法命中。
    /// </para>
    /// <para>
    /// 因此门禁改按 URI 匹配显式菜单 Path（最大路径段匹配），取对应 Page，再配合
    /// <see cref="IAccessDecisionService.IsAuthorized"/> 同时放行 Code 与显式 Path 的授权记录。
    /// 未匹配到菜单项（多数 action/api/pages 子路由）返回 null，由调用方放行，
    /// 避免影响下拉/查询等无菜单对应的接口。
    /// </para>
    /// </summary>
    public static MenuPageDef? ResolvePageByUrl(string? uri)
    {
        // Null, empty or whitespace-only input is never compared against any page.
        if (string.IsNullOrWhiteSpace(uri))
        {
            return null;
        }

        // 归一化：去查询串、补前导 '/'
        var current = "/" + uri.Trim('/').Split('?')[0];
        // Trim('/') runs before the query is cut, so trailing slashes are removed only when no
        // query follows them. Example: "/management/member?tab=2" becomes "/management/member".
        // "/?a=1" trims to "?a=1", splits to an empty first part and becomes "/", which this check
        // rejects. In "/management/member/?x" the slash before the query survives here, but
        // MatchSegmentCount trims it again.
        if (current == "/")
        {
            return null;   // 首页/根路径不参与菜单门禁
        }

        // Starting from zero means a page must match at least one whole segment to be chosen; if
        // no page does, the method ends with null.
        MenuPageDef? best = null;
        var bestMatch = 0;
        // Every call scans the full cached list, so the cost grows with the number of registered
        // pages and leaf groups.
        foreach (var page in AllPagesCache)
        {
            // The score is either 0 or the full segment count of the page path. A higher score
            // therefore always means a longer path that is entirely a prefix of the URL.
            var matchCount = MatchSegmentCount(current, page.Path);
            // Strict comparison keeps the earliest page on a tie. Example:
            // "/management/inventory/warning" is the path of both Inventory.Warning and
            // Analysis.InventoryWarning, and each scores 3; Inventory.Warning is listed first and
            // wins. For "/management/goods/first-approval/5", Goods.List scores 2 and
            // Goods.FirstApproval scores 3, so the first-approval page wins.
            if (matchCount > bestMatch)
            {
                // Score and page are updated together, so best always belongs to bestMatch.
                bestMatch = matchCount;
                best = page;
            }
        }

        // Example: "/management/unknown" returns null, because no registered path is just
        // "/management" and every longer path under it differs in its second segment.
        return best;
    }

    /// <summary>
    /// 统计 uri 与 menuPath 从左到右连续匹配的路径段数（段级匹配，大小写不敏感）。
    /// <para>
    /// 旧实现用 IndexOf(OrdinalIgnoreCase) 做子串匹配：如 uri="/your/action/edit"
    /// 会命中 menuPath="/your/action"，uri="/your/actions/x" 也会错误命中，且短 Path
    /// 会吞掉更精确的长 Path。按段级比较可消除误判，从而正确归属菜单页、命中授权。
    /// 示例：uri /management/incentive/plan          vs /management/member            → 0
    ///       uri /management/member/list               vs /management/member            → 2
    ///       uri /management/member/3f9.../edit        vs /management/member/edit       → 0（不越戒）
    /// </para>
    /// </summary>
    private static int MatchSegmentCount(string uri, string menuPath)
    {
        // A page without a path scores 0 and so can never be returned by ResolvePageByUrl.
        if (string.IsNullOrEmpty(menuPath))
        {
            return 0;
        }

        // The uri arrives from ResolvePageByUrl with its query already removed. RemoveEmptyEntries
        // makes repeated slashes harmless: "/management//member/" yields the two segments
        // management and member, the same as "/management/member".
        var uriSegs = uri.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        var menuSegs = menuPath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        // A menu path longer than the URL cannot be its prefix. Example: URL "/management/goods"
        // against "/management/goods/first-approval" gives 3 > 2 and scores 0, so that URL
        // resolves to Goods.List instead. A path made only of slashes also scores 0.
        if (menuSegs.Length == 0 || menuSegs.Length > uriSegs.Length)
        {
            return 0;
        }

        // Compares segment by segment from the left, ignoring case, so "/Management/Member"
        // matches "/management/member". URL segments beyond the length of the menu path are never
        // examined.
        for (var i = 0; i < menuSegs.Length; i++)
        {
            if (!string.Equals(menuSegs[i], uriSegs[i], StringComparison.OrdinalIgnoreCase))
            {
                // Any mismatch returns 0 rather than the count so far. Example: URL
                // "/management/member/list" against "/management/member/level-config" differs at
                // the third segment and scores 0, while "/management/member" scores 2, so
                // Member.List is chosen.
                return 0;
            }
        }

        // Returning the menu path's own length is what lets ResolvePageByUrl prefer the most
        // specific registered path.
        return menuSegs.Length;
    }
}
