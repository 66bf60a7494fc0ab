// Stand-in for the Taobao TOP SDK (not served): the responses of the 码上放心 (AliHealth drug trace-code) API and
// the domain objects inside them, with the members 005 reads; JSON names are the snake_case of the member names.

namespace Top.Api.Response
{
    public class AlibabaAlihealthDrugtraceTopLsydListupoutResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public long TotalNum { get; set; }
            public long Pages { get; set; }
            public List<BillUpOutDetailDoDomain> ResultList { get; set; }
        }

        public class BillUpOutDetailDoDomain
        {
            public string AssEntName { get; set; }
            public string AssRefEntId { get; set; }
            public string BillCode { get; set; }
            public string BillTime { get; set; }
            public string BillTimeFormat { get; set; }
            public string BillType { get; set; }
            public string DrugEntBaseInfoId { get; set; }
            public string ExprieDate { get; set; }
            public string ExprieDateFormat { get; set; }
            public string FromEntName { get; set; }
            public string FromRefUserId { get; set; }
            public string FromUserId { get; set; }
            public string FromUserName { get; set; }
            public string PhysicInfo { get; set; }
            public string PhysicName { get; set; }
            public string PkgSpec { get; set; }
            public string PrepnSpec { get; set; }
            public long PrepnUnit { get; set; }
            public string ProduceBatchNo { get; set; }
            public string ProduceDate { get; set; }
            public string ProduceDateFormat { get; set; }
            public string ProduceEntName { get; set; }
            public string Status { get; set; }
            public string ToRefUserId { get; set; }
            public string ToUserId { get; set; }
            public string ToUserName { get; set; }
            public long BillOutId { get; set; }
            public long CodeCount { get; set; }
            public long PrepnCount { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public BillUpOutDetailDtoDomain Model { get; set; }
        }

        public class BillUpOutDetailDtoDomain
        {
            public string BillCode { get; set; }
            public string BillType { get; set; }
            public string BillTypeName { get; set; }
            public string EntSendId { get; set; }
            public string EntSendName { get; set; }
            public string EntRecvId { get; set; }
            public string EntRecvName { get; set; }
            public string StoreOutDate { get; set; }
            public string UpdateDate { get; set; }
            public List<DrugInfosDtoDomain> DrugInfosDtoList { get; set; }
        }

        public class DrugInfosDtoDomain
        {
            public string ApprovalNo { get; set; }
            public string LeastPkgAmount { get; set; }
            public string LeastPrepnAmount { get; set; }
            public string PackageSpec { get; set; }
            public string PhysicName { get; set; }
            public string PhysicTypeName { get; set; }
            public string PkgUnitDesc { get; set; }
            public string PreparationsUnit { get; set; }
            public string ProdName { get; set; }
            public string ProduceBatchNo { get; set; }
            public string ProduceDate { get; set; }
            public string ProductEntName { get; set; }
            public string ValidEndDate { get; set; }
            public List<CodeInfoListDtoDomain> CodeInfoListDtoList { get; set; }
        }

        public class CodeInfoListDtoDomain
        {
            public string Code { get; set; }
            public string CodeLevel { get; set; }
            public string PkgAmount { get; set; }
            public string PrepnAmount { get; set; }
            public string PrepnSpec { get; set; }
        }
    }

    public class AlibabaAlihealthDrugLsydGetentinfolistResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public List<TopEntInfoRespDtoDomain> Model { get; set; }
        }

        public class TopEntInfoRespDtoDomain
        {
            public string AreaName { get; set; }
            public long AuditStatus { get; set; }
            public string CityName { get; set; }
            public string EntId { get; set; }
            public string EntName { get; set; }
            public string LicTypeName { get; set; }
            public string ProvName { get; set; }
            public string RefEntId { get; set; }
            public string UniqueCode { get; set; }
            public string OrgCode { get; set; }
            public string DictRegionCode { get; set; }
            public string DictRegionDetail { get; set; }
            public string RegRegionDetail { get; set; }
            public string UserRoleTypeStr { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public List<CodeRelationDtoDomain> ModelList { get; set; }
        }

        public class CodeRelationDtoDomain
        {
            public List<CodeInfoDomain> CodeRelationList { get; set; }
            public CodeActiveInfoDtoDomain CodeActiveInfoDto { get; set; }
            public BaseInfosDtoDomain BaseInfosDto { get; set; }
            public List<ProduceInfoDtoDomain> ProduceInfoList { get; set; }
        }

        public class CodeInfoDomain
        {
            public string Code { get; set; }
            public string CodeLevel { get; set; }
            public string CodePackLevel { get; set; }
            public string Status { get; set; }
            public string ParentCode { get; set; }
        }

        public class BaseInfosDtoDomain
        {
            public List<BaseInfoDtoDomain> BaseInfoList { get; set; }
        }

        public class BaseInfoDtoDomain
        {
            public string ApproveNo { get; set; }
            public string ExprieDate { get; set; }
            public string PhysicName { get; set; }
            public string PkgRatio { get; set; }
            public string PkgSpec { get; set; }
            public string PrepnSpec { get; set; }
            public string ProduceBatchNo { get; set; }
            public string ProduceDate { get; set; }
        }

        public class CodeActiveInfoDtoDomain
        {
            public string ActiveDate { get; set; }
            public string CrtDateString { get; set; }
            public string UploadFileName { get; set; }
            public long ActiveCount { get; set; }
            public long OtherNum { get; set; }
            public long SmallNum { get; set; }
        }

        public class ProduceInfoDtoDomain
        {
            public string BatchNo { get; set; }
            public string ExpireDate { get; set; }
            public string ProduceDate { get; set; }
            public string ProduceDateStr { get; set; }
            public string Code { get; set; }
            public string PkgAmount { get; set; }
            public string OriginalProduceDate { get; set; }
            public string OriginalExpireDate { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydUploadinoutbillResponse : TopResultResponse
    {
        public string Model { get; set; }
    }

    public class AlibabaAlihealthDrugtraceTopLsydUploadretailResponse : TopResultResponse
    {
        public string Model { get; set; }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryBillstatusResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public long TotalNum { get; set; }
            public long Pages { get; set; }
            public List<BillDealStatusSearchDoDomain> ResultList { get; set; }
        }

        public class BillDealStatusSearchDoDomain
        {
            public string BillCode { get; set; }
            public string BillTime { get; set; }
            public string BillType { get; set; }
            public string CrtDate { get; set; }
            public string FromRefUserId { get; set; }
            public string FromUserId { get; set; }
            public string FromUserName { get; set; }
            public string ToRefUserId { get; set; }
            public string ToUserId { get; set; }
            public string ToUserName { get; set; }
            public string IcCode { get; set; }
            public string PhysicType { get; set; }
            public string ProcessDate { get; set; }
            public string ProcessFlag { get; set; }
            public string ProcessInfo { get; set; }
            public string RefUserId { get; set; }
            public string RefUserName { get; set; }
            public string ResultType { get; set; }
            public string RoleType { get; set; }
            public string ShortFileName { get; set; }
            public string StoreInoutSeqNo { get; set; }
            public string SubProcessFlag { get; set; }
            public string UploadFileName { get; set; }
            public string UploadFlag { get; set; }
            public string UserId { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessResponse : TopResultResponse
    {
        public ModelDomain Model { get; set; }

        public class ModelDomain
        {
            public long TotalNum { get; set; }
            public long Pages { get; set; }
            public List<BillProcessPartSuccessExcelDTODomain> Result { get; set; }
        }

        public class BillProcessPartSuccessExcelDTODomain
        {
            public string Code { get; set; }
            public string ErrorCode { get; set; }
            public string ErrorCodeDesc { get; set; }
            public string ProcessStatusReasonDesc { get; set; }
            public string LastProcessDateDesc { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveResponse : TopResultResponse
    {
        public List<string> Models { get; set; }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryCodedetailResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public List<CodeFullInfoDtoDomain> Models { get; set; }
        }

        public class CodeFullInfoDtoDomain
        {
            public string Code { get; set; }
            public string MonCode { get; set; }
            public string BatchNo { get; set; }
            public string CodeLevel { get; set; }
            public string PackageLevel { get; set; }
            public string IsVerify { get; set; }
            public DrugEntBaseDTODomain DrugEntBaseDTO { get; set; }
            public PUserEntDTODomain PUserEntDTO { get; set; }
            public CodeStatusTypeDTODomain CodeStatusTypeDTO { get; set; }
            public CodeProduceInfoDTODomain CodeProduceInfoDTO { get; set; }
            public List<CodeInfoDomain> CodeRelationList { get; set; }
        }

        public class DrugEntBaseDTODomain
        {
            public string PhysicName { get; set; }
            public string ApprovalLicenceNo { get; set; }
            public string PkgSpecCrit { get; set; }
            public string PrepnSpec { get; set; }
            public string PrepnTypeDesc { get; set; }
            public string PhysicTypeDesc { get; set; }
            public string Exprie { get; set; }
            public string DrugEntBaseInfoId { get; set; }
        }

        public class PUserEntDTODomain
        {
            public string EntName { get; set; }
            public string RefEntId { get; set; }
        }

        public class CodeStatusTypeDTODomain
        {
            public string CodeStatus { get; set; }
        }

        public class CodeProduceInfoDTODomain
        {
            public List<ProduceInfoDtoDomain> ProduceInfoList { get; set; }
        }

        public class ProduceInfoDtoDomain
        {
            public string BatchNo { get; set; }
            public string ExpireDate { get; set; }
            public string ProduceDate { get; set; }
            public string ProduceDateStr { get; set; }
            public string Code { get; set; }
            public string PkgAmount { get; set; }
            public string OriginalProduceDate { get; set; }
            public string OriginalExpireDate { get; set; }
        }

        public class CodeInfoDomain
        {
            public string Code { get; set; }
            public string CodeLevel { get; set; }
            public string CodePackLevel { get; set; }
            public string Status { get; set; }
            public string ParentCode { get; set; }
        }
    }

    public class AlibabaAlihealthDrugGetbarcodeBytraccodeResponse : TopResultResponse
    {
        public string Model { get; set; }
    }

    public class AlibabaAlihealthDrugUpdatebarcodeBytraccodeResponse : TopResultResponse
    {
        public string Model { get; set; }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryUpbillcodeResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public List<BillCodeDomain> ModelList { get; set; }
        }

        public class BillCodeDomain
        {
            public string BillCode { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryUpbilldetailResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public string BillCode { get; set; }
            public string BillType { get; set; }
            public List<BillChkInOutDetailListDTODomain> BillChkInOutDetailListDTOList { get; set; }
        }

        public class BillChkInOutDetailListDTODomain
        {
            public List<CodeAndParentDomain> CodeAndParentList { get; set; }
        }

        public class CodeAndParentDomain
        {
            public string Code { get; set; }
            public string CodeLevel { get; set; }
            public string ParentCode { get; set; }
        }
    }

    public class AlibabaAlihealthDrugLsydSearchbillResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public long TotalNum { get; set; }
            public long Pages { get; set; }
            public List<BillChkInOutDoDomain> ResultList { get; set; }
        }

        public class BillChkInOutDoDomain
        {
            public string AgentUserName { get; set; }
            public string BillCode { get; set; }
            public string BillId { get; set; }
            public string BillTime { get; set; }
            public string BillType { get; set; }
            public string BillTypeName { get; set; }
            public string FromRefUserId { get; set; }
            public string FromUserName { get; set; }
            public string ProcessDate { get; set; }
            public string ProduceDate { get; set; }
            public string RefUserId { get; set; }
            public string RefUserName { get; set; }
            public string SubProcessFlag { get; set; }
            public string ToRefUserId { get; set; }
            public string ToUserName { get; set; }
            public string UploadFileName { get; set; }
            public string UserRoleType { get; set; }
        }
    }

    /// <summary>The retail bill search answers in the same shape as the bill search.</summary>
    public class AlibabaAlihealthDrugLsydRetailSearchbillResponse : AlibabaAlihealthDrugLsydSearchbillResponse
    {
    }

    public class AlibabaAlihealthDrugLsydSearchbillDetailResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain
        {
            public bool ResponseSuccess { get; set; }
            public string MsgCode { get; set; }
            public string MsgInfo { get; set; }
            public BillInOutDetailDtoDomain Model { get; set; }
        }

        public class BillInOutDetailDtoDomain
        {
            public string BillCode { get; set; }
            public string BillType { get; set; }
            public string BillTypeName { get; set; }
            public string BillTime { get; set; }
            public string ProcessDate { get; set; }
            public string ModDate { get; set; }
            public string FromEntName { get; set; }
            public string FromUserId { get; set; }
            public string ToEntName { get; set; }
            public string ToUserId { get; set; }
            public List<DrugDomain> BillChkInOutDetailListDTOList { get; set; }
            public List<string> Codes { get; set; }
        }

        public class DrugDomain
        {
            public string ApproveNo { get; set; }
            public string ExpiredDate { get; set; }
            public string MinPkgCount { get; set; }
            public string MinPreparationsCount { get; set; }
            public string PhysicName { get; set; }
            public string PhysicTypeName { get; set; }
            public string PreparationsUnit { get; set; }
            public string ProdCode { get; set; }
            public string ProduceDate { get; set; }
            public string ProduceEntName { get; set; }
            public string ProductBatchNo { get; set; }
            public string ProductCode { get; set; }
            public string TempPkgSpec { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryListpartsResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public long TotalNum { get; set; }
            public long Pages { get; set; }
            public List<PartnerDomain> ResultList { get; set; }
        }

        public class PartnerDomain
        {
            public string ParRefEntId { get; set; }
            public string PartnerEntId { get; set; }
            public string PartnerName { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryGetbyrefentidResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public TopEntInfoRespDtoDomain Model { get; set; }
        }

        public class TopEntInfoRespDtoDomain
        {
            public string AreaName { get; set; }
            public long AuditStatus { get; set; }
            public string CityName { get; set; }
            public string EntId { get; set; }
            public string EntName { get; set; }
            public string LicTypeName { get; set; }
            public string ProvName { get; set; }
            public string RefEntId { get; set; }
            public string UniqueCode { get; set; }
            public string OrgCode { get; set; }
            public string DictRegionCode { get; set; }
            public string DictRegionDetail { get; set; }
            public string RegRegionDetail { get; set; }
            public string UserRoleTypeStr { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydServiceGetenddateResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public string EndDate { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydGetkeyflagdruginfoDownloadurlResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public string Url { get; set; }
        }
    }

    public class AlibabaAlihealthDrugLsydSaveentResponse : TopResponse
    {
        public ResultDomain Result { get; set; }

        public class ResultDomain : TopResult
        {
            public ModelDomain Model { get; set; }
        }

        public class ModelDomain
        {
            public bool AddSucess { get; set; }
            public string ParRefEntId { get; set; }
            public string CheckMsg { get; set; }
        }
    }
}
