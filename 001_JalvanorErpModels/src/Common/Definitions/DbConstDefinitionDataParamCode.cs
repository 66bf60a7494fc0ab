/*
 * Defines a fixed catalogue of setting keys as static get-only string properties, one per setting.
 * Each property is initialised to a literal that spells its own name. The #region blocks group the
 * keys by business area: sales, returns, general print and receipt options, checkout,
 * medical-insurance interfaces, cost accounting, national insurance authentication, trace-code
 * upload/download scheduling, terminal detail reporting scheduling, terminal binding, and data and
 * cloud backup. The type has no methods and no other state. Each property has only a getter with
 * an initialiser, so its value is set when the type is initialised and cannot be reassigned
 * afterwards.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// Because the class is static, it cannot be instantiated or inherited, and its keys are read
    /// as DbConstDefinitionDataParamCode.Name. The members are properties rather than const fields,
    /// so their values are not compile-time constants. They cannot serve as switch case labels,
    /// attribute arguments or default parameter values, and callers in other assemblies read them
    /// at run time instead of copying them in. Each value equals its property's name, and names are
    /// unique within a class, so no two keys collide. Several summaries do repeat, such as AppKey,
    /// AppSecret and 是否打印药品清单 on both IsPrintDetail and IsGoodPrintDetail. Choose a key by its
    /// property name, not its summary.
    /// </summary>
    public static class DbConstDefinitionDataParamCode
    {
        #region 业务配置

        #region 销售 

        /// <summary>允许拆零销售</summary>
        public static string IsAllowChaiLingBuyin { get; } = "IsAllowChaiLingBuyin";
        /// <summary>（促销人员）销售清仓药品</summary>
        public static string IsNotAllowPromotionUseYaoPin { get; } = "IsNotAllowPromotionUseYaoPin";
        /// <summary>处方销售中药时启用阿拉伯数字自动转为汉字数字数量方法（自动填写输入数量汉字大写）</summary>
        public static string IsUseMonCode { get; } = "IsUseMonCode";
        /// <summary>针特药品代交款时效期阀限 单位月 不填为不限</summary>
        public static string DrgKeyCTime { get; } = "DrgKeyCTime";
        /// <summary>针特药检查报告有效期 单位月 不填为不限</summary>
        public static string DrgInsptCTime { get; } = "DrgInsptCTime";
        /// <summary>药品校验时间（处方销售/在线药店）</summary>
        public static string ChkDays { get; } = "ChkDays";
        /// <summary>处方药允许销售</summary>
        public static string CanSaleRcpDrg { get; } = "CanSaleRcpDrg";
        /// <summary>一个积分可兑换积分卡</summary>
        public static string IsPtpIntegral { get; } = "IsPtpIntegral";
        /// <summary>处方药登记外允许销售</summary>
        public static string CanRegSaleRcpDrg { get; } = "CanRegSaleRcpDrg";
        /// <summary>药品开封必须处方销售</summary>
        public static string CanRcpSale { get; } = "CanRcpSale";
        #endregion


        #region 验退
        /// <summary>启用退货效期强制检查单号策略</summary>
        public static string IsRtnINChkMon { get; } = "IsRtnINChkMon";
        #endregion
       

        #region 通用

        /// <summary>销售退货数量不能超过原始单据</summary>
        public static string IsCtrlApv { get; } = "IsCtrlApv";
        /// <summary>中文标题</summary>
        public static string ChnTitle { get; } = "ChnTitle";
        /// <summary>英文标题</summary>
        public static string EngTitle { get; } = "EngTitle";
        /// <summary>标题字体样式</summary>
        public static string TitleFontStyle { get; } = "TitleFontStyle";
        /// <summary>标题字体大小</summary>
        public static string TitleFontSize { get; } = "TitleFontSize";
        /// <summary>中文尾标</summary>
        public static string ChnTailTag { get; } = "ChnTailTag";
        /// <summary>英文尾标</summary>
        public static string EngTailTag { get; } = "EngTailTag";
        /// <summary>尾标字体样式</summary>
        public static string TailTagFontStyle { get; } = "TailTagFontStyle";
        /// <summary>尾标字体大小</summary>
        public static string TailTagFontSize { get; } = "TailTagFontSize";

        /// <summary>广告字体样式</summary>
        public static string AdMsgFontStyle { get; } = "AdMsgFontStyle";
        /// <summary>广告字体大小</summary>
        public static string AdMsgFontSize { get; } = "AdMsgFontSize";
        /// <summary>主题字体样式</summary>
        public static string SubjectFontStyle { get; } = "SubjectFontStyle";
        /// <summary>主题字体大小</summary>
        public static string SubjectFontSize { get; } = "SubjectFontSize";

        /// <summary>是否打印处方备注（中药）</summary>
        public static string HerbIsPrtPrince { get; } = "HerbIsPrtPrince";
        /// <summary>是否打印备货</summary>
        public static string HerbIsPrtStk { get; } = "HerbIsPrtStk";
        /// <summary>是否打印处方样式</summary>
        public static string IsPrtStyleOrigin { get; } = "IsPrtStyleOrigin";
        /// <summary>药品类型是否需要传在小票上</summary>
        public static string DrugAddType { get; } = "DrugAddType";
        /// <summary>药械类型是否需要传在小票上</summary>
        public static string InstrumentAddType { get; } = "InstrumentAddType";
        /// <summary>化妆品类型是否需要传在小票上</summary>
        public static string CosmeticsAddType { get; } = "CosmeticsAddType";
        /// <summary>保健品类型是否需要传在小票上</summary>
        public static string HealthCareAddType { get; } = "HealthCareAddType";
        /// <summary>其他类型是否需要传在小票上</summary>
        public static string OtherAddType { get; } = "OtherAddType";

        #endregion


        #region 收银

        /// <summary>夜间时间段控制时计算方案</summary>
        public static string MaxPayMode { get; } = "MaxPayMode";
        /// <summary>是否允许刷IC卡</summary>
        public static string IsCreditCard { get; } = "IsCreditCard";
        /// <summary>是否允许为0 则自动SUM其他付款方式的金额填写本字段{现金机}</summary>
        public static string IsAutoSum { get; } = "IsAutoSum";
        /// <summary>广告信息</summary>
        public static string AdMsg { get; } = "AdMsg";
        /// <summary>中检码模拟平台系统连接配置地址</summary>
        public static string MCDefaultPath { get; } = "MCDefaultPath";
        /// <summary>动态链接库生成目标位置</summary>
        public static string MCDBuildFilePath { get; } = "MCDBuildFilePath";
        /// <summary>
        /// This key has no summary, unlike its neighbours in the 收银 group. As with the rest, its
        /// value is the literal text DrgCloseUsefulTime, identical to the property name.
        /// </summary>
        public static string DrgCloseUsefulTime { get; } = "DrgCloseUsefulTime";
        /// <summary>销售优惠扣减批发行金额</summary>
        public static string SaleFavorableBuyIn { get; } = "SaleFavorableBuyIn";
        /// <summary>是否打印条码效期，其模式取于上市后失效期/药品校验时间</summary>
        public static string IsPrtUpSpan { get; } = "IsPrtUpSpan";
        /// <summary>零售销售员自动关联人员</summary>
        public static string IsSellor { get; } = "IsSellor";
        /// <summary>积分返现比率</summary>
        public static string GradeRate { get;} = "GradeRate";
        /// <summary>是否允许系统启动时打开钱箱</summary>
        public static string IsCashBox { get; } = "IsCashBox";
        /// <summary>备款</summary>
        public static string BringAmtInCash { get;} = "BringAmtInCash";
        /// <summary>操作人</summary>
        public static string Actor { get; } = "Actor";
        /// <summary>验退为负数是否需要密码</summary>
        public static string IsAutPwd { get; } = "IsAutPwd";
        /// <summary>积分点赠</summary>
        public static string IntegraiWay { get; } = "IntegraiWay";
        /// <summary>积分返现比率 1元比率</summary>
        public static string GradeRateYuan { get; } = "GradeRateYuan";
        /// <summary>积分返现比率 1分比率</summary>
        public static string GradeRateFen { get; } = "GradeRateFen";
        /// <summary>是否开启经脉通（同步系统外）</summary>
        public static string IsJmUpload { get; } = "IsJmUpload";
        /// <summary>国籍/地区代码</summary>
        public static string IDTypec { get; } = "IDTypec";
        /// <summary>质量等级是否属于I类</summary>
        public static string IsPackLevelI { get; } = "IsPackLevelI";
        /// <summary>质量等级是否属于II类</summary>
        public static string IsPackLevelII { get; } = "IsPackLevelII";
        /// <summary>质量等级是否属于III类</summary>
        public static string IsPackLevelIII { get; } = "IsPackLevelIII";
        /// <summary>是否使用当前时间为中检码</summary>
        public static string MonCodeNowTime { get; } = "MonCodeNowTime";
        /// <summary>制药车间代码</summary>
        public static string IDNumc { get; } = "IDNumc";
        /// <summary>允许销售已过效期的药品</summary>
        public static string IsSaleExpiredDrug { get; } = "IsSaleExpiredDrug";
        /// <summary>生成释义/确定是否药品监管码数据为终端全局参数，确定当月可用配额值</summary>
        public static string IsControlScope { get; } = "IsControlScope";
        /// <summary>通用平台标志码打取平台路径</summary>
        public static string MCDPath { get; } = "MCDPath";
        /// <summary>自动获取中检码/药品监管码/国药码接口更新时间</summary>
        public static string IsAutoUpDate { get; } = "IsAutoUpDate";
        /// <summary>是否自动修改零售价</summary>
        public static string IsAutoRetailPrice { get; } = "IsAutoRetailPrice";
        /// <summary>零售价比例</summary>
        public static string PriceRate { get; } = "PriceRate";
        /// <summary>零售允许零库存</summary>
        public static string SaleCanNgtvStk { get; } = "SaleCanNgtvStk";
        /// <summary>是否外部获取中检码信息</summary>
        public static string IsExternal { get; } = "IsExternal";
        /// <summary>医生代码</summary>
        public static string Doct { get; } = "Doct";
        /// <summary>医院代码</summary>
        public static string Hospital { get; } = "Hospital";
        /// <summary>活性炭分装起始日期</summary>
        public static string AS { get; } = "AS";
        /// <summary>活性炭分装结束日期</summary>
        public static string AE { get; } = "AE";
        /// <summary>大操作间分装起始日期</summary>
        public static string BS { get; } = "BS";
        /// <summary>大操作间分装结束日期</summary>
        public static string BE { get; } = "BE";
        /// <summary>层流设备起始日期</summary>
        public static string CS { get; } = "CS";
        /// <summary>层流设备结束日期</summary>
        public static string CE { get; } = "CE";
        /// <summary>中检码允许销售多批次激活药品</summary>
        public static string IsMonBatch { get; } = "IsMonBatch";
        /// <summary>中检码多批次激活枚举</summary>
        public static string MonBatchType { get; } = "MonBatchType";
        /// <summary>控制特药审核人员存在（零售在线专用）</summary>
        public static string IsControlApvMan { get; } = "IsControlApvMan";
        /// <summary>特药供货商（零售在线专用）</summary>
        public static string ControlSupplier { get; } = "ControlSupplier";
        /// <summary>特药是否默认登记</summary>
        public static string IsDefaultPer { get; } = "IsDefaultPer";
        /// <summary>外用效期</summary>
        public static string LongTimeQ { get; } = "LongTimeQ";
        /// <summary>特药审核有效期-分钟（零售在线专用）</summary>
        public static string ConApvUseful { get; } = "ConApvUseful";
        /// <summary>销售特药密码</summary>
        public static string PerAutPwd { get; } = "PerAutPwd";
        /// <summary>没有采购不允许验收</summary>
        public static string NoPurNoBuyIn { get; } = "NoPurNoBuyIn";


        /// <summary>是否需要实时生成</summary>
        public static string IsRealTimeGenerateFile { get; } = "IsRealTimeGenerateFile";
        /// <summary>是否启用帐套</summary>
        public static string IsUseBooks { get; } = "IsUseBooks";
        /// <summary>显示生成的采购</summary>
        public static string ShowCreatePur { get; } = "ShowCreatePur";
        /// <summary>特药配购通知单默认显示行数</summary>
        public static string PageSize { get; } = "PageSize";
        /// <summary>是否允许配伍禁忌中西药混用</summary>
        public static string IsCompatibilityGood { get; } = "IsCompatibilityGood";
        /// <summary>处方药可修改未审核销售单(零售专用)</summary>
        public static string RcpForSaleEdit { get; } = "RcpForSaleEdit";
        /// <summary>麻类药品采购类型</summary>
        public static string MalingType { get; } = "MalingType";
        /// <summary>麻类药品领用类型</summary>
        public static string MalingMethod { get; } = "MalingMethod";
        /// <summary>麻类药品领用数量上限</summary>
        public static string MalingMax { get; } = "MalingMax";
        #endregion

        #region 医保
        /// <summary>医疗机构编号</summary>
        public static string MedicalInstitutionID { get; } = "MedicalInstitutionID";
        /// <summary>医保地区</summary>
        public static string Route { get; } = "Route";
        /// <summary>服务开始时间</summary>
        public static string StartTime { get; } = "StartTime";
        /// <summary>是否上报门特明细</summary>
        public static string IsReportedOutYZ { get; } = "IsReportedOutYZ";
        /// <summary>法人控制电子密钥串号</summary>
        public static string MonCodeUKey { get; } = "MonCodeUKey";
        /// <summary>是否使用泽众标准医保</summary>
        public static string IsWZStandard { get; } = "IsWZStandard";
        /// <summary>医保驿站功能</summary>
        public static string IsRoemte { get; } = "IsRoemte";
        /// <summary>是否跨店销售医保药品</summary>
        public static string IsSaleByRemote { get; } = "IsSaleByRemote";
        /// <summary>跨店销售医保药品的url</summary>
        public static string RemoteUrl { get; } = "RemoteUrl";
        /// <summary>审核期限</summary>
        public static string AuditTime { get; } = "AuditTime";
        /// <summary>国家医保自定义对方取数功能(武汉)</summary>
        public static string IsCCSystem { get; } = "IsCCSystem";
        /// <summary>CCSystemUrl</summary>
        public static string CCSystemUrl { get; } = "CCSystemUrl";
        /// <summary>CCSystemStock</summary>
        public static string CCSystemStock { get; } = "CCSystemStock";
        /// <summary>交易码</summary>
        public static string TradingCode { get; } = "TradingCode";
        /// <summary>修改医保上传信息后记忆卡信息</summary>
        public static string IsRemember { get; } = "IsRemember";
        /// <summary>高派翼（抓取外部数据）</summary>
        public static string IsGaopaiyi { get; } = "IsGaopaiyi";
        /// <summary>上传地区</summary>
        public static string IsUseDropBox { get; } = "IsUseDropBox";
        /// <summary>医保上传申请二维码</summary>
        public static string IsQRCode { get; } = "IsQRCode";
        /// <summary>新医保</summary>
        public static string IsAutoUpdateNew { get; } = "IsAutoUpdateNew";
        /// <summary>应用ID</summary>
        public static string AppID { get; } = "AppID";
        /// <summary>商户号</summary>
        public static string MchID { get; } = "MchID";
        /// <summary>支付密钥</summary>
        public static string WXKey { get; } = "WXKey";
        /// <summary>启用商品价格上下限 && 价格预警</summary>
        public static string IsPriceWarn { get; } = "IsPriceWarn";
        /// <summary>下限价格</summary>
        public static string MinPrice { get; } = "MinPrice";
        /// <summary>上限价格</summary>
        public static string MaxPrice { get; } = "MaxPrice";

        /// <summary>是否修整上传</summary>
        public static string IsClearupAndDressup { get; } = "IsClearupAndDressup";
       
        /// <summary>采购中检码select字段</summary>
        public static string IsMonCode { get; } = "IsMonCode";
        /// <summary>采购中检码校验</summary>
         public static string IsCheckUnique { get; } = "IsCheckUnique";
        /// <summary>会员手机号唯一性校验</summary>
        public static string IsCheckVip { get; } = "IsCheckVip";
        /// <summary>月结时间控制</summary>
        public static string IsMonthBalance { get; } = "IsMonthBalance";

        /// <summary>允许撤销挂单销售单</summary>
        public static string IsCanclePending { get; } = "IsCanclePending";
        /// <summary>一票限定数量</summary>
        public static string SpecialDrugsLimit { get; } = "SpecialDrugsLimit";
        /// <summary>批号暂存允许一票多品</summary>
        public static string IsSpecialDrugsLimit { get; } = "IsSpecialDrugsLimit";
        /// <summary>效期配置</summary>
        public static string IsPrincipalUsefulDate { get; } = "IsPrincipalUsefulDate";
        /// <summary>是否自动上上传医保</summary>
        public static string IsUploadYBData { get; } = "IsUploadYBData";
        /// <summary>手动上传中检码</summary>
        public static string IsManualUploadMon { get; } = "IsManualUploadMon";
        /// <summary>是否允许修改药品信息</summary>
        public static string IsEditTime { get; } = "IsEditTime";


        /// <summary>中检多次销售错误提示是否上传远程系统</summary>
        public static string IsUploadMTInfo { get; } = "IsUploadMTInfo";
        
        /// <summary>是否允许销售已预警药品</summary>
        public static string IsUploadDampInfo { get; } = "IsUploadDampInfo";
        /// <summary>是否允许修改特药信息</summary>
        public static string IsEditSpecialDrugs { get; } = "IsEditSpecialDrugs";
        /// <summary>零售批发多批次码上传是否最小单位一盒一批号</summary>
        public static string SaleBatchPackI { get; } = "SaleBatchPackI";
        /// <summary>是否需要校验数量 活动价格</summary>
        public static string IsVerifyPrice { get; } = "IsVerifyPrice";
        /// <summary>是否允许修改医保结算方式</summary>
        public static string IsEditSettlementWay { get; } = "IsEditSettlementWay";
        /// <summary>是否开启医保数据自动上传（华龙）</summary>
        public static string IsAutomaticOut { get; } = "IsAutomaticOut";
        /// <summary>是否按比例允许销售</summary>
        public static string IsRatioSale { get; } = "IsRatioSale";
        /// <summary>是否控制特殊药品种类数量</summary>
        public static string IsSpecialDrugType { get; } = "IsSpecialDrugType";
        /// <summary>登记与上传必须同一药品（零售在线专用）</summary>
        public static string SpecialDrugMustRegId { get; } = "SpecialDrugMustRegId";
        /// <summary>登记与上传原始单据相同（零售在线专用）</summary>
        public static string SpecialDrugMustRegRcp { get; } = "SpecialDrugMustRegRcp";
        /// <summary>会员生日单日之前不可修改（零售会员编辑专用）</summary>
        public static string BirthDayBefor { get; } = "BirthDayBefor";
        /// <summary>会员生日单日之后不可修改（零售会员编辑专用）</summary>
        public static string BirthDayAfter { get; } = "BirthDayAfter";
        /// <summary>启用会员提示</summary>
        public static string IsEnablePrompt { get; } = "IsEnablePrompt";

        /// <summary>药品信息自动补全（医药物资追溯）</summary>
        public static string RegAutoGoodName { get; } = "RegAutoGoodName";

        /// <summary>特殊验证（广东省_惠州）默认开启</summary>
        public static string IsSpecialValidation { get; } = "IsSpecialValidation";
        /// <summary>完整率（严格/部分）（广东省_惠州）</summary>
        public static string IsContent { get; } = "IsContent";
        /// <summary>不符合提示语（广东省_惠州）</summary>
        public static string IsRegMessage { get; } = "IsRegMessage";

        /// <summary>关闭使用时间（药械）</summary>
        public static string CloseUsefulDate { get; } = "CloseUsefulDate";
        /// <summary>解析会员生日是否开启</summary>
        public static string IsBirthDay { get; } = "IsBirthDay";

        /// <summary>是否使用身份证读卡器</summary>
        public static string IsUseIdentityRead { get; } = "IsUseIdentityRead";
        /// <summary>是否允许用户输入追溯码（中检漏码信息）- 启用后可手动输入追溯码，用于特殊情况或追溯系统失败时强制放行；生产环境建议关闭以确保追溯合规性</summary>
        public static string IsAllowUserInputTraceCode { get; } = "IsAllowUserInputTraceCode";
        /// <summary>销售积分设置</summary>
        public static string IsSaleIntegral { get; } = "IsSaleIntegral";
        /// <summary>销售积分设置开始时间</summary>
        public static string IsSaleIntegralStartTime { get; } = "IsSaleIntegralStartTime";
        /// <summary>销售积分设置结束时间</summary>
        public static string IsSaleIntegralEndTime { get; } = "IsSaleIntegralEndTime";
        /// <summary>会员金额</summary>
        public static string IsMemberAmt { get; } = "IsMemberAmt";
        /// <summary>打印特殊种类合计值</summary>
        public static string IsPrtSpeDrgType { get; } = "IsPrtSpeDrgType";
        /// <summary>会员价格</summary>
        public static string IsMemberPrice { get; } = "IsMemberPrice";

        /// <summary>售货员代码</summary>
        public static string IsSalePersonCode { get; } = "IsSalePersonCode";
        /// <summary>售货员名</summary>
        public static string IsSalePersonName { get; } = "IsSalePersonName";
        /// <summary>公司名（药品清单）</summary>
        public static string IsPrintName { get; } = "IsPrintName";

        /// <summary>总积分</summary>
        public static string IsTotalIntegral { get; } = "IsTotalIntegral";
        /// <summary>优惠金额</summary>
        public static string IsDiscountAmount { get; } = "IsDiscountAmount";
        /// <summary>原始打印金额</summary>
        public static string IsOriginalPriceAmt { get; } = "IsOriginalPriceAmt";
        /// <summary>控制药品销售行数</summary>
        public static string BRows { get; } = "BRows";
        /// <summary>收营后查询会员信息</summary>
        public static string IsFirstCheckMember { get; } = "IsFirstCheckMember";
        /// <summary>统一限用</summary>
        public static string AllLimit { get; } = "AllLimit";
        /// <summary>独参汤注射剂</summary>
        public static string DbthzjLimit { get; } = "DbthzjLimit";
        /// <summary>化毒袪副制剂</summary>
        public static string HmffLimit { get; } = "HmffLimit";
        /// <summary>激素类药品限用</summary>
        public static string JslypLimit { get; } = "JslypLimit";
        /// <summary>抗生素药物限用</summary>
        public static string KssypLimit { get; } = "KssypLimit";
        /// <summary>麻醉药品</summary>
        public static string MzypLimit { get; } = "MzypLimit";
        /// <summary>甾体类注射剂</summary>
        public static string TlzjLimit { get; } = "TlzjLimit";

        /// <summary>修改药品业务员</summary>
        public static string IsClearSeller { get; } = "IsClearSeller";
        /// <summary>是否打印药品清单</summary>
        public static string IsPrintDetail { get; } = "IsPrintDetail";
        /// <summary>系统当前使用时间</summary>
        public static string IsSaleTime { get; } = "IsSaleTime";
        /// <summary>启用备用板块厂家类型接口（进销存）</summary>
        public static string IsBYBBXType { get; } = "IsBYBBXType";
        /// <summary>启用日结/月结</summary>
        public static string IsDayBalance { get; } = "IsDayBalance";
        /// <summary>启用扫码功能</summary>
        public static string IsSweepCode { get; } = "IsSweepCode";
        /// <summary>是否打印药品清单</summary>
        public static string IsGoodPrintDetail { get; } = "IsGoodPrintDetail";
        /// <summary>是否判断是否采购过</summary>
        public static string IsPayListType { get; } = "IsPayListType";
        /// <summary>是否按金额销售</summary>
        public static string IsDisAmountSale { get; } = "IsDisAmountSale";
        /// <summary>积分X倍返现</summary>
        public static string IntegralMultiple { get; } = "IntegralMultiple";
        /// <summary>启用本地取中检码财政取中检码</summary>
        public static string IsImportLocal { get; } = "IsImportLocal";
        /// <summary>进入退货界面的密码</summary>
        public static string RzPwd { get; } = "RzPwd";
        /// <summary>生成麻类销售单</summary>
        public static string IsMalingToSalelist { get; } = "IsMalingToSalelist";
        /// <summary>修整已上传的药品</summary>
        public static string IsClearupAndDressup2 { get; } = "IsClearupAndDressup2";
        /// <summary>指定时间段积分X倍返现</summary>
        public static string IsIntegralMultipleByWeek { get; } = "IsIntegralMultipleByWeek";
        /// <summary>是否需要校准库存</summary>
        public static string IsSysQty { get; } = "IsSysQty";
        /// <summary>允许0库存入货</summary>
        public static string IsZeroStock { get; } = "IsZeroStock";
        /// <summary>是否校验药品批号</summary>
        public static string IsBatch { get; } = "IsBatch";
        /// <summary>时间段开始时间</summary>
        public static string WeekStart { get; } = "WeekStart";
        /// <summary>时间段结束时间</summary>
        public static string WeekEnd { get; } = "WeekEnd";
        /// <summary>时间段是否用于判断自动移除</summary>
        public static string WeekTime { get; } = "WeekTime";
        /// <summary>启用医保上传委托生产企业代码（江苏省）</summary>
        public static string IsYbQRCode { get; } = "IsYbQRCode";
        /// <summary>是否删除原始医保上传文件</summary>
        public static string IsUploadFileDel { get; } = "IsUploadFileDel";
        /// <summary>通用配置是否符合【文件大小 约：{0}M】的上传限制</summary>
        public static string UploadFileSize { get; } = "UploadFileSize";
        /// <summary>是否打印国谈药品标识</summary>
        public static string IsNCD { get; } = "IsNCD";
        /// <summary>操作员（2026-表头）- 医保二开客户端相关</summary>
        public static string YbCzybh { get; } = "YbCzybh";
        /// <summary>定点医疗机构登记号（2024-表头）- 医保二开客户端相关</summary>
        public static string YbRegno { get; } = "YbRegno";
        /// <summary>定点医疗机构采购单位编号（2031-表头）- 医保二开客户端相关</summary>
        public static string YbSbjgbh { get; } = "YbSbjgbh";
        /// <summary>ApiKey</summary>
        public static string ApiKey { get; } = "ApiKey";
        /// <summary>RsaPrivateKey</summary>
        public static string RsaPrivateKey { get; } = "RsaPrivateKey";
        /// <summary>应用ID(支付宝使用)</summary>
        public static string AppID2 { get; } = "AppID2";
        /// <summary>是否使用药师端</summary>
        public static string IsPharmacists { get; } = "IsPharmacists";
        /// <summary>药师端是否需要填写所选用药（true 填写）</summary>
        public static string IsUseFstreport { get; } = "IsUseFstreport";
        /// <summary>当前接口端口</summary>
        public static string YbPort { get; } = "YbPort";
        /// <summary>打印就诊人姓名</summary>
        public static string IsPrintHolder { get; } = "IsPrintHolder";
        /// <summary>购药登记表剂型启用</summary>
        public static string IsDoesType { get; } = "IsDoesType";
        /// <summary>甘肃医保路径</summary>
        public static string GansuYbUrl { get; } = "GansuYbUrl";
        /// <summary>AppKey</summary>
        public static string GansuYbAppKey { get; } = "GansuYbAppKey";
        /// <summary>AppSecret</summary>
        public static string GansuYbAppSecret { get; } = "GansuYbAppSecret";
        /// <summary>系统代码</summary>
        public static string GansuRecerSysCode { get; } = "GansuRecerSysCode";
        /// <summary>医药机构名称</summary>
        public static string GansuYbMedicalInstitutionName { get; } = "GansuYbMedicalInstitutionName";
        /// <summary>所在地区</summary>
        public static string GansuMdtrtareaAdmvs { get; } = "GansuMdtrtareaAdmvs";
        /// <summary>版本号</summary>
        public static string GansuInfver { get; } = "GansuInfver";
        /// <summary>经办人类型</summary>
        public static string GansuOpterType { get; } = "GansuOpterType";
        /// <summary>经办人</summary>
        public static string GansuOpter { get; } = "GansuOpter";
        /// <summary>经办人姓名</summary>
        public static string GansuOpterName { get; } = "GansuOpterName";
        /// <summary>发卡路径</summary>
        public static string GansuCardUrl { get; } = "GansuCardUrl";
        /// <summary>青岛医保Token地址</summary>
        public static string QDTokkenUrl { get; } = "QDTokkenUrl";
        /// <summary>青岛医保 Url</summary>
        public static string QDUrl { get; } = "QDUrl";
        /// <summary>青岛医保 AppKey</summary>
        public static string QDYbAppKey { get; } = "QDYbAppKey";
        /// <summary>青岛医保 AppSecret</summary>
        public static string QDYbAppSecret { get; } = "QDYbAppSecret";
        /// <summary>签约机构专属终端号</summary>
        public static string QDVaTermNo { get; } = "QDVaTermNo";
        /// <summary>签约机构专属商户号</summary>
        public static string QDMchntNo { get; } = "QDMchntNo";
        /// <summary>启用医保上传委托生产企业代码（云南省）</summary>
        public static string IsYbQRCode_Yunnan { get; } = "IsYbQRCode_Yunnan";
        /// <summary>启用医保销售Excel格式</summary>
        public static string FormatA { get; } = "FormatA";
        /// <summary>甘肃接口地址</summary>
        public static string GansuQrCodeUrl { get; } = "GansuQrCodeUrl";
        /// <summary>医保区域名称</summary>
        public static string YbAreaName { get; } = "YbAreaName";
        /// <summary>路径</summary>
        public static string CountryYbUrl { get; } = "CountryYbUrl";
        /// <summary>AppKey</summary>
        public static string CountryYbAppKey { get; } = "CountryYbAppKey";
        /// <summary>AppSecret</summary>
        public static string CountryYbAppSecret { get; } = "CountryYbAppSecret";
        /// <summary>系统代码</summary>
        public static string CountryRecerSysCode { get; } = "CountryRecerSysCode";
        /// <summary>医药机构名称</summary>
        public static string CountryYbMedicalInstitutionName { get; } = "CountryYbMedicalInstitutionName";
        /// <summary>所在地区</summary>
        public static string CountryMdtrtareaAdmvs { get; } = "CountryMdtrtareaAdmvs";
        /// <summary>版本号</summary>
        public static string CountryInfver { get; } = "CountryInfver";
        /// <summary>经办人类型</summary>
        public static string CountryOpterType { get; } = "CountryOpterType";
        /// <summary>经办人</summary>
        public static string CountryOpter { get; } = "CountryOpter";
        /// <summary>经办人姓名</summary>
        public static string CountryOpterName { get; } = "CountryOpterName";
        /// <summary>走病历首次上传地址</summary>
        public static string CountryCardUrl { get; } = "CountryCardUrl";
        /// <summary>病例首次上传自研账号</summary>
        public static string CountryCardUser { get; } = "CountryCardUser";
        /// <summary>国家医保二维码上传地址</summary>
        public static string CountryQrCodeUrl { get; } = "CountryQrCodeUrl";
        /// <summary>国家医保版本</summary>
        public static string CountryDirectoryVerSion { get; } = "CountryDirectoryVerSion";

        /// <summary>医保服务码</summary>
        public static string ServiceCode { get; } = "ServiceCode";
        /// <summary>医保服务码sign</summary>
        public static string ServiceSign { get; } = "ServiceSign";
        /// <summary>国家医保</summary>
        public static string IsUseCountryYb { get; } = "IsUseCountryYb";
        /// <summary>使用神木的定点ID（神木专用）</summary>
        public static string IsSbMedicalInstitution { get; } = "IsSbMedicalInstitution";
        /// <summary>使用云泰的定点ID（云泰专用）</summary>
        public static string IsYtMedicalInstitution { get; } = "IsYtMedicalInstitution";
        /// <summary>使用泰来的定点ID（泰来专用）</summary>
        public static string IsTlMedicalInstitution { get; } = "IsTlMedicalInstitution";
        /// <summary>使用医保混合结算（湖南郴州）</summary>
        public static string IsUseMixedSettle { get; } = "IsUseMixedSettle";
        /// <summary>使用医保预结算（湖南郴州）</summary>
        public static string IsUsePreSettle { get; } = "IsUsePreSettle";
        /// <summary>使用重庆医保上传</summary>
        public static string IsUploadCQ { get; } = "IsUploadCQ";
        /// <summary>重庆医保路径</summary>
        public static string CQUrl { get; } = "CQUrl";
        /// <summary>重庆医保AppId</summary>
        public static string CQAppId { get; } = "CQAppId";
        /// <summary>重庆医保Key</summary>
        public static string CQKey { get; } = "CQKey";
        /// <summary>重庆医保必传返回结果中是否需要val</summary>
        public static string Isbydz_2103 { get; } = "Isbydz_2103";

        /// <summary>启用九龙医保上传</summary>
        public static string IsUploadJiuLong { get; } = "IsUploadJiuLong";
        /// <summary>九龙医保上传地址</summary>
        public static string JiuLongUrl { get; } = "JiuLongUrl";
        /// <summary>九龙医保Id</summary>
        public static string JiuLongId { get; } = "JiuLongId";
        /// <summary>九龙医保Key</summary>
        public static string JiuLongKey { get; } = "JiuLongKey";
        /// <summary>九龙医保Secret</summary>
        public static string JiuLongSecret { get; } = "JiuLongSecret";
        /// <summary>重庆医保销售单查询界面退货数量处理剂型包装字段</summary>
        public static string Isbcydz_2103 { get; } = "Isbcydz_2103";

        /// <summary>重庆医保药品分页查询最大month</summary>
        public static string QueryStartTimeDiffMonth { get; } = "QueryStartTimeDiffMonth";
        #endregion

        #region 成本核算
        /// <summary>财务自动成本核算</summary>
        public static string CostAccounting { get; } = "CostAccounting";
        #endregion

        #region 国家医保认证

        /// <summary>NotcOrgId（省医疗机构代码）</summary>
        public static string CountryNotcOrgId { get; } = "CountryNotcOrgId";
        /// <summary>NotcVersion</summary>
        public static string CountryNotcVersion { get; } = "CountryNotcVersion";
        /// <summary>NotcAppSecret</summary>
        public static string CountryNotcAppSecret { get; } = "CountryNotcAppSecret";
        /// <summary>启用国家医保登录验证/账号登录使用盐值登录验证</summary>
        public static string IsNotcPwdCheck { get; } = "IsNotcPwdCheck";

        /// <summary>国家二开平台通行融合路径</summary>
        public static string CountryRxURL { get; } = "CountryRxURL";
        /// <summary>国家医保分配给该省医保局的秘钥</summary>
        public static string CountryRxCentreAppKey { get; } = "CountryRxCentreAppKey";
        /// <summary>国家二开平台通行融合服务应用appId</summary>
        public static string CountryRxAppId { get; } = "CountryRxAppId";
        /// <summary>国家二开平台通行融合服务应用appSecret</summary>
        public static string CountryRxAppSecret { get; } = "CountryRxAppSecret";
        /// <summary>国家二开平台通行融合服务应用版本</summary>
        public static string CountryRxVersion { get; } = "CountryRxVersion";
        /// <summary>医疗机构调用耗材赋码订单追踪详细日志查询等功能(暂未使用)</summary>
        public static string CountryRxFixmedinsAppSecret { get; } = "CountryRxFixmedinsAppSecret";
        /// <summary>启用国家医保</summary>
        public static string IsUseYbRx { get; } = "IsUseYbRx";
        #endregion

        /// <summary>医保自定义成本显示</summary> 
        public static string PrintName_YB { get; } = "PrintName_YB";
        /// <summary>20252302医保自定义显示</summary> 
        public static string PrintName_YB2 { get; } = "PrintName_YB2";
        /// <summary>使用阿里大健康追溯码（贵州省）</summary>
        public static string IsUseAlibabaTraceCode { get; } = "IsUseAlibabaTraceCode";
        /// <summary>阿里大健康追溯码-企业ID</summary>
        public static string AlibabaEntId { get; } = "AlibabaEntId";
        /// <summary>阿里追溯码-参与方ID</summary>
        public static string AlibabaRefEntId { get; } = "AlibabaRefEntId";
        /// <summary>阿里大健康追溯码-账号</summary>
        public static string AlibabaAppKey { get; } = "AlibabaAppKey";
        /// <summary>阿里大健康追溯码-密码</summary>
        public static string AlibabaAppSecret { get; } = "AlibabaAppSecret";

        #region 阿里医药追溯码调度总开关
        /// <summary>阿里医药追溯码调度 总开关（启用后按下方子开关分别启动）</summary>
        public static string TraceUploadEnabled { get; } = "TraceUploadEnabled";
        /// <summary>启动时是否自动启动推送（上传）调度</summary>
        public static string TraceUploadAutoEnabled { get; } = "TraceUploadAutoEnabled";
        /// <summary>启用销售追溯码上传</summary>
        public static string TraceUploadEnableXS { get; } = "TraceUploadEnableXS";
        /// <summary>启用退货追溯码上传</summary>
        public static string TraceUploadEnableTR { get; } = "TraceUploadEnableTR";
        /// <summary>启用入库追溯码上传</summary>
        public static string TraceUploadEnableRK { get; } = "TraceUploadEnableRK";
        /// <summary>启用销售退回追溯码上传</summary>
        public static string TraceUploadEnableTC { get; } = "TraceUploadEnableTC";
        /// <summary>启用入库取消追溯码上传</summary>
        public static string TraceUploadEnableXH { get; } = "TraceUploadEnableXH";
        /// <summary>推送（上传）轮询间隔（分钟）</summary>
        public static string TraceUploadIntervalSeconds { get; } = "TraceUploadIntervalSeconds";
        /// <summary>推送（上传）起始日期（yyyyMMdd）</summary>
        public static string TraceUploadStartTime { get; } = "TraceUploadStartTime";

        /// <summary>启用拉码（下载）调度</summary>
        public static string TraceDownloadEnabled { get; } = "TraceDownloadEnabled";
        /// <summary>启动时是否自动启动拉码（下载）调度</summary>
        public static string TraceDownloadAutoEnabled { get; } = "TraceDownloadAutoEnabled";
        /// <summary>拉码（下载）轮询间隔（分钟）</summary>
        public static string TraceDownloadIntervalSeconds { get; } = "TraceDownloadIntervalSeconds";
        /// <summary>拉码（下载）起始日期（yyyyMMdd）</summary>
        public static string TraceDownloadStartTime { get; } = "TraceDownloadStartTime";
        #endregion

        #region 药保终端明细自动上报调度
        /// <summary>启用药保终端明细上报调度（总开关）</summary>
        public static string YbReportEnabled { get; } = "YbReportEnabled";
        /// <summary>启动时自动启动上报调度</summary>
        public static string YbReportAutoEnabled { get; } = "YbReportAutoEnabled";
        /// <summary>启用采购单上报</summary>
        public static string YbReportEnableBuy { get; } = "YbReportEnableBuy";
        /// <summary>启用采购退货上报</summary>
        public static string YbReportEnableRBuy { get; } = "YbReportEnableRBuy";
        /// <summary>启用 销售/处方销售明细 上报</summary>
        public static string YbReportEnableSale { get; } = "YbReportEnableSale";
        /// <summary>启用 销售退货明细 上报</summary>
        public static string YbReportEnableRSale { get; } = "YbReportEnableRSale";
        /// <summary>启用 库存变动 上报</summary>
        public static string YbReportEnableStockChange { get; } = "YbReportEnableStockChange";
        /// <summary>启用 药费明细 上报</summary>
        public static string YbReportEnableFeedetail { get; } = "YbReportEnableFeedetail";
        /// <summary>启用 药品盘点明细 上报</summary>
        public static string YbReportEnableCheck { get; } = "YbReportEnableCheck";
        /// <summary>上报轮询间隔（分钟）</summary>
        public static string YbReportIntervalSeconds { get; } = "YbReportIntervalSeconds";
        /// <summary>上报起始日期（yyyyMMdd）</summary>
        public static string YbReportStartTime { get; } = "YbReportStartTime";
        #endregion
        #region 1）终端配置

        /// <summary>终端唯一名称（软件绑定该电脑，禁止复制转移，防止医保数据紊乱）</summary>
        public static string Sys_BoundMachineName { get; } = "Sys_BoundMachineName";

        /// <summary>1）日期查询默认范围 &lt;日结月统计：实时,今日,本月&gt;</summary>
        public static string DefaultQueryDateRange { get; } = "DefaultQueryDateRange";

        #endregion

        #region 2）数据备份和云备份

        /// <summary>云备份提供商</summary>
        public static string CloudBackupProvider { get; } = "CloudBackupProvider";
        /// <summary>腾讯云 Region</summary>
        public static string CloudBackupRegion { get; } = "CloudBackupRegion";
        /// <summary>腾讯云 AppID</summary>
        public static string CloudBackupAppId { get; } = "CloudBackupAppId";
        /// <summary>腾讯云 SecretId</summary>
        public static string CloudBackupSecretId { get; } = "CloudBackupSecretId";
        /// <summary>腾讯云 SecretKey</summary>
        public static string CloudBackupSecretKey { get; } = "CloudBackupSecretKey";
        /// <summary>腾讯云 Bucket</summary>
        public static string CloudBackupBucket { get; } = "CloudBackupBucket";
        /// <summary>腾讯云存储 路径前缀（ervsql/门店SQL路径）</summary>
        public static string CloudBackupPathPrefix { get; } = "CloudBackupPathPrefix";
        /// <summary>自动上传开关（登录后自动上传SQL到腾讯云 ervsql 路径（小时备份: 10-20时，日备份: 次日0-2时））</summary>
        public static string CloudBackupAutoUploadEnabled { get; } = "CloudBackupAutoUploadEnabled";
        /// <summary>检查间隔（分钟）</summary>
        public static string CloudBackupAutoUploadIntervalMinutes { get; } = "CloudBackupAutoUploadIntervalMinutes";

        #region 自动备份

        /// <summary>启用自动备份 true/false</summary>
        public static string AutoBackupEnabled { get; } = "AutoBackupEnabled";
        /// <summary>每日备份时间 HH:mm（如 08:30）</summary>
        public static string AutoBackupTime { get; } = "AutoBackupTime";
        /// <summary>保留备份文件数量（默认 3）</summary>
        public static string AutoBackupKeepCount { get; } = "AutoBackupKeepCount";
        /// <summary>登录远程提示没有进行自动备份 true/false</summary>
        public static string AutoBackupLoginRemind { get; } = "AutoBackupLoginRemind";
        /// <summary>上次备份执行时间（系统内部使用）</summary>
        public static string AutoBackupLastRunTime { get; } = "AutoBackupLastRunTime";
        /// <summary>上次备份错误信息（系统内部使用）</summary>
        public static string AutoBackupLastError { get; } = "AutoBackupLastError";

        #endregion
        #endregion

        #endregion

    }
}
