/*
 * Builds the default system-parameter rows. Each static property creates a new DataParamEntity
 * from literal values, and AllDataParams collects those entities into one list the first time it
 * is read. Every entry takes both Code and Name from the same DbConstDefinitionDataParamCode
 * constant. Each entry stores its value as text and records a type tag in ValueDataType; the bool
 * rows here hold "0" or "1". The static TenantId is read each time an entity is constructed, so it
 * must be set before AllDataParams is first read; a later change reaches only entities fetched
 * afterwards through the individual properties. The list order matches neither the declaration
 * order nor the Id order, so no code should rely on position.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// 系统参数配置默认数据(系统参数的初始值)
    /// </summary>
    public class DbConstDefinitionDataParam
    {
        /// <summary>
        /// 租户标识(用于构建系统参数数据,例如迁移脚本)
        /// </summary>
        public static string TenantId { get; set; }
        /// <summary>
        /// The Lazy wrapper builds the list and its entities once, on the first read of
        /// AllDataParams. Its default thread-safe mode makes concurrent first reads share a single
        /// build. The entries come from property getters rather than static fields, so this
        /// initializer can name properties declared further down without reading uninitialised
        /// values. Each entity captures TenantId when it is built. For example, if TenantId is
        /// still null at the first read, every entry in the list keeps a null TenantId even after
        /// TenantId is set later.
        /// </summary>
        static readonly Lazy<List<DataParamEntity>> LazyAllDataParams = new Lazy<List<DataParamEntity>>(() => new List<DataParamEntity>()
        {
            DataParamIsUseMonCode,
            DataParamDrgKeyCTime,
            DataParamDrgInsptCTime,
            DataParamCanSaleRcpDrg,
            DataParamIsPtpIntegral,
            DataParamCanRegSaleRcpDrg,
            DataParamCanRcpSale,
            DataParamIsRtnINChkMon,
            DataParamIsCtrlApv,
            DataParamTitleFontStyle,
            DataParamTitleFontSize,
            DataParamTailTagFontStyle,
            DataParamTailTagFontSize,
            DataParamAdMsgFontStyle,
            DataParamAdMsgFontSize,
            DataParamSubjectFontStyle,
            DataParamSubjectFontSize,
            DataParamHerbIsPrtPrince,
            DataParamHerbIsPrtStk,
            DataParamIsPrtStyleOrigin,
            DataParamMaxPayMode,
            DataParamIsCreditCard,
            DataParamIsAutoSum,
            DataParamMCDefaultPath,
            DataParamMCDBuildFilePath,
            DataParamDrgCloseUsefulTime,
            DataParamSaleFavorableBuyIn,
            DataParamIsPrtUpSpan,
            DataParamIsSellor,
            DataParamGradeRate,
            DataParamIsCashBox,
            DataParamBringAmtInCash,
            DataParamActor,
            DataParamIsAutPwd,
            DataParamIntegraiWay,
            DataParamGradeRateYuan,
            DataParamGradeRateFen,
            DataParamIsJmUpload,
            DataParamIDTypec,
            DataParamIsPackLevelI,
            DataParamIsPackLevelII,
            DataParamIsPackLevelIII,
            DataParamMonCodeNowTime,
            DataParamIDNumc,
            DataParamIsSaleExpiredDrug,
            DataParamIsControlScope,
            DataParamMCDPath,
            DataParamIsAutoUpDate,
            DataParamIsAutoRetailPrice,
            DataParamPriceRate,
            DataParamSaleCanNgtvStk,
            DataParamIsExternal,
            DataParamDoct,
            DataParamHospital,
            DataParamAS,
            DataParamAE,
            DataParamBS,
            DataParamBE,
            DataParamCS,
            DataParamCE,
            DataParamIsMonBatch,
            DataParamMonBatchType,
            DataParamIsControlApvMan,
            DataParamControlSupplier,
            DataParamIsDefaultPer,
            DataParamLongTimeQ,
            DataParamConApvUseful,
            DataParamPerAutPwd,
            DataParamNoPurNoBuyIn,
            DataParamIsRealTimeGenerateFile,
            DataParamIsUseBooks,
            DataParamShowCreatePur,
            DataParamRegAutoGoodName,
            DataParamCloseUsefulDate,
            DataParamSaleBatchPackI,
            DataParamIsSpecialValidation,
            DataParamIsVerifyPrice,
            DataParamIsPrtSpeDrgType,
            DataParamIsMemberPrice,
            DataParamBRows,
            DataParamPageSize,
            DataParamMedicalInstitutionID,
            DataParamRoute,
            DataParamTradingCode,
            DataParamStartTime,
            DataParamMalingType,
            DataParamMalingMethod,
            DataParamMalingMax,
            DataParamIsRemember,
            DataParamIsUseDropBox,
            DataParamIsReportedOutYZ,
            DataParamMonCodeUKey,
            DataParamIsCompatibilityGood,
            DataParamRcpForSaleEdit,
            DataParamIsWZStandard,
            DataParamIsRoemte,
            DataParamIsGaopaiyi,
            DataParamIsQRCode,
            DataParamIsSaleByRemote,
            DataParamRemoteUrl,
            DataParamAuditTime,
            DataParamIsCCSystem,
            DataParamCCSystemUrl,
            DataParamCCSystemStock,
            DataParamIsEditSettlementWay,
            DataParamIsAutomaticOut,
            DataParamIsRatioSale,
            DataParamIsSpecialDrugType,
            DataParamIsEnablePrompt,
            DataParamIsContent,
            DataParamIsRegMessage,
            DataParamIsAutoUpdateNew,
            DataParamAppID,
            DataParamMchID,
            DataParamWXKey,
            DataParamIsPriceWarn,
            DataParamMinPrice,
            DataParamMaxPrice,
            DataParamIsClearupAndDressup,
            DataParamIsMonCode,
            DataParamBirthDayBefor,
            DataParamBirthDayAfter,
            DataParamIsBirthDay,
            DataParamIsUseIdentityRead,
            DataParamIsAllowUserInputTraceCode,
            DataParamIsSaleIntegral,
            DataParamIsSaleIntegralStartTime,
            DataParamIsSaleIntegralEndTime,
            DataParamIsSalePersonCode,
            DataParamIsSalePersonName,
            DataParamIsPrintName,
            DataParamIsTotalIntegral,
            DataParamIsCheckUnique,
            DataParamIsCheckVip,
            DataParamIsMonthBalance,
            DataParamIsCanclePending,
            DataParamSpecialDrugsLimit,
            DataParamIsSpecialDrugsLimit,
            DataParamIsPrincipalUsefulDate,
            DataParamIsUploadYBData,
            DataParamIsManualUploadMon,
            DataParamIsEditTime,
            DataParamIsUploadMTInfo,
            DataParamIsUploadDampInfo,
            DataParamIsEditSpecialDrugs,
            DataParamSpecialDrugMustRegId,
            DataParamSpecialDrugMustRegRcp,
            DataParamIsMemberAmt,
            DataParamIsDiscountAmount,
            DataParamIsDayBalance,
            DataParamIsFirstCheckMember,
            DataParamAllLimit,
            DataParamDbthzjLimit,
            DataParamHmffLimit,
            DataParamJslypLimit,
            DataParamKssypLimit,
            DataParamMzypLimit,
            DataParamTlzjLimit,
            DataParamIsSweepCode,
            DataParamIsClearSeller,
            DataParamIsOriginalPriceAmt,
            DataParamIsPrintDetail,
            DataParamIsSaleTime,
            DataParamIsBYBBXType,
            DataParamIsGoodPrintDetail,
            DataParamIsPayListType,
            DataParamIsDisAmountSale,
            DataParamIsIntegralMultipleByWeek,
            DataParamIsSysQty,
            DataParamIntegralMultiple,
            DataParamWeekStart,
            DataParamWeekEnd,
            DataParamWeekTime,
            DataParamIsImportLocal,
            DataParamIsYbQRCode,
            DataParamIsUseFstreport,
            DataParamIsDoesType,
            DataParamIsUploadFileDel,
            DataParamUploadFileSize,
            DataParamYbCzybh,
            DataParamYbRegno,
            DataParamYbSbjgbh,
            DataParamYbPort,
            DataParamIsPrintHolder,
            DataParamRzPwd,
            DataParamIsMalingToSalelist,
            DataParamIsClearupAndDressup2,
            DataParamIsZeroStock,
            DataParamIsBatch,
            DataParamIsNCD,
            DataParamApiKey,
            DataParamRsaPrivateKey,
            DataParamAppID2,
            DataParamIsPharmacists,
            DataParamIsYbQRCode_Yunnan,
            DataParamGansuYbUrl,
            DataParamGansuYbAppKey,
            DataParamGansuYbAppSecret,
            DataParamGansuRecerSysCode,
            DataParamGansuYbMedicalInstitutionName,
            DataParamGansuMdtrtareaAdmvs,
            DataParamGansuInfver,
            DataParamGansuOpterType,
            DataParamGansuOpter,
            DataParamGansuOpterName,
            DataParamGansuCardUrl,
            DataParamGansuQrCodeUrl,
            DataParamYbAreaName,
            DataParamSys_BoundMachineName,
            DataParamCountryYbUrl,
            DataParamCountryYbAppKey,
            DataParamCountryYbAppSecret,
            DataParamCountryRecerSysCode,
            DataParamCountryYbMedicalInstitutionName,
            DataParamCountryMdtrtareaAdmvs,
            DataParamCountryInfver,
            DataParamCountryOpterType,
            DataParamCountryOpter,
            DataParamCountryOpterName,
            DataParamCountryCardUrl,
            DataParamCountryCardUser,
            DataParamCountryQrCodeUrl,
            DataParamServiceCode,
            DataParamServiceSign,
            DataParamIsUseCountryYb,
            DataParamQDTokkenUrl,
            DataParamQDUrl,
            DataParamQDYbAppKey,
            DataParamQDYbAppSecret,
            DataParamQDVaTermNo,
            DataParamQDMchntNo,
            DataParamFormatA,
            DataParamIsSbMedicalInstitution,
            DataParamIsYtMedicalInstitution,
            DataParamIsTlMedicalInstitution,
            DataParamIsUseMixedSettle,
            DataParamIsUploadCQ,
            DataParamCQUrl,
            DataParamCQAppId,
            DataParamCQKey,
            DataParamIsUsePreSettle,
            DataParamIsbydz_2103,
            DataParamIsUploadJiuLong,
            DataParamJiuLongUrl,
            DataParamJiuLongId,
            DataParamJiuLongKey,
            DataParamJiuLongSecret,
            DataParamIsbcydz_2103,
            DataParamIsAllowChaiLingBuyin,
            DataParamIsAllowPromotionUseYaoPin,
            DataParamCountryDirectoryVerSion,
            DataParamCountryNotcOrgId,
            DataParamCountryNotcVersion,
            DataParamCountryNotcAppSecret,
            DataParamIsNotcPwdCheck,
            DataParamCountryRxURL,
            DataParamCountryRxCentreAppKey,
            DataParamCountryRxAppId,
            DataParamCountryRxAppSecret,
            DataParamCountryRxVersion,
            DataParamCountryRxFixmedinsAppSecret,
            DataParamIsUseYbRx,
            DataParamPrintName_YB,
            DataParamPrintName_YB2,
            DataParamAlibabaEntId,
            DataParamAlibabaRefEntId,
            DataParamAlibabaAppKey,
            DataParamAlibabaAppSecret,
            DataParamIsUseAlibabaTraceCode,
            DataParamDefaultQueryDateRange,
            DataParamCloudBackupProvider,
            DataParamCloudBackupRegion,
            DataParamCloudBackupAppId,
            DataParamCloudBackupSecretId,
            DataParamCloudBackupSecretKey,
            DataParamCloudBackupBucket,
            DataParamCloudBackupPathPrefix,
            DataParamCloudBackupAutoUploadEnabled,
            DataParamCloudBackupAutoUploadIntervalMinutes,
            DataParamAutoBackupEnabled,
            DataParamAutoBackupTime,
            DataParamAutoBackupKeepCount,
            DataParamAutoBackupLoginRemind,
            DataParamAutoBackupLastRunTime,
            DataParamAutoBackupLastError,
            DataParamTraceUploadEnabled,
            DataParamTraceUploadAutoEnabled,
            DataParamTraceUploadEnableXS,
            DataParamTraceUploadEnableTR,
            DataParamTraceUploadEnableRK,
            DataParamTraceUploadEnableTC,
            DataParamTraceUploadEnableXH,
            DataParamTraceUploadIntervalSeconds,
            DataParamTraceUploadStartTime,
            DataParamTraceDownloadEnabled,
            DataParamTraceDownloadAutoEnabled,
            DataParamTraceDownloadIntervalSeconds,
            DataParamTraceDownloadStartTime,
            DataParamYbReportEnabled,
            DataParamYbReportAutoEnabled,
            DataParamYbReportEnableBuy,
            DataParamYbReportEnableRBuy,
            DataParamYbReportEnableSale,
            DataParamYbReportEnableRSale,
            DataParamYbReportEnableStockChange,
            DataParamYbReportEnableFeedetail,
            DataParamYbReportEnableCheck,
            DataParamYbReportIntervalSeconds,
            DataParamYbReportStartTime,
        });

        /// <summary>
        /// 所有默认基础参数配置
        /// </summary>
        public static List<DataParamEntity> AllDataParams
        {
            // Returns the same List instance on every call, so an entry added, removed or edited
            // by one caller is seen by every later caller. Read a property directly when you need
            // a separate entity that carries the current TenantId.
            get { return LazyAllDataParams.Value; }
        }


        /// <summary>
        /// 是否使用监管码
        /// </summary>
        public static DataParamEntity DataParamIsUseMonCode
        {
            // Each read runs this getter again, so two reads give two distinct objects with equal
            // field values. Reference comparison between them is false, and changing one leaves
            // the other unchanged.
            get
            {
                // Seeded as bool "1" in both Value and DefaultValue, so the row starts switched
                // on. The Id is a literal, so every run produces the same key for this row.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000002"),
                    Code = DbConstDefinitionDataParamCode.IsUseMonCode,
                    Name = DbConstDefinitionDataParamCode.IsUseMonCode,
                    Comment = "是否使用监管码",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 药品重点养护时间
        /// </summary>
        public static DataParamEntity DataParamDrgKeyCTime
        {
            // Builds a new entity on each access and picks up TenantId at that moment, not at
            // class load.
            get
            {
                // Holds the integer 30 as text under the int tag. Value and DefaultValue match, so
                // the seeded row starts at its default. Parsing "30" as an int gives 30.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000003"),
                    Code = DbConstDefinitionDataParamCode.DrgKeyCTime,
                    Name = DbConstDefinitionDataParamCode.DrgKeyCTime,
                    Comment = "药品重点养护时间",
                    Value = "30",
                    DefaultValue="30",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 药品巡查养护时间
        /// </summary>
        public static DataParamEntity DataParamDrgInsptCTime
        {
            // Same construction pattern as the properties above: a new object, with the static
            // TenantId copied in on this call.
            get
            {
                // Holds the integer 3 as text under the int tag. It is a separate code and Id from
                // the key-maintenance interval above, which is seeded at 30.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000004"),
                    Code = DbConstDefinitionDataParamCode.DrgInsptCTime,
                    Name = DbConstDefinitionDataParamCode.DrgInsptCTime,
                    Comment = "药品巡查养护时间",
                    Value = "3",
                    DefaultValue="3",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否不允许销售处方药
        /// </summary>
        public static DataParamEntity DataParamCanSaleRcpDrg
        {
            // The Comment text words this flag as a prohibition, while the code constant is
            // CanSaleRcpDrg. The row is stored and looked up under that code.
            get
            {
                // Seeded "1" under the bool tag in both Value and DefaultValue. Read against the
                // Comment wording, that is the prohibition switched on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000007"),
                    Code = DbConstDefinitionDataParamCode.CanSaleRcpDrg,
                    Name = DbConstDefinitionDataParamCode.CanSaleRcpDrg,
                    Comment = "是否不允许销售处方药",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 特价商品是否参与积分
        /// </summary>
        public static DataParamEntity DataParamIsPtpIntegral
        {
            // Returns a new entity each time; changing the returned object does not change what
            // later reads return.
            get
            {
                // Bool flag seeded "1", so by default the Comment's condition (special-price goods
                // count toward points) starts enabled.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000008"),
                    Code = DbConstDefinitionDataParamCode.IsPtpIntegral,
                    Name = DbConstDefinitionDataParamCode.IsPtpIntegral,
                    Comment = "特价商品是否参与积分",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 处方药是否必须通过登记处方销售
        /// </summary>
        public static DataParamEntity DataParamCanRegSaleRcpDrg
        {
            // Another fresh object per read, carrying the TenantId current at call time.
            get
            {
                // Bool "1" for both Value and DefaultValue. The row starts requiring the
                // registered-prescription path described in its Comment.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000009"),
                    Code = DbConstDefinitionDataParamCode.CanRegSaleRcpDrg,
                    Name = DbConstDefinitionDataParamCode.CanRegSaleRcpDrg,
                    Comment = "处方药是否必须通过登记处方销售",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 处方销售是否走特价
        /// </summary>
        public static DataParamEntity DataParamCanRcpSale
        {
            // Built on demand like its neighbours; nothing is cached at property level.
            get
            {
                // Bool flag seeded "0", so by default prescription sales do not take the special
                // price described in the Comment.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000011"),
                    Code = DbConstDefinitionDataParamCode.CanRcpSale,
                    Name = DbConstDefinitionDataParamCode.CanRcpSale,
                    Comment = "处方销售是否走特价",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 销售退入是否验证监管码
        /// </summary>
        public static DataParamEntity DataParamIsRtnINChkMon
        {
            // Fresh entity per read; TenantId is copied from the static when the initializer runs.
            get
            {
                // Seeded "0" under the bool tag. Checking of the code on returned goods, as the
                // Comment describes it, starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000012"),
                    Code = DbConstDefinitionDataParamCode.IsRtnINChkMon,
                    Name = DbConstDefinitionDataParamCode.IsRtnINChkMon,
                    Comment = "销售退入是否验证监管码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 进货是否严格控制首营审批
        /// </summary>
        public static DataParamEntity DataParamIsCtrlApv
        {
            // Builds the row anew on each call, so callers may edit the result without touching
            // the shared list.
            get
            {
                // Bool "1" in both value fields, so strict first-business approval control on
                // purchases starts on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000013"),
                    Code = DbConstDefinitionDataParamCode.IsCtrlApv,
                    Name = DbConstDefinitionDataParamCode.IsCtrlApv,
                    Comment = "进货是否严格控制首营审批",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 标题字形
        /// </summary>
        public static DataParamEntity DataParamTitleFontStyle
        {
            // Each access allocates a new DataParamEntity with the current TenantId.
            get
            {
                // String-tagged font face. The same literal goes into Value and DefaultValue, so
                // the row starts at its default face name.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000019"),
                    Code = DbConstDefinitionDataParamCode.TitleFontStyle,
                    Name = DbConstDefinitionDataParamCode.TitleFontStyle,
                    Comment = "标题字形",
                    Value = "宋体",
                    DefaultValue="宋体",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 标题字体大小
        /// </summary>
        public static DataParamEntity DataParamTitleFontSize
        {
            // New object per read, like the other getters here.
            get
            {
                // Title font size 9, kept as text under the int tag. It pairs with the title
                // font-face row just above through separate codes.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000020"),
                    Code = DbConstDefinitionDataParamCode.TitleFontSize,
                    Name = DbConstDefinitionDataParamCode.TitleFontSize,
                    Comment = "标题字体大小",
                    Value = "9",
                    DefaultValue="9",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 尾标字形
        /// </summary>
        public static DataParamEntity DataParamTailTagFontStyle
        {
            // Same pattern: a fresh entity built from literals plus the static TenantId.
            get
            {
                // Font face for the tail tag, string-tagged, using the same literal as the other
                // three font-face rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000023"),
                    Code = DbConstDefinitionDataParamCode.TailTagFontStyle,
                    Name = DbConstDefinitionDataParamCode.TailTagFontStyle,
                    Comment = "尾标字形",
                    Value = "宋体",
                    DefaultValue="宋体",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 标题字体大小
        /// </summary>
        public static DataParamEntity DataParamTailTagFontSize
        {
            // A fresh object on each read.
            get
            {
                // Int-tagged size 9 under the TailTagFontSize code. The Comment text here repeats
                // the title-size wording, so the code constant, not the Comment, identifies the
                // row.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000024"),
                    Code = DbConstDefinitionDataParamCode.TailTagFontSize,
                    Name = DbConstDefinitionDataParamCode.TailTagFontSize,
                    Comment = "标题字体大小",
                    Value = "9",
                    DefaultValue="9",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 广告语字形
        /// </summary>
        public static DataParamEntity DataParamAdMsgFontStyle
        {
            // Returns a new instance per call.
            get
            {
                // String-tagged face for the advert line, seeded the same as the title, tail and
                // subject faces.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000026"),
                    Code = DbConstDefinitionDataParamCode.AdMsgFontStyle,
                    Name = DbConstDefinitionDataParamCode.AdMsgFontStyle,
                    Comment = "广告语字形",
                    Value = "宋体",
                    DefaultValue="宋体",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 广告语字形大小
        /// </summary>
        public static DataParamEntity DataParamAdMsgFontSize
        {
            // New entity each time with the TenantId current at the call.
            get
            {
                // Int-tagged size "8", one point below the 9 used by the title, tail and subject
                // rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000027"),
                    Code = DbConstDefinitionDataParamCode.AdMsgFontSize,
                    Name = DbConstDefinitionDataParamCode.AdMsgFontSize,
                    Comment = "广告语字形大小",
                    Value = "8",
                    DefaultValue="8",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 主体信息字形
        /// </summary>
        public static DataParamEntity DataParamSubjectFontStyle
        {
            // Each read constructs a separate object.
            get
            {
                // Face for the subject block, string-tagged; Value equals DefaultValue.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000028"),
                    Code = DbConstDefinitionDataParamCode.SubjectFontStyle,
                    Name = DbConstDefinitionDataParamCode.SubjectFontStyle,
                    Comment = "主体信息字形",
                    Value = "宋体",
                    DefaultValue="宋体",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 主体信息字体大小
        /// </summary>
        public static DataParamEntity DataParamSubjectFontSize
        {
            // A fresh instance per access, carrying the static TenantId.
            get
            {
                // Subject font size 9 under the int tag, matching the title and tail sizes.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000029"),
                    Code = DbConstDefinitionDataParamCode.SubjectFontSize,
                    Name = DbConstDefinitionDataParamCode.SubjectFontSize,
                    Comment = "主体信息字体大小",
                    Value = "9",
                    DefaultValue="9",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 中药是否不打印价格
        /// </summary>
        public static DataParamEntity DataParamHerbIsPrtPrince
        {
            // New object per read; nothing is shared between reads.
            get
            {
                // Bool "0", so by default herbal lines keep their price on the printout described
                // by the Comment. Only the Comment's negative wording makes "0" mean printing.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000036"),
                    Code = DbConstDefinitionDataParamCode.HerbIsPrtPrince,
                    Name = DbConstDefinitionDataParamCode.HerbIsPrtPrince,
                    Comment = "中药是否不打印价格",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 中药是否打印仓位
        /// </summary>
        public static DataParamEntity DataParamHerbIsPrtStk
        {
            // Built on demand with the current TenantId.
            get
            {
                // Bool flag seeded "0", so printing of the storage location for herbal items
                // starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000037"),
                    Code = DbConstDefinitionDataParamCode.HerbIsPrtStk,
                    Name = DbConstDefinitionDataParamCode.HerbIsPrtStk,
                    Comment = "中药是否打印仓位",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否打印规格、产地
        /// </summary>
        public static DataParamEntity DataParamIsPrtStyleOrigin
        {
            // Fresh entity per call.
            get
            {
                // Bool "0" in both fields, so specification and origin are not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000038"),
                    Code = DbConstDefinitionDataParamCode.IsPrtStyleOrigin,
                    Name = DbConstDefinitionDataParamCode.IsPrtStyleOrigin,
                    Comment = "是否打印规格、产地",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 最多允许的支付类型
        /// </summary>
        public static DataParamEntity DataParamMaxPayMode
        {
            // Each access builds a new row.
            get
            {
                // The int-tagged "3" caps the number of payment types that can be combined, per
                // the Comment. Parsing gives 3.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000063"),
                    Code = DbConstDefinitionDataParamCode.MaxPayMode,
                    Name = DbConstDefinitionDataParamCode.MaxPayMode,
                    Comment = "最多允许的支付类型",
                    Value = "3",
                    DefaultValue="3",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否有信用卡和多货币结帐
        /// </summary>
        public static DataParamEntity DataParamIsCreditCard
        {
            // New object per read with the static TenantId.
            get
            {
                // Bool "0", so credit-card and multi-currency checkout starts disabled.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000064"),
                    Code = DbConstDefinitionDataParamCode.IsCreditCard,
                    Name = DbConstDefinitionDataParamCode.IsCreditCard,
                    Comment = "是否有信用卡和多货币结帐",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 结账是否自动填写金额
        /// </summary>
        public static DataParamEntity DataParamIsAutoSum
        {
            // A separate instance every time it is read.
            get
            {
                // Bool "1" in both Value and DefaultValue, so automatic filling of the checkout
                // amount starts on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000065"),
                    Code = DbConstDefinitionDataParamCode.IsAutoSum,
                    Name = DbConstDefinitionDataParamCode.IsAutoSum,
                    Comment = "结账是否自动填写金额",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 监管码默认路径
        /// </summary>
        public static DataParamEntity DataParamMCDefaultPath
        {
            // Builds the entity freshly; TenantId comes from the static at this moment.
            get
            {
                // DefaultValue is not assigned in this initializer, so it keeps whatever
                // DataParamEntity initialises it to. Value holds a drive-root path under the
                // string tag.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000093"),
                    Code = DbConstDefinitionDataParamCode.MCDefaultPath,
                    Name = DbConstDefinitionDataParamCode.MCDefaultPath,
                    Comment = "监管码默认路径",
                    Value = "C:\\",
                    //默认值无
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }



        /// <summary>
        /// 监管码上报文件生成路径
        /// </summary>
        public static DataParamEntity DataParamMCDBuildFilePath
        {
            // Fresh object per read, like the other getters.
            get
            {
                // Value is a fixed absolute Windows path under the string tag, written as a
                // verbatim literal so backslashes need no escaping. DefaultValue is left at the
                // entity's own initial value.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000094"),
                    Code = DbConstDefinitionDataParamCode.MCDBuildFilePath,
                    Name = DbConstDefinitionDataParamCode.MCDBuildFilePath,
                    Comment = "监管码上报文件生成路径",
                    Value = @"E:\000_brivonor_mis\trunk\trunk\jxcsrc\JXC.Frm.AppForm\bin\Debug\MonCode",
                    //默认值无
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 近效期催销时间
        /// </summary>
        public static DataParamEntity DataParamDrgCloseUsefulTime
        {
            // A new instance on each call.
            get
            {
                // Int-tagged "3" under the DrgCloseUsefulTime code. The bool CloseUsefulDate row
                // further down carries a related label but is a separate code and Id.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000096"),
                    Code = DbConstDefinitionDataParamCode.DrgCloseUsefulTime,
                    Name = DbConstDefinitionDataParamCode.DrgCloseUsefulTime,
                    Comment = "近效期催销时间",
                    Value = "3",
                    DefaultValue="3",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 优惠价不低于进价
        /// </summary>
        public static DataParamEntity DataParamSaleFavorableBuyIn
        {
            // New entity per access with the current TenantId.
            get
            {
                // Bool "0", so the rule that the discounted price may not fall below the purchase
                // price starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000099"),
                    Code = DbConstDefinitionDataParamCode.SaleFavorableBuyIn,
                    Name = DbConstDefinitionDataParamCode.SaleFavorableBuyIn,
                    Comment = "优惠价不低于进价",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 小票上间距
        /// </summary>
        public static DataParamEntity DataParamIsPrtUpSpan
        {
            // Builds a fresh row each call.
            get
            {
                // Despite the Is prefix in its name, this row is int-tagged and holds a spacing
                // amount; the seed is 0.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000102"),
                    Code = DbConstDefinitionDataParamCode.IsPrtUpSpan,
                    Name = DbConstDefinitionDataParamCode.IsPrtUpSpan,
                    Comment = "小票上间距",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 收银员默认销售员
        /// </summary>
        public static DataParamEntity DataParamIsSellor
        {
            // A separate object per read.
            get
            {
                // Bool "1", so the cashier is taken as the default salesperson from the start.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000103"),
                    Code = DbConstDefinitionDataParamCode.IsSellor,
                    Name = DbConstDefinitionDataParamCode.IsSellor,
                    Comment = "收银员默认销售员",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 积分系数
        /// </summary>
        public static DataParamEntity DataParamGradeRate
        {
            // Fresh instance with TenantId read now.
            get
            {
                // This is the only float-tagged row here, and the text keeps two decimals. Parsing
                // "1.00" gives 1.0, a coefficient that leaves a product unchanged.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000104"),
                    Code = DbConstDefinitionDataParamCode.GradeRate,
                    Name = DbConstDefinitionDataParamCode.GradeRate,
                    Comment = "积分系数",
                    Value = "1.00",
                    DefaultValue="1.00",
                    ValueDataType = "float",
                    TenantId = TenantId
                };
            }
        }



        /// <summary>
        /// 结账完毕直接弹出钱箱
        /// </summary>
        public static DataParamEntity DataParamIsCashBox
        {
            // Constructed anew on each access.
            get
            {
                // Bool "0", so the cash drawer does not open automatically after checkout by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000107"),
                    Code = DbConstDefinitionDataParamCode.IsCashBox,
                    Name = DbConstDefinitionDataParamCode.IsCashBox,
                    Comment = "结账完毕直接弹出钱箱",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 销售金额带入到收银金额
        /// </summary>
        public static DataParamEntity DataParamBringAmtInCash
        {
            // New object per read.
            get
            {
                // Bool "1" in both value fields, so the sale amount is carried into the
                // cash-received field from the start.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000108"),
                    Code = DbConstDefinitionDataParamCode.BringAmtInCash,
                    Name = DbConstDefinitionDataParamCode.BringAmtInCash,
                    Comment = "销售金额带入到收银金额",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }



        /// <summary>
        /// 监管码上报人
        /// </summary>
        public static DataParamEntity DataParamActor
        {
            // Fresh entity carrying the TenantId current at call time.
            get
            {
                // String-tagged reporter name, with the same literal in Value and DefaultValue.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000111"),
                    Code = DbConstDefinitionDataParamCode.Actor,
                    Name = DbConstDefinitionDataParamCode.Actor,
                    Comment = "监管码上报人",
                    Value = "admin",
                    DefaultValue="admin",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 是否验证企业首营签字人
        /// </summary>
        public static DataParamEntity DataParamIsAutPwd
        {
            // A new object is built on each read.
            get
            {
                // Bool "0", so verification of the first-business signer starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000112"),
                    Code = DbConstDefinitionDataParamCode.IsAutPwd,
                    Name = DbConstDefinitionDataParamCode.IsAutPwd,
                    Comment = "是否验证企业首营签字人",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 积分方式
        /// </summary>
        public static DataParamEntity DataParamIntegraiWay
        {
            // Fresh instance per access.
            get
            {
                // Int-tagged points-method selector seeded "2". This getter shows only the number;
                // the meaning of each method value lives wherever the row is read.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000114"),
                    Code = DbConstDefinitionDataParamCode.IntegraiWay,
                    Name = DbConstDefinitionDataParamCode.IntegraiWay,
                    Comment = "积分方式",
                    Value = "2",
                    DefaultValue="2",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 满多少元
        /// </summary>
        public static DataParamEntity DataParamGradeRateYuan
        {
            // New object each time, with TenantId from the static.
            get
            {
                // Capitalised Decimal tag holding "1". Together with GradeRateFen below, the
                // labels read as one point per one yuan at the seed values. A case-sensitive check
                // on the tag must use the capitalised spelling.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000115"),
                    Code = DbConstDefinitionDataParamCode.GradeRateYuan,
                    Name = DbConstDefinitionDataParamCode.GradeRateYuan,
                    Comment = "满多少元",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 积多少分
        /// </summary>
        public static DataParamEntity DataParamGradeRateFen
        {
            // Fresh entity per read.
            get
            {
                // Decimal-tagged "1", the points half of the yuan/points pair. With both rows at
                // 1, spending 50 yuan would give 50 points if the two are applied as a plain
                // ratio.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000116"),
                    Code = DbConstDefinitionDataParamCode.GradeRateFen,
                    Name = DbConstDefinitionDataParamCode.GradeRateFen,
                    Comment = "积多少分",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 是否静默运行数据上报
        /// </summary>
        public static DataParamEntity DataParamIsJmUpload
        {
            // A separate instance on every call.
            get
            {
                // Bool "1", so the data upload runs silently by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000118"),
                    Code = DbConstDefinitionDataParamCode.IsJmUpload,
                    Name = DbConstDefinitionDataParamCode.IsJmUpload,
                    Comment = "是否静默运行数据上报",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 监管码上报证件类型
        /// </summary>
        public static DataParamEntity DataParamIDTypec
        {
            // Builds the row anew with the current TenantId.
            get
            {
                // Int-tagged "9" for the certificate type used in code reports. The getter stores
                // only the number.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000119"),
                    Code = DbConstDefinitionDataParamCode.IDTypec,
                    Name = DbConstDefinitionDataParamCode.IDTypec,
                    Comment = "监管码上报证件类型",
                    Value = "9",
                    DefaultValue="9",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 一级监管码是否修改数量
        /// </summary>
        public static DataParamEntity DataParamIsPackLevelI
        {
            // Fresh object per access.
            get
            {
                // Bool "1" for level-one codes, while levels II and III below start at "0". Only
                // level one allows quantity edits by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000120"),
                    Code = DbConstDefinitionDataParamCode.IsPackLevelI,
                    Name = DbConstDefinitionDataParamCode.IsPackLevelI,
                    Comment = "一级监管码是否修改数量",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 二级监管码是否修改数量
        /// </summary>
        public static DataParamEntity DataParamIsPackLevelII
        {
            // New instance each read.
            get
            {
                // Bool "0", so level-two codes do not allow quantity changes by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000121"),
                    Code = DbConstDefinitionDataParamCode.IsPackLevelII,
                    Name = DbConstDefinitionDataParamCode.IsPackLevelII,
                    Comment = "二级监管码是否修改数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 三级监管码是否修改数量
        /// </summary>
        public static DataParamEntity DataParamIsPackLevelIII
        {
            // A fresh entity carrying TenantId from this moment.
            get
            {
                // Bool "0", matching level II; only level one starts enabled among the three.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000122"),
                    Code = DbConstDefinitionDataParamCode.IsPackLevelIII,
                    Name = DbConstDefinitionDataParamCode.IsPackLevelIII,
                    Comment = "三级监管码是否修改数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 监管码文件上次生成时间
        /// </summary>
        public static DataParamEntity DataParamMonCodeNowTime
        {
            // New object per call.
            get
            {
                // DateTime-tagged timestamp literal in yyyy-MM-dd HH:mm:ss form. Value and
                // DefaultValue are identical, so a fresh row reports that fixed instant as its
                // last generation time.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000123"),
                    Code = DbConstDefinitionDataParamCode.MonCodeNowTime,
                    Name = DbConstDefinitionDataParamCode.MonCodeNowTime,
                    Comment = "监管码文件上次生成时间",
                    Value = "2016-01-31 17:15:40",
                    DefaultValue="2016-01-31 17:15:40",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 监管码上报证件号码
        /// </summary>
        public static DataParamEntity DataParamIDNumc
        {
            // Built on demand, with no caching.
            get
            {
                // String-tagged "1". The string tag means the certificate number is kept as text
                // rather than parsed as a number.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000125"),
                    Code = DbConstDefinitionDataParamCode.IDNumc,
                    Name = DbConstDefinitionDataParamCode.IDNumc,
                    Comment = "监管码上报证件号码",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 锁定过期药品
        /// </summary>
        public static DataParamEntity DataParamIsSaleExpiredDrug
        {
            // Fresh entity per read.
            get
            {
                // Bool "1", so expired stock starts locked. The code name speaks of selling, while
                // the Comment speaks of locking.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000128"),
                    Code = DbConstDefinitionDataParamCode.IsSaleExpiredDrug,
                    Name = DbConstDefinitionDataParamCode.IsSaleExpiredDrug,
                    Comment = "锁定过期药品",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 供商严格控制经营范围
        /// </summary>
        public static DataParamEntity DataParamIsControlScope
        {
            // A new instance with the current TenantId.
            get
            {
                // Bool "0", so strict control of the supplier's business scope starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000129"),
                    Code = DbConstDefinitionDataParamCode.IsControlScope,
                    Name = DbConstDefinitionDataParamCode.IsControlScope,
                    Comment = "供商严格控制经营范围",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 电子监管码安装路径
        /// </summary>
        public static DataParamEntity DataParamMCDPath
        {
            // Constructed each time the property is read.
            get
            {
                // String-tagged path to an installer file, written as a verbatim literal. As with
                // the other two path rows, DefaultValue is left at the entity's own initial value.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000131"),
                    Code = DbConstDefinitionDataParamCode.MCDPath,
                    Name = DbConstDefinitionDataParamCode.MCDPath,
                    Comment = "电子监管码安装路径",
                    Value = @"H:\Setup.exe",
                    //默认值无
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否自动更新
        /// </summary>
        public static DataParamEntity DataParamIsAutoUpDate
        {
            // Fresh object per access.
            get
            {
                // Bool "1" under IsAutoUpDate. IsAutoUpdateNew further down carries the same
                // Comment text but has a different code and Id, so the two rows are stored
                // separately.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000132"),
                    Code = DbConstDefinitionDataParamCode.IsAutoUpDate,
                    Name = DbConstDefinitionDataParamCode.IsAutoUpDate,
                    Comment = "是否自动更新",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否根据进价调整销售价
        /// </summary>
        public static DataParamEntity DataParamIsAutoRetailPrice
        {
            // New entity on each call.
            get
            {
                // Bool "0", so sale prices are not adjusted from purchase prices by default.
                // PriceRate, the next row, holds the ratio for that feature.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000133"),
                    Code = DbConstDefinitionDataParamCode.IsAutoRetailPrice,
                    Name = DbConstDefinitionDataParamCode.IsAutoRetailPrice,
                    Comment = "是否根据进价调整销售价",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 价格比例
        /// </summary>
        public static DataParamEntity DataParamPriceRate
        {
            // Fresh instance carrying TenantId read now.
            get
            {
                // Int-tagged "100"; parsing gives the integer 100. The getter records no unit for
                // the ratio.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000134"),
                    Code = DbConstDefinitionDataParamCode.PriceRate,
                    Name = DbConstDefinitionDataParamCode.PriceRate,
                    Comment = "价格比例",
                    Value = "100",
                    DefaultValue="100",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否允许负库存销售
        /// </summary>
        public static DataParamEntity DataParamSaleCanNgtvStk
        {
            // A new object per read.
            get
            {
                // Bool "0", so sales that would take stock negative start disallowed.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000135"),
                    Code = DbConstDefinitionDataParamCode.SaleCanNgtvStk,
                    Name = DbConstDefinitionDataParamCode.SaleCanNgtvStk,
                    Comment = "是否允许负库存销售",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 是否默认外部处方信息
        /// </summary>
        public static DataParamEntity DataParamIsExternal
        {
            // Built anew each access.
            get
            {
                // Bool "0", so external prescription information is not the default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000142"),
                    Code = DbConstDefinitionDataParamCode.IsExternal,
                    Name = DbConstDefinitionDataParamCode.IsExternal,
                    Comment = "是否默认外部处方信息",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医生
        /// </summary>
        public static DataParamEntity DataParamDoct
        {
            // Fresh entity per call.
            get
            {
                // String-tagged, with Value and DefaultValue both empty text rather than null. A
                // reader sees "" until a doctor is configured.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000143"),
                    Code = DbConstDefinitionDataParamCode.Doct,
                    Name = DbConstDefinitionDataParamCode.Doct,
                    Comment = "医生",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 医院
        /// </summary>
        public static DataParamEntity DataParamHospital
        {
            // New object with the static TenantId.
            get
            {
                // Empty string in both value fields under the string tag, like the doctor row just
                // above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000144"),
                    Code = DbConstDefinitionDataParamCode.Hospital,
                    Name = DbConstDefinitionDataParamCode.Hospital,
                    Comment = "医院",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// A类起始利润
        /// </summary>
        public static DataParamEntity DataParamAS
        {
            // Fresh instance per read.
            get
            {
                // Decimal-tagged lower bound of band A, 74.99. It equals BE, the upper bound of
                // band B, so the bands meet without a gap: C 24.99–49.99, B 49.99–74.99, A
                // 74.99–100.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000145"),
                    Code = DbConstDefinitionDataParamCode.AS,
                    Name = DbConstDefinitionDataParamCode.AS,
                    Comment = "A类起始利润",
                    Value = "74.99",
                    DefaultValue="74.99",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// A类结束利润
        /// </summary>
        public static DataParamEntity DataParamAE
        {
            // Constructed on each access.
            get
            {
                // Upper bound of band A, "100", under the Decimal tag. That makes band A span
                // 74.99 to 100.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000146"),
                    Code = DbConstDefinitionDataParamCode.AE,
                    Name = DbConstDefinitionDataParamCode.AE,
                    Comment = "A类结束利润",
                    Value = "100",
                    DefaultValue="100",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// B类起始利润
        /// </summary>
        public static DataParamEntity DataParamBS
        {
            // New entity per call.
            get
            {
                // Band B starts at 49.99, the same text as CE, where band C ends.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000147"),
                    Code = DbConstDefinitionDataParamCode.BS,
                    Name = DbConstDefinitionDataParamCode.BS,
                    Comment = "B类起始利润",
                    Value = "49.99",
                    DefaultValue="49.99",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// B类结束利润
        /// </summary>
        public static DataParamEntity DataParamBE
        {
            // Fresh object with the current TenantId.
            get
            {
                // Band B ends at 74.99, exactly where AS starts band A. Whether a margin of 74.99
                // falls in A or B depends on how readers compare the bounds.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000148"),
                    Code = DbConstDefinitionDataParamCode.BE,
                    Name = DbConstDefinitionDataParamCode.BE,
                    Comment = "B类结束利润",
                    Value = "74.99",
                    DefaultValue="74.99",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// C类起始利润
        /// </summary>
        public static DataParamEntity DataParamCS
        {
            // A new instance per read.
            get
            {
                // Band C starts at 24.99, the lowest of the three band bounds seeded here.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000149"),
                    Code = DbConstDefinitionDataParamCode.CS,
                    Name = DbConstDefinitionDataParamCode.CS,
                    Comment = "C类起始利润",
                    Value = "24.99",
                    DefaultValue="24.99",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// C类结束利润
        /// </summary>
        public static DataParamEntity DataParamCE
        {
            // Built anew each time.
            get
            {
                // Band C ends at 49.99, matching BS. The three bands are contiguous from 24.99 to
                // 100.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000150"),
                    Code = DbConstDefinitionDataParamCode.CE,
                    Name = DbConstDefinitionDataParamCode.CE,
                    Comment = "C类结束利润",
                    Value = "49.99",
                    DefaultValue="49.99",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否查询监管码批次信息
        /// </summary>
        public static DataParamEntity DataParamIsMonBatch
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so batch queries by code start off. MonBatchType below selects the
                // query method once they are on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000152"),
                    Code = DbConstDefinitionDataParamCode.IsMonBatch,
                    Name = DbConstDefinitionDataParamCode.IsMonBatch,
                    Comment = "是否查询监管码批次信息",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 监管码批次查询方式
        /// </summary>
        public static DataParamEntity DataParamMonBatchType
        {
            // New object per read.
            get
            {
                // Int-tagged selector seeded "0". The getter defines no mapping for the values.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000153"),
                    Code = DbConstDefinitionDataParamCode.MonBatchType,
                    Name = DbConstDefinitionDataParamCode.MonBatchType,
                    Comment = "监管码批次查询方式",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 首营签字人为系统操作人
        /// </summary>
        public static DataParamEntity DataParamIsControlApvMan
        {
            // A separate instance per call.
            get
            {
                // Bool "0", so the first-business signer is not forced to the system operator by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000156"),
                    Code = DbConstDefinitionDataParamCode.IsControlApvMan,
                    Name = DbConstDefinitionDataParamCode.IsControlApvMan,
                    Comment = "首营签字人为系统操作人",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否严格控制企业
        /// </summary>
        public static DataParamEntity DataParamControlSupplier
        {
            // Fresh entity with TenantId read now.
            get
            {
                // Bool "0", so strict control of enterprises starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000157"),
                    Code = DbConstDefinitionDataParamCode.ControlSupplier,
                    Name = DbConstDefinitionDataParamCode.ControlSupplier,
                    Comment = "是否严格控制企业",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 默认业务经手人
        /// </summary>
        public static DataParamEntity DataParamIsDefaultPer
        {
            // Constructed on each read.
            get
            {
                // Named like a person but tagged bool. The seed "0" leaves the default handler
                // feature off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000160"),
                    Code = DbConstDefinitionDataParamCode.IsDefaultPer,
                    Name = DbConstDefinitionDataParamCode.IsDefaultPer,
                    Comment = "默认业务经手人",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 长时间摆放时间
        /// </summary>
        public static DataParamEntity DataParamLongTimeQ
        {
            // New instance per access.
            get
            {
                // Int-tagged duration for long-shelved items, seeded 0. No unit is recorded here.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000161"),
                    Code = DbConstDefinitionDataParamCode.LongTimeQ,
                    Name = DbConstDefinitionDataParamCode.LongTimeQ,
                    Comment = "长时间摆放时间",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 严格控制药品批准文号有效期
        /// </summary>
        public static DataParamEntity DataParamConApvUseful
        {
            // Fresh object per call.
            get
            {
                // Bool "0", so strict checking of approval-number validity starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000162"),
                    Code = DbConstDefinitionDataParamCode.ConApvUseful,
                    Name = DbConstDefinitionDataParamCode.ConApvUseful,
                    Comment = "严格控制药品批准文号有效期",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否验证经手人密码
        /// </summary>
        public static DataParamEntity DataParamPerAutPwd
        {
            // Built anew each time with the static TenantId.
            get
            {
                // Bool "0", so the handler's password is not verified by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000163"),
                    Code = DbConstDefinitionDataParamCode.PerAutPwd,
                    Name = DbConstDefinitionDataParamCode.PerAutPwd,
                    Comment = "是否验证经手人密码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 未做采购订单不可收货
        /// </summary>
        public static DataParamEntity DataParamNoPurNoBuyIn
        {
            // A fresh entity per read.
            get
            {
                // Bool "0", so goods can be received without a purchase order by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000164"),
                    Code = DbConstDefinitionDataParamCode.NoPurNoBuyIn,
                    Name = DbConstDefinitionDataParamCode.NoPurNoBuyIn,
                    Comment = "未做采购订单不可收货",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否实时生成监管码上报文件
        /// </summary>
        public static DataParamEntity DataParamIsRealTimeGenerateFile
        {
            // New instance on each access.
            get
            {
                // Bool "0", so the code report file is not generated in real time unless this is
                // changed.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000165"),
                    Code = DbConstDefinitionDataParamCode.IsRealTimeGenerateFile,
                    Name = DbConstDefinitionDataParamCode.IsRealTimeGenerateFile,
                    Comment = "是否实时生成监管码上报文件",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否能够使用多帐套功能
        /// </summary>
        public static DataParamEntity DataParamIsUseBooks
        {
            // Fresh object per call.
            get
            {
                // Bool "1" in both fields, so the multi-ledger feature starts available.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000166"),
                    Code = DbConstDefinitionDataParamCode.IsUseBooks,
                    Name = DbConstDefinitionDataParamCode.IsUseBooks,
                    Comment = "是否能够使用多帐套功能",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 显示反向生成采购订单
        /// </summary>
        public static DataParamEntity DataParamShowCreatePur
        {
            // Constructed anew with the current TenantId.
            get
            {
                // Bool "1", so the option to generate a purchase order in reverse is shown by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000168"),
                    Code = DbConstDefinitionDataParamCode.ShowCreatePur,
                    Name = DbConstDefinitionDataParamCode.ShowCreatePur,
                    Comment = "显示反向生成采购订单",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否自动填写登记处方单药品信息
        /// </summary>
        public static DataParamEntity DataParamRegAutoGoodName
        {
            // New entity per read.
            get
            {
                // Bool "0", so drug details on a registered prescription are not filled in
                // automatically by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000171"),
                    Code = DbConstDefinitionDataParamCode.RegAutoGoodName,
                    Name = DbConstDefinitionDataParamCode.RegAutoGoodName,
                    Comment = "是否自动填写登记处方单药品信息",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 近效期提醒(近效期催销时间)
        /// </summary>
        public static DataParamEntity DataParamCloseUsefulDate
        {
            // Fresh instance per access.
            get
            {
                // Bool-tagged "0", while DrgCloseUsefulTime above is an int 3 with a similar
                // label. The two are independent rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000172"),
                    Code = DbConstDefinitionDataParamCode.CloseUsefulDate,
                    Name = DbConstDefinitionDataParamCode.CloseUsefulDate,
                    Comment = "近效期提醒(近效期催销时间)",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 一级监管码是否默认先进先出
        /// </summary>
        public static DataParamEntity DataParamSaleBatchPackI
        {
            // A new object per call.
            get
            {
                // Bool "1", so level-one codes default to first-in first-out on batch sales.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000174"),
                    Code = DbConstDefinitionDataParamCode.SaleBatchPackI,
                    Name = DbConstDefinitionDataParamCode.SaleBatchPackI,
                    Comment = "一级监管码是否默认先进先出",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 特殊药品是否验证
        /// </summary>
        public static DataParamEntity DataParamIsSpecialValidation
        {
            // Built on demand each time.
            get
            {
                // Bool "1", so validation for special drugs starts on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000175"),
                    Code = DbConstDefinitionDataParamCode.IsSpecialValidation,
                    Name = DbConstDefinitionDataParamCode.IsSpecialValidation,
                    Comment = "特殊药品是否验证",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 验证添加商品价格是否为0
        /// </summary>
        public static DataParamEntity DataParamIsVerifyPrice
        {
            // Fresh entity with TenantId read at construction.
            get
            {
                // Bool "1", so adding goods with a zero price is checked by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000176"),
                    Code = DbConstDefinitionDataParamCode.IsVerifyPrice,
                    Name = DbConstDefinitionDataParamCode.IsVerifyPrice,
                    Comment = "验证添加商品价格是否为0",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 打印特殊药品分类
        /// </summary>
        public static DataParamEntity DataParamIsPrtSpeDrgType
        {
            // New instance per read.
            get
            {
                // Bool "0", so the special-drug category is not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000177"),
                    Code = DbConstDefinitionDataParamCode.IsPrtSpeDrgType,
                    Name = DbConstDefinitionDataParamCode.IsPrtSpeDrgType,
                    Comment = "打印特殊药品分类",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 会员价
        /// </summary>
        public static DataParamEntity DataParamIsMemberPrice
        {
            // Constructed each access.
            get
            {
                // Bool "0" despite the bare label. Member pricing starts disabled.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000179"),
                    Code = DbConstDefinitionDataParamCode.IsMemberPrice,
                    Name = DbConstDefinitionDataParamCode.IsMemberPrice,
                    Comment = "会员价",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 切纸行数(并口打印)
        /// </summary>
        public static DataParamEntity DataParamBRows
        {
            // Fresh object per call.
            get
            {
                // Int-tagged "5": the number of feed lines before the cut on parallel-port
                // printing, per the Comment.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000180"),
                    Code = DbConstDefinitionDataParamCode.BRows,
                    Name = DbConstDefinitionDataParamCode.BRows,
                    Comment = "切纸行数(并口打印)",
                    Value = "5",
                    DefaultValue="5",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 分页查询每页默认显示数
        /// </summary>
        public static DataParamEntity DataParamPageSize
        {
            // New entity per read.
            get
            {
                // Holds the number 15 as text under the string tag rather than the int tag, so
                // whatever reads it must convert "15" itself.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000181"),
                    Code = DbConstDefinitionDataParamCode.PageSize,
                    Name = DbConstDefinitionDataParamCode.PageSize,
                    Comment = "分页查询每页默认显示数",
                    Value = "15",
                    DefaultValue="15",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 医疗机构编码
        /// </summary>
        public static DataParamEntity DataParamMedicalInstitutionID
        {
            // Fresh instance with the current TenantId.
            get
            {
                // Empty string in Value and DefaultValue. The institution code has to be filled in
                // before it holds anything.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000183"),
                    Code = DbConstDefinitionDataParamCode.MedicalInstitutionID,
                    Name = DbConstDefinitionDataParamCode.MedicalInstitutionID,
                    Comment = "医疗机构编码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 下载批量信息路径
        /// </summary>
        public static DataParamEntity DataParamRoute
        {
            // Built anew each time.
            get
            {
                // String-tagged path for downloading batch information, seeded as empty text.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000184"),
                    Code = DbConstDefinitionDataParamCode.Route,
                    Name = DbConstDefinitionDataParamCode.Route,
                    Comment = "下载批量信息路径",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 冲正交易编码
        /// </summary>
        public static DataParamEntity DataParamTradingCode
        {
            // A fresh entity per access.
            get
            {
                // Empty string under the string tag for the reversal transaction code.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000185"),
                    Code = DbConstDefinitionDataParamCode.TradingCode,
                    Name = DbConstDefinitionDataParamCode.TradingCode,
                    Comment = "冲正交易编码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 下载批量信息时间
        /// </summary>
        public static DataParamEntity DataParamStartTime
        {
            // New object per call.
            get
            {
                // DateTime-tagged literal in yyyy-MM-dd HH:mm:ss form, with the same text in both
                // value fields. It serves as the starting point for batch downloads until it is
                // updated.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000186"),
                    Code = DbConstDefinitionDataParamCode.StartTime,
                    Name = DbConstDefinitionDataParamCode.StartTime,
                    Comment = "下载批量信息时间",
                    Value = "1900-01-01 00:00:00",
                    DefaultValue="1900-01-01 00:00:00",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 抹零类型(0不抹零/1抹分/2抹角/3抹元)
        /// </summary>
        public static DataParamEntity DataParamMalingType
        {
            // Fresh instance per read.
            get
            {
                // Int-tagged "1". By the list in the summary (0 none, 1 fen, 2 jiao, 3 yuan), the
                // seed rounds off at the fen level. MalingMethod below decides the direction.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000189"),
                    Code = DbConstDefinitionDataParamCode.MalingType,
                    Name = DbConstDefinitionDataParamCode.MalingType,
                    Comment = "抹零类型(0不抹零/1抹分/2抹角/3抹元)",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 抹零方式(1四舍五入/2全部舍去/3全部进位)
        /// </summary>
        public static DataParamEntity DataParamMalingMethod
        {
            // Constructed on each access.
            get
            {
                // Int-tagged "2", which the summary's list (1 round, 2 drop, 3 carry) maps to
                // dropping. Combined with the type row above, the seed drops the fen part.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000190"),
                    Code = DbConstDefinitionDataParamCode.MalingMethod,
                    Name = DbConstDefinitionDataParamCode.MalingMethod,
                    Comment = "抹零方式(1四舍五入/2全部舍去/3全部进位)",
                    Value = "2",
                    DefaultValue="2",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 抹零最大值
        /// </summary>
        public static DataParamEntity DataParamMalingMax
        {
            // New entity with the static TenantId.
            get
            {
                // Int-tagged cap on the rounded-off amount, seeded 0. The getter does not define
                // what a zero cap means to its readers.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000191"),
                    Code = DbConstDefinitionDataParamCode.MalingMax,
                    Name = DbConstDefinitionDataParamCode.MalingMax,
                    Comment = "抹零最大值",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 登录时记住密码
        /// </summary>
        public static DataParamEntity DataParamIsRemember
        {
            // Fresh object per read.
            get
            {
                // Bool "1", so remembering the password at login starts on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000192"),
                    Code = DbConstDefinitionDataParamCode.IsRemember,
                    Name = DbConstDefinitionDataParamCode.IsRemember,
                    Comment = "登录时记住密码",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 处方明细人员下拉框显示
        /// </summary>
        public static DataParamEntity DataParamIsUseDropBox
        {
            // A new instance per call.
            get
            {
                // Bool "1", so prescription detail staff are shown in a drop-down by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000193"),
                    Code = DbConstDefinitionDataParamCode.IsUseDropBox,
                    Name = DbConstDefinitionDataParamCode.IsUseDropBox,
                    Comment = "处方明细人员下拉框显示",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 上报监管码出库文件之前是否先验证该监管码有没有入库
        /// </summary>
        public static DataParamEntity DataParamIsReportedOutYZ
        {
            // Built on demand.
            get
            {
                // Bool "0", so no check that a code was received into stock is made before its
                // outbound file is reported.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000194"),
                    Code = DbConstDefinitionDataParamCode.IsReportedOutYZ,
                    Name = DbConstDefinitionDataParamCode.IsReportedOutYZ,
                    Comment = "上报监管码出库文件之前是否先验证该监管码有没有入库",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 数字证书密码
        /// </summary>
        public static DataParamEntity DataParamMonCodeUKey
        {
            // Fresh entity per access.
            get
            {
                // String-tagged value, so the digit string keeps its exact text, including length
                // and leading characters, instead of being parsed as a number.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000195"),
                    Code = DbConstDefinitionDataParamCode.MonCodeUKey,
                    Name = DbConstDefinitionDataParamCode.MonCodeUKey,
                    Comment = "数字证书密码",
                    Value = "88888888",
                    DefaultValue="88888888",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 启用配伍药品检查
        /// </summary>
        public static DataParamEntity DataParamIsCompatibilityGood
        {
            // New object each read.
            get
            {
                // Bool "1", so the compatibility check between drugs starts enabled.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000196"),
                    Code = DbConstDefinitionDataParamCode.IsCompatibilityGood,
                    Name = DbConstDefinitionDataParamCode.IsCompatibilityGood,
                    Comment = "启用配伍药品检查",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否允许修改处方单
        /// </summary>
        public static DataParamEntity DataParamRcpForSaleEdit
        {
            // Constructed anew with TenantId read now.
            get
            {
                // Bool "0", so editing prescriptions starts disallowed.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000197"),
                    Code = DbConstDefinitionDataParamCode.RcpForSaleEdit,
                    Name = DbConstDefinitionDataParamCode.RcpForSaleEdit,
                    Comment = "是否允许修改处方单",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否使用温州规范
        /// </summary>
        public static DataParamEntity DataParamIsWZStandard
        {
            // Fresh instance per call.
            get
            {
                // Bool "0", so the regional standard in the Comment is off by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000198"),
                    Code = DbConstDefinitionDataParamCode.IsWZStandard,
                    Name = DbConstDefinitionDataParamCode.IsWZStandard,
                    Comment = "是否使用温州规范",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用远程审方
        /// </summary>
        public static DataParamEntity DataParamIsRoemte
        {
            // New entity per read.
            get
            {
                // Bool "0", so remote prescription review starts off. RemoteUrl and AuditTime
                // below configure it once it is on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000199"),
                    Code = DbConstDefinitionDataParamCode.IsRoemte,
                    Name = DbConstDefinitionDataParamCode.IsRoemte,
                    Comment = "是否启用远程审方",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用高拍仪
        /// </summary>
        public static DataParamEntity DataParamIsGaopaiyi
        {
            // A fresh object per access.
            get
            {
                // Bool "0", so the document camera device is not used by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000200"),
                    Code = DbConstDefinitionDataParamCode.IsGaopaiyi,
                    Name = DbConstDefinitionDataParamCode.IsGaopaiyi,
                    Comment = "是否启用高拍仪",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否生成二维码
        /// </summary>
        public static DataParamEntity DataParamIsQRCode
        {
            // Built on each call.
            get
            {
                // Bool "0", so QR code generation starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000201"),
                    Code = DbConstDefinitionDataParamCode.IsQRCode,
                    Name = DbConstDefinitionDataParamCode.IsQRCode,
                    Comment = "是否生成二维码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否审方通过才可销售
        /// </summary>
        public static DataParamEntity DataParamIsSaleByRemote
        {
            // Fresh entity with the current TenantId.
            get
            {
                // Bool "0", so a sale does not have to wait for a passed review. It pairs with
                // IsRoemte above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000202"),
                    Code = DbConstDefinitionDataParamCode.IsSaleByRemote,
                    Name = DbConstDefinitionDataParamCode.IsSaleByRemote,
                    Comment = "是否审方通过才可销售",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 远程审方服务器地址
        /// </summary>
        public static DataParamEntity DataParamRemoteUrl
        {
            // New instance per read.
            get
            {
                // Empty string under the string tag for the review server address. It stays empty
                // until configured.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000203"),
                    Code = DbConstDefinitionDataParamCode.RemoteUrl,
                    Name = DbConstDefinitionDataParamCode.RemoteUrl,
                    Comment = "远程审方服务器地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 定时获取远程审方结果间隔时间
        /// </summary>
        public static DataParamEntity DataParamAuditTime
        {
            // Constructed anew.
            get
            {
                // Int-tagged polling interval of 30 for fetching review results. The getter
                // records no unit.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000204"),
                    Code = DbConstDefinitionDataParamCode.AuditTime,
                    Name = DbConstDefinitionDataParamCode.AuditTime,
                    Comment = "定时获取远程审方结果间隔时间",
                    Value = "30",
                    DefaultValue="30",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用药店协同商务系统
        /// </summary>
        public static DataParamEntity DataParamIsCCSystem
        {
            // Fresh object per access.
            get
            {
                // Bool "0", so the collaborative commerce system starts disabled. The URL and
                // stock rows that follow configure it.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000205"),
                    Code = DbConstDefinitionDataParamCode.IsCCSystem,
                    Name = DbConstDefinitionDataParamCode.IsCCSystem,
                    Comment = "是否启用药店协同商务系统",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 药店协同商务系统服务器地址
        /// </summary>
        public static DataParamEntity DataParamCCSystemUrl
        {
            // A new entity per call.
            get
            {
                // Empty string for the collaborative system's server address.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000206"),
                    Code = DbConstDefinitionDataParamCode.CCSystemUrl,
                    Name = DbConstDefinitionDataParamCode.CCSystemUrl,
                    Comment = "药店协同商务系统服务器地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 药店协同商务系统生成采购单默认商品数量
        /// </summary>
        public static DataParamEntity DataParamCCSystemStock
        {
            // Fresh instance with TenantId read now.
            get
            {
                // Int-tagged "100", the default goods quantity when that system generates a
                // purchase order.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000207"),
                    Code = DbConstDefinitionDataParamCode.CCSystemStock,
                    Name = DbConstDefinitionDataParamCode.CCSystemStock,
                    Comment = "药店协同商务系统生成采购单默认商品数量",
                    Value = "100",
                    DefaultValue="100",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 可修改打折比例和实收总金额
        /// </summary>
        public static DataParamEntity DataParamIsEditSettlementWay
        {
            // New object per read.
            get
            {
                // Bool "1", so the discount ratio and total received can be edited by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000208"),
                    Code = DbConstDefinitionDataParamCode.IsEditSettlementWay,
                    Name = DbConstDefinitionDataParamCode.IsEditSettlementWay,
                    Comment = "可修改打折比例和实收总金额",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 自动带出上一次所选科室、医生、调配员、审方员
        /// </summary>
        public static DataParamEntity DataParamIsAutomaticOut
        {
            // Built on each access.
            get
            {
                // Bool "0", so the last chosen department, doctor, dispenser and reviewer are not
                // carried forward by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000209"),
                    Code = DbConstDefinitionDataParamCode.IsAutomaticOut,
                    Name = DbConstDefinitionDataParamCode.IsAutomaticOut,
                    Comment = "自动带出上一次所选科室、医生、调配员、审方员",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否按照倍数销售
        /// </summary>
        public static DataParamEntity DataParamIsRatioSale
        {
            // Fresh entity per call.
            get
            {
                // Bool "0", so selling in fixed multiples starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000210"),
                    Code = DbConstDefinitionDataParamCode.IsRatioSale,
                    Name = DbConstDefinitionDataParamCode.IsRatioSale,
                    Comment = "是否按照倍数销售",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照特殊药品分类限购
        /// </summary>
        public static DataParamEntity DataParamIsSpecialDrugType
        {
            // A new instance per read.
            get
            {
                // Bool "0", so purchase limits by special-drug category start off. The
                // per-category limit rows further down hold the quantities.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000212"),
                    Code = DbConstDefinitionDataParamCode.IsSpecialDrugType,
                    Name = DbConstDefinitionDataParamCode.IsSpecialDrugType,
                    Comment = "按照特殊药品分类限购",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 启用特殊药品或处方药弹出框提示
        /// </summary>
        public static DataParamEntity DataParamIsEnablePrompt
        {
            // Constructed anew with the static TenantId.
            get
            {
                // Bool "0", so the pop-up prompt for special or prescription drugs is disabled by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000213"),
                    Code = DbConstDefinitionDataParamCode.IsEnablePrompt,
                    Name = DbConstDefinitionDataParamCode.IsEnablePrompt,
                    Comment = "启用特殊药品或处方药弹出框提示",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 必须填写处方内容
        /// </summary>
        public static DataParamEntity DataParamIsContent
        {
            // Fresh object per access.
            get
            {
                // Bool "0", so prescription content is optional by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000214"),
                    Code = DbConstDefinitionDataParamCode.IsContent,
                    Name = DbConstDefinitionDataParamCode.IsContent,
                    Comment = "必须填写处方内容",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 必须填写处方科室及人员信息
        /// </summary>
        public static DataParamEntity DataParamIsRegMessage
        {
            // New entity per call.
            get
            {
                // Bool "0", so department and staff details on a prescription are optional by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000215"),
                    Code = DbConstDefinitionDataParamCode.IsRegMessage,
                    Name = DbConstDefinitionDataParamCode.IsRegMessage,
                    Comment = "必须填写处方科室及人员信息",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否自动更新
        /// </summary>
        public static DataParamEntity DataParamIsAutoUpdateNew
        {
            // Fresh instance per read.
            get
            {
                // Bool "1" under IsAutoUpdateNew, a code separate from IsAutoUpDate even though
                // both share the same Comment text. Both rows are seeded on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000216"),
                    Code = DbConstDefinitionDataParamCode.IsAutoUpdateNew,
                    Name = DbConstDefinitionDataParamCode.IsAutoUpdateNew,
                    Comment = "是否自动更新",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 公众账号
        /// </summary>
        public static DataParamEntity DataParamAppID
        {
            // Built on demand.
            get
            {
                // Empty string under the string tag for the official account ID used with MchID
                // and WXKey.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000217"),
                    Code = DbConstDefinitionDataParamCode.AppID,
                    Name = DbConstDefinitionDataParamCode.AppID,
                    Comment = "公众账号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 商户号
        /// </summary>
        public static DataParamEntity DataParamMchID
        {
            // Fresh entity with TenantId read at this point.
            get
            {
                // Merchant number, empty in both Value and DefaultValue until configured.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000218"),
                    Code = DbConstDefinitionDataParamCode.MchID,
                    Name = DbConstDefinitionDataParamCode.MchID,
                    Comment = "商户号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 微信支付Key值
        /// </summary>
        public static DataParamEntity DataParamWXKey
        {
            // New object per access.
            get
            {
                // Empty string for the payment key. It sits with AppID and MchID as the three
                // payment settings seeded empty.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000219"),
                    Code = DbConstDefinitionDataParamCode.WXKey,
                    Name = DbConstDefinitionDataParamCode.WXKey,
                    Comment = "微信支付Key值",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用不合理价格提醒
        /// </summary>
        public static DataParamEntity DataParamIsPriceWarn
        {
            // A fresh instance per call.
            get
            {
                // Bool "0", so the unreasonable-price warning starts off. MinPrice and MaxPrice
                // below give its range.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000220"),
                    Code = DbConstDefinitionDataParamCode.IsPriceWarn,
                    Name = DbConstDefinitionDataParamCode.IsPriceWarn,
                    Comment = "是否启用不合理价格提醒",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 最小合理价格
        /// </summary>
        public static DataParamEntity DataParamMinPrice
        {
            // Constructed each read.
            get
            {
                // Decimal-tagged lower bound "0". With MaxPrice at 1000, the seeded reasonable
                // range is 0 to 1000.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000221"),
                    Code = DbConstDefinitionDataParamCode.MinPrice,
                    Name = DbConstDefinitionDataParamCode.MinPrice,
                    Comment = "最小合理价格",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 最大合理价格
        /// </summary>
        public static DataParamEntity DataParamMaxPrice
        {
            // Fresh entity per access.
            get
            {
                // Decimal-tagged upper bound "1000", the top of the 0–1000 range that MinPrice
                // starts.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000222"),
                    Code = DbConstDefinitionDataParamCode.MaxPrice,
                    Name = DbConstDefinitionDataParamCode.MaxPrice,
                    Comment = "最大合理价格",
                    Value = "1000",
                    DefaultValue="1000",
                    ValueDataType = "Decimal",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 购进及验收单自动生成清斗与装斗记录
        /// </summary>
        public static DataParamEntity DataParamIsClearupAndDressup
        {
            // New object with the current TenantId.
            get
            {
                // Bool "0", so clear-out and fill records are not generated from receipts.
                // IsClearupAndDressup2 further down is the by-batch variant with its own code.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000223"),
                    Code = DbConstDefinitionDataParamCode.IsClearupAndDressup,
                    Name = DbConstDefinitionDataParamCode.IsClearupAndDressup,
                    Comment = "购进及验收单自动生成清斗与装斗记录",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否使用监管码购进和销售
        /// </summary>
        public static DataParamEntity DataParamIsMonCode
        {
            // Fresh instance per call.
            get
            {
                // Bool "1", so codes are used in purchasing and sales by default. This is a
                // separate code from IsUseMonCode, although both start on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000225"),
                    Code = DbConstDefinitionDataParamCode.IsMonCode,
                    Name = DbConstDefinitionDataParamCode.IsMonCode,
                    Comment = "是否使用监管码购进和销售",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 生日前几天
        /// </summary>
        public static DataParamEntity DataParamBirthDayBefor
        {
            // Built anew on each read.
            get
            {
                // Int-tagged 7 days before the birthday. With BirthDayAfter also at 7, the seeded
                // window runs from 7 days before to 7 days after.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000226"),
                    Code = DbConstDefinitionDataParamCode.BirthDayBefor,
                    Name = DbConstDefinitionDataParamCode.BirthDayBefor,
                    Comment = "生日前几天",
                    Value = "7",
                    DefaultValue="7",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 生日后几天
        /// </summary>
        public static DataParamEntity DataParamBirthDayAfter
        {
            // Fresh entity per access.
            get
            {
                // Int-tagged 7 days after the birthday, closing the symmetric window opened by
                // BirthDayBefor.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000227"),
                    Code = DbConstDefinitionDataParamCode.BirthDayAfter,
                    Name = DbConstDefinitionDataParamCode.BirthDayAfter,
                    Comment = "生日后几天",
                    Value = "7",
                    DefaultValue="7",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否提示会员生日
        /// </summary>
        public static DataParamEntity DataParamIsBirthDay
        {
            // New object per call.
            get
            {
                // Bool "0", so birthday prompts start off even though the window rows above are
                // seeded.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000228"),
                    Code = DbConstDefinitionDataParamCode.IsBirthDay,
                    Name = DbConstDefinitionDataParamCode.IsBirthDay,
                    Comment = "是否提示会员生日",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 使用二代身份证阅读器
        /// </summary>
        public static DataParamEntity DataParamIsUseIdentityRead
        {
            // A fresh instance with TenantId read now.
            get
            {
                // Bool "0", so the identity card reader is not used by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000229"),
                    Code = DbConstDefinitionDataParamCode.IsUseIdentityRead,
                    Name = DbConstDefinitionDataParamCode.IsUseIdentityRead,
                    Comment = "使用二代身份证阅读器",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否手动录入追溯码
        /// </summary>
        public static DataParamEntity DataParamIsAllowUserInputTraceCode
        {
            // Constructed on each access.
            get
            {
                // The last Id group ends in the hex digit A, which Guid.Parse accepts. The Comment
                // adds "allow" to the summary's wording; the seed "0" leaves manual entry of trace
                // codes off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-00000000022A"),
                    Code = DbConstDefinitionDataParamCode.IsAllowUserInputTraceCode,
                    Name = DbConstDefinitionDataParamCode.IsAllowUserInputTraceCode,
                    Comment = "是否允许手动录入追溯码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照时间段销售商品会员双倍积分
        /// </summary>
        public static DataParamEntity DataParamIsSaleIntegral
        {
            // Fresh entity per read.
            get
            {
                // Bool "0", so double points within a time window start off. The next two rows
                // hold the window's start and end.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000230"),
                    Code = DbConstDefinitionDataParamCode.IsSaleIntegral,
                    Name = DbConstDefinitionDataParamCode.IsSaleIntegral,
                    Comment = "按照时间段销售商品会员双倍积分",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照时间段销售商品会员双倍积分开始时间
        /// </summary>
        public static DataParamEntity DataParamIsSaleIntegralStartTime
        {
            // New object per call.
            get
            {
                // DateTime-tagged start literal in yyyy-MM-dd HH:mm:ss form, with the same text in
                // Value and DefaultValue. The code name carries an Is prefix even though the row
                // holds a timestamp.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000231"),
                    Code = DbConstDefinitionDataParamCode.IsSaleIntegralStartTime,
                    Name = DbConstDefinitionDataParamCode.IsSaleIntegralStartTime,
                    Comment = "按照时间段销售商品会员双倍积分开始时间",
                    Value = "2018-01-03 10:50:59",
                    DefaultValue="2018-01-03 10:50:59",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照时间段销售商品会员双倍积分结束时间
        /// </summary>
        public static DataParamEntity DataParamIsSaleIntegralEndTime
        {
            // Fresh instance per access.
            get
            {
                // DateTime-tagged end of the window. It is seeded about one day after the start
                // literal above, so the default window is one day long.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000232"),
                    Code = DbConstDefinitionDataParamCode.IsSaleIntegralEndTime,
                    Name = DbConstDefinitionDataParamCode.IsSaleIntegralEndTime,
                    Comment = "按照时间段销售商品会员双倍积分结束时间",
                    Value = "2018-01-04 10:50:44",
                    DefaultValue="2018-01-04 10:50:44",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 打印销售员代码
        /// </summary>
        public static DataParamEntity DataParamIsSalePersonCode
        {
            // Built anew with the current TenantId.
            get
            {
                // Bool "0", so the salesperson code is not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000234"),
                    Code = DbConstDefinitionDataParamCode.IsSalePersonCode,
                    Name = DbConstDefinitionDataParamCode.IsSalePersonCode,
                    Comment = "打印销售员代码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 打印销售员名称
        /// </summary>
        public static DataParamEntity DataParamIsSalePersonName
        {
            // Fresh entity per read.
            get
            {
                // Bool "0", so the salesperson name is not printed by default either.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000235"),
                    Code = DbConstDefinitionDataParamCode.IsSalePersonName,
                    Name = DbConstDefinitionDataParamCode.IsSalePersonName,
                    Comment = "打印销售员名称",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 中药不打印商品名称
        /// </summary>
        public static DataParamEntity DataParamIsPrintName
        {
            // New object per call.
            get
            {
                // Bool "0". The label reads as "do not print", so "0" leaves herbal item names
                // printed.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000236"),
                    Code = DbConstDefinitionDataParamCode.IsPrintName,
                    Name = DbConstDefinitionDataParamCode.IsPrintName,
                    Comment = "中药不打印商品名称",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 小票打印会员累计积分
        /// </summary>
        public static DataParamEntity DataParamIsTotalIntegral
        {
            // A fresh instance per access.
            get
            {
                // Bool "0", so a member's accumulated points are left off the receipt.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000237"),
                    Code = DbConstDefinitionDataParamCode.IsTotalIntegral,
                    Name = DbConstDefinitionDataParamCode.IsTotalIntegral,
                    Comment = "小票打印会员累计积分",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否验证唯一性
        /// </summary>
        public static DataParamEntity DataParamIsCheckUnique
        {
            // Constructed on each read.
            get
            {
                // Bool "0", so the uniqueness check starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000238"),
                    Code = DbConstDefinitionDataParamCode.IsCheckUnique,
                    Name = DbConstDefinitionDataParamCode.IsCheckUnique,
                    Comment = "是否验证唯一性",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否验证会员密码
        /// </summary>
        public static DataParamEntity DataParamIsCheckVip
        {
            // Fresh entity with TenantId read now.
            get
            {
                // Bool "0", so member passwords are not verified by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000242"),
                    Code = DbConstDefinitionDataParamCode.IsCheckVip,
                    Name = DbConstDefinitionDataParamCode.IsCheckVip,
                    Comment = "是否验证会员密码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 月末是否提示月结
        /// </summary>
        public static DataParamEntity DataParamIsMonthBalance
        {
            // New object per call.
            get
            {
                // Bool "0", so no month-end closing prompt appears by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000243"),
                    Code = DbConstDefinitionDataParamCode.IsMonthBalance,
                    Name = DbConstDefinitionDataParamCode.IsMonthBalance,
                    Comment = "月末是否提示月结",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 多销售端是否跨销售端解挂
        /// </summary>
        public static DataParamEntity DataParamIsCanclePending
        {
            // Fresh instance per read.
            get
            {
                // Bool "0", so a suspended sale cannot be resumed from a different sales terminal
                // by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000244"),
                    Code = DbConstDefinitionDataParamCode.IsCanclePending,
                    Name = DbConstDefinitionDataParamCode.IsCanclePending,
                    Comment = "多销售端是否跨销售端解挂",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 销售单特殊药品总数限购
        /// </summary>
        public static DataParamEntity DataParamSpecialDrugsLimit
        {
            // Built on demand.
            get
            {
                // Int-tagged total cap on special drugs per sale, seeded 0. IsSpecialDrugsLimit
                // below is the switch that turns the cap on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000245"),
                    Code = DbConstDefinitionDataParamCode.SpecialDrugsLimit,
                    Name = DbConstDefinitionDataParamCode.SpecialDrugsLimit,
                    Comment = "销售单特殊药品总数限购",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用销售单特殊药品总数限购
        /// </summary>
        public static DataParamEntity DataParamIsSpecialDrugsLimit
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so the per-sale special-drug cap in the row above is inactive by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000246"),
                    Code = DbConstDefinitionDataParamCode.IsSpecialDrugsLimit,
                    Name = DbConstDefinitionDataParamCode.IsSpecialDrugsLimit,
                    Comment = "是否启用销售单特殊药品总数限购",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 供应商严格控制委托人有效期
        /// </summary>
        public static DataParamEntity DataParamIsPrincipalUsefulDate
        {
            // New object with the static TenantId.
            get
            {
                // Bool "0", so strict checking of a supplier agent's validity period starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000247"),
                    Code = DbConstDefinitionDataParamCode.IsPrincipalUsefulDate,
                    Name = DbConstDefinitionDataParamCode.IsPrincipalUsefulDate,
                    Comment = "供应商严格控制委托人有效期",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否上传医保数据
        /// </summary>
        public static DataParamEntity DataParamIsUploadYBData
        {
            // A fresh instance per call.
            get
            {
                // Bool "0", so medical insurance data is not uploaded by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000248"),
                    Code = DbConstDefinitionDataParamCode.IsUploadYBData,
                    Name = DbConstDefinitionDataParamCode.IsUploadYBData,
                    Comment = "是否上传医保数据",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否手动生成并上传监管码
        /// </summary>
        public static DataParamEntity DataParamIsManualUploadMon
        {
            // Constructed on each read.
            get
            {
                // Bool "0", so codes are not generated and uploaded manually by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000249"),
                    Code = DbConstDefinitionDataParamCode.IsManualUploadMon,
                    Name = DbConstDefinitionDataParamCode.IsManualUploadMon,
                    Comment = "是否手动生成并上传监管码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 不可编辑温湿度时间
        /// </summary>
        public static DataParamEntity DataParamIsEditTime
        {
            // Fresh entity per access.
            get
            {
                // Bool "0". The label reads as "not editable", so "0" leaves temperature and
                // humidity times editable.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000250"),
                    Code = DbConstDefinitionDataParamCode.IsEditTime,
                    Name = DbConstDefinitionDataParamCode.IsEditTime,
                    Comment = "不可编辑温湿度时间",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 不可编辑温湿度时间
        /// </summary>
        public static DataParamEntity DataParamIsUploadMTInfo
        {
            // New object per call.
            get
            {
                // Bool "0". This row shares its Comment text with IsEditTime above; only the
                // IsUploadMTInfo code and the Id tell the two apart.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000251"),
                    Code = DbConstDefinitionDataParamCode.IsUploadMTInfo,
                    Name = DbConstDefinitionDataParamCode.IsUploadMTInfo,
                    Comment = "不可编辑温湿度时间",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否上传温湿度记录
        /// </summary>
        public static DataParamEntity DataParamIsUploadDampInfo
        {
            // Fresh instance with TenantId read at call time.
            get
            {
                // Bool "0", so temperature and humidity records are not uploaded by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000252"),
                    Code = DbConstDefinitionDataParamCode.IsUploadDampInfo,
                    Name = DbConstDefinitionDataParamCode.IsUploadDampInfo,
                    Comment = "是否上传温湿度记录",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否允许修改特殊药品登记信息
        /// </summary>
        public static DataParamEntity DataParamIsEditSpecialDrugs
        {
            // Built anew on each access.
            get
            {
                // Bool "0", so special-drug registration details cannot be edited by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000253"),
                    Code = DbConstDefinitionDataParamCode.IsEditSpecialDrugs,
                    Name = DbConstDefinitionDataParamCode.IsEditSpecialDrugs,
                    Comment = "是否允许修改特殊药品登记信息",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 特殊药品必须登记身份证
        /// </summary>
        public static DataParamEntity DataParamSpecialDrugMustRegId
        {
            // Fresh entity per read.
            get
            {
                // Its Id sits in a different range from the rows around it, so Ids are not in list
                // order. The seed bool "0" means a special-drug sale does not require ID
                // registration.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000414"),
                    Code = DbConstDefinitionDataParamCode.SpecialDrugMustRegId,
                    Name = DbConstDefinitionDataParamCode.SpecialDrugMustRegId,
                    Comment = "特殊药品必须登记身份证(实名登记购买人信息)后销售",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 特殊药品必须登记处方
        /// </summary>
        public static DataParamEntity DataParamSpecialDrugMustRegRcp
        {
            // New object per call.
            get
            {
                // Bool "0", so a special-drug sale does not require a registered prescription by
                // default. It pairs with the ID-registration row above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000415"),
                    Code = DbConstDefinitionDataParamCode.SpecialDrugMustRegRcp,
                    Name = DbConstDefinitionDataParamCode.SpecialDrugMustRegRcp,
                    Comment = "特殊药品必须登记处方后销售",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否打印会员余额
        /// </summary>
        public static DataParamEntity DataParamIsMemberAmt
        {
            // A fresh instance per access.
            get
            {
                // Bool "0", so the member balance is left off the receipt.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000254"),
                    Code = DbConstDefinitionDataParamCode.IsMemberAmt,
                    Name = DbConstDefinitionDataParamCode.IsMemberAmt,
                    Comment = "是否打印会员余额",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否打印优惠金额
        /// </summary>
        public static DataParamEntity DataParamIsDiscountAmount
        {
            // Constructed on each read.
            get
            {
                // Bool "0", so the discount amount is not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000255"),
                    Code = DbConstDefinitionDataParamCode.IsDiscountAmount,
                    Name = DbConstDefinitionDataParamCode.IsDiscountAmount,
                    Comment = "打印优惠金额",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否提示日结
        /// </summary>
        public static DataParamEntity DataParamIsDayBalance
        {
            // Fresh entity with the current TenantId.
            get
            {
                // Bool "0", so there is no daily closing prompt by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000256"),
                    Code = DbConstDefinitionDataParamCode.IsDayBalance,
                    Name = DbConstDefinitionDataParamCode.IsDayBalance,
                    Comment = "是否提示日结",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 销售端先选择会员
        /// </summary>
        public static DataParamEntity DataParamIsFirstCheckMember
        {
            // New object per call.
            get
            {
                // Bool "0", so the sales terminal does not force choosing a member first.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000257"),
                    Code = DbConstDefinitionDataParamCode.IsFirstCheckMember,
                    Name = DbConstDefinitionDataParamCode.IsFirstCheckMember,
                    Comment = "销售端先选择会员",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 全部限购数量
        /// </summary>
        public static DataParamEntity DataParamAllLimit
        {
            // Fresh instance per read.
            get
            {
                // Int-tagged overall purchase limit, seeded 0. The category limits that follow are
                // all seeded 0 as well.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000258"),
                    Code = DbConstDefinitionDataParamCode.AllLimit,
                    Name = DbConstDefinitionDataParamCode.AllLimit,
                    Comment = "全部限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 蛋白同化制剂限购数量
        /// </summary>
        public static DataParamEntity DataParamDbthzjLimit
        {
            // Built on demand.
            get
            {
                // Int-tagged limit for this drug category, seeded 0 like every category limit in
                // this group.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000259"),
                    Code = DbConstDefinitionDataParamCode.DbthzjLimit,
                    Name = DbConstDefinitionDataParamCode.DbthzjLimit,
                    Comment = "蛋白同化制剂限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 含麻复方限购数量
        /// </summary>
        public static DataParamEntity DataParamHmffLimit
        {
            // Fresh entity per access.
            get
            {
                // Int-tagged category limit, seeded "0" in both Value and DefaultValue.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000260"),
                    Code = DbConstDefinitionDataParamCode.HmffLimit,
                    Name = DbConstDefinitionDataParamCode.HmffLimit,
                    Comment = "含麻复方限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 精神类药品限购数量
        /// </summary>
        public static DataParamEntity DataParamJslypLimit
        {
            // New object with TenantId read now.
            get
            {
                // Int 0 for this category's limit. It is read only when category limits are
                // switched on through IsSpecialDrugType.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000261"),
                    Code = DbConstDefinitionDataParamCode.JslypLimit,
                    Name = DbConstDefinitionDataParamCode.JslypLimit,
                    Comment = "精神类药品限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 抗生素药品限购数量
        /// </summary>
        public static DataParamEntity DataParamKssypLimit
        {
            // A fresh instance per call.
            get
            {
                // Int-tagged limit for antibiotic drugs, seeded 0.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000262"),
                    Code = DbConstDefinitionDataParamCode.KssypLimit,
                    Name = DbConstDefinitionDataParamCode.KssypLimit,
                    Comment = "抗生素药品限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 麻醉药品限购数量
        /// </summary>
        public static DataParamEntity DataParamMzypLimit
        {
            // Constructed on each read.
            get
            {
                // Int-tagged limit for anaesthetic drugs, seeded 0.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000263"),
                    Code = DbConstDefinitionDataParamCode.MzypLimit,
                    Name = DbConstDefinitionDataParamCode.MzypLimit,
                    Comment = "麻醉药品限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 肽类制剂限购数量
        /// </summary>
        public static DataParamEntity DataParamTlzjLimit
        {
            // Fresh entity per access.
            get
            {
                // Int-tagged limit for peptide preparations, seeded 0. It is the last of the seven
                // limit rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000264"),
                    Code = DbConstDefinitionDataParamCode.TlzjLimit,
                    Name = DbConstDefinitionDataParamCode.TlzjLimit,
                    Comment = "肽类制剂限购数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 医保无需扫条形码销售药品
        /// </summary>
        public static DataParamEntity DataParamIsSweepCode
        {
            // New object per call.
            get
            {
                // Bool "1", so insured sales may proceed without scanning a barcode by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000267"),
                    Code = DbConstDefinitionDataParamCode.IsSweepCode,
                    Name = DbConstDefinitionDataParamCode.IsSweepCode,
                    Comment = "医保无需扫条形码销售药品",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 结账清除销售员
        /// </summary>
        public static DataParamEntity DataParamIsClearSeller
        {
            // Fresh instance with the static TenantId.
            get
            {
                // Bool "0", so the salesperson is kept after checkout by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000268"),
                    Code = DbConstDefinitionDataParamCode.IsClearSeller,
                    Name = DbConstDefinitionDataParamCode.IsClearSeller,
                    Comment = "结账清除销售员",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 打印原价总金额
        /// </summary>
        public static DataParamEntity DataParamIsOriginalPriceAmt
        {
            // Built on each read.
            get
            {
                // Bool "0", so the original-price total is not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000269"),
                    Code = DbConstDefinitionDataParamCode.IsOriginalPriceAmt,
                    Name = DbConstDefinitionDataParamCode.IsOriginalPriceAmt,
                    Comment = "打印原价总金额",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 中药不打印明细
        /// </summary>
        public static DataParamEntity DataParamIsPrintDetail
        {
            // Fresh entity per access.
            get
            {
                // Bool "0". The label reads as "do not print", so "0" keeps herbal details
                // printed.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000270"),
                    Code = DbConstDefinitionDataParamCode.IsPrintDetail,
                    Name = DbConstDefinitionDataParamCode.IsPrintDetail,
                    Comment = "中药不打印明细",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 打印销售时间
        /// </summary>
        public static DataParamEntity DataParamIsSaleTime
        {
            // New object per call.
            get
            {
                // Bool "0", so the sale time is left off the printout.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000271"),
                    Code = DbConstDefinitionDataParamCode.IsSaleTime,
                    Name = DbConstDefinitionDataParamCode.IsSaleTime,
                    Comment = "打印销售时间",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 打印医保药分类
        /// </summary>
        public static DataParamEntity DataParamIsBYBBXType
        {
            // A fresh instance per read.
            get
            {
                // Bool "0", so the insurance drug class is not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000272"),
                    Code = DbConstDefinitionDataParamCode.IsBYBBXType,
                    Name = DbConstDefinitionDataParamCode.IsBYBBXType,
                    Comment = "打印医保药分类",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 商品不打印明细
        /// </summary>
        public static DataParamEntity DataParamIsGoodPrintDetail
        {
            // Constructed anew with TenantId read now.
            get
            {
                // Bool "0". The label reads as "do not print", so goods details print by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000273"),
                    Code = DbConstDefinitionDataParamCode.IsGoodPrintDetail,
                    Name = DbConstDefinitionDataParamCode.IsGoodPrintDetail,
                    Comment = "商品不打印明细",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 小票打印支付明细与金额
        /// </summary>
        public static DataParamEntity DataParamIsPayListType
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so payment breakdown and amounts are left off the receipt.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000274"),
                    Code = DbConstDefinitionDataParamCode.IsPayListType,
                    Name = DbConstDefinitionDataParamCode.IsPayListType,
                    Comment = "小票打印支付明细与金额",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否在销售端显示提成金额
        /// </summary>
        public static DataParamEntity DataParamIsDisAmountSale
        {
            // New object per call.
            get
            {
                // Bool "0", so the commission amount is hidden on the sales terminal.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000275"),
                    Code = DbConstDefinitionDataParamCode.IsDisAmountSale,
                    Name = DbConstDefinitionDataParamCode.IsDisAmountSale,
                    Comment = "是否在销售端显示提成金额",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否按照星期销售会员双倍积分
        /// </summary>
        public static DataParamEntity DataParamIsIntegralMultipleByWeek
        {
            // Fresh instance per read.
            get
            {
                // Bool "1", so double points by weekday start on. The multiplier, day range and
                // day list follow in the next rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000276"),
                    Code = DbConstDefinitionDataParamCode.IsIntegralMultipleByWeek,
                    Name = DbConstDefinitionDataParamCode.IsIntegralMultipleByWeek,
                    Comment = "是否按照星期销售会员双倍积分",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否显示系统实盘数量
        /// </summary>
        public static DataParamEntity DataParamIsSysQty
        {
            // Built on each access.
            get
            {
                // The Comment narrows this row to mobile stock counts, which the summary does not.
                // The seed bool "0" hides the system quantity.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000277"),
                    Code = DbConstDefinitionDataParamCode.IsSysQty,
                    Name = DbConstDefinitionDataParamCode.IsSysQty,
                    Comment = "手机端盘点是否显示系统实盘数量",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 会员积分倍数
        /// </summary>
        public static DataParamEntity DataParamIntegralMultiple
        {
            // Fresh entity with the current TenantId.
            get
            {
                // Int-tagged multiplier 2. For example, a sale that earns 10 points would earn 20
                // on a qualifying day if the multiplier is applied directly.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000278"),
                    Code = DbConstDefinitionDataParamCode.IntegralMultiple,
                    Name = DbConstDefinitionDataParamCode.IntegralMultiple,
                    Comment = "会员积分倍数",
                    Value = "2",
                    DefaultValue="2",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照星期销售会员双倍积分开始时间
        /// </summary>
        public static DataParamEntity DataParamWeekStart
        {
            // New object per call.
            get
            {
                // Int-tagged first day of the range, 1. With WeekEnd at 7, the seeded range spans
                // all seven days.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000279"),
                    Code = DbConstDefinitionDataParamCode.WeekStart,
                    Name = DbConstDefinitionDataParamCode.WeekStart,
                    Comment = "按照星期销售会员双倍积分开始时间",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照星期销售会员双倍积分结束时间
        /// </summary>
        public static DataParamEntity DataParamWeekEnd
        {
            // Fresh instance per read.
            get
            {
                // Int-tagged last day of the range, 7, the other end of the 1–7 span.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000280"),
                    Code = DbConstDefinitionDataParamCode.WeekEnd,
                    Name = DbConstDefinitionDataParamCode.WeekEnd,
                    Comment = "按照星期销售会员双倍积分结束时间",
                    Value = "7",
                    DefaultValue="7",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 按照星期销售会员双倍积分时间
        /// </summary>
        public static DataParamEntity DataParamWeekTime
        {
            // Constructed anew.
            get
            {
                // A comma-separated list of seven tokens, from cbWeek1 to cbWeek7, each appearing
                // once but not in numeric order. Splitting on commas gives seven entries, so every
                // day is selected by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000281"),
                    Code = DbConstDefinitionDataParamCode.WeekTime,
                    Name = DbConstDefinitionDataParamCode.WeekTime,
                    Comment = "按照星期销售会员双倍积分时间",
                    Value = "cbWeek7,cbWeek1,cbWeek2,cbWeek6,cbWeek3,cbWeek4,cbWeek5",
                    DefaultValue="cbWeek7,cbWeek1,cbWeek2,cbWeek6,cbWeek3,cbWeek4,cbWeek5",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 商品初始化时不匹配直接导入
        /// </summary>
        public static DataParamEntity DataParamIsImportLocal
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so unmatched goods are not imported directly during initialisation.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000282"),
                    Code = DbConstDefinitionDataParamCode.IsImportLocal,
                    Name = DbConstDefinitionDataParamCode.IsImportLocal,
                    Comment = "商品初始化时不匹配直接导入",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用银海九阵二维码
        /// </summary>
        public static DataParamEntity DataParamIsYbQRCode
        {
            // New object with TenantId read now.
            get
            {
                // Bool "1", so this insurance QR code option starts on. Its Yunnan counterpart
                // further down starts at "0".
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000283"),
                    Code = DbConstDefinitionDataParamCode.IsYbQRCode,
                    Name = DbConstDefinitionDataParamCode.IsYbQRCode,
                    Comment = "是否启用银海九阵二维码",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用扩展打印演示
        /// </summary>
        public static DataParamEntity DataParamIsUseFstreport
        {
            // A fresh instance per call.
            get
            {
                // Bool "0", so the extended print preview is off by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000284"),
                    Code = DbConstDefinitionDataParamCode.IsUseFstreport,
                    Name = DbConstDefinitionDataParamCode.IsUseFstreport,
                    Comment = "是否启用扩展打印演示",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 打印剂型
        /// </summary>
        public static DataParamEntity DataParamIsDoesType
        {
            // Built on each read.
            get
            {
                // Bool "0", so the dosage form is not printed by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000285"),
                    Code = DbConstDefinitionDataParamCode.IsDoesType,
                    Name = DbConstDefinitionDataParamCode.IsDoesType,
                    Comment = "打印剂型",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 流通上传文件夹过大时是否删除
        /// </summary>
        public static DataParamEntity DataParamIsUploadFileDel
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so the upload folder is not deleted when it grows. UploadFileSize
                // below holds the size threshold.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000286"),
                    Code = DbConstDefinitionDataParamCode.IsUploadFileDel,
                    Name = DbConstDefinitionDataParamCode.IsUploadFileDel,
                    Comment = "流通上传文件夹过大时是否删除",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 删除流通文件夹设定大小
        /// </summary>
        public static DataParamEntity DataParamUploadFileSize
        {
            // New object per call.
            get
            {
                // Int-tagged threshold 1000 for deleting the upload folder. The getter records no
                // unit.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000287"),
                    Code = DbConstDefinitionDataParamCode.UploadFileSize,
                    Name = DbConstDefinitionDataParamCode.UploadFileSize,
                    Comment = "删除流通文件夹设定大小",
                    Value = "1000",
                    DefaultValue="1000",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 烟台医保网签用户编码
        /// </summary>
        public static DataParamEntity DataParamYbCzybh
        {
            // Fresh instance with the current TenantId.
            get
            {
                // String-tagged user code made of ten zero characters. Under the string tag the
                // full ten-character text is kept instead of being read as a number.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000288"),
                    Code = DbConstDefinitionDataParamCode.YbCzybh,
                    Name = DbConstDefinitionDataParamCode.YbCzybh,
                    Comment = "烟台医保网签用户编码",
                    Value = "0000000000",
                    DefaultValue="0000000000",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 烟台医保注册码
        /// </summary>
        public static DataParamEntity DataParamYbRegno
        {
            // Constructed on each read.
            get
            {
                // Empty string for the registration code; it stays empty until configured.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000289"),
                    Code = DbConstDefinitionDataParamCode.YbRegno,
                    Name = DbConstDefinitionDataParamCode.YbRegno,
                    Comment = "烟台医保注册码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 烟台医保机构编码
        /// </summary>
        public static DataParamEntity DataParamYbSbjgbh
        {
            // Fresh entity per access.
            get
            {
                // A six-character string of zeros under the string tag, so its length is kept in
                // full.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000290"),
                    Code = DbConstDefinitionDataParamCode.YbSbjgbh,
                    Name = DbConstDefinitionDataParamCode.YbSbjgbh,
                    Comment = "烟台医保机构编码",
                    Value = "000000",
                    DefaultValue="000000",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 读卡器端口
        /// </summary>
        public static DataParamEntity DataParamYbPort
        {
            // New object per call.
            get
            {
                // String "AUTO" rather than a port number, so the row holds a keyword until a
                // specific port is set.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000291"),
                    Code = DbConstDefinitionDataParamCode.YbPort,
                    Name = DbConstDefinitionDataParamCode.YbPort,
                    Comment = "读卡器端口",
                    Value = "AUTO",
                    DefaultValue="AUTO",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否打印明细上市许可持有人
        /// </summary>
        public static DataParamEntity DataParamIsPrintHolder
        {
            // A fresh instance per read.
            get
            {
                // Bool "0", so the holder of the marketing authorisation is not printed on detail
                // lines.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000292"),
                    Code = DbConstDefinitionDataParamCode.IsPrintHolder,
                    Name = DbConstDefinitionDataParamCode.IsPrintHolder,
                    Comment = "是否打印明细上市许可持有人",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 医保密钥
        /// </summary>
        public static DataParamEntity DataParamRzPwd
        {
            // Built anew with TenantId read now.
            get
            {
                // Empty string under the string tag for the insurance key.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000293"),
                    Code = DbConstDefinitionDataParamCode.RzPwd,
                    Name = DbConstDefinitionDataParamCode.RzPwd,
                    Comment = "医保密钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 抹零金额是否平摊到商品明细
        /// </summary>
        public static DataParamEntity DataParamIsMalingToSalelist
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so the rounded-off amount is not spread across the goods lines by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000294"),
                    Code = DbConstDefinitionDataParamCode.IsMalingToSalelist,
                    Name = DbConstDefinitionDataParamCode.IsMalingToSalelist,
                    Comment = "抹零金额是否平摊到商品明细",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 购进及验收单自动生成清斗与装斗记录
        /// </summary>
        public static DataParamEntity DataParamIsClearupAndDressup2
        {
            // New object per call.
            get
            {
                // Bool "0". The Comment adds "by batch number", which separates this row from
                // IsClearupAndDressup above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000295"),
                    Code = DbConstDefinitionDataParamCode.IsClearupAndDressup2,
                    Name = DbConstDefinitionDataParamCode.IsClearupAndDressup2,
                    Comment = "购进及验收单自动生成清斗与装斗记录(按批号)",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 手机端库存查询是否显示零库存商品
        /// </summary>
        public static DataParamEntity DataParamIsZeroStock
        {
            // Fresh instance per read.
            get
            {
                // Bool "0", so the mobile stock query hides goods with zero stock.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000296"),
                    Code = DbConstDefinitionDataParamCode.IsZeroStock,
                    Name = DbConstDefinitionDataParamCode.IsZeroStock,
                    Comment = "手机端库存查询是否显示零库存商品",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 手机端库存查询是否按批次显示
        /// </summary>
        public static DataParamEntity DataParamIsBatch
        {
            // Constructed on each access.
            get
            {
                // Bool "0", so the mobile stock query does not split results by batch.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000297"),
                    Code = DbConstDefinitionDataParamCode.IsBatch,
                    Name = DbConstDefinitionDataParamCode.IsBatch,
                    Comment = "手机端库存查询是否按批次显示",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 新疆地区医保是否启用慢病模式
        /// </summary>
        public static DataParamEntity DataParamIsNCD
        {
            // Fresh entity with the static TenantId.
            get
            {
                // Bool "0", so the chronic disease mode for this region's insurance is off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000298"),
                    Code = DbConstDefinitionDataParamCode.IsNCD,
                    Name = DbConstDefinitionDataParamCode.IsNCD,
                    Comment = "新疆地区医保是否启用慢病模式",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// API_KEY
        /// </summary>
        public static DataParamEntity DataParamApiKey
        {
            // New object per call.
            get
            {
                // String-tagged, with the same literal in Value and DefaultValue, so the seeded
                // row starts at its default text.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000299"),
                    Code = DbConstDefinitionDataParamCode.ApiKey,
                    Name = DbConstDefinitionDataParamCode.ApiKey,
                    Comment = "API_KEY",
                    Value = "<API_KEY>",
                    DefaultValue="<API_KEY>",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// RSA私钥
        /// </summary>
        public static DataParamEntity DataParamRsaPrivateKey
        {
            // A fresh instance per read.
            get
            {
                // Unlike ApiKey and AppID2, this initializer assigns no DefaultValue, so
                // DefaultValue keeps the entity's own initial value while Value holds the literal.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000300"),
                    Code = DbConstDefinitionDataParamCode.RsaPrivateKey,
                    Name = DbConstDefinitionDataParamCode.RsaPrivateKey,
                    Comment = "RSA私钥",
                    Value = "<RSA_PRIVATE_KEY>",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 聚合支付APPID
        /// </summary>
        public static DataParamEntity DataParamAppID2
        {
            // Built on each access.
            get
            {
                // String-tagged ID for aggregated payment, with the same literal in both value
                // fields.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000301"),
                    Code = DbConstDefinitionDataParamCode.AppID2,
                    Name = DbConstDefinitionDataParamCode.AppID2,
                    Comment = "聚合支付APPID",
                    Value = "<APP_ID>",
                    DefaultValue="<APP_ID>",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否允许药师审方
        /// </summary>
        public static DataParamEntity DataParamIsPharmacists
        {
            // Fresh entity with TenantId read now.
            get
            {
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000302"),
                    Code = DbConstDefinitionDataParamCode.IsPharmacists,
                    Name = DbConstDefinitionDataParamCode.IsPharmacists,
                    Comment = "是否允许药师审方",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否启用云南二维码
        /// </summary>
        public static DataParamEntity DataParamIsYbQRCode_Yunnan
        {
            // New object per call.
            get
            {
                // Bool "0" for the Yunnan QR code, unlike the general IsYbQRCode row, which starts
                // at "1".
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000303"),
                    Code = DbConstDefinitionDataParamCode.IsYbQRCode_Yunnan,
                    Name = DbConstDefinitionDataParamCode.IsYbQRCode_Yunnan,
                    Comment = "是否启用云南二维码",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 甘肃医保支付接口地址
        /// </summary>
        public static DataParamEntity DataParamGansuYbUrl
        {
            // Fresh instance per read.
            get
            {
                // Empty string for the Gansu payment endpoint. The Gansu rows that follow are all
                // seeded empty as well.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000304"),
                    Code = DbConstDefinitionDataParamCode.GansuYbUrl,
                    Name = DbConstDefinitionDataParamCode.GansuYbUrl,
                    Comment = "甘肃医保支付接口地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付APPKEY
        /// </summary>
        public static DataParamEntity DataParamGansuYbAppKey
        {
            // Constructed on each access.
            get
            {
                // Empty app key string for the Gansu interface, filled in at configuration time.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000305"),
                    Code = DbConstDefinitionDataParamCode.GansuYbAppKey,
                    Name = DbConstDefinitionDataParamCode.GansuYbAppKey,
                    Comment = "甘肃医保支付APPKEY",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付APP秘钥
        /// </summary>
        public static DataParamEntity DataParamGansuYbAppSecret
        {
            // Fresh entity per call.
            get
            {
                // Empty app secret string, next to the app key row above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000306"),
                    Code = DbConstDefinitionDataParamCode.GansuYbAppSecret,
                    Name = DbConstDefinitionDataParamCode.GansuYbAppSecret,
                    Comment = "甘肃医保支付APP秘钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付接收方代码
        /// </summary>
        public static DataParamEntity DataParamGansuRecerSysCode
        {
            // New object with the current TenantId.
            get
            {
                // Empty receiver system code for Gansu requests.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000307"),
                    Code = DbConstDefinitionDataParamCode.GansuRecerSysCode,
                    Name = DbConstDefinitionDataParamCode.GansuRecerSysCode,
                    Comment = "甘肃医保支付接收方代码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付医药机构名称
        /// </summary>
        public static DataParamEntity DataParamGansuYbMedicalInstitutionName
        {
            // A fresh instance per read.
            get
            {
                // Empty institution name string for the Gansu interface.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000308"),
                    Code = DbConstDefinitionDataParamCode.GansuYbMedicalInstitutionName,
                    Name = DbConstDefinitionDataParamCode.GansuYbMedicalInstitutionName,
                    Comment = "甘肃医保支付医药机构名称",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付就医地编码
        /// </summary>
        public static DataParamEntity DataParamGansuMdtrtareaAdmvs
        {
            // Built on each access.
            get
            {
                // Empty treatment-area code string, kept as text so any leading zeros would
                // survive.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000309"),
                    Code = DbConstDefinitionDataParamCode.GansuMdtrtareaAdmvs,
                    Name = DbConstDefinitionDataParamCode.GansuMdtrtareaAdmvs,
                    Comment = "甘肃医保支付就医地编码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付接口版本号
        /// </summary>
        public static DataParamEntity DataParamGansuInfver
        {
            // Fresh entity per call.
            get
            {
                // Empty interface version string; the version is kept as text, not as a number.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000310"),
                    Code = DbConstDefinitionDataParamCode.GansuInfver,
                    Name = DbConstDefinitionDataParamCode.GansuInfver,
                    Comment = "甘肃医保支付接口版本号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付经办人类型
        /// </summary>
        public static DataParamEntity DataParamGansuOpterType
        {
            // New object with TenantId read now.
            get
            {
                // Empty operator type string for Gansu.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000311"),
                    Code = DbConstDefinitionDataParamCode.GansuOpterType,
                    Name = DbConstDefinitionDataParamCode.GansuOpterType,
                    Comment = "甘肃医保支付经办人类型",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付经办人编号
        /// </summary>
        public static DataParamEntity DataParamGansuOpter
        {
            // Fresh instance per read.
            get
            {
                // Empty operator number string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000312"),
                    Code = DbConstDefinitionDataParamCode.GansuOpter,
                    Name = DbConstDefinitionDataParamCode.GansuOpter,
                    Comment = "甘肃医保支付经办人编号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保支付经办人姓名
        /// </summary>
        public static DataParamEntity DataParamGansuOpterName
        {
            // Constructed on each access.
            get
            {
                // Empty operator name string, completing the three operator rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000313"),
                    Code = DbConstDefinitionDataParamCode.GansuOpterName,
                    Name = DbConstDefinitionDataParamCode.GansuOpterName,
                    Comment = "甘肃医保支付经办人姓名",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃医保卡连接地址
        /// </summary>
        public static DataParamEntity DataParamGansuCardUrl
        {
            // Fresh entity per call.
            get
            {
                // Empty card connection address for Gansu.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000314"),
                    Code = DbConstDefinitionDataParamCode.GansuCardUrl,
                    Name = DbConstDefinitionDataParamCode.GansuCardUrl,
                    Comment = "甘肃医保卡连接地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 甘肃电子凭证连接地址
        /// </summary>
        public static DataParamEntity DataParamGansuQrCodeUrl
        {
            // New object per read.
            get
            {
                // Empty QR code connection address. It is the last Gansu row; the
                // national-interface group follows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000315"),
                    Code = DbConstDefinitionDataParamCode.GansuQrCodeUrl,
                    Name = DbConstDefinitionDataParamCode.GansuQrCodeUrl,
                    Comment = "甘肃电子凭证连接地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }




        /// <summary>
        /// 国家统一医保支付接口地址
        /// </summary>
        public static DataParamEntity DataParamCountryYbUrl
        {
            // A fresh instance per access.
            get
            {
                // Empty national payment endpoint string. The Country rows mirror the Gansu set
                // field for field, each with its own Id.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000316"),
                    Code = DbConstDefinitionDataParamCode.CountryYbUrl,
                    Name = DbConstDefinitionDataParamCode.CountryYbUrl,
                    Comment = "国家统一医保支付接口地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付APPKEY
        /// </summary>
        public static DataParamEntity DataParamCountryYbAppKey
        {
            // Built on each call.
            get
            {
                // Empty national app key.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000317"),
                    Code = DbConstDefinitionDataParamCode.CountryYbAppKey,
                    Name = DbConstDefinitionDataParamCode.CountryYbAppKey,
                    Comment = "国家统一医保支付APPKEY",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付APP秘钥
        /// </summary>
        public static DataParamEntity DataParamCountryYbAppSecret
        {
            // Fresh entity with the static TenantId.
            get
            {
                // Empty national app secret.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000318"),
                    Code = DbConstDefinitionDataParamCode.CountryYbAppSecret,
                    Name = DbConstDefinitionDataParamCode.CountryYbAppSecret,
                    Comment = "国家统一医保支付APP秘钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付接收方代码
        /// </summary>
        public static DataParamEntity DataParamCountryRecerSysCode
        {
            // New object per read.
            get
            {
                // Empty national receiver system code.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000319"),
                    Code = DbConstDefinitionDataParamCode.CountryRecerSysCode,
                    Name = DbConstDefinitionDataParamCode.CountryRecerSysCode,
                    Comment = "国家统一医保支付接收方代码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付医药机构名称
        /// </summary>
        public static DataParamEntity DataParamCountryYbMedicalInstitutionName
        {
            // Fresh instance per access.
            get
            {
                // Empty national institution name string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000320"),
                    Code = DbConstDefinitionDataParamCode.CountryYbMedicalInstitutionName,
                    Name = DbConstDefinitionDataParamCode.CountryYbMedicalInstitutionName,
                    Comment = "国家统一医保支付医药机构名称",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付就医地编码
        /// </summary>
        public static DataParamEntity DataParamCountryMdtrtareaAdmvs
        {
            // Constructed on each call.
            get
            {
                // Empty national treatment-area code, kept as text.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000321"),
                    Code = DbConstDefinitionDataParamCode.CountryMdtrtareaAdmvs,
                    Name = DbConstDefinitionDataParamCode.CountryMdtrtareaAdmvs,
                    Comment = "国家统一医保支付就医地编码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付接口版本号
        /// </summary>
        public static DataParamEntity DataParamCountryInfver
        {
            // Fresh entity per read.
            get
            {
                // Empty national interface version string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000322"),
                    Code = DbConstDefinitionDataParamCode.CountryInfver,
                    Name = DbConstDefinitionDataParamCode.CountryInfver,
                    Comment = "国家统一医保支付接口版本号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付经办人类型
        /// </summary>
        public static DataParamEntity DataParamCountryOpterType
        {
            // New object with TenantId read now.
            get
            {
                // Empty national operator type.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000323"),
                    Code = DbConstDefinitionDataParamCode.CountryOpterType,
                    Name = DbConstDefinitionDataParamCode.CountryOpterType,
                    Comment = "国家统一医保支付经办人类型",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付经办人编号
        /// </summary>
        public static DataParamEntity DataParamCountryOpter
        {
            // A fresh instance per access.
            get
            {
                // Empty national operator number.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000324"),
                    Code = DbConstDefinitionDataParamCode.CountryOpter,
                    Name = DbConstDefinitionDataParamCode.CountryOpter,
                    Comment = "国家统一医保支付经办人编号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保支付经办人姓名
        /// </summary>
        public static DataParamEntity DataParamCountryOpterName
        {
            // Built on each call.
            get
            {
                // Empty national operator name.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000325"),
                    Code = DbConstDefinitionDataParamCode.CountryOpterName,
                    Name = DbConstDefinitionDataParamCode.CountryOpterName,
                    Comment = "国家统一医保支付经办人姓名",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 国家统一医保卡连接地址
        /// </summary>
        public static DataParamEntity DataParamCountryCardUrl
        {
            // Fresh entity per read.
            get
            {
                // Empty national card connection address.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000326"),
                    Code = DbConstDefinitionDataParamCode.CountryCardUrl,
                    Name = DbConstDefinitionDataParamCode.CountryCardUrl,
                    Comment = "国家统一医保卡连接地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 国家统一医保卡连接用户名
        /// </summary>
        public static DataParamEntity DataParamCountryCardUser
        {
            // New object per access.
            get
            {
                // Empty user name for the card connection. The Gansu group has no counterpart to
                // this row.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000327"),
                    Code = DbConstDefinitionDataParamCode.CountryCardUser,
                    Name = DbConstDefinitionDataParamCode.CountryCardUser,
                    Comment = "国家统一医保卡连接用户名",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 国家统一电子凭证连接地址
        /// </summary>
        public static DataParamEntity DataParamCountryQrCodeUrl
        {
            // Fresh instance with the current TenantId.
            get
            {
                // Empty national QR code connection address.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000328"),
                    Code = DbConstDefinitionDataParamCode.CountryQrCodeUrl,
                    Name = DbConstDefinitionDataParamCode.CountryQrCodeUrl,
                    Comment = "国家统一电子凭证连接地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 服务商代码
        /// </summary>
        public static DataParamEntity DataParamServiceCode
        {
            // Constructed on each call.
            get
            {
                // Empty service provider code string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000329"),
                    Code = DbConstDefinitionDataParamCode.ServiceCode,
                    Name = DbConstDefinitionDataParamCode.ServiceCode,
                    Comment = "服务商代码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 服务商识别码
        /// </summary>
        public static DataParamEntity DataParamServiceSign
        {
            // Fresh entity per read.
            get
            {
                // Empty service provider identifier string, paired with ServiceCode above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000330"),
                    Code = DbConstDefinitionDataParamCode.ServiceSign,
                    Name = DbConstDefinitionDataParamCode.ServiceSign,
                    Comment = "服务商识别码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }



        /// <summary>
        /// 是否启用国家标准医保
        /// </summary>
        public static DataParamEntity DataParamIsUseCountryYb
        {
            // New object per access.
            get
            {
                // Bool "1", so the national-standard insurance starts enabled, even though its
                // endpoint and credential rows are seeded empty.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000331"),
                    Code = DbConstDefinitionDataParamCode.IsUseCountryYb,
                    Name = DbConstDefinitionDataParamCode.IsUseCountryYb,
                    Comment = "是否启用国家标准医保",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }


        /// <summary>
        /// 青岛视频获取地址
        /// </summary>
        public static DataParamEntity DataParamQDTokkenUrl
        {
            // A fresh instance per call.
            get
            {
                // Empty string under the QDTokkenUrl code for the video fetch address.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000332"),
                    Code = DbConstDefinitionDataParamCode.QDTokkenUrl,
                    Name = DbConstDefinitionDataParamCode.QDTokkenUrl,
                    Comment = "青岛视频获取地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 青岛视频上传地址
        /// </summary>
        public static DataParamEntity DataParamQDUrl
        {
            // Built on each read.
            get
            {
                // Empty video upload address string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000333"),
                    Code = DbConstDefinitionDataParamCode.QDUrl,
                    Name = DbConstDefinitionDataParamCode.QDUrl,
                    Comment = "青岛视频上传地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 青岛视频APP秘钥
        /// </summary>
        public static DataParamEntity DataParamQDYbAppKey
        {
            // Fresh entity with TenantId read now.
            get
            {
                // Empty string under the QDYbAppKey code. Its Comment calls it a secret, while the
                // next row's Comment calls its value a key; each row is identified by its code.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000334"),
                    Code = DbConstDefinitionDataParamCode.QDYbAppKey,
                    Name = DbConstDefinitionDataParamCode.QDYbAppKey,
                    Comment = "青岛视频APP秘钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 青岛视频APPKey
        /// </summary>
        public static DataParamEntity DataParamQDYbAppSecret
        {
            // New object per access.
            get
            {
                // Empty string under the QDYbAppSecret code.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000335"),
                    Code = DbConstDefinitionDataParamCode.QDYbAppSecret,
                    Name = DbConstDefinitionDataParamCode.QDYbAppSecret,
                    Comment = "青岛视频APPKey",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 受卡机终端标识码
        /// </summary>
        public static DataParamEntity DataParamQDVaTermNo
        {
            // Fresh instance per call.
            get
            {
                // Empty terminal identifier string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000336"),
                    Code = DbConstDefinitionDataParamCode.QDVaTermNo,
                    Name = DbConstDefinitionDataParamCode.QDVaTermNo,
                    Comment = "受卡机终端标识码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 受卡方标识码
        /// </summary>
        public static DataParamEntity DataParamQDMchntNo
        {
            // Constructed on each read.
            get
            {
                // Empty card acceptor identifier string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000337"),
                    Code = DbConstDefinitionDataParamCode.QDMchntNo,
                    Name = DbConstDefinitionDataParamCode.QDMchntNo,
                    Comment = "受卡方标识码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 交班小票打印模式
        /// </summary>
        public static DataParamEntity DataParamFormatA
        {
            // Fresh entity per access.
            get
            {
                // The handover receipt print mode is tagged bool and seeded "1", so it acts as a
                // two-way switch that starts on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000338"),
                    Code = DbConstDefinitionDataParamCode.FormatA,
                    Name = DbConstDefinitionDataParamCode.FormatA,
                    Comment = "交班小票打印模式",
                    Value = "1",
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否是省本级的医保定点
        /// </summary>
        public static DataParamEntity DataParamIsSbMedicalInstitution
        {
            // New object per call.
            get
            {
                // Bool "0", so the store is not marked as a provincial-level insurance point.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000339"),
                    Code = DbConstDefinitionDataParamCode.IsSbMedicalInstitution,
                    Name = DbConstDefinitionDataParamCode.IsSbMedicalInstitution,
                    Comment = "是否是省本级的医保定点",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否是油田的医保定点
        /// </summary>
        public static DataParamEntity DataParamIsYtMedicalInstitution
        {
            // Fresh instance with the static TenantId.
            get
            {
                // Bool "0" for the oilfield insurance designation.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000340"),
                    Code = DbConstDefinitionDataParamCode.IsYtMedicalInstitution,
                    Name = DbConstDefinitionDataParamCode.IsYtMedicalInstitution,
                    Comment = "是否是油田的医保定点",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否是铁路的医保定点
        /// </summary>
        public static DataParamEntity DataParamIsTlMedicalInstitution
        {
            // Built on each read.
            get
            {
                // Bool "0" for the railway insurance designation. All three designation flags
                // start off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000341"),
                    Code = DbConstDefinitionDataParamCode.IsTlMedicalInstitution,
                    Name = DbConstDefinitionDataParamCode.IsTlMedicalInstitution,
                    Comment = "是否是铁路的医保定点",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否使用医保混合结算
        /// </summary>
        public static DataParamEntity DataParamIsUseMixedSettle
        {
            // Fresh entity per access.
            get
            {
                // Bool "0", so mixed insurance settlement is off by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000342"),
                    Code = DbConstDefinitionDataParamCode.IsUseMixedSettle,
                    Name = DbConstDefinitionDataParamCode.IsUseMixedSettle,
                    Comment = "是否使用医保混合结算",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 是否启用重庆两江新区药品智慧监管平台上传
        /// </summary>
        public static DataParamEntity DataParamIsUploadCQ
        {
            // New object per call.
            get
            {
                // Bool "0", so upload to the regional supervision platform starts off. The URL,
                // app id and key rows follow.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000350"),
                    Code = DbConstDefinitionDataParamCode.IsUploadCQ,
                    Name = DbConstDefinitionDataParamCode.IsUploadCQ,
                    Comment = "是否启用重庆两江新区药品智慧监管平台上传",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 重庆两江新区药品智慧监管平台上传地址
        /// </summary>
        public static DataParamEntity DataParamCQUrl
        {
            // A fresh instance per read.
            get
            {
                // Empty upload address string for that platform.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000351"),
                    Code = DbConstDefinitionDataParamCode.CQUrl,
                    Name = DbConstDefinitionDataParamCode.CQUrl,
                    Comment = "重庆两江新区药品智慧监管平台上传地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }
        /// <summary>
        /// 重庆两江新区药品智慧监管平台上传id
        /// </summary>
        public static DataParamEntity DataParamCQAppId
        {
            // Constructed on each access.
            get
            {
                // Empty app id string for the platform upload.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000352"),
                    Code = DbConstDefinitionDataParamCode.CQAppId,
                    Name = DbConstDefinitionDataParamCode.CQAppId,
                    Comment = "重庆两江新区药品智慧监管平台上传id",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        
        /// <summary>
        /// 重庆两江新区药品智慧监管平台上传密钥
        /// </summary>
        public static DataParamEntity DataParamCQKey
        {
            // Fresh entity with TenantId read now.
            get
            {
                // Empty key string, the last of the platform's three settings.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000353"),
                    Code = DbConstDefinitionDataParamCode.CQKey,
                    Name = DbConstDefinitionDataParamCode.CQKey,
                    Comment = "重庆两江新区药品智慧监管平台上传密钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否启用事前事中审核
        /// </summary>
        public static DataParamEntity DataParamIsUsePreSettle
        {
            // New object per call.
            get
            {
                // Bool "0", so pre-event and in-process review is disabled by default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000354"),
                    Code = DbConstDefinitionDataParamCode.IsUsePreSettle,
                    Name = DbConstDefinitionDataParamCode.IsUsePreSettle,
                    Comment = "是否启用事前事中审核",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 2103接口结算撤销不参与对账
        /// </summary>
        public static DataParamEntity DataParamIsbydz_2103
        {
            // Fresh instance per read.
            get
            {
                // Bool "0" under Isbydz_2103. Isbcydz_2103 further down carries the same Comment
                // text but a different code and Id.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000355"),
                    Code = DbConstDefinitionDataParamCode.Isbydz_2103,
                    Name = DbConstDefinitionDataParamCode.Isbydz_2103,
                    Comment = "结算撤销不参与对账",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 重庆九龙坡地区智慧药监服务平台数据上传
        /// </summary>
        public static DataParamEntity DataParamIsUploadJiuLong
        {
            // Built on each access.
            get
            {
                // Bool "0", so upload to this district platform starts off. It is configured by
                // the URL, Id, Key and Secret rows that follow.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000357"),
                    Code = DbConstDefinitionDataParamCode.IsUploadJiuLong,
                    Name = DbConstDefinitionDataParamCode.IsUploadJiuLong,
                    Comment = "是否启用重庆九龙坡地区智慧药监服务平台数据上传",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 重庆九龙坡地区智慧药监服务平台数据上传地址
        /// </summary>
        public static DataParamEntity DataParamJiuLongUrl
        {
            // Fresh entity per call.
            get
            {
                // Empty upload address string for the district platform.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000358"),
                    Code = DbConstDefinitionDataParamCode.JiuLongUrl,
                    Name = DbConstDefinitionDataParamCode.JiuLongUrl,
                    Comment = "重庆九龙坡地区智慧药监服务平台数据上传地址",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 重庆九龙坡地区智慧药监服务平台数据上传id
        /// </summary>
        public static DataParamEntity DataParamJiuLongId
        {
            // New object with the current TenantId.
            get
            {
                // Empty id string for the district upload.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000359"),
                    Code = DbConstDefinitionDataParamCode.JiuLongId,
                    Name = DbConstDefinitionDataParamCode.JiuLongId,
                    Comment = "重庆九龙坡地区智慧药监服务平台数据上传id",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 重庆九龙坡地区智慧药监服务平台数据上传密钥
        /// </summary>
        public static DataParamEntity DataParamJiuLongKey
        {
            // A fresh instance per read.
            get
            {
                // Empty key string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000360"),
                    Code = DbConstDefinitionDataParamCode.JiuLongKey,
                    Name = DbConstDefinitionDataParamCode.JiuLongKey,
                    Comment = "重庆九龙坡地区智慧药监服务平台数据上传密钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 重庆九龙坡地区智慧药监服务平台数据上传secret
        /// </summary>
        public static DataParamEntity DataParamJiuLongSecret
        {
            // Constructed on each access.
            get
            {
                // Empty secret string, completing the four district settings.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000361"),
                    Code = DbConstDefinitionDataParamCode.JiuLongSecret,
                    Name = DbConstDefinitionDataParamCode.JiuLongSecret,
                    Comment = "重庆九龙坡地区智慧药监服务平台数据上传secret",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 2104接口结算撤销不参与对账
        /// </summary>
        public static DataParamEntity DataParamIsbcydz_2103
        {
            // Fresh entity per call.
            get
            {
                // Bool "0". The Comment repeats the one on Isbydz_2103, so only the Isbcydz_2103
                // code and this Id separate the two.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000363"),
                    Code = DbConstDefinitionDataParamCode.Isbcydz_2103,
                    Name = DbConstDefinitionDataParamCode.Isbcydz_2103,
                    Comment = "结算撤销不参与对账",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否允许使用拆零单位采购
        /// </summary>
        public static DataParamEntity DataParamIsAllowChaiLingBuyin
        {
            // New object per read.
            get
            {
                // Bool "0", so purchasing in split units starts disallowed.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000389"),
                    Code = DbConstDefinitionDataParamCode.IsAllowChaiLingBuyin,
                    Name = DbConstDefinitionDataParamCode.IsAllowChaiLingBuyin,
                    Comment = "是否允许使用拆零单位采购",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 促销是否禁止使用药品作为赠品
        /// </summary>
        public static DataParamEntity DataParamIsAllowPromotionUseYaoPin
        {
            // The property name says Allow, but the row is stored and looked up under the
            // IsNotAllowPromotionUseYaoPin code.
            get
            {
                // Under that negative code, the seed "1" means using drugs as promotional gifts is
                // prohibited.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000390"),
                    Code = DbConstDefinitionDataParamCode.IsNotAllowPromotionUseYaoPin,
                    Name = DbConstDefinitionDataParamCode.IsNotAllowPromotionUseYaoPin,
                    Comment = "促销是否禁止使用药品作为赠品",
                    Value = "1",//是否禁止,默认是禁止的(为了在之前的业务)
                    DefaultValue="1",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 国家目录下载最大本地版本号
        /// </summary>
        public static DataParamEntity DataParamCountryDirectoryVerSion
        {
            // Fresh instance per access.
            get
            {
                // The version number is kept as string "0" rather than int, so readers compare it
                // as text unless they convert it.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000391"),
                    Code = DbConstDefinitionDataParamCode.CountryDirectoryVerSion,
                    Name = DbConstDefinitionDataParamCode.CountryDirectoryVerSion,
                    Comment = "国家目录下载最大本地版本号",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 电子凭证机构编码
        /// </summary>
        public static DataParamEntity DataParamCountryNotcOrgId
        {
            // Built on each call.
            get
            {
                // Empty organisation code string for electronic vouchers.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000392"),
                    Code = DbConstDefinitionDataParamCode.CountryNotcOrgId,
                    Name = DbConstDefinitionDataParamCode.CountryNotcOrgId,
                    Comment = "电子凭证机构编码",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 电子凭证线上密码核验版本号
        /// </summary>
        public static DataParamEntity DataParamCountryNotcVersion
        {
            // Fresh entity with TenantId read now.
            get
            {
                // Empty version string for online password checks.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000393"),
                    Code = DbConstDefinitionDataParamCode.CountryNotcVersion,
                    Name = DbConstDefinitionDataParamCode.CountryNotcVersion,
                    Comment = "电子凭证线上密码核验版本号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 电子凭证应用密钥
        /// </summary>
        public static DataParamEntity DataParamCountryNotcAppSecret
        {
            // New object per read.
            get
            {
                // Empty application secret string for electronic vouchers.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000394"),
                    Code = DbConstDefinitionDataParamCode.CountryNotcAppSecret,
                    Name = DbConstDefinitionDataParamCode.CountryNotcAppSecret,
                    Comment = "电子凭证应用密钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 是否启用电子凭证密码核验
        /// </summary>
        public static DataParamEntity DataParamIsNotcPwdCheck
        {
            // A fresh instance per access.
            get
            {
                // Bool "0", so voucher password checking starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000395"),
                    Code = DbConstDefinitionDataParamCode.IsNotcPwdCheck,
                    Name = DbConstDefinitionDataParamCode.IsNotcPwdCheck,
                    Comment = "是否启用电子凭证密码核验",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 电子处方接口URL
        /// </summary>
        public static DataParamEntity DataParamCountryRxURL
        {
            // Constructed on each call.
            get
            {
                // Empty endpoint URL string for electronic prescriptions. The Rx rows that follow
                // are all seeded empty.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000396"),
                    Code = DbConstDefinitionDataParamCode.CountryRxURL,
                    Name = DbConstDefinitionDataParamCode.CountryRxURL,
                    Comment = "电子处方接口URL",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 电子处方中心公钥
        /// </summary>
        public static DataParamEntity DataParamCountryRxCentreAppKey
        {
            // Fresh entity per read.
            get
            {
                // Empty public key string for the prescription centre.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000397"),
                    Code = DbConstDefinitionDataParamCode.CountryRxCentreAppKey,
                    Name = DbConstDefinitionDataParamCode.CountryRxCentreAppKey,
                    Comment = "电子处方中心公钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 电子处方密钥Id
        /// </summary>
        public static DataParamEntity DataParamCountryRxAppId
        {
            // New object per access.
            get
            {
                // Empty key id string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000398"),
                    Code = DbConstDefinitionDataParamCode.CountryRxAppId,
                    Name = DbConstDefinitionDataParamCode.CountryRxAppId,
                    Comment = "电子处方密钥Id",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 电子处方密钥Key
        /// </summary>
        public static DataParamEntity DataParamCountryRxAppSecret
        {
            // Fresh instance with the static TenantId.
            get
            {
                // Empty string under the string tag. The Comment writes key in lower case where
                // the summary capitalises it.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000399"),
                    Code = DbConstDefinitionDataParamCode.CountryRxAppSecret,
                    Name = DbConstDefinitionDataParamCode.CountryRxAppSecret,
                    Comment = "电子处方密钥key",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 电子处方版本号
        /// </summary>
        public static DataParamEntity DataParamCountryRxVersion
        {
            // Built on each read.
            get
            {
                // Empty prescription interface version string.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000400"),
                    Code = DbConstDefinitionDataParamCode.CountryRxVersion,
                    Name = DbConstDefinitionDataParamCode.CountryRxVersion,
                    Comment = "电子处方版本号",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        /// <summary>
        /// 医药机构私钥
        /// </summary>
        public static DataParamEntity DataParamCountryRxFixmedinsAppSecret
        {
            // Fresh entity per access.
            get
            {
                // Empty string for the institution's own private key.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000401"),
                    Code = DbConstDefinitionDataParamCode.CountryRxFixmedinsAppSecret,
                    Name = DbConstDefinitionDataParamCode.CountryRxFixmedinsAppSecret,
                    Comment = "医药机构私钥",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId= TenantId
                };
            }
        }
        
        /// <summary>
        /// 是否启用电子处方
        /// </summary>
        public static DataParamEntity DataParamIsUseYbRx
        {
            // New object per call.
            get
            {
                // Bool "0", so electronic prescriptions start disabled while their rows above are
                // empty.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000402"),
                    Code = DbConstDefinitionDataParamCode.IsUseYbRx,
                    Name = DbConstDefinitionDataParamCode.IsUseYbRx,
                    Comment = "是否启用电子处方",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// Has no summary of its own; the Comment text in the getter labels it as the insurance
        /// printer name.
        /// </summary>
        public static DataParamEntity DataParamPrintName_YB
        {
            // Builds a fresh entity on each access, with the current TenantId.
            get
            {
                // Empty printer name string, so no printer is named until configured.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000403"),
                    Code = DbConstDefinitionDataParamCode.PrintName_YB,
                    Name = DbConstDefinitionDataParamCode.PrintName_YB,
                    Comment = "医保打印机名称",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// The second printer setting, stored under its own PrintName_YB2 code and Id.
        /// </summary>
        public static DataParamEntity DataParamPrintName_YB2
        {
            // A new object per read, like the other getters.
            get
            {
                // Empty printer name string, kept separate from the first printer row.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000404"),
                    Code = DbConstDefinitionDataParamCode.PrintName_YB2,
                    Name = DbConstDefinitionDataParamCode.PrintName_YB2,
                    Comment = "医保打印机名称2",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 码上放心企业Id
        /// </summary>
        public static DataParamEntity DataParamAlibabaEntId
        {
            // Fresh instance per call.
            get
            {
                // Empty enterprise Id string for the trace-code service group.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000406"),
                    Code = DbConstDefinitionDataParamCode.AlibabaEntId,
                    Name = DbConstDefinitionDataParamCode.AlibabaEntId,
                    Comment = "码上放心企业Id",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 码上放心企业初始Id
        /// </summary>
        public static DataParamEntity DataParamAlibabaRefEntId
        {
            // Constructed on each read.
            get
            {
                // Empty initial enterprise Id string, distinct from AlibabaEntId above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000407"),
                    Code = DbConstDefinitionDataParamCode.AlibabaRefEntId,
                    Name = DbConstDefinitionDataParamCode.AlibabaRefEntId,
                    Comment = "码上放心企业初始Id",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 码上放心服务商AppKey
        /// </summary>
        public static DataParamEntity DataParamAlibabaAppKey
        {
            // Fresh entity per access.
            get
            {
                // Empty app key string for the service provider.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000408"),
                    Code = DbConstDefinitionDataParamCode.AlibabaAppKey,
                    Name = DbConstDefinitionDataParamCode.AlibabaAppKey,
                    Comment = "码上放心服务商AppKey",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 码上放心服务商AppSecret
        /// </summary>
        public static DataParamEntity DataParamAlibabaAppSecret
        {
            // New object per call.
            get
            {
                // Empty app secret string, paired with the app key above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000409"),
                    Code = DbConstDefinitionDataParamCode.AlibabaAppSecret,
                    Name = DbConstDefinitionDataParamCode.AlibabaAppSecret,
                    Comment = "码上放心服务商AppSecret",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }
        
        /// <summary>
        /// 是否启用码上放心服务
        /// </summary>
        public static DataParamEntity DataParamIsUseAlibabaTraceCode
        {
            // Fresh instance with TenantId read now.
            get
            {
                // Bool "0", so the trace-code service starts disabled.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000410"),
                    Code = DbConstDefinitionDataParamCode.IsUseAlibabaTraceCode,
                    Name = DbConstDefinitionDataParamCode.IsUseAlibabaTraceCode,
                    Comment = "是否启用码上放心服务",
                    Value = "0",
                    DefaultValue="0",
                    ValueDataType = "bool",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 医保接口地区
        /// </summary>
        public static DataParamEntity DataParamYbAreaName
        {
            // Built on each read.
            get
            {
                // Empty area name string for the insurance interface. This row appears in the list
                // right after GansuQrCodeUrl, not at this declaration position.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000412"),
                    Code = DbConstDefinitionDataParamCode.YbAreaName,
                    Name = DbConstDefinitionDataParamCode.YbAreaName,
                    Comment = "医保接口地区",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 数据服务绑定机器名
        /// </summary>
        public static DataParamEntity DataParamSys_BoundMachineName
        {
            // Fresh entity per access.
            get
            {
                // Empty machine name string, so the data service is not bound to any machine by
                // default.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000413"),
                    Code = DbConstDefinitionDataParamCode.Sys_BoundMachineName,
                    Name = DbConstDefinitionDataParamCode.Sys_BoundMachineName,
                    Comment = "数据服务绑定机器名",
                    Value = "",
                    DefaultValue="",
                    ValueDataType = "string",
                    TenantId=TenantId
                };
            }
        }

        /// <summary>
        /// 列表页默认查询时间间隔(ThisMonth/1Month/3Months/6Months/12Months)
        /// </summary>
        public static DataParamEntity DataParamDefaultQueryDateRange
        {
            // New object per call.
            get
            {
                // String "1Month" is one of the five tokens listed in the Comment. The Comment
                // separates the tokens with a vertical bar, the summary with a slash.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000511"),
                    Code = DbConstDefinitionDataParamCode.DefaultQueryDateRange,
                    Name = DbConstDefinitionDataParamCode.DefaultQueryDateRange,
                    Comment = "列表页默认查询时间间隔(ThisMonth|1Month|3Months|6Months|12Months)",
                    Value = "1Month",
                    DefaultValue = "1Month",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份服务商标识
        /// </summary>
        public static DataParamEntity DataParamCloudBackupProvider
        {
            // A fresh instance per read.
            get
            {
                // String-tagged provider identifier, with the same text in Value and DefaultValue;
                // the Comment shows the name in parentheses.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000601"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupProvider,
                    Name = DbConstDefinitionDataParamCode.CloudBackupProvider,
                    Comment = "云端备份服务商 (TencentCos)",
                    Value = "TencentCos",
                    DefaultValue = "TencentCos",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份地域
        /// </summary>
        public static DataParamEntity DataParamCloudBackupRegion
        {
            // Constructed on each access.
            get
            {
                // Region string seeded to the first example given in the Comment.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000602"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupRegion,
                    Name = DbConstDefinitionDataParamCode.CloudBackupRegion,
                    Comment = "COS 地域 (如 ap-beijing / ap-shanghai)",
                    Value = "ap-beijing",
                    DefaultValue = "ap-beijing",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份腾讯云APPID
        /// </summary>
        public static DataParamEntity DataParamCloudBackupAppId
        {
            // Fresh entity per call.
            get
            {
                // Empty APPID string. The Comment ties it to the numeric suffix of the bucket name
                // in CloudBackupBucket.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000603"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupAppId,
                    Name = DbConstDefinitionDataParamCode.CloudBackupAppId,
                    Comment = "腾讯云 APPID（COS 桶名末尾的数字）",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份 SecretId
        /// </summary>
        public static DataParamEntity DataParamCloudBackupSecretId
        {
            // New object with the current TenantId.
            get
            {
                // Seeded empty. The Comment says stored values are AES-encrypted, which this
                // getter does not do itself.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000604"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupSecretId,
                    Name = DbConstDefinitionDataParamCode.CloudBackupSecretId,
                    Comment = "腾讯云 SecretId（AES 加密存储）",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份 SecretKey
        /// </summary>
        public static DataParamEntity DataParamCloudBackupSecretKey
        {
            // Fresh instance per read.
            get
            {
                // Empty secret key string, with the same encrypted-storage note in its Comment as
                // SecretId.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000605"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupSecretKey,
                    Name = DbConstDefinitionDataParamCode.CloudBackupSecretKey,
                    Comment = "腾讯云 SecretKey（AES 加密存储）",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份存储桶名称
        /// </summary>
        public static DataParamEntity DataParamCloudBackupBucket
        {
            // Built on each access.
            get
            {
                // Empty bucket name. Per its Comment, the full name ends with the APPID, which
                // links it to CloudBackupAppId.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000606"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupBucket,
                    Name = DbConstDefinitionDataParamCode.CloudBackupBucket,
                    Comment = "COS Bucket 名（含 APPID 后缀，如 example-backup-xxx-1250000000）",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份上传路径前缀
        /// </summary>
        public static DataParamEntity DataParamCloudBackupPathPrefix
        {
            // Fresh entity per call.
            get
            {
                // Prefix "backups/" ends with a slash. The Comment says the slash may be omitted,
                // which leaves adding it to whatever code builds the upload path.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000607"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupPathPrefix,
                    Name = DbConstDefinitionDataParamCode.CloudBackupPathPrefix,
                    Comment = "上传路径前缀（如 backups/ ；末尾的 / 可省略）",
                    Value = "backups/",
                    DefaultValue = "backups/",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份定时上传开关
        /// </summary>
        public static DataParamEntity DataParamCloudBackupAutoUploadEnabled
        {
            // New object per read.
            get
            {
                // Bool "0", so scheduled upload of local backups starts off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000608"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupAutoUploadEnabled,
                    Name = DbConstDefinitionDataParamCode.CloudBackupAutoUploadEnabled,
                    Comment = "是否启用定时自动上传未同步的本地备份",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 云端备份定时上传间隔分钟数
        /// </summary>
        public static DataParamEntity DataParamCloudBackupAutoUploadIntervalMinutes
        {
            // A fresh instance per access.
            get
            {
                // Int-tagged 30 minutes. The minimum of 5 named in the Comment is not enforced by
                // this getter.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000609"),
                    Code = DbConstDefinitionDataParamCode.CloudBackupAutoUploadIntervalMinutes,
                    Name = DbConstDefinitionDataParamCode.CloudBackupAutoUploadIntervalMinutes,
                    Comment = "定时上传任务的间隔分钟数（默认 30 分钟，最小 5 分钟）",
                    Value = "30",
                    DefaultValue = "30",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 是否启用每天自动备份
        /// </summary>
        public static DataParamEntity DataParamAutoBackupEnabled
        {
            // Constructed on each call.
            get
            {
                // Bool "1", so daily automatic backup starts on, as its Comment states.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000641"),
                    Code = DbConstDefinitionDataParamCode.AutoBackupEnabled,
                    Name = DbConstDefinitionDataParamCode.AutoBackupEnabled,
                    Comment = "是否启用每天自动备份（默认开启）",
                    Value = "1",
                    DefaultValue = "1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 每天自动备份时间
        /// </summary>
        public static DataParamEntity DataParamAutoBackupTime
        {
            // Fresh entity with TenantId read now.
            get
            {
                // HH:mm text "03:00" under the string tag, not DateTime. Per the Comment, a day
                // with no backup by that time triggers one.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000642"),
                    Code = DbConstDefinitionDataParamCode.AutoBackupTime,
                    Name = DbConstDefinitionDataParamCode.AutoBackupTime,
                    Comment = "每天自动备份时间 HH:mm（当天过了该时间仍无备份即执行）",
                    Value = "03:00",
                    DefaultValue = "03:00",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 本地保留自动备份份数
        /// </summary>
        public static DataParamEntity DataParamAutoBackupKeepCount
        {
            // New object per read.
            get
            {
                // Int-tagged keep count of 7. Per the Comment, an eighth backup would cause the
                // oldest to be removed; the minimum of 1 is not enforced here.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000643"),
                    Code = DbConstDefinitionDataParamCode.AutoBackupKeepCount,
                    Name = DbConstDefinitionDataParamCode.AutoBackupKeepCount,
                    Comment = "本地保留的自动备份份数（超出的按时间从旧到新清理，默认 7，最小 1）",
                    Value = "7",
                    DefaultValue = "7",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 自动备份登录未备份提醒
        /// </summary>
        public static DataParamEntity DataParamAutoBackupLoginRemind
        {
            // Fresh instance per access.
            get
            {
                // Bool "1", so the login reminder for a missing daily backup starts on.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000644"),
                    Code = DbConstDefinitionDataParamCode.AutoBackupLoginRemind,
                    Name = DbConstDefinitionDataParamCode.AutoBackupLoginRemind,
                    Comment = "登录管理端时若当天尚未备份则弹窗提醒（默认开启）",
                    Value = "1",
                    DefaultValue = "1",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 自动备份上次运行时间
        /// </summary>
        public static DataParamEntity DataParamAutoBackupLastRunTime
        {
            // Built on each call.
            get
            {
                // Empty string under the string tag until the first run writes a timestamp, in the
                // format given in its Comment.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000645"),
                    Code = DbConstDefinitionDataParamCode.AutoBackupLastRunTime,
                    Name = DbConstDefinitionDataParamCode.AutoBackupLastRunTime,
                    Comment = "上次自动备份执行时间（yyyy-MM-dd HH:mm:ss，成功/失败都写）",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 自动备份上次失败原因
        /// </summary>
        public static DataParamEntity DataParamAutoBackupLastError
        {
            // Fresh entity per read.
            get
            {
                // Empty string. Per the Comment, the error text is cleared on success, so empty
                // also means no failure recorded.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000646"),
                    Code = DbConstDefinitionDataParamCode.AutoBackupLastError,
                    Name = DbConstDefinitionDataParamCode.AutoBackupLastError,
                    Comment = "上次自动备份失败原因（成功时清空）",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "string",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心上报总开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadEnabled
        {
            // New object with the static TenantId.
            get
            {
                // Bool "0". Per the Comment this master switch blocks both manual and automatic
                // upload, so the per-document switches below do nothing while it is off.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000616"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadEnabled,
                    Name = DbConstDefinitionDataParamCode.TraceUploadEnabled,
                    Comment = "码上放心上报总开关(关则手动+自动都不上报)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心自动上报开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadAutoEnabled
        {
            // A fresh instance per access.
            get
            {
                // Bool "0". This switch governs only scheduled upload; manual upload still depends
                // on the master switch above.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000617"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadAutoEnabled,
                    Name = DbConstDefinitionDataParamCode.TraceUploadAutoEnabled,
                    Comment = "码上放心是否开启自动(定时任务)上报(手动立即上报不受此限制)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心-销售开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadEnableXS
        {
            // Constructed on each call.
            get
            {
                // Bool "0" for sales documents. Its Id is lower than the master switch's, so Id
                // order does not follow list order.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000610"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadEnableXS,
                    Name = DbConstDefinitionDataParamCode.TraceUploadEnableXS,
                    Comment = "码上放心-上报销售单据(零售使用出库 321)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心-销售退入开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadEnableTR
        {
            // Fresh entity per read.
            get
            {
                // Bool "0" for sales returns, with the same seed as the other document-type
                // switches.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000611"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadEnableTR,
                    Name = DbConstDefinitionDataParamCode.TraceUploadEnableTR,
                    Comment = "码上放心-上报销售退入单据(零售消费者退货 116)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心-采购入库开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadEnableRK
        {
            // New object per access.
            get
            {
                // Bool "0" for purchase receipts.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000612"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadEnableRK,
                    Name = DbConstDefinitionDataParamCode.TraceUploadEnableRK,
                    Comment = "码上放心-上报采购入库单据(出入库采购入库 102)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心-采购退出开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadEnableTC
        {
            // Fresh instance with TenantId read now.
            get
            {
                // Bool "0" for purchase returns.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000613"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadEnableTC,
                    Name = DbConstDefinitionDataParamCode.TraceUploadEnableTC,
                    Comment = "码上放心-上报采购退出单据(出入库退货出库 202)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心-销毁开关
        /// </summary>
        public static DataParamEntity DataParamTraceUploadEnableXH
        {
            // Built on each call.
            get
            {
                // Bool "0" for destruction documents, the last of the five document-type switches.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000614"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadEnableXH,
                    Name = DbConstDefinitionDataParamCode.TraceUploadEnableXH,
                    Comment = "码上放心-上报销毁单据(出入库销毁出库 205)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心定时上报间隔
        /// </summary>
        public static DataParamEntity DataParamTraceUploadIntervalSeconds
        {
            // Fresh entity per read.
            get
            {
                // Int-tagged 60 seconds. That equals the minimum stated in the Comment, which this
                // getter does not enforce.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000615"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadIntervalSeconds,
                    Name = DbConstDefinitionDataParamCode.TraceUploadIntervalSeconds,
                    Comment = "码上放心定时上报轮询间隔(秒)，默认 60，最小 60",
                    Value = "60",
                    DefaultValue = "60",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心上报起始时间
        /// </summary>
        public static DataParamEntity DataParamTraceUploadStartTime
        {
            // New object per access.
            get
            {
                // An empty string under the DateTime tag. A reader that parses it as a date must
                // treat "" as the no-limit case the Comment describes, or the parse fails.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000618"),
                    Code = DbConstDefinitionDataParamCode.TraceUploadStartTime,
                    Name = DbConstDefinitionDataParamCode.TraceUploadStartTime,
                    Comment = "码上放心上报起始时间：定时/手动上报只处理单据时间≥该时间的队列数据；空=不限制(全部补报)",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心子码下载总开关
        /// </summary>
        public static DataParamEntity DataParamTraceDownloadEnabled
        {
            // A fresh instance per call.
            get
            {
                // Bool "0". This master switch for sub-code download gates manual and automatic
                // download alike.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000620"),
                    Code = DbConstDefinitionDataParamCode.TraceDownloadEnabled,
                    Name = DbConstDefinitionDataParamCode.TraceDownloadEnabled,
                    Comment = "码上放心子码下载总开关(关则手动+自动都不下载)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心子码自动下载开关
        /// </summary>
        public static DataParamEntity DataParamTraceDownloadAutoEnabled
        {
            // Constructed on each read.
            get
            {
                // Bool "0". It affects only scheduled download; manual download depends on the
                // master switch.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000621"),
                    Code = DbConstDefinitionDataParamCode.TraceDownloadAutoEnabled,
                    Name = DbConstDefinitionDataParamCode.TraceDownloadAutoEnabled,
                    Comment = "码上放心是否开启自动(定时任务)子码下载(手动立即下载不受此限制)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心子码下载轮询间隔
        /// </summary>
        public static DataParamEntity DataParamTraceDownloadIntervalSeconds
        {
            // Fresh entity with the current TenantId.
            get
            {
                // Int-tagged 60 seconds, the same as the upload interval and at the Comment's
                // stated minimum.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000622"),
                    Code = DbConstDefinitionDataParamCode.TraceDownloadIntervalSeconds,
                    Name = DbConstDefinitionDataParamCode.TraceDownloadIntervalSeconds,
                    Comment = "码上放心定时子码下载轮询间隔(秒)，默认 60，最小 60",
                    Value = "60",
                    DefaultValue = "60",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 码上放心子码下载起始时间
        /// </summary>
        public static DataParamEntity DataParamTraceDownloadStartTime
        {
            // New object per access.
            get
            {
                // An empty string under the DateTime tag. Per the Comment an empty value removes
                // the lower bound, so a date parser must handle "" before converting.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000623"),
                    Code = DbConstDefinitionDataParamCode.TraceDownloadStartTime,
                    Name = DbConstDefinitionDataParamCode.TraceDownloadStartTime,
                    Comment = "码上放心子码下载起始时间：定时/手动下载只处理单据时间≥该时间的队列数据；空=不限制(全部补下)",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-总开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnabled
        {
            // Fresh instance per call.
            get
            {
                // Bool "0". This master switch for insurance stock reporting blocks manual and
                // automatic reporting.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000630"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnabled,
                    Name = DbConstDefinitionDataParamCode.YbReportEnabled,
                    Comment = "医保进销存上报总开关(关则手动+自动都不上报)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-自动开关
        /// </summary>
        public static DataParamEntity DataParamYbReportAutoEnabled
        {
            // Built on each read.
            get
            {
                // Bool "0". It controls only scheduled reporting; manual reporting depends on the
                // master switch.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000631"),
                    Code = DbConstDefinitionDataParamCode.YbReportAutoEnabled,
                    Name = DbConstDefinitionDataParamCode.YbReportAutoEnabled,
                    Comment = "医保进销存是否开启自动(定时任务)上报(手动立即上报不受此限制)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-采购入库开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableBuy
        {
            // Fresh entity per access.
            get
            {
                // Bool "0" for purchases. The number in the Comment is text only and is not used
                // by this getter.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000632"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableBuy,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableBuy,
                    Comment = "医保进销存-上报采购购进(3503)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-采购退出开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableRBuy
        {
            // New object with TenantId read now.
            get
            {
                // Bool "0" for purchase returns.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000633"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableRBuy,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableRBuy,
                    Comment = "医保进销存-上报采购退出(3504)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-销售开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableSale
        {
            // A fresh instance per call.
            get
            {
                // Bool "0" for sales.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000634"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableSale,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableSale,
                    Comment = "医保进销存-上报销售(3505)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-销售退入开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableRSale
        {
            // Constructed on each read.
            get
            {
                // Bool "0" for sales returns.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000635"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableRSale,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableRSale,
                    Comment = "医保进销存-上报销售退入(3506)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-库存变更开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableStockChange
        {
            // Fresh entity per access.
            get
            {
                // Bool "0" for stock changes.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000636"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableStockChange,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableStockChange,
                    Comment = "医保进销存-上报库存变更(3502)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-费用明细开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableFeedetail
        {
            // New object per call.
            get
            {
                // Bool "0" for fee and self-pay detail reporting.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000637"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableFeedetail,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableFeedetail,
                    Comment = "医保进销存-上报费用明细/自费明细(4201)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-盘点开关
        /// </summary>
        public static DataParamEntity DataParamYbReportEnableCheck
        {
            // Fresh instance per read.
            get
            {
                // Bool "0" for stocktake reporting, which the Comment describes as a full snapshot
                // rather than per-document rows.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000638"),
                    Code = DbConstDefinitionDataParamCode.YbReportEnableCheck,
                    Name = DbConstDefinitionDataParamCode.YbReportEnableCheck,
                    Comment = "医保进销存-上报盘存/库存初始化(3501 全量快照)",
                    Value = "0",
                    DefaultValue = "0",
                    ValueDataType = "bool",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存定时上报间隔
        /// </summary>
        public static DataParamEntity DataParamYbReportIntervalSeconds
        {
            // Built on each access.
            get
            {
                // Int-tagged 60 seconds, matching both trace-code intervals and the minimum in its
                // Comment.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000639"),
                    Code = DbConstDefinitionDataParamCode.YbReportIntervalSeconds,
                    Name = DbConstDefinitionDataParamCode.YbReportIntervalSeconds,
                    Comment = "医保进销存定时上报轮询间隔(秒)，默认 60，最小 60",
                    Value = "60",
                    DefaultValue = "60",
                    ValueDataType = "int",
                    TenantId = TenantId
                };
            }
        }

        /// <summary>
        /// 医保进销存-起始时间
        /// </summary>
        public static DataParamEntity DataParamYbReportStartTime
        {
            // Fresh entity with the static TenantId; this is the last entry in AllDataParams.
            get
            {
                // An empty string under the DateTime tag. As with the other two start-time rows,
                // "" stands for no lower bound, so readers must test for empty before parsing a
                // date.
                return new DataParamEntity()
                {
                    Id = Guid.Parse("00000000-0000-0001-0000-000000000640"),
                    Code = DbConstDefinitionDataParamCode.YbReportStartTime,
                    Name = DbConstDefinitionDataParamCode.YbReportStartTime,
                    Comment = "医保进销存上报起始时间：定时/手动上报只处理单据时间≥该时间的队列数据；空=不限制(全部补报)",
                    Value = "",
                    DefaultValue = "",
                    ValueDataType = "DateTime",
                    TenantId = TenantId
                };
            }
        }
    }
}
