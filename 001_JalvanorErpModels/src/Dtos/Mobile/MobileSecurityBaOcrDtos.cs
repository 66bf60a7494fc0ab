using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Jalvanor.Erp.Models.WebBridge;

namespace Jalvanor.Erp.Models.Dtos.Mobile;

#region 自查结果

/// <summary>
/// 本机自查结果（P2.4 - 10项自动检查）
/// </summary>
public class SelfInspectionResultDto
{
    /// <summary>执行时间</summary>
    public DateTime RunAt { get; set; }

    /// <summary>总异常数</summary>
    public int TotalIssues { get; set; }

    /// <summary>严重异常数</summary>
    public int Critical { get; set; }

    /// <summary>警告异常数</summary>
    public int Warning { get; set; }

    /// <summary>提示异常数</summary>
    public int Info { get; set; }

    /// <summary>通过数量</summary>
    public int PassedCount { get; set; }

    /// <summary>自查耗时(毫秒)</summary>
    public long ElapsedMs { get; set; }

    /// <summary>检查项列表（含 Status/Desc/DetailJson）</summary>
    public List<SelfInspectionItemDto> Items { get; set; } = new();

    /// <summary>当前门店名称</summary>
    public string StoreName { get; set; } = string.Empty;

    /// <summary>发起人姓名</summary>
    public string RunByName { get; set; } = string.Empty;
}
#endregion

#region GS1码校验

/// <summary>
/// 移动端 GS1 码校验参数
/// </summary>
public class TraceValidateParam : BridgeRequestBase
{
    /// <summary>条码数值，32位底层码或 (8018)SGTIN</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>校验场景：receive=入库 / sale=销售（默认）/ return=退货</summary>
    public string Context { get; set; } = "sale";

    /// <summary>当前结合的商品 GoodCode（可选，用于审计）</summary>
    public string? GoodCode { get; set; }
}

/// <summary>
/// 移动端 GS1 码校验结果
/// </summary>
public class TraceValidateResultDto
{
    /// <summary>码是否合法（规则集全过）</summary>
    public bool IsValid { get; set; }

    /// <summary>是否命中已有销售明细（码重复 → 串码/盗码预警）</summary>
    public bool IsDuplicate { get; set; }

    /// <summary>是否字符串码（14+ 字母数字，DataMatrix/自研编码）</summary>
    public bool IsStringCode { get; set; }

    /// <summary>提示类型: Ok / DuplicateAlert / FormatError / RiskWarn</summary>
    public string AlertType { get; set; } = "Ok";

    /// <summary>用户提示文案</summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>动作: allow(放行) / warn(预警) / block(拦截)</summary>
    public string Action { get; set; } = "allow";

    /// <summary>命中重复时的首次发生单号</summary>
    public string? LastOrderNo { get; set; }

    /// <summary>命中重复时的首次发生时间</summary>
    public DateTime? LastOrderTime { get; set; }
}

/// <summary>
/// 记录一条码预警记录参数
/// </summary>
public class TraceAlertParam : BridgeRequestBase
{
    /// <summary>条码数值（gtin 或 sgtin:xxx）</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>预警类型: Duplicate / BadFormat / RiskWarn / WrongProduct</summary>
    public string AlertType { get; set; } = "Duplicate";

    /// <summary>场景: sale / return / receive</summary>
    public string Context { get; set; } = "sale";

    /// <summary>关联商品</summary>
    public string? GoodCode { get; set; }

    /// <summary>补充说明</summary>
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// 预警列表（今日数 / 未处理数 / 列表项）
/// </summary>
public class TraceAlertListDto
{
    /// <summary>今日新增预警数（不论是否处理）</summary>
    public int TodayCount { get; set; }

    /// <summary>未标记已处理数</summary>
    public int UnhandledCount { get; set; }

    /// <summary>预警详情列表（最近 50 条）</summary>
    public List<TraceAlertItemDto> Items { get; set; } = new();
}
#endregion

#region OCR发票
/// <summary>
/// OCR 识别结果
/// </summary>
public class OcrRecognizeResultDto
{
    /// <summary>是否识别成功</summary>
    public bool Success { get; set; }

    /// <summary>错误信息</summary>
    public string? ErrorMessage { get; set; }

    /// <summary>结果来源标识：true=图片模糊样例，false=OCR真实数据</summary>
    public bool IsSample { get; set; }

    /// <summary>供应商名称</summary>
    public string? SupplierName { get; set; }

    /// <summary>服务商名称</summary>
    public string ProviderName { get; set; } = string.Empty;

    /// <summary>匹配到的系统供应商 Id（若可识别）</summary>
    public string? MatchedSupplierId { get; set; }

    /// <summary>匹配到的系统供应商名称</summary>
    public string? MatchedSupplierName { get; set; }

    /// <summary>送货日期</summary>
    public DateTime? DeliveryDate { get; set; }

    /// <summary>订单编号</summary>
    public string? OrderNumber { get; set; }

