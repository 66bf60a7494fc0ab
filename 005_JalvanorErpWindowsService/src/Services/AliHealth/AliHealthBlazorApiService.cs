/*
 * Wraps the Top.Api SDK calls for drug trace bills, trace codes and enterprise records, taking the
 * app key, secret and enterprise id from the shared system settings each time a call is made. Each
 * public method first runs ValidateConfig, then builds a fresh client through GetClient, sends one
 * or more synchronous Execute calls inside Task.Run, and flattens the reply into a tuple whose
 * last item is an error message. Failures come back in two layers: the transport-level IsError
 * with ErrCode and ErrMsg, then a business success flag with MsgCode and MsgInfo. Exceptions
 * raised inside each Task.Run body are caught and returned as error text rather than thrown. The
 * paged and batched methods loop on one client and give up at the first failed call.
 */
using Top.Api;
using Top.Api.Request;
using Top.Api.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;

namespace Jalvanor.Erp.Windows.Service.Services.AliHealth
{
    /// <summary>
    /// 码上放心 SDK 业务封装
    /// 从系统设置读取 RefEntId，所有接口调用自动携带 RefEntId
    /// </summary>
    public class AliHealthBlazorApiService
    {
        /// <summary>
        /// Read again every time GetClient builds a client, so the gateway can be redirected
        /// through the QWX_ALIHEALTH_TOP_URL variable; when it is unset, the built-in gateway
        /// address is used.
        /// </summary>
        private static string API_URL => Environment.GetEnvironmentVariable("QWX_ALIHEALTH_TOP_URL") ?? "https://gw.api.taobao.com/router/rest";

        /// <summary>
        /// Holds the settings source for the three config properties; it is assigned once in the
        /// constructor and only read after that.
        /// </summary>
        private readonly ISystemContext SystemContext;

        /// <summary>
        /// The context is stored without a check, so it must not be null: a null context makes
        /// ValidateConfig throw, and that call sits outside the try blocks of every method below.
        /// </summary>
        public AliHealthBlazorApiService(ISystemContext systemContext) {
            this.SystemContext = systemContext;
        }

        #region 配置属性

        /// <summary>
        /// Null when Settings is null, which ValidateConfig reports as a missing app key.
        /// </summary>
        public string AppKey => this.SystemContext.Settings?.AlibabaAppKey;

        public string AppSecret => this.SystemContext.Settings?.AlibabaAppSecret;

        /// <summary>
        /// Sent as RefEntId, or as RefUserId on the two upload calls, in every request below, so
        /// all calls act for this one configured enterprise.
        /// </summary>
        public string RefEntId => this.SystemContext.Settings?.AlibabaRefEntId;

        /// <summary>
        /// 验证系统设置中是否已配置所需参数
        /// </summary>
        public (bool ok, string error) ValidateConfig()
        {
            // The checks run in the order key, secret, enterprise id and stop at the first blank
            // value, so only one message comes back even when several are missing; whitespace-only
            // values count as missing.
            if (string.IsNullOrWhiteSpace(AppKey))
                return (false, "请先在系统设置中配置码上放心 AppKey");
            if (string.IsNullOrWhiteSpace(AppSecret))
                return (false, "请先在系统设置中配置码上放心 AppSecret");
            if (string.IsNullOrWhiteSpace(RefEntId))
                return (false, "请先在系统设置中配置码上放心 RefEntId");
            // A success carries a null error, the same convention every tuple below uses to mark a
            // successful call.
            return (true, null);
        }

        #endregion

        #region 内部方法

        /// <summary>
        /// A new client is built for each call, so every request picks up the current settings and
        /// gateway URL; the "json" argument selects the response format.
        /// </summary>
        private DefaultTopClient GetClient()
        {
            var client = new DefaultTopClient(API_URL, AppKey, AppSecret, "json");
            // The value is in milliseconds: 120000 gives each request two minutes, and a timeout
            // reaches the calling method's catch as an error string.
            client.SetTimeout(120000);
            return client;
        }

