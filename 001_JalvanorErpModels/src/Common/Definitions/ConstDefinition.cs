/*
 * Holds the fixed keys, labels and sizes the rest of the application shares: grid column widths,
 * data-library category keys each paired with a Chinese label, the short entry codes within those
 * categories, print-template module names, receipt types and maintenance or loss labels. Every
 * value is a static get-only property rather than a const. Callers therefore read it at run time
 * and cannot reassign it, but it also cannot be used as a switch case label. Short codes such as
 * HG recur under several categories, so a code only identifies an entry when it is paired with its
 * category key.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// New categories follow the pattern below: an ASCII key property, then a Chinese label
    /// property with the Name suffix.
    /// </summary>
    public static class ConstDefinition
    {
        /// <summary>
        /// Widths are plain ints with no unit stated here. At 220 the order number column is the
        /// widest, more than twice the 100 given to the code, date and price columns.
        /// </summary>
        public static int ColumnOrderNoWidth { get; } = 220;
        /// <summary>
        /// Date-time columns get 150, half again as wide as date-only columns at 100, which leaves
        /// room for the time part.
        /// </summary>
        public static int ColumnDateTimeWidth { get; } = 150;
        /// <summary>
        /// Each width is a separate property, so changing this 100 leaves the other columns that
        /// also use 100 untouched.
        /// </summary>
        public static int ColumnDateWidth { get; } = 100;
        /// <summary>
        /// Goods code and goods name are sized apart: 100 for the code and 200 for the name, so the
        /// name column is twice as wide.
        /// </summary>
        public static int ColumnGoodCodeWidth { get; } = 100;
        public static int ColumnGoodNameWidth { get; } = 200;
        /// <summary>
        /// Price shares the value 100 with the date and code columns only by coincidence of value;
        /// they are separate properties.
        /// </summary>
        public static int ColumnPriceWidth { get; } = 100;

        /// <summary>商品GSP分类</summary>
        public static string GoodsCategory { get; } = "GoodsCategory";
        /// <summary>
        /// The key above is ASCII and this label is Chinese, and every Datalib category below
        /// repeats that key-plus-Name pairing.
        /// </summary>
        public static string GoodsCategoryName { get; } = "商品分类";

        /// <summary>西药</summary>
        public static string DatalibXiYao { get; } = "XiYao";
        /// <summary>
        /// GoodsTypeExtensions.ToChineseName returns this label for GoodsType.XiYao, and IsDrug
        /// counts that type as a drug. The key string matches the enum member name.
        /// </summary>
        public static string DatalibXiYaoName { get; } = "西药";

        /// <summary>中成药</summary> 
        public static string DatalibZhongChengYao { get; } = "ZhongChengYao";
        /// <summary>
        /// Returned by ToChineseName for GoodsType.ZhongChengYao, which is also one of the four
        /// types IsDrug treats as a drug.
        /// </summary>
        public static string DatalibZhongChengYaoName { get; } = "中成药";

        /// <summary>中药饮片</summary>
        public static string DatalibZhongYaoYinPian { get; } = "ZhongYaoYinPian";
        /// <summary>
        /// Returned for GoodsType.ZhongYaoYinPian, the third of the four drug types in IsDrug.
        /// </summary>
        public static string DatalibZhongYaoYinPianName { get; } = "中药饮片";

        /// <summary>中草药</summary>
        public static string DatalibZhongCaoYao { get; } = "ZhongCaoYao";
        /// <summary>
        /// Returned for GoodsType.ZhongCaoYao, the last of the four types IsDrug accepts. Goods
        /// types after this one are not drugs there.
        /// </summary>
        public static string DatalibZhongCaoYaoName { get; } = "中草药";

        /// <summary>医疗器械</summary>
        public static string DatalibYiLiaoQiXie { get; } = "YiLiaoQiXie";
        /// <summary>
        /// Returned for GoodsType.YiLiaoQiXie. IsDrug gives false for this type and for every goods
        /// type below it.
        /// </summary>
        public static string DatalibYiLiaoQiXieName { get; } = "医疗器械";

        /// <summary>保健品</summary>
        public static string DatalibBaoJianPin { get; } = "BaoJianPin";
        /// <summary>
        /// Returned by ToChineseName for GoodsType.BaoJianPin. It is not a drug type for IsDrug.
        /// </summary>
        public static string DatalibBaoJianPinName { get; } = "保健品";

        /// <summary>食品</summary>
        public static string DatalibShiPin { get; } = "ShiPin";
        /// <summary>
        /// Returned for GoodsType.ShiPin. Like the other non-drug types, IsDrug reports false for
        /// it.
        /// </summary>
        public static string DatalibShiPinName { get; } = "食品";

        /// <summary>化妆品</summary>
        public static string DatalibHuaZhuangPin { get; } = "HuaZhuangPin";
        /// <summary>
        /// Returned for GoodsType.HuaZhuangPin. Editing this text changes what ToChineseName shows
        /// for that type.
        /// </summary>
        public static string DatalibHuaZhuangPinName { get; } = "化妆品";

        /// <summary>医疗服务</summary>
        public static string DatalibYiLiaoFuWu { get; } = "YiLiaoFuWu";
        /// <summary>
        /// Returned for GoodsType.YiLiaoFuWu.
        /// </summary>
        public static string DatalibYiLiaoFuWuName { get; } = "医疗服务";

        /// <summary>消毒用品</summary>
        public static string DatalibXiaoDuYongPin { get; } = "XiaoDuYongPin";
        /// <summary>
        /// Returned for GoodsType.XiaoDuYongPin.
        /// </summary>
        public static string DatalibXiaoDuYongPinName { get; } = "消毒用品";

        /// <summary>其它</summary>
        public static string DatalibQiTa { get; } = "QiTa";
        /// <summary>
        /// QiTa is the last goods type that ToChineseName maps. GoodsType.None and any unmapped
        /// value get an empty string instead of this label.
        /// </summary>
        public static string DatalibQiTaName { get; } = "其它";

        /// <summary>包装单位</summary>
        public static string DatalibPackUnit { get; } = "PackUnit";
        /// <summary>
        /// The pack unit list is a category key only. It is not a GoodsType, and ToChineseName
        /// never returns this label.
        /// </summary>
        public static string DatalibPackUnitName { get; } = "包装单位";

        /// <summary>医保区域（Code 为 MedicalSiServiceFactory 按 YbAreaName 识别的省份名）</summary>
        public static string DatalibYbArea { get; } = "YbArea";
        /// <summary>
        /// Label for the YbArea key. Unlike the quality lists below, no entry codes for this
        /// category are declared here.
        /// </summary>
        public static string DatalibYbAreaName { get; } = "医保区域";

        /// <summary>质量情况</summary>
        public static string DatalibQltyCase { get; } = "QltyCase";
        /// <summary>
        /// The codes for this category are the QltyStus pair below, HG and BHG. No properties with
        /// a QltyCase-prefixed code exist.
        /// </summary>
        public static string DatalibQltyCaseName { get; } = "质量状况";
        /// <summary>合格</summary>
        public static string DatalibQltyStusHG { get; } = "HG";
        /// <summary>
        /// HG serves as the pass code under QltyStus, Solution, PackCase and FaceCase, so a lookup
        /// has to pair it with the category key.
        /// </summary>
        public static string DatalibQltyStusHGName { get; } = "合格";
        /// <summary>不合格</summary>
        public static string DatalibQltyStusBHG { get; } = "BHG";
        /// <summary>
        /// BHG also recurs in those four categories, with the same label each time.
        /// </summary>
        public static string DatalibQltyStusBHGName { get; } = "不合格";

        /// <summary>处理意见</summary>
        public static string DatalibSolution { get; } = "Solution";
        /// <summary>
        /// Solution's entries copy the quality status pair exactly: the same codes HG and BHG and
        /// the same labels.
        /// </summary>
        public static string DatalibSolutionName { get; } = "处理意见";

        /// <summary>合格</summary>
        public static string DatalibSolutionHG { get; } = "HG";
        /// <summary>
        /// This has the same value as DatalibQltyStusHG, so comparing codes alone cannot tell a
        /// quality entry from a solution entry.
        /// </summary>
        public static string DatalibSolutionHGName { get; } = "合格";
        /// <summary>不合格</summary>
        public static string DatalibSolutionBHG { get; } = "BHG";
        /// <summary>
        /// Solution declares exactly two codes here, HG and BHG.
        /// </summary>
        public static string DatalibSolutionBHGName { get; } = "不合格";

        /// <summary>包装情况</summary>
        public static string DatalibPackCase { get; } = "PackCase";
        /// <summary>
        /// PackCase declares four codes: HG, BHG and two specific defects, YL and WR.
        /// </summary>
        public static string DatalibPackCaseName { get; } = "包装情况";
        /// <summary>合格</summary>
        public static string DatalibPackCaseHG { get; } = "HG";
        /// <summary>
        /// The same HG as in the quality and solution lists. Only the PackCase key separates it
        /// from them.
        /// </summary>
        public static string DatalibPackCaseHGName { get; } = "合格";
        /// <summary>不合格</summary>
        public static string DatalibPackCaseBHG { get; } = "BHG";
        public static string DatalibPackCaseBHGName { get; } = "不合格";
        /// <summary>雨淋</summary>
        public static string DatalibPackCaseYL { get; } = "YL";
        /// <summary>
        /// YL and WR name particular packaging defects, so they are kept apart from the general BHG
        /// code.
        /// </summary>
        public static string DatalibPackCaseYLName { get; } = "雨淋";
        /// <summary>污染</summary>
        public static string DatalibPackCaseWR { get; } = "WR";
        /// <summary>
        /// WR is the last of the four PackCase codes.
        /// </summary>
        public static string DatalibPackCaseWRName { get; } = "污染";

        /// <summary>外观质量</summary>
        public static string DatalibFaceCase { get; } = "FaceCase";
        /// <summary>
        /// FaceCase declares two codes, HG and BHG, with the same labels as the quality lists.
        /// </summary>
        public static string DatalibFaceCaseName { get; } = "外观质量";

        /// <summary>合格</summary>
        public static string DatalibFaceCaseHG { get; } = "HG";
        /// <summary>
        /// Another HG that holds the same text as the other categories' pass code.
        /// </summary>
        public static string DatalibFaceCaseHGName { get; } = "合格";
        /// <summary>不合格</summary>
        public static string DatalibFaceCaseBHG { get; } = "BHG";
        /// <summary>
        /// Another BHG that shares its value with the three other categories that use BHG.
        /// </summary>
        public static string DatalibFaceCaseBHGName { get; } = "不合格";

        /// <summary>不合格原因</summary>
        public static string DatalibUnqlfRsn { get; } = "UnqlfRsn";
        /// <summary>
        /// UnqlfRsn declares five codes: GQ, JXQ, BZPS, BZWR and BZBX.
        /// </summary>
        public static string DatalibUnqlfRsnName { get; } = "不合格原因";

        /// <summary>过期</summary>
        public static string DatalibUnqlfRsnGQ { get; } = "GQ";
        /// <summary>
        /// GQ is the only reason in this list that is not about near expiry or packaging.
        /// </summary>
        public static string DatalibUnqlfRsnGQName { get; } = "过期";

        /// <summary>近效期</summary>
        public static string DatalibUnqlfRsnJXQ { get; } = "JXQ";
        /// <summary>
        /// JXQ sits alongside GQ as a separate code, so near-expiry and expired stay distinct
        /// reasons.
        /// </summary>
        public static string DatalibUnqlfRsnJXQName { get; } = "近效期";

        /// <summary>包装破损</summary>
        public static string DatalibUnqlfRsnBZPS { get; } = "BZPS";
        /// <summary>
        /// The three BZ-prefixed codes that follow all describe packaging damage.
        /// </summary>
        public static string DatalibUnqlfRsnBZPSName { get; } = "包装破损";

        /// <summary>包装污染</summary>
        public static string DatalibUnqlfRsnBZWR { get; } = "BZWR";
        /// <summary>
        /// BZWR under UnqlfRsn and WR under PackCase are different codes in different categories,
        /// even though their labels overlap in meaning.
        /// </summary>
        public static string DatalibUnqlfRsnBZWRName { get; } = "包装污染";

        /// <summary>包装变形</summary>
        public static string DatalibUnqlfRsnBZBX { get; } = "BZBX";
        /// <summary>
        /// BZBX is the last of the five unqualified reasons.
        /// </summary>
        public static string DatalibUnqlfRsnBZBXName { get; } = "包装变形";

        /// <summary>验收结论</summary>
        public static string DatalibVerifyRst { get; } = "VerifyRst";
        /// <summary>
        /// VerifyRst declares three codes: TYRK, BTYRK and DDSH.
        /// </summary>
        public static string DatalibVerifyRstName { get; } = "验收结论";

        /// <summary>同意入库</summary>
        public static string DatalibVerifyRstTYRK { get; } = "TYRK";
        /// <summary>
        /// TYRK is a prefix of BTYRK only in reverse, so matching on a substring such as "TYRK"
        /// would also hit BTYRK.
        /// </summary>
        public static string DatalibVerifyRstTYRKName { get; } = "同意入库";
        /// <summary>不同意入库</summary>
        public static string DatalibVerifyRstBTYRK { get; } = "BTYRK";
        /// <summary>
        /// BTYRK is the negative counterpart of TYRK.
        /// </summary>
        public static string DatalibVerifyRstBTYRKName { get; } = "不同意入库";
        /// <summary>等待审核</summary>
        public static string DatalibVerifyRstDDSH { get; } = "DDSH";
        /// <summary>
        /// DDSH is the third outcome, next to accept and reject.
        /// </summary>
        public static string DatalibVerifyRstDDSHName { get; } = "等待审核";

        /// <summary>退货原因</summary>
        public static string DatalibRtnRsn { get; } = "RtnRsn";
        /// <summary>
        /// RtnRsn declares six return reason codes, from ZLBHG through QT.
        /// </summary>
        public static string DatalibRtnRsnName { get; } = "退货原因";

        /// <summary>质量不合格</summary>
        public static string DatalibRtnRsnZLBHG { get; } = "ZLBHG";
        /// <summary>
        /// ZLBHG under RtnRsn is distinct from BHG in the quality lists, although both refer to
        /// failing quality.
        /// </summary>
        public static string DatalibRtnRsnZLBHGName { get; } = "质量不合格";

        /// <summary>临近效期</summary>
        public static string DatalibRtnRsnLJXQ { get; } = "LJXQ";
        /// <summary>
        /// LJXQ here and JXQ under UnqlfRsn are different codes for different categories.
        /// </summary>
        public static string DatalibRtnRsnLJXQName { get; } = "临近效期";

        /// <summary>破损</summary>
        public static string DatalibRtnRsnPS { get; } = "PS";
        /// <summary>
        /// PS is a single broken-goods reason here, while UnqlfRsn splits packaging damage into
        /// three codes.
        /// </summary>
        public static string DatalibRtnRsnPSName { get; } = "破损";

        /// <summary>滞销</summary>
        public static string DatalibRtnRsnZX { get; } = "ZX";
        /// <summary>
        /// ZX is the only reason in this list that does not describe a defect or an expiry.
        /// </summary>
        public static string DatalibRtnRsnZXName { get; } = "滞销";

        /// <summary>供货商召回</summary>
        public static string DatalibRtnRsnGHSZH { get; } = "GHSZH";
        /// <summary>
        /// GHSZH covers returns that the supplier started.
        /// </summary>
        public static string DatalibRtnRsnGHSZHName { get; } = "供货商召回";

        /// <summary>其它</summary>
        public static string DatalibRtnRsnQT { get; } = "QT";
        /// <summary>
        /// QT here and QiTa among the goods types both carry the label 其它, but they are different
        /// codes in different categories.
        /// </summary>
        public static string DatalibRtnRsnQTName { get; } = "其它";

        /// <summary>退入处理结果</summary>
        public static string DatalibResult { get; } = "Result";
        /// <summary>
        /// Result, Pretreatment and LoReason declare only a key and a label. No entry codes for
        /// them are defined here.
        /// </summary>
        public static string DatalibResultName { get; } = "退入处理结果";

        /// <summary>退入预处理</summary>
        public static string DatalibPretreatment { get; } = "Pretreatment";
        /// <summary>
        /// This key-and-label pair also has no entry codes declared.
        /// </summary>
        public static string DatalibPretreatmentName { get; } = "退入预处理";

        /// <summary>损溢理由</summary>
        public static string DatalibLoReason { get; } = "LoReason";
        /// <summary>
        /// Loss and overflow reasons are keyed here, while the labels BreakageCN and OverflowCN are
        /// declared separately at the end.
        /// </summary>
        public static string DatalibLoReasonName { get; } = "损溢理由";


        /// <summary>部门设置</summary>
        public static string DatalibDept { get; } = "Dept";
        /// <summary>
        /// Dept is the last category whose label uses the Name suffix. The six categories after it
        /// pair their keys with CN-suffixed labels instead.
        /// </summary>
        public static string DatalibDeptName { get; } = "部门设置";

        /// <summary>特殊工种</summary>
        public static string DatalibWorkStyle { get; } = "WorkStyle";

        /// <summary>体检类型</summary>
        public static string DatalibCheckStyle { get; } = "CheckStyle";

        /// <summary>培训方式</summary>
        public static string DatalibTrainingStyle { get; } = "TrainingStyle";

        /// <summary>考核结果</summary>
        public static string DatalibTrainingResult { get; } = "TrainingResult";

        /// <summary>标准温度</summary>
        public static string DatalibStandardTemperature { get; } = "StandardTemperature";

        /// <summary>标准湿度</summary>
        public static string DatalibStandardDamp { get; } = "StandardDamp";

        /// <summary>特殊工种</summary>
        public static string DatalibWorkStyleCN { get; } = "工种";
        /// <summary>体检类型 </summary>
        public static string DatalibCheckStyleCN { get; } = "体检类型";
        /// <summary>培训方式 </summary>
        public static string DatalibTrainingStyleCN { get; } = "培训方式";
        /// <summary>考核结果 </summary>
        public static string DatalibTrainingResultCN { get; } = "考核结果";
        /// <summary>标准温度 </summary>
        public static string DatalibStandardTemperatureCN { get; } = "标准温度";
        /// <summary>标准湿度 </summary>
        public static string DatalibStandardDampCN { get; } = "标准湿度";

        /// <summary>采购订单</summary>
        public static string PrintTemplateModulePurchase { get; } = "采购订单";
        /// <summary>收货单</summary>
        public static string PrintTemplateModuleTakeover { get; } = "收货单";
        /// <summary>入库单</summary>
        public static string PrintTemplateModuleBuyin { get; } = "入库单";
        /// <summary>商品首营审批</summary>
        public static string PrintTemplateModuleGoodsFirstApv { get; } = "商品首营审批";
        /// <summary>企业首营审批</summary>
        public static string PrintTemplateModuleEntpFirstApv { get; } = "企业首营审批";
        /// <summary>清洁卫生检查记录</summary>
        public static string PrintTemplateModuleCleaningInspection { get; } = "清洁卫生检查记录";

        /// <summary>仪器设备登记表</summary>
        public static string PrintTemplateModuleDeviceRegister { get; } = "仪器设备登记";

        /// <summary>药品召回记录</summary>
        public static string PrintTemplateModuleDrugRecall { get; } = "药品召回记录";
        /// <summary>退货单</summary>
        public static string PrintTemplateModuleRtnout { get; } = "退货单";
        /// <summary>拒收单</summary>
        public static string PrintTemplateModuleReject { get; } = "拒收单";


        // ===== 民用零售小票模块 =====
        /// <summary>销售小票</summary>
        public static string PrintTemplateModuleSaleReceipt { get; } = "销售小票";
        /// <summary>退货小票</summary>
        public static string PrintTemplateModuleSaleReturnReceipt { get; } = "退货小票";
        /// <summary>医保小票</summary>
        public static string PrintTemplateModuleYbReceipt { get; } = "医保小票";
        /// <summary>医保退费小票</summary>
        public static string PrintTemplateModuleYbReturnReceipt { get; } = "医保退费小票";

        /// <summary>
        /// 小票模块类型常量
        /// </summary>
        public static string ReceiptTypeSale { get; } = "销售小票";
        /// <summary>
        /// This holds the same string as PrintTemplateModuleSaleReturnReceipt, just as
        /// ReceiptTypeSale matches PrintTemplateModuleSaleReceipt, so those pairs compare equal.
        /// </summary>
        public static string ReceiptTypeSaleReturn { get; } = "退货小票";
        /// <summary>
        /// The shift and daily receipt types have no PrintTemplateModule counterpart above.
        /// </summary>
        public static string ReceiptTypeShift { get; } = "交班单";
        /// <summary>
        /// Static initializers run in declaration order, so these four must stay above
        /// AllReceiptTypes. If they were moved below it, the array would capture nulls.
        /// </summary>
        public static string ReceiptTypeDaily { get; } = "日结单";

        /// <summary>所有小票模块类型</summary>
        public static string[] AllReceiptTypes { get; } =
        {
            ReceiptTypeSale, ReceiptTypeSaleReturn, ReceiptTypeShift, ReceiptTypeDaily,
        };

        /// <summary>普通养护</summary>
        public static string CommonMaintainCN { get; } = "普通养护";

        /// <summary>重点养护</summary>
        public static string MajorMaintainCN { get; } = "重点养护";

        /// <summary>长时间摆放养护</summary>
        public static string LongTimeMaintainCN { get; } = "长时间摆放养护";

        /// <summary>报损</summary>
        public static string BreakageCN { get; } = "报损";

        /// <summary>报溢</summary>
        public static string OverflowCN { get; } = "报溢";
    }
}