    /// <summary>品目行列表</summary>
    public List<OcrLineItemDto> Items { get; set; } = new();

    /// <summary>OCR 原始文本（用于调试，可选）</summary>
    public string RawText { get; set; } = string.Empty;
}

/// <summary>
/// OCR 品目行
/// </summary>
public class OcrLineItemDto
{
    /// <summary>品名</summary>
    public string? GoodsName { get; set; }

    /// <summary>规格</summary>
    public string? Specification { get; set; }

    /// <summary>批号</summary>
    public string? BatchNo { get; set; }

    /// <summary>有效期（截止日）</summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>数量</summary>
    public decimal? Quantity { get; set; }

    /// <summary>单位</summary>
    public string? Unit { get; set; }

    /// <summary>单价（不含税）</summary>
    public decimal? UnitPrice { get; set; }

    /// <summary>金额</summary>
    public decimal? Amount { get; set; }

    /// <summary>OCR 置信度 0.0 ~ 1.0</summary>
    public double Confidence { get; set; }

    /// <summary>商品匹配建议列表（已按匹配分排序，最佳建议在最前）</summary>
    public List<OcrGoodsSuggestionDto> Suggestions { get; set; } = new();
}

/// <summary>
/// 商品匹配建议（一条）
/// </summary>
public class OcrGoodsSuggestionDto
{
    /// <summary>商品编码</summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>商品名称</summary>
    public string GoodName { get; set; } = string.Empty;

    /// <summary>规格</summary>
    public string Specification { get; set; } = string.Empty;

    /// <summary>单位</summary>
    public string? Unit { get; set; }

    /// <summary>默认采购价</summary>
    public decimal? PurchasePrice { get; set; }
}

/// <summary>
/// 从 OCR 结果创建收货入库单的请求
/// </summary>
public class CreateTakeoverFromOcrParam : BridgeRequestBase
{
    /// <summary>供应商名（OCR 原文）</summary>
    public string? SupplierName { get; set; }

    /// <summary>系统供应商 ID（已匹配时填）</summary>
    public string SupplierId { get; set; } = string.Empty;

    /// <summary>送货日期</summary>
    public DateTime? DeliveryDate { get; set; }

    /// <summary>发票号/订单号</summary>
    public string? OrderNumber { get; set; }

    /// <summary>备注</summary>
    public string? Remark { get; set; }

    /// <summary>品目明细</summary>
    public List<CreateTakeoverFromOcrItem> Items { get; set; } = new();
}

/// <summary>
/// 收货品目明细项
/// </summary>
public class CreateTakeoverFromOcrItem
{
    /// <summary>商品编码</summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>商品名称</summary>
    public string GoodName { get; set; } = string.Empty;

    /// <summary>规格</summary>
    public string? Specification { get; set; }

    /// <summary>生产批号</summary>
    public string? BatchNo { get; set; }

    /// <summary>有效期</summary>
    public DateTime? UsefulDate { get; set; }

    /// <summary>收货数量</summary>
    public int Quantity { get; set; }

    /// <summary>单价（元/不含税）</summary>
    public decimal UnitPrice { get; set; }

    /// <summary>金额</summary>
    public decimal Amount { get; set; }

    /// <summary>单位</summary>
    public string? Unit { get; set; }
}

/// <summary>
/// 从 OCR 创建收货入库单的返回结果
/// </summary>
public class CreateTakeoverFromOcrResultDto
{
    /// <summary>单号</summary>
    public string OrderNo { get; set; } = string.Empty;

    /// <summary>成功提示文字</summary>
    public string Message { get; set; } = string.Empty;
}
#endregion

#region 药品补货建议

/// <summary>
/// 移动端补货建议汇总（P5.1）
/// </summary>
public class MobileReorderSuggestionDto
{
    /// <summary>建议覆盖窗口（天数，5-90）</summary>
    public int Days { get; set; }

    /// <summary>销售统计窗口 - 起始日期 yyyy-MM-dd（本地时间）</summary>
    public string StartDate { get; set; } = string.Empty;

    /// <summary>销售统计窗口 - 结束日期 yyyy-MM-dd</summary>
    public string EndDate { get; set; } = string.Empty;

    /// <summary>总货品数（有共享库存的品项）</summary>
    public int TotalSku { get; set; }

    /// <summary>需补货数（建议补货量大于 0 的品项数）</summary>
    public int NeedReorderSku { get; set; }

    /// <summary>缺货数（共享库存 = 0）</summary>
    public int OutOfStockSku { get; set; }

    /// <summary>低于最低值数（0 &lt; 库存 &lt; MinStockQuantity）</summary>
    public int BelowMinSku { get; set; }

    /// <summary>低于预警值数（MinStockQuantity &lt;= 库存 &lt; WarningStockQuantity）</summary>
    public int BelowWarningSku { get; set; }

    /// <summary>本批建议总采购金额（按 LastBuyinPrice 之和）</summary>
    public decimal SuggestedBudget { get; set; }

