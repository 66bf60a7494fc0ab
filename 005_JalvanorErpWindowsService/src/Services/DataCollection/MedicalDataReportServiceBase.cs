/*
 * Base class for per-area reporting services that run one fixed pipeline: check the config, get a
 * sign, then upload each category that settings enable, in a set order. Subclasses supply those
 * steps and write their counts and messages into the shared Result. AutoUpload and
 * ReportSingleAsync both reset Result and ManualTrigger first, so values from an earlier run never
 * carry over. ReportSingleAsync runs the same checks but then reports just one queued row.
 */
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
namespace Jalvanor.Erp.Windows.Service.Services.DataCollection
{
    public abstract class MedicalDataReportServiceBase : IMedicalDataReportService
    {
        protected readonly ISystemContext SystemContext;

        protected MedicalDataReportServiceBase(ISystemContext systemContext)
        {
            SystemContext = systemContext;
        }

        public abstract string AreaCode { get; }
        public abstract string AreaName { get; }
        protected abstract Task<bool> CheckConfig();
        protected abstract Task<bool> GetSign_no();
        protected abstract void Log(string title, string message, string state = "");
        protected abstract Task<bool> ReportOneRow(YbUploadQueueEntity row);

        public abstract Task<bool> UploadChkRecord();
        public abstract Task<bool> UploadBuyRecord();
        public abstract Task<bool> UploadSaleRecord();
        public abstract Task<bool> UploadRSaleRecord();
        public abstract Task<bool> UploadRBuyRecord();
        public abstract Task<bool> UploadHistoryChg();
        public abstract Task<bool> UploadFeedetailRecord();

        protected bool ManualTrigger { get; private set; }
        /// <summary>
        /// Replaced at the start of each public run; subclass steps add to Uploaded, Failed,
        /// SkipCount and Message here.
        /// </summary>
        protected DataCollectionUploadResult Result { get; private set; } = new DataCollectionUploadResult();

        protected string RunLogTitle => AreaName + "进销存上报" + (ManualTrigger ? "（手动）" : "（定时）");

        public async Task<DataCollectionUploadResult> AutoUpload(bool manualTrigger)
        {
            Result = new DataCollectionUploadResult();
            ManualTrigger = manualTrigger;
            // A config failure returns without logging, keeping whatever message CheckConfig put
            // in Result.
            if (!await CheckConfig())
                return Result;

            if (!await GetSign_no())
            {
                // Logs the failure message that GetSign_no left in Result.
                Log(RunLogTitle, Result.Message);
                return Result;
            }

            // Once any step returns false, the later enabled steps are skipped and the summary
            // says the run stopped. If Settings is null, no step runs and ok stays true, so the
            // summary reports completion with the counts left at zero.
            var ok = true;
            var settings = SystemContext.Settings;
            if (settings != null)
            {
                if (ok && settings.YbReportEnableCheck)
                    ok = await UploadChkRecord();

                if (ok && settings.YbReportEnableBuy)
                    ok = await UploadBuyRecord();

                if (ok && settings.YbReportEnableSale)
                    ok = await UploadSaleRecord();

                if (ok && settings.YbReportEnableRSale)
                    ok = await UploadRSaleRecord();

                if (ok && settings.YbReportEnableRBuy)
                    ok = await UploadRBuyRecord();

                if (ok && settings.YbReportEnableStockChange)
                    ok = await UploadHistoryChg();

                if (ok && settings.YbReportEnableFeedetail)
                    ok = await UploadFeedetailRecord();
            }

            // For example, 3 uploaded, 1 failed and 2 skipped put those three numbers into the
            // summary, which is then logged.
            Result.Message = AreaName + "进销存上报" + (ok ? "完成" : "中止") + "：成功 " + Result.Uploaded + " 单、失败 " + Result.Failed + " 单、跳过 " + Result.SkipCount + "。";
            Log(RunLogTitle, Result.Message);
            return Result;
        }

        public async Task<DataCollectionUploadResult> ReportSingleAsync(YbUploadQueueEntity row)
        {
            Result = new DataCollectionUploadResult();
            // Single reports always count as manual, so RunLogTitle carries the manual suffix.
            ManualTrigger = true;
            // A null row returns before any config or sign check.
            if (row == null)
            {
                Result.Message = "上报记录不存在。";
                return Result;
            }
            if (!await CheckConfig())
                return Result;

            if (!await GetSign_no())
            {
                Log(RunLogTitle, Result.Message);
                return Result;
            }

            // The returned bool is not used; success is judged by Result.Failed being zero. Unlike
            // AutoUpload, the final message is returned without being logged.
            await ReportOneRow(row);
            Result.Message = AreaName + "单据 " + row.BillCode + " 上报" + (Result.Failed == 0 ? "完成" : "失败") +
                "：成功 " + Result.Uploaded + " 单、失败 " + Result.Failed + " 单、跳过 " + Result.SkipCount + "。";
            return Result;
        }
    }
}