        /// <summary>
        /// 调用 SDK 的通用包装，捕获异常并转为 (body, error)
        /// </summary>
        public async Task<(TRsp response, string body, string error)> ExecuteAsync<TRsp>(ITopRequest<TRsp> req) where TRsp : TopResponse
        {
            // A configuration failure returns at once, before any thread-pool work, with a default
            // response and no body.
            var (ok, err) = ValidateConfig();
            if (!ok) return (default, null, err);

            // Execute is synchronous, so it runs on the thread pool and callers can await it
            // without blocking their own thread.
            return await Task.Run(() =>
            {
                try
                {
                    var rsp = GetClient().Execute(req);
                    // A null reply becomes an error with no response object, so callers must check
                    // the error before they use the response.
                    if (rsp == null)
                        return (default(TRsp), null, "SDK 返回空响应");
                    // Unlike the methods below, this keeps the response and raw body next to the
                    // error so the failed reply can be inspected; the business-level flag inside
                    // the response is not checked here and is left to the caller.
                    if (rsp.IsError)
                        return (rsp, rsp.Body, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    return (rsp, rsp.Body, null);
                }
                catch (Exception ex)
                {
                    // Exceptions from building the client or sending the request become error
                    // text; only the exception message is kept.
                    return (default(TRsp), null, $"接口调用异常: {ex.Message}");
                }
            });
        }

        #endregion

        #region 药品出库单查询 (alibaba.alihealth.drugtrace.topLsyd.listupout V1.1)

        /// <summary>
        /// 查询上游出库单（接口类型：出库单）
        /// </summary>
        public async Task<(List<UpOutBillRow> list, long total, string error)> GetUpOutBillListAsync(
            DateTime startDate, DateTime endDate, string billCode,
            string status, int page, int pageSize, string fromUserId = null)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, 0, err);

            // The explicit tuple type argument lets the lambda's several return statements, some
            // returning null, share one result type; the other methods use the same pattern.
            return await Task.Run<(List<UpOutBillRow> list, long total, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // Dates are sent as day-only text, so the time parts of startDate and endDate
                    // are ignored; BillType is fixed to "201", and billCode and status are passed
                    // on as given, even when null.
                    var req = new AlibabaAlihealthDrugtraceTopLsydListupoutRequest
                    {
                        RefEntId = RefEntId,
                        BeginDate = startDate.ToString("yyyy-MM-dd"),
                        EndDate = endDate.ToString("yyyy-MM-dd"),
                        BillType = "201",
                        BillCode = billCode,
                        Status = status,
                        PageSize = pageSize,
                        Page = page,
                    };
                    // FromUserId is set only for a non-blank value; otherwise the field stays
                    // unset on the request.
                    if (!string.IsNullOrWhiteSpace(fromUserId))
                        req.FromUserId = fromUserId;

                    var rsp = client.Execute(req);
                    // Transport errors are checked first, and the business flag on Result is read
                    // only after that; a missing Result would throw here and end up in the catch
                    // below.
                    if (rsp.IsError) return (null, 0, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, 0, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    // Total is the count the server reports for the whole query, not the size of
                    // this page, and it falls back to 0 when the model is missing.
                    var total = rsp.Result.Model?.TotalNum ?? 0;
                    var list = new List<UpOutBillRow>();
                    // A missing result list returns an empty list with a null error, not an error.
                    if (rsp.Result.Model?.ResultList != null)
                    {
                        foreach (var item in rsp.Result.Model.ResultList)
                        {
                            // BillOutId and CodeCount are turned into text for the row, and
                            // ValidEndDate is filled from the item's expiry date.
                            list.Add(new UpOutBillRow
                            {
                                BillCode = item.BillCode,
                                BillOutId = item.BillOutId.ToString(),
                                BillTime = item.BillTime,
                                BillType = item.BillType,
                                FromEntName = item.FromEntName,
                                ToEntName = item.ToUserName,
                                FromRefUserId = item.FromRefUserId,
                                ToRefUserId = item.ToRefUserId,
                                PhysicName = item.PhysicName,
                                ApprovalNo = "",
                                ProduceBatchNo = item.ProduceBatchNo,
                                CodeCount = item.CodeCount.ToString(),
                                ProduceDate = item.ProduceDate,
                                ValidEndDate = item.ExprieDate,
                                Status = item.Status,
                            });
                        }
                    }
                    return (list, total, null);
                }
                catch (Exception ex)
                {
                    // Any exception, a missing Result included, returns a null list, a total of 0
                    // and the exception message.
                    return (null, 0, $"查询上游出库单失败: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// 获取药品出库单详情（接口类型：出库单）
        /// </summary>
        public async Task<(Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse.BillUpOutDetailDtoDomain detail, string error)> GetUpOutBillDetailAsync(
            string billCode, string fromUserId, string toUserId)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydListupoutDetailResponse.BillUpOutDetailDtoDomain detail, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // The bill is identified by its code together with both party ids;
                    // UpOutBillRow exposes FromRefUserId and ToRefUserId fields with the same
                    // names.
                    var req = new AlibabaAlihealthDrugtraceTopLsydListupoutDetailRequest
                    {
                        RefEntId = RefEntId,
                        BillCode = billCode,
                        FromRefUserId = fromUserId,
                        ToRefUserId = toUserId
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    // This reply reports business success through Success, where the list call
                    // uses ResponseSuccess.
                    if (!rsp.Result.Success) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    // 从详情中提取出库单信息
                    return (rsp.Result.Model, null);
                }
                catch (Exception ex)
                {
                    // On an exception the detail is null and only the message is kept.
                    return (null, $"获取单据明细失败: {ex.Message}");
                }
            });
        }