    /// <summary>补货建议条目列表</summary>
    public List<MobileReorderItemDto> Items { get; set; } = new();
}

/// <summary>
/// 移动端补货建议单项（P5.1）
/// </summary>
public class MobileReorderItemDto
{
    /// <summary>商品编码</summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>商品名称</summary>
    public string GoodName { get; set; } = string.Empty;

    /// <summary>规格</summary>
    public string Spec { get; set; } = string.Empty;

    /// <summary>单位</summary>
    public string Unit { get; set; } = string.Empty;

    /// <summary>所属分类名称</summary>
    public string CategoryName { get; set; } = string.Empty;

    /// <summary>当前共享库存量</summary>
    public int StockQuantity { get; set; }

    /// <summary>最低库存量（下限）</summary>
    public int MinStockQuantity { get; set; }

    /// <summary>最高库存量（上限）</summary>
    public int MaxStockQuantity { get; set; }

    /// <summary>预警库存量</summary>
    public int WarningStockQuantity { get; set; }

    /// <summary>窗口内销售净额（销售正向 - 退货负向）</summary>
    public int SoldInWindow { get; set; }

    /// <summary>日均销量（= SoldInWindow / Days）</summary>
    public decimal DailyAvgSales { get; set; }

    /// <summary>按日均销量可续销天数（= StockQuantity / DailyAvg；DailyAvg=0 时为 Int.MaxValue）</summary>
    public int CoverDays { get; set; }

    /// <summary>建议补货量（max(0, MaxStock - StockQuantity)）</summary>
    public int SuggestedQuantity { get; set; }

    /// <summary>最近一次进价（商品档案 LastBuyinPrice；等于该商品最近一次入库单的真实进价）</summary>
    public decimal LastBuyinPrice { get; set; }

    /// <summary>预估金额（SuggestedQuantity × LastBuyinPrice）</summary>
    public decimal SuggestedAmount { get; set; }

    /// <summary>最近销售日期（窗口内最新一笔销售时间；无记录则为空）</summary>
    public DateTime? LastSaleDate { get; set; }

    /// <summary>风险等级（Critical/OutOfStock/Warning/BelowMin/BelowWarning）</summary>
    public string Severity { get; set; } = "BelowWarning";
}
#endregion

#region 调价历史
/// <summary>
/// 移动端商品改价历史列表结果（对应《移动端-柜台验货入库与IoT-v1.md》P6.1）
/// </summary>
public class MobileCostChangeListResultDto
{
    /// <summary>查询范围标识：30d=近30天 / 365d=近1年 / all=全部</summary>
    public string Range { get; set; } = "30d";

    /// <summary>起始日期（yyyy-MM-dd）</summary>
    public string StartDate { get; set; } = string.Empty;

    /// <summary>结束日期（yyyy-MM-dd）</summary>
    public string EndDate { get; set; } = string.Empty;

    /// <summary>总记录数</summary>
    public int Total { get; set; }

    /// <summary>手动改价数</summary>
    public int ManualCount { get; set; }

    /// <summary>入库触发改价数</summary>
    public int BuyinCount { get; set; }

    /// <summary>其他来源改价数</summary>
    public int OtherCount { get; set; }

    /// <summary>上调数</summary>
    public int UpCount { get; set; }

    /// <summary>下调数</summary>
    public int DownCount { get; set; }

    /// <summary>平均调价幅度（%，当前页统计）</summary>
    public decimal AvgChangePercent { get; set; }

    /// <summary>调价记录列表</summary>
    public List<MobileCostChangeItemDto> Items { get; set; } = new();
}
#endregion

#region 医疗器械目录入库合规核对
/// <summary>
/// 移动端医疗器械目录入库合规核对结果（P6.4）
/// 逐批次核对医疗器械类药品的备案号是否存在于医疗器械备案产品库。
/// </summary>
public class MobileMedicalComplianceResultDto
{
    /// <summary>扫描总 SKU 数（医疗器械类药品）</summary>
    public int TotalSku { get; set; }

    /// <summary>批次备案号命中目录数（合规）</summary>
    public int MatchedCount { get; set; }

    /// <summary>未找到批次备案号</summary>
    public int PendingUploadCount { get; set; }

    /// <summary>批次无业务主数据</summary>
    public int NotMappedCount { get; set; }

    /// <summary>业务字段杂值码（默认 UNCODE）数</summary>
    public int OrphanCodeCount { get; set; }

    /// <summary>目录总库容（0 = 尚未同步）</summary>
    public int CatalogCount { get; set; }

    /// <summary>入库合规通过率（MatchedCount / TotalSku × 100）</summary>
    public decimal ComplianceRate { get; set; }

    /// <summary>本次核对扫描时间</summary>
    public DateTime ScannedAt { get; set; }

    /// <summary>核对明细列表</summary>
    public List<MobileMedicalComplianceItemDto> Items { get; set; } = new();
}
#endregion
