/*
 * Reports this store's medical-insurance stock data for the HLJ area to a configured HTTP
 * endpoint, sending one JSON message per item line. The data covers stock snapshots, purchases,
 * purchase returns, sales, sales returns, stock changes and self-paid fee details. CheckConfig
 * fills the instance fields (URL, secret, institution codes, operator key), and GetSign_no stores
 * a sign-in number. Every message header reads these fields, so both must run before any upload.
 * Each upload reads queue rows, loads a bill's lines through YbReportQueryDal, posts each line,
 * and writes success or failed back to the row. It also counts uploaded, failed and skipped bills
 * on the shared Result object.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.DataReport;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao.DataReport;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Jalvanor.Erp.Windows.Service.Services.DataCollection.HeiLongJiang
{
    /// <summary>
    /// 黑龙江省医保进销存数据上报
    /// </summary>
    public class HeiLongJiangDataReportService : MedicalDataReportServiceBase
    {
        /// <summary>
        /// The queue DAL owns each bill's upload status and retry flag, and the query DAL supplies
        /// the item lines and trace codes that are sent.
        /// </summary>
        private readonly YbReportConfigDal ConfigDal;
        private readonly YbUploadQueueDal QueueDal;
        private readonly YbReportQueryDal QueryDal;
        private readonly System.Net.Http.IHttpClientFactory HttpClientFactory;
        private readonly ILogger<HeiLongJiangDataReportService> Logger;

        /// <summary>
        /// These connection and identity fields stay null until CheckConfig succeeds, and every
        /// header and POST in this class reads them.
        /// </summary>
        private string Url;
        private string AppId;
        private string SecreKey;
        private string ServiceSign;
        private string ServiceCode;
        private string MdtrtareaAdmvs;
        private string StoreName;
        /// <summary>
        /// A three-digit string from CheckConfig, sent as opter_no at sign-in and as opter in every
        /// message header.
        /// </summary>
        private string RandKey;
        /// <summary>
        /// Starts empty, is replaced by a successful GetSign_no, and goes into every later header
        /// as sign_no.
        /// </summary>
        private string SignNo = string.Empty;

        public HeiLongJiangDataReportService(YbReportConfigDal configDal, YbUploadQueueDal queueDal, YbReportQueryDal queryDal,
            Jalvanor.Erp.Models.Common.Interfaces.ISystemContext systemContext, System.Net.Http.IHttpClientFactory httpClientFactory,
            ILogger<HeiLongJiangDataReportService> logger) : base(systemContext)
        {
            ConfigDal = configDal;
            QueueDal = queueDal;
            QueryDal = queryDal;
            HttpClientFactory = httpClientFactory;
            Logger = logger;
        }

        public override string AreaCode => "HLJ";

        public override string AreaName => "黑龙江";

        /// <summary>
        /// Returns false with Result.Message set when the area row is missing or disabled, when URL
        /// or secret is blank, or when the system settings lack the institution code or area code.
        /// Otherwise it copies all of these into the fields and returns true.
        /// </summary>
        protected override async Task<bool> CheckConfig()
        {
            // config表中的区域编码
            var data = await ConfigDal.GetByAreaAsync(AreaCode);
            // A disabled row fails here in the same way as a missing one, and this branch does not
            // write a log entry.
            if (data == null || !data.Enabled) { Result.Message = "黑龙江上报参数未配置或未启用。"; return false; }
            if (string.IsNullOrWhiteSpace(data.Url) || string.IsNullOrWhiteSpace(data.AppSecret))
            {
                // Only URL and AppSecret are required from the config row; AppServiceSign may be
                // empty, and sign-in then sends an empty cainfo.
                Result.Message = "黑龙江上报参数不完整（上报接口地址 / 商户秘钥必填）。";
                Log(RunLogTitle, Result.Message, string.Empty);
                return false;
            }
            // 定点机构编码与医保区划编码取自系统设置
            var settings = SystemContext.Settings;
            // A null Settings object turns both codes into empty strings, so the check below fails
            // instead of throwing.
            string microcode = settings?.MedicalInstitutionID ?? string.Empty;
            string microcodearea = settings?.CountryMdtrtareaAdmvs ?? string.Empty;
            if (string.IsNullOrWhiteSpace(microcode) || string.IsNullOrWhiteSpace(microcodearea))
            {
                Result.Message = "请先在「医保设置-基础信息」维护定点机构编码与医保区划编码（进销存上报与医保结算共用）。";
                Log(RunLogTitle, Result.Message, string.Empty);
                return false;
            }
            Url = data.Url;
            SecreKey = data.AppSecret;
            ServiceSign = data.AppServiceSign ?? string.Empty;
            AppId = microcode;
            MdtrtareaAdmvs = microcodearea;
            StoreName = settings?.CountryYbMedicalInstitutionName ?? string.Empty;
            ServiceCode = settings?.ServiceCode ?? string.Empty;
            // Random.Next(100, 999) excludes its upper bound, so the key is between 100 and 998. A
            // new key is drawn on every CheckConfig call.
            RandKey = new Random().Next(100, 999).ToString();
            return true;
        }

        /// <summary>
        /// 签到（input 为 signIn 的 SM4/ECB Base64）
        /// </summary>
        protected override async Task<bool> GetSign_no()
        {
            try
            {
                // The header carries whatever SignNo holds at this moment, which is empty before
                // the first successful sign-in.
                var postDrugInfoParam = GetPostDrugInfoParam("9001");
                var signInWrap = new YbSignInWrap
                {
                    signIn = new YbSignIn
                    {
                        mac = GetMacByNetworkInterface(),
                        ip = GetInternalIP(),
                        opter_no = RandKey
                    }
                };
                // The plain sign-in JSON is kept in rawIn because it is both encrypted and signed,
                // and both steps must see the same text.
                string rawIn = JsonConvert.SerializeObject(signInWrap);

                JObject param = JObject.FromObject(postDrugInfoParam);
                // Unlike PostDrugInfo, which embeds a plain JSON object, sign-in replaces input
                // with an encrypted string made with the merchant secret.
                param["input"] = YbReportSmCrypto.Sm4EncryptEcb(SecreKey, rawIn);
                // A signature is added only when a service sign is configured; otherwise cainfo
                // stays empty.
                param["cainfo"] = string.IsNullOrEmpty(ServiceSign)
                    ? string.Empty
                    : YbReportSmCrypto.SignSm3WithSm2(ServiceSign, ServiceCode, rawIn);

                // Post never throws, so a network or parse problem arrives here as a non-"0"
                // infcode with err_msg filled.
                var (infcode, err_msg, json) = await Post(param.ToString());
                if (infcode == "0")
                {
                    // The number is read from output.signinoutb.sign_no. If that path is missing,
                    // SignNo becomes empty but the call still counts as a successful sign-in.
                    SignNo = JObject.Parse(json)["output"]?["signinoutb"]?["sign_no"]?.ToString() ?? string.Empty;
                    Log("签到", SignNo, "签到成功");
                    return true;
                }
                // When the service gives no err_msg, the message falls back to the raw infcode,
                // which is empty if the response could not be read.
                Result.Message = $"黑龙江签到失败：" + (string.IsNullOrEmpty(err_msg) ? $"签到返回 infcode={infcode}" : err_msg);
                return false;
            }
            catch (Exception ex)
            {
                // Catches failures such as an unparsable success response or an encryption error,
                // and reports them through Result.Message instead of throwing.
                Result.Message = $"黑龙江签到失败：" + ex.Message;
                return false;
            }
        }

        protected override void Log(string title, string message, string state = "")
        {
            // The state is appended in full-width parentheses only when it is given. For example,
            // message "A" with state "B" is logged as "A（B）".
            var tip = string.IsNullOrEmpty(state) ? message : $"{message}（{state}）";
            Logger?.LogInformation("[YbReport][{Area}] {Title}: {Message}", AreaName, title, tip);
        }

        /// <summary>
        /// 上传进销存：盘存明细（3501）
        /// </summary>
        public override async Task<bool> UploadChkRecord()
        {
            // 确保存在当期一条"盘存快照"（init 行）
            YbUploadQueueEntity initRow;
            // The init queue row stands for the whole current snapshot. If it cannot be obtained,
            // the method returns false without sending anything.
            try { initRow = await QueueDal.EnsureInventoryInitRowAsync(AreaCode); }
            catch (Exception ex) { Logger?.LogError(ex, "YbReport: 确保盘存 init 队列行失败"); return false; }

            // 已上传成功的盘存行不再重复上报
            if (initRow.UploadStatus == "success") return true;

            // A failed snapshot read marks the init row failed with retry set, so the next run
            // tries again.
            List<YbReportLineDto> lines;
            try { lines = await QueryDal.GetInventorySnapshotLinesAsync(); }
            catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取库存快照失败"); await QueueDal.UpdateStatusAsync(initRow.Id, "failed", "读取库存快照失败: " + ex.Message, null, null, true); return false; }

            // An empty snapshot is marked success with a note, so later runs stop resending it.
            if (lines.Count == 0)
            {
                await QueueDal.UpdateStatusAsync(initRow.Id, "success", "无医保商品库存可上报。", null, DateTime.Now, false);
                return true;
            }
            Log("上传盘存信息", "准备上传-共计：" + lines.Count, "");

            // The lines of the snapshot are counted separately, but the snapshot counts as a
            // single entry in Result, either Uploaded or Failed.
            int fail = 0;
            var errors = new List<string>();
            foreach (var line in lines)
            {
                // Each snapshot line becomes one 3501 message. invdate is always today's date,
                // whatever the line's own dates are.
                var invinfo = new YbInvInfo
                {
                    med_list_codg = line.MedListCodg,
                    fixmedins_hilist_id = line.GoodCode,
                    fixmedins_hilist_name = GetHilistName(line),
                    rx_flag = GetRxFlag(line.DrugType),
                    fixmedins_bchno = GetBchno(line),
                    manu_lotnum = line.BatchNo,
                    expy_end = FormatDate(line.UsefulDate),
                    manu_date = FormatDate(line.MftDate),
                    inv_cnt = line.Quantity.ToString(),
                    pric = line.Price.ToString("0.####"),
                    invdate = DateTime.Now.ToString("yyyy-MM-dd"),
                    memo = string.Empty
                };
                // Every line is posted even after earlier failures, so one bad item does not stop
                // the rest of the snapshot.
                var (ok, msg) = await PostDrugInfo("3501", new YbInvInfoWrap { invinfo = invinfo });
                if (!ok)
                {
                    fail++;
                    errors.Add($"[{line.GoodCode}]{msg}");
                    // Only the first ten failures are written to the warning log, which keeps the
                    // log short when many lines fail.
                    if (fail <= 10) Logger?.LogWarning("库存快照上报失败 {Good}: {Err}", line.GoodCode, msg);
                }
            }

            // The row is marked success only when no line failed at all.
            if (fail == 0)
            {
                await QueueDal.UpdateStatusAsync(initRow.Id, "success", null, null, DateTime.Now, false);
                Result.Uploaded++;
                Log("上传盘存信息", "上传成功！", "上传成功");
            }
            else
            {
                // A partial failure marks the whole row failed for retry, and only the first ten
                // error texts are stored. A retry resends every line, including the ones that were
                // already accepted.
                await QueueDal.UpdateStatusAsync(initRow.Id, "failed", $"共 {lines.Count} 条，失败 {fail} 条，下轮重试：" + string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                Result.Failed++;
                Log("上传盘存信息", $"上传失败 {fail} 条，下轮重试", "上传失败");
            }
            // Line failures still return true; false is returned only when the init row or the
            // snapshot could not be obtained.
            return true;
        }

        /// <summary>
        /// 上传进销存：购进明细（3503 增量）
        /// </summary>
        public override Task<bool> UploadBuyRecord() => UploadBuyRecordCore(null);

        /// <summary>
        /// A non-null rowsOverride (from ReportOneRow) is used as it is. A null one makes the
        /// method fetch up to 1000 pending purchase rows, filtered by the configured report start
        /// time.
        /// </summary>
        private async Task<bool> UploadBuyRecordCore(List<YbUploadQueueEntity>? rowsOverride)
        {
            List<YbUploadQueueEntity> rows;
            if (rowsOverride != null) rows = rowsOverride;
            else
            {
                // A missing start time becomes DateTime.MinValue, which is then passed on as null,
                // meaning no time filter.
                DateTime reportTimeBegin = SystemContext.Settings?.YbReportStartTime ?? DateTime.MinValue;
                DateTime? startTime = reportTimeBegin > DateTime.MinValue ? reportTimeBegin : null;
                try { rows = await QueueDal.GetPendingAsync(AreaCode, new[] { YbReportType.Purchase }, startTime, 1000); }
                catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取购进 pending 队列失败"); return false; }
            }
            // An empty queue returns true without logging anything.
            if (rows.Count == 0) return true;
            Log("上传购进信息", "准备上传-共计：" + rows.Count, "");

            int failCnt = 0;
            foreach (var row in rows)
            {
                // A row with a blank bill code is only counted as skipped; its queue status is
                // left unchanged, so it stays pending.
                if (string.IsNullOrWhiteSpace(row.BillCode)) { Result.SkipCount++; continue; }
                try
                {
                    // Only lines with medical-insurance goods come back. A bill with none is
                    // marked success below, so it leaves the queue.
                    var lines = await QueryDal.GetBuyinLinesAsync(row.BillCode);
                    if (lines.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", "该单无医保商品明细，跳过上报。", null, DateTime.Now, false);
                        Result.SkipCount++; continue;
                    }
                    var errors = new List<string>();
                    foreach (var line in lines)
                    {
                        // The bill's OrderNo is sent as both invoice number and document number,
                        // and Factory fills both the manufacturer and producer names.
                        var purcinfo = new YbPurcInfo
                        {
                            purc_retn_cnt = line.Quantity.ToString(),
                            purc_invo_no = line.OrderNo,
                            med_list_codg = line.MedListCodg,
                            fixmedins_hilist_id = line.GoodCode,
                            fixmedins_hilist_name = GetHilistName(line),
                            rx_flag = GetRxFlag(line.DrugType),
                            dynt_no = line.OrderNo,
                            fixmedins_bchno = GetBchno(line),
                            manu_lotnum = line.BatchNo,
                            aprvno = line.Aprvno,
                            prdr_name = line.Factory,
                            prodentp_name = line.Factory,
                            expy_end = FormatDate(line.UsefulDate),
                            manu_date = FormatDate(line.MftDate),
                            finl_trns_pric = line.Price.ToString("0.####"),
                            purc_retn_stoin_time = FormatDateTime(line.BillTime),
                            prod_geay_flag = "0",
                            spler_code = line.SupplierId,
                            spler_name = line.SupplierName,
                            memo = string.Empty
                        };
                        // Each line of the bill is posted as its own 3503 message.
                        var (ok, msg) = await PostDrugInfo("3503", new YbPurcInfoWrap { purcinfo = purcinfo });
                        if (!ok) errors.Add($"[{line.GoodCode}]{msg}");
                    }
                    // A bill succeeds only if every line was accepted. Otherwise it is marked
                    // failed with retry set, and a retry resends all its lines.
                    if (errors.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", null, null, DateTime.Now, false);
                        Result.Uploaded++;
                        continue;
                    }
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                    Result.Failed++; failCnt++;
                }
                catch (Exception ex)
                {
                    // An exception while reading lines or updating status fails this bill only,
                    // with no time stamp; the loop then goes on to the next row.
                    Logger?.LogError(ex, "YbReport: 上报购进单据 {Bill} 异常", row.BillCode);
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "上报异常: " + ex.Message, null, null, true);
                    Result.Failed++; failCnt++;
                }
            }
            // The summary counts failed bills, not failed lines.
            Log("上传购进信息", failCnt == 0 ? "上传成功！" : $"失败 {failCnt} 单（详见上报队列）", failCnt == 0 ? "上传成功" : "上传失败");
            return true;
        }

        /// <summary>
        /// 上传进销存：销售明细（3505 增量）
        /// </summary>
        public override Task<bool> UploadSaleRecord() => UploadSaleRecordCore(null);

        /// <summary>
        /// Same flow as the purchase upload, but it uses sale queue rows, sale lines and 3505
        /// messages that carry drug trace codes.
        /// </summary>
        private async Task<bool> UploadSaleRecordCore(List<YbUploadQueueEntity>? rowsOverride)
        {
            List<YbUploadQueueEntity> rows;
            if (rowsOverride != null) rows = rowsOverride;
            else
            {
                DateTime reportTimeBegin = SystemContext.Settings?.YbReportStartTime ?? DateTime.MinValue;
                DateTime? startTime = reportTimeBegin > DateTime.MinValue ? reportTimeBegin : null;
                try { rows = await QueueDal.GetPendingAsync(AreaCode, new[] { YbReportType.Sale }, startTime, 1000); }
                catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取销售 pending 队列失败"); return false; }
            }
            if (rows.Count == 0) return true;
            Log("上传销售信息", "准备上传-共计：" + rows.Count, "");

            int failCnt = 0;
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.BillCode)) { Result.SkipCount++; continue; }
                try
                {
                    // Sale lines are loaded per bill, and their trace codes are attached before
                    // any message is built.
                    var lines = await QueryDal.GetSaleLinesAsync(row.BillCode);
                    if (lines.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", "该单无医保商品明细，跳过上报。", null, DateTime.Now, false);
                        Result.SkipCount++; continue;
                    }

                    // 销售传 drugtracinfo，一次查全量单再按品种聚合
                    var moncodesByGood = await QueryDal.GetMoncodesByOrderAsync(row.BillCode);
                    // The trace codes for the whole bill are looked up once and then given to each
                    // line by GoodCode, with duplicates removed.
                    foreach (var line in lines)
                        line.MonCodes = moncodesByGood[line.GoodCode].Distinct().ToList();

                    var errors = new List<string>();
                    foreach (var line in lines)
                    {
                        // The prescriber and pharmacist fields are fixed literals. OrderNo fills
                        // both the retail document number and the stock-out number, and BatchNo
                        // fills both batch fields.
                        var selinfo = new YbSelInfo
                        {
                            trdn_flag = line.IsChaiLing ? "1" : "0",
                            med_list_codg = line.MedListCodg,
                            fixmedins_hilist_id = line.GoodCode,
                            fixmedins_hilist_name = GetHilistName(line),
                            rx_flag = GetRxFlag(line.DrugType),
                            fixmedins_bchno = GetBchno(line),
                            prsc_dr_name = "administrator",
                            phar_name = "admin",
                            phar_prac_cert_no = "000001",
                            manu_lotnum = line.BatchNo,
                            expy_end = FormatDate(line.UsefulDate),
                            manu_date = FormatDate(line.MftDate),
                            finl_trns_pric = line.Price.ToString("0.####"),
                            rtal_docno = line.OrderNo,
                            stoout_no = line.OrderNo,
                            bchno = line.BatchNo,
                            barcode = line.GoodBarCode,
                            sel_retn_cnt = line.Quantity.ToString(),
                            sel_retn_time = FormatDateTime(line.BillTime),
                            sel_retn_opter_name = line.OperName,
                            psn_cert_type = "01"
                        };
                        // For insurance-settled sales, the visit number falls back to OrderNo +
                        // GoodCode when no visit id was stored. For example, "S01" and "G9" give
                        // "S01G9".
                        if (line.IsYbSettlement)
                        {
                            selinfo.mdtrt_sn = string.IsNullOrEmpty(line.YbMdtrtId) ? line.OrderNo + line.GoodCode : line.YbMdtrtId;
                            // Missing settlement and person numbers are sent as the literal text
                            // "null", not as JSON null.
                            selinfo.setl_id = string.IsNullOrEmpty(line.YbSetlId) ? "null" : line.YbSetlId;
                            selinfo.psn_no = string.IsNullOrEmpty(line.YbPsnNo) ? "null" : line.YbPsnNo;
                            selinfo.certno = line.YbPsnNo;
                            selinfo.psn_name = "null";
                            // The settlement type is "1" in the settled branch and "2" in the
                            // self-paid branch below.
                            selinfo.mdtrt_setl_type = "1";
                        }
                        else
                        {
                            // Self-paid sales have no insurance ids, so the visit number is always
                            // built from the order and goods code.
                            selinfo.mdtrt_sn = line.OrderNo + line.GoodCode;
                            selinfo.setl_id = "null";
                            selinfo.psn_no = "null";
                            selinfo.certno = "null";
                            selinfo.psn_name = "null";
                            selinfo.mdtrt_setl_type = "2";
                        }
                        selinfo.memo = string.Empty;
                        // Lines without trace codes get null here. PostDrugInfo ignores nulls, so
                        // the field is left out of the message.
                        selinfo.drugtracinfo = GetDrugTracInfo(line.MonCodes);

                        // One 3505 message is sent per sale line, and the bill's status below
                        // depends on all of them.
                        var (ok, msg) = await PostDrugInfo("3505", new YbSelInfoWrap { selinfo = selinfo });
                        if (!ok) errors.Add($"[{line.GoodCode}]{msg}");
                    }
                    if (errors.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", null, null, DateTime.Now, false);
                        Result.Uploaded++;
                        continue;
                    }
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                    Result.Failed++; failCnt++;
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "YbReport: 上报销售单据 {Bill} 异常", row.BillCode);
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "上报异常: " + ex.Message, null, null, true);
                    Result.Failed++; failCnt++;
                }
            }
            Log("上传销售信息", failCnt == 0 ? "上传成功！" : $"失败 {failCnt} 单（详见上报队列）", failCnt == 0 ? "上传成功" : "上传失败");
            return true;
        }

        /// <summary>
        /// 上传进销存：销售退入明细（3506 增量）
        /// </summary>
        public override Task<bool> UploadRSaleRecord() => UploadRSaleRecordCore(null);

        /// <summary>
        /// Same flow as the sale upload, but it uses sales-return queue rows, return-in lines and
        /// the reduced YbSelInfoR record sent as 3506.
        /// </summary>
        private async Task<bool> UploadRSaleRecordCore(List<YbUploadQueueEntity>? rowsOverride)
        {
            List<YbUploadQueueEntity> rows;
            if (rowsOverride != null) rows = rowsOverride;
            else
            {
                DateTime reportTimeBegin = SystemContext.Settings?.YbReportStartTime ?? DateTime.MinValue;
                DateTime? startTime = reportTimeBegin > DateTime.MinValue ? reportTimeBegin : null;
                try { rows = await QueueDal.GetPendingAsync(AreaCode, new[] { YbReportType.SalesReturn }, startTime, 1000); }
                catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取销售退入 pending 队列失败"); return false; }
            }
            if (rows.Count == 0) return true;
            Log("上传销售退入信息", "准备上传-共计：" + rows.Count, "");

            int failCnt = 0;
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.BillCode)) { Result.SkipCount++; continue; }
                try
                {
                    // Return-in lines are loaded by the bill code of the queued row.
                    var lines = await QueryDal.GetRtninLinesAsync(row.BillCode);
                    if (lines.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", "该单无医保商品明细，跳过上报。", null, DateTime.Now, false);
                        Result.SkipCount++; continue;
                    }

                    // 销售退入传 drugtracinfo，一次查全量单再按品种聚合
                    var moncodesByGood = await QueryDal.GetMoncodesByOrderAsync(row.BillCode);
                    // Trace codes for the returned goods come from the same per-bill lookup as for
                    // sales, deduplicated for each goods code.
                    foreach (var line in lines)
                        line.MonCodes = moncodesByGood[line.GoodCode].Distinct().ToList();

                    var errors = new List<string>();
                    foreach (var line in lines)
                    {
                        // The return record has no prescriber, pharmacist, barcode or
                        // settlement-type fields, unlike the sale record.
                        var selinfo = new YbSelInfoR
                        {
                            trdn_flag = line.IsChaiLing ? "1" : "0",
                            med_list_codg = line.MedListCodg,
                            fixmedins_hilist_id = line.GoodCode,
                            fixmedins_hilist_name = GetHilistName(line),
                            rx_flag = GetRxFlag(line.DrugType),
                            fixmedins_bchno = GetBchno(line),
                            psn_cert_type = "01",
                            manu_lotnum = line.BatchNo,
                            expy_end = FormatDate(line.UsefulDate),
                            manu_date = FormatDate(line.MftDate),
                            finl_trns_pric = line.Price.ToString("0.####"),
                            sel_retn_cnt = line.Quantity.ToString(),
                            sel_retn_time = FormatDateTime(line.BillTime),
                            sel_retn_opter_name = line.OperName
                        };
                        if (line.IsYbSettlement)
                        {
                            selinfo.mdtrt_sn = string.IsNullOrEmpty(line.YbMdtrtId) ? line.OrderNo + line.GoodCode : line.YbMdtrtId;
                            // Even settled returns send setl_id as "null", unlike sales, which use
                            // the stored settlement id.
                            selinfo.setl_id = "null";
                            selinfo.psn_no = string.IsNullOrEmpty(line.YbPsnNo) ? "null" : line.YbPsnNo;
                            selinfo.certno = line.YbPsnNo;
                            selinfo.psn_name = "null";
                        }
                        else
                        {
                            selinfo.mdtrt_sn = line.OrderNo + line.GoodCode;
                            selinfo.setl_id = "null";
                            selinfo.psn_no = "null";
                            selinfo.certno = "null";
                            selinfo.psn_name = "null";
                        }
                        // medins_prod_sel_no is always OrderNo + GoodCode, the same value the
                        // self-paid branch uses for mdtrt_sn.
                        selinfo.medins_prod_sel_no = line.OrderNo + line.GoodCode;
                        selinfo.memo = string.Empty;
                        selinfo.drugtracinfo = GetDrugTracInfo(line.MonCodes);

                        // Each returned line is posted as a separate 3506 message.
                        var (ok, msg) = await PostDrugInfo("3506", new YbSelInfoRWrap { selinfo = selinfo });
                        if (!ok) errors.Add($"[{line.GoodCode}]{msg}");
                    }
                    if (errors.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", null, null, DateTime.Now, false);
                        Result.Uploaded++;
                        continue;
                    }
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                    Result.Failed++; failCnt++;
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "YbReport: 上报销售退入单据 {Bill} 异常", row.BillCode);
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "上报异常: " + ex.Message, null, null, true);
                    Result.Failed++; failCnt++;
                }
            }
            Log("上传销售退入信息", failCnt == 0 ? "上传成功！" : $"失败 {failCnt} 单（详见上报队列）", failCnt == 0 ? "上传成功" : "上传失败");
            return true;
        }

        /// <summary>
        /// 上传进销存：购进退出明细（3504 增量）
        /// </summary>
        public override Task<bool> UploadRBuyRecord() => UploadRBuyRecordCore(null);

        /// <summary>
        /// Same flow as the purchase upload, but it uses Refund queue rows and return-out lines,
        /// sent as 3504 with the purchase record shape.
        /// </summary>
        private async Task<bool> UploadRBuyRecordCore(List<YbUploadQueueEntity>? rowsOverride)
        {
            List<YbUploadQueueEntity> rows;
            if (rowsOverride != null) rows = rowsOverride;
            else
            {
                DateTime reportTimeBegin = SystemContext.Settings?.YbReportStartTime ?? DateTime.MinValue;
                DateTime? startTime = reportTimeBegin > DateTime.MinValue ? reportTimeBegin : null;
                // Only rows of type Refund are read here.
                try { rows = await QueueDal.GetPendingAsync(AreaCode, new[] { YbReportType.Refund }, startTime, 1000); }
                catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取购进退出 pending 队列失败"); return false; }
            }
            if (rows.Count == 0) return true;
            Log("上传购进退出信息", "准备上传-共计：" + rows.Count, "");

            int failCnt = 0;
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.BillCode)) { Result.SkipCount++; continue; }
                try
                {
                    // Lines come from the return-out query rather than the purchase query.
                    var lines = await QueryDal.GetRtnoutLinesAsync(row.BillCode);
                    if (lines.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", "该单无医保商品明细，跳过上报。", null, DateTime.Now, false);
                        Result.SkipCount++; continue;
                    }
                    var errors = new List<string>();
                    foreach (var line in lines)
                    {
                        var purcinfo = new YbPurcInfo
                        {
                            purc_retn_cnt = line.Quantity.ToString(),
                            purc_invo_no = line.OrderNo,
                            med_list_codg = line.MedListCodg,
                            fixmedins_hilist_id = line.GoodCode,
                            fixmedins_hilist_name = GetHilistName(line),
                            rx_flag = GetRxFlag(line.DrugType),
                            dynt_no = line.OrderNo,
                            fixmedins_bchno = GetBchno(line),
                            manu_lotnum = line.BatchNo,
                            aprvno = line.Aprvno,
                            prdr_name = line.Factory,
                            prodentp_name = line.Factory,
                            expy_end = FormatDate(line.UsefulDate),
                            manu_date = FormatDate(line.MftDate),
                            finl_trns_pric = line.Price.ToString("0.####"),
                            purc_retn_stoin_time = FormatDateTime(line.BillTime),
                            prod_geay_flag = "0",
                            spler_code = line.SupplierId,
                            spler_name = line.SupplierName,
                            manufacturer = "01",
                            medins_prod_purc_no = GetBchno(line),
                            memo = string.Empty
                        };
                        // The purchase wrapper is reused; only the infno separates a return-out
                        // from a purchase.
                        var (ok, msg) = await PostDrugInfo("3504", new YbPurcInfoWrap { purcinfo = purcinfo });
                        if (!ok) errors.Add($"[{line.GoodCode}]{msg}");
                    }
                    if (errors.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", null, null, DateTime.Now, false);
                        Result.Uploaded++;
                        continue;
                    }
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                    Result.Failed++; failCnt++;
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "YbReport: 上报购进退出单据 {Bill} 异常", row.BillCode);
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "上报异常: " + ex.Message, null, null, true);
                    Result.Failed++; failCnt++;
                }
            }
            Log("上传购进退出信息", failCnt == 0 ? "上传成功！" : $"失败 {failCnt} 单（详见上报队列）", failCnt == 0 ? "上传成功" : "上传失败");
            return true;
        }

        /// <summary>
        /// 上传进销存：库存变更明细（3502 增量）
        /// </summary>
        public override Task<bool> UploadHistoryChg() => UploadHistoryChgCore(null);

        /// <summary>
        /// Same flow as the other bill uploads, but it uses InventoryChange rows, sent as 3502 with
        /// trace codes and a change type taken from the bill's order type.
        /// </summary>
        private async Task<bool> UploadHistoryChgCore(List<YbUploadQueueEntity>? rowsOverride)
        {
            List<YbUploadQueueEntity> rows;
            if (rowsOverride != null) rows = rowsOverride;
            else
            {
                DateTime reportTimeBegin = SystemContext.Settings?.YbReportStartTime ?? DateTime.MinValue;
                DateTime? startTime = reportTimeBegin > DateTime.MinValue ? reportTimeBegin : null;
                try { rows = await QueueDal.GetPendingAsync(AreaCode, new[] { YbReportType.InventoryChange }, startTime, 1000); }
                catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取库存变更 pending 队列失败"); return false; }
            }
            if (rows.Count == 0) return true;
            Log("上传库存变更信息", "准备上传-共计：" + rows.Count, "");

            int failCnt = 0;
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.BillCode)) { Result.SkipCount++; continue; }
                try
                {
                    // The bill is first looked up as a purchase. Only when that returns no lines
                    // is it looked up as a return-out.
                    var lines = await QueryDal.GetBuyinLinesAsync(row.BillCode);
                    if (lines.Count == 0) lines = await QueryDal.GetRtnoutLinesAsync(row.BillCode);
                    if (lines.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", "该单无医保商品明细，跳过上报。", null, DateTime.Now, false);
                        Result.SkipCount++; continue;
                    }

                    // 按单据编码取出药品追溯码
                    var moncodesByGood = await QueryDal.GetMoncodesByOrderAsync(row.BillCode);
                    // Trace codes are attached per goods code, as in the sale upload, before the
                    // records are built.
                    foreach (var line in lines)
                        line.MonCodes = moncodesByGood[line.GoodCode].Distinct().ToList();

                    // The loss/overflow order type gets "109" and every other order type gets
                    // "108". The same value applies to all lines of the bill.
                    string invChgType = row.OrderType == OrderType.报损报溢单 ? "109" : "108";

                    var errors = new List<string>();
                    foreach (var line in lines)
                    {
                        // The stock-change record uses cnt rather than inv_cnt and sends an empty
                        // trdn_flag. The operator name is a fixed literal.
                        var invinfo = new YbInvInfo
                        {
                            med_list_codg = line.MedListCodg,
                            inv_chg_type = invChgType,
                            fixmedins_hilist_id = line.GoodCode,
                            fixmedins_hilist_name = GetHilistName(line),
                            rx_flag = GetRxFlag(line.DrugType),
                            fixmedins_bchno = GetBchno(line),
                            manu_lotnum = line.BatchNo,
                            expy_end = FormatDate(line.UsefulDate),
                            manu_date = FormatDate(line.MftDate),
                            cnt = line.Quantity.ToString(),
                            pric = line.Price.ToString("0.####"),
                            inv_chg_time = FormatDateTime(line.BillTime),
                            inv_chg_opter_name = "administrator",
                            trdn_flag = string.Empty,
                            memo = string.Empty,
                            drugtracinfo = GetDrugTracInfo(line.MonCodes)
                        };
                        // Stock changes share the 3501 wrapper type but are sent with infno 3502.
                        var (ok, msg) = await PostDrugInfo("3502", new YbInvInfoWrap { invinfo = invinfo });
                        if (!ok) errors.Add($"[{line.GoodCode}]{msg}");
                    }
                    if (errors.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", null, null, DateTime.Now, false);
                        Result.Uploaded++;
                        continue;
                    }
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                    Result.Failed++; failCnt++;
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "YbReport: 上报库存变更单据 {Bill} 异常", row.BillCode);
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "上报异常: " + ex.Message, null, null, true);
                    Result.Failed++; failCnt++;
                }
            }
            Log("上传库存变更信息", failCnt == 0 ? "上传成功！" : $"失败 {failCnt} 单（详见上报队列）", failCnt == 0 ? "上传成功" : "上传失败");
            return true;
        }

        /// <summary>
        /// 上传门诊明细：自费明细（4201 增量，按选定的销售单）
        /// </summary>
        public override Task<bool> UploadFeedetailRecord() => UploadFeedetailRecordCore(null);

        /// <summary>
        /// Sends 4201 fee details for the self-paid lines of sale bills. Queue, skip and status
        /// handling are the same as in the other bill uploads.
        /// </summary>
        private async Task<bool> UploadFeedetailRecordCore(List<YbUploadQueueEntity>? rowsOverride)
        {
            List<YbUploadQueueEntity> rows;
            if (rowsOverride != null) rows = rowsOverride;
            else
            {
                DateTime reportTimeBegin = SystemContext.Settings?.YbReportStartTime ?? DateTime.MinValue;
                DateTime? startTime = reportTimeBegin > DateTime.MinValue ? reportTimeBegin : null;
                try { rows = await QueueDal.GetPendingAsync(AreaCode, new[] { YbReportType.FeeDetail }, startTime, 1000); }
                catch (Exception ex) { Logger?.LogError(ex, "YbReport: 读取自费明细 pending 队列失败"); return false; }
            }
            if (rows.Count == 0) return true;
            Log("上传自费信息", "准备上传-共计：" + rows.Count, "");

            int failCnt = 0;
            foreach (var row in rows)
            {
                if (string.IsNullOrWhiteSpace(row.BillCode)) { Result.SkipCount++; continue; }
                try
                {
                    // Fee details are built from the same sale lines as the 3505 upload.
                    var lines = await QueryDal.GetSaleLinesAsync(row.BillCode);
                    if (lines.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", "该单无医保商品明细，跳过上报。", null, DateTime.Now, false);
                        Result.SkipCount++; continue;
                    }
                    var errors = new List<string>();
                    foreach (var line in lines)
                    {
                        // Settled lines are skipped. A bill whose lines are all settled sends
                        // nothing, yet it is still marked success and counted as uploaded.
                        if (line.IsYbSettlement) continue;   // 自费明细上报：仅上传非医保结算（自费）单据
                        // mdtrt_sn and ipt_otp_no are each a new GUID (32 hex digits in "N"
                        // format) cut to 30 characters, so they differ for every line. GoodType 0
                        // maps to "09", 5 or 6 to "10", and anything else to "14". The total is
                        // Price × Quantity with two decimals, so 12.5 × 3 gives "37.50".
                        var feedetail = new YbFeeDetail
                        {
                            mdtrt_sn = Guid.NewGuid().ToString("N")[..30],
                            psn_cert_type = "01",
                            certno = "000000000000000000",
                            ipt_otp_no = Guid.NewGuid().ToString("N")[..30],
                            med_type = "11",
                            med_chrgitm_type = line.GoodType == 0 ? "09" : ((line.GoodType == 5 || line.GoodType == 6) ? "10" : "14"),
                            chrg_bchno = line.BatchNo,
                            feedetl_sn = line.OrderNo,
                            med_list_codg = line.MedListCodg,
                            medins_list_codg = AppId,
                            medins_list_name = StoreName,
                            prodname = line.GoodName,
                            bilg_dept_codg = "001",
                            bilg_dept_name = "全科",
                            bilg_dr_name = line.OperName,
                            tcmdrug_used_way = "0",
                            etip_flag = "0",
                            dscg_tkdrug_flag = "0",
                            det_item_fee_sumamt = (line.Price * line.Quantity).ToString("f2"),
                            pric = line.Price.ToString("0.####"),
                            cnt = line.Quantity.ToString(),
                            fee_ocur_time = FormatDateTime(line.BillTime),
                            memo = string.Empty
                        };
                        // One 4201 message is sent for each self-paid line.
                        var (ok, msg) = await PostDrugInfo("4201", new YbFeeDetailWrap { feedetail = feedetail });
                        if (!ok) errors.Add($"[{line.GoodCode}]{msg}");
                    }
                    if (errors.Count == 0)
                    {
                        await QueueDal.UpdateStatusAsync(row.Id, "success", null, null, DateTime.Now, false);
                        Result.Uploaded++;
                        continue;
                    }
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", string.Join("; ", errors.Take(10)), null, DateTime.Now, true);
                    Result.Failed++; failCnt++;
                }
                catch (Exception ex)
                {
                    Logger?.LogError(ex, "YbReport: 上报自费明细单据 {Bill} 异常", row.BillCode);
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "上报异常: " + ex.Message, null, null, true);
                    Result.Failed++; failCnt++;
                }
            }
            Log("上传自费信息", failCnt == 0 ? "上传成功！" : $"失败 {failCnt} 单（详见上报队列）", failCnt == 0 ? "上传成功" : "上传失败");
            return true;
        }

        /// <summary>
        /// 单条队列记录上报
        /// </summary>
        protected override async Task<bool> ReportOneRow(YbUploadQueueEntity row)
        {
            // A null row is rejected before any queue access.
            if (row == null) return false;
            // Wrapping the single row in a list makes the Core method use it directly, skipping
            // the pending-queue read and the start-time filter.
            var list = new List<YbUploadQueueEntity> { row };
            switch (row.ReportType)
            {
                // Each report type goes to its own Core method, which writes the row's status and
                // updates Result.
                case YbReportType.Purchase: return await UploadBuyRecordCore(list);
                case YbReportType.Sale: return await UploadSaleRecordCore(list);
                case YbReportType.SalesReturn: return await UploadRSaleRecordCore(list);
                case YbReportType.Refund: return await UploadRBuyRecordCore(list);
                case YbReportType.InventoryChange: return await UploadHistoryChgCore(list);
                case YbReportType.FeeDetail: return await UploadFeedetailRecordCore(list);
                // The inventory snapshot cannot be resent for a single row; the whole current
                // snapshot is uploaded again instead.
                case YbReportType.Inventory:
                    // 盘存为当期全量快照，重置为待上报后整体重传
                    await QueueDal.UpdateStatusAsync(row.Id, "pending", null, null, null, false);
                    return await UploadChkRecord();
                default:
                    // An unknown report type is marked failed with retry set and counted as
                    // failed, and the method returns false.
                    await QueueDal.UpdateStatusAsync(row.Id, "failed", "未知报文类型，无法上报。", null, null, true);
                    Result.Failed++;
                    return false;
            }
        }

        // ================= 上报通道 / 各业务报文组装 =================

        private static string GetBchno(YbReportLineDto line)
        {
            // The batch number and goods code are joined, with nulls treated as empty, and cut to
            // 30 characters. For example, "LOT77" and "G001" give "LOT77G001".
            string bch = (line.BatchNo ?? string.Empty) + (line.GoodCode ?? string.Empty);
            return bch.Length > 30 ? bch[..30] : bch;
        }

        /// <summary>
        /// DateTime.MinValue stands for an unknown date and is sent as an empty string.
        /// </summary>
        private static string FormatDate(DateTime date) => date > DateTime.MinValue ? date.ToString("yyyy-MM-dd") : string.Empty;

        /// <summary>
        /// An unknown time (MinValue) is replaced by the current local time, so the field is never
        /// empty.
        /// </summary>
        private static string FormatDateTime(DateTime time) => time > DateTime.MinValue ? time.ToString("yyyy-MM-dd HH:mm:ss") : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Only drug type 1 is flagged "1"; every other value, including 0, gives "0".
        /// </summary>
        private static string GetRxFlag(int drugType) => drugType == 1 ? "1" : "0";

        /// <summary>
        /// 药品通用名称：优先商品名称，其次商品简称。
        /// </summary>
        private static string GetHilistName(YbReportLineDto line) => !string.IsNullOrEmpty(line.ProductName) ? line.ProductName : line.GoodName;

        /// <summary>
        /// 药品追溯码非空后包装；无药品追溯码返回 null（不上送）。
        /// 调用前须先把药品追溯码挂到 line.MonCodes。
        /// </summary>
        private static List<YbDrugTracCodg>? GetDrugTracInfo(List<string>? monCodes)
        {
            // Returning null rather than an empty list lets the serializer leave drugtracinfo out
            // when there are no codes.
            if (monCodes == null || monCodes.Count == 0) return null;
            // Blank codes are dropped. If all codes are blank the result is an empty list, not
            // null, so the field is still sent.
            return monCodes.Where(c => !string.IsNullOrWhiteSpace(c))
                           .Select(c => new YbDrugTracCodg { drug_trac_codg = c })
                           .ToList();
        }

        /// <summary>
        /// 组装通用报文头（infno / input 由调用方按接口设置，input 先放空串）
        /// </summary>
        private YbDataReportHeader GetPostDrugInfoParam(string infno)
            => new()
            {
                infno = infno,
                msgid = AppId + DateTime.Now.ToString("yyyyMMddHHmmssfff") + infno,
                insuplc_admdvs = MdtrtareaAdmvs,
                mdtrtarea_admvs = MdtrtareaAdmvs,
                recer_sys_code = "99",
                cainfo = string.Empty,
                signtype = "asn1",
                infver = "1.0.8",
                opter_type = "1",
                opter = RandKey,
                opter_name = "administrator",
                inf_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                fixmedins_code = AppId,
                fixmedins_name = StoreName,
                sign_no = SignNo,
                dev_no = string.Empty,
                dev_safe_info = string.Empty,
                input = string.Empty
            };

        /// <summary>
        /// 组装报文（input 为明文 JSON 对象）→ POST → 解析响应
        /// </summary>
        private async Task<(bool ok, string msg)> PostDrugInfo(string infno, object input)
        {
            // A new header is built for every line, so msgid and inf_time are fresh for each
            // message. sign_no is whatever the last sign-in stored.
            var param = GetPostDrugInfoParam(infno);
            // Null properties are left out of the input JSON, which is how absent trace codes and
            // unset optional fields disappear.
            string rawIn = JsonConvert.SerializeObject(input, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            JObject postJson = JObject.FromObject(param);
            // The input is parsed back into a token so it sits in the body as a plain JSON object,
            // not as an escaped string. cainfo stays empty here.
            postJson["input"] = JToken.Parse(rawIn);   // 明文对象，input 直接放 JSON 体

            // Network, timeout and parse failures come back from Post as a non-"0" infcode, not as
            // exceptions.
            var (infcode, err_msg, json) = await Post(postJson.ToString());
            // Only infcode "0" counts as accepted.
            if (infcode == "0") return (true, string.Empty);
            // Without an err_msg, the error text holds the infcode and the raw response, so the
            // queue row keeps something to diagnose.
            return (false, string.IsNullOrEmpty(err_msg) ? $"infcode={infcode} {json}" : err_msg);
        }

        /// <summary>
        /// POST 报文并解析返回的 infcode / err_msg
        /// </summary>
        private async Task<(string infcode, string err_msg, string json)> Post(string body)
        {
            // All failures are caught and returned as an empty infcode with the exception message,
            // so callers always get a tuple.
            try
            {
                // A client is taken from the factory on every call, and the timeout is set on that
                // instance before its first request.
                var httpClient = HttpClientFactory.CreateClient();
                // A request that takes longer than 60 seconds throws, and the catch below turns it
                // into a failed result.
                httpClient.Timeout = TimeSpan.FromSeconds(60);
                using var content = new StringContent(body, Encoding.UTF8, "application/json");
                // The HTTP status code is not checked; the body is read and parsed whatever the
                // status is.
                var response = await httpClient.PostAsync(Url, content);
                var json = await response.Content.ReadAsStringAsync();
                // An empty or whitespace body is reported as a failure without trying to parse it.
                if (string.IsNullOrWhiteSpace(json)) return (string.Empty, "无返回内容", string.Empty);
                // A body that is not JSON throws here and is returned through the catch as a
                // failure.
                JObject obj = JObject.Parse(json);
                // A missing infcode becomes an empty string, which callers treat as not
                // successful.
                string infcode = obj["infcode"]?.ToString() ?? string.Empty;
                string err_msg = obj["err_msg"]?.ToString() ?? string.Empty;
                return (infcode, err_msg, json);
            }
            catch (Exception ex)
            {
                return (string.Empty, ex.Message, string.Empty);
            }
        }

        /// <summary>
        /// 获取 MAC Address
        /// </summary>
        private static string GetMacByNetworkInterface()
        {
            // Network interfaces are scanned in enumeration order, and the first one with a
            // non-empty physical address is used.
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var face in interfaces)
                {
                    var physicalAddress = face.GetPhysicalAddress();
                    // BitConverter formats the bytes as hyphen-separated hex pairs; for example,
                    // bytes 0x0A and 0x1B give "0A-1B".
                    var macAddrByte = physicalAddress?.GetAddressBytes();
                    if (macAddrByte != null && macAddrByte.Length > 0)
                        return BitConverter.ToString(macAddrByte);
                }
            }
            catch { }
            // Used when no interface reports an address or when enumeration throws.
            return "00-00-00-00-00-00";
        }

        /// <summary>
        /// 获取 IP（首个非回环 IPv4）
        /// </summary>
        private static string GetInternalIP()
        {
            // Returns the first IPv4 unicast address that is not loopback, in interface order, or
            // an empty string when there is none or enumeration fails.
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var face in interfaces)
                {
                    var ipProps = face.GetIPProperties();
                    foreach (var addr in ipProps.UnicastAddresses)
                    {
                        // IPv6 and loopback addresses are skipped, so a machine with only those
                        // sends an empty ip at sign-in.
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr.Address))
                            return addr.Address.ToString();
                    }
                }
            }
            catch { }
            return string.Empty;
        }
    }

}
