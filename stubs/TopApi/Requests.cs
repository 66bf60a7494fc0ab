// Stand-in for the Taobao TOP SDK (not served): the requests of the 码上放心 (AliHealth drug trace-code) API that
// 005 sends, with the parameters it sets; the method name is the class name split at its capitals.
using Top.Api.Response;
using Top.Api.Util;

namespace Top.Api.Request
{
    public class AlibabaAlihealthDrugtraceTopLsydListupoutRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydListupoutResponse>
    {
        public string RefEntId { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string BillType { get; set; }
        public string BillCode { get; set; }
        public string Status { get; set; }
        public long? Page { get; set; }
        public long? PageSize { get; set; }
        public string FromUserId { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.listupout";
    }

    public class AlibabaAlihealthDrugtraceTopLsydListupoutDetailRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse>
    {
        public string RefEntId { get; set; }
        public string BillCode { get; set; }
        public string FromRefUserId { get; set; }
        public string ToRefUserId { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.listupout.detail";
    }

    public class AlibabaAlihealthDrugLsydGetentinfolistRequest : BaseTopRequest<AlibabaAlihealthDrugLsydGetentinfolistResponse>
    {
        public string RefEntId { get; set; }
        /// <summary>
        /// In the TOP SDK this is a set-only property that stores the object's JSON in a string
        /// QueryParam property, and that string is what gets sent. Here the object itself is kept,
        /// and there is no QueryParam.
        /// </summary>
        public TopEntInfoReqDtoDomain QueryParam_ { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.lsyd.getentinfolist";

        public class TopEntInfoReqDtoDomain
        {
            public string EntName { get; set; }
            public string ParRefEntId { get; set; }
        }
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryRelationRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse>
    {
        public string RefEntId { get; set; }
        public string DesRefEntId { get; set; }
        public string Code { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.relation";
    }

    public class AlibabaAlihealthDrugtraceTopLsydUploadinoutbillRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydUploadinoutbillResponse>
    {
        public string RefUserId { get; set; }
        public string BillCode { get; set; }
        public DateTime? BillTime { get; set; }
        public long? BillType { get; set; }
        public long? PhysicType { get; set; }
        public string ClientType { get; set; }
        public string FromUserId { get; set; }
        public string ToUserId { get; set; }
        public string TraceCodes { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.uploadinoutbill";
    }

    public class AlibabaAlihealthDrugtraceTopLsydUploadretailRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydUploadretailResponse>
    {
        public string RefUserId { get; set; }
        public string BillCode { get; set; }
        public DateTime? BillTime { get; set; }
        public long? BillType { get; set; }
        public long? PhysicType { get; set; }
        public string FromUserId { get; set; }
        public string TraceCodes { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.uploadretail";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryBillstatusRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryBillstatusResponse>
    {
        public string RefEntId { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string BillCode { get; set; }
        public string BillType { get; set; }
        public string DealStatus { get; set; }
        public long? Page { get; set; }
        public long? PageSize { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.billstatus";
    }

    public class AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessResponse>
    {
        public string RefEntId { get; set; }
        public string BillCode { get; set; }
        public string Code { get; set; }
        public string ErrorCode { get; set; }
        public long? Page { get; set; }
        public long? PageSize { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.listbillprocesspartsuccess";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveResponse>
    {
        public string RefEntId { get; set; }
        public string Codes { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.querycodeactive";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryCodedetailRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryCodedetailResponse>
    {
        public string RefEntId { get; set; }
        public string Codes { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.codedetail";
    }

    public class AlibabaAlihealthDrugGetbarcodeBytraccodeRequest : BaseTopRequest<AlibabaAlihealthDrugGetbarcodeBytraccodeResponse>
    {
        public string RefEntId { get; set; }
        public string Code { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.getbarcode.bytraccode";
    }

    public class AlibabaAlihealthDrugUpdatebarcodeBytraccodeRequest : BaseTopRequest<AlibabaAlihealthDrugUpdatebarcodeBytraccodeResponse>
    {
        public string RefEntId { get; set; }
        public string Code { get; set; }
        public string Barcode69 { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.updatebarcode.bytraccode";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryUpbillcodeRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryUpbillcodeResponse>
    {
        public string RefEntId { get; set; }
        public string Code { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.upbillcode";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryUpbilldetailRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryUpbilldetailResponse>
    {
        public string RefEntId { get; set; }
        public string BillCode { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.upbilldetail";
    }

    public class AlibabaAlihealthDrugLsydSearchbillRequest : BaseTopRequest<AlibabaAlihealthDrugLsydSearchbillResponse>
    {
        public string RefEntId { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string BillType { get; set; }
        public long? CurPage { get; set; }
        public long? PageSize { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.lsyd.searchbill";
    }

    public class AlibabaAlihealthDrugLsydRetailSearchbillRequest : BaseTopRequest<AlibabaAlihealthDrugLsydRetailSearchbillResponse>
    {
        public string RefEntId { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
        public string BillType { get; set; }
        public string BillCode { get; set; }
        public long? CurPage { get; set; }
        public long? PageSize { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.lsyd.retail.searchbill";
    }

    public class AlibabaAlihealthDrugLsydSearchbillDetailRequest : BaseTopRequest<AlibabaAlihealthDrugLsydSearchbillDetailResponse>
    {
        public string RefEntId { get; set; }
        public string AuthRefUserId { get; set; }
        public string BillCode { get; set; }
        public string ShowCode { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.lsyd.searchbill.detail";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryListpartsRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryListpartsResponse>
    {
        public string RefEntId { get; set; }
        public string EntName { get; set; }
        public long? Page { get; set; }
        public long? PageSize { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.listparts";
    }

    public class AlibabaAlihealthDrugtraceTopLsydQueryGetbyrefentidRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydQueryGetbyrefentidResponse>
    {
        public string RefEntId { get; set; }
        public string DestRefEntId { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.query.getbyrefentid";
    }

    public class AlibabaAlihealthDrugtraceTopLsydServiceGetenddateRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydServiceGetenddateResponse>
    {
        public string RefEntId { get; set; }
        public long? Business { get; set; }
        public long? Service { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.service.getenddate";
    }

    public class AlibabaAlihealthDrugtraceTopLsydGetkeyflagdruginfoDownloadurlRequest : BaseTopRequest<AlibabaAlihealthDrugtraceTopLsydGetkeyflagdruginfoDownloadurlResponse>
    {
        public string RefEntId { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drugtrace.top.lsyd.getkeyflagdruginfo.downloadurl";
    }

    public class AlibabaAlihealthDrugLsydSaveentRequest : BaseTopRequest<AlibabaAlihealthDrugLsydSaveentResponse>
    {
        public string RefEntId { get; set; }
        public FileItem LicPictureByte { get; set; }
        /// <summary>
        /// In the TOP SDK this setter stores the object's JSON in a string AddEntReq property,
        /// which is what gets sent. Here the object is kept as it is, and there is no AddEntReq.
        /// </summary>
        public AddEntReqDtoDomain AddEntReq_ { get; set; }

        public override string GetApiName() => "alibaba.alihealth.drug.lsyd.saveent";

        public class AddEntReqDtoDomain
        {
            public string EntName { get; set; }
            public string OrgCode { get; set; }
            public string ContactPsnNm { get; set; }
            public string MobilePhone { get; set; }
            public string Email { get; set; }
            public string Tel { get; set; }
            public Nullable<long> UserRoleType { get; set; }
            public Nullable<long> EntOrgType { get; set; }
            public Nullable<long> LicenseType { get; set; }
            public string DictRegionDetail { get; set; }
            public AddressDomain RegAddr { get; set; }
        }

        public class AddressDomain
        {
            public string ProvName { get; set; }
            public string CityName { get; set; }
            public string AreaName { get; set; }
        }
    }
}
