/*
 * Plain property bags that carry one medical insurance session through the SDK layer, grouped by
 * concern: person, staff, request envelope, billing switches, settlement totals, prescription
 * signing, catalogue queries, time range, reversal ids and the returned output. None of the
 * classes has methods or validation, so every value is whatever the caller last assigned. Defaults
 * matter here. Several flags start true, several strings start empty or with a fixed code, and
 * every list and unannotated string starts null. SiOutput is the only class whose serialization is
 * customised, through Newtonsoft converters on its Obj and listObject members.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Medical.Abstractions.SDK.Context
{
    /// <summary>
    /// 医保会话（人员 + 人员上下文 + 告知 + 各业务入参）。
    /// 其余字段业务 SDK 调用之前由调用方设置。
    /// </summary>
    public class SiPersonContext
    {
        /// <summary>
        /// Every person field is a string, Age included, and none has an initializer, so an
        /// unfilled person context yields null for each of them rather than empty text.
        /// </summary>
        public string PersonalCode { get; set; }
        public string SsNumber { get; set; }
        public string INumber { get; set; }
        public string Name { get; set; }
        public string Sex { get; set; }
        public string Age { get; set; }
        public string PersonCategory { get; set; }
        public string PersonCategoryName { get; set; }
        public string SBJBJG { get; set; }
        /// <summary>
        /// Password and NewPassword are kept as plain strings in the same object as the identity
        /// fields.
        /// </summary>
        public string Password { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// Holds two name and number pairs for staff; all four start null.
    /// </summary>
    public class SiStaffContext
    {
        public string DocName { get; set; }
        public string DocNo { get; set; }
        public string YsName { get; set; }
        public string YsNo { get; set; }
    }

    /// <summary>
    /// 医保环境信封：每个 SDK 调用都需要的"外层信息"，不属于任何具体业务输入 DTO。
    /// </summary>
    public class SiInputEnvelope
    {
        /// <summary>
        /// infno, msgid, insutype and med_type have no default and stay null until set, unlike the
        /// two med_type variants that follow.
        /// </summary>
        public string infno { get; set; }
        public string msgid { get; set; }
        public string insutype { get; set; }
        public string med_type { get; set; }
        /// <summary>
        /// These two start with preset code strings, so they are filled even when the caller never
        /// touches them.
        /// </summary>
        public string med_type_ydgy { get; set; } = "41";
        public string med_type_mtmm { get; set; } = "14";
        public string insuplc_admdvs { get; set; }
        public string sign_no { get; set; }
        /// <summary>
        /// Each IsSign_ switch defaults to true, so a new envelope has all five turned on and a
        /// caller has to clear any it does not want.
        /// </summary>
        public bool IsSign_1901 { get; set; } = true;
        public bool IsSign_3301 { get; set; } = true;
        public bool IsSign_3302 { get; set; } = true;
        public bool IsSign_9102 { get; set; } = true;
        public bool IsSign_13XX { get; set; } = true;

        // 公共凭证相关
        public string mdtrt_cert_type { get; set; }
        public string mdtrt_cert_no { get; set; }
        public string card_sn { get; set; }
        public string psn_cert_type { get; set; }
        public string certno { get; set; }

        // 文件/对账关联
        public string omsgid { get; set; }
        /// <summary>
        /// The reconciliation fields, YearMonth and the time values included, are strings, so their
        /// format is whatever the caller puts in; nothing here parses or checks them.
        /// </summary>
        public string file_query_no { get; set; }
        public string filename { get; set; }
        public string fee_ocur_time { get; set; }
        public string YearMonth { get; set; }
        public string updt_time { get; set; }
    }

    /// <summary>
    /// Mixes three kinds of member: strings with no initializer that start null, strings preset to
    /// empty text or to "0", and bool switches. IsStandard, IsZcySensitive, IsVerifyProjectCode and
    /// the three IsAllow options start true, while the other switches start false. OpCardType
    /// starts as OperType.None.
    /// </summary>
    public class SiBillingContext
    {
        /// <summary>销售单号（_txtBillCode.Result 替代）。</summary>
        public string SaleNo { get; set; }

        /// <summary>扫码支付所得 QRCode（QRCodePay 业务如有）。</summary>
        public string QRCode { get; set; }

        /// <summary>OpenForm3513 弹窗过一遍的标志（Feinfo_2103 调用约束）。</summary>
        public bool IsUseFrmYBOP { get; set; }

        /// <summary>医保是否额外支付（混合支付）。</summary>
        public bool IsUserYBPay { get; set; }

        /// <summary>等同于 AllmedProMall.IsUseMixedSettle 值。</summary>
        public bool IsUseMixedSettle { get; set; }

        /// <summary>是否是慢病买药(普通)- 从商品表读取商品医保编码，不为空就为True</summary>
        public bool IsMtmm { get; set; }

        /// <summary>医保选药提交 dise_codg。</summary>
        public string dise_codg { get; set; }

        /// <summary>医保选药提交 dise_name。</summary>
        public string dise_name { get; set; }

        /// <summary>医保选药提交 warn_rslt_id。</summary>
        public string warn_rslt_id { get; set; }

        /// <summary>医保选药提交 dspo_way。</summary>
        public string dspo_way { get; set; }

        /// <summary>调配去向原因(明细级医保报文)。</summary>
        public string dspo_way_rea { get; set; }

        /// <summary>
        /// Starts as empty text rather than null, as do DzybCode, NotcToken and hosp_appr_flag
        /// further down.
        /// </summary>
        public string PrintTraceCodesText { get; set; } = "";
        public bool IsStandard { get; set; } = true;   // 药品目录接口类型
        /// <summary>
        /// Every new billing context starts with this false; nothing in the class resets it once
        /// set.
        /// </summary>
        public bool IsPreSettleDone { get; set; }      // 当日是否已预结算（billing_12101 后置 true）
        public bool IsZcySensitive { get; set; } = true; // 自主用药敏感信息上传开关
        public bool IsVerifyProjectCode { get; set; } = true;   // 第一次核验项目差异标记
        public string DzybCode { get; set; } = "";              // 电子医保编码（执行人员电智保凭证编号）
        public string NotcToken { get; set; } = "";             // 中台通知凭证令牌
        public string hosp_appr_flag { get; set; } = "";       // 备案标志

        /// <summary>处方外流标志(明细级医保报文)。</summary>
        public string rx_circ_flag { get; set; } = "0";

        // ==================== 清分处理字段 ====================
        /// <summary>授权人社会保障卡卡号</summary>
        public string autherCertno { get; set; }
        /// <summary>授权人姓名</summary>
        public string autherName { get; set; }
        /// <summary>医保绑卡人的身份证号</summary>
        public string userCertno { get; set; }
        /// <summary>医保绑卡人的姓名</summary>
        public string acctUserName { get; set; }
        /// <summary>授权人人员类别（职工、居民）</summary>
        public string autherinsuType { get; set; }
        /// <summary>个账支付金额</summary>
        public decimal acctPay { get; set; }
        /// <summary>就诊凭证类型：'01'身份证 '02'社保卡号</summary>
        public string auther_mdtrt_cert_type { get; set; }
        /// <summary>就诊凭证编号（身份证号码或社保卡号）</summary>
        public string auther_mdtrt_cert_no { get; set; }
        /// <summary>个账账户余额</summary>
        public decimal auther_balc { get; set; }
        /// <summary>人员类型</summary>
        public string auther_psn_type { get; set; }
        /// <summary>授权人编号（人员编号或社会保障号等）</summary>
        public string autherno { get; set; }

        // ==================== 门店医保选项 ====================
        /// <summary>是否探亲门店</summary>
        public bool IsTb { get; set; }
        /// <summary>是否省统筹本地门店</summary>
        public bool IsPtmz { get; set; }
        /// <summary>是否外购入门店</summary>
        public bool IsWgr { get; set; }

        // ==================== 备份预留字段 ====================
        /// <summary>识别前核验密码</summary>
        public bool IsVerifyPassBeforeReadcard { get; set; }
        /// <summary>
        /// acct_used_flag starts null and ConvertRate starts at 0 when not set.
        /// </summary>
        public string acct_used_flag { get; set; }
        public int ConvertRate { get; set; }
        /// <summary>类型标识字段</summary>
        public string Type { get; set; }

        // ==================== 卡号选项 ====================
        /// <summary>是否允许无卡登录</summary>
        public bool IsAllowNocard { get; set; } = true;
        /// <summary>是否允许修改PIN</summary>
        public bool IsAllowChangePIN { get; set; } = true;
        /// <summary>是否允许修改密码</summary>
        public bool IsAllowChangePass { get; set; } = true;
        /// <summary>操作卡类型</summary>
        public OperType OpCardType { get; set; } = OperType.None;
    }

    /// <summary>
    /// Money values are decimal, so sums keep exact cents; TotalCount is a separate int and is not
    /// derived from the amounts.
    /// </summary>
    public class SiSettlementContext
    {
        public decimal SbPay { get; set; }
        public decimal PerPay { get; set; }

        public decimal TotalAmt { get; set; }

        public int TotalCount { get; set; }

        /// <summary>本地库存流水号</summary>
        public string HospitalNumber { get; set; }
        public string SettlementNumber { get; set; }   // 1203 时由常规结算推得
        /// <summary>
        /// ClrType, ClrType_Lv2 and SetlTime are plain strings without defaults.
        /// </summary>
        public string ClrType { get; set; }
        public string ClrType_Lv2 { get; set; }

        /// <summary>复用字段：开关 1 时改写为"商家数字人民币红包-线上"等。</summary>
        public string ClrWay { get; set; }
        public string SetlTime { get; set; }
    }

    /// <summary>
    /// Every string member is initialised to empty text, so reads never give null unless a caller
    /// assigns one. epcList has no initializer and is null until a list is assigned, so check it
    /// before iterating.
    /// </summary>
    public class SiRxContext
    {
        /// <summary>授权处方号</summary>
        public string AuthRxno { get; set; } = "";
        /// <summary>处方电子签名令牌</summary>
        public string EpcToken { get; set; } = "";
        /// <summary>签名令牌有效时长(秒)</summary>
        public string ExpiresIn { get; set; } = "";
        /// <summary>处方签章二维码</summary>
        public string EpcQrcd { get; set; } = "";
        /// <summary>院内处方号</summary>
        public string HiRxno { get; set; } = "";
        /// <summary>处方追溯码</summary>
        public string RxTraceCode { get; set; } = "";
        /// <summary>处方签名/验签-处方信息(Base64)</summary>
        public string RxFile { get; set; } = "";
        /// <summary>处方验签返回结果节点[data]的[data]节点</summary>
        public string RxSignVerifySn { get; set; } = "";
        /// <summary>处方验签返回的证书序列号</summary>
        public string RxSignCertSn { get; set; } = "";
        /// <summary>处方验签返回的证书DN信息</summary>
        public string RxSignCertDn { get; set; } = "";
        /// <summary>审方药师电子签名令牌</summary>
        public string PharEcToken { get; set; } = "";
        /// <summary>审方药师身份凭证类型代码</summary>
        public string PharCertType { get; set; } = "";
        /// <summary>审方药师身份凭证号码</summary>
        public string PharCertno { get; set; } = "";
        /// <summary>审方药师姓名</summary>
        public string PharName { get; set; } = "";
        /// <summary>审方药师代码</summary>
        public string PharCode { get; set; } = "";
        /// <summary>处方点评意见</summary>
        public string RxChkOpnn { get; set; } = "";
        /// <summary>处方点评状态代码</summary>
        public string RxChkStasCodg { get; set; } = "";
        /// <summary>处方点评业务流水号</summary>
        public string RxChkBizSn { get; set; } = "";
        /// <summary>特药信息</summary>
        public string RxSpdInfo { get; set; } = "";
        /// <summary>门诊处方号(处方引用)</summary>
        public string RxId { get; set; } = "";

        /// <summary>销售退货 billing_13307 入参 selStooutSn，取退货根单号(SaleNo)回传。</summary>
        public string selStooutSn { get; set; } = "";

        /// <summary>每行商品对应处方条形码二维码数组。</summary>
        public List<Epc> epcList { get; set; }
    }

    /// <summary>
    /// GoodName starts as empty text while the other strings start null. page_num and page_size
    /// both start at 0, so a paged catalogue query has to set them before the first call.
    /// </summary>
    public class SiQueryContext
    {
        public string CountryCode { get; set; }
        public string CodeStr { get; set; }
        public string GoodName { get; set; } = "";
        public string GoodCode { get; set; }
        public string hilist_code { get; set; }
        public string version { get; set; }
        public string list_type { get; set; }   // 目录查询上下文（5205/1304/2305 共用）
        public string YbListTypeZYYP { get; set; }  // 中心药品目录节点 zyyp
        public string YbListTypeXY { get; set; }  // 中心药品目录节点 xy
        public int page_num { get; set; }       // 5205 分页页码，全遍历时递增
        public int page_size { get; set; }      // 5205 分页大小
    }

    /// <summary>
    /// Both ends are DateTime values and start at DateTime.MinValue; nothing here checks that
    /// StartTime is not after EndTime.
    /// </summary>
    public class SiTimeRange
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// Carries three identifiers for a reversal; all start null.
    /// </summary>
    public class SiReversalContext
    {
        /// <summary>清算账户撤销_记账申请记录_流水号</summary>
        public string clr_appy_record_id { get; set; }

        /// <summary>清算账户撤销_记账申请事件_标识</summary>
        public string clr_appy_evt_id { get; set; }

        /// <summary>科里周转撤销_记录申请_事件标识</summary>
        public string trac_appy_evt_id { get; set; }
    }

    /// <summary>
    /// Result carrier filled in after an SDK call. Obj and listObject hold untyped payloads. Their
    /// converter attributes make Newtonsoft.Json use those converters instead of its default
    /// handling when this object is serialized or read back.
    /// </summary>
    public class SiOutput
    {
        /// <summary>payload 对象，执行后回填，调用方按类型转换即可。</summary>
        [Newtonsoft.Json.JsonConverter(typeof(ObjWithTypeConverter))]
        public object Obj { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(ObjListWithTypeConverter))]
        public List<object> listObject { get; set; }

        /// <summary>
        /// There is no success flag in this class; Error and Message are the only status members
        /// and both start null.
        /// </summary>
        public string Error { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Paging counts for list results; both stay 0 when the call does not fill them.
        /// </summary>
        public int recordCounts { get; set; }
        public int pages { get; set; }

        // 以下仅业务平线需要，无需的时候为 Null：
        public Jalvanor.Erp.Models.YiBao.SdkDto.insuinfo insuinfo { get; set; }
        public Jalvanor.Erp.Models.YiBao.SdkDto.baseinfo baseinfo { get; set; }

        /// <summary>
        /// No list member in this class has an initializer, so a call that does not fill one leaves
        /// it null rather than empty.
        /// </summary>
        public List<Jalvanor.Erp.Models.YiBao.SdkDto.insuinfo> insuinfos { get; set; }
        public List<Jalvanor.Erp.Models.YiBao.SdkDto.idetinfo> idetinfos { get; set; }
        public List<DtoOutput_5301> feedetails { get; set; }
        public DtoOutput_5301 feedetail { get; set; }

        // 结算打印相关 (2102-打印清单)
        public setlinfo_2102 setlinfo { get; set; }
        public List<setldetail_2102> setldetail { get; set; }
        public List<print_detlcutinfo_2102> detlcutinfo { get; set; }
        public print_entinfo print_entinfo { get; set; }
        /// <summary>
        /// setlinfo_2101 is a separate member from setlinfo, which uses the 2102 type.
        /// </summary>
        public setlinfo_2101 setlinfo_2101 { get; set; }

        // 本地商品志入库(12101 入缓存，12102 入库存志)
        public List<YbBillLog> YbBillLog { get; set; }

        // 销售退货查询打印
        public DtoResult_2103 PrintSaleReturnInfo { get; set; }
        /// <summary>
        /// A single bill log for a sale-return printout, kept apart from the YbBillLog list.
        /// </summary>
        public YbBillLog PrintSaleReturnYbBillLog { get; set; }

        /// <summary>
        /// PrintModel and the three pay-channel strings start null.
        /// </summary>
        public YbSettlementPrintDto PrintModel { get; set; }
        public string PayCert { get; set; }
        public string PayChnlUserName { get; set; }
        public string PayChnlName { get; set; }

        // 个人信息号 OutParam["PsnInfo_Response"]，调用方写回 SiPersonContext。
        public string PsnInfo_Response { get; set; }


        public List<GoodsBaseinfoDto> GoodsBaseinfoList { get; set; }

        public List<SaleInfo> saleList { get; set; }

        // 批量销售上传(1206/1406/1605/1805)每月医保门诊报销记账·汇总行逐笔上传用。
        public List<YbBatchReportDto> ListBatch { get; set; }

        // 销售药品月度查询(1604)每月医保门诊报销记账·逐药比对用。
        // 与 ListBatch 分离是因 1604's 出参来自查询清单而非 LocalSaleBatchReport 的 fileId。
        public List<YbMoncodeReportDto> ListYbMonCodeReport { get; set; }
    }
}