        #endregion

        #region 企业基础信息 (alibaba.alihealth.drug.lsyd.getentinfolist V1.1)

        /// <summary>
        /// 查询企业列表（根据企业名称，支持模糊查询）
        /// </summary>
        public async Task<(List<Top.Api.Response.AlibabaAlihealthDrugLsydGetentinfolistResponse.TopEntInfoRespDtoDomain> result, string error)> GetEntInfoListAsync(string entName, string parRefEntId = null)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(List<Top.Api.Response.AlibabaAlihealthDrugLsydGetentinfolistResponse.TopEntInfoRespDtoDomain> result, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    var req = new AlibabaAlihealthDrugLsydGetentinfolistRequest
                    {
                        RefEntId = RefEntId,
                    };

                    // The search terms go in a nested query object assigned to QueryParam_, not in
                    // top-level request fields; parRefEntId is passed on even when null, and
                    // entName is not checked for blanks.
                    var reqParam = new AlibabaAlihealthDrugLsydGetentinfolistRequest.TopEntInfoReqDtoDomain()
                    {
                        EntName= entName,
                        ParRefEntId = parRefEntId,
                    };

                    req.QueryParam_ = reqParam;

                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    // The SDK's own list type is returned unmapped, so handling a null or empty
                    // model is left to the caller.
                    return (rsp.Result.Model, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询企业信息失败: {ex.Message}");
                }
            });
        }

        #endregion


        #region 3.3.6 码追溯 API (alibaba.alihealth.drug.LsydQuery*.trace)

        /// <summary>
        /// 3.3.6 码追溯查询接口（单码查询）
        /// 返回码关联关系列表，调用方需沿 ParentCode 向上追溯直到找到出库单
        /// </summary>
        public async Task<(List<Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeRelationDtoDomain> relations, string error)> QueryRelationAsync(string parentCode)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(List<Top.Api.Response.AlibabaAlihealthDrugtraceTopLsydQueryRelationResponse.CodeRelationDtoDomain> relations, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // Both the requesting and the destination enterprise ids are set to the
                    // configured RefEntId; parentCode is sent unchanged as the code to look up.
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryRelationRequest
                    {
                        RefEntId = RefEntId,
                        DesRefEntId = RefEntId,
                        Code = parentCode,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");
                    // ModelList is returned as is; a null or empty list is not turned into an
                    // error here.
                    return (rsp.Result.ModelList, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询关联关系失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 3.3.4a 零售单据上报 API (alibaba.alihealth.drugtrace.topLsyd.uploadinoutbill)

        /// <summary>
        /// 上传入出库单据
        /// </summary>
        public async Task<(string billCode, string error)> UploadInOutBillAsync(
            string billCode, DateTime billTime, long billType, string fromUserId, string toUserId,
            string traceCodes, int physicType = 3)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(string billCode, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // Upload requests carry the enterprise id in RefUserId, not RefEntId;
                    // ClientType is fixed to "2", physicType defaults to 3, and traceCodes is sent
                    // as one string, so the caller must join several codes into it.
                    var req = new AlibabaAlihealthDrugtraceTopLsydUploadinoutbillRequest
                    {
                        RefUserId = RefEntId,
                        BillCode = billCode,
                        BillTime = billTime,
                        BillType = billType,
                        PhysicType = physicType,
                        ClientType = "2",
                        TraceCodes = traceCodes,
                        FromUserId = fromUserId,
                        ToUserId = toUserId,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    // On this reply the success flag and the message fields sit directly on the
                    // response, not under Result.
                    if (!rsp.ResponseSuccess) return (null, $"{rsp.MsgCode}：{rsp.MsgInfo}");
                    // On success the caller's own billCode is echoed back; nothing from the reply
                    // body is read.
                    return (billCode, null);
                }
                catch (Exception ex)
                {
                    return (null, $"上传入出库单据失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 3.3.4b 零售单据上报 V2版 API (alibaba.alihealth.drugtrace.topLsyd.uploadretail)

        /// <summary>
        /// 零售单据上报
        /// </summary>
        public async Task<(bool success, string deviceId, string error)> UploadRetailAsync(
            string billCode, DateTime billTime, long billType, int physicType, string fromUserId,
            string traceCodes)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (false, null, err);

            return await Task.Run<(bool success, string deviceId, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // Built like the request in UploadInOutBillAsync but without ClientType or
                    // ToUserId, and physicType has no default here, so the caller always chooses
                    // it.
                    var req = new AlibabaAlihealthDrugtraceTopLsydUploadretailRequest
                    {
                        RefUserId = RefEntId,
                        BillCode = billCode,
                        BillTime = billTime,
                        BillType = billType,
                        PhysicType = physicType,
                        FromUserId = fromUserId,
                        TraceCodes = traceCodes,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (false, null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.ResponseSuccess) return (false, null, $"{rsp.MsgCode}：{rsp.MsgInfo}");
                    // The reply's Model value is returned as the second item, with no check for an
                    // empty value.
                    return (true, rsp.Model, null);
                }
                catch (Exception ex)
                {
                    return (false, null, $"零售单据上报失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 3.3.4c 处理结果查询 API (alibaba.alihealth.drugtrace.topLsyd.queryBillstatus)

        /// <summary>
        /// 查询单据处理状态
        /// </summary>
        /// <param name="billCode">业务单号</param>
        /// <param name="billTime">开始时间（查询近90天内的记录）</param>
        public async Task<(TraceBillStatus status, string result, string error)> QueryBillStatusAsync(string billCode, DateTime? billTime = null)
        {
            var (ok, err) = ValidateConfig();
            // Configuration errors report Unknown, so a status of Unknown alone does not tell a
            // missing bill from a failed call.
            if (!ok) return (TraceBillStatus.Unknown, null, err);

            return await Task.Run<(TraceBillStatus status, string result, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // 开始日期至结束日期不超过 90 天
                    var today = DateTime.Today;
                    // The start is the date of billTime, or seven days ago when none is given, and
                    // is then held within the last 90 days: a billTime 200 days back becomes today
                    // minus 90, and a future one becomes today. The end date is always today.
                    var begin = billTime?.Date ?? today.AddDays(-7);
                    if (begin > today) begin = today;
                    if (begin < today.AddDays(-90)) begin = today.AddDays(-90);
                    // Only the first page of at most 20 bills is fetched, and BillType is fixed to
                    // "A"; a matching bill beyond that page is not found.
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryBillstatusRequest
                    {
                        RefEntId = RefEntId,
                        BillCode = billCode,
                        BillType = "A",
                        BeginDate = begin.ToString("yyyy-MM-dd"),
                        EndDate = today.ToString("yyyy-MM-dd"),
                        Page = 1,
                        PageSize = 20,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (TraceBillStatus.Unknown, null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (TraceBillStatus.Unknown, null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");
                    var list = rsp.Result.Model?.ResultList;
                    // An empty result is not an error: it returns Unknown with a not-found text in
                    // the result slot and a null error, so callers must check the status as well
                    // as the error.
                    if (list == null || list.Count == 0) return (TraceBillStatus.Unknown, "未找到该单据", null);

                    // The list is searched for an exact BillCode match, and a miss gives the same
                    // not-found answer as an empty list.
                    var detail = list.Find(x => x.BillCode == billCode);
                    if (detail == null) return (TraceBillStatus.Unknown, "未找到该单据", null);

                    // 处理结果映射
                    TraceBillStatus status;
                    // ResultType "0" and "1" map to Processing, "3" to Success or PartSuccess, "4"
                    // to Failed, and any other value, null included, to Unknown.
                    switch (detail.ResultType)
                    {
                        case "0":
                        case "1":
                            status = TraceBillStatus.Processing;
                            break;
                        // Within "3", only SubProcessFlag "52" gives PartSuccess and every other
                        // flag counts as full success; the failed codes of a PartSuccess bill can
                        // be listed with QueryPartSuccessFailedCodesAsync.
                        case "3":
                            // 进一步区分：PartSuccess
                            status = detail.SubProcessFlag == "52"
                                ? TraceBillStatus.PartSuccess
                                : TraceBillStatus.Success;
                            break;
                        case "4":
                            status = TraceBillStatus.Failed;
                            break;
                        default:
                            status = TraceBillStatus.Unknown;
                            break;
                    }
                    // ProcessInfo is returned as the result text whatever status was chosen.
                    return (status, detail.ProcessInfo, null);
                }
                catch (Exception ex)
                {
                    return (TraceBillStatus.Unknown, null, $"查询单据状态失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region alibaba.alihealth.drugtrace.topLsyd.listbillprocesspartsuccess — 部分成功明细

        /// <summary>
        /// 获取部分成功单据的失败码明细
        /// </summary>
        public async Task<(List<(string code, string reason)> failedCodes, string error)> QueryPartSuccessFailedCodesAsync(string billCode)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(List<(string code, string reason)> failedCodes, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // One client and one list serve all pages; if any page fails, the codes
                    // collected so far are dropped and only the error is returned.
                    var list = new List<(string code, string reason)>();
                    const int pageSize = 200;
                    const int maxPages = 60; // 上限 200*60 = 12000 个失败码，防单据异常大导致卡死
                    // Pages count from 1, and the loop ends at an empty page, at the server's page
                    // count, or after maxPages, whichever comes first. With Pages = 3, for
                    // example, pages 1, 2 and 3 are fetched; a missing page count is taken as 1,
                    // so only one page is read.
                    for (long page = 1; page <= maxPages; page++)
                    {
                        var req = new AlibabaAlihealthDrugtraceTopLsydListbillprocesspartsuccessRequest
                        {
                            RefEntId = RefEntId,
                            BillCode = billCode,
                            Page = page,
                            PageSize = pageSize,
                        };
                        var rsp = client.Execute(req);
                        if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                        if (!rsp.ResponseSuccess) return (null, $"{rsp.MsgCode}：{rsp.MsgInfo}");

                        var records = rsp.Model?.Result;
                        if (records == null || records.Count == 0) break;

                        foreach (var r in records)
                        {
                            // Records without a code are skipped, so the list can hold fewer
                            // entries than the records returned.
                            if (string.IsNullOrWhiteSpace(r.Code)) continue;
                            // The reason uses ProcessStatusReasonDesc first, then ErrorCodeDesc,
                            // then the raw ErrorCode, and only then a fixed fallback text; blank
                            // strings count as missing for the first two, but ErrorCode is
                            // replaced only when null.
                            var reason = !string.IsNullOrWhiteSpace(r.ProcessStatusReasonDesc)
                                ? r.ProcessStatusReasonDesc
                                : (!string.IsNullOrWhiteSpace(r.ErrorCodeDesc) ? r.ErrorCodeDesc : (r.ErrorCode ?? "处理失败"));
                            list.Add((r.Code, reason));
                        }
                        var pages = rsp.Model?.Pages ?? 1;
                        if (page >= pages) break;
                    }
                    return (list, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询部分成功失败明细失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询激活码状态 — 批量查询未激活码

        /// <summary>
        /// 查询给定码中「未激活」的码集合（用于上报前过滤，避免因无活动码接口报 KPFZ015）
        /// </summary>
        public async Task<(HashSet<string> unactiveCodes, string error)> QueryInactiveCodesAsync(IEnumerable<string> codes)
        {
            // Configuration is checked before the input, so an unconfigured service returns an
            // error even for an empty list of codes.
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            // Blank entries are dropped and duplicates removed using the default ordinal,
            // case-sensitive string comparison; a null sequence is treated as empty.
            var all = codes?.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().ToList() ?? new List<string>();
            // No request is sent for an empty list, and an empty set with a null error comes back.
            if (all.Count == 0) return (new HashSet<string>(), null);

            return await Task.Run<(HashSet<string> unactiveCodes, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    var unactive = new HashSet<string>();
                    // 每次最多 2000 个码
                    const int maxBatch = 2000;
                    // Codes are sent in chunks of up to maxBatch, joined with commas: 4500 codes
                    // go out as 2000, 2000 and 500 in three requests.
                    for (int i = 0; i < all.Count; i += maxBatch)
                    {
                        var batch = all.GetRange(i, Math.Min(maxBatch, all.Count - i));
                        var req = new AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveRequest
                        {
                            RefEntId = RefEntId,
                            Codes = string.Join(",", batch),
                        };
                        var rsp = client.Execute(req);
                        // A failure in any chunk drops the results of earlier chunks and returns
                        // only the error.
                        if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                        if (!rsp.ResponseSuccess) return (null, $"{rsp.MsgCode}：{rsp.MsgInfo}");

                        // Models = 未激活的码
                        if (rsp.Models != null)
                        {
                            // Blank entries in the reply are ignored, and the set absorbs codes
                            // that appear in more than one reply.
                            foreach (var m in rsp.Models)
                            {
                                if (!string.IsNullOrWhiteSpace(m))
                                    unactive.Add(m);
                            }
                        }
                    }
                    return (unactive, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询码激活状态失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 3.3.5a 码详细查询 API (alibaba.alihealth.drugtrace.topLsyd.queryCodedetail)

        /// <summary>
        /// 批量查询码详细信息（产品名称/批准文号/生产批号/有效期）
        /// </summary>
        public async Task<(TraceCodeDetail detail, string error)> QueryCodeDetailAsync(string code)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(TraceCodeDetail detail, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryCodedetailRequest
                    {
                        RefEntId = RefEntId,
                        Codes = code,
                    };
                    // code is sent as the whole Codes value, and only the first returned model is
                    // mapped below.
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    var models = rsp.Result.Models;
                    if (models == null || models.Count == 0) return (null, "未查询到码信息");

                    var item = models[0];
                    // Each optional sub-object is null-checked, so a missing section gives empty
                    // strings rather than an error.
                    var detail = new TraceCodeDetail
                    {
                        Code = item.Code ?? string.Empty,
                        DrugName = item.DrugEntBaseDTO?.PhysicName ?? string.Empty,
                        ApprovalNo = item.DrugEntBaseDTO?.ApprovalLicenceNo ?? string.Empty,
                        PackageSpec = item.DrugEntBaseDTO?.PkgSpecCrit ?? string.Empty,
                        ProduceEntName = item.PUserEntDTO?.EntName ?? string.Empty,
                        CodeStatus = item.CodeStatusTypeDTO?.CodeStatus ?? string.Empty,
                        PackageLevel = item.PackageLevel ?? string.Empty,
                    };

                    // The batch number and expiry come only from the first produce-info entry;
                    // with no entries both are empty strings.
                    var produceInfo = (item.CodeProduceInfoDTO?.ProduceInfoList?.Count > 0)
                        ? item.CodeProduceInfoDTO.ProduceInfoList[0]
                        : null;
                    detail.ProduceBatchNo = produceInfo?.BatchNo ?? string.Empty;
                    detail.ValidEndDate = produceInfo?.ExpireDate ?? string.Empty;
                    return (detail, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询码信息失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询69码 — alibaba.alihealth.drug.get.barcodeBytraccode

        /// <summary>
        /// 根据电子监管码查询69码
        /// </summary>
        public async Task<(string barcode, string error)> GetBarcodeByTraceCodeAsync(string traceCode)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(string barcode, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    var req = new AlibabaAlihealthDrugGetbarcodeBytraccodeRequest
                    {
                        RefEntId = RefEntId,
                        Code = traceCode,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.ResponseSuccess) return (null, $"{rsp.MsgCode}：{rsp.MsgInfo}");
                    // The reply's Model is returned as the barcode with no check for an empty
                    // value.
                    return (rsp.Model, null);
                }
                catch (Exception ex)
                {
                    return (null, $"获取69码失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询上游出库单号 — alibaba.alihealth.drugtrace.topLsyd.queryUpbillcode

        /// <summary>
        /// 根据码查询上游出库单号
        /// </summary>
        public async Task<(string billCode, string error)> QueryUpBillCodeAsync(string code)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(string billCode, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryUpbillcodeRequest
                    {
                        RefEntId = RefEntId,
                        Code = code,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    // This reply reports business success through Success rather than
                    // ResponseSuccess.
                    if (!rsp.Result.Success) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");
                    // An empty or missing list is an error; when several bills match, only the
                    // code of the first is returned.
                    if (rsp.Result.ModelList == null || rsp.Result.ModelList.Count == 0)
                        return (null, "未查询到上游出库单");
                    return (rsp.Result.ModelList[0].BillCode, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询上游出库单号失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询入出库单明细 — alibaba.alihealth.drugtrace.topLsyd.queryUpbilldetail

        /// <summary>
        /// 查询入出库单详细明细（码列表及状态）
        /// </summary>
        public async Task<(UpBillDetailResult result, string error)> QueryUpBillDetailAsync(string billCode)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(UpBillDetailResult result, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryUpbilldetailRequest
                    {
                        RefEntId = RefEntId,
                        BillCode = billCode,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    var model = rsp.Result.Model;
                    if (model == null) return (null, "未查询到单据详情");

                    // BillType falls back to 0 when the text is not a number, and Status is left
                    // empty.
                    var result = new UpBillDetailResult
                    {
                        BillCode = model.BillCode ?? string.Empty,
                        BillType = long.TryParse(model.BillType, out var bt) ? bt : 0,
                        Status = string.Empty,
                    };
                    // Codes from every detail entry are flattened into one list in reply order;
                    // entries without a code list add nothing.
                    if (model.BillChkInOutDetailListDTOList != null)
                    {
                        foreach (var detail in model.BillChkInOutDetailListDTOList)
                        {
                            if (detail.CodeAndParentList != null)
                            {
                                foreach (var code in detail.CodeAndParentList)
                                {
                                    result.Codes.Add(new UpBillCodeItem
                                    {
                                        Code = code.Code ?? string.Empty,
                                        Status = code.CodeLevel ?? string.Empty,
                                        ProcessInfo = code.ParentCode ?? string.Empty,
                                    });
                                }
                            }
                        }
                    }
                    return (result, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询单据详情失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询单据数量 — alibaba.alihealth.drug.LsydSearchbill

        /// <summary>
        /// 查询入出库单数量
        /// </summary>
        public async Task<(List<SearchBillItem> list, long total, string error)> SearchBillAsync(
            DateTime beginDate, DateTime endDate, int page, int pageSize)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, 0, err);

            return await Task.Run<(List<SearchBillItem> list, long total, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // BillType is fixed to "A", and page and pageSize go unchanged into CurPage
                    // and PageSize.
                    var req = new AlibabaAlihealthDrugLsydSearchbillRequest
                    {
                        RefEntId = RefEntId,
                        BeginDate = beginDate.ToString("yyyy-MM-dd"),
                        EndDate = endDate.ToString("yyyy-MM-dd"),
                        BillType = "A",
                        CurPage = (int)page,
                        PageSize = (int)pageSize,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, 0, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, 0, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    // The total is the server's count for the whole query, or 0 when the model is
                    // missing.
                    var total = rsp.Result.Model?.TotalNum ?? 0;
                    var list = new List<SearchBillItem>();
                    if (rsp.Result.Model?.ResultList != null)
                    {
                        foreach (var item in rsp.Result.Model.ResultList)
                        {
                            // A non-numeric bill type leaves billType at 0, because TryParse sets
                            // its out value to 0 on failure.
                            long.TryParse(item.BillType, out var billType);
                            list.Add(new SearchBillItem
                            {
                                BillCode = item.BillCode ?? string.Empty,
                                BillType = billType,
                                BillTime = item.BillTime ?? string.Empty,
                                FromEntName = item.FromUserName ?? string.Empty,
                                ToEntName = item.ToUserName ?? string.Empty,
                                Status = item.SubProcessFlag ?? string.Empty,
                            });
                        }
                    }
                    return (list, total, null);
                }
                catch (Exception ex)
                {
                    return (null, 0, $"查询入出库单失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查看码激活状态 — alibaba.alihealth.drugtrace.topLsyd.queryCodeactive

        /// <summary>
        /// 查看码激活状态
        /// </summary>
        public async Task<(bool active, string error)> QueryCodeActiveAsync(string code)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (false, err);

            return await Task.Run(() =>
            {
                try
                {
                    var client = GetClient();
                    // This uses the same request type as QueryInactiveCodesAsync, with a single
                    // code in Codes.
                    var req = new AlibabaAlihealthDrugtraceTopLsydQuerycodeactiveRequest
                    {
                        RefEntId = RefEntId,
                        Codes = code,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (false, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.ResponseSuccess) return (false, $"{rsp.MsgCode}：{rsp.MsgInfo}");
                    var activeCodes = rsp.Models ?? new List<string>();
                    // The result is true when the code is not in the returned Models list; a null
                    // list counts as empty, and then the result is true.
                    return (!activeCodes.Contains(code), null);
                }
                catch (Exception ex)
                {
                    return (false, $"查询码激活状态失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 获取往来单位列表 — alibaba.alihealth.drugtrace.topLsyd.queryListparts

        /// <summary>
        /// 获取往来单位列表（按企业名称模糊查询）
        /// </summary>
        public async Task<(List<PartsItem> parts, string error)> QueryListPartsAsync(string queryParam)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(List<PartsItem> parts, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // Only the first page of up to 50 partners is requested; further matches are
                    // not fetched.
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryListpartsRequest
                    {
                        RefEntId = RefEntId,
                        EntName = queryParam,
                        Page = 1,
                        PageSize = 50,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    var parts = new List<PartsItem>();
                    if (rsp.Result.Model?.ResultList != null)
                    {
                        foreach (var item in rsp.Result.Model.ResultList)
                        {
                            // Each item's RefEntId is filled from ParRefEntId and its EntId from
                            // PartnerEntId, with missing values as empty strings.
                            parts.Add(new PartsItem
                            {
                                RefEntId = item.ParRefEntId ?? string.Empty,
                                EntId = item.PartnerEntId ?? string.Empty,
                                EntName = item.PartnerName ?? string.Empty,
                            });
                        }
                    }
                    return (parts, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询往来单位失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询企业详情 — alibaba.alihealth.drugtrace.topLsyd.queryGetbyrefentid

        /// <summary>
        /// 查询企业详细信息
        /// </summary>
        public async Task<(EntDetailItem entDetail, string error)> QueryGetByRefEntIdAsync(string targetRefEntId)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(EntDetailItem entDetail, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // RefEntId is this service's configured enterprise, and DestRefEntId is the
                    // one being looked up.
                    var req = new AlibabaAlihealthDrugtraceTopLsydQueryGetbyrefentidRequest
                    {
                        RefEntId = RefEntId,
                        DestRefEntId = targetRefEntId,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.ResponseSuccess) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");

                    var entDetail = rsp.Result.Model;
                    // A successful reply with no model becomes an error rather than an empty
                    // record.
                    if (entDetail == null) return (null, "未查询到企业信息");

                    // Missing text fields become empty strings, so callers get a record with no
                    // nulls in the mapped fields.
                    return (new EntDetailItem
                    {
                        RefEntId = entDetail.RefEntId ?? string.Empty,
                        EntId = entDetail.EntId ?? string.Empty,
                        EntName = entDetail.EntName ?? string.Empty,
                        Address = entDetail.DictRegionDetail ?? string.Empty,
                        RegisterAddress = entDetail.RegRegionDetail ?? string.Empty,
                        ProvinceName = entDetail.ProvName ?? string.Empty,
                        CityName = entDetail.CityName ?? string.Empty,
                        AreaName = entDetail.AreaName ?? string.Empty,
                        RegionCode = entDetail.DictRegionCode ?? string.Empty,
                        OrgCode = entDetail.OrgCode ?? string.Empty,
                        UserRoleTypeStr = entDetail.UserRoleTypeStr ?? string.Empty,
                        LegalPerson = string.Empty,
                        Phone = string.Empty,
                        BusinessLicense = entDetail.OrgCode ?? string.Empty,
                    }, null);
                }
                catch (Exception ex)
                {
                    return (null, $"查询企业详情失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 查询服务截止时间 — alibaba.alihealthdrugtracetopLsyd.Service.Getenddate

        /// <summary>
        /// 查询服务截止时间（接口类型：商用）
        /// </summary>
        public async Task<(DateTime? endDate, string error)> GetServiceEndDateAsync()
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (null, err);

            return await Task.Run<(DateTime? endDate, string error)>(() =>
            {
                try
                {
                    var client = GetClient();
                    // Business and Service are fixed values, so the method always asks about the
                    // same service.
                    var req = new AlibabaAlihealthDrugtraceTopLsydServiceGetenddateRequest
                    {
                        RefEntId = RefEntId,
                        Business = 1,
                        Service = 11,
                    };
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (null, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.Result.Success) return (null, $"{rsp.Result.MsgCode}：{rsp.Result.MsgInfo}");
                    // The end date text is parsed with the current culture; a missing or
                    // unparsable value returns null with an error instead of a default date.
                    if (DateTime.TryParse(rsp.Result.EndDate, out var dt)) return (dt, null);
                    return (null, "无法解析服务截止时间");
                }
                catch (Exception ex)
                {
                    return (null, $"查询服务截止时间失败: {ex.Message}");
                }
            });
        }

        #endregion

        #region 40.3.8.6 修改69码映射 — alibaba.alihealthDrug.updatebarcodeBytraccode

        /// <summary>
        /// 修改69码映射
        /// </summary>
        public async Task<(bool ok, string error)> UpdateBarcodeByTraceCodeAsync(string traceCode, string barcode69)
        {
            var (ok, err) = ValidateConfig();
            if (!ok) return (false, err);

            return await Task.Run(() =>
            {
                try
                {
                    var client = GetClient();
                    var req = new AlibabaAlihealthDrugUpdatebarcodeBytraccodeRequest
                    {
                        RefEntId = RefEntId,
                        Code = traceCode,
                        Barcode69 = barcode69,
                    };
                    // Success needs both the transport and the business check to pass, and then
                    // true comes back with a null error.
                    var rsp = client.Execute(req);
                    if (rsp.IsError) return (false, $"{rsp.ErrCode}：{rsp.ErrMsg}");
                    if (!rsp.ResponseSuccess) return (false, $"{rsp.MsgCode}：{rsp.MsgInfo}");
                    return (true, null);
                }
                catch (Exception ex)
                {
                    return (false, $"修改69码映射失败: {ex.Message}");
                }
            });
        }

        #endregion
    }
}
