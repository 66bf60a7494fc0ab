namespace Jalvanor.Erp.Windows.Service.Services.AliHealth.Models
{
    /// <summary>
    /// 码上放心单据处理状态（queryBillstatus 的 result_type / sub_process_flag 归类）
    /// </summary>
    public enum TraceBillStatus
    {
        /// <summary>未查到或无法归类</summary>
        Unknown,
        /// <summary>处理中（result_type 0/1）</summary>
        Processing,
        /// <summary>处理成功（result_type 3）</summary>
        Success,
        /// <summary>部分成功（result_type 3，sub_process_flag 52）</summary>
        PartSuccess,
        /// <summary>同 PartSuccess</summary>
        PartialSuccess = PartSuccess,
        /// <summary>处理失败（result_type 4）</summary>
        Failed,
    }
}
