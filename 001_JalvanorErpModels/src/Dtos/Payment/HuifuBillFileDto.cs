namespace Jalvanor.Erp.Models.Dtos.Payment
{
    /// <summary>
    /// 汇付对账单文件（文件列表或任务列表中的一项）
    /// </summary>
    public class HuifuBillFileDto
    {
        /// <summary>文件名</summary>
        public string FileName { get; set; } = string.Empty;

        /// <summary>下载地址</summary>
        public string DownloadUrl { get; set; } = string.Empty;

        /// <summary>账单日期</summary>
        public string FileDate { get; set; } = string.Empty;

        /// <summary>账单类型</summary>
        public string BillType { get; set; } = string.Empty;

        /// <summary>任务状态（仅任务列表中的文件）</summary>
        public string TaskStat { get; set; } = string.Empty;
    }
}
